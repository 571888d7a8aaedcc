/*
 * Attaches a set of follower objects to a leader transform for the life of the action. Enter
 * resolves the leader from LeaderType and LeaderPath, hands it to each follower and activates
 * them. CloseCinemaAction clears the leader and deactivates them again. ExitCinemaAction adds
 * nothing to the base, so followers keep following after exit until the action is closed.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinemaAction_Following : CinemaAction
{
    //------------------------------------------------------------------------------------
    public CINEMA_TARGET_TYPE LeaderType = CINEMA_TARGET_TYPE.CINEMA_SEQUENCE;
    public string LeaderPath;
    public List<CinemaAssist_Follower> Followers = new List<CinemaAssist_Follower>();

    //------------------------------------------------------------------------------------
    public CinemaAction_Following()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        SetFollowingsTargets(cinemaDialog, sequence);

        // Followers are activated even when the leader was not found; in that case they keep
        // whatever leader they already had.
        SetFollowingsActive(true);
    }

    //------------------------------------------------------------------------------------
    public override void ExitCinemaAction(CinemaDialog cinemaDialog, CinemaSequence cinemaSequence)
    {
        base.ExitCinemaAction(cinemaDialog, cinemaSequence);
    }

    //------------------------------------------------------------------------------------
    public override void CloseCinemaAction(CinemaDialog cinemaDialog)
    {
        foreach (CinemaAssist_Follower follower in Followers)
        {
            if (follower == null)
                continue;

            // The leader is cleared before deactivation, so a follower activated again later does
            // not resume tracking this leader.
            follower.LeaderTransform = null;
        }

        SetFollowingsActive(false);
    }

    //------------------------------------------------------------------------------------
    private void SetFollowingsActive(bool active)
    {
        foreach (CinemaAssist_Follower follower in Followers)
        {
            // Null slots in the list are skipped in every loop.
            if (follower == null)
                continue;

            follower.gameObject.SetActive(active);
        }
    }

    //------------------------------------------------------------------------------------
    public void SetFollowingsTargets(CinemaDialog cinemaDialog, CinemaSequence sequence)
    {
        Transform leaderTransform = CinemaDialog.FindTargetObjectByFullPath(LeaderType, LeaderPath, cinemaDialog, sequence, this);
        // A failed lookup is only logged, and the followers are left unchanged.
        if(leaderTransform == null)
        {
            Debug.Log("can not find following leader: LeaderType = " + LeaderType + ", Path = " + LeaderPath);
            return;
        }

        foreach (CinemaAssist_Follower follower in Followers)
        {
            if (follower == null)
                continue;

            follower.LeaderTransform = leaderTransform;
        }
    }
}
