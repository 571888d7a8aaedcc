/*
 * Holds one active spell on a character: the casting player and character ids, the spell id, the
 * remaining and elapsed time, a periodic tick context and an optional spawned visual effect. A
 * CharacterSpellManager drives it through UpdateSpell, which first calls ApplyUpdatingSpell, then,
 * while ticks remain, counts down to the next tick and calls ApplySpellContext, and finally counts
 * down the remaining time and reports expiry through its out flag. Subclasses change behaviour by
 * overriding these two hooks, RemoveSpell and MergeSpellObject. A negative remaining time keeps
 * the spell alive with no timer.
 */
using UnityEngine;

// 스펠 관리 class
public class CharacterSpellObject
{
	//----------------------------------------------
	// Spell Data
	//----------------------------------------------
	public AttackExtender.SpellContext SpellCycleContext = new AttackExtender.SpellContext();

    /// <summary>
    /// UpdateSpell treats any negative remaining time as endless, but MergeSpellObject recognises
    /// only this exact value.
    /// </summary>
    public const float INFINITE_SPELL_TIME = -1.0f;
    /// <summary>
    /// Seconds left before the spell ends. It counts down in UpdateSpell and is clamped to 0 on the
    /// update that expires it.
    /// </summary>
    public float SpellRecoverAfterTime;
	public CHARACTER_SPELL_TYPE	SpellType;
	public ulong SpellSenderPlayerId;
	public ulong SpellSenderCharacterId;
	public string SpellId;
	/// <summary>
	/// Seconds since InitSpellObject. It advances only while the spell has a finite time.
	/// </summary>
	public float SpellPastTime = 0.0f;

	public GameObject SpawnedEffect;

	/// <summary>
	/// Resets the elapsed time so the object can be reinitialised; with a null character both
	/// sender ids become 0.
	/// </summary>
	public void InitSpellObject(string spellId, float spellTime, Character character)
	{
		SpellSenderPlayerId = character != null ? character.CharacterGameData.user_id : 0;
		SpellSenderCharacterId = character != null ? character.CharacterGameData.character_id : 0;
		SpellId = spellId;
		SpellRecoverAfterTime = spellTime;
		SpellPastTime = 0.0f;
	}
	/// <summary>
	/// Field values are copied into this object's own context, so the countdown in UpdateSpell
	/// leaves the passed context untouched. With null, the default gives one tick on the first
	/// update, because the after-time is 0.
	/// </summary>
	public void InitSpellCycleContext(AttackExtender.SpellContext spellCycleContext)
	{
		if (spellCycleContext == null)
		{
			SpellCycleContext.SpellContextCount = 1;
			SpellCycleContext.SpellContextAfterTime = 0.0f;
			SpellCycleContext.SpellContextCycleTime = 1.0f;
		}
		else
		{
			SpellCycleContext.SpellContextCount = spellCycleContext.SpellContextCount;
			SpellCycleContext.SpellContextAfterTime = spellCycleContext.SpellContextAfterTime;
			SpellCycleContext.SpellContextCycleTime = spellCycleContext.SpellContextCycleTime;
		}
	}

    /* Setter Getter */
    public CHARACTER_SPELL_TYPE GetSpellType()
	{
		return SpellType;
	}
	public void SetSpellType(CHARACTER_SPELL_TYPE spellType)
	{
		SpellType = spellType;
	}
	/// <summary>
	/// Returns the sender character id, not the player id.
	/// </summary>
	public ulong GetSpellSender()
	{
		return SpellSenderCharacterId;
	}
	public void SetSpellTime(float spellTime)
	{
		SpellRecoverAfterTime = spellTime;
	}
	public float GetSpellTime()
	{
		return SpellRecoverAfterTime;
	}
	public void SetSpellId(string spellId)
	{
		SpellId = spellId;
	}
	public string GetSpellId()
	{
		return SpellId;
	}
	public void SetSpawnedEffect(GameObject spawnedEffect)
	{
		SpawnedEffect = spawnedEffect;
	}
	public AttackExtender.SpellContext GetSpellCycleContext()
	{
		return SpellCycleContext;
	}

