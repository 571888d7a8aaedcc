/*
 * Holds a stunned character in place: entry stops movement and plays the stun animation, and each
 * update waits out any unmovable spell before asking the AI brain for the next state, falling back
 * to idle.
 */
using UnityEngine;


public class CharacterStateStun : CharacterState
{
	public CharacterStateStun()
		: base()
	{
	}



	public override CharacterStateParams OnEnterState()
	{
        if (StateManager.OwnerCharacter == null)
        {
            return  null;
        }

        // When the previous state is this same instance, the stun animation is not restarted.
        if (StateManager.GetPrevCharacterState() != this)
        {
            StateManager.OwnerCharacter.PlayAnimation("Stun");
        }
		StateManager.OwnerCharacter.CharacterMovement.Command_InternalStop();

		return	null;
    }



	public override CharacterStateParams	OnUpdateState()
	{
		// The owner is not null-checked here; while an unmovable spell lasts the character stays
		// stunned and the brain is not consulted.
		if (StateManager.OwnerCharacter.HasUnmovableSpell() == true)
		{
			return	null;
		}

		CharacterState.CharacterStateParams	newStateParams = this.StateManager.AiBrain.Think();

		if (newStateParams == null)
		{
			// 대기 상태로 가는 것이 디폴트.
			return	CharacterStateIdle.MakeStateParams();
		}

		// When the brain returns params, the state it chose is entered next.
		return	newStateParams;
	}



	public override void	OnExitState()
	{
	}



	public override CHARACTER_AI_PATTERN	GetClassAiPattern()
	{
		return	CHARACTER_AI_PATTERN.AI_STUN;
	}



	static public CharacterStateParams	MakeStateParams()
	{
		CharacterStateParams stateParams = new CharacterStateParams();
		stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_STUN;

		return	stateParams;
	}



	static public CharacterState.CharacterStateParams	NewStateParams()
	{
		CharacterState.CharacterStateParams	stateParams = new CharacterState.CharacterStateParams();
		stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_STUN;

		return	stateParams;
	}
};
