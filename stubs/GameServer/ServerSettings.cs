// Stand-in for the game's servers, written for this project: the stand-in's own settings. The
// real servers load these from their rule tables; here they are plain values that a test or the
// command line may change before or while the servers run.
using System.Collections.Generic;

namespace GameServer
{
    /// <summary>
    /// One thing a user can be given: a counted item, a new character, weapon or soulstone.
    /// </summary>
    public sealed class Grant
    {
        /// <summary>"items", "characters", "weapons", "soulstones" or "lifetime_items" ("products" only in MonthlyAttendanceRewards: a product mail).</summary>
        public string TableType = "items";
        public string ItemNameId = string.Empty;
        public int ItemCount = 1;
        public int CharacterInfoId;
        public int StarLevel = 1;
        /// <summary>For "lifetime_items": how long the item lasts from now (or from its current end, if later).</summary>
        public int LifetimeHours;

        public static Grant Item(string itemNameId, int count)
        {
            return new Grant { TableType = "items", ItemNameId = itemNameId, ItemCount = count };
        }
    }

    /// <summary>
    /// An item that comes back by itself over time, up to a maximum (the entry tickets).
    /// </summary>
    public sealed class RegenRule
    {
        public string ItemNameId;
        public int RegenMinutes = 10;
        public int MaxCount = 5;
    }

    /// <summary>
    /// A product /products/buy can sell: its price and what it gives, sent to the mail or opened at once.
    /// </summary>
    public sealed class ProductRule
    {
        public string PriceItem = "Item_Diamond";
        public int Price;
        public bool SendToMail;
        public List<Grant> Items = new List<Grant>();
    }

    /// <summary>
    /// A chapter as the level design's server rule gives it (rule_battles' Chapters and
    /// ScenarioStageIndices): its scenario, and for each difficulty the scenario-wide index of its
    /// first stage.
    /// </summary>
    public sealed class ScenarioChapter
    {
        public string ScenarioId;
        public Dictionary<string, int> FirstStageIndices = new Dictionary<string, int>();
    }

    public sealed class ServerSettings
    {
        /// <summary>The client version the maintenance server names and the logins require.</summary>
        public int VersionCode = 1;

        // Maintenance server state (/maintenance_break/get, changed by /maintenance_break/set).
        public bool MaintenanceBreak;
        public long MaintenanceEndMs;
        public List<string> AllowedIps = new List<string>();

        // Scheduled break announced by /regular_check/get (set by the game server's /maintenance_break/set).
        public bool ServerBreak;
        public long ServerBreakStartMs;
        public int ServerBreakDurationMin;

        /// <summary>The account the admin tools send as db_user_id / db_user_password (user_id / user_password on the maintenance server).</summary>
        public string AdminUserId = "admin";
        public string AdminPassword = "admin";

        // What a new user starts with (the characters as ServerRules.json's characters_defaults sets them).
        public List<int> StartCharacterInfoIds = new List<int> { 1, 2, 3 };
        public int StartCreatureInfoId;
        public int StartCharLevel = 1;
        public int StartUserLevel = 1;
        public Dictionary<string, int> StartItems = new Dictionary<string, int>
        {
            { "Item_Gold", 1000 },
            { "Item_Diamond", 100 },
            { "Item_Honor", 0 },
            { "Item_Ticket_Meat", 5 },
            { "Item_Ticket_Vs", 5 },
            { "Item_Ticket_Key", 5 },
            { "Item_PotionHp", 0 },
            { "Item_PotionSuperArmor", 0 },
            { "Item_PassiveArmor", 0 },
            { "Item_PassiveCooltime", 0 },
            { "Item_PassiveExp", 0 },
            { "Item_PassivePower", 0 },
        };
        /// <summary>Items that can be switched on for battle (one equipments column each).</summary>
        public List<string> EquipmentItems = new List<string>
        {
            "Item_PotionHp", "Item_PotionSuperArmor", "Item_PassiveArmor", "Item_PassiveCooltime", "Item_PassiveExp", "Item_PassivePower",
        };
        /// <summary>Items that last until a time (one lifetime_items column each, in ms).</summary>
        public List<string> LifetimeItems = new List<string> { "Item_Lifetime_Exp" };
        /// <summary>The socket skills (short ids, SkillTree_Socket_ less) the socket_skills row has a column for, level 0 until learnt.</summary>
        public List<string> SocketSkillIds = new List<string> { "Guard" };
        public List<RegenRule> RegenItems = new List<RegenRule>
        {
            new RegenRule { ItemNameId = "Item_Ticket_Meat" },
            new RegenRule { ItemNameId = "Item_Ticket_Vs" },
            new RegenRule { ItemNameId = "Item_Ticket_Key" },
        };
        /// <summary>The battle ids the client's battle_characters row has columns for.</summary>
        public List<string> BattleIds = new List<string> { "adventure_battle", "troop_battle", "infinite_battle", "raid_battle" };
        public int UserNameEditableCount = 1;
        /// <summary>False: a new user gets no name, whatever its login sends (the client then asks for a nickname).</summary>
        public bool NameNewUsers = true;
        public int StartMaxCharacters = 30;
        public int StartMaxWeapons = 30;
        public int StartMaxSoulstones = 30;

        // Slot expansion (/users/user/max_slots/expand).
        public int SlotExpandCount = 5;
        public int SlotExpandMax = 100;
        public string SlotExpandPriceItem = "Item_Diamond";
        public int SlotExpandPrice = 10;

