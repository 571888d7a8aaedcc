/*
 * Runs a two-player raid matchmaking screen. The local party is shown at start; random or
 * numbered-channel matching then posts a room-entry HTTP request, and a successful reply connects
 * the MultiplayGame relay. Recognised relay control packets are chained as HTTP steps that fetch
 * the other room member, or a fake user, and spawn that party into the OtherPlayer slot.
 * RaidUserData, RaidUserIsFakeUser and the message and dialog objects are shared state, which
 * RefreshRealtimeUi reads every frame to set ready labels and buttons. Once the room reports
 * everyone ready, a battle-start request builds the PlayerManager and loads the battle scenes.
 */
using System.Collections.Generic;
using UnityEngine;

//RaidBattle
public class RaidBattleMatchingMenu : MainMenuBase
{
	/// <summary>
	/// Menu prefab opened by SpawnBattleSettingMenu, which passes it the battle id and the matched
	/// user.
	/// </summary>
	public GameObject BattleSettingMenuPrefab;
	public GameObject TroopMenuPrefabs;

	/// <summary>
	/// Exists while a random search runs; RefreshRealtimeUi treats its presence as "matching" and
	/// hides the match button.
	/// </summary>
	private GameObject FindingUserMessageObject;
	/// <summary>
	/// Exists after a channel room was requested and until another user arrives or the entry fails.
	/// </summary>
	private GameObject WaitingUserMessageObject;
	/// <summary>
	/// Channel input dialog, also read by RefreshManualChannelText and closed by ResetMatchingRoom.
	/// </summary>
	private GameObject ChannelDialogObject;

	/// <summary>
	/// Replaced by SetGameId, which must run before Start because InitChapterUi and SpawnMyPlayer
	/// read this id there.
	/// </summary>
	private GameInfo.GameId BattleGameId = new GameInfo.GameId();
	/// <summary>
	/// Tracks whether the OtherPlayer slot holds spawned characters, so RefreshRealtimeUi spawns or
	/// removes them once rather than every frame.
	/// </summary>
	private bool MatchedPlayerIsSpawned = false;
	private bool ClosingMenu = false;

	/// <summary>
	/// The opposing room member; non-null means a match exists. AddBattleUsers sets it and
	/// ResetMatchingRoom clears it.
	/// </summary>
	private UserData RaidUserData = null;
	/// <summary>
	/// True when the match came from the fake-user endpoint. Such a user counts as always ready,
	/// and its Player is mastered and numbered by the local user.
	/// </summary>
	private bool RaidUserIsFakeUser = false;

	
	/// <summary>
	/// Digits typed on the number pad. OkButton parses them as a room number and CancelButton
	/// clears them.
	/// </summary>
	private string ManualMatchingChannel = string.Empty;
	/// <summary>
	/// Keyboard that is currently open, polled by UpdateKeyboardInput each frame; null when none is
	/// open.
	/// </summary>
	private TouchScreenKeyboard TouchKeyboard = null;

	//================================================================================
	// Init
	//================================================================================
	void Awake ()
	{
		// Set in Awake so the base menu has the ticket battle id before any Start runs.
		SetTicketBattleId("raid_battle");
	}

	void LateUpdate ()
	{
		LevelManager.SortAllRenderers ();
	}
	
	// Use this for initialization
	public override void Start ()
	{
		// Start order matters: the stage UI and own party are built first, the other slot is
		// hidden, and only then is the relay game created.
		base.Start ();
		GameInfo.RefreshLocalUserDataOnEnter ();
		//// バックボタンで帰ってきたとき用
		InitChapterUi ();
		
		SpawnSubMenuTopBar();
		SpawnMyPlayer();
		// Stays hidden until SpawnMatchedPlayer activates it.
		GameObjectActiveSetter.SetActive(transform, "Players/OtherPlayer", false);

		// Registers OnRecvControlPacket, which is the entry point for every relay-driven matching
		// step.
		CreateMultiplayServer();
	}

	private void CreateMultiplayServer()
	{
		// Also called after a disconnect or after the other user leaves, so each new MultiplayGame
		// gets the handler registered again.
		MultiplayGame multiplay = MultiplayGame.CreateMultiplayGame();
		multiplay.SetRecvControlPacketDelegate(OnRecvControlPacket);
	}


	//================================================================================
	// Update
	//================================================================================
	// Update is called once per frame
	void Update ()
	{
		// Input and network checks run before the refresh, so a reset done in UpdateNetworkState
		// shows in the same frame.
		CheckUiInput ();
		UpdateKeyboardInput();
		UpdateNetworkState();
		
		RefreshRealtimeUi();
	}
	
