/*
 * Waits TimeAfter seconds of frame time, then exits, but only on an update where the base reports
 * it is waiting for its add actions.
 */
using UnityEngine;

public class CinemaAction_Time : CinemaAction
{   
    public float TimeAfter = 10;

    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);
    }
    public override void UpdateCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, out bool exitAction)
    {
        exitAction = false;

        if (0 < TimeAfter)
        {
            // Decremented in place and not restored in EnterCinemaAction, so a second entry starts
            // from whatever remains.
            TimeAfter -= Time.deltaTime;
        }

        bool isWaitAddAction = false;

        // add action이 없을 때는 바로 exit한다.
        base.UpdateCinemaAction(cinemaDialog, sequence, out isWaitAddAction);

        if (isWaitAddAction)
        {
            // add action이 모두 종료되는 경우까지 기다린다.
            if (TimeAfter <= 0)
            {
                exitAction = true;
            }
        }
    }
}
