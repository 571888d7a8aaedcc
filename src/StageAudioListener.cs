/*
 * Moves this object to the followed object's position every frame; rotation is not copied, and it
 * stays put while the target is null or destroyed.
 */
using UnityEngine;

public class StageAudioListener : MonoBehaviour
{
    GameObject FollowingObject;

    //-------------------------------------------------------------------------
    void Update()
    {
        if (FollowingObject != null)
        {
            transform.position = FollowingObject.transform.position;
        }
    }

    //-------------------------------------------------------------------------
    public void SetFollowingObject(GameObject followingObject)
    {
        FollowingObject = followingObject;
    }
}
