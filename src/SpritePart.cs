using UnityEngine;

/// <summary>
/// Only stores a sorting order; Start and Update are empty.
/// </summary>
public class SpritePart : MonoBehaviour
{

    public int SortingOrder;

    // Use this for initialization
    void Start()
    {
    
    }

    // Update is called once per frame
    void Update()
    {
    
    }

}
