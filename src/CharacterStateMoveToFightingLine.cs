/*
 * Walks the owner forward along its facing in short move commands until it reaches its fighting
 * line, measured against the enemy team's HEAD-located character. When a command finishes, a melee
 * character attacks at once if FindSkillToAttack yields a target. Otherwise IsInFightingLine
 * decides among three outcomes: ask the AI brain, go idle when no head character is found, or
 * issue another move. IsInFightingLine and IsInFleeLine are static x-axis distance tests that
 * other states can call.
 */
using System;
using UnityEngine;

public class CharacterStateMoveToFightingLine : CharacterState
{
	private const float ApproachMotionUpdateInterval = 0.2f;
	/// <summary>
	/// Shrinks a melee character's approach line so it stops slightly inside its shortest melee
	/// range.
	/// </summary>
	private const float MellApproachRatio = 0.9f;
	private CharacterStateMove StateMove;

	public override CharacterState.CharacterStateParams OnEnterState()
	{
		StateMove = (CharacterStateMove)ParentState;
		StateMove.OnEnterState();

		// The first short move is issued on entry; each later one follows a finished move in
		// OnUpdateState.
		MoveToFightingLine();
		return null;
	}

	public override CharacterState.CharacterStateParams OnUpdateState()
	{
		if (StateManager.OwnerCharacter == null) return null;
		if (StateManager.OwnerCharacter.HasUnmovableSpell())
		{
			// cannot moving.
			return null;
		}

		if (StateManager.OwnerCharacter.CharacterMovement.InternalForce.MovementIsDone == true)
		{
			// if ownerCharacter is melee, then it must attack target immediately.
			if (StateManager.OwnerCharacter.IsMeleeCharacter())
			{
				// attack nearest enemy character.
				Character target;
				// Only the target is checked afterward; the returned skill is passed on as is.
				Character.CharacterOwnedSkill ownedSkillToAttack = StateManager.OwnerCharacter.FindSkillToAttack(SKILL_TRIGGER_TYPE.TRIGGER_ANY, out target);
				if (target != null)
				{
					// The target's current position is used as the skill target point.
					CharacterState.CharacterStateParams stateParam = CharacterStateSkill.MakeStateParams(target, target.transform.position, ownedSkillToAttack, false, false, (uint)DateTime.Now.Ticks);
					return stateParam;
				}
			}

			bool retIsComputed;
			if (IsInFightingLine(StateManager.OwnerCharacter, out retIsComputed))
			{
				CharacterStateParams ret = StateManager.AiBrain.ThinkAgain();
				if (ret != null)
				{
					return ret;
				}
				return CharacterStateIdle.MakeStateParams();
			}
			else if (retIsComputed == false)
			{
				return CharacterStateIdle.MakeStateParams();
			}

			// Reached only when a head character exists but is still beyond the line, so the
			// character advances in steps of about 0.2 s and re-checks after each.
			MoveToFightingLine();
		}

		return null;
	}

	public override void OnExitState()
	{
		StateParams = null;
		StateMove.OnExitState();
	}

	private void MoveToFightingLine()
	{
		// The direction comes from the character's facing, not from the enemy's position.
		Vector3 approachDir = StateManager.OwnerCharacter.GetFlipDirection();
		StateManager.OwnerCharacter.CharacterMovement.Command_MoveToward(approachDir, CharacterMovement.GetCurrentSpeed(StateManager.OwnerCharacter), 1000000.0f, CharacterStateMoveToFightingLine.ApproachMotionUpdateInterval, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);
	}

	public static bool IsInFightingLine(Character character, out bool isComputed)
	{
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		PlayTeam enemyTeam = playerManager.FindEnemyTeam(character.TeamId);
		Vector3 foundLocation;
		Character target = enemyTeam.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.HEAD, null, out foundLocation);
		isComputed = (target != null);

		if (target == null)
		{
			return false;
		}

        // Distance along x only, minus the character's own radius. Example: x 500, found x 300,
        // radius 20 gives 180.
        float distanceAfterFront = Mathf.Abs(character.transform.position.x - foundLocation.x) - character.GetCharacterControllerRadius();
        
		float fightingLine = 0;
		// Example: melee range 100 and radius 20 give (100 - 20) × 0.9 = 72. With GetFightingLine
		// 50, the line is 72, so a distance of 180 returns false and the character keeps moving.
		if (character.IsMeleeCharacter())
		{
			float approachLine = (character.GetMinMeleeSkillRange() - character.GetCharacterControllerRadius());
			approachLine *= MellApproachRatio;
			fightingLine = Mathf.Max(character.GetFightingLine(), approachLine);
		}
		else
		{
			fightingLine = character.GetFightingLine();
		}

		if (distanceAfterFront < fightingLine)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public static bool IsInFleeLine(Character character, out bool isComputed)
	{
		// Melee characters return false with isComputed false, the same result as when no head
		// character is found.
		isComputed = false;
		if (character.IsMeleeCharacter())
		{
			return false;
		}

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		PlayTeam enemyTeam = playerManager.FindEnemyTeam(character.TeamId);
		Vector3 foundLocation;
		Character target = enemyTeam.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.HEAD, null, out foundLocation);
		isComputed = (target != null);

		if (target == null)
		{
			return false;
		}


        float distanceAfterFront = Mathf.Abs(character.transform.position.x - foundLocation.x) - character.GetCharacterControllerRadius();

		// Uses the flee line in place of the fighting line, with the same x-axis distance measure.
		if (distanceAfterFront < character.GetFleeLine())
		{
			return true;
		}

		return false;
	}

	public override CHARACTER_AI_PATTERN GetClassAiPattern()
	{
		return CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE;
	}

	/// <summary>
	/// Plain base params with no extra fields; NewStateParams builds the same thing.
	/// </summary>
	public static CharacterState.CharacterStateParams MakeStateParams()
	{
		return new CharacterState.CharacterStateParams()
		{
			AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE
		};
	}

	public static CharacterState.CharacterStateParams NewStateParams()
	{
		return new CharacterState.CharacterStateParams()
		{
			AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE
		};
	}
}
