/*
 * Gets the player from a menu into a battle or another scene. It checks the entry-ticket cost
 * against held regen items, posts a battle start request to the game server and queues
 * loading-scene descriptions in GlobalLoadingScene. LoadScenesForSinglePlay drives the flow:
 * SendBattleStartToServer runs HasTicketToEnter first, AddLoadingScenes queues an optional
 * pre-battle story followed by the battle (or a plain named scene), and
 * GlobalLoadingScene.LoadScene is attached to the packet's reply. on_recv_battle_start turns the
 * reply into DbBattleRuntimeData and stores it on GameInfo as the shared battle state. Other
 * helpers build the not-enough-ticket and full-equipment-slot dialogs.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleStarter
{
    /// <summary>
    /// Entry is allowed when the held count of the battle's ticket item is at least the combined
    /// chapter-level and stage cost. A failed level-design lookup returns false. Example: level
    /// cost 2 plus stage cost 1 needs 3 tickets, so holding 3 passes and holding 2 fails.
    /// </summary>
    static public bool HasTicketToEnter( GameInfo.GameId gameId )
    {
        int ticketCost = 0;
        string ticketItemId = string.Empty;

        // 입장에 필요한 티켓을 얻음.
        bool result = BattleStarter.GetTicketInfoToEnter( gameId, out ticketCost, out ticketItemId );
        if ( false == result )
        {
            return false;
        }

        // 가지고 있는 티켓을 얻음.
        UserData userData = GameInfo.GetMyUserData();
        // Reads the count from the first regen item whose name id equals the ticket item id.
        int holdingTicketCount =
            userData.DbRegenItems.RegenItems.Find(
            delegate( DbRegenItems.DbRegenItem x )
            {
                return x.item_name_id == ticketItemId;
            } ).item_count;

        // 실제로 티켓을 비교함.
        return ( ticketCost <= holdingTicketCount );
    }

    /// <summary>
    /// Looks up battle, chapter, chapter-level and stage data for the game id. If any of the four
    /// is missing it returns false, leaving cost 0 and an empty id. The outs are reset first so the
    /// failure path still hands back defined values.
    /// </summary>
    static public bool GetTicketInfoToEnter( GameInfo.GameId gameId,
                                             out int ticketCost,
                                             out string ticketItemId )
    {
        ticketCost = 0;
        ticketItemId = string.Empty;

        LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData( gameId.BattleId );
        LevelDesign.ChapterData chapterData = AttackOnLevels.FindChapterData( gameId.BattleId, gameId.ChapterId );
        LevelDesign.ChapterLevelData chapterLevelData = AttackOnLevels.FindChapterLevelData( gameId.BattleId, gameId.ChapterId, gameId.Difficulty );
        LevelDesign.StageData stageData = AttackOnLevels.FindStageData( gameId );
        if ( null == battleData || null == chapterData ||
                null == chapterLevelData || null == stageData )
        {
            return false;
        }

        // The cost sums the difficulty-level cost and the per-stage cost. The ticket item comes
        // from the battle data, so every stage of one battle asks for the same item.
        ticketCost = chapterLevelData.LevelTicketCost +
                     stageData.TicketCost;
        ticketItemId = battleData.EntryTicketItem;
        return true;
    }

    // 스토리 ID로 로딩 씬 정보를 만든다.
    static public GlobalLoadingScene.LoadingSceneInfo
        MakeLoadingSceneInfoForStory( string storyId, bool clearPlayerManagerOnLoad )
    {
        GlobalLoadingScene.LoadingSceneInfo loadingSceneInfo =
            new GlobalLoadingScene.LoadingSceneInfo();

        // A story entry has no battle id and no scene name. It selects the cinema system scene and
        // carries the story id as param data instead.
        loadingSceneInfo.BattleGameId = null;
        loadingSceneInfo.LoadingSceneName = string.Empty;
        loadingSceneInfo.LoadingSystemSceneName =
            GlobalLoadingScene.SYSTEM_SCENE_TYPE.CinemaScene.ToString();
        loadingSceneInfo.ClearPlayerManagerOnLoad = clearPlayerManagerOnLoad;
        loadingSceneInfo.LoadingSceneParamData = storyId;

        return loadingSceneInfo;
    }

    // 배틀 데이터로 로딩 씬 정보를 만든다.
    static public GlobalLoadingScene.LoadingSceneInfo
        MakeLoadingSceneInfoForBattle( GameInfo.GameId gameId, bool clearPlayerManagerOnLoad )
    {
        GlobalLoadingScene.LoadingSceneInfo loadingSceneInfo =
            new GlobalLoadingScene.LoadingSceneInfo();

        // A battle entry stores gameId.Duplicate() rather than the caller's object, leaves the
        // scene name empty and uses the LoadingScene system scene.
        loadingSceneInfo.BattleGameId = gameId.Duplicate();
        loadingSceneInfo.LoadingSceneName = string.Empty;
        loadingSceneInfo.LoadingSystemSceneName =
            GlobalLoadingScene.SYSTEM_SCENE_TYPE.LoadingScene.ToString();
        loadingSceneInfo.ClearPlayerManagerOnLoad = clearPlayerManagerOnLoad;
        loadingSceneInfo.LoadingSceneParamData = null;

        return loadingSceneInfo;
    }

    // 씬 이름으로 로딩 씬 정보를 만든다.
    static public GlobalLoadingScene.LoadingSceneInfo
        MakeLoadingSceneInfoForNormal( string sceneName, bool clearPlayerManagerOnLoad )
    {
        GlobalLoadingScene.LoadingSceneInfo loadingSceneInfo =
            new GlobalLoadingScene.LoadingSceneInfo();

        loadingSceneInfo.BattleGameId = null;
        // Only this variant sets LoadingSceneName. It shares the LoadingScene system scene with
        // the battle variant, while stories use CinemaScene.
        loadingSceneInfo.LoadingSceneName = sceneName;
        loadingSceneInfo.LoadingSystemSceneName =
            GlobalLoadingScene.SYSTEM_SCENE_TYPE.LoadingScene.ToString();
        loadingSceneInfo.ClearPlayerManagerOnLoad = clearPlayerManagerOnLoad;
        loadingSceneInfo.LoadingSceneParamData = null;

        return loadingSceneInfo;
    }

    /// <summary>
    /// With a game id, battle start is sent first; if that returns null (too few tickets or missing
    /// level data), nothing is queued and null is returned. Otherwise the scenes are queued,
    /// LoadScene is bound to the packet's reply and a blocking dialog covers the request. Without a
    /// game id, the named scene is queued, loaded at once, and null is returned.
    /// </summary>
    static public HttpPacket
        LoadScenesForSinglePlay( GameInfo.GameId nextGameId,
                                 bool ignoreNextCinema,
                                 string nextNormalSceneNameId,
                                 bool clearPlayerManagerOnLoad )
    {
        HttpPacket postHttpPacket = null; // battle_start를 보낸 통신. 씬이 로딩되면 done_battle를 호출해야 함.
        if ( null != nextGameId )
        {
            // 서버에 메시지를 보내고
            postHttpPacket = SendBattleStartToServer( nextGameId );
            if ( null == postHttpPacket )
            {
                return null;
            }
        }

        // Queueing comes before any load call, so the list is complete by the time
        // GlobalLoadingScene.LoadScene runs.
        AddLoadingScenes( nextGameId, ignoreNextCinema, nextNormalSceneNameId,
                          clearPlayerManagerOnLoad );

        if ( null != postHttpPacket )
        {
            // 리시브 핸들러를 설정하고.
            postHttpPacket.SendDelegatePacket( BattleStarter.LoadScene, null, null );

            // 통신이 진행되는 동안은 블록시킴. 끝나면 자동으로 없어짐.
            HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
            // The dialog is tied to the root packet's last child, not to postHttpPacket directly.
            httpEventDialog.AddPostingObject( HttpToGameServer.GetRootHttpPacket().GetLastChildPacket().gameObject );
        }
        else
        {
            // This runs only when no game id was given, so only a normal scene is loaded.
            LoadScene( null );
        }

        return postHttpPacket;
    }

    // 씬을 로딩해라!
    static private void LoadScene( HttpPacket httpPacket )
    {
        // The packet argument is ignored, which lets this serve both as the receive delegate and
        // as a direct call with null.
        GlobalLoadingScene.LoadScene();
    }

    /// <summary>
    /// Queues scenes in play order. For a battle, that is an unplayed Before-type story unless
    /// ignoreNextCinema is set, and then the battle itself. Otherwise it queues the named normal
    /// scene, and with neither it only logs. The story is cleared in StoryManager even when
    /// ignoreNextCinema keeps it out of the queue.
    /// </summary>
    static public void AddLoadingScenes( GameInfo.GameId nextGameId,
                                         bool ignoreNextCinema,
                                         string nextNormalSceneNameId,
                                         bool clearPlayerManagerOnLoad )
    {
        if ( null != nextGameId )
        {
            // 시작되기 전 컷씬이 있는지 찾아본다.
            StorySchema.StoryData storyData =
                GameStateContextBattle.FindUnplayedCinema( nextGameId,
                    StorySchema.STORY_TYPE.Before );
            if ( null != storyData )
            {
                // 다시 읽게하기 위해.
                StoryManager.GetStoryManager().ClearStory( storyData.StoryId );

                GlobalLoadingScene.LoadingSceneInfo loadingSceneInfoForStory = BattleStarter.MakeLoadingSceneInfoForStory( storyData.StoryId, clearPlayerManagerOnLoad );
                if ( null != loadingSceneInfoForStory &&
                        false == ignoreNextCinema )
                {
                    GlobalLoadingScene.AddLoadingScene( loadingSceneInfoForStory );
                }
            }

            // 전투 씬을 만들어서.
            GlobalLoadingScene.LoadingSceneInfo loadingSceneInfo = BattleStarter.MakeLoadingSceneInfoForBattle( nextGameId, clearPlayerManagerOnLoad );
            // 로딩씬 목록에 넣음.
            GlobalLoadingScene.AddLoadingScene( loadingSceneInfo );
        }
        else if ( false == string.IsNullOrEmpty( nextNormalSceneNameId ) )
        {
            GlobalLoadingScene.LoadingSceneInfo loadingSceneInfo = BattleStarter.MakeLoadingSceneInfoForNormal( nextNormalSceneNameId, clearPlayerManagerOnLoad );
            // 로딩씬 목록에 넣음.
            GlobalLoadingScene.AddLoadingScene( loadingSceneInfo );
        }
        else
        {
            Debug.Log( "has no scene name" );
        }
    }

    /// <summary>
    /// If the ticket check fails, it returns null without contacting the server. Otherwise it posts
    /// the user id and the serialized game id to /battle/start with on_recv_battle_start as the
    /// receive handler, and opens a blocking dialog on that packet.
    /// </summary>
    static public HttpPacket SendBattleStartToServer( GameInfo.GameId gameId )
    {
        if ( false == BattleStarter.HasTicketToEnter( gameId ) )
        {
            return null;
        }

        // 다음 배틀의 정보를 청취한다.
        JSONObject jsonSendData = new JSONObject();
        jsonSendData.AddField( "user_id", GameInfo.GetMyUserId() );
        jsonSendData.AddField( "game_id", gameId.ToJsonObject() );

        HttpPacket httpPacket =
            HttpToGameServer.SendJsonPacketFromRoot( "/battle/start", jsonSendData,
                                                     on_recv_battle_start, null, null );

        HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
        httpEventDialog.AddPostingObject( httpPacket.gameObject );

        return httpPacket;
    }

    /// <summary>
    /// Parses the /battle/start reply. An optional pay_results field updates the user's
    /// opened-product record. The runtimes array is collapsed to one object by ArrayToSingleObject
    /// and converted, and the result replaces GameInfo.BattleRuntime.
    /// </summary>
    static private void on_recv_battle_start( HttpPacket httpPacket )
    {
        JSONObject jsonReceivedData = new JSONObject( httpPacket.Www.text );
        UserData userData = GameInfo.GetMyUserData();

        // 결제 결과가 있으면 기록해 둔다. for 골드 패키지.
        JSONObject jsonPayResults = jsonReceivedData.GetField( "pay_results" );
        if ( null != jsonPayResults )
        {
            userData.UpdateOpenedProductResult( jsonPayResults );
        }

        JSONObject jsonRuntimes = jsonReceivedData.GetField( "runtimes" );
        JSONObject jsonDbBattleRuntimeData = JsonQueryParser.ArrayToSingleObject( jsonRuntimes );
        // 각 캐릭터의 battle runtime에 갱신한다.
        DbBattleRuntimeData battleRuntimeData = BattleStarter.ReceiveBattleRuntimeData( jsonDbBattleRuntimeData );

        GameInfo gameInfo = GameInfo.GetGameInfo();
        gameInfo.BattleRuntime = battleRuntimeData;
    }

    /// <summary>
    /// Copies fields into a fresh DbBattleRuntimeData, using each GetField default when a key is
    /// absent: 0 for numbers and empty for chapter and difficulty. Drop items are read from keys
    /// drop_item_index0 through drop_item_index5 and appended in that order, so six entries are
    /// added, with 0 for any missing key.
    /// </summary>
    static public DbBattleRuntimeData ReceiveBattleRuntimeData( JSONObject jsonRecvData )
    {
        DbBattleRuntimeData runtimeData = new DbBattleRuntimeData();
        jsonRecvData.GetField( ref runtimeData.user_id, "user_id", 0ul );
        jsonRecvData.GetField( ref runtimeData.game_key, "game_key", 0 );
        jsonRecvData.GetField( ref runtimeData.begin_time, "begin_time", 0ul );
        jsonRecvData.GetField( ref runtimeData.battle_id, "battle_id", 0ul );
        jsonRecvData.GetField( ref runtimeData.chapter_id, "chapter_id", string.Empty );
        jsonRecvData.GetField( ref runtimeData.difficulty, "difficulty", string.Empty );
        jsonRecvData.GetField( ref runtimeData.stage_index_id, "stage_index_id", 0 );
        for ( int i = 0; i < 6; ++i )
        {
            int slotIndex = 0;
            jsonRecvData.GetField( ref slotIndex, "drop_item_index" + i, 0 );
            runtimeData.drop_item_indices.Add( slotIndex );
        }
        jsonRecvData.GetField( ref runtimeData.is_rewarded, "is_rewarded", 0 );
        jsonRecvData.GetField( ref runtimeData.exp_up_item, "exp_up_item", 0 );
        jsonRecvData.GetField( ref runtimeData.monster_gold, "monster_gold", 0 );
        jsonRecvData.GetField( ref runtimeData.monster_exp, "monster_exp", 0 );
        return runtimeData;
    }

    /// <summary>
    /// Returns null when the player can already enter or the ticket data can't be resolved.
    /// Otherwise it spawns the Dialog_NotEnoughTicket prefab. If the ticket item is not found in
    /// ItemFactory, the dialog is returned with its default text.
    /// </summary>
    static public MessageDialog SpawnNotEnoughTicketDialog( GameInfo.GameId gameId,
                                                            DialogButtonDelegate onDialogButton, GameObject caller )
    {
        if ( BattleStarter.HasTicketToEnter( gameId ) )
        {
            return null;
        }

        int needTicket = 0;
        string ticketItemId = string.Empty;
        if ( false == BattleStarter.GetTicketInfoToEnter( gameId,
                                                          out needTicket,
                                                          out ticketItemId ) )
        {
            return null;
        }

        GameObject prefabObject =
            OutgamePrefabFactory.GetFactory().FindPrefab( "Dialog_NotEnoughTicket" );
        MessageDialog ticketMsgDialog = MessageDialog.SpawnMessageDialog( prefabObject, onDialogButton, caller );
        if ( null == ticketMsgDialog )
        {
            return null;
        }

        Item ticketItem = ItemFactory.GetFactory().FindItem( ticketItemId );
        if ( null == ticketItem )
        {
            return ticketMsgDialog;
        }

        // '던전에 입장하려면 M개의 [I]가 필요합니다'
        MultiLanguage.ProperLangText msg =
            MultiLanguage.KeyToText( ticketMsgDialog.gameObject, ticketItem.name );
        msg.Text = string.Format( msg.Text, needTicket );

        ticketMsgDialog.SetMessage( msg );
        return ticketMsgDialog;
    }

    /// <summary>
    /// Returns null when neither inventory is full; otherwise it returns a list naming each full
    /// class. A class counts as full once the held count reaches its max, e.g. max_weapons_count 50
    /// with 50 weapons adds ItemClass_Weapon. Callers test for null, not for an empty list.
    /// </summary>
    static public List<string> FindEquipmentFullSlotItems()
    {
        List<string> itemSlotIds = null;
        UserData realUserData = GameInfo.GetMyUserData();
        if ( realUserData.DbUserInfo.max_weapons_count <=
                realUserData.DbWeaponList.DbWeapons.Count )
        {
            if ( null == itemSlotIds )
            {
                itemSlotIds = new List<string>();
            }
            itemSlotIds.Add( "ItemClass_Weapon" );
        }
        if ( realUserData.DbUserInfo.max_soulstones_count <=
                realUserData.DbSoulstoneList.DbSoulstones.Count )
        {
            if ( null == itemSlotIds )
            {
                itemSlotIds = new List<string>();
            }
            itemSlotIds.Add( "ItemClass_Soulstone" );
        }

        return itemSlotIds;
    }

    /// <summary>
    /// Returns null if no slot class is full. Otherwise it joins the localized class names and
    /// fills {0} of the dialog's Message text with them.
    /// </summary>
    static public MessageDialog SpawnNotEnoughEquipmentSlotDialog(
        DialogButtonDelegate onDialogButton, GameObject caller )
    {
        List<string> itemSlotIds = FindEquipmentFullSlotItems();
        if ( null == itemSlotIds )
        {
            return null;
        }

        string itemSlotIdMsg = string.Empty;
        foreach ( string itemSlotId in itemSlotIds )
        {
            string itemText = MultiLangDictionary.FindText( "ItemClassName_" + itemSlotId );
            // The separator goes only before the second and later names, so two classes read as
            // "A, B".
            if ( string.Empty != itemSlotIdMsg )
            {
                itemSlotIdMsg += ", ";
            }
            itemSlotIdMsg += itemText;
        }

        GameObject prefabObject =
            OutgamePrefabFactory.GetFactory().FindPrefab( "Dialog_NotEnoughEquipmentSlots" );
        MessageDialog equipmentMsgDialog =
            MessageDialog.SpawnMessageDialog( prefabObject, onDialogButton, caller );
        if ( null == equipmentMsgDialog )
        {
            return null;
        }

        // '이벤트 보상을 받으려면 [무기, 소울스톤]의 슬롯을 비워야합니다.'
        MultiLanguage.ProperLangText msg =
            MultiLanguage.KeyToText( equipmentMsgDialog.gameObject, "Message" );
        msg.Text = string.Format( msg.Text, itemSlotIdMsg );

        equipmentMsgDialog.SetMessage( msg );
        return equipmentMsgDialog;
    }
}
