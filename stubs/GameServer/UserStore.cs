// Stand-in for the game's servers, written for this project: the one in-memory store of users
// that every request reads and changes. Callers hold Sync while they use it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed class FriendshipRequest
    {
        public ulong FriendshipId;
        public ulong FromId;
        public ulong ToId;
    }

    /// <summary>
    /// A login event set by /events/set: each user logging in while it runs gets its reward once, by mail.
    /// </summary>
    public sealed class LoginEvent
    {
        public string EventFullId = string.Empty;
        public long StartMs;
        public long EndMs;
        public string RewardItemId = string.Empty;
        public int RewardItemCount;
        public string RewardProductId = string.Empty;
        public int RewardProductCount;
        public string MailMessage = string.Empty;
    }

    /// <summary>
    /// A push message handed to /gcm/*/send; kept, since there is no push service to deliver it.
    /// </summary>
    public sealed class PushMessage
    {
        public List<ulong> UserIds = new List<ulong>();
        public string GcmToken = string.Empty;
        public string Text = string.Empty;
    }

    public sealed class UserStore
    {
        public readonly object Sync = new object();
        public readonly ServerSettings Settings;
        public readonly Dictionary<ulong, StoredUser> Users = new Dictionary<ulong, StoredUser>();
        public readonly List<FriendshipRequest> FriendshipRequests = new List<FriendshipRequest>();
        public readonly List<LoginEvent> Events = new List<LoginEvent>();
        public readonly List<PushMessage> PushMessages = new List<PushMessage>();
        public readonly HashSet<ulong> HackUserIds = new HashSet<ulong>();
        /// <summary>Payload ids handed out by /google/receipts/receipt/gen_payload, by user.</summary>
        public readonly Dictionary<string, ulong> IssuedPayloads = new Dictionary<string, ulong>();
        /// <summary>Notices set by /rules/notices/set, handed back in every login reply.</summary>
        public JsonNode Notices;
        /// <summary>The quest schema (ServerRules.json's quests, or as /rules/quests/set sets it): category → type → array of quests.</summary>
        public JsonObject QuestSchema;
        public string QuestSchemaVersion = string.Empty;
        /// <summary>ServerRules.json as read: the weapons' and soulstones' option rules (weapons_params, soulstones_params, weapons_weapon_options) and the reinforcements (characters_reinforcements) are read from it where used.</summary>
        public JsonObject Rules;

        Random random = new Random();
        ulong nextUserId = 1000;
        ulong nextRowId = 1;
        ulong nextMailId = 1;
        ulong nextFriendshipId = 1;
        int nextLoginId = 1;

        public UserStore(ServerSettings settings)
        {
            Settings = settings;
            LoadServerRules(Path.Combine(AppContext.BaseDirectory, "ServerRules.json"));
        }

        /// <summary>
        /// The rules the admin tools would upload, as the client's rules make them (MakeServerRule):
        /// the quest schema (quests: the "quests" of QuestManager.CommitToDbServer), the new users'
        /// characters (characters_defaults: rule_characters_defaults, as /rules/default_characters/set
        /// takes it), the monthly attendance rewards (events_monthly: rule_events_monthly), the
        /// reinforcements (characters_reinforcements) and the weapons' and soulstones' options
        /// (weapons_params, weapons_weapon_options, soulstones_params).
        /// </summary>
        void LoadServerRules(string path)
        {
            JsonObject rules = (JsonObject)JsonNode.Parse(File.ReadAllText(path));
            Rules = rules;
            JsonObject quests = Json.Obj(rules, "quests");
            QuestSchema = (JsonObject)Json.Obj(quests, "schema").DeepClone();
            QuestSchemaVersion = Json.Str(quests, "schema_version") ?? string.Empty;
            SetStartCharacters(Json.Obj(rules, "characters_defaults"));
            Settings.MonthlyAttendanceRewards.Clear();
            foreach (JsonNode reward in Json.Arr(Json.Obj(rules, "events_monthly"), "AttendanceRewardList"))
            {
                string tableType = (Json.Bool(reward, "IsProduct") ?? false) ? "products" : "items";
                Settings.MonthlyAttendanceRewards.Add(new Grant { TableType = tableType, ItemNameId = Json.Str(reward, "RewardItem"), ItemCount = Json.I32(reward, "ItemCount") ?? 0 });
            }
        }

        /// <summary>New users' starting heroes and creature from a rule_characters_defaults export (default_characters, default_creature_info_id).</summary>
        public void SetStartCharacters(JsonNode defaults)
        {
            Settings.StartCharacterInfoIds.Clear();
            foreach (ulong id in Json.U64List(Json.Arr(defaults, "default_characters")))
            {
                Settings.StartCharacterInfoIds.Add((int)id);
            }
            Settings.StartCreatureInfoId = Json.I32(defaults, "default_creature_info_id") ?? 0;
        }

        public static long NowMs()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public Random Random
        {
            get { return random; }
            set { random = value; }
        }

        public ulong NewRowId()
        {
            return nextRowId++;
        }

        public int NewLoginId()
        {
            return nextLoginId++;
        }

        // ---- server time -------------------------------------------------------------------

        /// <summary>Start of the current day (UTC), and its revision "yyyyMM_d" (the month revision
        /// and the date, as the client joins them for the monthly attendance).</summary>
        public static long DayStartMs(out string revision)
        {
            DateTime now = DateTime.UtcNow;
            revision = MonthRevision(now) + "_" + now.Day.ToString(CultureInfo.InvariantCulture);
            return new DateTimeOffset(now.Date, TimeSpan.Zero).ToUnixTimeMilliseconds();
        }

        public static long WeekStartMs(out string revision)
        {
            DateTime now = DateTime.UtcNow;
            int sinceMonday = ((int)now.DayOfWeek + 6) % 7;
            DateTime monday = now.Date.AddDays(-sinceMonday);
            revision = monday.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            return new DateTimeOffset(monday, TimeSpan.Zero).ToUnixTimeMilliseconds();
        }

        public static string MonthRevision(DateTime time)
        {
            return time.ToString("yyyyMM", CultureInfo.InvariantCulture);
        }

        public static string DailyVersion()
        {
            string revision;
            DayStartMs(out revision);
            return revision;
        }

        /// <summary>{now, event_timers{day, week}} as /server_times/get and the login reply carry it.</summary>
        public static JsonObject ServerTimes()
        {
            string dayRevision;
            string weekRevision;
            long dayMs = DayStartMs(out dayRevision);
            long weekMs = WeekStartMs(out weekRevision);
            return new JsonObject
            {
                ["now"] = NowMs(),
                ["event_timers"] = new JsonObject
                {
                    ["day"] = new JsonObject { ["event_ms"] = dayMs, ["revision"] = dayRevision },
                    ["week"] = new JsonObject { ["event_ms"] = weekMs, ["revision"] = weekRevision },
                },
            };
        }

        // ---- users -------------------------------------------------------------------------

        public StoredUser Find(ulong userId)
        {
            StoredUser user;
            return Users.TryGetValue(userId, out user) ? user : null;
        }

        public StoredUser FindAccount(string kind, string key)
        {
            foreach (StoredUser user in Users.Values)
            {
                if (user.AccountKind == kind && user.AccountKey == key)
                {
                    return user;
                }
            }
            return null;
        }

        public bool UserNameIsTaken(string userName, ulong exceptUserId)
        {
            foreach (StoredUser user in Users.Values)
            {
                if (user.UserId != exceptUserId && user.UserName == userName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A new account with the starting characters, items, regen tickets and battle lineups.
        /// </summary>
        public StoredUser CreateUser(string kind, string key, string password, string userName)
        {
            StoredUser user = new StoredUser();
            user.UserId = nextUserId++;
            user.AccountKind = kind;
            user.AccountKey = key;
            user.Password = password ?? string.Empty;
            // A name somebody already has is left empty, so the client asks for a nickname.
            user.UserName = (!Settings.NameNewUsers || string.IsNullOrEmpty(userName) || UserNameIsTaken(userName, 0)) ? string.Empty : userName;
            user.UserNameEditableCount = Settings.UserNameEditableCount;
            user.UserLevel = Settings.StartUserLevel;
            user.MaxCharacters = Settings.StartMaxCharacters;
            user.MaxWeapons = Settings.StartMaxWeapons;
            user.MaxSoulstones = Settings.StartMaxSoulstones;
            user.TroopBattleRevision = WeekRevision();

            foreach (KeyValuePair<string, int> item in Settings.StartItems)
            {
                user.Items[item.Key] = item.Value;
            }
            foreach (string itemNameId in Settings.EquipmentItems)
            {
                user.Equipments[itemNameId] = 0;
            }
            foreach (string itemNameId in Settings.LifetimeItems)
            {
                user.LifetimeItems[itemNameId] = 0;
            }
            foreach (string socketSkillId in Settings.SocketSkillIds)
            {
                user.SocketSkills[socketSkillId] = 0;
            }
            foreach (ScenarioChapter chapter in Settings.ClearedIndexChapters.Values)
            {
                user.ClearedIndex[chapter.ScenarioId] = -1;
            }
            long now = NowMs();
            foreach (RegenRule rule in Settings.RegenItems)
            {
                if (!user.Items.ContainsKey(rule.ItemNameId))
                {
                    user.Items[rule.ItemNameId] = rule.MaxCount;
                }
                user.RegenIds[rule.ItemNameId] = NewRowId();
                user.RegenTimes[rule.ItemNameId] = now;
            }
            foreach (int characterInfoId in Settings.StartCharacterInfoIds)
            {
                user.Characters.Add(NewCharacter(characterInfoId, 1));
            }
            StoredCharacter creature = null;
            if (Settings.StartCreatureInfoId != 0)
            {
                creature = NewCharacter(Settings.StartCreatureInfoId, 1);
                user.Characters.Add(creature);
            }
            if (user.Characters.Count > 0)
            {
                user.UserCharacterId = user.Characters[0].CharacterId;
            }
            foreach (string battleId in Settings.BattleIds)
            {
                BattleLineup lineup = new BattleLineup();
                for (int i = 0; i < 3 && i < Settings.StartCharacterInfoIds.Count; ++i)
                {
                    lineup.Characters[i] = user.Characters[i].CharacterId;
                }
                lineup.Creature = creature == null ? 0 : creature.CharacterId;
                user.Lineups[battleId] = lineup;
            }
            user.Quests = InitialQuests();

            Users[user.UserId] = user;
            return user;
        }

        public StoredCharacter NewCharacter(int characterInfoId, int starLevel)
        {
            return new StoredCharacter
            {
                CharacterId = NewRowId(),
                CharacterInfoId = characterInfoId,
                StarLevel = starLevel,
                CharLevel = Settings.StartCharLevel,
            };
        }

        public static string WeekRevision()
        {
            string revision;
            WeekStartMs(out revision);
            return revision;
        }

        /// <summary>Zero progress for every quest of the schema (an empty "Daily" category, which the client reads unchecked, when no schema was set).</summary>
        public JsonObject InitialQuests()
        {
            JsonObject quests = new JsonObject();
            if (QuestSchema == null)
            {
                quests["Daily"] = new JsonObject();
                return quests;
            }
            foreach (KeyValuePair<string, JsonNode> category in QuestSchema)
            {
                JsonObject types = new JsonObject();
                JsonObject schemaTypes = category.Value as JsonObject;
                if (schemaTypes != null)
                {
                    foreach (KeyValuePair<string, JsonNode> type in schemaTypes)
                    {
                        int count = type.Value is JsonArray list ? list.Count : 0;
                        JsonArray status = new JsonArray();
                        JsonArray counts = new JsonArray();
                        for (int i = 0; i < count; ++i)
                        {
                            status.Add(0);
                            counts.Add(0);
                        }
                        types[type.Key] = new JsonObject { ["status"] = status, ["counts"] = counts };
                    }
                }
                quests[category.Key] = types;
            }
            return quests;
        }

        /// <summary>
        /// Brings the regen items up to date: one unit per RegenMinutes since the last one, up to the maximum.
        /// </summary>
        public void RefreshRegenItems(StoredUser user)
        {
            long now = NowMs();
            foreach (RegenRule rule in Settings.RegenItems)
            {
                if (!user.RegenIds.ContainsKey(rule.ItemNameId))
                {
                    user.RegenIds[rule.ItemNameId] = NewRowId();
                    user.RegenTimes[rule.ItemNameId] = now;
                }
                int count = user.GetItem(rule.ItemNameId);
                long periodMs = Math.Max(1, rule.RegenMinutes) * 60000L;
                if (count >= rule.MaxCount)
                {
                    user.RegenTimes[rule.ItemNameId] = now;
                    continue;
                }
                long since = now - user.RegenTimes[rule.ItemNameId];
                long gained = since / periodMs;
                if (gained <= 0)
                {
                    continue;
                }
                int newCount = (int)Math.Min(rule.MaxCount, count + gained);
                user.Items[rule.ItemNameId] = newCount;
                user.RegenTimes[rule.ItemNameId] = newCount >= rule.MaxCount ? now : user.RegenTimes[rule.ItemNameId] + gained * periodMs;
            }
        }

        /// <summary>
        /// Takes a price; false (and nothing taken) when the user has too little.
        /// </summary>
        public bool Pay(StoredUser user, string itemNameId, int price)
        {
            if (price <= 0)
            {
                return true;
            }
            int have = user.GetItem(itemNameId);
            if (have < price)
            {
                return false;
            }
            user.Items[itemNameId] = have - price;
            return true;
        }

        /// <summary>
        /// A soulstone or weapon option pair with a random type and a value in its range.
        /// </summary>
        public StoredOption RandomOption(string paramsRule, int starLevel)
        {
            int type = random.Next(1, Math.Max(2, Settings.WeaponOptionTypeCount + 1));
            return new StoredOption { Type = type, Value = RandomOptionValue(paramsRule, starLevel, type) };
        }

        /// <summary>
        /// A value within the range that the params rule (weapons_params or soulstones_params: per star
        /// level, each type's param_range in the type's order) gives the option type at the star level;
        /// a star level past the rule's takes its last.
        /// </summary>
        public double RandomOptionValue(string paramsRule, int starLevel, int type)
        {
            JsonArray starLevels = Json.Arr(Rules, paramsRule);
            JsonObject range = Json.Obj(starLevels[Math.Clamp(starLevel, 1, starLevels.Count) - 1][type], "param_range");
            double low = Json.F64(range, "base") ?? 0;
            return low + random.NextDouble() * ((Json.F64(range, "end") ?? 0) - low);
        }

        /// <summary>
        /// Gives one grant to the user and records it in the opened result.
        /// </summary>
        public void Give(StoredUser user, Grant grant, OpenedResult result)
        {
            switch (grant.TableType)
            {
                case "characters":
                {
                    StoredCharacter character = NewCharacter(grant.CharacterInfoId, Math.Max(1, grant.StarLevel));
                    user.Characters.Add(character);
                    result.AddOpened("characters", grant.ItemNameId, character.CharacterId, 1);
                    result.NewCharacters.Add(user.CharacterRow(character));
                    break;
                }
                case "weapons":
                {
                    StoredWeapon weapon = new StoredWeapon { WeaponId = NewRowId(), ItemNameId = grant.ItemNameId, StarLevel = Math.Max(1, grant.StarLevel) };
                    // As many options as the weapon_options rule gives the star level.
                    int optionCount = Json.I32(Json.Obj(Json.Obj(Rules, "weapons_weapon_options"), weapon.StarLevel.ToString(CultureInfo.InvariantCulture)), "OptionCount") ?? 0;
                    for (int i = 0; i < optionCount; ++i)
                    {
                        weapon.Options.Add(RandomOption("weapons_params", weapon.StarLevel));
                    }
                    user.Weapons.Add(weapon);
                    result.AddOpened("weapons", grant.ItemNameId, weapon.WeaponId, 1);
                    result.NewWeapons.Add(user.WeaponRow(weapon));
                    break;
                }
                case "soulstones":
                {
                    StoredSoulstone soulstone = new StoredSoulstone { SoulstoneId = NewRowId(), StarLevel = Math.Max(1, grant.StarLevel) };
                    soulstone.Options.Add(RandomOption("soulstones_params", soulstone.StarLevel));
                    user.Soulstones.Add(soulstone);
                    result.AddOpened("soulstones", grant.ItemNameId, soulstone.SoulstoneId, 1);
                    result.NewSoulstones.Add(user.SoulstoneRow(soulstone));
                    break;
                }
                case "lifetime_items":
                {
                    long end;
                    user.LifetimeItems.TryGetValue(grant.ItemNameId, out end);
                    user.LifetimeItems[grant.ItemNameId] = Math.Max(end, NowMs()) + grant.LifetimeHours * 3600000L;
                    result.AddOpened("lifetime_items", grant.ItemNameId, 0, 1);
                    result.LifetimeItemsChanged = true;
                    break;
                }
                default:
                {
                    user.Items[grant.ItemNameId] = user.GetItem(grant.ItemNameId) + grant.ItemCount;
                    result.AddOpened("items", grant.ItemNameId, 0, grant.ItemCount);
                    result.ItemsChanged = true;
                    break;
                }
            }
        }

        // ---- mail --------------------------------------------------------------------------

        public StoredMail SendMail(StoredUser to, ulong fromId, string fromName, string productId, List<Grant> items, string message)
        {
            StoredMail mail = new StoredMail
            {
                MailId = nextMailId++,
                FromId = fromId,
                FromName = fromName ?? string.Empty,
                CreatedMs = NowMs(),
                ProductId = productId,
                Message = message ?? string.Empty,
            };
            if (items != null)
            {
                mail.Items.AddRange(items);
            }
            to.Mails.Add(mail);
            return mail;
        }

        public JsonObject MailRow(StoredUser to, StoredMail mail)
        {
            JsonObject row = new JsonObject
            {
                ["mail_id"] = mail.MailId,
                ["from_id"] = mail.FromId,
                ["to_id"] = to.UserId,
                ["created_time"] = DateTimeOffset.FromUnixTimeMilliseconds(mail.CreatedMs).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["product_id"] = mail.ProductId,
                ["from_name"] = mail.FromName,
                ["mail_type"] = mail.MailType,
                ["message"] = mail.Message,
            };
            if (mail.ProductId == "ServerProduct")
            {
                JsonArray group = new JsonArray();
                foreach (Grant grant in mail.Items)
                {
                    group.Add(new JsonObject { ["item_name_id"] = grant.ItemNameId, ["item_count"] = grant.ItemCount });
                }
                row["extended_info"] = Json.ToUglyText(new JsonObject { ["product_items"] = new JsonArray(group) });
            }
            return row;
        }

        // ---- friends -----------------------------------------------------------------------

        public FriendshipRequest AddFriendshipRequest(ulong fromId, ulong toId)
        {
            FriendshipRequest request = new FriendshipRequest { FriendshipId = nextFriendshipId++, FromId = fromId, ToId = toId };
            FriendshipRequests.Add(request);
            return request;
        }

        public int RequestedFriendsCount(ulong userId)
        {
            return FriendshipRequests.FindAll(x => x.ToId == userId).Count;
        }

        public void MakeFriends(StoredUser a, StoredUser b)
        {
            long now = NowMs();
            a.Friends[b.UserId] = new StoredFriend { FriendId = b.UserId, SinceMs = now };
            b.Friends[a.UserId] = new StoredFriend { FriendId = a.UserId, SinceMs = now };
        }

        /// <summary>
        /// The friend list shape (friends_login_users, friends_represent_characters, friends_facebooks,
        /// friends, friends_users) for the given users, seen by the viewer.
        /// </summary>
        public JsonObject FriendsRepresent(StoredUser viewer, IEnumerable<StoredUser> users)
        {
            JsonArray loginUsers = new JsonArray();
            JsonArray characters = new JsonArray();
            JsonArray facebooks = new JsonArray();
            JsonArray friends = new JsonArray();
            JsonArray friendsUsers = new JsonArray();
            foreach (StoredUser user in users)
            {
                loginUsers.Add(new JsonObject { ["user_id"] = user.UserId, ["user_name"] = user.UserName });
                StoredCharacter represent = user.RepresentCharacter();
                if (represent != null)
                {
                    characters.Add(user.CharacterRow(represent));
                }
                facebooks.Add(new JsonObject { ["user_id"] = user.UserId, ["facebook_id"] = user.FacebookId });
                StoredFriend link;
                if (viewer != null && viewer.Friends.TryGetValue(user.UserId, out link))
                {
                    friends.Add(new JsonObject
                    {
                        ["user_id"] = viewer.UserId,
                        ["friend_id"] = user.UserId,
                        ["honor_sent_time"] = link.HonorSentMs,
                        ["honor_received"] = link.HonorReceived ? 1 : 0,
                    });
                }
                friendsUsers.Add(new JsonObject { ["user_id"] = user.UserId, ["login_time"] = user.LoginTimeMs, ["user_level"] = user.UserLevel });
            }
            return new JsonObject
            {
                ["friends_login_users"] = loginUsers,
                ["friends_represent_characters"] = characters,
                ["friends_facebooks"] = facebooks,
                ["friends"] = friends,
                ["friends_users"] = friendsUsers,
            };
        }

        /// <summary>
        /// A made-up opponent or partner (matching with nobody about): a user of its own that cannot log in.
        /// </summary>
        public StoredUser CreateFakeUser()
        {
            ulong number = nextUserId;
            StoredUser user = CreateUser("fake", "fake" + number.ToString(CultureInfo.InvariantCulture), string.Empty, "Player" + number.ToString(CultureInfo.InvariantCulture));
            return user;
        }
    }
}
