/*
 * Component holding one inspector-assigned GameObject reference.
 */
using UnityEngine;

public class GameContextPrefabResources : MonoBehaviour
{
    public GameObject GameContextPrefabs;
}