	bool CheckUiInput ()
	{
		// Returns whether GuiManager reported a MenuButton event; Update ignores the result.
		if (GuiManager.CheckGuiInput ("MenuButton", OnButton)) {
			return true;
		}
		return false;
	}

//================================================================================
// GUI UI Input
//================================================================================
	public void OnButton (GuiButton guiButton, bool buttonDown, object paramObject)
	{
		// Only the release acts; presses are ignored.
		if (!buttonDown) {
			OnButtonUp (guiButton);
		}
	}
	
	public void OnButtonUp (GuiButton guiButton)
	{
		GameInfo gameInfo = GameInfo.GetGameInfo ();
		if (guiButton.ButtonId == "RandomMatchingButton") {
			OnRandomMatchingButton(guiButton);
		} else if (guiButton.ButtonId == "ChannelMatchingButton") {
			OnChannelMatchingButton (guiButton);
		} else if (guiButton.ButtonId == "StartButton") {
			OnStartButton (guiButton);
		} else {
			// Any other id, such as those of the top bar, goes to the base menu.
			base.OnButtonUp (guiButton);
		}
	}

//================================================================================
// Create,Destroy Object
//================================================================================
	protected override void DestroyAllMenuObjects()
	{
		// Destroys the three transient objects before the base class does its own cleanup.
		if (FindingUserMessageObject != null) {
			Destroy (FindingUserMessageObject);
		}
		if (WaitingUserMessageObject != null) {
			Destroy (WaitingUserMessageObject);
		}
		if (ChannelDialogObject != null) {
			Destroy (ChannelDialogObject);
		}
		base.DestroyAllMenuObjects ();
	}
	
//================================================================================
// Spawn Object
//================================================================================
	private void SpawnMyPlayer ()
	{
		UserData myUserData = GameInfo.GetMyUserData ();
		SpawnPlayer (TransformUtil.GetTransform(transform, "Players/MyPlayer"), myUserData);
	}

	private void SpawnMatchedPlayer()
	{
		// The flag is set before spawning, so RefreshRealtimeUi will not start a second spawn.
		MatchedPlayerIsSpawned = true;
		GameObjectActiveSetter.SetActive(transform, "Players/OtherPlayer", true);
		SpawnPlayer(TransformUtil.GetTransform(transform, "Players/OtherPlayer"), RaidUserData);
	}	
	
	private void SpawnPlayer (Transform playerSlotTransform, UserData userData)
	{
		SpawnBattleCharacters(userData, playerSlotTransform);
		TextMeshSetter.SetText (playerSlotTransform, "UserNameText", userData.DbLoginUserInfo.user_name);
	}

	
	/// <summary>
	/// Clears the flag even when the slot is missing, so RefreshRealtimeUi does not keep retrying
	/// removal.
	/// </summary>
	private void RemoveMatchedPlayer ()
	{
		MatchedPlayerIsSpawned = false;
		Transform playerSlotTransform = TransformUtil.GetTransform(transform, "Players/OtherPlayer");
		if(playerSlotTransform == null)
		{
			return;
		}
		
		// Each child index maps to a path. For example, three children give Slot0/Character,
		// Slot1/Character and Slot2/Character.
		int slotCount = TransformUtil.GetChildCount (playerSlotTransform, "CharacterSlots");
		for (int i = 0; i < slotCount; i++) {
			Transform chara = TransformUtil.GetTransform (playerSlotTransform, "CharacterSlots/Slot" + i + "/Character");
			if(chara == null)
			{
				continue;
			}
			
			// Detaches before Destroy because Destroy only takes effect at the end of the frame. A
			// respawn in the same frame would otherwise find two children named Character.
			chara.parent = null;
			GameObject.Destroy(chara.gameObject);
		}
		//// CharacterSlots/
		//// 		Slot0/
		//// 			Character/
		//// 				CharacterAvatarModelSlot
		//// 					CharAvatarModel_GirlWarrior_0000
		//// 				CharacterLevelText
		//// 				StarLevelNumberText
		
		TextMeshSetter.SetText (playerSlotTransform, "UserNameText", string.Empty);
	}	
	
	private void SpawnBattleCharacters (UserData userData, Transform playerSlotTransform)
	{
		// The list is filtered by battle id. Character i goes into Slot i, and characters beyond
		// the last slot are skipped by the null check.
		List<DbCharacterInfo> dbCharacterInfoList = userData.FindBattleInCharacters(BattleGameId.BattleId);
		// Passed by ref through SpawnCharacterAvatar, so each avatar starts at the sorting order
		// the previous spawn handed back.
		int avatarSortingOrder = 0;
		for (int i = 0; i < dbCharacterInfoList.Count; i++) {
			Transform characterSlot = TransformUtil.GetTransform (playerSlotTransform, "CharacterSlots/Slot" + i);
			if(characterSlot == null)
			{
				continue;
			}

			// The clone is renamed Character so RemoveMatchedPlayer can find it by path.
			GameObject characterObject = SpawnHiddenPrefab ("CharacterPrefab");
			characterObject.name = "Character";
			// A zero local position plus AttachKeepingLocal places the character at the slot's
			// origin.
			characterObject.transform.localPosition = Vector3.zero;
			LocalTransformData.AttachKeepingLocal (characterObject.transform, characterSlot);
			
			Transform characterAvatarSlot = characterObject.transform.Find("CharacterAvatarSlot");
		
			SpawnCharacterAvatar (userData, dbCharacterInfoList[i], characterAvatarSlot, ref avatarSortingOrder);

			TextMeshSetter.SetText (characterObject.transform, "CharacterLevelText", "Lv " + dbCharacterInfoList[i].char_level);
			TextMeshSetter.SetText (characterObject.transform, "StarLevelNumberText", dbCharacterInfoList[i].star_level.ToString ());
		}
	}

