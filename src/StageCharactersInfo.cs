/*
 * Builds and updates the per-character status panels of a battle HUD. Callers register each
 * player's characters with AddPlayerCharacters and then call InitPlayerSlots once. That call moves
 * the local user's slot to index 0, clones the info template into each
 * Battles/<type>/Player<n>/CharacterInfoSlot<m> transform, picks each panel's HP bar and marks
 * leaders. Each frame, Update rescales every panel's HP and SP bar from the live Character, found
 * by character_id. A bar's width is the template bar's X scale, read in Awake, times a ratio
 * clamped to 0–1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StageCharactersInfo : MonoBehaviour
{
	/// <summary>
	/// UpdateDeadCharacter puts this material on a dead character's head icon; while it is unset,
	/// that method changes nothing.
	/// </summary>
	public Material DeadCharacterMaterial;
	public Color DeadBackboardColor = Color.white;
	/// <summary>
	/// Indexed by character slot, not player slot, to tint each panel's ColorBoard; a slot past the
	/// end of this list keeps the template's color.
	/// </summary>
	public List<Color> BackColors = new List<Color>();
	/// <summary>
	/// The list index becomes the PlayerN number in transform paths; entries keep registration
	/// order except that InitPlayerSlots moves the local user to index 0.
	/// </summary>
	private List<PlayerSlot> Players = new List<PlayerSlot>();
	/// <summary>
	/// Full-width X scale of the HP bar; the bar is drawn at ratio times this value, e.g. half HP
	/// with a scale of 2 gives 1.
	/// </summary>
	private float HpBarInitialScale = 1f;
	private float SpBarInitialScale = 1f;

	public StageCharactersInfo()
	{
	}

	/// <summary>
	/// Reads the full bar widths from the template under this object before any clone is rescaled;
	/// if a bar is not found, its default of 1 stays.
	/// </summary>
	private void Awake()
	{
		String prefabName = this.GetCharacterInfoPrefabName();
		Transform hpBar = this.transform.Find(prefabName + "/StateHpBar/HpBar");
		if (hpBar != null) {
			this.HpBarInitialScale = hpBar.localScale.x;
		}
		Transform spBar = this.transform.Find(prefabName + "/StateSpBar/SpBar");
		if (spBar != null) {
			this.SpBarInitialScale = spBar.localScale.x;
		}
		return;
	}

	public static StageCharactersInfo StaticFindComponent()
	{
		StageCharactersInfo component;
		component = UiBoxes.FindUiComponent<StageCharactersInfo>("StageCharactersInfo");
		return component;
	}

	/// <summary>
	/// The list is copied, so later changes to the caller's list do not alter the slot.
	/// </summary>
	public void AddPlayerCharacters(Player player, List<DbCharacterInfo> characters)
	{
		PlayerSlot slot = new PlayerSlot();
		slot.Player = player;
		slot.Characters = new List<DbCharacterInfo>(characters);
		this.Players.Add(slot);
		return;
	}

	/// <summary>
	/// Panels are spawned only for players registered so far, so all AddPlayerCharacters calls must
	/// come first.
	/// </summary>
	public void InitPlayerSlots()
	{
		ulong myUserId = GameInfo.GetMyUserId();
		int myIndex = this.Players.FindIndex(x => x.Player.GetPlayerId() == myUserId);
		// Moving the local user's slot to the front puts their panels under Player0, while the
		// other players keep their relative order.
		if (myIndex != 0) {
			PlayerSlot mySlot = this.Players[myIndex];
			this.Players.RemoveAt(myIndex);
			this.Players.Insert(0, mySlot);
		}
		this.SpawnCharacterInfos();
		int playerSlot = 0;
		while (playerSlot < this.Players.Count) {
			int characterSlot = 0;
			while (characterSlot < this.Players[playerSlot].Characters.Count) {
				Transform characterInfo = this.FindCharacterInfoTransform(playerSlot, characterSlot);
				// Ownership is checked per character by user_id: the local user's characters show
				// HpBar and the rest show HpBar_Red, matching the bar that DisplayHpBar scales.
				bool isMine = this.Players[playerSlot].Characters[characterSlot].user_id == GameInfo.GetMyUserId();
				GameObjectActiveSetter.SetActive(characterInfo, "StateHpBar/HpBar", isMine);
				GameObjectActiveSetter.SetActive(characterInfo, "StateHpBar/HpBar_Red", !isMine);
				characterSlot++;
			}
			playerSlot++;
		}
		this.RefreshLeaderInfo();
		return;
	}

	private void Update()
	{
		this.UpdateCharactersInfo();
		return;
	}

	/// <summary>
	/// GetCharacter gives null for a character that is not spawned, and the Display methods then
	/// draw an empty bar.
	/// </summary>
	private void UpdateCharactersInfo()
	{
		int playerSlot = 0;
		while (playerSlot < this.Players.Count) {
			PlayerSlot slot = this.Players[playerSlot];
			int characterSlot = 0;
			while (characterSlot < slot.Characters.Count) {
				Character character = slot.GetCharacter(characterSlot);
				this.UpdateCharacterInfo(playerSlot, characterSlot, slot.Characters[characterSlot], character);
				characterSlot++;
			}
			playerSlot++;
		}
		return;
	}

	/// <summary>
	/// Shows LeaderIcon only on the panel whose character_id matches the player's PlayingLeader; a
	/// player with no leader has all their icons hidden.
	/// </summary>
	public void RefreshLeaderInfo()
	{
		int playerSlot = 0;
		while (playerSlot < this.Players.Count) {
			PlayerSlot slot = this.Players[playerSlot];
			int characterSlot = 0;
			while (characterSlot < slot.Characters.Count) {
				DbCharacterInfo characterData = slot.Characters[characterSlot];
				if (characterData != null) {
					Transform characterInfo = this.FindCharacterInfoTransform(playerSlot, characterSlot);
					if (characterInfo != null) {
						DbCharacterInfo leader = slot.Player.PlayingLeader;
						if (leader == null) {
							GameObjectActiveSetter.SetActive(characterInfo, "LeaderIcon", false);
						} else {
							GameObjectActiveSetter.SetActive(characterInfo, "LeaderIcon", characterData.character_id == leader.character_id);
						}
					}
				}
				characterSlot++;
			}
			playerSlot++;
		}
		return;
	}

	/// <summary>
	/// Stops at the first panel whose spawned character has this id: its head icon gets the dead
	/// material and its ColorBoard the dead color, so one call changes one panel.
	/// </summary>
	public void UpdateDeadCharacter(ulong deadCharacterId)
	{
		if (this.DeadCharacterMaterial != null) {
			int playerSlot = 0;
			while (playerSlot < this.Players.Count) {
				PlayerSlot slot = this.Players[playerSlot];
				int characterSlot = 0;
				while (characterSlot < slot.Characters.Count) {
					Character character = slot.GetCharacter(characterSlot);
					if (character != null) {
						Transform characterInfo = this.FindCharacterInfoTransform(playerSlot, characterSlot);
						if ((characterInfo != null) && (character.CharacterGameData.character_id == deadCharacterId)) {
							Transform iconSlot = characterInfo.Find("CharacterIconSlot");
							// The head icon is taken as the first child of CharacterIconSlot,
							// which is where SpawnCharacterInfo attaches it.
							if (iconSlot.childCount > 0) {
								Transform icon = iconSlot.GetChild(0);
								if (icon != null) {
									ShaderRectClipper clipper = icon.gameObject.GetComponent<ShaderRectClipper>();
									if (clipper != null) {
										clipper.ChangeMaterialPrefab(this.DeadCharacterMaterial, true);
										Transform colorBoard = characterInfo.Find("ColorBoard");
										if (colorBoard != null) {
											Color backColor = this.DeadBackboardColor;
											colorBoard.gameObject.GetComponent<SpriteRenderer>().color = backColor;
										}
										return;
									}
								}
							}
						}
					}
					characterSlot++;
				}
				playerSlot++;
			}
		}
		return;
	}

	public void SpawnCharacterInfos()
	{
		int playerSlot = 0;
		while (playerSlot < this.Players.Count) {
			PlayerSlot slot = this.Players[playerSlot];
			int characterSlot = 0;
			while (characterSlot < slot.Characters.Count) {
				this.SpawnCharacterInfo(slot.Player, playerSlot, characterSlot, slot.Characters[characterSlot]);
				characterSlot++;
			}
			playerSlot++;
		}
		return;
	}

	/// <summary>
	/// Maps the battle id to the folder under Battles: troop_battle uses vs_battle, raid_battle
	/// keeps its name, and any other id uses team_battle.
	/// </summary>
	private String GetBattleType()
	{
		String battleId = GameInfo.GetCurrentGameId().BattleId;
		if (!(battleId == "troop_battle")) {
			if (!(battleId == "raid_battle")) {
				return "team_battle";
			} else {
				return "raid_battle";
			}
		} else {
			return "vs_battle";
		}
	}

	private Transform FindCharacterInfoTransform(int playerSlot, int characterSlot)
	{
		// E.g. player 1, character 2 in a raid gives
		// Battles/raid_battle/Player1/CharacterInfoSlot2/CharacterInfo; the last part matches the
		// clone name set in SpawnCharacterInfoFromPrefab.
		String path = (((((("Battles/" + this.GetBattleType()) + "/Player") + playerSlot) + "/CharacterInfoSlot") + characterSlot) + "/CharacterInfo");
		return this.transform.Find(path);
	}

	/// <summary>
	/// Nothing is spawned when the slot transform is missing; otherwise one template clone is
	/// attached and filled with flags, color, star, level and head icon.
	/// </summary>
	private void SpawnCharacterInfo(Player player, int playerSlot, int characterSlot, DbCharacterInfo dbCharacterInfo)
	{
		String path = (((("Battles/" + this.GetBattleType()) + "/Player") + playerSlot) + "/CharacterInfoSlot" + characterSlot);
		Transform infoSlot = this.transform.Find(path);
		if (infoSlot != null) {
			GameObject characterInfo = this.SpawnCharacterInfoFromPrefab();
			if (characterInfo != null) {
				LocalTransformData.AttachKeepingLocal(characterInfo.transform, infoSlot);
				Transform colorFlags = characterInfo.transform.Find("ColorFlags");
				if (colorFlags != null) {
					// Only the flag named Icon plus the character slot stays active, e.g. Icon0 on
					// the first panel.
					foreach (Transform flag in colorFlags) {
						GameObjectActiveSetter.SetActive(flag, flag.name == "Icon" + characterSlot);
					}
				}
				Transform colorBoard = characterInfo.transform.Find("ColorBoard");
				if ((colorBoard != null) && (characterSlot < this.BackColors.Count)) {
					Color backColor = this.BackColors[characterSlot];
					colorBoard.gameObject.GetComponent<SpriteRenderer>().color = backColor;
				}
				TextMeshSetter.SetLetterText(characterInfo.transform, "Text_Star", dbCharacterInfo.star_level.ToString());
				TextMeshSetter.SetLetterText(characterInfo.transform, "Text_Level", dbCharacterInfo.char_level.ToString());
				Transform iconSlot = characterInfo.transform.Find("CharacterIconSlot");
				GameObject headIcon = GuiCharacterSpawner.SpawnCharacterHeadIcon(dbCharacterInfo.CharacterInfoName, dbCharacterInfo.star_level);
				if (headIcon != null) {
					LocalTransformData.AttachKeepingLocal(headIcon.transform, iconSlot);
				}
			}
		}
		return;
	}

	private void DisplayHpBar(Transform characterInfo, DbCharacterInfo characterData, Character character)
	{
		Transform hpBar = null;
		// Picks the same bar that InitPlayerSlots activated for this character.
		if (characterData.user_id != GameInfo.GetMyUserId()) {
			hpBar = characterInfo.Find("StateHpBar/HpBar_Red");
		} else {
			hpBar = characterInfo.Find("StateHpBar/HpBar");
		}
		if (hpBar != null) {
			float ratio = 0f;
			// A dead or unspawned character leaves the ratio at 0, an empty bar; a base HP of 0
			// also gives 0 instead of a division by zero.
			if ((character != null) && !character.IsDead()) {
				AssistStatus baseStatus = character.GetBaseStatus();
				AssistStatus currentStatus = character.GetCurrentCharacterStatus();
				if (baseStatus.Hp != 0f) {
					ratio = (currentStatus.Hp / baseStatus.Hp);
				}
				// E.g. current HP 150 over base 100 gives 1.5, clamped to 1, so the bar never
				// grows past full.
				ratio = Mathf.Clamp(ratio, 0f, 1f);
			}
			float scaleX = (ratio * this.HpBarInitialScale);
			Vector3 scale = hpBar.localScale;
			scale.x = scaleX;
			hpBar.localScale = scale;
		}
		return;
	}

	private void DisplaySpBar(Transform characterInfo, Character character)
	{
		Transform spBar = characterInfo.Find("StateSpBar/SpBar");
		if (spBar != null) {
			float ratio = 0f;
			if ((character != null) && !character.IsDead()) {
				// Only the first activated socket skill drives the bar, e.g. AttackPoint 30 of a
				// cool point of 60 gives half; a cool point of 0 counts as full.
				List<Character.CharacterOwnedSkill> skills = character.FindCharacterOnwedSkills(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);
				if (skills != null) {
					Character.CharacterOwnedSkill activeSkill = skills.Find(x => x.SkillIsActivated == true);
					if (activeSkill != null) {
						float coolAttackPoint = activeSkill.GetCoolAttackPoint();
						if (coolAttackPoint != 0f) {
							ratio = (activeSkill.AttackPoint / coolAttackPoint);
						} else {
							ratio = 1f;
						}
					}
				}
			}
			ratio = Mathf.Clamp(ratio, 0f, 1f);
			float scaleX = (ratio * this.SpBarInitialScale);
			Vector3 scale = spBar.localScale;
			scale.x = scaleX;
			spBar.localScale = scale;
		}
		return;
	}

	private void UpdateCharacterInfo(int playerSlot, int characterSlot, DbCharacterInfo characterData, Character character)
	{
		Transform characterInfo = this.FindCharacterInfoTransform(playerSlot, characterSlot);
		if (characterInfo != null) {
			this.DisplayHpBar(characterInfo, characterData, character);
			this.DisplaySpBar(characterInfo, character);
		}
		return;
	}

	/// <summary>
	/// Awake and SpawnCharacterInfoFromPrefab both use this name, so bar widths are read from the
	/// same template that gets cloned.
	/// </summary>
	private String GetCharacterInfoPrefabName()
	{
		String battleId = GameInfo.GetCurrentGameId().BattleId;
		String prefabName = "CharacterInfoPrefab";
		if (battleId == "raid_battle") {
			prefabName = "CharacterInfoPrefab_Raid";
		}
		return prefabName;
	}

	private GameObject SpawnCharacterInfoFromPrefab()
	{
		String prefabName = this.GetCharacterInfoPrefabName();
		Transform prefab = this.transform.Find(prefabName);
		// The template stays under this object; the clone is renamed so FindCharacterInfoTransform
		// can find it, and it is activated.
		GameObject characterInfo = UnityEngine.Object.Instantiate(prefab.gameObject);
		if (characterInfo != null) {
			characterInfo.name = "CharacterInfo";
			characterInfo.SetActive(true);
		}
		return characterInfo;
	}

	/// <summary>
	/// Pairs a player with their characters' data; the list index is the character slot number used
	/// in transform paths.
	/// </summary>
	private class PlayerSlot
	{
		public Player Player;
		public List<DbCharacterInfo> Characters;

		public PlayerSlot()
		{
		}

		/// <summary>
		/// Looks up the live Character by character_id on every call, so callers handle a null
		/// result as a character that is not spawned.
		/// </summary>
		public Character GetCharacter(int indexId)
		{
			SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
			return spawnedCharacters.FindCharacter(this.Characters[indexId].character_id);
		}
	}
}
