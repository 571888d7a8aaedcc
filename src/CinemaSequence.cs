/*
 * Runs the CinemaAction children under its "Actions" transform one after another. It enters the
 * action at ActionIndex and updates it each frame; when the action reports exit, it exits that
 * action and enters the next in the same call. The action list is rebuilt on each EnterSequence
 * but ActionIndex is kept, so SetActionIndex before entry chooses the first action. The sequence
 * reports exit one update after its last action exits.
 */
using UnityEngine;
using System.Collections.Generic;

public class CinemaSequence : MonoBehaviour {

    private int ActionIndex;
    private List<CinemaAction> CinemaActions = new List<CinemaAction>();

    public List<CinemaAction> GetActions()
    {
        return CinemaActions;
    }

    public int GetActionIndex()
    {
        return ActionIndex;
    }

    public void SetActionIndex(int actionIndex)
    {
        ActionIndex = actionIndex;
    }

    public bool IsOverAction()
    {
        // True once ActionIndex is past the last action, including for a sequence with no actions.
        return CinemaActions.Count <= ActionIndex;
    }

    public CinemaAction GetCurrentAction()
    {
        if (IsOverAction())
        {
            return null;
        }

        return CinemaActions[ActionIndex];
    }

    public void IncActionIndex()
    {
        ++ActionIndex;
    }

    private void GahterCinemaActions()
    {
        Transform actionRoot = transform.Find("Actions");

        CinemaActions.Clear();
        foreach (Transform child in actionRoot)
        {
            CinemaAction addChild = child.gameObject.GetComponent<CinemaAction>();
            // A child without a CinemaAction component still adds a null entry.
            CinemaActions.Add(addChild);
        }
    }

    public void EnterSequence(CinemaDialog cinemaDialog)
    {
        GahterCinemaActions();

        GameObjectActiveSetter.SetActiveOneChildren(transform, true);

        if (ActionIndex < CinemaActions.Count)
        {
            // Actions are entered with a null parent action.
            CinemaActions[ActionIndex].EnterCinemaAction(cinemaDialog, this, null);
        }
    }

    public void UpdateSequence(CinemaDialog cinemaDialog, out bool exitSequence)
    {
        exitSequence = false;

        // ActionIndex가 Action의 갯수를 넘은 경우는 끝난 것으로 간주한다.
        if (CinemaActions.Count <= ActionIndex)
        {
            exitSequence = true;
            return;
        }

        bool exitAction = false;
        CinemaActions[ActionIndex].UpdateCinemaAction(cinemaDialog, this, out exitAction);
        if (exitAction)
        {
            // Action이 끝난 경우 처리
            CinemaActions[ActionIndex].ExitCinemaAction(cinemaDialog, this);

            // Action 간 전환을 한다.
            ActionIndex++;
            // Past the last action nothing is entered; the next UpdateSequence call then reports
            // the sequence as exited.
            if (ActionIndex < CinemaActions.Count)
            {                
                CinemaActions[ActionIndex].EnterCinemaAction(cinemaDialog, this, null);
            }
        }
    }

    public void ExitSequence(CinemaDialog cinemaDialog)
    {
    }
}