	private void SpawnCharacterAvatar (UserData userData, DbCharacterInfo characterData, Transform characterSlot, ref int avatarSortingOrder)
	{
		int nextAvatarSortingOrder;
		// The spawner reports the next free sorting order through the out parameter, and the
		// caller's counter is advanced to it.
		GameObject avatarAnimModel = GuiCharacterSpawner.SpawnCharacterAvatar (userData, characterData, avatarSortingOrder, "Gui3d", "GuiSprite", out nextAvatarSortingOrder);
		avatarSortingOrder = nextAvatarSortingOrder;
		
		if(avatarAnimModel != null)
		{
			GuiCharacterSpawner.PlayAvatarAnimation(avatarAnimModel, "Idle", WrapMode.Loop);
		}
		
		if (characterSlot != null && avatarAnimModel != null) {
			//// アバターの拡縮、
			//// 位置をモデル親側で調整するので、Local情報を保持しながらくっつける
			LocalTransformData.AttachKeepingLocal (avatarAnimModel.transform, characterSlot);
		}
	}
	
	private GameObject SpawnHiddenPrefab (string path)
	{
		// Looks for a template under this menu's Prefabs child and returns null if the path is
		// missing. Instantiate with one argument leaves the clone unparented at the scene root.
		Transform prefabTransform = transform.Find ("Prefabs/" + path);
		if (prefabTransform == null) {
			return null;
		}
		
		GameObject newObject = GameObject.Instantiate (prefabTransform.gameObject) as GameObject;
		return newObject;
	}

	private GameObject SpawnBattleSettingMenu()
	{
		MainMenuBase result = MainMenu.GoMainMenuBaseDirect(BattleSettingMenuPrefab, this);
		if (result == null) {
			return null;
		}

		BattleSettingMenu mainMenu = (BattleSettingMenu)result;
		if (mainMenu == null) {
			return null;
		}
		// The menu receives a duplicate of the game id rather than this menu's own instance.
		mainMenu.SetEntryGameId(BattleGameId.Duplicate());
		mainMenu.SetOtherUserData(RaidUserData);

		return result.gameObject;
	}
	
	//================================================================================
	// GUI UI Input
	//================================================================================
	private void OnRandomMatchingButton (GuiButton button)
	{
		// The match button is hidden at once and the finding message is shown. The refresh then
		// recomputes the button states from those objects.
		EnterRandomRoom (BattleGameId);

		GameObjectActiveSetter.SetActive(transform, "MatchButton", false);
		FindingUserMessageObject = SpawnHiddenPrefab ("FindingUserMessage");
		RefreshRealtimeUi ();
	}
	
	
	private void OnChannelMatchingButton (GuiButton button)
	{
		SpawnChannelDialog ();
	}
	
	
	/// <summary>
	/// Stores the reference it is given. Later room requests store Duplicate() copies of it in
	/// GameInfo.
	/// </summary>
	public void SetGameId(GameInfo.GameId gameId)
	{
		BattleGameId = gameId;
	}

	//================================================================================
	// Extra function
	//================================================================================
	private void UpdateNetworkState()
	{
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		if(multiplay == null)
		{
			return;
		}
		
		TcpToRelayServer client = multiplay.GetRelayServer();
		// Polled every frame. On FAILED or DISCONNECTED_BY_SERVER, the match state is cleared and
		// a new MultiplayGame is created. It stays unconnected until another room-entry reply
		// calls ConnectToServer.
		TcpClient.SOCKET_STATE socketState = client.GetSocketState();
		if(socketState == TcpClient.SOCKET_STATE.FAILED || socketState == TcpClient.SOCKET_STATE.DISCONNECTED_BY_SERVER)
		{
			ResetMatchingRoom();
			CreateMultiplayServer();
		}
	}
	
