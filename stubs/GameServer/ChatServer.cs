// Stand-in for the game's servers, written for this project: the lobby chat, a WebSocket server
// (WebSocketSharp) with one behaviour on "/" that speaks sub-protocol "echo-protocol". Users join
// numbered rooms (1..9999); join_room and chat reach everybody in the room in the shapes
// AttackOnChatting reads (chat_joined_room, chat_existed_room_users, chat_leaved_room, chat_text).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json.Nodes;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServer
{
    public sealed class ChatServer : IDisposable
    {
        const int MaxRoomId = 9999;

        sealed class ChatUser
        {
            public ChatBehavior Session;
            public ulong UserId;
            public string UserName = string.Empty;
            public int RoomId;
        }

        /// <summary>One WebSocket session; hands everything to the server.</summary>
        sealed class ChatBehavior : WebSocketBehavior
        {
            public ChatServer Owner;

            public ChatBehavior()
            {
                Protocol = "echo-protocol";
                IgnoreExtensions = true;
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.IsText)
                {
                    Owner.Receive(this, e.Data);
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                Owner.Leave(this);
            }

            protected override void OnError(ErrorEventArgs e)
            {
                Owner.Leave(this);
            }

            public void SendText(string text)
            {
                if (State == WebSocketState.Open)
                {
                    SendAsync(text, null);
                }
            }
        }

        readonly ServerSettings settings;
        readonly object sync = new object();
        readonly Dictionary<ChatBehavior, ChatUser> users = new Dictionary<ChatBehavior, ChatUser>();
        WebSocketServer server;
        int nextMessageId = 1;

        public int Port { get; private set; }

        public ChatServer(ServerSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>Listens on ws://127.0.0.1:port/; port 0 picks a free one.</summary>
        public void Start(int port)
        {
            Exception last = null;
            for (int attempt = 0; attempt < 20; ++attempt)
            {
                int tryPort = port != 0 ? port : HttpServerBase.FreePort();
                WebSocketServer candidate = new WebSocketServer(IPAddress.Loopback, tryPort);
                candidate.Log.Output = (data, path) => { Console.Error.WriteLine(data); }; candidate.Log.Level = LogLevel.Trace;
                candidate.AddWebSocketService<ChatBehavior>("/", behavior => behavior.Owner = this);
                try
                {
                    candidate.Start();
                }
                catch (Exception e)
                {
                    last = e;
                    if (port != 0)
                    {
                        break;
                    }
                    continue;
                }
                server = candidate;
                Port = tryPort;
                return;
            }
            throw new InvalidOperationException("cannot listen on 127.0.0.1:" + port, last);
        }

        JsonObject Message(string packetId)
        {
            return new JsonObject { ["packet_id"] = packetId, ["message_id"] = nextMessageId++ };
        }

        List<ChatUser> RoomMembers(int roomId)
        {
            List<ChatUser> members = new List<ChatUser>();
            foreach (ChatUser user in users.Values)
            {
                if (user.RoomId == roomId)
                {
                    members.Add(user);
                }
            }
            return members;
        }

        void SendToRoom(int roomId, JsonObject message, ChatUser except)
        {
            string text = Json.Print(message);
            foreach (ChatUser member in RoomMembers(roomId))
            {
                if (member != except)
                {
                    member.Session.SendText(text);
                }
            }
        }

        void Receive(ChatBehavior session, string text)
        {
            JsonNode packet = Json.Parse(text);
            lock (sync)
            {
                switch (Json.Str(packet, "packet_id"))
                {
                    case "join_room":
                        JoinRoom(session, packet);
                        break;
                    case "chat":
                        Chat(session, packet);
                        break;
                    default:
                        session.SendText("error");
                        break;
                }
            }
        }

        /// <summary>
        /// Joins the room asked for, or (no room_id) the first room with space. The room hears who
        /// joined; the joiner also hears who was there.
        /// </summary>
        void JoinRoom(ChatBehavior session, JsonNode packet)
        {
            ulong? userId = Json.U64(packet, "user_id");
            if (!userId.HasValue)
            {
                session.SendText("error");
                return;
            }
            int roomId = Json.I32(packet, "room_id") ?? 0;
            if (roomId < 0 || MaxRoomId < roomId)
            {
                session.SendText("error");
                return;
            }
            ChatUser user;
            if (!users.TryGetValue(session, out user))
            {
                user = new ChatUser { Session = session };
                users[session] = user;
            }
            user.UserId = userId.Value;
            user.UserName = Json.Str(packet, "user_name") ?? string.Empty;
            if (roomId == 0)
            {
                roomId = 1;
                while (roomId < MaxRoomId && RoomMembers(roomId).FindAll(m => m != user).Count >= settings.ChatRoomCapacity)
                {
                    roomId += 1;
                }
            }
            else if (RoomMembers(roomId).FindAll(m => m != user).Count >= settings.ChatRoomCapacity)
            {
                session.SendText("error");
                return;
            }

            if (user.RoomId != 0 && user.RoomId != roomId)
            {
                LeaveRoom(user);
            }
            List<ChatUser> existing = RoomMembers(roomId).FindAll(m => m != user);
            user.RoomId = roomId;

            JsonObject joined = Message("chat_joined_room");
            joined["user_id"] = user.UserId;
            joined["user_name"] = user.UserName;
            joined["room_id"] = roomId;
            SendToRoom(roomId, joined, null);

            JsonArray names = new JsonArray();
            foreach (ChatUser member in existing)
            {
                names.Add(member.UserName);
            }
            JsonObject present = Message("chat_existed_room_users");
            present["room_id"] = roomId;
            present["room_user_nams"] = names;
            session.SendText(Json.Print(present));
        }

        /// <summary>The text (base64 of UTF-8, passed as it came) goes to everybody in the room, the sender too.</summary>
        void Chat(ChatBehavior session, JsonNode packet)
        {
            ChatUser user;
            string text = Json.Str(packet, "text");
            if (!users.TryGetValue(session, out user) || user.RoomId == 0 || text == null)
            {
                session.SendText("error");
                return;
            }
            JsonObject message = Message("chat_text");
            message["user_id"] = user.UserId;
            message["user_name"] = Json.Str(packet, "user_name") ?? user.UserName;
            message["text"] = text;
            SendToRoom(user.RoomId, message, null);
        }

        void LeaveRoom(ChatUser user)
        {
            int roomId = user.RoomId;
            user.RoomId = 0;
            JsonObject left = Message("chat_leaved_room");
            left["user_id"] = user.UserId;
            left["user_name"] = user.UserName;
            left["room_id"] = roomId;
            SendToRoom(roomId, left, user);
        }

        void Leave(ChatBehavior session)
        {
            lock (sync)
            {
                ChatUser user;
                if (!users.TryGetValue(session, out user))
                {
                    return;
                }
                users.Remove(session);
                if (user.RoomId != 0)
                {
                    LeaveRoom(user);
                }
            }
        }

        ChatUser FindUser(ulong userId)
        {
            foreach (ChatUser user in users.Values)
            {
                if (user.UserId == userId && user.RoomId != 0)
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>Tells the user's room that the user got a character (from the shop or the mail).</summary>
        public void AnnounceGotCharacter(ulong userId, string userName, string productId, int characterInfoId, int starLevel)
        {
            lock (sync)
            {
                ChatUser user = FindUser(userId);
                if (user == null)
                {
                    return;
                }
                JsonObject message = Message("chat_got_character");
                message["user_name"] = userName;
                message["product_id"] = productId;
                message["character_info_id"] = characterInfoId;
                message["star_level"] = starLevel;
                SendToRoom(user.RoomId, message, null);
            }
        }

        public void AnnounceGotWeapon(ulong userId, string userName, string itemNameId, int starLevel)
        {
            lock (sync)
            {
                ChatUser user = FindUser(userId);
                if (user == null)
                {
                    return;
                }
                JsonObject message = Message("chat_got_weapon");
                message["user_name"] = userName;
                message["item_name_id"] = itemNameId;
                message["star_level"] = starLevel;
                SendToRoom(user.RoomId, message, null);
            }
        }

        public void Dispose()
        {
            if (server != null && server.IsListening)
            {
                server.Stop();
            }
        }
    }
}
