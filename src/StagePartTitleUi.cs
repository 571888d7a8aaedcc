/*
 * Counts DestroyAfterTime down by frame time and destroys its own GameObject once it reaches zero.
 */
using UnityEngine;

public class StagePartTitleUi : MonoBehaviour
{
    public float DestroyAfterTime;

    void Start()
    {
    }

    void Update()
    {
        DestroyAfterTime -= Time.deltaTime;

        if (DestroyAfterTime <= 0f)
        {
            Destroy(this.gameObject);
        }
    }
}
