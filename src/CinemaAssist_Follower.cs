using UnityEngine;

/// <summary>
/// 대장을 따라서 UI를 이동시킨다.
/// </summary>
public class CinemaAssist_Follower : MonoBehaviour
{
    /// 대장
    public Transform LeaderTransform;

	public void Update () {
        if (LeaderTransform != null)
        {
            // leader를 쫒아간다.
            UpdateUiPosition(gameObject, LeaderTransform);
        }
	}

    /// <summary>
    /// Only x and y follow the leader's world position. z keeps the follower's own value.
    /// </summary>
    private void UpdateUiPosition(GameObject follower, Transform leaderTransform)
    {
        // follower의 위치를 대장에 맞춘다.
        Vector3 position = follower.transform.position;
        position.x = leaderTransform.position.x;
        position.y = leaderTransform.position.y;
        follower.transform.position = position;
    }
}
