/*
 * Each frame, copies the Leader's world x, y or z onto this object's position for each enabled
 * Follow flag and keeps its own value on the other axes; it does nothing while Leader is unset.
 */
using UnityEngine;

public class ObjectFollower : MonoBehaviour 
{
    public Transform Leader;
    public bool FollowX = false;
    public bool FollowY = false;
    public bool FollowZ = false;


	void Update () 
	{
        if (Leader != null)
        {
            UpdateFollowingData();
        }
	}

    private void UpdateFollowingData()
    {
        Vector3 followingPosition = transform.position;
        if (FollowX)
        {
            followingPosition.x = Leader.position.x;
        }

        if (FollowY)
        {
            followingPosition.y = Leader.position.y;
        }

        if (FollowZ)
        {
            followingPosition.z = Leader.position.z;
        }

        transform.position = followingPosition;
    }
}
