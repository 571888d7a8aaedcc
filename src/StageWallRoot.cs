using UnityEngine;

public class StageWallRoot : MonoBehaviour {
    
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


    /// <summary>
    /// Each child marks a wall position. It is drawn in the editor as a sphere with radius 30 plus
    /// a 60 x 1000 x 1000 box.
    /// </summary>
    void OnDrawGizmos()
    {

        Gizmos.color = Color.green;
        foreach (Transform child in transform)
        {
            Gizmos.DrawSphere(child.transform.position, 30);
            Gizmos.DrawWireCube(child.transform.position, new Vector3(60, 1000, 1000));
        }
    }
}
