// Stand-in for the game's servers, written for this project: the TCP relay of the raid battles.
// Frames as TcpPacket.cs makes and parses them: little-endian u16 size (6 + body length), u16
// packet id, u16 serialize type, then the body; nothing follows the body on the wire (the client's
// parser copies the body into an array of `size` bytes, so its PacketBody ends in 6 zero bytes of
// its own). Packet 0 carries a UTF-8 JSON control message, packet 1 is the keep-alive; every other
// packet is passed on unchanged to the other users in the sender's room.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public sealed class RelayServer : IDisposable
    {
        public const ushort ControlPacketId = 0;
        public const ushort AlivePacketId = 1;
        const int HeaderSize = 6;

        sealed class Connection
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public readonly object SendLock = new object();
            public ulong UserId;
            public Room Room;
            public int EntryId;
            public bool Ready;
            public bool ReadyToPlay;
            public string WaitingGameId;
            public long WaitingSinceMs;
            public bool Closed;
        }

        sealed class Room
        {
            public string RoomId = string.Empty;
            /// <summary>"random_matched_rooms" or "channel_matching_rooms".</summary>
            public string Kind = string.Empty;
            public string GameId = string.Empty;
            public ulong MasterUserId;
            public int FakeUserCount;
            public string PlayRoomId = string.Empty;
            public int NextEntryId = 1;
            public readonly List<Connection> Members = new List<Connection>();
        }

        sealed class RandomTicket
        {
            public ulong UserId;
            public string GameId;
        }

        readonly ServerSettings settings;
        readonly object sync = new object();
        readonly Random random = new Random();
        readonly Dictionary<int, RandomTicket> tickets = new Dictionary<int, RandomTicket>();
        readonly Dictionary<string, Room> channelRooms = new Dictionary<string, Room>();
        readonly Dictionary<string, Room> roomsById = new Dictionary<string, Room>();
        readonly List<Connection> waiting = new List<Connection>();
        readonly List<Connection> connections = new List<Connection>();
        TcpListener listener;
        Thread acceptThread;
        Timer matchingTimer;
        volatile bool stopping;
        int nextRoomNumber = 1;

        public int Port { get; private set; }

        public RelayServer(ServerSettings settings)
        {
            this.settings = settings;
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "RelayServer" };
            acceptThread.Start();
            matchingTimer = new Timer(_ => MatchWithFakePartners(), null, 200, 200);
        }

        // ---- called by the game server ----------------------------------------------------

        /// <summary>The key /multiplay/room/random/in hands out; the relay admits the user with it.</summary>
        public int IssueRandomRoomKey(ulong userId, string gameId)
        {
            lock (sync)
            {
                int key;
                do
                {
                    key = random.Next(1, int.MaxValue);
                }
                while (tickets.ContainsKey(key));
                tickets[key] = new RandomTicket { UserId = userId, GameId = gameId };
                return key;
            }
        }

        /// <summary>The room of a channel number for a game (the same number gives the same room).</summary>
        public string ChannelRoomId(string gameId, int roomNo, out bool full)
        {
            lock (sync)
            {
                string key = gameId + "#" + roomNo.ToString(CultureInfo.InvariantCulture);
                Room room;
                if (!channelRooms.TryGetValue(key, out room))
                {
                    room = NewRoom("channel_matching_rooms", gameId);
                    channelRooms[key] = room;
                }
                full = room.Members.Count >= settings.RoomCapacity;
                return room.RoomId;
            }
        }

        /// <summary>How many made-up partners the user's room has.</summary>
        public int FakeUserCountOf(ulong userId)
        {
            lock (sync)
            {
                Connection connection = connections.FindLast(c => c.UserId == userId && c.Room != null);
                return connection == null ? 0 : connection.Room.FakeUserCount;
            }
        }

        /// <summary>Tells the others in the play room what a user got at the battle's end.</summary>
        public void SendBattleEndReward(string playRoomId, ulong userId, JsonNode rewardedResult)
        {
            lock (sync)
            {
                foreach (Room room in roomsById.Values)
                {
                    if (room.PlayRoomId != playRoomId)
                    {
                        continue;
                    }
                    JsonObject message = new JsonObject
                    {
                        ["control_id"] = "battle_end_reward",
                        ["battle_end_reward"] = new JsonObject { ["user_id"] = userId, ["rewarded_result"] = rewardedResult },
                    };
                    foreach (Connection member in room.Members)
                    {
                        if (member.UserId != userId)
                        {
                            SendControl(member, message);
                        }
                    }
                }
            }
        }

        // ---- frames ------------------------------------------------------------------------

        public static byte[] MakeFrame(ushort packetId, ushort serializeType, byte[] body)
        {
            byte[] frame = new byte[HeaderSize + body.Length];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 2), (ushort)frame.Length);
            BitConverter.TryWriteBytes(new Span<byte>(frame, 2, 2), packetId);
            BitConverter.TryWriteBytes(new Span<byte>(frame, 4, 2), serializeType);
            Array.Copy(body, 0, frame, HeaderSize, body.Length);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(frame, 0, 2);
                Array.Reverse(frame, 2, 2);
                Array.Reverse(frame, 4, 2);
            }
            return frame;
        }

        public static byte[] MakeControlFrame(JsonNode message)
        {
            return MakeFrame(ControlPacketId, 0, Encoding.UTF8.GetBytes(Json.Print(message)));
        }

        static ushort ReadU16(byte[] data, int offset)
        {
            return (ushort)(data[offset] | (data[offset + 1] << 8));
        }

        static bool ReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int read = stream.Read(buffer, offset, count);
                if (read <= 0)
                {
                    return false;
                }
                offset += read;
                count -= read;
            }
            return true;
        }

        void Send(Connection connection, byte[] frame)
        {
            lock (connection.SendLock)
            {
                if (connection.Closed)
                {
                    return;
                }
                try
                {
                    connection.Stream.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                    connection.Closed = true;
                }
            }
        }

        void SendControl(Connection connection, JsonNode message)
        {
            Send(connection, MakeControlFrame(message));
        }

        // ---- connections -------------------------------------------------------------------

        void AcceptLoop()
        {
            while (!stopping)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (stopping)
                    {
                        return;
                    }
                    continue;
                }
                client.NoDelay = true;
                Connection connection = new Connection { Client = client, Stream = client.GetStream() };
                lock (sync)
                {
                    connections.Add(connection);
                }
                new Thread(() => Serve(connection)) { IsBackground = true, Name = "RelayConnection" }.Start();
            }
        }

        void Serve(Connection connection)
        {
            SendControl(connection, new JsonObject { ["control_id"] = "accepted" });
            byte[] header = new byte[HeaderSize];
            try
            {
                while (!stopping)
                {
                    if (!ReadExactly(connection.Stream, header, 0, HeaderSize))
                    {
                        break;
                    }
                    int size = ReadU16(header, 0);
                    if (size < HeaderSize)
                    {
                        break;
                    }
                    byte[] frame = new byte[size];
                    Array.Copy(header, frame, HeaderSize);
                    if (!ReadExactly(connection.Stream, frame, HeaderSize, size - HeaderSize))
                    {
                        break;
                    }
                    ushort packetId = ReadU16(header, 2);
                    if (packetId == AlivePacketId)
                    {
                        continue;
                    }
                    if (packetId == ControlPacketId)
                    {
                        JsonNode message = Json.Parse(Encoding.UTF8.GetString(frame, HeaderSize, size - HeaderSize).TrimEnd('\0'));
                        if (message == null)
                        {
                            break;
                        }
                        lock (sync)
                        {
                            HandleControl(connection, message);
                        }
                        continue;
                    }
                    lock (sync)
                    {
                        if (connection.Room != null)
                        {
                            foreach (Connection member in connection.Room.Members)
                            {
                                if (member != connection)
                                {
                                    Send(member, frame);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            Close(connection);
        }

        void Close(Connection connection)
        {
            lock (sync)
            {
                LeaveRoom(connection);
                waiting.Remove(connection);
                connections.Remove(connection);
            }
            lock (connection.SendLock)
            {
                connection.Closed = true;
            }
            try
            {
                connection.Client.Close();
            }
            catch (Exception)
            {
            }
        }

        // ---- control messages (under sync) -------------------------------------------------

        void HandleControl(Connection connection, JsonNode message)
        {
            switch (Json.Str(message, "control_id"))
            {
                case "connected_random_matching_room":
                    ConnectedRandomMatchingRoom(connection, message);
                    break;
                case "connected_channel_matching_room":
                    ConnectedChannelMatchingRoom(connection, message);
                    break;
                case "ready_in_room":
                    ReadyInRoom(connection);
                    break;
                case "ready_to_play":
                    ReadyToPlay(connection);
                    break;
                case "exit_room":
                    LeaveRoom(connection);
                    waiting.Remove(connection);
                    break;
            }
        }

        Room NewRoom(string kind, string gameId)
        {
            string prefix = kind == "channel_matching_rooms" ? "channel-" : "random-";
            Room room = new Room { Kind = kind, GameId = gameId, RoomId = prefix + (nextRoomNumber++).ToString(CultureInfo.InvariantCulture) };
            roomsById[room.RoomId] = room;
            return room;
        }

        JsonObject RoomInfo(Room room)
        {
            JsonArray userIds = new JsonArray();
            JsonArray entryIds = new JsonArray();
            foreach (Connection member in room.Members)
            {
                userIds.Add(member.UserId);
                entryIds.Add(member.EntryId);
            }
            return new JsonObject
            {
                ["room_id"] = room.RoomId,
                ["game_id"] = room.GameId,
                ["master_user_id"] = room.MasterUserId,
                ["user_ids"] = userIds,
                ["user_entry_ids"] = entryIds,
                ["fake_user_count"] = room.FakeUserCount,
            };
        }

        void Join(Room room, Connection connection)
        {
            connection.Room = room;
            connection.EntryId = room.NextEntryId++;
            connection.Ready = false;
            connection.ReadyToPlay = false;
            room.Members.Add(connection);
            if (room.MasterUserId == 0)
            {
                room.MasterUserId = connection.UserId;
            }
        }

        void ConnectedRandomMatchingRoom(Connection connection, JsonNode message)
        {
            int? roomKey = Json.I32(message, "room_key");
            ulong? userId = Json.U64(message, "user_id");
            RandomTicket ticket;
            if (!roomKey.HasValue || !userId.HasValue || !tickets.TryGetValue(roomKey.Value, out ticket) || ticket.UserId != userId.Value)
            {
                SendControl(connection, new JsonObject { ["control_id"] = "res_connected_random_matching_room", ["result"] = "failed" });
                return;
            }
            tickets.Remove(roomKey.Value);
            LeaveRoom(connection);
            connection.UserId = userId.Value;
            connection.WaitingGameId = ticket.GameId;
            connection.WaitingSinceMs = UserStore.NowMs();
            waiting.Remove(connection);
            waiting.Add(connection);
            SendControl(connection, new JsonObject { ["control_id"] = "res_connected_random_matching_room", ["result"] = "ok" });

            List<Connection> sameGame = waiting.FindAll(c => c.WaitingGameId == ticket.GameId);
            if (sameGame.Count >= settings.RoomCapacity)
            {
                MakeRandomRoom(sameGame.GetRange(0, settings.RoomCapacity), 0);
            }
        }

        void MakeRandomRoom(List<Connection> members, int fakeUserCount)
        {
            Room room = NewRoom("random_matched_rooms", members[0].WaitingGameId);
            room.FakeUserCount = fakeUserCount;
            foreach (Connection member in members)
            {
                waiting.Remove(member);
                Join(room, member);
            }
            JsonObject created = new JsonObject { ["control_id"] = "created_room_by_random_matching", ["room_info"] = RoomInfo(room) };
            foreach (Connection member in members)
            {
                SendControl(member, created.DeepClone());
            }
        }

        /// <summary>Someone waiting alone for FakePartnerAfterSeconds gets a room with made-up partners.</summary>
        void MatchWithFakePartners()
        {
            if (settings.FakePartnerAfterSeconds <= 0)
            {
                return;
            }
            lock (sync)
            {
                long now = UserStore.NowMs();
                foreach (Connection connection in waiting.ToArray())
                {
                    if (waiting.Contains(connection) && now - connection.WaitingSinceMs >= settings.FakePartnerAfterSeconds * 1000)
                    {
                        MakeRandomRoom(new List<Connection> { connection }, Math.Max(1, settings.RoomCapacity - 1));
                    }
                }
            }
        }

        void ConnectedChannelMatchingRoom(Connection connection, JsonNode message)
        {
            string roomId = Json.Str(message, "room_id");
            ulong? userId = Json.U64(message, "user_id");
            Room room;
            if (roomId == null || !userId.HasValue || !roomsById.TryGetValue(roomId, out room) || room.Kind != "channel_matching_rooms" ||
                room.Members.Count >= settings.RoomCapacity)
            {
                SendControl(connection, new JsonObject { ["control_id"] = "res_connected_channel_matching_room", ["result"] = "failed" });
                return;
            }
            LeaveRoom(connection);
            waiting.Remove(connection);
            connection.UserId = userId.Value;
            Join(room, connection);
            SendControl(connection, new JsonObject { ["control_id"] = "res_connected_channel_matching_room", ["result"] = "ok" });
            SendControl(connection, new JsonObject { ["control_id"] = "i_enter_room", ["room_info"] = RoomInfo(room) });
            JsonObject entered = new JsonObject
            {
                ["control_id"] = "new_user_enter_room",
                ["new_user_id"] = connection.UserId,
                ["new_user_entry_id"] = connection.EntryId,
            };
            foreach (Connection member in room.Members)
            {
                if (member != connection)
                {
                    SendControl(member, entered.DeepClone());
                }
            }
        }

        JsonArray ReadyIds(Room room, bool toPlay)
        {
            JsonArray ids = new JsonArray();
            foreach (Connection member in room.Members)
            {
                if (toPlay ? member.ReadyToPlay : member.Ready)
                {
                    ids.Add(member.UserId);
                }
            }
            return ids;
        }

        /// <summary>Made-up partners are always ready; once all are, the room becomes a play room.</summary>
        void ReadyInRoom(Connection connection)
        {
            Room room = connection.Room;
            if (room == null)
            {
                return;
            }
            connection.Ready = true;
            bool allReady = room.Members.TrueForAll(m => m.Ready) && room.Members.Count + room.FakeUserCount >= settings.RoomCapacity;
            if (allReady && room.PlayRoomId == string.Empty)
            {
                room.PlayRoomId = "play-" + room.RoomId;
            }
            JsonObject notice = new JsonObject
            {
                ["control_id"] = "recv_ready_in_room",
                ["last_ready_user_id"] = connection.UserId,
                ["is_all_ready"] = allReady,
                ["ready_user_ids"] = ReadyIds(room, false),
                ["play_room_id"] = room.PlayRoomId,
            };
            foreach (Connection member in room.Members)
            {
                SendControl(member, notice.DeepClone());
            }
        }

        void ReadyToPlay(Connection connection)
        {
            Room room = connection.Room;
            if (room == null)
            {
                return;
            }
            connection.ReadyToPlay = true;
            JsonObject notice = new JsonObject
            {
                ["control_id"] = "recv_ready_to_play",
                ["last_ready_user_id"] = connection.UserId,
                ["is_all_ready"] = room.Members.TrueForAll(m => m.ReadyToPlay),
                ["ready_user_ids"] = ReadyIds(room, true),
            };
            foreach (Connection member in room.Members)
            {
                SendControl(member, notice.DeepClone());
            }
        }

        /// <summary>Takes the user out of its room; the others hear who left and who is master now.</summary>
        void LeaveRoom(Connection connection)
        {
            Room room = connection.Room;
            if (room == null)
            {
                return;
            }
            connection.Room = null;
            room.Members.Remove(connection);
            if (room.MasterUserId == connection.UserId)
            {
                room.MasterUserId = room.Members.Count > 0 ? room.Members[0].UserId : 0;
            }
            JsonObject notice = new JsonObject
            {
                ["control_id"] = "user_leaved_room",
                ["room_type"] = room.PlayRoomId != string.Empty ? "play_rooms" : room.Kind,
                ["leaved_user_id"] = connection.UserId,
                ["room_master_user_id"] = room.MasterUserId,
            };
            foreach (Connection member in room.Members)
            {
                SendControl(member, notice.DeepClone());
            }
            if (room.Members.Count == 0 && room.Kind != "channel_matching_rooms")
            {
                roomsById.Remove(room.RoomId);
            }
            else if (room.Members.Count == 0)
            {
                // An empty channel room starts over for whoever comes next.
                room.PlayRoomId = string.Empty;
                room.FakeUserCount = 0;
            }
        }

        public void Dispose()
        {
            stopping = true;
            if (matchingTimer != null)
            {
                matchingTimer.Dispose();
            }
            if (listener != null)
            {
                listener.Stop();
            }
            List<Connection> open;
            lock (sync)
            {
                open = new List<Connection>(connections);
            }
            foreach (Connection connection in open)
            {
                try
                {
                    connection.Client.Close();
                }
                catch (Exception)
                {
                }
            }
            if (acceptThread != null)
            {
                acceptThread.Join(2000);
            }
        }
    }
}
