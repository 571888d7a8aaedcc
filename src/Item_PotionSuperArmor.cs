/*
 * Active potion that, on consumption, creates a super armor spell object initialized with
 * SuperArmorTime. It adds that object with SpellEffect to the owner's spell manager.
 */
using UnityEngine;

public class Item_PotionSuperArmor : Item_Active
{
    public float SuperArmorTime;
	public AttackExtender.SpellEffect SpellEffect;

	public override void ConsumeItem(Character itemOwner)
	{
		CharacterSpellObject spellObject = CharacterSpellManager.CreateSpellObject<CharacterSpellObject>(CHARACTER_SPELL_TYPE.SPELL_SUPER_ARMOR);
		// If no spell object can be created, consuming the item has no effect.
		if (spellObject != null)
		{
            string itemNameId = "Item_PotionSuperArmor";
			spellObject.InitSpellObject(itemNameId, SuperArmorTime, itemOwner);
			spellObject.InitSpellCycleContext(null);
			itemOwner.GetSpellManager().AddSpell(spellObject, SpellEffect);
		}
    }

	public override string GetItemClassType()
	{
		return "ItemClass_PotionSuperArmor";
	}
	
}