	private void MakePlayerManagerForRaid()
	{
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		// If the relay game or room is missing, the early returns leave the manager cleared with
		// no players.
		playerManager.Clear();
		
		MultiplayGame mp = MultiplayGame.GetMultiplayGame();
		if(mp == null) {
			return;
		}
		MultiplayGame.PlayRoomInfo room = mp.GetRoom();
		if(room == null) {
			return;
		}
		playerManager.SetGameMasterUserId(room.master_user_id);
		
		
		// Both users go into team 0, placed on the left.
		PlayTeam teamData = playerManager.CreatePlayTeam(0);//皆同じ0
		teamData.TeamPlace = PlayTeam.TEAM_PLACE.LEFT_TEAM;
		
		Player playerData = teamData.CreatePlayer(GameInfo.GetMyUserId());
		playerData.SetUserData(GameInfo.GetMyUserData());
		playerData.SetMasterUserId(GameInfo.GetMyUserId());
		
		MultiplayGame.UserInfo myUser = room.FindUser(GameInfo.GetMyUserId());
		playerData.SetPlayerEntryId(myUser.entry_id);
		myUser.entry_id++;
		
		Player otherPlayerData = teamData.CreatePlayer(RaidUserData.GetUserId());
		{
			otherPlayerData.SetUserData(RaidUserData);
			if(RaidUserIsFakeUser == true)
			{
				otherPlayerData.SetMasterUserId(GameInfo.GetMyUserId());
			
				otherPlayerData.SetPlayerEntryId(myUser.entry_id);
				myUser.entry_id++;
			}
			else
			{
				otherPlayerData.SetMasterUserId(RaidUserData.GetUserId());
				
				MultiplayGame.UserInfo user = room.FindUser(RaidUserData.GetUserId());
				otherPlayerData.SetPlayerEntryId(user.entry_id);
			}
		}
		
		// SetMe runs after both players exist.
		playerManager.SetMe(playerData);
		
	}
	
	private void OnStartButton (GuiButton button)
	{
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		if(multiplay == null) {
			return;
		}
		// Notifies the relay first. The local room copy is then marked too, so RefreshRealtimeUi
		// shows my ready label and disables StartButton.
		multiplay.SendControl_ready_in_room();

		MultiplayGame.PlayRoomInfo room = multiplay.GetRoom();
		if(room == null) {
			return;
		}
		
		room.SetUserIsReadyInRoom(GameInfo.GetMyUserId(), true);
		
		RefreshRealtimeUi();
	}
	
	//================================================================================
	// Dialog
	//================================================================================
	private void SpawnChannelDialog()
	{
		// The dialog calls back into OnDialogButton for its Channel, OK and Cancel buttons.
		ChannelDialogObject = SpawnHiddenPrefab ("Dialog_InputRaidChannel");
		if (ChannelDialogObject == null) {
			return;
		}
		Dialog_InputRaidChannel dialog = ChannelDialogObject.GetComponent<Dialog_InputRaidChannel>();
		dialog.SetCaller (gameObject);
		dialog.SetDialogButtonDelegate (OnDialogButton);
	}	
	
	//================================================================================
	// Update
	//================================================================================
	void OnGUI()
	{
	}
	
	private void UpdateKeyboardInput()
	{
		if (TouchKeyboard != null) {
			// On cancel, ManualMatchingChannel keeps its previous text. On done, the typed text
			// replaces it and is shown in the dialog.
			if (TouchKeyboard.wasCanceled) {
				TouchKeyboard = null;
				//キャンセルされていたら、エディットボックスを終了

			} else if (TouchKeyboard.done) {
				ManualMatchingChannel = TouchKeyboard.text;
				RefreshManualChannelText ();
				//チャットを入力されていたら、入力された値を取得して、エディットボックスを終了
				TouchKeyboard = null;
			}
		}
	}
	
	void OnChannelButton()
	{
		// Opens a number pad prefilled with the current channel text.
		TouchKeyboard = TouchScreenKeyboard.Open (ManualMatchingChannel, TouchScreenKeyboardType.NumberPad);
	}
	
	private void RefreshManualChannelText()
	{
		if (ChannelDialogObject == null) {
			return;
		}
		Dialog_InputRaidChannel dialog = ChannelDialogObject.GetComponent<Dialog_InputRaidChannel>();
		if (dialog == null) {
			return;
		}
		dialog.SetChannelText (ManualMatchingChannel);
	}

