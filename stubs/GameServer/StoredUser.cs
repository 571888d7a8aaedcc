// Stand-in for the game's servers, written for this project: one user of the in-memory store and
// the database rows the client reads, printed in the shapes GameLogIn's Receive* methods parse.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed class StoredCharacter
    {
        public ulong CharacterId;
        public int CharacterInfoId;
        public int StarLevel = 1;
        public int CharLevel = 1;
        public int CharExp;
        public int PartPower;
        public int PartHealth;
        public ulong WeaponId;
        public int MainSkillLevel = 1;
        public string SocketSkillId = string.Empty;
        public int SocketSkillLevel;
        public int CharacterType;
    }

    public sealed class StoredOption
    {
        public int Type;
        public double Value;
    }

    public sealed class StoredWeapon
    {
        public ulong WeaponId;
        public string ItemNameId = string.Empty;
        public int StarLevel = 1;
        public ulong[] Sockets = new ulong[2];
        public List<StoredOption> Options = new List<StoredOption>();
    }

    public sealed class StoredSoulstone
    {
        public ulong SoulstoneId;
        public int StarLevel = 1;
        public List<StoredOption> Options = new List<StoredOption>();
    }

    public sealed class StoredMail
    {
        public ulong MailId;
        public ulong FromId;
        public string FromName = string.Empty;
        public long CreatedMs;
        /// <summary>A product prefab name, or "ServerProduct" with Items given by the server.</summary>
        public string ProductId = "ServerProduct";
        public int MailType;
        public string Message = string.Empty;
        public List<Grant> Items = new List<Grant>();
    }

    public sealed class StoredFriend
    {
        public ulong FriendId;
        public long SinceMs;
        public long HonorSentMs;
        public bool HonorReceived;
    }

    public sealed class BattleLineup
    {
        public ulong[] Characters = new ulong[3];
        public ulong Creature;
        public int Leader;
    }

    public sealed class BattleRuntime
    {
        public int GameKey;
        public long BeginMs;
        public string BattleId = string.Empty;
        public string ChapterId = string.Empty;
        public string Difficulty = string.Empty;
        public int StageIndexId;
        public int[] DropIndices = new int[6];
        public int MonsterGold;
        public int MonsterExp;
    }

    public sealed class StoredUser
    {
        // userdb: the account.
        public ulong UserId;
        /// <summary>"android", "ios", "custom" or "fake".</summary>
        public string AccountKind = string.Empty;
        public string AccountKey = string.Empty;
        public string Password = string.Empty;
        public string UserName = string.Empty;
        public int UserNameEditableCount;
        public int FrontLoginId;
        public int LoginId;
        public bool IsHackUser;

        // users: the profile.
        public string Lang = string.Empty;
        public ulong UserCharacterId;
        public int UserLevel = 1;
        public int UserExp;
        public Dictionary<string, int> ClearedIndex = new Dictionary<string, int>();
        public long LoginTimeMs;
        public int LoginCount;
        public double SoundVolume = 1.0;
        public int MaxCharacters;
        public int MaxWeapons;
        public int MaxSoulstones;
        public string MonthlyRevision = string.Empty;
        public int MonthlyDate;
        public int MonthlyDay;

        public List<StoredCharacter> Characters = new List<StoredCharacter>();
        public List<StoredWeapon> Weapons = new List<StoredWeapon>();
        public List<StoredSoulstone> Soulstones = new List<StoredSoulstone>();
        public Dictionary<string, int> Items = new Dictionary<string, int>();
        public Dictionary<string, int> Equipments = new Dictionary<string, int>();
        public Dictionary<string, long> LifetimeItems = new Dictionary<string, long>();
        public Dictionary<string, int> SocketSkills = new Dictionary<string, int>();
        public Dictionary<string, string> Storages = new Dictionary<string, string>();
        public Dictionary<string, BattleLineup> Lineups = new Dictionary<string, BattleLineup>();
        /// <summary>Regen item name → (regen_id, time the next unit started coming back, ms).</summary>
        public Dictionary<string, ulong> RegenIds = new Dictionary<string, ulong>();
        public Dictionary<string, long> RegenTimes = new Dictionary<string, long>();

        public string FacebookId = string.Empty;
        public long FacebookShareMs;
        public string GcmToken = string.Empty;

        public string TroopBattleRevision = string.Empty;
        public int TroopBattlePoint;
        public int TroopBattleTierIndex;
        public int TroopBattleWin;
        public int TroopBattleLose;
        public int TroopSuccessiveVictories;

        /// <summary>Quest state: category → type → {status[], counts[]}.</summary>
        public JsonObject Quests = new JsonObject();
        public List<StoredMail> Mails = new List<StoredMail>();
        public Dictionary<ulong, StoredFriend> Friends = new Dictionary<ulong, StoredFriend>();
        public HashSet<string> ReceivedEvents = new HashSet<string>();
        public Dictionary<int, BattleRuntime> Battles = new Dictionary<int, BattleRuntime>();

        public int GetItem(string itemNameId)
        {
            int count;
            return Items.TryGetValue(itemNameId, out count) ? count : 0;
        }

        public StoredCharacter FindCharacter(ulong characterId)
        {
            return Characters.Find(x => x.CharacterId == characterId);
        }

        public StoredWeapon FindWeapon(ulong weaponId)
        {
            return Weapons.Find(x => x.WeaponId == weaponId);
        }

        public StoredSoulstone FindSoulstone(ulong soulstoneId)
        {
            return Soulstones.Find(x => x.SoulstoneId == soulstoneId);
        }

        /// <summary>The character shown for this user to others: the chosen one, else the first.</summary>
        public StoredCharacter RepresentCharacter()
        {
            StoredCharacter character = FindCharacter(UserCharacterId);
            if (character == null && Characters.Count > 0)
            {
                character = Characters[0];
            }
            return character;
        }

        // ---- rows -------------------------------------------------------------------------

        public JsonObject LoginUserInfoRow()
        {
            return new JsonObject
            {
                ["user_id"] = UserId,
                ["user_name"] = UserName,
                ["user_name_editable_count"] = UserNameEditableCount,
                ["front_login_id"] = FrontLoginId,
            };
        }

        public JsonObject UsersRow()
        {
            JsonObject row = new JsonObject
            {
                ["lang"] = Lang,
                ["user_id"] = UserId,
                ["auto_play"] = 1,
                ["user_character_id"] = UserCharacterId,
                ["user_level"] = UserLevel,
            };
            foreach (KeyValuePair<string, int> cleared in ClearedIndex)
            {
                row["cleared_index_" + cleared.Key] = cleared.Value;
            }
            row["login_time"] = LoginTimeMs;
            row["login_count"] = LoginCount;
            row["sound_volume"] = SoundVolume;
            row["max_characters_count"] = MaxCharacters;
            row["max_weapons_count"] = MaxWeapons;
            row["max_soulstones_count"] = MaxSoulstones;
            row["monthly_attendance_rewarded_month_revision"] = MonthlyRevision;
            row["monthly_attendance_rewarded_date"] = MonthlyDate;
            row["monthly_attendance_rewarded_day"] = MonthlyDay;
            row["user_exp"] = UserExp;
            return row;
        }

        public JsonObject CharacterRow(StoredCharacter c)
        {
            return new JsonObject
            {
                ["character_id"] = c.CharacterId,
                ["user_id"] = UserId,
                ["character_info_id"] = c.CharacterInfoId,
                ["star_level"] = c.StarLevel,
                ["char_level"] = c.CharLevel,
                ["part_power"] = c.PartPower,
                ["part_health"] = c.PartHealth,
                ["weapon_id"] = c.WeaponId,
                ["main_skill_level"] = c.MainSkillLevel,
                ["socket_skill_id"] = c.SocketSkillId,
                ["socket_skill_level"] = c.SocketSkillLevel,
                ["character_type"] = c.CharacterType,
                ["char_exp"] = c.CharExp,
            };
        }

        public JsonArray CharactersArray()
        {
            JsonArray array = new JsonArray();
            foreach (StoredCharacter c in Characters)
            {
                array.Add(CharacterRow(c));
            }
            return array;
        }

        static void AddOptions(JsonObject row, List<StoredOption> options)
        {
            row["option_count"] = options.Count;
            for (int i = 0; i < options.Count; ++i)
            {
                row["t" + i.ToString(CultureInfo.InvariantCulture)] = options[i].Type;
                row["v" + i.ToString(CultureInfo.InvariantCulture)] = options[i].Value;
            }
        }

        public JsonObject WeaponRow(StoredWeapon w)
        {
            JsonObject row = new JsonObject
            {
                ["weapon_id"] = w.WeaponId,
                ["user_id"] = UserId,
                ["item_name_id"] = w.ItemNameId,
                ["star_level"] = w.StarLevel,
                ["socket0"] = w.Sockets[0],
                ["socket1"] = w.Sockets[1],
            };
            AddOptions(row, w.Options);
            return row;
        }

        public JsonArray WeaponsArray()
        {
            JsonArray array = new JsonArray();
            foreach (StoredWeapon w in Weapons)
            {
                array.Add(WeaponRow(w));
            }
            return array;
        }

        public JsonObject SoulstoneRow(StoredSoulstone s)
        {
            JsonObject row = new JsonObject
            {
                ["soulstone_id"] = s.SoulstoneId,
                ["user_id"] = UserId,
                ["star_level"] = s.StarLevel,
            };
            AddOptions(row, s.Options);
            return row;
        }

        public JsonArray SoulstonesArray()
        {
            JsonArray array = new JsonArray();
            foreach (StoredSoulstone s in Soulstones)
            {
                array.Add(SoulstoneRow(s));
            }
            return array;
        }

        JsonObject ColumnsRow<T>(Dictionary<string, T> columns)
        {
            JsonObject row = new JsonObject { ["user_id"] = UserId };
            foreach (KeyValuePair<string, T> column in columns)
            {
                row[column.Key] = JsonValue.Create(column.Value);
            }
            return row;
        }

        /// <summary>The items row, one column per item name (a one-row array, as the client reads it).</summary>
        public JsonArray ItemsArray()
        {
            return new JsonArray(ColumnsRow(Items));
        }

        public JsonArray EquipmentsArray()
        {
            return new JsonArray(ColumnsRow(Equipments));
        }

        public JsonArray LifetimeItemsArray()
        {
            return new JsonArray(ColumnsRow(LifetimeItems));
        }

        public JsonArray SocketSkillsArray()
        {
            return new JsonArray(ColumnsRow(SocketSkills));
        }

        public JsonArray StoragesArray()
        {
            return new JsonArray(ColumnsRow(Storages));
        }

        public JsonArray FacebookArray()
        {
            return new JsonArray(new JsonObject
            {
                ["user_id"] = UserId,
                ["facebook_id"] = FacebookId,
                ["facebook_share_time"] = FacebookShareMs,
            });
        }

        public JsonArray SettingsArray()
        {
            return new JsonArray(new JsonObject { ["user_id"] = UserId, ["gcm_token"] = GcmToken });
        }

        public JsonObject TroopBattleRow()
        {
            return new JsonObject
            {
                ["user_id"] = UserId,
                ["battle_revision"] = TroopBattleRevision,
                ["battle_point"] = TroopBattlePoint,
                ["battle_tier_index"] = TroopBattleTierIndex,
                ["battle_win"] = TroopBattleWin,
                ["battle_lose"] = TroopBattleLose,
                ["battle_rank_in_tier"] = 0,
                ["battle_user_count_in_tier"] = 0,
                ["successive_victories"] = TroopSuccessiveVictories,
            };
        }

        public JsonArray BattleCharactersArray()
        {
            JsonObject row = new JsonObject { ["user_id"] = UserId };
            foreach (KeyValuePair<string, BattleLineup> lineup in Lineups)
            {
                for (int i = 0; i < 3; ++i)
                {
                    row[lineup.Key + i.ToString(CultureInfo.InvariantCulture)] = lineup.Value.Characters[i];
                }
                row[lineup.Key + "_creature"] = lineup.Value.Creature;
                row[lineup.Key + "_leader"] = lineup.Value.Leader;
            }
            return new JsonArray(row);
        }

        public JsonArray RegenItemsArray()
        {
            JsonArray array = new JsonArray();
            foreach (KeyValuePair<string, ulong> regen in RegenIds)
            {
                array.Add(new JsonObject
                {
                    ["regen_id"] = regen.Value,
                    ["user_id"] = UserId,
                    ["item_name_id"] = regen.Key,
                    ["item_count"] = GetItem(regen.Key),
                    ["regen_time"] = RegenTimes[regen.Key],
                });
            }
            return array;
        }

        /// <summary>The quest section of the login and battle replies.</summary>
        public JsonObject QuestsSection(string dailyVersion)
        {
            return new JsonObject
            {
                ["user_quests"] = Json.ToUglyText(Quests),
                ["daily_version"] = dailyVersion,
            };
        }

        /// <summary>Another player as the battle, matching and visit replies carry it.</summary>
        public JsonObject BattleUser()
        {
            return new JsonObject
            {
                ["login_user_info"] = LoginUserInfoRow(),
                ["users"] = new JsonArray(UsersRow()),
                ["battle_characters"] = BattleCharactersArray(),
                ["characters"] = CharactersArray(),
                ["weapons"] = WeaponsArray(),
                ["soulstones"] = SoulstonesArray(),
                ["items"] = ItemsArray(),
                ["equipments"] = EquipmentsArray(),
                ["troop_battles"] = new JsonArray(TroopBattleRow()),
            };
        }
    }
}
