/*
 * An inert state: entering, updating and exiting change nothing, and its updates never request a
 * transition.
 */
using UnityEngine;


public class CharacterStateNone : CharacterState
{
	public CharacterStateNone()
		: base()
	{
	}



    public override CharacterStateParams OnEnterState()
    {
		return	null;
    }



	public override CharacterStateParams OnUpdateState()
	{
		return	null;
	}



	public override void OnExitState()
	{
	}



	public override CHARACTER_AI_PATTERN	GetClassAiPattern()
	{
		return	CHARACTER_AI_PATTERN.AI_NONE;
	}



	/// <summary>
	/// MakeStateParams and NewStateParams build identical params tagged AI_NONE.
	/// </summary>
	static public CharacterStateParams	MakeStateParams()
	{
		CharacterStateParams	stateParams = new CharacterStateParams();
		stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_NONE;

		return	stateParams;
	}



	static public CharacterState.CharacterStateParams	NewStateParams()
	{
		CharacterState.CharacterStateParams	stateParams = new CharacterState.CharacterStateParams();
		stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_NONE;

		return	stateParams;
	}
};
