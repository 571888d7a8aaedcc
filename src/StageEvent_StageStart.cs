/*
 * Removes its own GameObject at Start, but only when a GameStage exists.
 */
using UnityEngine;

public class StageEvent_StageStart : MonoBehaviour
{
    void Start()
    {
        GameStage gameStage = GameStage.GetGameStage();
        if (gameStage == null) return;

        Destroy(this.gameObject);
    }
}
