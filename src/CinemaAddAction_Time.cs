/*
 * Counts TimeAfter down by frame time and reports finished once it is zero or below.
 */
using UnityEngine;

public class CinemaAddAction_Time : CinemaAddAction
{
    public float TimeAfter = 10;

    public override void UpdateAddAction(CinemaDialog cinemaDialog)
    {
        // Counting stops once the value is negative; at exactly zero one more frame is subtracted,
        // which still reads as finished.
        if (TimeAfter < 0)
        {
            return;
        }

        TimeAfter -= Time.deltaTime;
    }

    public override bool IsEndAddAction()
    {
        // 다 종료되어서, 프라퍼티 체크
        if (TimeAfter <= 0)
        {
            return true;
        }

        return false;
    }
}
