/*
 * Holds an editable list of strings and has no behavior of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextList : MonoBehaviour
{
    public List<string> Texts = new List<string>();

}
