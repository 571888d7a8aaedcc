/*
 * Inspector-edited table of character classes, where each job-change entry links a character
 * prefab and a star level to the characters it can change into.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterClassCategories : MonoBehaviour
{
    [System.Serializable]
    public class JobChangeInfo
    {
        public GameObject Character; 
        public int ChangingStarLevel;
        public List<GameObject> ToCharacters;
    }

    [System.Serializable]
    public class CharacterClass
    {
        public string ClassName = string.Empty;
        public List<JobChangeInfo> JobChangeList;
    }
    public List<CharacterClass> CharacterClassList;
}
