/*
 * Drives the local user's creature skill button. InitUi runs first: it clones the battle
 * creature's icon into the Normal, Pressed and Dimmed button states and caches each state's
 * CooltimeMask renderer. UpdateSpBar then finds the creature in the local player's troop and sets
 * all three masks' alpha to the same charge ratio of its socket skill.
 */
using System;
using UnityEngine;

public class StageCreatureSkillUi : MonoBehaviour
{
	/// <summary>
	/// Filled by StaticGetComponent on the first lookup and reused after that.
	/// </summary>
	private static StageCreatureSkillUi StageCreatureSkillUiComponent;
	/// <summary>
	/// Null until InitUi runs or when the path is missing; SetCooltimeAlpha skips a null renderer.
	/// </summary>
	private SpriteRenderer NormalSpBarRenderer;
	private SpriteRenderer PressedSpBarRenderer;
	private SpriteRenderer DimmedSpBarRenderer;

	public StageCreatureSkillUi()
	{
	}

	public static StageCreatureSkillUi StaticGetComponent()
	{
		if (StageCreatureSkillUi.StageCreatureSkillUiComponent == null) {
			StageCreatureSkillUi.StageCreatureSkillUiComponent = UiBoxes.FindUiComponent<StageCreatureSkillUi>("StageCreatureSkillUi");
		}
		return StageCreatureSkillUi.StageCreatureSkillUiComponent;
	}

	public void InitUi()
	{
		this.SpawnCreatureIcon();
		this.NormalSpBarRenderer = this.GetSpriteRenderer(this.transform, "CreatureSkillButton/Normal/Front/CooltimeMask");
		this.PressedSpBarRenderer = this.GetSpriteRenderer(this.transform, "CreatureSkillButton/Pressed/Front/CooltimeMask");
		this.DimmedSpBarRenderer = this.GetSpriteRenderer(this.transform, "CreatureSkillButton/Dimmed/Front/CooltimeMask");
		return;
	}

	/// <summary>
	/// Returns null when either the root or the child path is missing.
	/// </summary>
	private SpriteRenderer GetSpriteRenderer(Transform targetTransform, String path)
	{
		if (targetTransform != null) {
			Transform target = targetTransform.Find(path);
			if (target != null) {
				return target.gameObject.GetComponent<SpriteRenderer>();
			}
		}
		return null;
	}

	/// <summary>
	/// Each state slot that exists gets its own clone of the icon named by the creature's
	/// CharacterInfoName; a missing prefab, user data, creature or icon skips the whole step.
	/// </summary>
	private void SpawnCreatureIcon()
	{
		PrefabFactory factory = PrefabFactory.GetFactory();
		GameObject creatureIcons = factory.FindPrefab("CreatureIcons");
		if (!(creatureIcons == null)) {
			UserData userData = GameInfo.GetMyUserData();
			if (!(userData == null)) {
				DbCharacterInfo creatureData = userData.FindBattleInCreature();
				if (!(creatureData == null)) {
					Transform iconPrefab = creatureIcons.transform.Find(creatureData.CharacterInfoName);
					if (!(iconPrefab == null)) {
						Transform normalSlot = base.transform.Find("CreatureSkillButton/Normal/Front/CreatureIconSlot");
						Transform pressedSlot = base.transform.Find("CreatureSkillButton/Pressed/Front/CreatureIconSlot");
						Transform dimmedSlot = base.transform.Find("CreatureSkillButton/Dimmed/Front/CreatureIconSlot");
						if (normalSlot != null) {
							GameObject normalIcon = UnityEngine.Object.Instantiate(iconPrefab.gameObject);
							if (normalIcon != null) {
								LocalTransformData.AttachKeepingLocal(normalIcon.transform, normalSlot);
							}
						}
						if (pressedSlot != null) {
							GameObject pressedIcon = UnityEngine.Object.Instantiate(iconPrefab.gameObject);
							if (pressedIcon != null) {
								LocalTransformData.AttachKeepingLocal(pressedIcon.transform, pressedSlot);
							}
						}
						if (dimmedSlot != null) {
							GameObject dimmedIcon = UnityEngine.Object.Instantiate(iconPrefab.gameObject);
							if (dimmedIcon != null) {
								LocalTransformData.AttachKeepingLocal(dimmedIcon.transform, dimmedSlot);
							}
						}
					}
				}
			}
		}
		return;
	}

	/// <summary>
	/// Looks the creature up in the player's troop and does nothing if the player, creature data or
	/// creature is not found.
	/// </summary>
	public void UpdateSpBar()
	{
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player me = playerManager.GetMe();
		if (!(me == null)) {
			DbCharacterInfo creatureData = me.FindBattleInCreature();
			if (!(creatureData == null)) {
				Character creature = me.PlayerTroop.FindCharacter(creatureData.character_id);
				if (!(creature == null)) {
					this.UpdateCreatureSpBar(creature);
				}
			}
		}
		return;
	}

	public void UpdateCreatureSpBar(Character creature)
	{
		Character.CharacterOwnedSkill skill = creature.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);
		if (skill != null) {
			float ratio = 0f;
			float coolAttackPoint = skill.GetCoolAttackPoint();
			if (coolAttackPoint != 0f) {
				// The ratio is taken over AttackPointFullCount charges, e.g. AttackPoint 50, cool
				// point 25 and count 4 gives 0.5; a cool point of 0 counts as full.
				ratio = (skill.AttackPoint / (coolAttackPoint * skill.AttackPointFullCount));
			} else {
				ratio = 1f;
			}
			ratio = Mathf.Clamp(ratio, 0f, 1f);
			this.SetCooltimeAlpha(this.NormalSpBarRenderer, ratio);
			this.SetCooltimeAlpha(this.PressedSpBarRenderer, ratio);
			this.SetCooltimeAlpha(this.DimmedSpBarRenderer, ratio);
		}
		return;
	}

	/// <summary>
	/// Only alpha changes; the RGB channels keep their values.
	/// </summary>
	private void SetCooltimeAlpha(SpriteRenderer cooltimeRenderer, float a)
	{
		if (cooltimeRenderer != null) {
			Color color = cooltimeRenderer.color;
			color.a = a;
			cooltimeRenderer.color = color;
		}
		return;
	}
}
