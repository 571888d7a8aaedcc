/*
 * Holds a list of character names as data; Awake disables the component.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterNameList : MonoBehaviour
{
    public List<string> CharacterNames;

    private void Awake()
    {
        enabled = false;
    }
}
