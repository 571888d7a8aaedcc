/*
 * Heals the owner by a fixed amount and credits the healing to the player who sent the spell.
 */
using UnityEngine;

public class CharacterSpellHeal : CharacterSpellObject
{
	public int HealingHp = 0; //fixed value

	public override void ApplySpellContext(CharacterSpellManager spellManager)
	{
		Character owner = spellManager.GetOwnerCharacter();
		// The score uses the amount AddCurrentHp returns, truncated to int. The floating text
		// always shows the full HealingHp.
		float healedHp = owner.AddCurrentHp(HealingHp);
		owner.DisplayHealText(HealingHp);

		GameStage gameStage = GameStage.GetGameStage();
		if (gameStage != null)
		{
			gameStage.AddPlayerHealScore(SpellSenderPlayerId, (int)healedHp);
		}
	}
}
