/*
 * Component that only holds an inspector-editable list of GameObjects.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectObjectList : MonoBehaviour
{
    public List<GameObject> Objects = new List<GameObject>();
}
