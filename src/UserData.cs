/*
 * Holds one user's server records as a set of Db objects and answers lookups that span them.
 * Equipped items are found by joining equipment entries to the item list. Battle party queries go
 * through DbBattleCharacters, which maps a battle id to a row whose slots hold character ids, and
 * those ids are then looked up in DbCharacterInfoList. The current-battle helpers fetch the battle
 * id from GameInfo first. Gacha results arrive as JSON, are parsed by GameLogIn or
 * ServerOpenedResult, and are merged into the matching lists. UserLevelInfo is a disabled
 * MonoBehaviour that keeps per-level experience values plus their running totals and can check
 * that the totals still match.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

//####################################################################################################
// ユーザ情報。キャラクターの一覧などもこの情報に基づいて設定する。
public class UserData
{
	//====================================================================================================
	// データ
	public DbLoginUserInfo DbLoginUserInfo = new DbLoginUserInfo();
	public DbUserInfo DbUserInfo = new DbUserInfo();
	public DbCharacterInfoList DbCharacterInfoList = new DbCharacterInfoList();
	public DbItemInfoList DbItemInfoList = new DbItemInfoList();
	public DbEquipmentInfoList DbEquipmentInfoList = new DbEquipmentInfoList();
	public DbWeaponList DbWeaponList = new DbWeaponList();
	public DbSoulstoneList DbSoulstoneList = new DbSoulstoneList();
	public DbLifetimeItemList DbLifetimeItemList = new DbLifetimeItemList();
	public DbRevisions DbRevisons = new DbRevisions();
	public DbFacebook DbFacebook = new DbFacebook();
	public DbSetting DbSetting = new DbSetting();
	public DbBattleCharacters DbBattleCharacters = new DbBattleCharacters();
	public DbRegenItems DbRegenItems = new DbRegenItems();
	public DbTroopBattleInfo DbTroopBattleInfo = new DbTroopBattleInfo();
	public DbSocketSkills DbSocketSkills = new DbSocketSkills();

	//====================================================================================================
	//====================================================================================================
	// 関数
	//====================================================================================================
	// ユーザデータを複製する
	public UserData Duplicate()
	{
		// MemberwiseClone copies only field references, so each field is then replaced with what
		// that member's own Duplicate returns; a field added to the class without a line here
		// would stay shared between the original and the copy.
		UserData src = (UserData)MemberwiseClone();
		src.DbLoginUserInfo = this.DbLoginUserInfo.Duplicate();
		src.DbUserInfo = this.DbUserInfo.Duplicate();
		src.DbCharacterInfoList = this.DbCharacterInfoList.Duplicate();
		src.DbItemInfoList = this.DbItemInfoList.Duplicate();
		src.DbEquipmentInfoList = this.DbEquipmentInfoList.Duplicate();
		src.DbWeaponList = this.DbWeaponList.Duplicate();
		src.DbSoulstoneList = this.DbSoulstoneList.Duplicate();
		src.DbLifetimeItemList = this.DbLifetimeItemList.Duplicate();
		src.DbRevisons = DbRevisons.Duplicate();
		src.DbFacebook = this.DbFacebook.Duplicate();
		src.DbSetting = this.DbSetting.Duplicate();
		src.DbBattleCharacters = this.DbBattleCharacters.Duplicate();
		src.DbRegenItems = this.DbRegenItems.Duplicate();
		src.DbTroopBattleInfo = this.DbTroopBattleInfo.Duplicate();
		src.DbSocketSkills = this.DbSocketSkills.Duplicate();
		return src;
	}

	//====================================================================================================
	// ユーザIDを得る
	public ulong GetUserId()
	{
		// The login record is the source of the id; SetForceUserId keeps DbUserInfo and the
		// character list in step with it.
		return DbLoginUserInfo.user_id;
	}

	//====================================================================================================
	// ユーザIDを強制的に設定する
	public void SetForceUserId(ulong userId)
	{
		// Each record is null-checked separately, so an instance with some records cleared still
		// gets the id written to the remaining ones.
		if (DbLoginUserInfo != null)
		{
			DbLoginUserInfo.user_id = userId;
		}
		if (DbUserInfo != null)
		{
			DbUserInfo.user_id = userId;
		}
		if (DbCharacterInfoList != null)
		{
			DbCharacterInfoList.SetForceUserId(userId);
		}
	}

	//====================================================================================================
	// 自動プレイ設定を書き込む
	public void SetAutoPlayMode(bool troopIsAutoPlay)
	{
		if (troopIsAutoPlay) {
			// Stored as an integer flag: 1 for auto play, 0 otherwise.
			DbUserInfo.auto_play = 1;
		} else {
			DbUserInfo.auto_play = 0;
		}
	}

	//====================================================================================================
	// 装備品を得る
	public List<DbItemInfo> FindEquippedItems()
	{
		List<DbItemInfo> equippedItems = new List<DbItemInfo>();
		// Only entries flagged is_equip count, and each is matched to the item list by
		// item_name_id; entries whose item is not found are dropped, so the result can be shorter
		// than the number of equipped entries and is empty when nothing is equipped.
		foreach(DbEquipmentInfo equip in DbEquipmentInfoList.DbEquipmentInfos) {
			if(equip.is_equip){
				DbItemInfo item = DbItemInfoList.FindItem(equip.item_name_id);
				if(item != null){
					equippedItems.Add(item);
				}
			}
		}
		return equippedItems;
	}

	//====================================================================================================
	// キャラクターを得る
	public DbCharacterInfo FindCharacter(ulong characterId)
	{
		return DbCharacterInfoList.FindCharacter(characterId);
	}

	//====================================================================================================
	// リーダー（ユーザが従属しているキャラクター）を得る
	public DbCharacterInfo FindUserRepresentCharacter()
	{
		// The leader is the character whose id is stored in DbUserInfo.user_character_id; the
		// result is whatever FindCharacter returns, including when no character matches.
		return DbCharacterInfoList.FindCharacter(DbUserInfo.user_character_id);
	}
	
	//====================================================================================================
	// 現在の戦闘に参加しているキャラクターを得る
	public List<DbCharacterInfo> FindCurrentGameBattleInCharacters()
	{
		// Resolves the id of the battle in progress through GameInfo, then defers to the battle-id
		// overload.
		GameInfo gameInfo = GameInfo.GetGameInfo();
		return FindBattleInCharacters(gameInfo.GetCurrentBattleId());
	}

	//====================================================================================================
	// 戦闘参加中キャラクターを得る
	public DbCharacterInfo FindBattleInCreature()
	{
		// Takes the battle id from GameInfo.GetCurrentGameId and defers to the battle-id overload.
		return FindBattleInCreature(GameInfo.GetCurrentGameId().BattleId);
	}

	//====================================================================================================
	// 戦闘参加中キャラクターを得る
	public DbCharacterInfo FindBattleInCreature(string battleId)
	{
		// battle_creatures holds one id per battle row; an id of 0 marks an empty slot and returns
		// null, and List.Find also returns null when the id is not in the character list.
		ulong creatureId = DbBattleCharacters.battle_creatures[DbBattleCharacters.BattleIdToIndex(battleId)];
		if(creatureId == 0) {
			return null;
		}
		return DbCharacterInfoList.DbCharacterInfos.Find(x => x.character_id == creatureId);
	}

	//====================================================================================================
	// 戦闘参加中キャラクターの一覧を得る
	public List<DbCharacterInfo> FindBattleInCharacters(string battleId)
	{
		int battleIndex = DbBattleCharacters.BattleIdToIndex(battleId);
		List<DbCharacterInfo> characters = new List<DbCharacterInfo>();
		// Always yields exactly three entries, one per party slot in slot order; List.Find returns
		// null for an empty slot (id 0) or an id missing from the character list, so callers get
		// null placeholders rather than a shorter list.
		for(int i=0; i<3; ++i) {
			ulong battleCharacterId = DbBattleCharacters.battle_characters[battleIndex, i];
			characters.Add(DbCharacterInfoList.DbCharacterInfos.Find(x=> x.character_id == battleCharacterId));
		}
		return characters;	
	}

	//====================================================================================================
	// 現在の戦闘参加キャラクターでのリーダーを得る
	public DbCharacterInfo FindCurrentGameBattleInLeader()
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();
		return FindBattleInLeader(gameInfo.GetCurrentBattleId());
	}

	//====================================================================================================
	// 戦闘参加キャラクターでのリーダーを得る
	public DbCharacterInfo FindBattleInLeader(string battleId)
	{
		int battleIndex = DbBattleCharacters.BattleIdToIndex(battleId);
		// battle_leaders stores a slot index into the same row, not a character id; for example,
		// leader slot 1 with the row [11, 22, 0] selects id 22.
		int leaderSlot = (int)DbBattleCharacters.battle_leaders[battleIndex];
		ulong leaderId = DbBattleCharacters.battle_characters[battleIndex, leaderSlot];
	
		// An empty leader slot yields null before any lookup is made.
		if(leaderId == 0) {
			return null;
		}
		DbCharacterInfo leader = DbCharacterInfoList.DbCharacterInfos.Find(x=> x.character_id == leaderId);
		return leader;
	}
	
	//====================================================================================================
	// 戦闘参加キャラクターに見つからないキャラクターがあるかどうか
	public bool HasUnmatchedBattleCharacter(string battleId)
	{
		int battleIndex = DbBattleCharacters.BattleIdToIndex(battleId);
		for(int i=0; i<3; ++i) {
			ulong battleCharacterId = DbBattleCharacters.battle_characters[battleIndex, i];
			// Empty slots are not mismatches, so a party whose slots are all 0 returns false.
			if(battleCharacterId == 0) {
				// キャラクターが居ないのでスキップ
				continue;
			}
			int index = DbCharacterInfoList.DbCharacterInfos.FindIndex(x=> x.character_id == battleCharacterId);
			if(index == -1) {
				return true;
			}
		}
		return false;
	}

	//====================================================================================================
	// ガチャ結果をもとにした更新
	public void UpdateOpenedProductResult(JSONObject jsonOpenedResult)
	{
		// Every key is optional: a missing key leaves that collection untouched, and each present
		// key is parsed into Db objects and merged through that list's own update method.
		JSONObject jsonUpdatedItems = jsonOpenedResult.GetField("updated_items");
		JSONObject jsonUpdatedRegenItems = jsonOpenedResult.GetField("updated_regen_items");
		JSONObject jsonNewCharacters = jsonOpenedResult.GetField("new_characters");
		JSONObject jsonNewWeapons = jsonOpenedResult.GetField("new_weapons");
		JSONObject jsonNewSoulStones = jsonOpenedResult.GetField("new_soulstones");
		JSONObject jsonUpdatedLifetimeItems = jsonOpenedResult.GetField("updated_lifetime_items");
		if(jsonUpdatedItems != null) {
			DbItemInfoList.UpdateItems(ServerOpenedResult.CreateUpdatedItems(jsonUpdatedItems));
		}
		if(jsonUpdatedRegenItems != null) {
			DbRegenItems.UpdateRegenItems(GameLogIn.ReceiveRegenItems(jsonUpdatedRegenItems));
		}
		if(jsonNewCharacters != null) {
			List<DbCharacterInfo> newCharacterInfos = GameLogIn.ReceiveDbCharacterInfos(jsonNewCharacters);
			DbCharacterInfoList.UpdateCharacterInfos(newCharacterInfos);
		}
		if(jsonNewWeapons != null) {
			List<DbWeapon> newWeapons = GameLogIn.ReceiveDbWeapons(jsonNewWeapons);
			DbWeaponList.UpdateWeapons(newWeapons);
		}
		if(jsonNewSoulStones != null) {
			List<DbSoulstone> newSoulstones = GameLogIn.ReceiveDbSoulstones(jsonNewSoulStones);
			DbSoulstoneList.UpdateSoulstones(newSoulstones);
		}	
		if(jsonUpdatedLifetimeItems != null) {
			// Lifetime items are first flattened by JsonQueryParser.ArrayToSingleObject, and the
			// update is skipped if that yields null.
			JSONObject jsonLifetimeItems = JsonQueryParser.ArrayToSingleObject(jsonUpdatedLifetimeItems);
			if(jsonLifetimeItems != null) {
				List<DbLifetimeItem> lifetimeItems = GameLogIn.ReceiveDbLifetimeItems(jsonLifetimeItems);
				DbLifetimeItemList.UpdateItems(lifetimeItems);
			}
		}	
	}

	//====================================================================================================
	// 本人かどうか
	public bool IsMe()
	{
		// Compares the signed-in user's id from GameInfo with this record's login id, so a
		// UserData holding another player's data returns false.
		return GameInfo.GetMyUserId() == GetUserId();
	}
}
//####################################################################################################



//####################################################################################################
// レベル＆経験値情報
public class UserLevelInfo : MonoBehaviour
{
	//====================================================================================================
	// データ
	public bool Initialized;
	/// <summary>
	/// Experience for each level, in level order; DerivedAccLevelExperiences is expected to be the
	/// running total of this list.
	/// </summary>
	public List<int> LevelExperiences = new List<int>();
	public List<int> DerivedAccLevelExperiences = new List<int>(); // LevelExperiencesから派生した累積値

	//====================================================================================================
	//====================================================================================================
	// 関数
	//====================================================================================================
	// 無効にする
	void Awake()
	{
		// A disabled component receives no per-frame callbacks from Unity; the object only holds
		// data.
		this.enabled = false;
	}
	
	//====================================================================================================
	// 派生データを計算する
	void ComputeDerivedExperiences(List<int> derivedAccLevelExperiences)
	{
		int acc = 0;
		// The target is cleared first, so recomputing replaces the totals instead of appending to
		// them; an empty LevelExperiences leaves it empty.
		derivedAccLevelExperiences.Clear();
		for(int i=0; i<LevelExperiences.Count; ++i) {
			// Running total: for [10, 20, 30] the list becomes [10, 30, 60].
			acc += LevelExperiences[i];
			derivedAccLevelExperiences.Add(acc);
		}
	}
		
	//====================================================================================================
	// 設定のチェック
	public void CheckingInitialized()
	{
		// Recomputes into a scratch list so the stored totals are left untouched; Initialized
		// becomes true only when the stored totals still match, which catches LevelExperiences
		// edited after Initialize.
		List<int> testDerivedAccLevelExperiences = new List<int>();
		ComputeDerivedExperiences(testDerivedAccLevelExperiences);
		Initialized = IsEqualList(testDerivedAccLevelExperiences, DerivedAccLevelExperiences);	
	}

	//====================================================================================================
	// 設定された
	public bool IsInitialized()
	{
		return Initialized;
	}

	//====================================================================================================
	// 設定
	public void Initialize()
	{
		// Overwrites the stored totals from LevelExperiences and marks them valid; call this again
		// after changing LevelExperiences.
		ComputeDerivedExperiences(DerivedAccLevelExperiences);
		Initialized = true;
	}
	
	//====================================================================================================
	// リストが等価かどうか
	bool IsEqualList(List<int> a, List<int> b)
	{
		// Two nulls count as equal and one null as unequal; otherwise the lists must match in
		// count and element by element.
		if(a == null && b == null) {
			return true;
		}
		if(a == null) {
			return false;
		}
		if(b == null) {
			return false;
		}
		if(a.Count != b.Count) {
			return false;
		}
		for(int i=0; i<a.Count; ++i) {
			if(a[i] != b[i]) {
				return false;
			}
		}
		return true;
	}
}
//####################################################################################################
