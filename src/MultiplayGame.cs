/*
 * Runs the client side of a multiplayer battle over a TCP relay connection, as one scene object
 * reached through static accessors. CreateMultiplayGame builds that object with a TcpToRelayServer
 * component, and ConnectToServer opens the link. Update then drains the relay's packet buffer into
 * HandlePacket each frame and, once the server has accepted the connection, sends a keep-alive
 * packet. JSON control packets update the room snapshot in Room and the ready and master state of
 * players, then go on to an optional delegate. Binary relay packets mirror spawns, transforms,
 * states, HP, pushes and scores onto local characters, and the SendRelay_ methods are the outgoing
 * side, sending nothing until SetGamePlayIsReady(true).
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiplayGame : MonoBehaviour
{
	/// <summary>
	/// One room member, keyed by user_id; AddUser always creates it with user_is_ready false.
	/// </summary>
	[System.Serializable]
	public class UserInfo
	{
		public ulong	user_id;
		public int		entry_id;
		public bool		user_is_ready;

		public UserInfo()
		{

		}
	};
	/// <summary>
	/// Room snapshot built from control packets: matched_room_id, game_id and master come from
	/// room_info on entry, while play_room_id and is_all_ready arrive later with
	/// recv_ready_in_room.
	/// </summary>
	[System.Serializable]
	public class PlayRoomInfo
	{
		public string matched_room_id = string.Empty;
		public string play_room_id = string.Empty;
		public string game_id = string.Empty;
		public ulong master_user_id = 0;
		public int fake_user_count = 0;
		public bool is_all_ready = false;
		public List<UserInfo> Users = new List<UserInfo>();

		/// <summary>
		/// List.Find gives the first user with this id, or null when there is none.
		/// </summary>
		public UserInfo FindUser(ulong userId)
		{
			return Users.Find(x => x.user_id == userId);
		}

		/// <summary>
		/// Appends without a duplicate check, so a caller that may repeat an id must remove the old
		/// entry first, as OnRecvControl_new_user_enter_room does.
		/// </summary>
		public void AddUser(ulong userId, int entryId)
		{
			UserInfo userInfo = new UserInfo();
			userInfo.user_id = userId;
			userInfo.entry_id = entryId;
			userInfo.user_is_ready = false;
			Users.Add(userInfo);
		}

		/// <summary>
		/// An id not in Users is ignored silently, so a ready flag for an unknown user changes
		/// nothing.
		/// </summary>
		public void SetUserIsReadyInRoom(ulong userId, bool isReady)
		{
			UserInfo userInfo = Users.Find(x => x.user_id == userId);
			if(userInfo == null)	return;

			userInfo.user_is_ready = isReady;
		}

		/// <summary>
		/// Returns false both for a user who is not ready and for a user who is not in the room.
		/// </summary>
		public bool GetUserIsReadyInRoom(ulong userId)
		{
			UserInfo userInfo = Users.Find(x => x.user_id == userId);
			if(userInfo == null)	return false;

			return userInfo.user_is_ready;
		}

		/// <summary>
		/// Users is cleared before the counts are compared, so mismatched lists leave the room
		/// empty instead of keeping old users; for example, 3 ids with 2 entry ids give an empty
		/// Users.
		/// </summary>
		public void RefreshAllUsers(List<ulong> userIds, List<int> entryIds)
		{
			Users.Clear();
			if(userIds.Count != entryIds.Count)	return;

			for(int i=0; i<userIds.Count; ++i)
			{
				AddUser(userIds[i], entryIds[i]);
			}
		}
	}
	/// <summary>
	/// httpPacketHandle is whatever the matching control handler returned, and every handler in
	/// this class returns null.
	/// </summary>
	public delegate void OnRecvControlPacketDelegate(TcpPacket.RecvPacket recvPacket, JSONObject body, string controlId, HttpPacket httpPacketHandle);

	/// <summary>
	/// Set by CreateMultiplayGame and cleared by DestoryMultiplayGame; at most one instance is
	/// held.
	/// </summary>
	static private MultiplayGame MultiplayGameInstance = null;

	private TcpToRelayServer	RelayServer = null;
	private bool				GameStageIsInitialized = false;
	private const float 		IncontinuousGamePacketsCheckingInterval = 0.1f;
	private float 				IncontinuousGamePacketsCheckingTime;

	/// <summary>
	/// Cleared by ConnectToServer and set by the "accepted" control packet; keep-alives are sent
	/// only while it is true.
	/// </summary>
	private bool 				IsConnectedToServer = false;
	/// <summary>
	/// Countdown in seconds to the next keep-alive; starting at 0 makes the first one go out on the
	/// first frame the connection qualifies.
	/// </summary>
	private float				AliveSendingTime = 0f;

	/// <summary>
	/// Gate for every SendRelay_ method; it is set only through SetGamePlayIsReady and reset by
	/// ClearRoom.
	/// </summary>
	private bool				GamePlayIsReady = false;
	/// <summary>
	/// Replaced whole by the i_enter_room and created_room_by_random_matching handlers, and null
	/// until one of them runs or after ClearRoom.
	/// </summary>
	private PlayRoomInfo		Room = null;

	public const float			HpPacketSendingInterval = 0.1f;
	private float				HpPacketSendingTime = 0f;

	private OnRecvControlPacketDelegate RecvControlPacketDelegate = null;

	/// <summary>
	/// Outside play mode this returns null, so editor-time callers never see a leftover static
	/// instance.
	/// </summary>
	static public MultiplayGame GetMultiplayGame()
	{
		if( Application.isPlaying == false )	return null;
		return MultiplayGameInstance;
	}

	/// <summary>
	/// Any earlier instance is torn down first, so there is only one at a time. Url and Port are
	/// filled from GameServerUrl, Port through the out parameter straight into the relay component.
	/// No connection is opened here; ConnectToServer must follow.
	/// </summary>
	static public MultiplayGame CreateMultiplayGame()
	{
		DestoryMultiplayGame();

		GameObject multiplayGameObject = new GameObject("MultiplayGame");
		MultiplayGameInstance = multiplayGameObject.AddComponent<MultiplayGame>();
		MultiplayGameInstance.RelayServer = multiplayGameObject.AddComponent<TcpToRelayServer>();
		MultiplayGameInstance.RelayServer.Url = GameServerUrl.GetTcpRelayServerUrl(out MultiplayGameInstance.RelayServer.Port);
		
		AttackOnRootSingletone.AttachSingletoneObject(multiplayGameObject);

		return MultiplayGameInstance;
	}

	/// <summary>
	/// The socket is closed before the object is destroyed by name, and the static is cleared even
	/// when no instance existed.
	/// </summary>
	static public void DestoryMultiplayGame()
	{
		MultiplayGame multiplayGame = GetMultiplayGame();
		if( multiplayGame != null && multiplayGame.RelayServer != null )
			multiplayGame.RelayServer.CloseConnection();

		AttackOnRootSingletone.DestroySingletoneObject("MultiplayGame");
		MultiplayGameInstance = null;
	}

	/// <summary>
	/// Clearing the flag stops keep-alives until the server sends "accepted" for this new
	/// connection.
	/// </summary>
	public void ConnectToServer()
	{
		IsConnectedToServer = false;

		GetRelayServer().ConnectToServer();
	}

	public void SendData(byte []packet)
	{
		RelayServer.SendData(packet);
	}

	/// <summary>
	/// The packet id is cast to ushort and serialized together with o by TcpParser.
	/// </summary>
	public void SendData(RelayPacketIds packetId, object o)
	{
		byte []packet = TcpParser.Serialize((ushort)packetId, o);
		SendData(packet);
	}

	public TcpToRelayServer GetRelayServer()
	{
		return RelayServer;
	}

	public void SetRecvControlPacketDelegate(OnRecvControlPacketDelegate recvControlPacketDelegate)
	{
		RecvControlPacketDelegate = recvControlPacketDelegate;
	}

	public OnRecvControlPacketDelegate GetRecvControlPacketDelegate()
	{
		return RecvControlPacketDelegate;
	}

	/// <summary>
	/// Each frame, buffered incoming packets are handed to HandlePacket, then the keep-alive timer
	/// runs.
	/// </summary>
	private void Update()
	{
		RelayServer.HandlePacketBuffer(HandlePacket);
		UpdateHealthPacket();
	}

	/// <summary>
	/// Both gates must pass: the server's acceptance flag and a socket state of CONNECTED. Unscaled
	/// delta time keeps keep-alives going when Time.timeScale is changed or zero.
	/// </summary>
	private void UpdateHealthPacket()
	{
		if(IsConnectedToServer == false)	return;
		if(RelayServer.GetSocketState() != TcpClient.SOCKET_STATE.CONNECTED)	return;
		
		AliveSendingTime -= Time.unscaledDeltaTime;
		// The timer is reset to 2 rather than having 2 added, so the interval is 2 seconds plus
		// the overshoot of the frame that crossed zero; at 60 fps that is about one packet every
		// 121 frames.
		if(AliveSendingTime < 0f)
		{
			AliveSendingTime = 2f;
			
			SendAlivePacket();
		}
	}

	public void SetGameStageIsInitialized(bool gameStageIsInitialized)
	{
		GameStageIsInitialized = gameStageIsInitialized;
	}

	/// <summary>
	/// Dispatches on the relay packet id; ids without a case here are dropped with no error.
	/// </summary>
	public void HandlePacket(TcpPacket.RecvPacket recvPacket)
	{
		switch((RelayPacketIds)recvPacket.PacketId)
		{
		case RelayPacketIds.CONTROL_PACKET:
			HandlePacket_CONTROL_PACKET(recvPacket);
			break;
		case RelayPacketIds.POSITION:
			HandlePositionPacket(recvPacket);
			break;
		case RelayPacketIds.CharacterTransform:
			OnRecvRealy_CharacterTransform(recvPacket);
			break;
		case RelayPacketIds.SpawnUserCharacter:
			OnRecvRelay_SpawnUserCharacter(recvPacket);
			break;
		case RelayPacketIds.SpawnClientCharacter:
			OnRecvRelay_SpawnClientCharacter(recvPacket);
			break;
		case RelayPacketIds.ChangeCharacterState:
			OnRecvRelay_ChangeCharacterState(recvPacket);
			break;
		case RelayPacketIds.MoveCharacterTowardByUser:
			OnRecvRelay_MoveCharacterTowardByUser(recvPacket);
			break;
		case RelayPacketIds.CharacterHp:
			OnRecvRelay_CharacterHp(recvPacket);
			break;
		case RelayPacketIds.SkillPush:
			OnRecvRelay_SkillPush(recvPacket);
			break;
		case RelayPacketIds.Score:
			OnRecvRelay_Score(recvPacket);
			break;
		}
	}

	/// <summary>
	/// A body that fails to parse closes the connection through OnParsingError. A control_id
	/// without a case still reaches the delegate, with a null handle, so outside listeners see
	/// every control packet that parsed.
	/// </summary>
	private void HandlePacket_CONTROL_PACKET(TcpPacket.RecvPacket recvPacket)
	{
		JSONObject body = TcpToRelayServer.ParseControlPacket(recvPacket);
		if(body == null)
		{
			OnParsingError("empty body");
			return;
		}

		string controlId = string.Empty;
		// A missing control_id leaves the empty string, which matches no case.
		body.GetField(ref controlId, "control_id", string.Empty);

		HttpPacket httpPacketHandle = null;

		switch(controlId)
		{
		case "accepted":
			httpPacketHandle = OnRecvControl_accepted(recvPacket, body);
			break;
		case "res_connected_random_matching_room":
			httpPacketHandle = OnRecvControl_res_connected_random_matching_room(recvPacket, body);
			break;
		case "res_connected_channel_matching_room":
			httpPacketHandle = OnRecvControl_res_connected_channel_matching_room(recvPacket, body);
			break;
		case "i_enter_room":
			httpPacketHandle = OnRecvControl_i_enter_room(recvPacket, body);
			break;
		case "new_user_enter_room":
			httpPacketHandle = OnRecvControl_new_user_enter_room(recvPacket, body);
			break;
		case "recv_ready_in_room":
			httpPacketHandle = OnRecvControl_recv_ready_in_room(recvPacket, body);
			break;
		case "recv_ready_to_play":
			httpPacketHandle = OnRecvControl_recv_ready_to_play(recvPacket, body);
			break;
		case "created_room_by_random_matching":
			httpPacketHandle = OnRecvControl_created_room_by_random_matching(recvPacket, body);
			break;
		case "battle_end_reward":
			httpPacketHandle = OnRecvControl_battle_end_reward(recvPacket, body);
			break;
		case "user_leaved_room":
			httpPacketHandle = OnRecvControl_user_leaved_room(recvPacket, body);
			break;
		}

		// The delegate runs after the internal handler, so it sees Room and player state already
		// updated; it runs even if that handler has just closed the connection.
		if(RecvControlPacketDelegate != null)
		{
			RecvControlPacketDelegate(recvPacket, body, controlId, httpPacketHandle);
		}
	}

	/// <summary>
	/// Marks the connection accepted, then sends the join request that fits GameInfo's room type: a
	/// room key for random matching, or a room id and room number for channel matching. Any other
	/// room type sends nothing.
	/// </summary>
	private HttpPacket OnRecvControl_accepted(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		IsConnectedToServer = true;

		GameInfo gameInfo = GameInfo.GetGameInfo();
		if(gameInfo.MultiplayRoomType == "random_matching_rooms")
		{
			JSONObject head = new JSONObject();

			head.AddField("control_id", "connected_random_matching_room");
			head.AddField("room_key", gameInfo.MultiplayRoomKey);
			head.AddField("game_id", GameInfo.GetCurrentGameId().ToJsonObject());
			head.AddField("user_id", GameInfo.GetMyUserId());
			
			byte []packet = TcpToRelayServer.MakeControlPacket(head);
			SendData(packet);
		}
		else if(gameInfo.MultiplayRoomType == "channel_matching_rooms")
		{
			JSONObject head = new JSONObject();
			
			head.AddField("control_id", "connected_channel_matching_room");
			head.AddField("room_id", gameInfo.MultiplayRoomId);
			head.AddField("game_id", GameInfo.GetCurrentGameId().ToJsonObject());
			head.AddField("room_no", gameInfo.MultiplayRoomNo);
			head.AddField("user_id", GameInfo.GetMyUserId());
			
			byte []packet = TcpToRelayServer.MakeControlPacket(head);
			SendData(packet);
		}
		return null;
	}

	/// <summary>
	/// The response is only logged; no state changes.
	/// </summary>
	private HttpPacket OnRecvControl_res_connected_random_matching_room(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		CDebug.Log(body);
		return null;
	}

	/// <summary>
	/// Any result other than "ok" closes the connection, whether the field is missing, equals
	/// "failed" or holds some other value.
	/// </summary>
	private HttpPacket OnRecvControl_res_connected_channel_matching_room(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		string result = string.Empty;
		if(body.GetField(ref result, "result", string.Empty) == false)
		{			
			OnParsingError("OnRecvControl_res_connected_channel_matching_room");
			return null;
		}

		if(result == "failed")
		{
			OnParsingError("OnRecvControl_res_connected_channel_matching_room");
			return null;
		}
		
		if(result != "ok")
		{
			OnParsingError("OnRecvControl_res_connected_channel_matching_room");
			return null;
		}

		return null;
	}

	/// <summary>
	/// Makes sure the team exists, then creates the player if it is missing. A player found in a
	/// different team is removed and created again in the requested team. A newly created player is
	/// its own master, and isNewPlayer reports that. If the id is this client's user id, that
	/// player gets the local user data and becomes "me" in PlayerManager.
	/// </summary>
	private Player AddPlayerToPlayerManager(ulong userId, int teamId, out bool isNewPlayer)
	{
		isNewPlayer = false;
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		PlayTeam playTeam = playerManager.FindPlayTeam(teamId);
		if(playTeam == null)
		{
			playTeam = playerManager.CreatePlayTeam(teamId);
		}

		Player player = playerManager.FindPlayer(userId);
		if(player == null)
		{
			player = playTeam.CreatePlayer(userId);
			player.SetMasterUserId(userId);
			isNewPlayer = true;
		}
		else if(player.GetTeamId() != teamId)
		{
			playerManager.RemovePlayer(userId);
			player = playTeam.CreatePlayer(userId);
			player.SetMasterUserId(userId);
			isNewPlayer = true;
		}

		if(player.GetPlayerId() == GameInfo.GetMyUserId())
		{
			player.SetUserData(GameInfo.GetMyUserData());
			playerManager.SetMe(player);
		}

		return player;
	}

	/// <summary>
	/// Room is replaced before validation, so on a parsing error it stays as a fresh room with only
	/// the header fields read. Fields missing from room_info keep their defaults.
	/// </summary>
	private HttpPacket OnRecvControl_i_enter_room(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		Room = new PlayRoomInfo();

		JSONObject roomInfo = body.GetField("room_info");
		roomInfo.GetField(ref Room.matched_room_id, "room_id", string.Empty);
		roomInfo.GetField(ref Room.game_id, "game_id", string.Empty);
		roomInfo.GetField(ref Room.master_user_id, "master_user_id", (ulong)0);

		JSONObject userIds = roomInfo.GetField("user_ids");
		if(userIds.IsArray == false)
		{			
			OnParsingError("OnRecvControl_i_enter_room");
			return null;
		}

		JSONObject userEntryIds = roomInfo.GetField("user_entry_ids");
		if(userEntryIds.IsArray == false)
		{			
			OnParsingError("OnRecvControl_i_enter_room");
			return null;
		}

		Room.Users.Clear();
		// user_ids and user_entry_ids are paired by index, and user_ids decides how many entries
		// are read.
		for(int i=0; i<userIds.list.Count; ++i)
		{
			ulong userId = userIds.list[i].ToUlong();
			// Entry ids are read as unsigned values and narrowed to int.
			int entryId = (int)userEntryIds.list[i].ToUlong();
			Room.AddUser(userId, entryId);
		}

		return null;
	}

	/// <summary>
	/// Needs a Room from an earlier entry packet; without one the packet is logged and ignored, not
	/// treated as a parsing error.
	/// </summary>
	private HttpPacket OnRecvControl_new_user_enter_room(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		if(Room == null)
		{
			CDebug.Log("room is null");
			return null;
		}

		ulong new_user_id = 0;
		if(body.GetField(ref new_user_id, "new_user_id", (ulong)0) == false)
		{			
			OnParsingError("OnRecvControl_new_user_enter_room");
			return null;
		}

		int new_user_entry_id = -1;
		if(body.GetField(ref new_user_entry_id, "new_user_entry_id", -1) == false)
		{			
			OnParsingError("OnRecvControl_new_user_enter_room");
			return null;
		}

		// Removing any existing entry before adding means a user who enters again appears once,
		// with the new entry id and user_is_ready reset to false.
		int userIndex = Room.Users.FindIndex(x => x.user_id == new_user_id); 
		if(userIndex != -1)
		{
			Room.Users.RemoveAt(userIndex);
		}
		Room.AddUser(new_user_id, new_user_entry_id);

		return null;
	}

	/// <summary>
	/// A last_ready_user_id of 0 counts as missing and closes the connection. All fields are
	/// validated even when Room is null, but only stored when a room exists.
	/// </summary>
	private HttpPacket OnRecvControl_recv_ready_in_room(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		ulong last_ready_user_id = 0;
		body.GetField(ref last_ready_user_id, "last_ready_user_id", (ulong)0);
		if(last_ready_user_id == 0)
		{			
			OnParsingError("OnRecvControl_recv_ready_in_room");
			return null;
		}
		
		bool is_all_ready = false;
		if(body.GetField(ref is_all_ready, "is_all_ready", false) == false)
		{			
			OnParsingError("OnRecvControl_recv_ready_in_room");
			return null;
		}

		JSONObject ready_user_ids = body.GetField("ready_user_ids");
		if(ready_user_ids.IsArray == false)
		{			
			OnParsingError("OnRecvControl_recv_ready_in_room");
			return null;
		}

		string play_room_id = string.Empty;
		if(body.GetField(ref play_room_id, "play_room_id", string.Empty) == false)
		{			
			OnParsingError("OnRecvControl_recv_ready_in_room");
			return null;
		}

		if(Room != null)
		{
			// Listed users are only set ready; a user missing from ready_user_ids keeps any
			// earlier true flag.
			for(int i=0; i<ready_user_ids.list.Count; ++i)
			{
				ulong readyUserId = ready_user_ids.list[i].ToUlong();
				Room.SetUserIsReadyInRoom(readyUserId, true);
			}
			Room.is_all_ready = is_all_ready;
			Room.play_room_id = play_room_id;
		}
		return null;
	}

	/// <summary>
	/// Unlike recv_ready_in_room, this updates the players in PlayerManager, not Room.
	/// </summary>
	private HttpPacket OnRecvControl_recv_ready_to_play(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		ulong last_ready_user_id = 0;
		body.GetField(ref last_ready_user_id, "last_ready_user_id", (ulong)0);
		if(last_ready_user_id == 0)
		{			
			OnParsingError("OnRecvControl_recv_ready_to_play");
			return null;
		}

		bool is_all_ready = false;
		if(body.GetField(ref is_all_ready, "is_all_ready", false) == false)
		{			
			OnParsingError("OnRecvControl_recv_ready_to_play");
			return null;
		}
		
		JSONObject ready_user_ids = body.GetField("ready_user_ids");
		if(ready_user_ids.IsArray == false)
		{			
			OnParsingError("OnRecvControl_recv_ready_to_play");
			return null;
		}

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		for(int i=0; i<ready_user_ids.list.Count; ++i)
		{
			ulong readyUserId = ready_user_ids.list[i].ToUlong();
			Player player = playerManager.FindPlayer(readyUserId);
			player.SetReadyToPlay(true);
		}

		// After marking the listed players, PlayerManager's own all-ready check must agree with
		// the server's is_all_ready flag; if it does not, the connection is closed.
		if(playerManager.IsReadyToPlayAll() != is_all_ready)
		{
			CDebug.Log("Ready state is not matched");
			OnParsingError("OnRecvControl_recv_ready_to_play");
			return null;
		}
		return null;
	}

	/// <summary>
	/// Same steps as OnRecvControl_i_enter_room, plus fake_user_count from room_info.
	/// </summary>
	private HttpPacket OnRecvControl_created_room_by_random_matching(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		Room = new PlayRoomInfo();
		
		JSONObject roomInfo = body.GetField("room_info");
		roomInfo.GetField(ref Room.matched_room_id, "room_id", string.Empty);
		roomInfo.GetField(ref Room.game_id, "game_id", string.Empty);
		roomInfo.GetField(ref Room.master_user_id, "master_user_id", (ulong)0);
		roomInfo.GetField(ref Room.fake_user_count, "fake_user_count", 0);
		
		JSONObject userIds = roomInfo.GetField("user_ids");
		if(userIds.IsArray == false)
		{			
			OnParsingError("OnRecvControl_created_room_by_random_matching");
			return null;
		}
		
		JSONObject userEntryIds = roomInfo.GetField("user_entry_ids");
		if(userEntryIds.IsArray == false)
		{			
			OnParsingError("OnRecvControl_created_room_by_random_matching");
			return null;
		}
		
		Room.Users.Clear();
		for(int i=0; i<userIds.list.Count; ++i)
		{
			ulong userId = userIds.list[i].ToUlong();
			int entryId = (int)userEntryIds.list[i].ToUlong();
			Room.AddUser(userId, entryId);
		}
		
		return null;
	}

	/// <summary>
	/// The whole body is logged first. The rewarded_result object is turned into the player's
	/// RewardedResult by ServerOpenedResult.CreateOpenedResult.
	/// </summary>
	private HttpPacket OnRecvControl_battle_end_reward(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		CDebug.Log("OnRecvControl_battle_end_reward:" + body.print(false));

		JSONObject battleEndReward = body.GetField("battle_end_reward");
		if(battleEndReward == null)
		{			
			OnParsingError("OnRecvControl_battle_end_reward");
			return null;
		}
		
		ulong user_id = 0;
		if(battleEndReward.GetField(ref user_id, "user_id", (ulong)0) == false)
		{			
			OnParsingError("OnRecvControl_battle_end_reward");
			return null;
		}

		JSONObject rewardedResult = battleEndReward.GetField("rewarded_result");

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player player = playerManager.FindPlayer(user_id);
		player.BattleData.RewardedResult = ServerOpenedResult.CreateOpenedResult(rewardedResult);

		return null;
	}

	/// <summary>
	/// Only play_rooms departures are handled; other room types return at once. Both the leaving
	/// user id and the new master id must be non-zero, or the connection is closed.
	/// </summary>
	private HttpPacket OnRecvControl_user_leaved_room(TcpPacket.RecvPacket recvPacket, JSONObject body)
	{
		string roomType = string.Empty;
		body.GetField(ref roomType, "room_type", string.Empty);
		if(roomType != "play_rooms")	return null;
		
		ulong leavedUserId = 0;
		ulong roomMasterUserId = 0;
		body.GetField(ref leavedUserId, "leaved_user_id", (ulong)0);
		body.GetField(ref roomMasterUserId, "room_master_user_id", (ulong)0);
		if(leavedUserId == 0 || roomMasterUserId == 0)
		{			
			OnParsingError("OnRecvControl_user_leaved_room");
			return null;
		}

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player leavedPlayer = playerManager.FindPlayer(leavedUserId);
		// The battle id is read once here and used only to set up an automatic puzzle for the
		// leaving player.
		string battleId = GameInfo.GetCurrentGameId().BattleId;

		List<Player> players = playerManager.GetPlayers(); 
		// Every player whose master was the leaving user is handed to the new room master, and the
		// same id becomes the game master.
		foreach(Player player in players)
		{
			if(player.MasterUserId == leavedUserId)
			{
				player.SetMasterUserId(roomMasterUserId);
			}
		}

		playerManager.SetGameMasterUserId(roomMasterUserId);

		if(leavedPlayer != null)
		{
			leavedPlayer.MasterUserId = roomMasterUserId;

			// When the leaving player is not remote on this client, each of its characters
			// switches to AUTO_PUZZLE, and an automatic puzzle is attached if the player has none
			// yet.
			if(leavedPlayer.IsRemotePlayer() == false)
			{
				List<Character> characters = leavedPlayer.PlayerTroop.GetCharacters();
				foreach(Character character in characters)
				{
					if(character == null)
						continue;
					
					character.SetCharacterControlType(CHARACTER_CONTROL_TYPE.AUTO_PUZZLE);
				}
				
				if(leavedPlayer.AutoUserPuzzle == null)
				{
					leavedPlayer.SetAsAutoUserPuzzleBlockPipeSkillTree(battleId);
				}
			}
		}

		return null;
	}

	

	/// <summary>
	/// The decoded position is only logged.
	/// </summary>
	private void HandlePositionPacket(TcpPacket.RecvPacket recvPacket)
	{
		// Only serialize type 1 is decoded; any other type is logged and dropped, and every binary
		// handler below follows the same pattern.
		if(recvPacket.PacketSerializeType == 1)
		{
			Vector3 data = TcpParser.Deserialize<Vector3>(recvPacket);
			CDebug.Log("HandlePositionPacket:" + data.ToString());
		}
		else
		{
			CDebug.Log("HandlePositionPacket: position - not ready");
		}
	}

	/// <summary>
	/// Position, rotation and scale are written straight onto the local transform. The character is
	/// found with this class's FindCharacter, and unknown ids are ignored.
	/// </summary>
	private void OnRecvRealy_CharacterTransform(TcpPacket.RecvPacket recvPacket)
	{
		if(recvPacket.PacketSerializeType == 1)
		{
			RelayPackets.CharacterTransform characterTransform = TcpParser.Deserialize<RelayPackets.CharacterTransform>(recvPacket);
			Character character = FindCharacter(characterTransform.character_id);
			if(character != null)
			{
				character.transform.position = characterTransform.transform_data.t;
				character.transform.rotation = characterTransform.transform_data.r;
				character.transform.localScale = characterTransform.transform_data.s;
			}
		}
		else
		{
			CDebug.Log("OnRecvRealy_CHARACTER_TRANSFORM: not ready");
		}
	}

	/// <summary>
	/// ExtendClientRedundantFields runs before Duplicate, so the character data used for the spawn
	/// has those fields filled. A packet for an unknown player is dropped.
	/// </summary>
	private void OnRecvRelay_SpawnUserCharacter(TcpPacket.RecvPacket recvPacket)
	{
		if(recvPacket.PacketSerializeType == 1)
		{
			RelayPackets.SpawnUserCharacter spawnUserCharacter = TcpParser.Deserialize<RelayPackets.SpawnUserCharacter>(recvPacket);
			spawnUserCharacter.client_character_info.ExtendClientRedundantFields();

			DbCharacterInfo characterData = spawnUserCharacter.client_character_info.Duplicate();
			
			PlayerManager playerManager = GameInfo.GetPlayerManager();
			Player player = playerManager.FindPlayer(spawnUserCharacter.client_character_info.user_id);
			if(player == null)	return;

			// Characters whose prefab has the creature role get skill tree item slots when spawned
			// into the troop.
			bool needsSkillTreeItemSlots = spawnUserCharacter.client_character_info.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE;
			// Spawned user characters start under MANUAL_PUZZLE control, and the sender's
			// transform is then copied onto them.
			Character spawningCharacter = player.PlayerTroop.SpawnTroopCharacter(characterData, CHARACTER_CONTROL_TYPE.MANUAL_PUZZLE, needsSkillTreeItemSlots);
			spawnUserCharacter.transform_data.CopyTo(spawningCharacter.transform);

			// The formation seat is computed only when a GameStage exists, from its battle box,
			// the owning player and the character data.
			GameStage gameStage = GameStage.GetGameStage();
			if(gameStage != null)
			{
				CharactersToFormation charactersToFormation = CharactersToFormation.GetCharactersToFormation();
				CharactersToFormation.UserCharacterSeatedInfo userCharacterSeatedInfo = charactersToFormation.ComputeUserCharacterSeatedInfo (gameStage.GetBattleBox(), player, characterData);
				spawningCharacter.SetSeatedInfo(userCharacterSeatedInfo);
			}
		}
		else
		{
			CDebug.Log("OnRecvRelay_CHARACTER_SPAWN: not ready");
		}
	}

	/// <summary>
	/// The spawning info is looked up by character id in the stage spawner, and monster HP and
	/// power multipliers come from the current battle's level data. Nothing spawns without a
	/// GameStage.
	/// </summary>
	private void OnRecvRelay_SpawnClientCharacter(TcpPacket.RecvPacket recvPacket)
	{
		if(recvPacket.PacketSerializeType == 1)
		{
			RelayPackets.SpawnClientCharacter spawnClientCharacter = TcpParser.Deserialize<RelayPackets.SpawnClientCharacter>(recvPacket);
			
			LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(GameInfo.GetCurrentGameId().BattleId);

			GameStage gameStage = GameStage.GetGameStage();
			if(gameStage != null)
			{
				Spawner spawner = gameStage.GetSpawner();
				Spawner.SpawningInfo spawningInfo = spawner.FindSpawningInfo(spawnClientCharacter.character_id);
				Character spawningCharacter = spawner.SpawnCharacter(spawningInfo, 100000000000, true, battleData.MonsterHpRefactor, battleData.MonsterPwRefactor);
				spawnClientCharacter.transform_data.CopyTo(spawningCharacter.transform);
			}
		}
		else
		{
			CDebug.Log("OnRecvRelay_CHARACTER_SPAWN: not ready");
		}
	}

	/// <summary>
	/// The transform is snapped first. The state_params bytes are then decoded as UTF-8 JSON into a
	/// params object made for the sent ai_pattern, and applied through ChangeStateByRemoteUser.
	/// This reverses the encoding done in SendRelay_ChangeCharacterState.
	/// </summary>
	private void OnRecvRelay_ChangeCharacterState(TcpPacket.RecvPacket recvPacket)
	{
		if(recvPacket.PacketSerializeType == 1)
		{
			RelayPackets.ChangeCharacterState changeCharacterState = TcpParser.Deserialize<RelayPackets.ChangeCharacterState>(recvPacket);
			
			SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
			Character character = spawnedCharacters.FindCharacter(changeCharacterState.character_id);
			if(character == null)	return;

			changeCharacterState.transform_data.CopyTo(character.transform);

			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			string stateParamsString = encoding.GetString(changeCharacterState.state_params);
			JSONObject stateParamsJson = new JSONObject(stateParamsString);

			CharacterState.CharacterStateParams stateParams = CharacterStateManager.CreateStateParams((CHARACTER_AI_PATTERN)changeCharacterState.ai_pattern);
			stateParams.ImportFromJsonObject(character, stateParamsJson);
			
			character.StateManager.ChangeStateByRemoteUser(stateParams);
			
			if(changeCharacterState.ai_pattern == (int)CHARACTER_AI_PATTERN.AI_DEATH)
			{
				// The cast relies on CreateStateParams returning death params for AI_DEATH. The
				// stage is then told about the death together with the attacker's id.
				CharacterStateDeath.CharacterStateDeathParams deathStateParams = (CharacterStateDeath.CharacterStateDeathParams)stateParams;

				GameStage gameStage = GameStage.GetGameStage();
				if(gameStage != null)
				{
					gameStage.OnCharacterIsDead (deathStateParams.AttackerCharacterId, character);
				}
			}
		}
		else
		{
			CDebug.Log("OnRecvRelay_ChangeCharacterState: not ready");
		}
	}

	/// <summary>
	/// Movement is applied only while the character's current state has the AI pattern recorded at
	/// send time. For example, a move sent during one pattern is dropped once the receiver has
	/// already switched that character to another state.
	/// </summary>
	private void OnRecvRelay_MoveCharacterTowardByUser(TcpPacket.RecvPacket recvPacket)
	{
		if(recvPacket.PacketSerializeType == 1)
		{
			RelayPackets.MoveCharacterTowardByUser moveCharacterTowardByUser = TcpParser.Deserialize<RelayPackets.MoveCharacterTowardByUser>(recvPacket);
			
			SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
			Character character = spawnedCharacters.FindCharacter(moveCharacterTowardByUser.character_id);
			if(character == null)	return;

			CharacterState currentState = character.StateManager.GetCurrentState();
			if(currentState.GetAiPattern() != (CHARACTER_AI_PATTERN)moveCharacterTowardByUser.ai_pattern)	return;

			currentState.SetMovementByRemoteUser(moveCharacterTowardByUser.transform_data
												, moveCharacterTowardByUser.toward
												, moveCharacterTowardByUser.speed
												);
		}
		else
		{
			CDebug.Log("OnRecvRelay_ChangeCharacterState: not ready");
		}
	}

	/// <summary>
	/// The base HP and instant-spell HP arrive as whole numbers, already truncated by
	/// SendRelay_HpPackets.
	/// </summary>
	private void OnRecvRelay_CharacterHp(TcpPacket.RecvPacket recvPacket)
	{
		if(recvPacket.PacketSerializeType == 1)
		{
			RelayPackets.CharacterHp characterHp = TcpParser.Deserialize<RelayPackets.CharacterHp>(recvPacket);
			
			SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
			Character character = spawnedCharacters.FindCharacter(characterHp.character_id);
			if(character == null)	return;

			character.ChangeCurrentHpFromRemotedHp(characterHp.current_base_hp, characterHp.current_instant_spell_hp);
		}
		else
		{
			CDebug.Log("OnRecvRelay_ChangeCharacterState: not ready");
		}
	}

	/// <summary>
	/// The position is set before the push velocity, so the push starts from the position the
	/// sender recorded.
	/// </summary>
	private void OnRecvRelay_SkillPush(TcpPacket.RecvPacket recvPacket) 
	{
		if(recvPacket.PacketSerializeType == 1)
		{
			RelayPackets.SkillPush skillPush = TcpParser.Deserialize<RelayPackets.SkillPush>(recvPacket);
			
			SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
			Character character = spawnedCharacters.FindCharacter(skillPush.target_character_id);
			if(character == null)	return;
			
			character.transform.position = skillPush.character_position;
			character.SetPushedVelocity(skillPush.push_velocity, AttackExtender.SPELL_TARGET.TO_TARGET);
		}
		else
		{
			CDebug.Log("OnRecvRelay_ChangeCharacterState: not ready");
		}
	}

	/// <summary>
	/// The received score replaces the player's RuntimeScore; it is not added to it.
	/// </summary>
	private void OnRecvRelay_Score(TcpPacket.RecvPacket recvPacket)
	{
		if(recvPacket.PacketSerializeType == 1)
		{
			RelayPackets.Score score = TcpParser.Deserialize<RelayPackets.Score>(recvPacket);
			
			PlayerManager playerManager = GameInfo.GetPlayerManager();
			Player player = playerManager.FindPlayer(score.player_id);
			player.BattleData.RuntimeScore = score.score;
		}
		else
		{
			CDebug.Log("OnRecvRelay_ChangeCharacterState: not ready");
		}
	}

	/// <summary>
	/// Linear scan over all spawned characters that skips null slots and returns the first whose
	/// game data id matches, or null.
	/// </summary>
	private Character FindCharacter(ulong characterId)
	{
		SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
		List<Character> characters = spawnedCharacters.GetAllCharacters();

		int index = characters.FindIndex(x => x != null && x.CharacterGameData.character_id == characterId);
		if(index == -1) return null;

		return characters[index];
	}

	/// <summary>
	/// Sends a duplicate of the character's game data, its transform and the name of its formation
	/// seat prefab; the receiver rebuilds the character in OnRecvRelay_SpawnUserCharacter.
	/// </summary>
	public void SendRelay_SpawnUserCharacter(Character character)
	{
		if(GamePlayIsReady == false)	return;

		GameInfo gameInfo = GameInfo.GetGameInfo();
		DbCharacterInfo characterData = character.CharacterGameData.Duplicate();
		RelayPackets.SpawnUserCharacter spawnUserCharacter = new RelayPackets.SpawnUserCharacter();
		spawnUserCharacter.client_character_info = characterData;
		spawnUserCharacter.transform_data.CopyFrom(character.transform);
		spawnUserCharacter.formation_seat_name = character.GetFormationParentPrefab().name;

		SendData(RelayPacketIds.SpawnUserCharacter, spawnUserCharacter);
	}

	/// <summary>
	/// Sends only the id and transform; the receiver rebuilds the character from its own spawner
	/// data.
	/// </summary>
	public void SendRelay_SpawnClientCharacter(Character character)
	{
		if(GamePlayIsReady == false)	return;

		RelayPackets.SpawnClientCharacter spawnClientCharacter = new RelayPackets.SpawnClientCharacter();
		spawnClientCharacter.character_id = character.CharacterGameData.character_id;
		spawnClientCharacter.transform_data.CopyFrom(character.transform);
		
		SendData(RelayPacketIds.SpawnClientCharacter, spawnClientCharacter);
	}

	/// <summary>
	/// Both HP values are truncated to int before sending; for example, 99.7 base HP is sent as 99.
	/// </summary>
	public void SendRelay_HpPackets(Character character)
	{
		if(GamePlayIsReady == false)	return;

		float currentHp = 0f;
		float currentInstantSpellHp = 0f;

		character.GetCurrentHp(out currentHp, out currentInstantSpellHp);
		
		RelayPackets.CharacterHp characterHp = new RelayPackets.CharacterHp();
		characterHp.character_id = character.CharacterGameData.character_id;
		characterHp.current_base_hp = (int)currentHp;
		characterHp.current_instant_spell_hp = (int)currentInstantSpellHp;

		SendData(RelayPacketIds.CharacterHp, characterHp);
	}

	/// <summary>
	/// onAiPattern must be the sender's current AI pattern, because the receiver drops the move
	/// when its own state differs.
	/// </summary>
	public void SendRelay_MoveCharacterTowardByUser(Character character, Vector3 toward, float speed, int onAiPattern)
	{
		if(GamePlayIsReady == false)	return;
		if(character == null)
			return;

		RelayPackets.MoveCharacterTowardByUser moveCharacterTowardByUser = new RelayPackets.MoveCharacterTowardByUser();
		moveCharacterTowardByUser.ai_pattern = onAiPattern;
		moveCharacterTowardByUser.character_id = character.CharacterGameData.character_id;
		moveCharacterTowardByUser.toward = toward;
		moveCharacterTowardByUser.speed = speed;
		moveCharacterTowardByUser.transform_data.CopyFrom(character.transform);
		
		SendData(RelayPacketIds.MoveCharacterTowardByUser, moveCharacterTowardByUser);
	}

	/// <summary>
	/// Nothing is sent unless the state manager, its owner character and that character's troop all
	/// exist, and the params export to JSON. The JSON is printed compactly and UTF-8 encoded into
	/// state_params, next to the AI pattern and the current transform.
	/// </summary>
	public void SendRelay_ChangeCharacterState(CharacterState.CharacterStateParams stateParams, CharacterStateManager stateManager)
	{
		if(GamePlayIsReady == false)	return;
		if(stateManager == null)	return;

		Character character = stateManager.OwnerCharacter;
		if(character == null)	return;
		if(character.GetOwnerTroop() == null)	return;

		RelayPackets.ChangeCharacterState changeCharacterState = new RelayPackets.ChangeCharacterState();

		JSONObject stateParamsJson = stateParams.ExportToJsonObject(character);
		if(stateParamsJson == null)	return;

		System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
		byte[] stateParamsBytes = encoding.GetBytes(stateParamsJson.print(false));

		changeCharacterState.character_id = character.CharacterGameData.character_id;
		changeCharacterState.ai_pattern = (int)stateParams.AiPattern;
		changeCharacterState.state_params = stateParamsBytes;
		changeCharacterState.transform_data.CopyFrom(character.transform);

		SendData(RelayPacketIds.ChangeCharacterState, changeCharacterState);
	}

	/// <summary>
	/// The receiver first snaps the target to character_position, then applies push_velocity.
	/// </summary>
	public void SendRelay_SkillPush(Character character, Vector3 pushedVelocity)
	{
		if(GamePlayIsReady == false)	return;

		RelayPackets.SkillPush skillPush = new RelayPackets.SkillPush();
		skillPush.target_character_id = character.CharacterGameData.character_id;
		skillPush.push_velocity = pushedVelocity;
		skillPush.character_position = character.transform.position;

		SendData(RelayPacketIds.SkillPush, skillPush);
	}

	/// <summary>
	/// The receiver writes score into RuntimeScore of the player with playerId.
	/// </summary>
	public void SendRelay_Score(ulong playerId, int score)
	{
		if(GamePlayIsReady == false)	return;

		RelayPackets.Score scorePacket = new RelayPackets.Score();
		scorePacket.player_id = playerId;
		scorePacket.score = score;
		
		SendData(RelayPacketIds.Score, scorePacket);
	}

	public PlayRoomInfo GetRoom()
	{
		return Room;
	}

	public bool IsGamePlayReady()
	{
		return GamePlayIsReady;
	}

	public void SetGamePlayIsReady(bool gamePlayIsReady)
	{
		GamePlayIsReady = gamePlayIsReady;
	}

	/// <summary>
	/// Dropping the room also closes the send gate, so SendRelay_ calls stop until
	/// SetGamePlayIsReady(true) is called again.
	/// </summary>
	public void ClearRoom()
	{
		Room = null;
		SetGamePlayIsReady(false);
	}

	/// <summary>
	/// Every parsing error closes the relay connection after logging the text; nothing here
	/// reconnects.
	/// </summary>
	public void OnParsingError(string errorText)
	{
		Debug.Log("multiplay error: " + errorText);

		RelayServer.CloseConnection();
	}

	public void CloseConnection()
	{
		RelayServer.CloseConnection();
	}

	/// <summary>
	/// The head carries only control_id, with no user or room id, unlike the join requests sent
	/// from OnRecvControl_accepted.
	/// </summary>
	public void SendControl_ready_in_room()
	{
		JSONObject head = new JSONObject();
		
		head.AddField("control_id", "ready_in_room");
		
		byte []packet = TcpToRelayServer.MakeControlPacket(head);
		SendData(packet);
	}

	public void SendControl_ready_to_play()
	{
		JSONObject head = new JSONObject();
		
		head.AddField("control_id", "ready_to_play");
		
		byte []packet = TcpToRelayServer.MakeControlPacket(head);
		SendData(packet);
	}

	public void SendControl_exit_room()
	{
		JSONObject head = new JSONObject();
		
		head.AddField("control_id", "exit_room");
		
		byte []packet = TcpToRelayServer.MakeControlPacket(head);
		SendData(packet);
	}

	/// <summary>
	/// UpdateHealthPacket calls this every 2 seconds while connected and accepted, and it can also
	/// be called directly.
	/// </summary>
	public void SendAlivePacket()
	{
		byte []packet = TcpToRelayServer.MakeAlivePacket();
		SendData(packet);
	}
}