	//================================================================================
	// Dialog
	//================================================================================
	public void OnDialogButton (DialogBase dialog, GuiButton guiButton, bool buttonDown)
	{
		switch (guiButton.ButtonId) {
		case "ChannelButton":
			OnChannelButton ();
			break;
			
		case "OkButton":
			int roomNo = 0;
			// A non-numeric entry or "0" leaves roomNo at 0, so no room is entered, but the dialog
			// still closes. For example, "007" parses to 7 and is stored back as "7" before the
			// room request.
			int.TryParse (ManualMatchingChannel, out roomNo);
			if (roomNo != 0) {
				ManualMatchingChannel = roomNo.ToString ();
				EnterSpecificRoom (BattleGameId, roomNo);
				WaitingUserMessageObject = SpawnHiddenPrefab ("WaitingUserMessage");
				RefreshRealtimeUi ();
			}
			dialog.CloseDilaog ();
			break;
			
		case "CancelButton":
			// Cancel discards the typed number, so the next dialog starts empty.
			ManualMatchingChannel = string.Empty;
			dialog.CloseDilaog ();
			break;
		}
	}
	
	
	//================================================================================
	// GameLogic
	//================================================================================
	private void OnRecvControlPacket(TcpPacket.RecvPacket recvPacket, JSONObject body,  string controlId, HttpPacket httpPacketHandle)
	{
		HttpPacket requestPacket = null;
		
		// Each recognised control id chains its OnPostControl_ handler off the root HTTP packet.
		// The body is passed as the param object, which OnPostControl_user_leaved_room reads back.
		// Other ids are ignored.
		switch(controlId)
		{
		case "created_room_by_random_matching":
			{
				requestPacket = HttpToGameServer.SendDelegatePacketFromRoot(OnPostControl_created_room_by_random_matching, null, body);
			}
			break;

		case "i_enter_room":
			{
				requestPacket = HttpToGameServer.SendDelegatePacketFromRoot(OnPostControl_i_enter_room, null, body);
			}
			break;
		
		case "new_user_enter_room":
			{
				requestPacket = HttpToGameServer.SendDelegatePacketFromRoot(OnPostControl_new_user_enter_room, null, body);
				
			}
			break;

		case "recv_ready_in_room":
			{
				requestPacket = HttpToGameServer.SendDelegatePacketFromRoot(OnPostControl_recv_ready_in_room, null, body);
			}
			break;
			
		case "user_leaved_room":
			{
				requestPacket = HttpToGameServer.SendDelegatePacketFromRoot(OnPostControl_user_leaved_room, null, body);
			}
			break;
		}
		
		if(requestPacket != null)
		{
			// Only a recognised id produces a packet for the event dialog to track.
			HttpEventDialog eventDialog = HttpEventDialog.CreateHttpEventDialog();
			eventDialog.AddPostingObject(requestPacket.gameObject);
		}
	}
	
	private void OnPostControl_created_room_by_random_matching(HttpPacket httpPacket)
	{
		HttpPacket requestPacket;
		// Two steps are chained on the same packet: a fake-user lookup, then a lookup of a real
		// room member. Whichever reply reaches AddBattleUsers later decides RaidUserData.
		requestPacket = httpPacket.SendDelegatePacket(RequestFakeUser, null, null);
		requestPacket = httpPacket.SendDelegatePacket(RequestOtherUser, null, null);
	}

	private void OnPostControl_i_enter_room(HttpPacket httpPacket)
	{
		HttpPacket requestPacket;
		requestPacket = httpPacket.SendDelegatePacket(RequestOtherUser, null, null);
	}
	
	private void OnPostControl_new_user_enter_room(HttpPacket httpPacket)
	{
		HttpPacket requestPacket;
		requestPacket = httpPacket.SendDelegatePacket(RequestOtherUser, null, null);
	}

	private void RequestFakeUser(HttpPacket httpPacket)
	{
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		if(multiplay == null) {
			return;
		}
		MultiplayGame.PlayRoomInfo room = multiplay.GetRoom();
		if(room == null) {
			return;
		}
		// The fake-user request is sent only when the room reports one or more fake users.
		if(0 < room.fake_user_count)
		{
			JSONObject jsonBody = new JSONObject();
			jsonBody.AddField("user_id", GameInfo.GetMyUserId());
			jsonBody.AddField ("game_id", BattleGameId.ToJsonObject());
			HttpPacket requestBattlePlayers = httpPacket.SendJsonPacket("/battle/players/fake_users/get",
																		jsonBody, 
																		on_recv_battle_players_fake_users_get,
																		gameObject,
																		null);
		}
	}
	
	/// @cond
	private void on_recv_battle_players_fake_users_get(HttpPacket httpPacket)
	{
		WWW www = httpPacket.Www;
		JSONObject jsonResult = new JSONObject(www.text);
		JSONObject jsonBattleUsers = jsonResult.GetField("battle_users");
		if(jsonBattleUsers == null) {
			return;
		}
		RaidUserIsFakeUser = true;
		AddBattleUsers(jsonBattleUsers);
	}
	/// @endcond

