/*
 * Stores and runs every spell on one character. Spell objects are kept in one list per spell type,
 * indexed by the type's integer value. The static factory creates objects and stamps their type.
 * AddSpell attaches any visual effect and files the object, replacing an entry with the same
 * SpellId. UpdateSpells lets each object decide whether it expires. The Compute methods hand one
 * type's list to the matching subclass's static aggregator. Everything works on the single owner
 * character given at construction.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterSpellManager
{
    //Each character can have multiple spells of many object types
    public const string SpellName_OnDirectingSpeed = "Spell_OnDirectingSpeed";
    private Character OwnerCharacter = null;
    /// <summary>
    /// The constructor fills all 12 slots, so no slot is null afterwards. Each lookup by
    /// (int)spellType relies on the type's value being below 12.
    /// </summary>
    public List<CharacterSpellObject>[] CharacterSpellTypeList = new List<CharacterSpellObject>[12];

    public CharacterSpellManager(Character ownerCharacter)
    {
        OwnerCharacter = ownerCharacter;

        for (int i = 0; i < 12; ++i)
        {
            CharacterSpellTypeList[i] = new List<CharacterSpellObject>();
        }
    }

    /// <summary>
    /// Returns 0 when there is no owner instead of failing; otherwise it forwards the owner's own
    /// delta time.
    /// </summary>
    public float GetDeltaTime()
    {
        if (OwnerCharacter == null)
        {
            return 0;
        }
        return OwnerCharacter.GetDeltaTime();
    }

    /// <summary>
    /// Walks the list from the end so that RemoveAt(i) shifts only entries already visited; a
    /// forward loop would skip the entry after each removal. Each object reports expiry through the
    /// out flag, and RemoveSpell runs while the entry is still in the list.
    /// </summary>
    public void UpdateSpellType(CHARACTER_SPELL_TYPE spellType)
    {
        List<CharacterSpellObject> typeList = CharacterSpellTypeList[(int)spellType];

        for (int i = typeList.Count - 1; i >= 0; --i)
        {
            bool remove = false;
            typeList[i].UpdateSpell(this, out remove);
            if (remove)
            {
                typeList[i].RemoveSpell(this);
                typeList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Types are updated in index order 0 to 11 within one call.
    /// </summary>
    public void UpdateSpells()
    {
        for (int i = 0; i < 12; ++i)
        {
            UpdateSpellType((CHARACTER_SPELL_TYPE)i);
        }
    }

    public Character GetOwnerCharacter()
    {
        return OwnerCharacter;
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes made by a caller change the manager's storage.
    /// </summary>
    private List<CharacterSpellObject> GetCharacterSpellTypeObjects(CHARACTER_SPELL_TYPE spellType)
    {
        List<CharacterSpellObject> spellObjects = CharacterSpellTypeList[(int)spellType];
        return spellObjects;
    }


    /// <summary>
    /// False for an empty list; true as soon as one object of the type is stored.
    /// </summary>
    public bool HasSpellTypeObject(CHARACTER_SPELL_TYPE spellType)
    {
        List<CharacterSpellObject> spellObjects = CharacterSpellTypeList[(int)spellType];
        if (spellObjects == null)
        {
            return false;
        }
        if (spellObjects.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Linear search that returns the first match on both sender id and spell id, or null. The same
    /// name sent by two different senders gives two separate entries.
    /// </summary>
    public CharacterSpellObject FindSpellObject(CHARACTER_SPELL_TYPE spellType, string spellName, ulong spellSenderCharacterId)
    {
        List<CharacterSpellObject> spellObjects = GetCharacterSpellTypeObjects(spellType);
        foreach (CharacterSpellObject spellObject in spellObjects)
        {
            if (spellObject.GetSpellSender() == spellSenderCharacterId && spellObject.GetSpellId() == spellName)
            {
                return spellObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Within one type list, at most one object is kept per non-empty SpellId, whatever its sender.
    /// Objects with an empty SpellId are always appended, so they can stack. The new object always
    /// ends up last in the list.
    /// </summary>
    private void AddSpellObject(CharacterSpellObject spellObject)
    {
        List<CharacterSpellObject> spellObjects = GetCharacterSpellTypeObjects(spellObject.GetSpellType());

        if (spellObject.SpellId != string.Empty)
        {
            int index = spellObjects.FindIndex(x => x.SpellId == spellObject.SpellId);
            if (index != -1)
            {
                // The new object merges from the old entry before the old entry's effect object is
                // detached and the entry is dropped.
                spellObject.MergeSpellObject(spellObjects[index]);
                spellObjects[index].RemoveSpellEffectObject(OwnerCharacter);
                spellObjects.RemoveAt(index);
            }
        }

        spellObjects.Add(spellObject);
    }

    //spell object의 storage에서 이름으로 특정 spell을 spell valid time에 상관 없이 remove시킨다.
    public void RemoveSpellObject(CHARACTER_SPELL_TYPE spellType, string spellName, ulong spellSenderCharacterId = 0)
    {
        CharacterSpellObject spellObject = FindSpellObject(spellType, spellName, spellSenderCharacterId);
        if (spellObject == null)
        {
            return;
        }

        List<CharacterSpellObject> spellObjects = GetCharacterSpellTypeObjects(spellType);
        // The index is found by reference to the exact instance FindSpellObject returned. When
        // spellSenderCharacterId is left at its default, only objects whose sender id is 0 can
        // match.
        int index = spellObjects.FindIndex(x => x == spellObject);
        if (index != -1)
        {
            spellObject.RemoveSpell(this);
            spellObjects.RemoveAt(index);
        }
    }

    /// <summary>
    /// Removes the effect objects of every type from the owner, but leaves the spell objects in
    /// their lists.
    /// </summary>
    public void RemoveAllSpellEffectObject()
    {
        foreach (List<CharacterSpellObject> spellObjects in CharacterSpellTypeList)
        {
            foreach (CharacterSpellObject spellObject in spellObjects)
            {
                spellObject.RemoveSpellEffectObject(OwnerCharacter);
            }
        }
    }

    /// <summary>
    /// Several types (stun, anti-stun, branch skill, super armor, effect) get a plain
    /// CharacterSpellObject, and SPELL_FROZEN builds a CharacterSpellAnimSpeed. The stamped type
    /// decides which list AddSpellObject files the object into. A type missing from the switch is
    /// logged and yields null.
    /// </summary>
    public static CharacterSpellObject CreateCharacterSpellObject(CHARACTER_SPELL_TYPE spellType)
    {
        CharacterSpellObject spellObject = null;
        switch (spellType)
        {
            case CHARACTER_SPELL_TYPE.SPELL_ANIM_SPEED:
                {
                    spellObject = new CharacterSpellAnimSpeed();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_FROZEN:
                {
                    spellObject = new CharacterSpellAnimSpeed();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_STATUS:
                {
                    spellObject = new CharacterSpellStatus();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_STUN:
                {
                    spellObject = new CharacterSpellObject();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_ANTI_STUN:
                {
                    spellObject = new CharacterSpellObject();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_HEAL:
                {
                    spellObject = new CharacterSpellHeal();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_SCALE:
                {
                    spellObject = new CharacterSpellScale();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_FORCE:
                {
                    spellObject = new CharacterSpellForce();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_BRANCH_SKILL:
                {
                    spellObject = new CharacterSpellObject();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_SUPER_ARMOR:
                {
                    spellObject = new CharacterSpellObject();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_AGGRO:
                {
                    spellObject = new CharacterSpellAggro();
                }
                break;
            case CHARACTER_SPELL_TYPE.SPELL_EFFECT:
                {
                    spellObject = new CharacterSpellObject();
                }
                break;
        }

        if (spellObject != null)
        {
            spellObject.SetSpellType(spellType);
            return spellObject;
        }

        CDebug.Log("Un-registered spell type:" + spellType.ToString());
        return null;
    }

    /// <summary>
    /// Reads only the SPELL_ANIM_SPEED list, so anim-speed objects filed under SPELL_FROZEN do not
    /// count here.
    /// </summary>
    public float ComputeCharacterAnimSpeed()
    {
        List<CharacterSpellObject> spellObjects = GetCharacterSpellTypeObjects(CHARACTER_SPELL_TYPE.SPELL_ANIM_SPEED);
        return CharacterSpellAnimSpeed.ComputeCharacterAnimSpeed(spellObjects);
    }

    public float ComputeCharacterScale()
    {
        List<CharacterSpellObject> spellObjects = GetCharacterSpellTypeObjects(CHARACTER_SPELL_TYPE.SPELL_SCALE);
        return CharacterSpellScale.ComputeCharacterScale(spellObjects);
    }

    public Vector3 ComputeCharacterForce()
    {
        List<CharacterSpellObject> spellObjects = GetCharacterSpellTypeObjects(CHARACTER_SPELL_TYPE.SPELL_FORCE);
        return CharacterSpellForce.ComputeCharacterForce(spellObjects);
    }

    public float[] ComputeCharacterStatus()
    {
        List<CharacterSpellObject> spellObjects = GetCharacterSpellTypeObjects(CHARACTER_SPELL_TYPE.SPELL_STATUS);

        float[] statusProps = CharacterSpellStatus.ComputeStatus(spellObjects);

        return statusProps;
    }

    public float ComputeCharacterAggro()
    {
        List<CharacterSpellObject> spellObjects = GetCharacterSpellTypeObjects(CHARACTER_SPELL_TYPE.SPELL_AGGRO);
        return CharacterSpellAggro.ComputeCharacterAggro(spellObjects);
    }

    /// <summary>
    /// Adds an anim-speed object under the fixed name SpellName_OnDirectingSpeed, with
    /// directingTimeScale as its multiplier and no visual effect. Because the name is not empty,
    /// calling this again replaces the earlier directing-speed object through the merge in
    /// AddSpellObject. RemoveDirectingSpeedSpell looks it up with sender id 0.
    /// </summary>
    public void AddDirectingSpeedSpell(float directingTimeScale)
    {
        CharacterSpellAnimSpeed spellObject = CreateSpellObject<CharacterSpellAnimSpeed>(CHARACTER_SPELL_TYPE.SPELL_ANIM_SPEED);
        if (spellObject == null)
        {
            return;
        }

        spellObject.InitSpellObject(SpellName_OnDirectingSpeed, -1.0f, null);
        spellObject.InitSpellCycleContext(null);

        spellObject.SpeedValue = directingTimeScale;
        AddSpell(spellObject, null);
    }

    public void RemoveDirectingSpeedSpell()
    {
        RemoveSpellObject(CHARACTER_SPELL_TYPE.SPELL_ANIM_SPEED, SpellName_OnDirectingSpeed, 0);
    }

    /// <summary>
    /// A null from the factory passes through the cast as null. If the factory maps the type to a
    /// different class, the cast throws InvalidCastException; for example,
    /// CreateSpellObject&lt;CharacterSpellHeal&gt;(SPELL_STUN) throws.
    /// </summary>
    public static T CreateSpellObject<T>(CHARACTER_SPELL_TYPE spellType) where T : CharacterSpellObject
    {
        return (T)CreateCharacterSpellObject(spellType);
    }

    /// <summary>
    /// With an effect prefab, an instance is placed at the owner's anchor for EffectAnchor. It is
    /// attached so that it flips with the character, or stays unflipped when EffectIsUnflip is set.
    /// It is stored on the new object before filing, so on a SpellId clash only the old object's
    /// effect is removed.
    /// </summary>
    public void AddSpell(CharacterSpellObject spellObject, AttackExtender.SpellEffect spellEffect = null)
    {
        if (spellEffect != null && spellEffect.EffectPrefab != null)
        {
            Vector3 anchor = OwnerCharacter.GetCharacterAnchorPosition(spellEffect.EffectAnchor);
            GameObject obj = (GameObject)GameObject.Instantiate(spellEffect.EffectPrefab);
            
            if (spellEffect.EffectIsUnflip == false)
            {
                OwnerCharacter.AttachEffectObject(obj, anchor);
            }else
            {
                OwnerCharacter.AttachNoFlipEffectObject(obj, anchor);
            }

            spellObject.SetSpawnedEffect(obj);
        }

        AddSpellObject(spellObject);
    }
}
