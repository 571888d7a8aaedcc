using UnityEngine;

/// <summary>
/// The shadow under a character's avatar; it knows the avatar body it belongs to.
/// </summary>
public class AvatarShadow : MonoBehaviour
{
    public GameObject BodyObject;

    public void LinkBodyObject(GameObject bodyObject)
    {
        BodyObject = bodyObject;
    }
}