	private void RequestOtherUser(HttpPacket httpPacket)
	{
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		if(multiplay == null) {
			return;
		}
		MultiplayGame.PlayRoomInfo room = multiplay.GetRoom();
		if(room == null) {
			return;
		}
		// ただいま通知が来たユーザー以外のリストを作成する
		// u8は8byte整数値unsigned
		ulong myUserId = GameInfo.GetMyUserId();
		MultiplayGame.UserInfo user = room.Users.Find(x => (x.user_id != myUserId));
		if(user == null) {
			return;
		}
		
		// players_user_ids is sent as an array holding that single id.
		JSONObject jsonUserIds = new JSONObject(JSONObject.Type.ARRAY);
		{
			ulong userId = user.user_id;
			jsonUserIds.list.Add(new JSONObject(userId));
		}
		
		JSONObject jsonBody = new JSONObject();
		jsonBody.AddField ("user_id", GameInfo.GetMyUserId());
		jsonBody.AddField ("players_user_ids", jsonUserIds);
		jsonBody.AddField ("battle_id", BattleGameId.BattleId);
		HttpPacket requestBattlePlayers = HttpToGameServer.SendJsonPacketFromRoot ("/battle/players/get",
																					jsonBody, 
																					on_recv_battle_players_get_from_me,
																					gameObject, 
																					null);
	}
	
	
	/// @cond
	private void on_recv_battle_players_get_from_me(HttpPacket httpPacket)
	{
		WWW www = httpPacket.Www;
		JSONObject jsonResult = new JSONObject(www.text);
		JSONObject jsonBattleUsers = jsonResult.GetField("battle_users");
		if(jsonBattleUsers == null) {
			return;
		}
		AddBattleUsers(jsonBattleUsers);
	}
	/// @endcond


	void ResetMatchingRoom()
	{
		// After this, the next RefreshRealtimeUi sees RaidUserData as null and removes the spawned
		// opposing party.
		RaidUserData = null;
		RaidUserIsFakeUser = false;
		CDebug.Log("ResetMatchingRoom()");
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		MultiplayGame.PlayRoomInfo room = multiplay.GetRoom();
		if(room != null) {
			// Clears my ready flag so StartButton becomes usable again once a new match arrives.
			room.SetUserIsReadyInRoom(GameInfo.GetMyUserId(), false);
		}
		
		if(FindingUserMessageObject != null) {
			Destroy (FindingUserMessageObject);
		}
		if(WaitingUserMessageObject != null) {
			Destroy (WaitingUserMessageObject);
		}
		if (ChannelDialogObject != null) {
			Dialog_InputRaidChannel dialog = ChannelDialogObject.GetComponent<Dialog_InputRaidChannel>();
			dialog.CloseDilaog();
			Destroy (ChannelDialogObject);
		}
	}
	
	private void AddBattleUsers(JSONObject jsonBattleUsers)
	{
		// Expects an array. ArrayToSingleObject reduces it to one user, and the method returns
		// early when that user is absent.
		if(jsonBattleUsers.IsArray == false) {
			return;
		}
		JSONObject jsonBattleUser = JsonQueryParser.ArrayToSingleObject(jsonBattleUsers);
		if(jsonBattleUser == null) {
			return;
		}
		RaidUserData = GameLogIn.ReceiveBattleUser(jsonBattleUser);
		
		CDebug.Log("AddBattleUsers()");
		if (RaidUserData == null) {
			CDebug.Log("RaidUserData is null");
		} else {
			// Spawns directly and sets MatchedPlayerIsSpawned, so RefreshRealtimeUi does not spawn
			// the same party again.
			SpawnMatchedPlayer ();
		}
		
		// The search messages are removed even when the user data could not be built, which lets
		// the match button return.
		if (WaitingUserMessageObject != null) {
			Destroy (WaitingUserMessageObject);
			WaitingUserMessageObject = null;
		}
		if(FindingUserMessageObject != null)
		{
			Destroy (FindingUserMessageObject);
			FindingUserMessageObject = null;
		}
	}
	
	
	private void OnPostControl_recv_ready_in_room(HttpPacket httpPacket)
	{
		// The refresh runs first so the sender's ready label updates before the all-ready check.
		RefreshRealtimeUi();
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		if(multiplay != null) {
			MultiplayGame.PlayRoomInfo room = multiplay.GetRoom();
			if(room == null) {
				return;
			}
			
			if(room.is_all_ready)
			{
				// When every user is ready, the battle start is sent and OnResultBattleStart is
				// chained after it. The event dialog watches the root packet's last child.
				HttpPacket requestPacketPacket = BattleStarter.SendBattleStartToServer(BattleGameId);
				if(requestPacketPacket != null)
				{
					HttpPacket result = requestPacketPacket.SendDelegatePacket(OnResultBattleStart, null, null/*timeOutSec*/);
					
					
					HttpEventDialog eventDialog = HttpEventDialog.CreateHttpEventDialog();
					eventDialog.AddPostingObject
					(
						HttpToGameServer.GetRootHttpPacket().GetLastChildPacket().gameObject
					);
				}
				
			}
		}
	}
	
