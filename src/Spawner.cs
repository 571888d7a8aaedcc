/*
 * Builds and runs the spawn plan for a stage. MakeSpawner turns level-design data for a game id
 * into parts of SpawningInfo entries, one per repeated spawn, each carrying levels, stat
 * multipliers, a global sequence number and a share of the stage's total character state.
 * SpawnCharacters and SpawnCharacter then create the characters through CharacterMaker, place them
 * and add them to the owner's troop, recording each character on its entry and the last spawned
 * sequence. IsPartEnd reads that state to decide when a part is finished, and FindSpawningInfo
 * maps character ids back to entries.
 */
using System.Collections.Generic;
using UnityEngine;

// 몬스터나 아이템을 스폰한다.
public class Spawner
{
	// 바닥에서 떨어진 부분.
	public const float		GapFromGround = 1.0f;

	/// <summary>
	/// One planned spawn; MakeSpawner fills in the level data, and SpawnCharacter stores the
	/// created character in SpawnningCharacter.
	/// </summary>
	public class	SpawningInfo
	{
		public LevelDesign.SpawnData
							PrefabSpawnData;
		public int			SpawnSequence;		// 등장 순서 번호.
		public CharacterInfo	PrefabCharacterInfo;
        public GameObject   AiPrefab;

		public int			StarLevel;			// 캐릭터의 별 등급. 캐릭터의 능력에 해당한다.
		public float		CharacterLevel;			// Level.
		public float		SubStateLevel;
        /// <summary>
        /// Per-spawn multipliers read for the difficulty; SpawnCharacter multiplies them by the
        /// battle-wide monster multipliers.
        /// </summary>
        public float        HpRefactor;
        public float        PwRefactor;

		public float		CharacterState;		// 1.0이 기준, 현재 단계에서 잡을 확률.
		public float		KillingRatioOnStage;	// 자동이면 전체 Character에 대해 포함되는지의 확률, 수동이면 잡은 몬스터에 포함되는 지의 확률.

		/// <summary>
		/// Copied into a new list when handed to the character, so later changes here do not reach
		/// a character that has already spawned.
		/// </summary>
		public List<int>	DropItemIndices = new List<int>();

		public Vector3	SpawnPosition;				// 등장 위치. base 는 Y이다.

		public float	FleeLine;					// 도망 선지점.
		public float	FightingLine;				// 전투 중 해당 지점으로 나온다.
		public bool		IsStandingSpawn;			// 도중에 가만히 생성인지.
		public int		SpawnLine;					// 스폰 라인.
		public int		FormationOrder;				// 진형 순서.

		// 실제 스폰된 캐릭터.
		public Character		SpawnningCharacter;
	};

	public class	SpawningPart
	{
		public List<SpawningInfo>	SpawningInfos = new List<SpawningInfo>();
	};

	public List<SpawningPart>		SpawningParts = new List<SpawningPart>();

	/// <summary>
	/// Sequence of the most recently spawned character, -1 before any spawn; it is overwritten
	/// rather than maximized, so it follows call order.
	/// </summary>
	public int						LastSpawnedSequence = -1;

