/// <summary>
/// Holds a cinematic step for a number of update calls. Each update decrements FrameAfter while it
/// is positive, and the action exits once it reaches 0 and the base delay is done; starting from
/// 10, the tenth update can exit. FrameAfter itself is counted down, so it stays at 0 afterwards.
/// </summary>
public class CinemaAction_Frame : CinemaAction
{
    //------------------------------------------------------------------------------------
    public int FrameAfter = 10;

    //------------------------------------------------------------------------------------
    public CinemaAction_Frame()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);
    }

    //------------------------------------------------------------------------------------
    public override void UpdateCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, out bool exitAction)
    {
        exitAction = false;

        if (0 < FrameAfter)
            FrameAfter--;

        bool delayFinished = false;
        base.UpdateCinemaAction(cinemaDialog, sequence, out delayFinished);
        
        if(delayFinished && FrameAfter <= 0)
        {
            exitAction = true;
        }
    }
}
