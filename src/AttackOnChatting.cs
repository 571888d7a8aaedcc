/*
 * Keeps one WebSocket connection to the chat server and parses its JSON packets into typed Message
 * objects. The latest 50 are kept in a list that screens read as a copy. Socket events run off the
 * main thread, so the list is accessed under a lock, and a revision counter lets polling code
 * notice new messages. On open it sends a join_room packet if no room has been joined yet.
 * Outgoing packets first reconnect when the socket is missing or dead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WebSocketSharp;

/// <summary>
/// 채팅서버 handler
/// </summary>
public class AttackOnChatting : MonoBehaviour
{
	/// <summary>
	/// Base type for all parsed packets. packet_id holds the incoming packet name that selected the
	/// subclass.
	/// </summary>
	public class Message
	{
		public string packet_id;
		public int message_id;
	}

	public class MessageChat: Message
	{
		public string user_name;
		public string text;
	}

	public class MessageGotCharacter: Message
	{
		public string user_name;
		public string product_id;
		public int character_info_id;
		public int star_level;
	}

	public class MessageGotWeapon: Message
	{
		public string user_name;
		public string item_name_id;
		public int star_level;
	}

	public class MessageLeavedRoom: Message
	{
		public ulong user_id;
		public string user_name;
		public int room_id;
	}

	public class MessageJoinedRoom: Message
	{
		public ulong user_id;
		public string user_name;
		public int room_id;
	}

	public class MessageExistedRoomUser: Message
	{
		public string user_name;
		public int room_id;
	}

	/// <summary>
	/// A single optional handler, set through SetRecvPacketDelegate, receives each parsed message
	/// after it is stored.
	/// </summary>
	public delegate void OnRecvPacketDelegate(Message msg);

	/// <summary>
	/// Once the 51st message is added, the oldest is removed, so the list never holds more than 50.
	/// </summary>
	const int MAX_MESSAGE_COUNT = 50;
	
	static AttackOnChatting AttackOnChattingInstance;
	
	WebSocket Ws;
	
	// enter 를 하면 값이 설정. 방에 성공해 들어오면 channelNo 와 동일한 값.
	int JoinedRoomNo;
	
	List<Message> Messages = new List<Message>();
	
	/// <summary>
	/// Starts at 1 and rises by one for each message stored. Readers compare it with their last
	/// value to detect changes.
	/// </summary>
	int ChatInternalRevision = 1;
	
	GameObject ConnectingObject;
	
	bool isSent = false;

	OnRecvPacketDelegate RecvPacketDelegate = null;

	public static AttackOnChatting GetAttackOnChatting()
	{
		if (AttackOnChattingInstance == null)
		{
			GameObject go = new GameObject("AttackOnChatting");
			
			AttackOnChattingInstance = go.AddComponent<AttackOnChatting>();
			
			AttackOnRootSingletone.AttachSingletoneObject(go);
		}

		return AttackOnChattingInstance;
	}

	void Start()
	{
		ConnectToChattingServer();
	}
	
	void OnDestroy()
	{
		if (Ws != null)
		{
			((System.IDisposable)Ws).Dispose();		
		}
	}

	void ConnectToChattingServer()
	{
		string url = GameServerUrl.GetChattingWebSocketServerUrl();

		// Opens the socket with the "echo-protocol" subprotocol.
		Ws = new WebSocket(url, "echo-protocol");
		// Handlers are attached before Connect, so the open event raised by the connection is not
		// missed.
		InitChattingHandlers();
		Ws.Connect();
	}
	
	public void OnWsOpen(object sender, System.EventArgs e)
	{
		// Zero means no join has been confirmed for this user. This join_room packet carries no
		// room_id field, unlike the one JoinRoom sends.
		if (JoinedRoomNo == 0)
		{
			UserData myUserData = GameInfo.GetMyUserData();
			JSONObject sendJsonData = new JSONObject();
			sendJsonData.AddField("packet_id", "join_room");
			sendJsonData.AddField("user_id", GameInfo.GetMyUserId());
			sendJsonData.AddField("user_name", myUserData.DbLoginUserInfo.user_name);
	
			CDebug.Log(sendJsonData.print(false));
			Ws.SendAsync(sendJsonData.print(false), null);
		}
	}
	
	public void OnWsMessage(object sender, MessageEventArgs e)
	{
		if (e.Data == "error")
		{
			return;
		}
		
		JSONObject jsonData = new JSONObject(e.Data);
		if (jsonData == null)
		{
			return;
		}
		
		string packetId = string.Empty;
		int messageId = 0;
		// Missing fields fall back to an empty packet id and a message id of 0.
		jsonData.GetField(ref packetId, "packet_id", string.Empty);
		jsonData.GetField(ref messageId, "message_id", 0);
		
		Message recvMsg = null;
		switch(packetId)
		{
		case "chat_text":
			{
				MessageChat msg = new MessageChat();
				recvMsg = msg;
				msg.packet_id = packetId;
				msg.message_id = messageId;
				jsonData.GetField(ref msg.user_name, "user_name", string.Empty);

				string text = string.Empty;
				jsonData.GetField(ref text, "text", string.Empty);
				// Chat text travels as Base64 and is decoded here, mirroring the encoding in
				// SendChattingText.
				msg.text = StringUtil.Base64StringToString(text);
			}
			break;

		case "chat_got_character":
			{
				MessageGotCharacter msg = new MessageGotCharacter();
				recvMsg = msg;
				msg.packet_id = packetId;
				msg.message_id = messageId;
				jsonData.GetField(ref msg.user_name, "user_name",  string.Empty);
				jsonData.GetField(ref msg.product_id, "product_id", string.Empty);
				jsonData.GetField(ref msg.character_info_id, "character_info_id", 0);
				// A missing star level defaults to 1, not 0.
				jsonData.GetField(ref msg.star_level, "star_level", 1);
			}
			break;

		case "chat_got_weapon":
			{
				MessageGotWeapon msg = new MessageGotWeapon();
				recvMsg = msg;
				msg.packet_id = packetId;
				msg.message_id = messageId;
				jsonData.GetField(ref msg.user_name, "user_name",  string.Empty);
				jsonData.GetField(ref msg.item_name_id, "item_name_id", string.Empty);
				jsonData.GetField(ref msg.star_level, "star_level", 1);
			}
			break;
			
		case "chat_leaved_room":
			{
				MessageLeavedRoom msg = new MessageLeavedRoom();
				recvMsg = msg;
				msg.packet_id = packetId;
				msg.message_id = messageId;
				jsonData.GetField(ref msg.user_id, "user_id", 0ul);
				jsonData.GetField(ref msg.user_name, "user_name",  string.Empty);
				jsonData.GetField(ref msg.room_id, "room_id",  1);
			}
			break;

		case "chat_joined_room":
			{
				MessageJoinedRoom msg = new MessageJoinedRoom();
				recvMsg = msg;
				msg.packet_id = packetId;
				msg.message_id = messageId;
				jsonData.GetField(ref msg.user_id, "user_id", 0ul);
				jsonData.GetField(ref msg.user_name, "user_name",  string.Empty);
				jsonData.GetField(ref msg.room_id, "room_id", 1);
				
				// Only this user's own join updates JoinedRoomNo. After that, a reconnect's
				// OnWsOpen sends no automatic join.
				if (msg.user_id == GameInfo.GetMyUserId())
				{
					JoinedRoomNo = msg.room_id;
				}
			}
			break;
			
		case "chat_existed_room_users":
			{
				int roomId = 1;
				jsonData.GetField(ref roomId, "room_id",  1);

				// Every name in the array becomes its own message and is stored right away.
				JSONObject names = jsonData.GetField("room_user_nams");
				for (int i=0; i<names.list.Count; ++i)
				{
					MessageExistedRoomUser msg = new MessageExistedRoomUser();
					recvMsg = msg;
					msg.packet_id = packetId;
					msg.message_id = messageId;
					msg.room_id = roomId;
				
					JSONObject nameObject = names.list[i];
					msg.user_name = nameObject.str;
					AddMessage(msg);
				}
			}
			// Returns early, so these per-name messages are neither stored a second time nor
			// passed to the handler.
			return;
		}
		
		AddMessage(recvMsg);
		
		if (RecvPacketDelegate != null && recvMsg != null)
		{
			// Exceptions from the handler are swallowed, so a faulty screen callback cannot break
			// message processing on the socket thread.
			try 
			{
				RecvPacketDelegate(recvMsg);
			}
			catch (Exception) 
			{
				
			}
		}
	}
	
	/// <summary>
	/// Example: with 50 messages stored, adding one makes 51, so index 0 is removed and 50 remain.
	/// </summary>
	void AddMessage(Message recvMsg)
	{
		lock (Messages)
		{
			Messages.Add(recvMsg);
			if (MAX_MESSAGE_COUNT < Messages.Count)
			{
				Messages.RemoveAt(0);
			}
		}
		// The revision goes up once the message is in the list, so a screen that polls it from
		// the main thread never takes the new revision without the message.
		ChatInternalRevision++;
	}
	
	public int GetJoinedRoom()
	{
		return JoinedRoomNo;
	}
	
	public void SetRecvPacketDelegate(OnRecvPacketDelegate recvPacketDelegate)
	{
		RecvPacketDelegate = recvPacketDelegate;
	}
	
	public void OnWsError(object sender, WebSocketSharp.ErrorEventArgs e)
	{
		Debug.Log(e.Message);
	}
	
	public void OnWsClose(object sender, CloseEventArgs e)
	{
		Debug.Log(e.Reason);
	}

	void InitChattingHandlers()
	{
		Ws.OnOpen += OnWsOpen;
		Ws.OnMessage += OnWsMessage;
		Ws.OnError += OnWsError;
		Ws.OnClose += OnWsClose;
	}

	/// <summary>
	/// Reconnects synchronously if the socket is missing or not alive. It then sends only if the
	/// socket is alive, and otherwise the text is dropped without notice.
	/// </summary>
	void SendAsync(string textData)
	{
		if (Ws == null)
		{
			ConnectToChattingServer();
		}
		else if (!Ws.IsAlive)
		{
			ConnectToChattingServer();
		}

		if (Ws.IsAlive)
		{
			Ws.SendAsync(textData, null);
		}
	}

	public void SendChattingText(string chattingText)
	{
		UserData myUserData = GameInfo.GetMyUserData();
		JSONObject sendJsonData = new JSONObject();
		sendJsonData.AddField("packet_id", "chat");
		sendJsonData.AddField("user_id", GameInfo.GetMyUserId());
		sendJsonData.AddField("user_name", myUserData.DbLoginUserInfo.user_name);
		// Base64-encoded so any characters pass through the JSON. OnWsMessage decodes it on
		// receipt.
		string encodedText = StringUtil.StringToBase64String(chattingText);
		sendJsonData.AddField("text", encodedText);

		SendAsync(sendJsonData.print(false));
	}
	
	public void JoinRoom(int channelNo)
	{
		// Channel numbers above 9999 are ignored. No lower bound is checked.
		if (9999 < channelNo)
		{
			return;
		}
		
		UserData myUserData = GameInfo.GetMyUserData();
		JSONObject sendJsonData = new JSONObject();
		sendJsonData.AddField("packet_id", "join_room");
		sendJsonData.AddField("room_id", channelNo);
		sendJsonData.AddField("user_id", GameInfo.GetMyUserId());
		sendJsonData.AddField("user_name", myUserData.DbLoginUserInfo.user_name);	

		SendAsync(sendJsonData.print(false));
	}	
	
	/// <summary>
	/// Returns a copy, as the socket thread adds to the list while the screens read it.
	/// </summary>
	public List<Message> GetMessageList()
	{
		lock (Messages)
		{
			return new List<Message>(Messages);
		}
	}
	
	public int GetChatInternalRevision()
	{
		// Read without the lock, since it is a single int used only as a change marker.
		return ChatInternalRevision;
	}
	
	/// <summary>
	/// Returns null when the list is empty. Otherwise it returns the newest message.
	/// </summary>
	public Message GetLastMessage()
	{
		lock (Messages)
		{
			if (Messages.Count <= 0)
			{
				return null;
			}
			
			return Messages[Messages.Count-1];
		}
	}
}