        // Battle (/battle/start, /battle/end).
        public string BattleTicketItem = "Item_Ticket_Meat";
        public int BattleTicketCost = 1;
        /// <summary>What a battle may drop; /battle/start picks up to BattleDropSlots of them.</summary>
        public List<Grant> BattleDrops = new List<Grant> { Grant.Item("Item_Gold", 100), Grant.Item("Item_PotionHp", 1), new Grant { TableType = "soulstones", ItemNameId = "Item_Weapon_Soulstone" } };
        public int BattleDropSlots = 3;
        public int MonsterGoldMin = 50;
        public int MonsterGoldMax = 150;
        public int MonsterExp = 10;
        /// <summary>The heroes' exp of a battle ended while this lifetime item has not expired is multiplied by ExpBoostFactor (is_exp_up).</summary>
        public string ExpBoostItem = "Item_Lifetime_Exp";
        public int ExpBoostFactor = 2;
        /// <summary>
        /// The chapters of the battles that keep their clears (ServerUseClearedIndex), by
        /// "battle_id.chapter_id": a new user starts each scenario at cleared index -1, and a cleared
        /// stage raises it to that stage's index (cleared_index_&lt;scenario&gt; in the users row).
        /// </summary>
        public Dictionary<string, ScenarioChapter> ClearedIndexChapters = new Dictionary<string, ScenarioChapter>
        {
            { "adventure_battle.forest", new ScenarioChapter { ScenarioId = "forest", FirstStageIndices = { { "Normal", 0 } } } },
        };
        public int TroopBattleWinPoint = 10;
        /// <summary>What a won troop battle gives, as the client's level design lists it (troop_battle's stage, WonTeamPlayersRewards).</summary>
        public List<Grant> TroopBattleWinRewards = new List<Grant> { Grant.Item("Item_Gold", 100) };

        // Prices and rewards of the menus.
        public string GoldItem = "Item_Gold";
        public int ReinforcementPrice = 100;
        /// <summary>Honor (HonorItem) per star upgrade, as the client's rule_characters upgrade HonorCost.</summary>
        public int StarUpgradePrice = 10;
        public int MainSkillLevelUpPrice = 100;
        public int SocketSkillSetPrice = 0;
        public int RemodelingPrice = 10;
        public string RemodelingPriceItem = "Item_Diamond";
        /// <summary>Gold per option value draw, as the client's rule_weapons RemodelingValueCostGold (the option types cost RemodelingPrice).</summary>
        public int RemodelingValuePrice = 10;
        public int WeaponOptionTypeCount = 5;
        public int SoulstoneComposePrice = 100;
        public int WeaponSellGold = 100;
        public int SoulstoneSellGold = 50;
        public string CharacterSellItem = "Item_Honor";
        public int CharacterSellPrice = 10;
        public string HonorItem = "Item_Honor";
        public int HonorPerFriend = 10;
        public long HonorResendMs = 23L * 3600 * 1000;
        public int MaxFriends = 30;
        public long FriendRemoveAfterMs = 0;
        public List<Grant> FacebookShareReward = new List<Grant> { Grant.Item("Item_Diamond", 5) };
        public long FacebookShareIntervalMs = 24L * 3600 * 1000;
        /// <summary>The sender of the shop's mails (from_id 1, which the client's mail list shows as bought in the shop).</summary>
        public ulong ShopMailFromId = 1;
        /// <summary>The sender of the game's own mails (attendance, events, the admin tools' mails): a from_id under 5, which the client reads as the game's.</summary>
        public ulong GameMailFromId = 2;
        public string GameMailFromName = "the game";
        /// <summary>Day-by-day monthly attendance rewards (index 0 = first day), as ServerRules.json's events_monthly sets them; sent as mail.</summary>
        public List<Grant> MonthlyAttendanceRewards = new List<Grant>();

        /// <summary>Products by product id (the product prefab's name, Resources/Product).</summary>
        public Dictionary<string, ProductRule> Products = new Dictionary<string, ProductRule>
        {
            { "Product_Character", new ProductRule { Price = 30, Items = { new Grant { TableType = "characters", ItemNameId = "Item_Character_Knight", CharacterInfoId = 1 } } } },
            { "Product_Sword", new ProductRule { PriceItem = "Item_Gold", Price = 500, Items = { new Grant { TableType = "weapons", ItemNameId = "Item_Sword" } } } },
            { "Product_PotionHp", new ProductRule { PriceItem = "Item_Gold", Price = 100, SendToMail = true, Items = { Grant.Item("Item_PotionHp", 5) } } },
            { "Product_Gold", new ProductRule { Price = 10, Items = { Grant.Item("Item_Gold", 1000) } } },
            { "Product_ExpBoost", new ProductRule { PriceItem = "Item_Gold", Price = 300, Items = { new Grant { TableType = "lifetime_items", ItemNameId = "Item_Lifetime_Exp", LifetimeHours = 1 } } } },
            // Bought in the store (in-app), so it has no in-game price; the store's purchase sends it to the mail.
            { "Product_Diamond", new ProductRule { PriceItem = string.Empty, SendToMail = true, Items = { Grant.Item("Item_Diamond", 100) } } },
        };

        // Multiplay rooms.
        public int RoomCapacity = 2;
        /// <summary>A random matching room with one user gets a fake partner after this long (0 = never).</summary>
        public double FakePartnerAfterSeconds = 10;

        // Chat.
        public int ChatRoomCapacity = 50;
    }
}
