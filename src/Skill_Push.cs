/*
 * Pushes the character chosen by GetTargetCharacter when a weapon hit lands. A direction is built
 * from HorizontalPushType and tilted by PushDegree. An instant velocity of PushForce is applied
 * along it, and if the spell time is nonzero a timed force spell of RetainVelocity is added along
 * the same direction. For self-targeted pushes with AutoMoveToTarget set, ComputeAutoTarget calls
 * FindAutoTarget to search the ground the drift would cover and shortens the spell time so the
 * drift ends near that enemy.
 */
using UnityEngine;

public class Skill_Push : AttackExtender
{
	public enum HORIZONTAL_PUSH_TYPE
	{
		TO_CHARACTER,
		TO_PUSH_TARGET_POINT, // PushTargetPoint 로 밈
		TO_CHARACTER_IGNORE_DEGREE, // PushDegree 설정은 무시한다
		TO_ATTACKER_FRONT,
	}

	public float PushForce;
	public float PushDegree;
	public HORIZONTAL_PUSH_TYPE HorizontalPushType; // 밀어내는 방식

	public GameObject PushTargetPoint;

	// 밀려나는 힘
	public float RetainVelocity = 0f;
	/// <summary>
	/// Takes effect only when SpellTarget is ToMe. It shortens the lingering force so the
	/// drift stops near the first enemy found ahead.
	/// </summary>
	public bool AutoMoveToTarget = false;

	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		Character targetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (null == targetCharacter) return;

		// Vector3.forward survives only when attackCharacter is null.
		Vector3 push_vector = Vector3.forward;
		if (null != attackCharacter)
		{
			if (HORIZONTAL_PUSH_TYPE.TO_PUSH_TARGET_POINT == HorizontalPushType && null != PushTargetPoint)
			{
				// Measured from this component's own object, not from the attacker; y is zeroed so
				// the PushDegree tilt starts from a flat direction.
				push_vector = PushTargetPoint.transform.position - gameObject.transform.position;
				push_vector.y = 0;
			}
			else if (HORIZONTAL_PUSH_TYPE.TO_CHARACTER == HorizontalPushType && null != victimCharacter)
			{
				push_vector = victimCharacter.gameObject.transform.position - attackCharacter.gameObject.transform.position;
				push_vector.y = 0;
			}
			else if (HORIZONTAL_PUSH_TYPE.TO_CHARACTER_IGNORE_DEGREE == HorizontalPushType && null != victimCharacter)
			{
				push_vector = victimCharacter.gameObject.transform.position - attackCharacter.gameObject.transform.position;
				// Keeps its vertical component, and the tilt block below is skipped for this type.
				push_vector.Normalize(); // 이 타입의 경우는 normalize 한다
			}
			else if(HORIZONTAL_PUSH_TYPE.TO_ATTACKER_FRONT == HorizontalPushType)
			{
				push_vector = attackCharacter.GetCharacterForward();
				push_vector.y = 0;
			}
			else
			{
				// Also reached when TO_PUSH_TARGET_POINT has no point set, or when a
				// character-based type has a null victim.
				push_vector = attackCharacter.GetCharacterForward();
				push_vector.y = 0;
			}
		}

		if (HORIZONTAL_PUSH_TYPE.TO_CHARACTER_IGNORE_DEGREE != HorizontalPushType)
		{
			// 법선벡터를 구한다
			Vector3 cross = Vector3.Cross(push_vector, Vector3.up);
			float cross_size = cross.magnitude;
			// The cross product is near zero when push_vector is vertical or zero, e.g. attacker
			// and victim at the same x and z give a zero vector, so the push goes straight up.
			if (cross_size > 0.001f)
			{
				// PushDegree 만큼 회전시킨다
				float rot_degree = PushDegree;
				// Rotating about the horizontal axis perpendicular to the push tilts it by
				// PushDegree in its vertical plane; 0 leaves it flat. The normalize that follows
				// makes the TO_CHARACTER raw distance vector unit length, so PushForce does not
				// grow with distance.
				Quaternion change_rot = Quaternion.AngleAxis(rot_degree, cross);
				push_vector = change_rot * push_vector;
				// normalize 한다
				push_vector.Normalize();
			}
			else
			{
				// 이 경우는 위, 아래 방향 벡터라 디폴트 up 방향으로 pushing 한다
				push_vector = Vector3.up;
			}
		}

		// skill spell 할당
		float spell_time = SpellTime;
		// 자동 위치 이동 방식 검사
		if (AutoMoveToTarget && SpellTarget == SPELL_TARGET.ToMe)
		{
			// May shorten spell_time; the bool result is ignored.
			ComputeAutoTarget(attackCharacter, ref spell_time);
		}

