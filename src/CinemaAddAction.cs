/*
 * Base for add actions: every hook does nothing, and IsEndAddAction reports finished at once.
 */
using UnityEngine;

public class CinemaAddAction : MonoBehaviour
{
    public virtual void EnterAddAction(CinemaDialog cinemaDialog) { }
    public virtual void UpdateAddAction(CinemaDialog cinemaDialog) { }
    public virtual void ExitAddAction(CinemaDialog cinemaDialog) { }

    public virtual bool IsEndAddAction() { return true; }
}
