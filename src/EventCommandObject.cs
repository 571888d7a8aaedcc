using UnityEngine;

/// <summary>
/// Holds an owner object and command id for use by other components.
/// </summary>
public class EventCommandObject : MonoBehaviour
{
    public GameObject OwnerObject;
    public int CommandId;

    // Update is called once per frame
    void Update()
    {
    }
}
