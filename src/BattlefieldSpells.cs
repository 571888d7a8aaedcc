/*
 * Runs timed spells over the whole battlefield. Each entry in Spells counts down AfterTime
 * whenever UpdateBattleFieldSpell is called. When the countdown reaches zero, RunSpell applies the
 * entry's AttackExtender to every spawned character on the chosen side. A looping entry then
 * restarts from LoopingTime, and a one-shot entry is marked used so later updates skip it. The
 * Paused flag, set through PauseBattlefieldSpells, stops all countdowns.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattlefieldSpells : MonoBehaviour
{
	private bool Paused = false;

	public List<BattlefieldSpell> Spells = new List<BattlefieldSpell>();

	/// <summary>
	/// One scheduled spell, set up in the inspector. AfterTime is decremented in place, so it works
	/// as the live countdown as well as the first delay.
	/// </summary>
	[System.Serializable]
	public class BattlefieldSpell
	{		
		public TARGET_TEAM TargetTeam;
		public float AfterTime = 0.0f;
		public bool Loop = false;
		public float LoopingTime = 0.0f;
		public GameObject SpellObject = null;

		/// <summary>
		/// Becomes true only for non-looping spells, after they have fired once.
		/// </summary>
		private bool UsedSpell = false;

		public bool IsUsedSpell()
		{
			return UsedSpell;
		}

		public void SetAsUsedSpell()
		{
			UsedSpell = true;
		}
	}

    public enum TARGET_TEAM : int
    {
		TARGET_TEAM_ALL,
        TARGET_TEAM_LEFT,
        TARGET_TEAM_RIGHT
    }

	public void PauseBattlefieldSpells(bool pause)
	{
		Paused = pause;
	}
	
	//battleground spell
	public void UpdateBattleFieldSpell(float deltaTime)
	{
		if (Paused)
		{
			return;
		}
		
		foreach (BattlefieldSpell battlefieldSpell in Spells)
		{
			if (battlefieldSpell.IsUsedSpell())
			{
				continue;
			}
			
			battlefieldSpell.AfterTime -= deltaTime;
			if (battlefieldSpell.AfterTime <= 0.0f)
			{
				RunSpell(battlefieldSpell);
				if (battlefieldSpell.Loop)
				{
					battlefieldSpell.AfterTime = battlefieldSpell.LoopingTime;
				}else
				{
					battlefieldSpell.SetAsUsedSpell();
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing when SpellObject is null or has no AttackExtender. Each living character in
	/// range is both attacker and target of AttackByWeapon. The extender must be ToMe; otherwise a
	/// message is logged for each character and no one is hit.
	/// </summary>
	public void RunSpell(BattlefieldSpell BattlefieldSpell)
	{
		GameObject spellObject = BattlefieldSpell.SpellObject;
		if (spellObject != null)
		{
			AttackExtender attackExtenderSpell = spellObject.GetComponent<AttackExtender>();
			if (attackExtenderSpell == null)
			{
				return;
			}

			SpawnedCharacters spawnedCharacter = SpawnedCharacters.GetSpawnedCharacters();
			List<Character> allCharacters = spawnedCharacter.GetAllCharacters();

			foreach (Character character in allCharacters)
			{
				if (character == null)
				{
					continue;
				}
				// A left or right spell reaches only the team on that side.
				if (BattlefieldSpell.TargetTeam != TARGET_TEAM.TARGET_TEAM_ALL &&
					PlayTeamUtil.IsTeamDirectionFlipped(character.TeamId) != (BattlefieldSpell.TargetTeam == TARGET_TEAM.TARGET_TEAM_RIGHT))
				{
					continue;
				}
				if (attackExtenderSpell.SpellTarget != AttackExtender.SPELL_TARGET.ToMe)
				{
					Debug.Log("BattlefieldSpells's SpellTarget should be a TO_ME");
					continue;
				}

				attackExtenderSpell.AttackByWeapon(character, character, null);
			}
		}
	}
}
