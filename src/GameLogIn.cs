/*
 * Runs the client login sequence. A first request goes to a user-database login endpoint: custom
 * email and password, Android auto-login with an id token, or iOS auto-login with a Game Center
 * token. Its handler then sends a second request to /users/user/login, whose handler unpacks the
 * full player snapshot into the shared UserData and GameInfo. Both handlers are static
 * HttpToGameServer callbacks that find this component again through the packet's owner object.
 * LogInState becomes LOGGING when a request is built and ends as LOGIN_SUCCEEDED or LOGIN_FAILED
 * through OnCompleted. The static Receive* converters, which fill defaults for missing fields, are
 * also used by ReceiveBattleUser to build a separate UserData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameLogIn : MonoBehaviour
{
    string				IdToken = string.Empty;
    /// <summary>
    /// Public so other code can poll the login progress. It starts as LOGIN_NONE, the enum's zero
    /// value, until one of the LoginAs methods sets it to LOGGING.
    /// </summary>
    public LOGIN_STATE	LogInState;

    public enum LOGIN_STATE : int
    {
        LOGIN_NONE,
        LOGGING,
        LOGIN_SUCCEEDED,
        LOGIN_FAILED,
    }

	/// <summary>
	/// Empty until SetDeviceLanguage is called. HandlerGameUser passes it to DetermineLanauage,
	/// which uses it only when the server's user record has an empty lang, so it should be set
	/// before the game-user response arrives.
	/// </summary>
	string DeviceLanguage = string.Empty;
	
    /// <summary>
    /// Sends email_id, custom_password and new_version_code to /userdb/login/custom and returns at
    /// once. The reply is handled by HandlerUserDbCustomLogIn, and LogInState stays LOGGING until a
    /// handler calls OnCompleted.
    /// </summary>
    public void LoginAsCustum(string loginId, string loginPassword)
    {
        int			newVersion = VersionCode.GetNewVersionCode();

        // Set before the request is sent, so a poller sees LOGGING for the whole time the request
        // and the chained game-user request are in flight.
        LogInState = LOGIN_STATE.LOGGING;
        JSONObject jsonRoot = new JSONObject();
        {
            jsonRoot.AddField("email_id",           loginId);
            jsonRoot.AddField("custom_password",    loginPassword);
            jsonRoot.AddField("new_version_code",   newVersion);
        }

        // gameObject is the owner the static handler uses to find this component again. loginId
        // travels as the packet's ParamObject, which the handler casts back to string.
        HttpToGameServer.SendJsonPacketFromRoot(
            "/userdb/login/custom",
            jsonRoot,
            HandlerUserDbCustomLogIn,
            gameObject,
            loginId
            );
    }
	
	/// <summary>
	/// Same flow as LoginAsCustum, but it targets /userdb/login/custom_new and also sends loginId
	/// as user_name. It shares the same response handler, so a reply is processed identically.
	/// </summary>
	public void LoginAsCustomNew(string loginId, string loginPassword)
	{
		int			newVersion = VersionCode.GetNewVersionCode();

		LogInState = LOGIN_STATE.LOGGING;
		JSONObject jsonRoot = new JSONObject();
		{
			jsonRoot.AddField("email_id",           loginId);
			jsonRoot.AddField("custom_password",    loginPassword);
			jsonRoot.AddField("user_name",    		loginId);
			jsonRoot.AddField("new_version_code",   newVersion);
		}
		
		HttpToGameServer.SendJsonPacketFromRoot(
			"/userdb/login/custom_new",
			jsonRoot,
			HandlerUserDbCustomLogIn,
			gameObject,
			loginId
			);
	}

    /// <summary>
    /// Auto-login for Android. It sends the login id and id token, plus a user_name taken from the
    /// text before the first '@' of loginId. The reply goes to HandlerUserDbAutoLogIn with no
    /// packet parameter.
    /// </summary>
    public void LoginAsAutoOnAndroid (string loginId, string idToken)
	{
		int		newVersion = VersionCode.GetNewVersionCode();

		LogInState = LOGIN_STATE.LOGGING;

        JSONObject jsonRoot = new JSONObject();        
        {
            jsonRoot.AddField("email_id",			loginId);
            jsonRoot.AddField("id_token",	        idToken);
			jsonRoot.AddField("new_version_code",   newVersion);
        }
        // String.Split always returns at least one element, so the branch runs for any non-null
        // loginId. A loginId without '@' is sent whole as user_name, and one starting with '@'
        // gives an empty user_name.
        string[] split = loginId.Split('@');
        if (0 < split.Length)
        {
            jsonRoot.AddField("user_name", split[0]);
            HttpPacket packet = HttpToGameServer.SendJsonPacketFromRoot(
                "/userdb/login/android/auto",
                jsonRoot,
                HandlerUserDbAutoLogIn,
                gameObject,
                null);
        }
    }
    
    /// <summary>
    /// Auto-login for iOS. The reply goes to the same HandlerUserDbAutoLogIn as Android, so both
    /// auto-logins share the user_id check and the chained game-user request.
    /// </summary>
    public void LoginAsAutoOnIos (string gameCenterToken, string userName)
	{
        // gameCenterToken must be JSON text. It is parsed here so that it is nested under
        // game_center_token as a structured object instead of a quoted string.
        JSONObject jsonGameCenterToken = new JSONObject(gameCenterToken);
        int newVersion = VersionCode.GetNewVersionCode();
		LogInState = LOGIN_STATE.LOGGING;

        JSONObject jsonRoot = new JSONObject();
        {
            jsonRoot.AddField("game_center_token", jsonGameCenterToken);
            jsonRoot.AddField("new_version_code", newVersion);
            jsonRoot.AddField("user_name", userName);
        }
        HttpPacket packet = HttpToGameServer.SendJsonPacketFromRoot(
            "/userdb/login/ios/auto",
            jsonRoot,
            HandlerUserDbAutoLogIn,
            gameObject,
            null);
    }

    /// <summary>
    /// Only writes a fixed message through CDebug.Log.
    /// </summary>
    public static void OnDuplicatedUser()
    {
        CDebug.Log("Duplicated user");
    }

    /// <summary>
    /// Only writes a fixed message. HandlerUserDbCustomLogIn calls it after marking the login
    /// failed when the login query returns no rows.
    /// </summary>
    public static void OnUnmatchedUser()
    {
        CDebug.Log("Unmatched user");
    }

    /// <summary>
    /// Handles replies from both auto-login endpoints. The literal texts "error" and "param error"
    /// and an empty JSON result fail the login. Otherwise the first row becomes the shared
    /// DbLoginUserInfo, and a non-zero user_id triggers the game-user request.
    /// </summary>
    static void HandlerUserDbAutoLogIn(HttpPacket httpPacket)
	{
        // If the owner object or its GameLogIn component is gone, the handler returns without
        // calling OnCompleted, so LogInState stays LOGGING.
        if (httpPacket.OwnerObject == null)
        {
            return;
        }
		GameLogIn gameLogIn = httpPacket.OwnerObject.GetComponent<GameLogIn>();
        if (gameLogIn == null)
        {
            return;
        }

		WWW www = httpPacket.Www;
		CDebug.Log (www.text);

		// logging
		if(www.text == "error" || www.text == "param error")
		{
			// error log
			gameLogIn.OnCompleted(false);
			return;
		}
        
        // Any text other than the two error strings is parsed as JSON. A Count of 0 means no row
        // came back and is treated as failure.
        JSONObject jsonCustumLogIns = new JSONObject(www.text);
        if (jsonCustumLogIns.Count == 0)
        {
            gameLogIn.OnCompleted(false);
            return;
        }
        // The query result is reduced to one row object. Missing fields in that row default to 0
        // for user_id and front_login_id, "" for user_name and 0 for user_name_editable_count.
        JSONObject jsonLoginUserInfo = JsonQueryParser.ArrayToSingleObject(jsonCustumLogIns);
        DbLoginUserInfo dbLoginUserInfo = ReceiveLoginUserInfo(jsonLoginUserInfo);
        UserData userData = GameInfo.GetMyUserData();
        // Stored in the shared UserData before the next request is built. That request takes the
        // user id from GameInfo.GetMyUserId and front_login_id from this record.
        userData.DbLoginUserInfo = dbLoginUserInfo;
        
        // A user_id of 0 means no account was matched. No game-user request is sent then and
        // the login is marked as failed.
        if (userData.DbLoginUserInfo.user_id == 0)
        {
            gameLogIn.OnCompleted(false);
        }
        else
        {
            JSONObject jsonFromServer = new JSONObject();
            jsonFromServer.AddField("user_id", GameInfo.GetMyUserId());
            jsonFromServer.AddField("front_login_id", userData.DbLoginUserInfo.front_login_id);
            // Chains to HandlerGameUser and passes the same owner object, so that handler can find
            // this GameLogIn and finish the login.
            HttpPacket httpPacketForServer = HttpToGameServer.SendJsonPacketFromRoot(
                "/users/user/login",
                jsonFromServer,
                HandlerGameUser,
                httpPacket.OwnerObject,
                null);
        }
    }
    
    /// <summary>
    /// Handles replies from both custom login endpoints. It follows the same steps as the
    /// auto-login handler, with two differences: an empty result also calls OnUnmatchedUser, and
    /// any non-empty result goes on to the game-user request without a user_id check.
    /// </summary>
    static void HandlerUserDbCustomLogIn(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        string wwwText = www.text;

        if (httpPacket.OwnerObject == null)
        {
            return;
        }
        GameLogIn gameLogIn = httpPacket.OwnerObject.GetComponent<GameLogIn>();
        if (gameLogIn == null)
        {
            return;
        }
        // Both custom login senders pass loginId as the packet parameter, so this cast receives a
        // string.
        string userName = (string)httpPacket.ParamObject;


        CDebug.Log (www.text);

        // logging
        if(www.text == "error" || www.text == "param error")
        {
            // error log
            gameLogIn.OnCompleted(false);
            return;
        }
        JSONObject jsonCustumLogIns = new JSONObject(www.text);
        // Zero rows means no account matched the id and password. OnCompleted(false) runs first,
        // and the unmatched-user log follows.
        if (jsonCustumLogIns.Count == 0)
        {
            gameLogIn.OnCompleted(false);

            OnUnmatchedUser();
            return;
        }
        
        JSONObject jsonLoginUserInfo = JsonQueryParser.ArrayToSingleObject(jsonCustumLogIns);
        DbLoginUserInfo dbLoginUserInfo = ReceiveLoginUserInfo(jsonLoginUserInfo);
        UserData userData = GameInfo.GetMyUserData();
        userData.DbLoginUserInfo = dbLoginUserInfo;
        
        // From here on the flow matches the auto-login handler's non-zero branch. The record
        // stored just above supplies front_login_id, and the same owner object is passed along.
        JSONObject jsonFromServer = new JSONObject();
        jsonFromServer.AddField("user_id", GameInfo.GetMyUserId());
        jsonFromServer.AddField("front_login_id", userData.DbLoginUserInfo.front_login_id);
        HttpPacket httpPacketForServer = HttpToGameServer.SendJsonPacketFromRoot(
            "/users/user/login",
            jsonFromServer,
            HandlerGameUser,
            httpPacket.OwnerObject,
            null);
    }
    
    /// <summary>
    /// Only last_mail_id is read; it is 0 when absent.
    /// </summary>
    static public DbRevisions ReceiveRivisions(JSONObject jsonRevisions)
    {
        DbRevisions dbRevisions = new DbRevisions();
        jsonRevisions.GetField(ref dbRevisions.last_mail_id,          "last_mail_id",          0UL);
        return dbRevisions;
    }
    /// <summary>
    /// Copies the four login-row fields. Each field keeps its default when the key is missing, so
    /// an empty row yields user_id 0, which the auto-login handler treats as no account.
    /// </summary>
    static public DbLoginUserInfo ReceiveLoginUserInfo(JSONObject jsonLoginUserInfo)
    {
        DbLoginUserInfo dbLoginUserInfo = new DbLoginUserInfo();
        jsonLoginUserInfo.GetField(ref dbLoginUserInfo.user_id,                    "user_id",                    0UL);
        jsonLoginUserInfo.GetField(ref dbLoginUserInfo.user_name,                  "user_name",                  "");
        jsonLoginUserInfo.GetField(ref dbLoginUserInfo.user_name_editable_count,   "user_name_editable_count",   0);
        jsonLoginUserInfo.GetField(ref dbLoginUserInfo.front_login_id,             "front_login_id",             0);
        
        return dbLoginUserInfo;
    }

    /// <summary>
    /// Builds DbUserInfo from the single users row. user_level must be read before user_exp,
    /// because the stored experience is converted using the level.
    /// </summary>
    static public DbUserInfo ReceiveUserInfo(JSONObject jsonUserInfo)
    {
        DbUserInfo dbUserInfo = new DbUserInfo();
        
        jsonUserInfo.GetField(ref dbUserInfo.lang,                         "lang",                         "");
        jsonUserInfo.GetField(ref dbUserInfo.user_id,                      "user_id",                      0UL);
        jsonUserInfo.GetField(ref dbUserInfo.auto_play,                    "auto_play",                     0);
        // The value just read is replaced, so DbUserInfo.auto_play is 1 whatever the server sent.
        dbUserInfo.auto_play = 1;
        jsonUserInfo.GetField(ref dbUserInfo.user_character_id,            "user_character_id",            0UL);
        // A missing level defaults to 1, not 0, which also selects the level-1 entry when
        // experience is converted below.
        jsonUserInfo.GetField(ref dbUserInfo.user_level,                   "user_level",                   1);
        
        dbUserInfo.ClearedScenarioList.Clear();
        // keys and list are parallel, so list[i] is the value for keys[i]. Each key starting with
        // cleared_index_ becomes one ClearedScenario: the key cleared_index_s3 with value 5 gives
        // ScenarioId "s3" and ClearedIndex 5. Other keys are skipped.
        for (int i = 0; i < jsonUserInfo.keys.Count; ++i)
        {
            string key = jsonUserInfo.keys[i];
            if (key.IndexOf("cleared_index_") != 0)
            {
                continue;
            }
            DbUserInfo.ClearedScenario clearedScenario = new DbUserInfo.ClearedScenario();
            clearedScenario.ScenarioId      = key.Substring("cleared_index_".Length);
            clearedScenario.ClearedIndex    = jsonUserInfo.list[i].ToInt();
            dbUserInfo.ClearedScenarioList.Add(clearedScenario);
        }
        jsonUserInfo.GetField(ref dbUserInfo.login_time,                   "login_time",                   0UL);
        jsonUserInfo.GetField(ref dbUserInfo.login_count,                  "login_count",                  0);
        jsonUserInfo.GetField(ref dbUserInfo.sound_volume,                 "sound_volume",                 1.0f);
        
        jsonUserInfo.GetField(ref dbUserInfo.max_characters_count,         "max_characters_count",         0);
        jsonUserInfo.GetField(ref dbUserInfo.max_weapons_count,            "max_weapons_count",            0);
        jsonUserInfo.GetField(ref dbUserInfo.max_soulstones_count,         "max_soulstones_count",         0);
        
        jsonUserInfo.GetField(ref dbUserInfo.monthly_attendance_rewarded_month_revision, "monthly_attendance_rewarded_month_revision", "");
        jsonUserInfo.GetField(ref dbUserInfo.monthly_attendance_rewarded_date,           "monthly_attendance_rewarded_date",           0);
        jsonUserInfo.GetField(ref dbUserInfo.monthly_attendance_rewarded_day,            "monthly_attendance_rewarded_day",            0);
        
        // The server sends experience within the current level. It is stored as accumulated
        // experience: if LevelExperiences[3] is 200 and user_exp is 40, user_acc_exp becomes 240.
        int userExp = 0;
        jsonUserInfo.GetField(ref userExp,  "user_exp",  0);
        dbUserInfo.user_acc_exp = ConvertUserExpToUserAccExp(dbUserInfo.user_level, userExp);
        return dbUserInfo;
    }
    
    /// <summary>
    /// userLevel is used directly as an index into the rules' LevelExperiences table, so it must
    /// lie within that table. The table entry is added to userExp to give the accumulated value.
    /// </summary>
    static public int ConvertUserExpToUserAccExp(int userLevel, int userExp)
    {
        return Rules.GetRules().experiences_user_exps.LevelExperiences[userLevel] + userExp;
    }

    /// <summary>
    /// A flat copy of the troop battle row. Numeric fields default to 0 and battle_revision
    /// defaults to "".
    /// </summary>
    static public DbTroopBattleInfo ReceiveTroopBattleInfo(JSONObject jsonTroopBattleInfo)
    {
        DbTroopBattleInfo dbBattleInfo  = new DbTroopBattleInfo();
        jsonTroopBattleInfo.GetField(ref dbBattleInfo.user_id,                  "user_id",                      0UL);
        jsonTroopBattleInfo.GetField(ref dbBattleInfo.battle_revision,          "battle_revision",              "");
        jsonTroopBattleInfo.GetField(ref dbBattleInfo.battle_point,             "battle_point",                 0);
        jsonTroopBattleInfo.GetField(ref dbBattleInfo.battle_tier_index,        "battle_tier_index",            0);
        jsonTroopBattleInfo.GetField(ref dbBattleInfo.battle_win,               "battle_win",                   0);
        jsonTroopBattleInfo.GetField(ref dbBattleInfo.battle_lose,              "battle_lose",                  0);
        jsonTroopBattleInfo.GetField(ref dbBattleInfo.battle_rank_in_tier,      "battle_rank_in_tier",          0);
        jsonTroopBattleInfo.GetField(ref dbBattleInfo.battle_user_count_in_tier,"battle_user_count_in_tier",    0);
        jsonTroopBattleInfo.GetField(ref dbBattleInfo.successive_victories,     "successive_victories",         0);

        return dbBattleInfo;
    }

    /// <summary>
    /// Each key other than user_id is a socket's short name id, and its value is that socket's
    /// skill level. The skill tree name is derived from the same key, and
    /// ExtendClientRedundantFields runs after these fields are set. The user_id key is read with
    /// ToUlong and produces no skill entry.
    /// </summary>
    static public DbSocketSkills ReceiveSocketSkills(JSONObject jsonSocketSkills)
    {
        DbSocketSkills dbSocketSkills = new DbSocketSkills();

        for (int i = 0; i < jsonSocketSkills.keys.Count; ++i)
        {
            DbSocketSkills.DbSocketSkill dbSocketSkill = new DbSocketSkills.DbSocketSkill();
            string key          = jsonSocketSkills.keys[i];
            JSONObject jsonData = jsonSocketSkills.list[i];
            if (key == "user_id")
            {
                dbSocketSkills.user_id      = jsonData.ToUlong();
            }
            else
            {
                dbSocketSkill.ShortSocketNameId = key;
                dbSocketSkill.SkillLevel        = jsonData.ToInt();

                dbSocketSkill.SkillTreeName     = SkillTree.ToSkillTreeNameFromShortSocketNameId(jsonSocketSkills.keys[i]);
                dbSocketSkill.ExtendClientRedundantFields();

                dbSocketSkills.SocketSkills.Add(dbSocketSkill);
            }
        }

        return dbSocketSkills;
    }

    /// <summary>
    /// Returns null for null input. Otherwise it reads 4 battle ids times 3 slots of character ids,
    /// then one creature id and one leader index per battle id, using 0 for any missing key. The
    /// target arrays must be at least [4,3], 4 and 4 long.
    /// </summary>
    static public DbBattleCharacters ReceiveBattleCharacters(JSONObject jsonData)
    {
        if (jsonData == null)
        {
            return null;
        }

        DbBattleCharacters ret = new DbBattleCharacters();

        for (int i = 0; i < 4; ++i)
        {
            ServerDefine.BATTLE_ID BattleId = (ServerDefine.BATTLE_ID)i;
            for (int j = 0; j < 3; ++j)
            {
                // The key is the enum name followed by the slot number, so slot 2 of battle id 0
                // reads "<name of BATTLE_ID 0>2". If BATTLE_ID has no member for an index,
                // ToString yields the number itself, giving keys such as "32".
                string ParamName    = BattleId.ToString() + j;
                ulong value         = 0UL;
                jsonData.GetField(ref value, ParamName, 0UL);
                ret.battle_characters[i, j] = value;
            }
        }

        for (int k = 0; k < 4; ++k)
        {
            ServerDefine.BATTLE_ID BattleId = (ServerDefine.BATTLE_ID)k;
            string ParamName    = BattleId.ToString() + "_creature";
            ulong value         = 0UL;
            jsonData.GetField(ref value, ParamName, 0UL);
            ret.battle_creatures[k] = value;
        }

        for (int l = 0; l < 4; ++l)
        {
            ServerDefine.BATTLE_ID BattleId = (ServerDefine.BATTLE_ID)l;
            string ParamName    = BattleId.ToString() + "_leader";
            int value           = 0;
            jsonData.GetField(ref value, ParamName, 0);
            ret.battle_leaders[l] = value;
        }

        return ret;
    }
    
    /// <summary>
    /// Expects day and week objects under the event-timer section and copies event_ms (default 0)
    /// and revision (default "") from each.
    /// </summary>
    static public ServerTimer.EventTimersData ReceiveEventTimers(JSONObject jsonEventTimers)
    {
        JSONObject jsonDay          = jsonEventTimers.GetField("day");
        JSONObject jsonWeek         = jsonEventTimers.GetField("week");
        ServerTimer.EventTimersData eventTimersData = new ServerTimer.EventTimersData();
        jsonDay.GetField(ref eventTimersData.day.event_ms,         "event_ms",                    0UL);
        jsonDay.GetField(ref eventTimersData.day.revision,         "revision",                    "");
        jsonWeek.GetField(ref eventTimersData.week.event_ms,        "event_ms",                    0UL);
        jsonWeek.GetField(ref eventTimersData.week.revision,        "revision",                    "");
        return eventTimersData;
    }
    
    /// <summary>
    /// Handles the /users/user/login reply and fills the shared state in a fixed order. It first
    /// checks that all required sections are present, then that the single-row ones reduce to
    /// objects. Only after both checks does it write to the shared stores, and the final step is
    /// OnCompleted(true).
    /// </summary>
    static public void HandlerGameUser(HttpPacket httpPacket)
    {
        if (httpPacket.OwnerObject == null)
        {
            return;
        }
        // If the owner object, GameInfo or the GameLogIn component is missing, the handler returns
        // without calling OnCompleted and LogInState stays LOGGING.
        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null)
        {
            return;
        }
        GameLogIn    gameLogIn = httpPacket.OwnerObject.GetComponent<GameLogIn>();
        if (gameLogIn == null)
        {
            return;
        }
        
        string jsonText = httpPacket.Www.text;
        CDebug.Log(jsonText);

        // logging
        if(jsonText == "error" || jsonText == "param error")
        {
            // error log
            gameLogIn.OnCompleted(false);
            return;
        }

        // notices, quests, event_timers, battle_characters and soulstones are not in the required
        // set checked below. Every other section listed here must be present.
        JSONObject jsonRoot = new JSONObject(jsonText);
        JSONObject jsonProtection           = jsonRoot.GetField("protection");
        JSONObject jsonServerTimes          = jsonRoot.GetField("server_times");
        JSONObject jsonUsers                = jsonRoot.GetField("users");
        JSONObject jsonRevisions            = jsonRoot.GetField("revisions");
        JSONObject jsonCharacters           = jsonRoot.GetField("characters");
        JSONObject jsonBattleCharacters     = jsonRoot.GetField("battle_characters");
        JSONObject jsonItems                = jsonRoot.GetField("items");
        JSONObject jsonRegenItems           = jsonRoot.GetField("regen_items");
        JSONObject jsonEquipments           = jsonRoot.GetField("equipments");
        JSONObject jsonFacebook             = jsonRoot.GetField("facebook");
        JSONObject jsonNotices              = jsonRoot.GetField("notices");
        JSONObject jsonQuests               = jsonRoot.GetField("quests");
        JSONObject jsonEventTimers          = jsonRoot.GetField("event_timers");
        JSONObject jsonSettings             = jsonRoot.GetField("settings");
        JSONObject jsonWeapons              = jsonRoot.GetField("weapons");
        JSONObject jsonSoulstones           = jsonRoot.GetField("soulstones");
        JSONObject jsonTroopBattleInfo      = jsonRoot.GetField("troop_battles");
        JSONObject jsonSocketSkills         = jsonRoot.GetField("socket_skills");
        JSONObject jsonLifetimeItems        = jsonRoot.GetField("lifetime_items");
        JSONObject jsonServerStorage        = jsonRoot.GetField("storages_for_client");
        JSONObject jsonRequestedFriendsCount = jsonRoot.GetField("requested_friends_count");
        JSONObject jsonTopRankersRecorded   = jsonRoot.GetField("top_rankers_recorded");

        
        // A missing required section fails the login before this handler writes any shared state.
        // The DbLoginUserInfo stored by the first handler remains.
        if (jsonServerTimes == null || jsonProtection == null || jsonUsers == null || jsonRevisions == null ||
            jsonCharacters == null || jsonItems == null || jsonEquipments == null ||
            jsonFacebook == null || jsonSettings == null || jsonWeapons == null || jsonRegenItems == null || jsonTroopBattleInfo == null ||
            jsonSocketSkills == null || jsonLifetimeItems == null || jsonServerStorage == null || jsonRequestedFriendsCount == null ||
            jsonTopRankersRecorded == null)
        {
            gameLogIn.OnCompleted(false);
            return;
        }

        JSONObject jsonUserInfo      = JsonQueryParser.ArrayToSingleObject(jsonUsers);
        JSONObject jsonRevision      = JsonQueryParser.ArrayToSingleObject(jsonRevisions);
        JSONObject jsonItem          = JsonQueryParser.ArrayToSingleObject(jsonItems);
        JSONObject jsonEquipment     = JsonQueryParser.ArrayToSingleObject(jsonEquipments);
        JSONObject jsonFaceBook      = JsonQueryParser.ArrayToSingleObject(jsonFacebook);
        JSONObject jsonSetting       = JsonQueryParser.ArrayToSingleObject(jsonSettings);
        JSONObject jsonTroopBattle   = JsonQueryParser.ArrayToSingleObject(jsonTroopBattleInfo);
        JSONObject jsonSkills        = JsonQueryParser.ArrayToSingleObject(jsonSocketSkills);
        JSONObject jsonLifetimes     = JsonQueryParser.ArrayToSingleObject(jsonLifetimeItems);
        JSONObject jsonStorages      = JsonQueryParser.ArrayToSingleObject(jsonServerStorage);

        // Each of these sections must reduce to a single object. lifetime_items is not checked
        // here, so a null result from it reaches ReceiveDbLifetimeItems, which accepts null.
        if (jsonUserInfo == null || jsonRevision == null || jsonItem == null || jsonEquipment == null ||
            jsonSetting == null || jsonStorages == null || jsonFaceBook == null || jsonTroopBattle == null ||
            jsonSkills == null)
        {
            gameLogIn.OnCompleted(false);
            return;
        }

        // The server_times section goes to the event time checker before any user data is applied.
        AttackOnServerEventTimeChecker attackOnServerEventTimeChecker = AttackOnServerEventTimeChecker.GetAttackOnServerEventTimeChecker();
        attackOnServerEventTimeChecker.SetServerEventTimes(jsonServerTimes);

        // The protection section's login_id and packet_id are copied into GameInfo; each becomes 0
        // when absent.
        int toLoginId = 0;
        int toPacketId = 0;
        jsonProtection.GetField(ref toLoginId,  "login_id",     0);
        jsonProtection.GetField(ref toPacketId, "packet_id",    0);
        gameInfo.LoginId    = toLoginId;
        gameInfo.PacketId   = toPacketId;

        UserData userData = GameInfo.GetMyUserData();
        // The user record must be stored first, because its lang feeds DetermineLanauage. The
        // chosen GameInfo.Language is then applied to text meshes through MultiLanguage.
        userData.DbUserInfo = ReceiveUserInfo(jsonUserInfo);
        DetermineLanauage(gameLogIn.DeviceLanguage, userData.DbUserInfo.lang);
        MultiLanguage.SwitchTextMeshText ( gameInfo.Language );
        userData.DbRevisons = ReceiveRivisions(jsonRevision);
        userData.DbCharacterInfoList.DbCharacterInfos = ReceiveDbCharacterInfos(jsonCharacters);
        // battle_characters is reduced here rather than with the checked group. When it is missing
        // or yields null, ReceiveBattleCharacters returns null and DbBattleCharacters becomes
        // null.
        JSONObject jsonBattleCharacter      = JsonQueryParser.ArrayToSingleObject(jsonBattleCharacters);
        userData.DbBattleCharacters         = ReceiveBattleCharacters(jsonBattleCharacter);
        userData.DbItemInfoList.DbItemInfos = ReceiveItems(jsonItem);
        userData.DbRegenItems               = ReceiveRegenItems(jsonRegenItems);
        
        userData.DbEquipmentInfoList.DbEquipmentInfos   = ReceiveEquipments(jsonEquipment);
        userData.DbFacebook                             = ReceiveFacebook(jsonFaceBook);
        // DbFacebook must be assigned before this step. The time elapsed since facebook_share_time
        // is handed to the updater, and a missing share time counts as 0.
        AttackOnFacebookItemsUpdator attackOnFacebookItemsUpdator = AttackOnFacebookItemsUpdator.GetAttackOnFacebookItemsUpdator();
        float pastTime = ServerTimer.GetPastTime(userData.DbFacebook.facebook_share_time);
        attackOnFacebookItemsUpdator.InitSharedEventItemPastTime(pastTime);
        
        // Notices and quests are optional. When either is absent, the existing GameInfo.DbNotices
        // or quest manager state is left as it was.
        if (jsonNotices != null)
        {
            gameInfo.DbNotices = jsonNotices.Copy();
        }
        

        if (jsonQuests != null)
        {
            AttackOnQuestManager attackOnQuestManager = AttackOnQuestManager.GetAttackOnQuestManager();
            attackOnQuestManager.AssignServerQuests(jsonQuests);
        }


        userData.DbSetting                              = ReceiveSetting(jsonSetting);
        userData.DbWeaponList.DbWeapons                 = ReceiveDbWeapons(jsonWeapons);
        // soulstones is not required. ReceiveDbSoulstones gets the raw section, which may be null.
        userData.DbSoulstoneList.DbSoulstones           = ReceiveDbSoulstones(jsonSoulstones);
        userData.DbTroopBattleInfo                      = ReceiveTroopBattleInfo(jsonTroopBattle);
        userData.DbSocketSkills                         = ReceiveSocketSkills(jsonSkills);
        userData.DbLifetimeItemList.DbLifetimeItems     = ReceiveDbLifetimeItems(jsonLifetimes);

        if (jsonStorages != null)
        {
            ServerStorageForClient serverStorageForClient = ServerStorageForClient.GetServerStorageForClient();
            serverStorageForClient.ReceiveServerStorage(jsonStorages);
        }

        if (jsonRequestedFriendsCount != null)
        {
            AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
            // requested_friends_count is read as a single integer, not as a row.
            attackOnFriends.SetRequestedFriendsCount(jsonRequestedFriendsCount.ToInt());
        }

        if (jsonTopRankersRecorded != null)
        {
            AttackOnLoginData attackOnLoginData = AttackOnLoginData.GetAttackOnLoginData();
            attackOnLoginData.SetTopRankersRecorded(jsonTopRankersRecorded);
        }
        

        // monthly_attendance_rewarded_login is read from the top level of the reply, not from the
        // users row, and defaults to false. It is applied to the DbUserInfo created above.
        bool monthly_attendance_rewarded_login  = false;
        string monthly_attendance_rewarded_month_revision   = string.Empty;
        jsonRoot.GetField(ref monthly_attendance_rewarded_login, "monthly_attendance_rewarded_login", false);
        if (userData.DbUserInfo != null)
        {
            userData.DbUserInfo.set_monthly_attendance_rewarded_login(monthly_attendance_rewarded_login);
        }

        // Reached only after every section has been applied, so GameIsLogIn is true only once the
        // whole snapshot is in place.
        gameLogIn.OnCompleted(true);
    }

    /// <summary>
    /// Reads the Facebook row; facebook_id defaults to an empty string and facebook_share_time to
    /// 0.
    /// </summary>
    static public DbFacebook ReceiveFacebook(JSONObject jsonFacebook)
    {
        DbFacebook dbFacebook = new DbFacebook();
        dbFacebook.facebook_id = string.Empty;
        jsonFacebook.GetField(ref dbFacebook.facebook_id,           "facebook_id",          string.Empty);
        jsonFacebook.GetField(ref dbFacebook.facebook_share_time,   "facebook_share_time",  0UL);
        
        return dbFacebook;
    }
    
    /// <summary>
    /// Only gcm_token is read from the settings row, defaulting to an empty string.
    /// </summary>
    static public DbSetting ReceiveSetting(JSONObject jsonSetting)
    {
        DbSetting dbSetting = new DbSetting();
        dbSetting.gcm_token = string.Empty;
        jsonSetting.GetField(ref dbSetting.gcm_token,   "gcm_token",    string.Empty);
        return dbSetting;
    }
    
    /// <summary>
    /// Updates one item's count in the shared item list through SetItemCount.
    /// </summary>
    static public void ReceiveSingleCountItem (string itemNameId, int itemCount)
    {
        UserData userData = GameInfo.GetMyUserData();
        userData.DbItemInfoList.SetItemCount(itemNameId, itemCount);
    }
    
    /// <summary>
    /// Null input returns null, but an object without keys returns an empty list. Every key other
    /// than user_id is an item name whose value is its count: an object with user_id 7 and potion 3
    /// yields one DbItemInfo, potion with count 3.
    /// </summary>
    static public List<DbItemInfo> ReceiveItems(JSONObject jsonItems)
    {
        if (jsonItems == null)
        {
            return null;
        }
        List<DbItemInfo>   dbItemInfos = new List<DbItemInfo>();

        JSONObject jsonResult = jsonItems;
        if (jsonResult == null || jsonResult.keys == null)
        {
            return dbItemInfos;
        }
        for(int i = 0; i < jsonResult.keys.Count; i++)
        {
            if(jsonResult.keys[i] == "user_id")
            {
                continue;
            }
            DbItemInfo dbItemInfo = new DbItemInfo();
            dbItemInfo.item_name_id = jsonResult.keys[i];
            jsonResult.GetField(ref dbItemInfo.item_count, jsonResult.keys[i], 0);
            if(dbItemInfo.item_name_id != null)
            {
                dbItemInfos.Add(dbItemInfo);
            }
        }
        return dbItemInfos;
    }
    
    /// <summary>
    /// Returns null when the section is missing or not a JSON array. Each array element is one
    /// regen row, and missing fields default to 0 or an empty string.
    /// </summary>
    static public DbRegenItems ReceiveRegenItems(JSONObject jsonRegenItems)
    {
        if (jsonRegenItems == null)
        {
            return null;
        }
        if (jsonRegenItems.IsArray == false)
        {
            return null;
        }

        DbRegenItems dbRegenItems = new DbRegenItems();
        for (int i = 0; i < jsonRegenItems.list.Count; ++i)
        {
            JSONObject jsonRegenItem = jsonRegenItems.list[i];

            DbRegenItems.DbRegenItem dbRegenItem = new DbRegenItems.DbRegenItem();

            jsonRegenItem.GetField(ref dbRegenItem.regen_id,        "regen_id",         0UL);
            jsonRegenItem.GetField(ref dbRegenItem.user_id,         "user_id",          0UL);
            jsonRegenItem.GetField(ref dbRegenItem.item_name_id,    "item_name_id",     string.Empty);
            jsonRegenItem.GetField(ref dbRegenItem.item_count,      "item_count",       0);
            jsonRegenItem.GetField(ref dbRegenItem.regen_time,      "regen_time",       0UL);

            dbRegenItems.RegenItems.Add(dbRegenItem);
        }
        return dbRegenItems;
    }
    
    /// <summary>
    /// Unlike ReceiveItems, null input returns an empty list. Each key other than user_id is an
    /// item name, and is_equip is true only when its value is exactly 1, so 0, 2 or a missing value
    /// all give false.
    /// </summary>
    static public List<DbEquipmentInfo> ReceiveEquipments(JSONObject jsonEquipments)
    {
        List<DbEquipmentInfo>   dbEquipmentInfos    = new List<DbEquipmentInfo>();
        JSONObject jsonResult = jsonEquipments;
        if (jsonResult == null || jsonResult.keys == null)
        {
            return dbEquipmentInfos;
        }

        for(int i = 0; i < jsonResult.keys.Count; i++)
        {
            if(jsonResult.keys[i] == "user_id")
            {
                continue;
            }
            string itemNameId   = jsonResult.keys[i];
            int tempIsEquip     = 0;
            jsonResult.GetField(ref tempIsEquip, itemNameId, 0);
            DbEquipmentInfo dbEquipmentInfo = new DbEquipmentInfo();
            dbEquipmentInfo.item_name_id    = itemNameId;
            dbEquipmentInfo.is_equip        = (tempIsEquip == 1) ? true : false;
            dbEquipmentInfos.Add(dbEquipmentInfo);
        }
        return dbEquipmentInfos;
    }
    
    /// <summary>
    /// Each element from SplitToArray becomes one DbCharacterInfo. When no characters come back,
    /// null is returned instead of an empty list, so callers must allow a null DbCharacterInfos.
    /// </summary>
    static public List<DbCharacterInfo> ReceiveDbCharacterInfos(JSONObject jsonQueryResult)
    {
        List<DbCharacterInfo> dbCharacterInfos = new List<DbCharacterInfo>();
        List<JSONObject> jsonCharacterInfos = JsonQueryParser.SplitToArray(jsonQueryResult);
        for (int i = 0; i < jsonCharacterInfos.Count; ++i)
        {
            JSONObject jsonCharacter = jsonCharacterInfos[i];
            DbCharacterInfo dbCharacterInfo = ReceiveDbCharacterInfo(jsonCharacter);
            dbCharacterInfos.Add(dbCharacterInfo);
        }
        if (dbCharacterInfos.Count == 0)
        {
            return null;
        }
        else
        {
            return dbCharacterInfos;
        }
    }
    
    /// <summary>
    /// Returns null only when SplitToArray returns null. An empty split gives an empty list, unlike
    /// ReceiveDbCharacterInfos.
    /// </summary>
    static public List<DbWeapon> ReceiveDbWeapons(JSONObject jsonQueryResult)
    {
        List<DbWeapon> DbWeapons = new List<DbWeapon>();
        List<JSONObject> jsonWeapons = JsonQueryParser.SplitToArray(jsonQueryResult);
        if (jsonWeapons == null)
        {
            return null;
        }

        for (int i = 0; i < jsonWeapons.Count; ++i)
        {
            JSONObject jsonWeapon   = jsonWeapons[i];
            DbWeapon dbWeapon       = ReceiveDbWeapon(jsonWeapon);
            DbWeapons.Add(dbWeapon);
        }
        
        return DbWeapons;
    }
    
    /// <summary>
    /// Weapon options are stored as flat keys t0/v0, t1/v1 and so on, up to option_count. For
    /// example, option_count 2 reads t0, v0, t1 and v1. A missing option key gives type 0 or value
    /// 0, and sockets must hold at least two entries.
    /// </summary>
    static public DbWeapon ReceiveDbWeapon(JSONObject jsonWeapon)
    {
        DbWeapon dbWeapon = new DbWeapon();
        int optionCount = 0;

        jsonWeapon.GetField(ref dbWeapon.weapon_id,         "weapon_id",      0UL);
        jsonWeapon.GetField(ref dbWeapon.item_name_id,      "item_name_id",   string.Empty);
        jsonWeapon.GetField(ref dbWeapon.star_level,        "star_level",     0);
        jsonWeapon.GetField(ref optionCount,                "option_count",   0);
        jsonWeapon.GetField(ref dbWeapon.sockets[0],        "socket0",        0UL);
        jsonWeapon.GetField(ref dbWeapon.sockets[1],        "socket1",        0UL);
        for (int i = 0; i < optionCount; ++i)
        {
            WeaponInfo.WeaponState WeaponParam = new WeaponInfo.WeaponState();
            int type = 0;
            
            jsonWeapon.GetField(ref type,           "t" + i,  0);
            jsonWeapon.GetField(ref WeaponParam.Value,    "v" + i,  0.0f);

            WeaponParam.Type = (WEAPON_STATE_TYPE)type;

            dbWeapon.WeaponParams.Add(WeaponParam);
        }

        // Called only after every server field and option has been set.
        dbWeapon.ExtendClientRedundantFields();

        return dbWeapon;
    }

    /// <summary>
    /// Same null and empty behavior as ReceiveDbWeapons: null only when SplitToArray returns null.
    /// </summary>
    static public List<DbSoulstone> ReceiveDbSoulstones(JSONObject jsonQueryResult)
    {
        List<DbSoulstone> DbSoulstones = new List<DbSoulstone>();
        List<JSONObject> jsonSoulstones = JsonQueryParser.SplitToArray(jsonQueryResult);
        if (jsonSoulstones == null)
        {
            return null;
        }

        for (int i = 0; i < jsonSoulstones.Count; ++i)
        {
            JSONObject jsonSoulstone    = jsonSoulstones[i];
            DbSoulstone dbSoulstone     = ReceiveDbSoulstone(jsonSoulstone);
            DbSoulstones.Add(dbSoulstone);
        }

        return DbSoulstones;
    }

    /// <summary>
    /// Uses the same t&lt;i&gt;/v&lt;i&gt; option layout as weapons, driven by option_count. It has
    /// no sockets and does not call ExtendClientRedundantFields.
    /// </summary>
    static public DbSoulstone ReceiveDbSoulstone(JSONObject jsonSoulstone)
    {
        DbSoulstone dbSoulstone = new DbSoulstone();
        int optionCount = 0;

        jsonSoulstone.GetField(ref dbSoulstone.soulstone_id,    "soulstone_id", 0UL);
        jsonSoulstone.GetField(ref dbSoulstone.star_level,      "star_level",   0);
        jsonSoulstone.GetField(ref optionCount,                 "option_count", 0);

        for (int i = 0; i < optionCount; ++i)
        {
            WeaponInfo.WeaponState SoulstoneParam = new WeaponInfo.WeaponState();
            int type = 0;

            jsonSoulstone.GetField(ref type,                    "t" + i,  0);
            jsonSoulstone.GetField(ref SoulstoneParam.Value,    "v" + i,  0.0f);

            SoulstoneParam.Type = (WEAPON_STATE_TYPE)type;

            dbSoulstone.SoulstoneParams.Add(SoulstoneParam);
        }

        return dbSoulstone;
    }

    /// <summary>
    /// Null input or missing keys give an empty list. Every key other than user_id is an item name
    /// whose value is its lifetime as an unsigned 64-bit number, defaulting to 0.
    /// </summary>
    static public List<DbLifetimeItem> ReceiveDbLifetimeItems(JSONObject jsonLifetimeItems)
    {
        List<DbLifetimeItem> dbLifetimeItems = new List<DbLifetimeItem>();
        JSONObject jsonResult = jsonLifetimeItems;
        if (jsonResult == null || jsonResult.keys == null)
        {
            return dbLifetimeItems;
        }
        for(int i = 0; i < jsonResult.keys.Count; i++)
        {
            if (jsonResult.keys[i] == "user_id")
            {
                continue;
            }

            DbLifetimeItem dbLifetimeItem = new DbLifetimeItem();
            dbLifetimeItem.item_name_id = jsonResult.keys[i];
            jsonResult.GetField(ref dbLifetimeItem.lifetime, jsonResult.keys[i], 0UL);
            if (dbLifetimeItem.item_name_id != null)
            {
                dbLifetimeItems.Add(dbLifetimeItem);
            }
        }

        return dbLifetimeItems;
    }

    /// <summary>
    /// Copies one character row. Missing part_power and part_health default to -1, while star_level
    /// and main_skill_level default to 1.
    /// </summary>
    static public DbCharacterInfo ReceiveDbCharacterInfo(JSONObject jsonCharacter)
    {
        DbCharacterInfo dbCharacterInfo = new DbCharacterInfo();
        jsonCharacter.GetField(ref dbCharacterInfo.character_id,        "character_id",       0UL);
        jsonCharacter.GetField(ref dbCharacterInfo.user_id,             "user_id",            0UL);
        jsonCharacter.GetField(ref dbCharacterInfo.character_info_id,   "character_info_id",  0);
        jsonCharacter.GetField(ref dbCharacterInfo.star_level,          "star_level",         1);        
        jsonCharacter.GetField(ref dbCharacterInfo.char_level,          "char_level",         0);
        jsonCharacter.GetField(ref dbCharacterInfo.part_levels[0],      "part_power",         -1);
        jsonCharacter.GetField(ref dbCharacterInfo.part_levels[1],      "part_health",        -1);
        jsonCharacter.GetField(ref dbCharacterInfo.weapon_id,           "weapon_id",          0UL);
        jsonCharacter.GetField(ref dbCharacterInfo.main_skill_level,    "main_skill_level",   1);
        
        jsonCharacter.GetField(ref dbCharacterInfo.socket_skill_id,              "socket_skill_id",                    string.Empty);
        jsonCharacter.GetField(ref dbCharacterInfo.socket_skill_level,           "socket_skill_level",                 0);
        jsonCharacter.GetField(ref dbCharacterInfo.character_type,               "character_type",                     0);
        
        int char_exp = 0;
        jsonCharacter.GetField(ref char_exp,                            "char_exp",           0);
        // char_level indexes the rules' character experience table directly, so it must lie within
        // that table. If LevelExperiences[4] is 500 and char_exp is 20, char_acc_exp is 520.
        dbCharacterInfo.char_acc_exp = Rules.GetRules().experiences_char_exps.LevelExperiences[dbCharacterInfo.char_level] + char_exp;

        // Runs after all server fields and char_acc_exp are set.
        dbCharacterInfo.ExtendClientRedundantFields();

        return dbCharacterInfo;
    }
    
    /// <summary>
    /// Builds a new UserData for a player from a battle payload, without touching the shared user
    /// data or GameInfo. Returns null when login_user_info, users or characters is missing.
    /// </summary>
    static public UserData ReceiveBattleUser(JSONObject jsonBattleUser)
    {
        UserData userData           = new UserData();
        
        JSONObject jsonLoginUserInfo        = jsonBattleUser.GetField("login_user_info");
        JSONObject jsonUsers                = jsonBattleUser.GetField("users");
        JSONObject jsonBattleCharacters     = jsonBattleUser.GetField("battle_characters");
        JSONObject jsonCharacters           = jsonBattleUser.GetField("characters");
        
        JSONObject jsonWeapons              = jsonBattleUser.GetField("weapons");
        JSONObject jsonSoulstones           = jsonBattleUser.GetField("soulstones");
        JSONObject jsonItems                = jsonBattleUser.GetField("items");
        JSONObject jsonEquipments           = jsonBattleUser.GetField("equipments");
        JSONObject jsonTroopBattleInfo      = jsonBattleUser.GetField("troop_battles");

        if (jsonLoginUserInfo == null || jsonUsers == null || jsonCharacters == null)
        {
            return null;
        }

        JSONObject jsonItem = null;
        JSONObject jsonEquipment = null;
        JSONObject jsonBattleCharacter = null;
        JSONObject jsonTroopBattleInfoList = null;

        // items and troop_battles are optional, and their receivers run only when present. weapons
        // and soulstones are passed as they are, possibly null.
        JSONObject jsonUserInfo     = JsonQueryParser.ArrayToSingleObject(jsonUsers);
        if (jsonItems != null)
        {
            jsonItem                = JsonQueryParser.ArrayToSingleObject(jsonItems);
        }
        if (jsonEquipments != null)
        {
            jsonEquipment           = JsonQueryParser.ArrayToSingleObject(jsonEquipments);
        }
        if (jsonBattleCharacters != null)
        {
            jsonBattleCharacter     = JsonQueryParser.ArrayToSingleObject(jsonBattleCharacters);
        }
        if (jsonTroopBattleInfo != null)
        {
            jsonTroopBattleInfoList = JsonQueryParser.ArrayToSingleObject(jsonTroopBattleInfo);
        }
        
        // Because the equipment and battle-character rows must reduce to objects, equipments and
        // battle_characters are required in practice, even though their initial null checks only
        // guard the reduction.
        if (jsonUserInfo == null || jsonEquipment == null || jsonBattleCharacter == null)
        {
            return null;
        }

        // login_user_info is read directly as an object, not reduced from an array like the other
        // sections.
        userData.DbLoginUserInfo                        = ReceiveLoginUserInfo(jsonLoginUserInfo);
        userData.DbUserInfo                             = ReceiveUserInfo(jsonUserInfo);
        userData.DbCharacterInfoList.DbCharacterInfos   = ReceiveDbCharacterInfos(jsonCharacters);
        userData.DbBattleCharacters                     = ReceiveBattleCharacters(jsonBattleCharacter);
        if (jsonItem != null)
        {
            userData.DbItemInfoList.DbItemInfos = ReceiveItems(jsonItem);
        }
        userData.DbEquipmentInfoList.DbEquipmentInfos   = ReceiveEquipments(jsonEquipment);
        userData.DbWeaponList.DbWeapons                 = ReceiveDbWeapons(jsonWeapons);
        userData.DbSoulstoneList.DbSoulstones           = ReceiveDbSoulstones(jsonSoulstones);
        if (jsonTroopBattleInfoList != null)
        {
            userData.DbTroopBattleInfo                  = ReceiveTroopBattleInfo(jsonTroopBattleInfoList);
        }
        
        return userData;
    }
        
    // -------------------------------------------------------------
    private void HideConnectingDisplay ()
    {
        // Transform.Find looks up children of this object by name. Either text object that is
        // missing is skipped, and each one found is deactivated.
        Transform connectingText = transform.Find( "ConnectingText" );
        if (connectingText != null)
        {
            connectingText.gameObject.SetActive( false );
        }
        
        Transform connectingCountText = transform.Find( "ConnectingCountText" );
        if (connectingCountText != null)
        {
            connectingCountText.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// The only place LogInState reaches a final state. GameInfo.GameIsLogIn is set to the same
    /// result, so a failure also clears any earlier logged-in flag.
    /// </summary>
    void OnCompleted(bool succeeded)
    {
        if (succeeded)
        {
            LogInState = LOGIN_STATE.LOGIN_SUCCEEDED;
        }
        else
        {
            LogInState = LOGIN_STATE.LOGIN_FAILED;
        }
        GameInfo.GameIsLogIn    = succeeded;
    }

    /// <summary>
    /// Stores the fallback language used by DetermineLanauage. It must be set before the game-user
    /// reply is handled to take effect.
    /// </summary>
    public void SetDeviceLanguage(string language)
    {
        DeviceLanguage = language;
    }
	
	/// <summary>
	/// Uses the server's language unless it is an empty string, in which case the device language
	/// is used. If the chosen language is not supported, "kor" is used. For example, an empty
	/// server lang with an unsupported device language ends as "kor". The result is written to
	/// GameInfo.Language.
	/// </summary>
	static private void DetermineLanauage(string deviceLanguage, string userInfoLanguage)
	{
        string language = userInfoLanguage;
		if (language == string.Empty)
		{
            language = deviceLanguage;
        }

        if (!GameInfo.IsSupportingLanguage(language))
        {
            language = "kor";
        }

        GameInfo gameInfo = GameInfo.GetGameInfo();
        gameInfo.Language = language;
	}
}