	/// <summary>
	/// Returns null when stage or chapter-level data, the GameStage, the stage parts, the
	/// difficulty entry in the chapter or the chapter's scenario is missing.
	/// </summary>
	public static Spawner	MakeSpawner(GameInfo.GameId gameId)
	{
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(gameId.BattleId);
		LevelDesign.StageData				stageData = AttackOnLevels.FindStageData(gameId);
		LevelDesign.ChapterData				chapterData = AttackOnLevels.FindChapterData(gameId.BattleId, gameId.ChapterId);
		LevelDesign.ChapterLevelData		chapterLevelData = AttackOnLevels.FindChapterLevelData(gameId.BattleId, gameId.ChapterId, gameId.Difficulty);
		if (stageData == null || chapterLevelData == null)
		{
			return null;
		}
		GameStage			gameStage = GameStage.GetGameStage();
		if (gameStage == null)
		{
			return null;
		}
		if (stageData.StageParts.Count <= 0)
		{
			return null;
		}

		Spawner				spawner = new Spawner();

		CharactersToFormation			charactersToFormation = CharactersToFormation.GetCharactersToFormation();
		BattleBox			battleBox = gameStage.GetBattleBox();

		// One counter runs across all parts, so sequence numbers are unique within the spawner and
		// rise in part order; IsPartEnd and the character ids depend on this.
		int	spawnSequence = 0;
		// (임시) 난이도 확인.
		int difficultyIndex = chapterData.ChapterLevels.FindIndex(x => x.Difficulty == gameId.Difficulty);
		// The difficulty is passed on as its index within the chapter's levels, which the
		// SpawnData getters take.
		if (difficultyIndex == -1)
			return null;

        LevelDesign.ScenarioData scenarioData = battleData.FindScenarioDataByChapterId(gameId.ChapterId);
        if (scenarioData == null)
        {
            return null;
        }
        // Every spawn shares this sub-state level, the stage count computed for the chapter's
        // scenario.
        int totalStageCountInDifficultyLevel = battleData.ComputeTotalStageCountInDifficultyLevel(scenarioData);

        // subStateLevel
        int subStateLevel = totalStageCountInDifficultyLevel;
        foreach (var stagePart in stageData.StageParts)		// (임시) 파트들 목록.
		{
			SpawningPart		spawningPart = new SpawningPart();

			for (int spawnedIndex = 0; spawnedIndex < stagePart.SpawnedList.Count; spawnedIndex++)
			{
				LevelDesign.SpawnData spawnedData = stagePart.SpawnedList[spawnedIndex];

				// Each SpawnData yields SpawnRepeatCount entries; a count of zero adds none.
				for (int repeatIndex = 0; repeatIndex < spawnedData.SpawnRepeatCount; repeatIndex++)
				{
					SpawningInfo		spawningInfo = new SpawningInfo();

					spawningInfo.PrefabSpawnData = spawnedData;

					spawningInfo.SpawnSequence = spawnSequence;
					spawnSequence++;

					spawningInfo.PrefabCharacterInfo = spawnedData.PrefabCharacterInfo;

                    // 몬스터 ai 변경
                    spawningInfo.AiPrefab = null;
                    
                    // set spawning line.
                    spawningInfo.SpawnLine = spawningInfo.PrefabSpawnData.SpawnLine;

                    // (임시:주의) star level.
                    spawningInfo.StarLevel = spawnedData.GetStarLevel(difficultyIndex);
					// 캐릭터 레벨.
                    spawningInfo.CharacterLevel = spawnedData.GetCharacterLevel(difficultyIndex);

					spawningInfo.SubStateLevel = subStateLevel;

					// 이 단계에서 잡을 확률.
					// 별 단계 + 캐릭터 레벨 + subStateLevel

                    spawnedData.GetHpPwRefactor(difficultyIndex, out spawningInfo.HpRefactor, out spawningInfo.PwRefactor);

					// The float character level is cast to int and lowered by one, so level 3.0 is
					// passed as 2.
					spawningInfo.CharacterState = StateCalculator.ComputeCharacterAbility(spawningInfo.PrefabCharacterInfo, spawningInfo.StarLevel, (int)spawningInfo.CharacterLevel - 1);

					spawningPart.SpawningInfos.Add(spawningInfo);
				}
			}

			// 캐릭터 배치 정보를 결정.
			charactersToFormation.SetSpawnPointsToFormation(spawningPart.SpawningInfos, battleBox);

			// A part is stored only after the formation helper has been given its entries and the
			// battle box.
			spawner.SpawningParts.Add(spawningPart);
		}

		// state 값에 따라서 확률을 정해 준다.
		float		totalCharacterStates = 0f;
		foreach (var sp in spawner.SpawningParts)
		{
			foreach (var s in sp.SpawningInfos)
				totalCharacterStates += s.CharacterState;
		}
		// Normalizes states into shares that sum to 1: states 2, 3 and 5 give 0.2, 0.3 and 0.5.
		// With a zero total the divisor stays 1 and each share equals its raw state.
		float		divideValue = 1f;
		if (totalCharacterStates != 0.0f)
			divideValue = 1f / totalCharacterStates;
		foreach (var sp in spawner.SpawningParts)
		{
			foreach (var s in sp.SpawningInfos)
			{
				s.KillingRatioOnStage = s.CharacterState * divideValue;
			}
		}

		// 반환.
		return spawner;
	}