		if (0.0f != PushForce)
		{
			// 즉시 밀어내는 힘 처리
			Vector3 push_velocity = push_vector * PushForce;

			bool is_safe_invoke_velocity = false;
			Character.CharacterOwnedSkill playing_skill = targetCharacter.GetPlayingOwnedSkill();
			// The instant velocity is skipped when another character's playing skill has a higher
			// SkillPriority value than this weapon's skill.
			if (null != playing_skill && targetCharacter != attackCharacter)
				if ((int)weaponObject.GetWeaponParamData().SkillPrefab.SkillPriority < (int)playing_skill.AttachedSkill.SkillPriority)
					is_safe_invoke_velocity = true;

			if (false == is_safe_invoke_velocity)
			{
				if (SpellTarget == SPELL_TARGET.ToMe)
				{
					targetCharacter.SetPushedVelocity(push_velocity, SpellTarget);
				}
				else
				{
					// Remote characters get neither a local velocity nor a relay; local ones get
					// both.
					if (!targetCharacter.IsRemoteCharacter())
					{
						targetCharacter.SetPushedVelocity(push_velocity, SpellTarget);

						MultiplayGame multiplay_game = MultiplayGame.GetMultiplayGame();
						if (null != multiplay_game)
							multiplay_game.SendRelay_SkillPush(targetCharacter, push_velocity);
					}
				}
			}
		}

		if (0f != spell_time)
		{
			CharacterSpellForce spell_force = CharacterSpellManager.CreateSpellObject<CharacterSpellForce>(CHARACTER_SPELL_TYPE.SPELL_FORCE);
			if (null != spell_force)
			{
				CharacterSpellManager spell_manager = targetCharacter.GetSpellManager();

				spell_force.InitSpellObject(SpellId, spell_time, attackCharacter);
				spell_force.InitSpellCycleContext(GetSpellCycleContext());
				// The lingering force reuses the push direction scaled by RetainVelocity and lasts
				// spell_time.
				spell_force.ForceValue = push_vector * RetainVelocity;

				spell_manager.AddSpell(spell_force, GetSpellEffect());
			}
		}
	}

	// 다음 위치에서 적을 찾는다
	private Character FindAutoTarget(Character attackCharacter)
	{
		// bounds 인포 찾기
		Character.CharacterOwnedSkill owned_skill = attackCharacter.GetPlayingOwnedSkill();
		if (null == owned_skill) return null;

		// Distance the lingering force would carry, e.g. RetainVelocity 4 and SpellTime 2 give 8
		// units.
		float retain_distance = RetainVelocity * SpellTime;
		Bounds invoke_bounds = owned_skill.AttachedSkill.GetInvokeBoxBounds();
		Vector3 bounds_center = invoke_bounds.center;
		Vector3 bounds_size = invoke_bounds.size;
		// Only x is moved: the box starts at the attacker and spans retain_distance along the
		// facing x, while y and z keep the skill's invoke box values.
		bounds_center.x = attackCharacter.transform.position.x + (attackCharacter.GetCharacterDirection().x * (retain_distance * 0.5f));
		bounds_size.x = retain_distance;
		invoke_bounds.center = bounds_center;
		invoke_bounds.size = bounds_size;

		Character candidate_character = Skill.FindAttackableActorByBounds(attackCharacter, attackCharacter.transform.position, invoke_bounds, attackCharacter.TeamId, OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY);
		return candidate_character;
	}

	// 움직일 수 있는 스킬 timer 거리보다 멀어지기 전까지 시간을 반환한다
	private bool ComputeAutoTarget(Character attackCharacter, ref float spellTime)
	{
		if (0 == spellTime) return false;
		if (0 == RetainVelocity) return false;
		if (null == attackCharacter) return false;

		// 캐릭터가 잡히는지 검사한다
		Character target_character = FindAutoTarget(attackCharacter);
		if (null == target_character) return false;

		Vector3 distance_vector = (target_character.transform.position - attackCharacter.transform.position);
		// 역방향 검사
		if (180f < Vector3.Angle(attackCharacter.GetCharacterDirection(), distance_vector)) return false;

		// Only the x distance counts toward the shortened time.
		float distance_x = Mathf.Abs(distance_vector.x);
		float retain_distance = RetainVelocity * SpellTime;
		if (retain_distance < 1f) return false;

		// E.g. spellTime 2, retain_distance 8 and a target 3 units away on x give 0.75; a target
		// beyond 8 units is clamped back to SpellTime.
		spellTime = spellTime * distance_x / retain_distance;
		if (SpellTime < spellTime)
			spellTime = SpellTime;

		return true;
	}
}