	private void OnResultBattleStart(HttpPacket httpPacket)
	{
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		// Unregisters this menu's handler, so later control packets no longer run matching steps
		// during loading.
		multiplay.SetRecvControlPacketDelegate(null);

		MakePlayerManagerForRaid();
		
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		int userCountAllTeams = playerManager.ComputeRealUserCount();
		// For example, a count of 2 gives multi-user mode and a count of 1 gives single-user mode.
		bool isMultiUserMode = (1 < userCountAllTeams);
		// Existing loading scenes are cleared before the battle's scenes are queued and loaded.
		GlobalLoadingScene.ClearFullLoadingScene();
		
		BattleStarter.AddLoadingScenes(BattleGameId, isMultiUserMode, string.Empty, false);
		
		GlobalLoadingScene.LoadScene();
	}
	
	private void OnPostControl_user_leaved_room(HttpPacket httpPacket)
	{
		JSONObject jsonReceive = (JSONObject)httpPacket.ParamObject;
		string roomType = string.Empty;
		// Room type, leaving user and new master all come from the packet body; missing fields
		// stay at the empty or zero defaults.
		jsonReceive.GetField (ref roomType, "room_type", string.Empty);
		ulong leavedUserId = 0;
		ulong roomMasterUserId = 0;
		jsonReceive.GetField (ref leavedUserId, "leaved_user_id", 0);
		jsonReceive.GetField (ref roomMasterUserId, "room_master_user_id", 0);
		
		{
			MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
			if(multiplay != null) {
				MultiplayGame.PlayRoomInfo room = multiplay.GetRoom();
				if(room == null) {
					return;
				}
				// The master is updated before the reset check. If the room is missing, the method
				// returns before any reset.
				room.master_user_id = roomMasterUserId; // サーバーから来るroomMasterUserIdはjsonから
			}
		}
		
		if (roomType == "random_matched_rooms" || roomType == "channel_matching_rooms") {
			if (leavedUserId != GameInfo.GetMyUserId ()) {
				ResetMatchingRoom();
				CreateMultiplayServer();
			}
		}
	}


	//================================================================================
	// Http
	//================================================================================
	//================= enter_room
	private void EnterRandomRoom (GameInfo.GameId gameId)
	{
		GameInfo gameInfo = GameInfo.GetGameInfo ();
		
		JSONObject jsonContentBody = new JSONObject ();
		jsonContentBody.AddField ("user_id", GameInfo.GetMyUserId ());
		jsonContentBody.AddField ("game_id", gameId.ToJsonObject ());

		// The current game id is recorded before the request is sent.
		GameInfo.SetCurrentGameId(gameId.Duplicate());

		HttpPacket requestPacket = HttpToGameServer.SendJsonPacketFromRoot ("/multiplay/room/random/in", 
				jsonContentBody, on_recv_multiplay_room_random_in, null, null);

		HttpEventDialog eventDialog = HttpEventDialog.CreateHttpEventDialog();
		eventDialog.AddPostingObject (requestPacket.gameObject);
	}
	
	private void on_recv_multiplay_room_random_in(HttpPacket httpPacket)
	{
		CDebug.Log(httpPacket.Www.text);
		
		JSONObject result = new JSONObject(httpPacket.Www.text);
		
		int roomKey = 0;
		// Without room_key, the method returns and never connects to the relay.
		if(result.GetField(ref roomKey, "room_key", 0) == false) 
		{
			return ;
		}
		
		
		GameInfo gameInfo = GameInfo.GetGameInfo ();
		// Key and room type are stored in GameInfo before ConnectToServer is called.
		gameInfo.MultiplayRoomKey = roomKey;
		
		gameInfo.MultiplayRoomType = "random_matching_rooms";
		
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		multiplay.ConnectToServer();
	}



	//================= enter_room
	private void EnterSpecificRoom (GameInfo.GameId gameId, int roomNo)
	{
		JSONObject jsonContentBody = new JSONObject ();
		jsonContentBody.AddField ("user_id", GameInfo.GetMyUserId ());
		jsonContentBody.AddField ("game_id", gameId.ToJsonObject ());
		jsonContentBody.AddField ("room_no", roomNo);

		GameInfo.SetCurrentGameId(gameId.Duplicate());
		// roomNo goes in as the param object; the response handler unboxes it as an int for
		// MultiplayRoomNo.
		HttpPacket requestPacket = HttpToGameServer.SendJsonPacketFromRoot ("/multiplay/room/channel/in", 
				jsonContentBody, on_recv_multiplay_room_channel_in, null, roomNo);

		HttpEventDialog eventDialog = HttpEventDialog.CreateHttpEventDialog();
		eventDialog.AddPostingObject (requestPacket.gameObject);
	}
	

