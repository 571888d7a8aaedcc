/*
 * Component holding an inspector-set list of title strings.
 */
using UnityEngine;
using System.Collections.Generic;

public class FakeUserOverLevelTitle : MonoBehaviour
{
    public List<string> OverLevelTitles;
}