    /// <summary>
    /// Ids are a fixed offset plus the sequence, e.g. sequence 7 gives 100000000007;
    /// FindSpawningInfo uses the same formula to map ids back.
    /// </summary>
    private static ulong		MakeCharacterIdFromSequence(int spawnSequence)
    {
		ulong characterId = 100000000000ul + (ulong) spawnSequence;
        return characterId;
    }

	/// <summary>
	/// Spawns every entry of the part with the current battle's monster multipliers and returns the
	/// part; an index at or past the part count returns null without spawning.
	/// </summary>
	public SpawningPart		SpawnCharacters(int partIndexId, ulong ownerPlayerId, bool aiIsAllowed)
	{
		if (SpawningParts.Count <= partIndexId)
			return null;

		PlayerManager	playerManager = GameInfo.GetPlayerManager();
		Player player = playerManager.FindPlayer(ownerPlayerId);
		int	team = player.GetTeamId();
		Troop troop = player.PlayerTroop;

		LevelDesign.BattleData		battleData = AttackOnLevels.FindBattleData(GameInfo.GetCurrentGameId().BattleId);

		// spawner 에 있는 캐릭터 목록을 만들어서 돌려 준다.
		SpawningPart		spawningPart = SpawningParts[partIndexId];

		foreach (var s in spawningPart.SpawningInfos)
		{
            SpawnCharacter(s, ownerPlayerId, aiIsAllowed, battleData.MonsterHpRefactor, battleData.MonsterPwRefactor);
        }
		return spawningPart;
	}

	/// <summary>
	/// Linear search over all parts that rebuilds each entry's id; returns null when no sequence
	/// matches.
	/// </summary>
	public SpawningInfo		FindSpawningInfo(ulong characterId)
	{
		foreach (var spawningPart in SpawningParts)
		{
			foreach (var pair in spawningPart.SpawningInfos)
			{
				ulong generatedCharacterId = MakeCharacterIdFromSequence(pair.SpawnSequence);
				if (generatedCharacterId == characterId)
					return pair;
			}
		}
		return null;
	}

