/*
 * Stores per-stage design values that LevelDesign_Game.MakeLevelDesign_Stage copies into
 * StageData, adding each list entry through its Duplicate().
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDesign_Stage : MonoBehaviour
{
    public bool IsBossStage = false;
    public int TicketCost = 1;
    public string MapName = string.Empty;
    public float PlusMonsterAbility = 0f;
    /// <summary>
    /// Vector3.zero converts implicitly to a Vector2, so this range defaults to (0, 0).
    /// </summary>
    public Vector2 FakedUserGpRange = Vector3.zero;
    public List<Vector2> LevelsDropItemStarRange = new List<Vector2>();

    public List<LevelDesign.DropItemSlot> DropItemSlots = new List<LevelDesign.DropItemSlot>();
    public List<LevelDesign.PlayerReward> WonTeamPlayersRewards = new List<LevelDesign.PlayerReward>();
    public List<LevelDesign.PlayerReward> LostTeamPlayersRewards = new List<LevelDesign.PlayerReward>();
}
