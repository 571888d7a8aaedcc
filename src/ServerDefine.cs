/// <summary>
/// Holds shared compile-time constants: server ids, character, weapon, battle, quest, mail and chat
/// limits, and string keys for battles, rooms and chat packets.
/// </summary>
public class ServerDefine
{
    // server ids
    public const int SERVER_APP_ID = 0;
    public const int SERVER_SHOP_ID = 1;
    public const int SERVER_FACEBOOK_ID = 2;
    public const int SERVER_EVENT_ID = 3;
    public const int SERVER_QUEST_ID = 4;
    /// <summary>
    /// One past the last server id, so it can size an array indexed by ids 0 to 4.
    /// </summary>
    public const int MAX_SERVER_ID_COUNT = 5;

    public const int MAX_SAME_CHARACTER_COUNT = 3;
    public const int MAX_SAME_MAIN_CHARACTER_COUNT = 1;

    public const int MAX_REGEN_SWORD_COUNT = 5;
    public const int REGEN_ITEM_POLLING_MINUTES = 10;

    public const int MAX_BATTLE_IN_CHARACTER_COUNT = 3;

    public const int FRIEND_HONOR_REGEN_INTERVAL_SEC = 82800; // 60 * 60 * 23 = 23 hours

    public const string SERVER_PRODUCT_ID = "ServerProduct";
    public const int MAX_STAGE_EARNING_GOLD = 3000;

    /// <summary>
    /// Member names equal the GAME_ID strings below, so ToString() on a member yields its string,
    /// and the values 0 to 3 follow the same order.
    /// </summary>
    public enum BATTLE_ID
    {
        adventure_battle = 0,
        troop_battle,
        infinite_battle,
        raid_battle,
    }

    /// <summary>
    /// Same order as BATTLE_ID, without the _battle suffix.
    /// </summary>
    public enum SHORT_BATTLE_ID
    {
        adventure,
        troop,
        infinite,
        raid,
    }
    public const string GAME_ID_ADVENTURE_BATTLE = "adventure_battle";
    public const string GAME_ID_TROOP_BATTLE = "troop_battle";
    public const string GAME_ID_INFINITE_BATTLE = "infinite_battle";
    public const string GAME_ID_RAID_BATTLE = "raid_battle";
    /// <summary>
    /// Equals the number of BATTLE_ID members.
    /// </summary>
    public const int BATTLE_ID_COUNT = 4;

    // use with textbox length in create account dialog
    public const int USER_NAME_MIN_COUNT = 3;
    public const int USER_NAME_TRIMMED_COUNT = 16;

    public const int MAX_CHARACTER_LEVEL = 100;
    public const int MAX_MATCHING_DIFF_LEVEL = 15;

    public const float TROOP_BATTLE_POINT = 0.5f;

    public const int FACEBOOK_SHARE_EVENT_INTERVAL_DAYS = 7;

    // attack_type string defines
    public const string MELEE_ATTACK_TYPE = "melee_attack";
    public const string RANGE_ATTACK_TYPE = "range_attack";

    // Mail type define
    public const int MAIL_TYPE_PRODUCT_FROM = 0;
    public const int MAIL_TYPE_PRODUCT_MESSAGE = 1;
    public const int MAIL_TYPE_MESSAGE = 2;

    // Quest
    public const int QUEST_STATE_UNCOMPLETED = 0;
    public const int QUEST_STATE_COMPLETED = 1;
    public const int QUEST_STATE_REWARDED = 2;

    public const string DAILY_QUEST_CATEGORY = "Daily";

    public const ulong REFRESH_DAILY_TIMEOUT_EXTRA_MS = 1000; // refresh daily quest and message

    public const int CHAR_LEVEL_PER_STAR = 10;
    public const int MAX_DB_QUERY_ROWS = 30;
    public const int COMPUTER_TEAM_ID_BASE = 0;
    public const int USER_TEAM_ID_BASE = 1000;
    public const int MAX_USER_FRIENDS_COUNT = 30;
    public const int MAX_WEAPON_OPTION_COUNT = 3;
    public const int MAX_WEAPON_SOCKET_COUNT = 2;
    public const int MAX_RUNTIM_REWARD_ITEM_COUNT = 6;
    public const int MAX_COMPOSING_SOULSTONE_COUNT = 4;
    public const float BASE_GRADE_POINT = 1.6f;
    public const float TOP_GRADE_POINT = 100.0f;
    public const float TOP_TEAM_ABILITY = 6000.0f;
    public const float TOP_BATTLE_POINT = 1800.0f;

    public const int CHARACTER_TYPE_CHARACTER = 0;
    public const int CHARACTER_TYPE_CREATURE = 1;
    // PVP Users
    public const float ALIVE_PACKET_INTERVAL_SEC = 2.0f;	// 2.0 sec

    /// <summary>
    /// Room id 0 means no room.
    /// </summary>
    public const int NOT_A_ROOM_ID = 0;

    public const string ROOM_TYPE_RANDOM_MATCHING_ROOMS = "random_matching_rooms";
    public const string ROOM_TYPE_RANDOM_MATCHED_ROOMS = "random_matched_rooms";
    public const string ROOM_TYPE_CHANNEL_MATCHING_ROOMS = "channel_matching_rooms";
    public const string ROOM_TYPE_PLAY_ROOMS = "play_rooms";

    public const string CHAT_PACKET_ID_CHAT = "chat_text";
    public const string CHAT_PACKET_ID_GOT_CHARACTER = "chat_got_character";
    public const string CHAT_PACKET_ID_GOT_WEAPON = "chat_got_weapon";
    public const string CHAT_PACKET_ID_LEAVED_ROOM = "chat_leaved_room";
    public const string CHAT_PACKET_ID_JOINED_ROOM = "chat_joined_room";
    public const string CHAT_PACKET_ID_EXISTED_ROOM_USERS = "chat_existed_room_users";

    public const int CHATTING_CHANNEL_STRING_MAX_LENGTH = 4;
    /// <summary>
    /// 9999 is the largest number that fits within the 4-character channel string limit above.
    /// </summary>
    public const int CHATTING_CHANNEL_NO_MAX = 9999;
}    