	private void on_recv_multiplay_room_channel_in(HttpPacket httpPacket)
	{
		string message = httpPacket.Www.text;

		JSONObject result = new JSONObject(message);
		string rawresult = string.Empty;
		result.GetField(ref rawresult, "result", string.Empty);
		// Any result other than "ok" removes the waiting message, which lets the next refresh show
		// the match button again.
		if (rawresult != "ok") {
			CDebug.Log("error on joining room:" + rawresult);
			if (WaitingUserMessageObject != null) {
				Destroy (WaitingUserMessageObject);
				WaitingUserMessageObject = null;
			}
			return;
		}

		string roomId = string.Empty;
		result.GetField(ref roomId, "room_id", string.Empty);
		
		GameInfo gameInfo = GameInfo.GetGameInfo ();
		// Room type, id and number are stored before ConnectToServer is called.
		gameInfo.MultiplayRoomType = "channel_matching_rooms";
		gameInfo.MultiplayRoomId = roomId;
		gameInfo.MultiplayRoomNo = (int)httpPacket.ParamObject;
		
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		multiplay.ConnectToServer();
	}
	



//================================================================================
// battle
//================================================================================
	private void RefreshRealtimeUi()
	{
		// Nothing updates until a MultiplayGame exists. The room itself may be null, and the ready
		// checks below handle that case.
		MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
		if(multiplay == null)
		{
			return;
		}
		MultiplayGame.PlayRoomInfo room = multiplay.GetRoom();
		
		
		if (RaidUserData != null && MatchedPlayerIsSpawned == false) {
			SpawnMatchedPlayer ();
		}
		if (RaidUserData == null && MatchedPlayerIsSpawned == true) {
			RemoveMatchedPlayer ();
		}
		
		// The other user's ready state comes from one of three cases: a fake user is always ready,
		// a real user uses the room's flag, and no match means not ready.
		bool otherUserReady = false;
		if(RaidUserData != null && RaidUserIsFakeUser)
		{
			otherUserReady = true;
		}
		else if(RaidUserData != null && RaidUserIsFakeUser == false && room != null)
		{
			otherUserReady = room.GetUserIsReadyInRoom(RaidUserData.GetUserId());
		}
		GameObjectActiveSetter.SetActive(transform, "Players/OtherPlayer/ReadyText", otherUserReady);
		
		
		// These fields are not set to null here. Unity's equality check reports destroyed objects
		// as null afterwards, so isMatching clears on a later frame.
		if (RaidUserData != null && WaitingUserMessageObject != null) {
			Destroy (WaitingUserMessageObject);
		}
		if(RaidUserData != null && FindingUserMessageObject != null)
		{
			Destroy (FindingUserMessageObject);
		}
		
		bool myUserReady = false;
		if(room != null)
		{
			myUserReady = room.GetUserIsReadyInRoom(GameInfo.GetMyUserId());
		}
		GameObjectActiveSetter.SetActive(transform, "Players/MyPlayer/ReadyText", myUserReady);
		
		
		bool isMatching = (WaitingUserMessageObject != null) || (FindingUserMessageObject != null);
		bool isAlreadyEntry = (RaidUserData != null);
		GameObjectActiveSetter.SetActive(transform, "MatchButton", !(isMatching || isAlreadyEntry));
		GuiButtonSetter.SetButtonEnable(transform, "StartButton", !myUserReady && RaidUserData != null);
	}




	//================================================================================
	//
	//================================================================================
	private void InitChapterUi()
	{
		// Builds the stage header from BattleGameId. It activates the ChapterId child under
		// CardIcons and attaches the stage's character icon into that child's slot when spawn data
		// exists.
		LevelDesign.StageData stageData = AttackOnLevels.FindStageData (BattleGameId);
		TextMeshSetter.SetText (transform, "RaidInfo/InfoText", stageData.MapTitle.ToText ());
		GameObjectActiveSetter.SetActiveOneChildren (transform, "CardIcons/" + BattleGameId.ChapterId, true);
		
		LevelDesign.SpawnData spawnData = MapMenu.FindStageIconSpawnData(stageData);
		if (spawnData != null) {
			GameObject stageIconSprite = GuiCharacterSpawner.SpawnCharacterBigHeadIcon (spawnData.CharacterName, spawnData.GetStarLevel(0));
			if (stageIconSprite != null) {
				stageIconSprite.name = "CharacterIcon";
				Transform characterIconSlot = TransformUtil.GetTransform(transform,"CardIcons/" + BattleGameId.ChapterId + "/CharacterIconSlot");
				LocalTransformData.AttachKeepingLocal(stageIconSprite.transform, characterIconSlot);
			}
		}
	}
	protected override void OnPreBackKey ()
    {
        // The back key destroys the MultiplayGame created in Start.
        MultiplayGame.DestoryMultiplayGame();
    }
}
