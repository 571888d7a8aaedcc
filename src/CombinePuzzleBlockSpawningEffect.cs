/*
 * Holds an inspector-assigned list of spawning effect objects; it has no behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class CombinePuzzleBlockSpawningEffect : MonoBehaviour
{
    public List<GameObject> SpawningEffects = new List<GameObject>();
}
