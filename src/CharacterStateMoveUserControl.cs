/*
 * Lets a player steer a character as a child of the move state. On entry it enters the parent,
 * records whether the character has a user controller, and zeroes the speed if the character is
 * not controllable. Each update drives the moving animation; with a controller, input sets the
 * speed factor and releasing input switches to idle, while without one the character is moved only
 * through SetMovementByRemoteUser.
 */
using UnityEngine;
using System;


public class CharacterStateMoveUserControl : CharacterState
{
	CharacterStateMove	StateMove;

	/// <summary>
	/// Reads the player's input; its OwnerCharacter is rebound on each entry.
	/// </summary>
	CharacterMovingControlAsist	MovingControlAsist = new CharacterMovingControlAsist();
	bool	IsRemoteControl;



	public CharacterStateMoveUserControl()
		: base()
	{
	}



	public override CharacterStateParams	OnEnterState()
	{
		this.StateMove = (CharacterStateMove)(this.ParentState);
		this.StateMove.OnEnterState();

        if (StateManager.OwnerCharacter == null)
        {
            return  null;
        }

		// Comparing the controller object with false is true when no controller exists; the result
		// stays fixed for the whole stay in this state.
		this.IsRemoteControl = (StateManager.OwnerCharacter.GetUserController() == false);
		if (StateManager.OwnerCharacter.IsControllable() == false)
		{
			this.StateMove.SetControllingMovingSpeed(0.0f);
			this.StateMove.UpdateMovingAnimation();
		}

		this.MovingControlAsist.OwnerCharacter = StateManager.OwnerCharacter;

		return	null;
	}



	public override CharacterStateParams OnUpdateState()
	{
		// Animation is updated for remote characters too, whose speed comes from
		// SetMovementByRemoteUser.
		this.StateMove.UpdateMovingAnimation();

		if (this.IsRemoteControl == true)
		{
			return	null;
		}

		float	controllingSpeed;
		Boolean	inputIsOn;
		Vector2	moveDir;
		MovingControlAsist.UpdateInput(true, out controllingSpeed, out inputIsOn, out moveDir);

		this.StateMove.SetControllingMovingSpeed(controllingSpeed);

		if (inputIsOn == false)
		{
			return	CharacterStateIdle.MakeStateParams();
		}

		return	null;
	}



	public override void OnExitState()
	{
		this.StateMove.OnExitState();
		// Leaves the shared move state with a speed factor of 1.0 instead of the last input value.
		this.StateMove.SetControllingMovingSpeed(1.0f);
	}



	public override void SetMovementByRemoteUser(RelayPackets.TransformData transformData, UnityEngine.Vector3 toward, float speed)
	{
        if (StateManager.OwnerCharacter == null)
        {
            return;
        }

        // The transform is snapped to the received data before the move command, so motion
        // continues from the sender's position.
        transformData.CopyTo(StateManager.OwnerCharacter.transform);

        StateManager.OwnerCharacter.CharacterMovement.Command_MoveToward(toward,
																		speed,
																		1000000.0f,
																		1000000.0f,
																		true,
																		CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);
		StateMove.SetControllingMovingSpeed(1.0f);
		StateMove.UpdateMovingAnimation();
	}



	public override CHARACTER_AI_PATTERN	GetClassAiPattern()
	{
		return	CHARACTER_AI_PATTERN.AI_USER_CONTROL;
	}



	static public CharacterStateParams	MakeStateParams()
	{
		CharacterStateParams	stateParams;

		stateParams = new CharacterStateParams();
		stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_USER_CONTROL;

		return	stateParams;
	}



	static public CharacterState.CharacterStateParams	NewStateParams()
	{
		CharacterState.CharacterStateParams	stateParams;
		stateParams = new CharacterState.CharacterStateParams();
		stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_USER_CONTROL;

		return	stateParams;
	}
};
