// Stand-in for the game's servers, written for this project: the lobby chat, a WebSocket server
// on 127.0.0.1 (HttpListener's WebSockets) at "/" that speaks sub-protocol "echo-protocol". Users
// join numbered rooms (1..9999); join_room and chat reach everybody in the room in the shapes
// AttackOnChatting reads (chat_joined_room, chat_existed_room_users, chat_leaved_room, chat_text).
// WebSocketSharp-netstandard 1.0.1's server is not used: it calls Delegate.BeginInvoke, which .NET
// does not support, as soon as a message comes in while another is being handled.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>
    /// Start binds an HttpListener on the given port, or tries up to 20 free ports when given 0,
    /// and runs AcceptLoop on a background thread, which hands each request to Serve on the thread
    /// pool. Serve answers anything but a WebSocket upgrade on "/" with 400; otherwise it joins
    /// fragmented frames into one message and passes each text message to Receive. JoinRoom, Chat,
    /// LeaveRoom and the Announce methods run inside the sync lock, taken by Receive, Leave or the
    /// Announce methods themselves, so the users table and the message_id counter are changed under
    /// one lock. Each session queues its sends behind the previous one, and send errors are
    /// dropped. When a connection's read loop ends or throws, Leave removes its user and tells the
    /// rest of its room. Dispose stops the listener, aborts every open socket and waits up to two
    /// seconds for the accept thread.
    /// </summary>
    public sealed class ChatServer : IDisposable
    {
        const int MaxRoomId = 9999;

        sealed class ChatUser
        {
            public ChatSession Session;
            public ulong UserId;
            public string UserName = string.Empty;
            public int RoomId;
        }

        /// <summary>One WebSocket connection; its sends go out one at a time, in order.</summary>
        sealed class ChatSession
        {
            public WebSocket Socket;
            readonly object queueLock = new object();
            Task tail = Task.CompletedTask;

            public void SendText(string text)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                lock (queueLock)
                {
                    tail = tail.ContinueWith(async _ =>
                    {
                        try
                        {
                            if (Socket.State == WebSocketState.Open)
                            {
                                await Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }, TaskScheduler.Default).Unwrap();
                }
            }
        }

        readonly ServerSettings settings;
        readonly object sync = new object();
        readonly Dictionary<ChatSession, ChatUser> users = new Dictionary<ChatSession, ChatUser>();
        HttpListener listener;
        Thread acceptThread;
        volatile bool stopping;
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
                HttpListener candidate = new HttpListener();
                candidate.Prefixes.Add("http://127.0.0.1:" + tryPort + "/");
                candidate.Prefixes.Add("http://localhost:" + tryPort + "/");
                try
                {
                    candidate.Start();
                }
                catch (HttpListenerException e)
                {
                    last = e;
                    candidate.Close();
                    if (port != 0)
                    {
                        break;
                    }
                    continue;
                }
                listener = candidate;
                Port = tryPort;
                acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "ChatServer" };
                acceptThread.Start();
                return;
            }
            throw new InvalidOperationException("cannot listen on 127.0.0.1:" + port, last);
        }

        void AcceptLoop()
        {
            while (!stopping)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    if (stopping)
                    {
                        return;
                    }
                    continue;
                }
                Task.Run(() => Serve(context));
            }
        }

        /// <summary>Upgrades a request on "/" (answering sub-protocol "echo-protocol" when asked) and reads its messages.</summary>
        async Task Serve(HttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest || context.Request.Url.AbsolutePath != "/")
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }
            string protocols = context.Request.Headers["Sec-WebSocket-Protocol"];
            string protocol = protocols != null && Array.Exists(protocols.Split(','), p => p.Trim() == "echo-protocol") ? "echo-protocol" : null;
            ChatSession session = new ChatSession();
            try
            {
                HttpListenerWebSocketContext socketContext = await context.AcceptWebSocketAsync(protocol);
                session.Socket = socketContext.WebSocket;
                byte[] buffer = new byte[8192];
                List<byte> message = new List<byte>();
                while (!stopping && session.Socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await session.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        Receive(session, Encoding.UTF8.GetString(message.ToArray()));
                    }
                    message.Clear();
                }
                if (session.Socket.State == WebSocketState.CloseReceived)
                {
                    await session.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                }
            }
            catch (Exception)
            {
            }
            Leave(session);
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

        void Receive(ChatSession session, string text)
        {
            JsonNode packet = Json.Parse(text);
            Console.Out.WriteLine("ChatServer " + Json.Str(packet, "packet_id") + " from user " + Json.U64(packet, "user_id"));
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
        void JoinRoom(ChatSession session, JsonNode packet)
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
        void Chat(ChatSession session, JsonNode packet)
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

        void Leave(ChatSession session)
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
            stopping = true;
            if (listener != null)
            {
                try
                {
                    listener.Stop();
                    listener.Close();
                }
                catch (Exception)
                {
                }
            }
            List<ChatSession> open;
            lock (sync)
            {
                open = new List<ChatSession>(users.Keys);
            }
            foreach (ChatSession session in open)
            {
                session.Socket.Abort();
            }
            if (acceptThread != null)
            {
                acceptThread.Join(2000);
            }
        }
    }
}