	/* Spell Update & Recover Operation */
	virtual public void ApplySpellContext(CharacterSpellManager spellManager)
	{
	}
	virtual public void ApplyUpdatingSpell(CharacterSpellManager spellManager)
	{
	}
	/// <summary>
	/// Example with count 2, after-time 0 and cycle 1: the first update ticks at once and sets the
	/// count to 1, and the second tick comes about one second later and brings the count to 0,
	/// which ends ticking.
	/// </summary>
	virtual public void UpdateSpell(CharacterSpellManager spellManager, out bool bShouldBeDestroyed)
	{
		float deltaTime = spellManager.GetDeltaTime();

		/* Spell Updating : extension spell object must override 'ApplyUpdatingSpell' when the spell is changed depending on updating time process */
		ApplyUpdatingSpell(spellManager);

		/* Spell Context*/
		if ( 0 < SpellCycleContext.SpellContextCount )
		{
			SpellCycleContext.SpellContextAfterTime -= deltaTime;
			if ( SpellCycleContext.SpellContextAfterTime <= 0.0f )
			{
				// The full cycle time is reloaded instead of being added to the leftover, so any
				// overshoot below zero is dropped.
				SpellCycleContext.SpellContextAfterTime = SpellCycleContext.SpellContextCycleTime;

				/* Spell Context : extension spell object must override 'ApplySpellContext' */
				ApplySpellContext(spellManager);

				SpellCycleContext.SpellContextCount -= 1;
			}
		}

		/* Recover Spell*/
		if (SpellRecoverAfterTime < 0.0f)
		{
			// Endless spells stop here, so neither the timer nor SpellPastTime advances and they
			// are never flagged for destruction.
			bShouldBeDestroyed = false;
			return;
		}

		bShouldBeDestroyed = false;

		SpellRecoverAfterTime -= deltaTime;
		SpellPastTime += deltaTime;

		// Example: with 0.05 left and a delta of 0.1, the time reaches -0.05, the spell is flagged
		// and the time is clamped to 0.
		if (SpellRecoverAfterTime < 0.0f)
		{
			bShouldBeDestroyed = true;
			SpellRecoverAfterTime = 0.0f;
		}
	}
	/// <summary>
	/// The base removal only destroys the spawned effect. Subclasses that change character state
	/// override this to undo it.
	/// </summary>
	virtual public void RemoveSpell(CharacterSpellManager spellManager)
	{
		if (SpawnedEffect != null)
		{
			/* Destroy spawned effect */
			RemoveSpellEffectObject(spellManager.GetOwnerCharacter());
		}
	}

	/* Merge */
	virtual public void MergeSpellObject(CharacterSpellObject oldSpellObject)
	{
		if (SpellRecoverAfterTime == INFINITE_SPELL_TIME)
		{
			return;
		}
		if (oldSpellObject.SpellRecoverAfterTime == INFINITE_SPELL_TIME)
		{
			SpellRecoverAfterTime = INFINITE_SPELL_TIME;
			return;
		}

		SpellRecoverAfterTime = Mathf.Max(SpellRecoverAfterTime, oldSpellObject.SpellRecoverAfterTime);
	}

	/// <summary>
	/// With an owner, DestroyPolicy decides whether the effect object is destroyed; without one it
	/// is destroyed directly. The reference is cleared in both cases.
	/// </summary>
	public void RemoveSpellEffectObject(Character ownerCharacter)
	{
		if (ownerCharacter != null)
		{
			bool removeObject;
			DestroyPolicy.DoPolicy(SpawnedEffect, ownerCharacter, out removeObject);
			if (removeObject == true)
			{
				Object.Destroy(SpawnedEffect);
			}
		}
		else
		{
			Object.Destroy(SpawnedEffect);
		}

		SpawnedEffect = null;
	}
}
