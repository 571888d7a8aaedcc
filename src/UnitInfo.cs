using UnityEngine;

/// <summary>
/// Component with no data or behaviour; its presence enables UnitAi thinking.
/// </summary>
public class UnitInfo : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update ()
    {
    }
}
