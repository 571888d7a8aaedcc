/*
 * This menu runs troop battle matchmaking. On start it picks the battle chapter from the player's
 * tier, shows the player's team, league stats and a deduplicated reward list, and hides the
 * opponent side. The random matching button first checks the ticket and equipment-slot dialogs,
 * then posts the player's best three-character ability to the server. The reply fills
 * MatchingUserData, shows the opponent, swaps to the Ready button and enables Visit. Ready
 * registers the opponent on team 1 and opens the battle setting menu with BattleGameId. Visit
 * fetches the opponent's profile, caches it and opens a troop menu. Going back clears the player
 * manager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class TroopBattleMatchingMenu : MainMenuBase
{
	public GameObject BattleSettingMenuPrefab;
	public GameObject RankingMenuPrefab;
	public GameObject TroopMenuPrefabs;

	// static
	const string MenuBattleId = "troop_battle";

	// instance
	GameInfo.GameId BattleGameId;
	/// <summary>
	/// Opponent from the last random matching reply. It is null until the first reply arrives and
	/// is replaced on every new match.
	/// </summary>
	UserData MatchingUserData;
	/// <summary>
	/// Cached visit profile for the current opponent. It is reset to null on each new match so
	/// Visit fetches the profile again.
	/// </summary>
	UserData VisitingUserData;


	void LateUpdate()
	{
		// Renderers are re-sorted every frame after all Update calls, so avatars spawned during
		// the frame are ordered too.
		LevelManager.SortAllRenderers();
	}

	void Awake()
	{
		// The ticket battle id is set in Awake so it is in place before any Start runs.
		SetTicketBattleId(MenuBattleId);
	}

	public override void Start()
	{
		base.Start();

		GameInfo.RefreshLocalUserDataOnEnter();

		// This must run before SpawnRewardItemList, because the reward lookup reads stage data
		// through BattleGameId.
		ComputeBattleGameId();

		SpawnSubMenuTopBar();

		SpawnMyPlayer();
		SpawnRewardItemList();

		GameObjectActiveSetter.SetActive(transform, "Players/OppPlayer", false);
	}

	void ComputeBattleGameId()
	{
		UserData userData = GameInfo.GetMyUserData();
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(MenuBattleId);

		// chapter id
		// A tier index past the last chapter uses the last chapter.
		int term = Mathf.Min(userData.DbTroopBattleInfo.battle_tier_index, battleData.Chapters.Count - 1);

		BattleGameId = new GameInfo.GameId();
		BattleGameId.BattleId = MenuBattleId;
		BattleGameId.ChapterId = battleData.Chapters[term].ChapterId;
		// The matching always targets the first stage of the chapter at normal difficulty.
		BattleGameId.Difficulty = LevelDesign.GAME_DIFFICULTY_TYPE.Normal;
		BattleGameId.StageIndexId = 0;
	}

	void Update()
	{
		CheckUiInput();
	}

	bool CheckUiInput()
	{
		// menu button
		if (GuiManager.CheckGuiInput("MenuButton", OnButton)) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Only button releases act. Presses are ignored.
	/// </summary>
	new public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		if (!buttonDown) {
			OnButtonUp(guiButton);
		}
	}

	/// <summary>
	/// Button ids not handled here fall through to the base menu.
	/// </summary>
	new public void OnButtonUp(GuiButton guiButton)
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		if (guiButton.ButtonId == "RandomMatchingButton") {
			OnRandomMatchingButton(guiButton);
		}
		else if (guiButton.ButtonId == "ReadyButton") {
			OnReadyButton(guiButton);
		}
		else if (guiButton.ButtonId == "RankingMenuButton") {
			OnRankingMenuButton(guiButton);
		}
		else if (guiButton.ButtonId == "VisitButton") {
			OnVisitButton(guiButton);
		}
		else {
			base.OnButtonUp(guiButton);
		}
	}

	protected override void DestroyAllMenuObjects()
	{
		base.DestroyAllMenuObjects();
	}

	// spawning single objects.

	void SpawnMyPlayer()
	{
		UserData userData = GameInfo.GetMyUserData();

		SpawnPlayer(TransformUtil.GetTransform(transform, "Players/MyPlayer"), userData);
	}

	void SpawnRewardItemList()
	{
		OutgamePrefabFactory prefabFactory = OutgamePrefabFactory.GetFactory();
		GameObject rewardListPrefab = prefabFactory.FindPrefab("RewardListPrefab");
		if (rewardListPrefab == null) {
			return;
		}

		LevelDesign.StageData stageData = AttackOnLevels.FindStageData(BattleGameId);

		// to exclude duplicated items
		List<LevelDesign.RewardItem> rewardItemList = new List<LevelDesign.RewardItem>();
		// Rewards are gathered from every won-team player reward, every slot and every alternative
		// item, keeping only the first entry per item. For example, gold listed in two slots
		// appears once, with the first entry's count range.
		foreach (LevelDesign.PlayerReward playerReward in stageData.WonTeamPlayersRewards) {
			foreach (LevelDesign.RewardItemSlot slot in playerReward.RewardItemSlots) {
				foreach (LevelDesign.RewardItem rewardItem in slot.OneOfItems) {
					// Skip already added same item.
					if (rewardItemList.Find(x => x.Item == rewardItem.Item) != null) {
						continue;
					}

					rewardItemList.Add(rewardItem);
				}
			}
		}

		for (int rewardNo = 0; rewardNo < rewardItemList.Count; ++rewardNo) {
			LevelDesign.RewardItem rewardItem = rewardItemList[rewardNo];
			// Each item needs a child named "<item>_count" in the reward list prefab. Items
			// without one are skipped, but rewardNo still advances, so that slot stays empty.
			string prefabName = rewardItem.Item.ToString() + "_count";

			Transform rewardPrefabSlot = rewardListPrefab.transform.Find(prefabName);
			if (rewardPrefabSlot == null) {
				continue;
			}

			GameObject rewardItemCount = UnityEngine.Object.Instantiate(rewardPrefabSlot.gameObject) as GameObject;
			if (rewardItemCount == null) {
				continue;
			}

			rewardItemCount.name = "RewardItem";
			// The slot index is the item's position in the deduplicated list, so the scene needs a
			// Slot child for each entry.
			Transform rewardSlot = TransformUtil.GetTransform(transform, "RewardInfo/RewardSlots/Slot" + rewardNo);
			LocalTransformData.AttachKeepingLocal(rewardItemCount.transform, rewardSlot);
			LayerUtil.SetDescendantSortingLayer(rewardItemCount.transform, "Gui");

			// Only the lower bound of the count range is shown, truncated to int.
			TextMeshSetter.SetText(rewardItemCount.transform, "ItemCountText", ((int)rewardItem.ItemCountRange.x).ToString());
		}
	}

	void SpawnOppPlayer()
	{
		GameObjectActiveSetter.SetActive(transform, "Players/OppPlayer", true);

		SpawnPlayer(TransformUtil.GetTransform(transform, "Players/OppPlayer"), MatchingUserData);
	}

	/// <summary>
	/// Used for both sides. The character row is always built, but everything after the tier check
	/// depends on the tier index being valid.
	/// </summary>
	void SpawnPlayer(Transform playerSlotTransform, UserData userData)
	{
		SpawnBattleCharacters(playerSlotTransform, userData, MenuBattleId);

		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(MenuBattleId);
		// Unlike ComputeBattleGameId, this does not clamp. A tier index past the last chapter
		// leaves the league, stats, experience and name unset.
		if (battleData.Chapters.Count <= userData.DbTroopBattleInfo.battle_tier_index) {
			return;
		}
		string tierId = battleData.Chapters[userData.DbTroopBattleInfo.battle_tier_index].ChapterId;
		LevelDesign.StageData stageData = AttackOnLevels.FindStageData(MenuBattleId, tierId, 0);

		// All league badges are hidden, then only the one named by the chapter id is shown.
		GameObjectActiveSetter.SetActiveChildren(playerSlotTransform, "Leagues", false);
		GameObjectActiveSetter.SetActive(playerSlotTransform, "Leagues/" + tierId, true);

		// WinNumberText, LoseNumberText, RankNumberText
		TextMeshSetter.SetText(playerSlotTransform, "UserInfo/WinNumberText",
			userData.DbTroopBattleInfo.battle_win.ToString());
		TextMeshSetter.SetText(playerSlotTransform, "UserInfo/LoseNumberText",
			userData.DbTroopBattleInfo.battle_lose.ToString());
		TextMeshSetter.SetText(playerSlotTransform, "UserInfo/RankNumberText",
			userData.DbTroopBattleInfo.battle_rank_in_tier.ToString());

		// exp
		LevelDesign.ChapterData currentChapterData = battleData.Chapters[userData.DbTroopBattleInfo.battle_tier_index];
		int currentEntryPoint = currentChapterData.EntryBattlePoint;
		float expBarAmount = 0.0f;
		// Experience is shown relative to the current tier's entry point. For example, entry 1000,
		// next entry 4500 and battle_point 3500 give "2500/3500" and a bar at about 0.71.
		if (userData.DbTroopBattleInfo.battle_tier_index + 1 < battleData.Chapters.Count) {
			LevelDesign.ChapterData nextChapterData = battleData.Chapters[userData.DbTroopBattleInfo.battle_tier_index + 1];
			// If the next chapter has no levels, this returns before the experience text, bar,
			// name and point texts are written.
			if (nextChapterData.ChapterLevels.Count < 1) {
				return;
			}
			int nextEntryPoint = nextChapterData.EntryBattlePoint;
			int entryPointRange = nextEntryPoint - currentEntryPoint;
			int battlePointRange = userData.DbTroopBattleInfo.battle_point - currentEntryPoint;
			string pointString = battlePointRange.ToString() + "/" + entryPointRange.ToString(); // "2500/3500"
			TextMeshSetter.SetText(playerSlotTransform, "UserInfo/ExpText", pointString);

			expBarAmount = (float)battlePointRange / (float)entryPointRange;
		}
		else {
			int battlePointRange = userData.DbTroopBattleInfo.battle_point - currentEntryPoint;
			string pointString = battlePointRange.ToString() + "/..."; // "2500/..."
			TextMeshSetter.SetText(playerSlotTransform, "UserInfo/ExpText", pointString);

			// In the last tier there is no next threshold, so the bar is shown full.
			expBarAmount = 1.0f;
		}

		Transform expBarTransform = TransformUtil.GetTransform(playerSlotTransform, "UserInfo/ExpBar");
		if (expBarTransform != null) {
			Vector3 defaultScale = DefaultLocalTransform.GetDefaultLocalScale(expBarTransform);
			// Bar width is the default local x scale times the progress. y and z are forced to 1.
			expBarTransform.localScale = new Vector3(defaultScale.x * expBarAmount, 1.0f, 1.0f);
		}

		// user name
		TextMeshSetter.SetText(playerSlotTransform, "UserInfo/UserNameText", userData.DbLoginUserInfo.user_name);

		int battlePoint = 0;
		// The points for a win come from the first won-team reward, or 0 when there is none.
		if (0 < stageData.WonTeamPlayersRewards.Count) {
			battlePoint = stageData.WonTeamPlayersRewards[0].BattlePoint;
		}
		int successiveVictories = userData.DbTroopBattleInfo.successive_victories;
		// The bonus shown is the one for the streak after one more win. For example, a current
		// streak of 2 looks up VictoryCount 3, and the bonus is 0 if there is no such entry.
		int successiveVictoriesIfWin = userData.DbTroopBattleInfo.successive_victories + 1;

		// bonus
		rule_battles_troop_battle troopBattleBonusRewardRule = Rules.GetRules().battles_troop_battle;
		rule_battles_troop_battle.LeagueBonusRewrad leagueBonus = troopBattleBonusRewardRule.LeaguesBonuses.Find(x => x.LeagueId == tierId);
		int successiveVictoryBonus = 0;
		if (leagueBonus != null) {
			rule_battles_troop_battle.BonusRewrad rewardTable = leagueBonus.SuccessiveBonus.Find(x => x.VictoryCount == successiveVictoriesIfWin);
			if (rewardTable != null) {
				successiveVictoryBonus = rewardTable.BattlePoint;
			}
		}

		TextMeshSetter.SetText(playerSlotTransform, "UserInfo/BattlePointNumberText", battlePoint.ToString());
		TextMeshSetter.SetText(playerSlotTransform, "UserInfo/WinningStreakBonusNumberText", successiveVictoryBonus.ToString());
		TextMeshSetter.SetText(playerSlotTransform, "UserInfo/WinningStreakNumberText", successiveVictories.ToString());
	}

	void SpawnBattleCharacters(Transform playerSlotTransform, UserData userData, string battleId)
	{
		// Character i goes to Slot i. Missing slots and null entries are skipped, and the index
		// still advances.
		List<DbCharacterInfo> inCharacters = userData.FindBattleInCharacters(battleId);

		int avatarSortingOrder = 0;
		for (int no = 0; no < inCharacters.Count; ++no) {
			Transform characterSlot = TransformUtil.GetTransform(playerSlotTransform, "CharacterSlots/Slot" + no);
			if (characterSlot == null) {
				continue;
			}

			if (inCharacters[no] == null) {
				continue;
			}

			GameObject characterObject = SpawnHiddenPrefab("CharacterPrefab");
			characterObject.name = "Character";
			characterObject.transform.localPosition = Vector3.zero;

			LocalTransformData.AttachKeepingLocal(characterObject.transform, characterSlot);

			Transform characterAvatarSlot = characterObject.transform.Find("CharacterAvatarSlot");
			// Avatars of users other than the local player are mirrored horizontally.
			SpawnCharacterAvatar(userData, inCharacters[no], characterAvatarSlot,
				!userData.IsMe(), ref avatarSortingOrder);

			// level
			TextMeshSetter.SetText(characterObject.transform, "CharacterLevelText", "Lv " + inCharacters[no].char_level);

			// star level
			TextMeshSetter.SetText(characterObject.transform, "StarLevelNumberText", inCharacters[no].star_level.ToString());
		}
	}

	void SpawnCharacterAvatar(
		UserData userData,
		DbCharacterInfo characterData,
		Transform characterSlot,
		bool flipCharacter,
		ref int avatarSortingOrder
		)
	{
		// The sorting order is passed in and the value returned through out is written back, so
		// each avatar spawn continues from where the previous one left off.
		int tempSortingOrder = 0;
		GameObject avatarObject = GuiCharacterSpawner.SpawnCharacterAvatar(
			userData,
			characterData,
			avatarSortingOrder,
			"Gui3d",
			"GuiSprite",
			out tempSortingOrder);
		avatarSortingOrder = tempSortingOrder;

		if (avatarObject != null) {
			// flip scale x
			if (flipCharacter) {
				Vector3 localScale = avatarObject.transform.localScale;
				localScale.x *= -1.0f;
				avatarObject.transform.localScale = localScale;
			}

			// play start wait motion.
			GuiCharacterSpawner.PlayAvatarAnimation(avatarObject, "Idle", WrapMode.Loop);
		}

		// attach.
		if (characterSlot != null && avatarObject != null) {
			LocalTransformData.AttachKeepingLocal(avatarObject.transform, characterSlot);
		}
	}

	/// <summary>
	/// Clones a template kept under "Prefabs/" in this menu. Returns null when the template is
	/// missing. The clone is not parented here.
	/// </summary>
	GameObject SpawnHiddenPrefab(string path)
	{
		Transform originalTransform = transform.Find("Prefabs/" + path);
		if (originalTransform == null) {
			return null;
		}

		GameObject clonedObject = UnityEngine.Object.Instantiate(originalTransform.gameObject) as GameObject;
		return clonedObject;
	}


	GameObject SpawnBattleSettingMenu()
	{
		MainMenuBase menuBase = MainMenu.GoMainMenuBaseDirect(BattleSettingMenuPrefab, this);
		if (menuBase == null) {
			return null;
		}

		BattleSettingMenu battleSettingMenu = menuBase as BattleSettingMenu;
		if (battleSettingMenu == null) {
			return null;
		}

		// The setting menu gets a duplicate of BattleGameId, plus the matched opponent.
		battleSettingMenu.SetEntryGameId(BattleGameId.Duplicate());

		battleSettingMenu.SetOtherUserData(MatchingUserData);

		return menuBase.gameObject;
	}

	/// <summary>
	/// Sums the three highest rough abilities among non-creature characters. For example, abilities
	/// 50, 40, 30 and 20 give 120. With fewer than three characters, all of them are summed.
	/// </summary>
	float FindMyBestTeamServerAbility()
	{
		UserData userData = GameInfo.GetMyUserData();

		List<CharacterAbilityData> characterAbilityDatas = new List<CharacterAbilityData>();
		foreach (DbCharacterInfo dbCharacterInfo in userData.DbCharacterInfoList.DbCharacterInfos)
		{
			if (dbCharacterInfo.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE) {
				continue;
			}

			CharacterAbilityData characterAbilityData = new CharacterAbilityData();

			characterAbilityData.CharacterId = dbCharacterInfo.character_id;
			characterAbilityData.CharacterAbilityOnServer = StateCalculator.ComputeRoughCharacterAbility(userData, dbCharacterInfo);

			characterAbilityDatas.Add(characterAbilityData);
		}

		// The arguments are swapped inside the comparer so the list sorts in descending order.
		characterAbilityDatas.Sort((x, y) => { return BasicCompare.CompareFloat(y.CharacterAbilityOnServer, x.CharacterAbilityOnServer); });

		float teamServerAbility = 0.0f;
		for (int no = 0; no < 3 && no < characterAbilityDatas.Count; ++no) {
			teamServerAbility += characterAbilityDatas[no].CharacterAbilityOnServer;
		}

		return teamServerAbility;
	}

	// callbacks

	void OnRandomMatchingButton(GuiButton button)
	{
		// Each check returns a dialog when it blocks the battle. The matching request is sent only
		// when both checks return null.
		MessageDialog dialog = BattleStarter.SpawnNotEnoughTicketDialog(BattleGameId, OnDialogButton, gameObject);
		if (dialog != null) {
			return;
		}

		dialog = BattleStarter.SpawnNotEnoughEquipmentSlotDialog(OnDialogButton, gameObject);
		if (dialog != null) {
			return;
		}

		float myTeamServerAbility = FindMyBestTeamServerAbility();
		CDebug.Log("team_ability_for_user_gp: " + myTeamServerAbility);

		JSONObject packet = new JSONObject();
		packet.AddField("user_id", GameInfo.GetMyUserId());
		packet.AddField("team_ability_for_user_gp", myTeamServerAbility);

		HttpPacket sendPacket = HttpToGameServer.SendJsonPacketFromRoot(
			"/troop_battle/random_matching/get",
			packet, on_recv_troop_battle_random_matching_get, null, null);

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		// The HTTP event dialog is given the packet's object to track while the request is in
		// flight.
		httpEventDialog.AddPostingObject(sendPacket.gameObject);
	}

	void on_recv_troop_battle_random_matching_get(HttpPacket httpPacket)
	{
		WWW www = httpPacket.Www;

		JSONObject jsonResult = new JSONObject(www.text);
		if (jsonResult == null) {
			return;
		}

		JSONObject battleUsersJson = jsonResult.GetField("battle_users");
		if (battleUsersJson == null) {
			return;
		}

		// A single user object is taken from the array. Any missing step ends the handler without
		// changing the state.
		JSONObject singleUserJson = JsonQueryParser.ArrayToSingleObject(battleUsersJson);
		if (singleUserJson == null) {
			return;
		}

		MatchingUserData = GameLogIn.ReceiveBattleUser(singleUserJson);
		// A new opponent invalidates any visit profile cached for the previous one.
		VisitingUserData = null;

		if (MatchingUserData == null) {
			CDebug.Log("error: null user");
			CDebug.Log(www.text);
			return;
		}

		SpawnOppPlayer();

		// After a successful match, Ready replaces Random Matching and Visit becomes usable.
		GameObjectActiveSetter.SetActive(transform, "RandomMatchingButton", false);
		GameObjectActiveSetter.SetActive(transform, "ReadyButton", true);
		GuiButtonSetter.SetButtonEnable(transform, "VisitButton", true);
	}

	void OnReadyButton(GuiButton button)
	{
		SetUserDataToTroopBattlePlayer(MatchingUserData);

		SpawnBattleSettingMenu();
	}

	void SetUserDataToTroopBattlePlayer(UserData oppUserData)
	{
		PlayerManager playerManager = GameInfo.GetPlayerManager();

		// An existing player with this id is reused. Otherwise a player is created on team 1,
		// which is created if absent. The team is placed on the right even when it already
		// existed.
		Player oppPlayer = playerManager.FindPlayer(oppUserData.DbLoginUserInfo.user_id);
		if (oppPlayer == null) {
			PlayTeam team = playerManager.FindPlayTeam(1);
			if (team == null) {
				team = playerManager.CreatePlayTeam(1);
			}
			team.TeamPlace = PlayTeam.TEAM_PLACE.RIGHT_TEAM;

			oppPlayer = team.CreatePlayer(oppUserData.DbLoginUserInfo.user_id);
		}

		oppPlayer.SetUserData(oppUserData);
	}

	void OnRankingMenuButton(GuiButton guiButton)
	{
		if (RankingMenuPrefab != null) {
			MainMenu.GoMainMenuBaseDirect(RankingMenuPrefab, this);
		}
	}

	void SpawnVisitMenu(UserData visitingUserData)
	{
		if (TroopMenuPrefabs == null) {
			return;
		}

		TroopMenu troopMenu = MainMenu.GoMainMenuBaseDirect(TroopMenuPrefabs, this) as TroopMenu;
		troopMenu.SetDisplayUserData(visitingUserData, visitingUserData.DbBattleCharacters.FindBattleInCharacterIds(MenuBattleId));
	}

	void OnVisitButton(GuiButton button)
	{
		// Visit does nothing before a match. A cached profile opens the menu without a new
		// request.
		if (MatchingUserData == null) {
			return;
		}

		if (VisitingUserData != null) {
			SpawnVisitMenu(VisitingUserData);
			return;
		}

		JSONObject packet = new JSONObject();
		packet.AddField("user_id", MatchingUserData.GetUserId());
		packet.AddField("visitor_id", GameInfo.GetMyUserId());

		HttpPacket sendPacket = HttpToGameServer.SendJsonPacketFromRoot(
			"/users/user/visit",
			packet,
			on_recv_users_user_visit,
			gameObject,
			null);

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(sendPacket.gameObject);
	}

	void on_recv_users_user_visit(HttpPacket httpPacket)
	{
		WWW www = httpPacket.Www;

		string visitResponse = www.text;
		JSONObject jsonResult = new JSONObject(visitResponse);
		// The parsed profile is cached. A null result keeps the cache empty, so the next press
		// retries.
		VisitingUserData = ReceiveVisitUserData(jsonResult);
		if (VisitingUserData == null) {
			return;
		}

		SpawnVisitMenu(VisitingUserData);
	}

	/// <summary>
	/// Builds a partial UserData for display. The users array and the characters field are
	/// required. Login info, weapons and soulstones are filled only when present.
	/// </summary>
	public static UserData ReceiveVisitUserData(JSONObject jsonResult)
	{
		JSONObject usersJson = jsonResult.GetField("users");
		JSONObject charactersJson = jsonResult.GetField("characters");
		JSONObject loginUserInfoJson = jsonResult.GetField("login_user_info");
		JSONObject weaponsJson = jsonResult.GetField("weapons");
		JSONObject soulstonesJson = jsonResult.GetField("soulstones");

		JSONObject userInfoJson = JsonQueryParser.ArrayToSingleObject(usersJson);
		if (userInfoJson == null) {
			return null;
		}

		if (charactersJson == null) {
			return null;
		}

		UserData userData = new UserData();

		if (userInfoJson != null) {
			userData.DbUserInfo = GameLogIn.ReceiveUserInfo(userInfoJson);
		}

		if (loginUserInfoJson != null) {
			userData.DbLoginUserInfo = GameLogIn.ReceiveLoginUserInfo(loginUserInfoJson);
		}

		if (charactersJson != null) {
			userData.DbCharacterInfoList.DbCharacterInfos = GameLogIn.ReceiveDbCharacterInfos(charactersJson);
		}

		if (weaponsJson != null) {
			userData.DbWeaponList.DbWeapons = GameLogIn.ReceiveDbWeapons(weaponsJson);
		}

		if(soulstonesJson != null) {
			userData.DbSoulstoneList.DbSoulstones = GameLogIn.ReceiveDbSoulstones(soulstonesJson);
		}

		return userData;
	}

	public void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
	{
		// Any dialog button closes the dialog on release.
		if (buttonDown) {
			return;
		}

		dialog.CloseDilaog();
	}

	protected override void OnPreBackKey()
	{
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		// Clears the player manager, which removes the opponent registered by Ready, when leaving
		// the menu.
		playerManager.Clear();
	}

	/// <summary>
	/// Pairs a character id with its rough ability so the list can be sorted by ability.
	/// </summary>
	struct CharacterAbilityData
	{
		public ulong CharacterId;
		public float CharacterAbilityOnServer;
	}
}