	/// <summary>
	/// Final multipliers are per-spawn times battle-wide, e.g. HpRefactor 1.5 with a battle value
	/// of 2 gives 3.
	/// </summary>
	public Character	SpawnCharacter(SpawningInfo spawningInfo, ulong playerId, bool aiIsAllowed, float battleModeHpRefactor, float battleModePwRefactor)
	{
		PlayerManager	playerManager = GameInfo.GetPlayerManager();
		Player player = playerManager.FindPlayer(playerId);
		int	team = player.GetTeamId();
		Troop troop = player.PlayerTroop;

		// CharacterMaker 사용해서 캐릭터 생성.
		ulong	characterId = MakeCharacterIdFromSequence(spawningInfo.SpawnSequence);
		spawningInfo.SpawnningCharacter = CharacterMaker.SpawnCharacter(spawningInfo.PrefabSpawnData.CharacterName, team, spawningInfo.HpRefactor * battleModeHpRefactor, spawningInfo.PwRefactor * battleModePwRefactor,
			spawningInfo.StarLevel, spawningInfo.CharacterLevel, spawningInfo.SubStateLevel, spawningInfo.PrefabSpawnData.IsBoss, spawningInfo.KillingRatioOnStage, characterId,
			CHARACTER_CONTROL_TYPE.AUTO_TIMER);
		// IsPartEnd compares this value with a part's last sequence to tell whether the part has
		// finished spawning.
		LastSpawnedSequence = spawningInfo.SpawnSequence;

		Character character = spawningInfo.SpawnningCharacter;
		character.SetAliveState(CHARACTER_ALIVE_STATE.ALIVE);
		character.SetFormationOrder(spawningInfo.FormationOrder);
		character.SetFightingLine(spawningInfo.FightingLine);
		character.SetFleeLine(spawningInfo.FleeLine);
		character.SetRewardItemIndices(new List<int>(spawningInfo.DropItemIndices));

		if (spawningInfo.PrefabSpawnData.IsBoss == true)
        {
			// Bosses get their character info's dynamic skill tree at level 1, but only when it
			// names a tree.
			if (string.IsNullOrEmpty(spawningInfo.PrefabCharacterInfo.DynamicSkillTreeOnBoss.SkillTreeName) == false)
			{
				character.AddSkillTreeOnRealtime(spawningInfo.PrefabCharacterInfo.DynamicSkillTreeOnBoss, 1);
			}
        }

        // MakeSpawner leaves AiPrefab null, so the AI is swapped only when the entry's AiPrefab
        // has been set.
        if (spawningInfo.AiPrefab != null) // 몬스터 ai 변경
        {
            character.ChangeAi(spawningInfo.AiPrefab);
        }

		character.transform.rotation = Quaternion.identity;
		// Raises the character by its avatar base-to-center offset plus GapFromGround, e.g. spawn
		// Y 0 and offset 0.5 give Y 1.5.
		character.transform.position = spawningInfo.SpawnPosition + new Vector3(0f, character.GetAvatarBaseToCenter() + GapFromGround, 0f);
		character.transform.localScale = Vector3.one;
		character.SetFlipped(true);

		character.SetAiIsAllowed(aiIsAllowed);

		// Without a troop the character keeps its layer and joins no troop.
		if (troop != null)
		{
			character.gameObject.layer = troop.GetCharacterLayerIndex();
			troop.AddCharacter(character);
		}

        GameInfo.GameId currentGameId = GameInfo.GetCurrentGameId();
        LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(currentGameId.BattleId);
        // Boss head HP bars are removed when the current battle turns them off.
        if (battleData.UiShowBossHeadHpBar == false && spawningInfo.PrefabSpawnData.IsBoss == true)
        {
            character.DetachHpBar();
        }

        return character;
	}

	public SpawningPart		GetSpawningPart(int partIndexId)
	{
		return SpawningParts[partIndexId];
	}

	public List<SpawningPart>	GetSpawningParts()
	{
		return SpawningParts;
	}

	/// <summary>
	/// Out-of-range or empty parts count as ended. Otherwise LastSpawnedSequence must have reached
	/// the part's last entry, which holds its highest sequence, and every spawned character must be
	/// dead; entries that were never spawned count as finished.
	/// </summary>
	public bool			IsPartEnd(int partIndexId)
	{
		if (SpawningParts.Count <= partIndexId)
			return true;

		if (SpawningParts[partIndexId].SpawningInfos.Count == 0)
			return true;

		// 마지막 시퀀스를 보고 마지막 시퀀스보다 작으면 생성이 안 끝난 걸로 본다.
		SpawningPart		spawningPart = SpawningParts[partIndexId];
		SpawningInfo		latestSpawningInfo = spawningPart.SpawningInfos[spawningPart.SpawningInfos.Count - 1];

		// 현재 최대 시퀀스가 마지막 시퀀스가 아닌 경우, 아직 끝난 게 아니다.
		if (LastSpawnedSequence < latestSpawningInfo.SpawnSequence)
			return false;

		// 모든 몬스터가 죽었는 지를 검사한다.
		for (int characterIndex = 0; characterIndex < spawningPart.SpawningInfos.Count; characterIndex++)
		{
			if (spawningPart.SpawningInfos[characterIndex].SpawnningCharacter != null && spawningPart.SpawningInfos[characterIndex].SpawnningCharacter.IsDead() == false)
			{
				return false;
			}
		}
		// 끝난 것으로 간주한다.
		return true;
	}
};
