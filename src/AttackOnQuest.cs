/*
 * Keeps one lazily created manager object that holds a QuestManager and tracks a client and a
 * server daily quest event id. MakeReportingQuests compares the server quest state in GameInfo
 * with the client counts kept beside it and collects only the entries that differ.
 * SendToReportingQuest posts those entries to "/quests/report", and the reply is handed to
 * AssignServerQuests, which loads the returned quests and syncs both daily ids. Update rebuilds
 * the "Daily" category whenever the server id moves away from the client id. QuestCategory defines
 * quest types and states and finds quest definitions in child objects named after each type.
 */
using UnityEngine;

////////////////////////////////////////////////////////////////////////

public class AttackOnQuestManager : MonoBehaviour
{
	/// <summary>
	/// Filled on the first GetAttackOnQuestManager call and reused by every static method here.
	/// </summary>
	static AttackOnQuestManager AttackOnQuestManagerInstance = null;

	//クエストマネージャコンポーネント
	QuestManager QuestManagerComponent = null;

	/// <summary>
	/// Both ids start empty and equal, so Update does nothing until a different server id is
	/// stored.
	/// </summary>
	string ClientDailyQuestEventId = string.Empty;
	string ServerDailyQuestEventId = string.Empty;

	// インスタンス獲得.
	public static AttackOnQuestManager GetAttackOnQuestManager()
	{
		// あるかないか調べて、 なければ生成.
		if( AttackOnQuestManagerInstance == null )
		{
			// 生成方法.1.1
			GameObject Obj = new GameObject( "AttackOnQuestManager" );
			// The static field is set before the QuestManager lookup below, so the instance is
			// reachable as soon as it is added.
			AttackOnQuestManagerInstance = Obj.AddComponent<AttackOnQuestManager>();
			AttackOnRootSingletone.AttachSingletoneObject( Obj );

            // マニュアルファクトリ.
            ManualFactory Factory = ManualFactory.GetFactory();
            // The QuestManager component is read from the object the factory returns for
            // "QuestManager", once, when the instance is first created.
            GameObject ResourceObject = Factory.FindPrefab("QuestManager");
            AttackOnQuestManagerInstance.QuestManagerComponent = ResourceObject.GetComponent<QuestManager>();
        }

		return AttackOnQuestManagerInstance;
	}


	// クエストマネージャ.
	public static QuestManager GetQuestManager()
	{
		AttackOnQuestManager thisManager = GetAttackOnQuestManager();
		if( thisManager == null ) {
			return null;
		}

		return thisManager.QuestManagerComponent;
	}


	/// <summary>
	/// Returns null when MakeReportingQuests finds no changed counts, which tells
	/// SendToReportingQuest to skip the request.
	/// </summary>
	public static JSONObject MakeReportingQuestSendData()
	{
		JSONObject _user_quests = MakeReportingQuests();

		if( _user_quests != null )
		{
			JSONObject _sendData = new JSONObject();
			JSONObject _versions = MakeReportingQuestVersions();

			_sendData.AddField( "categories", _user_quests );
			_sendData.AddField( "versions", _versions );

			return _sendData;
		}
		return null;
	}



	public static JSONObject MakeReportingQuestVersions()
	{
		JSONObject _versions = new JSONObject();
		AttackOnQuestManager _manager = GetAttackOnQuestManager();
		QuestManager _quest = GetQuestManager();
		// The client id is reported; it matches the server id after Update or AssignServerQuests
		// has run.
		_versions.AddField( "Daily", _manager.ClientDailyQuestEventId );
		_versions.AddField( "schema", _quest.QuestSchemaVersion );
		return _versions;
	}


	/// <summary>
	/// Walks GameInfo.Quests as category, then quest type, then three parallel arrays: status,
	/// counts and client_counts. Its result has the shape {category: {type: [{index_id, count}]}}
	/// and holds only the quests whose client count differs from the server count.
	/// </summary>
	public static JSONObject MakeReportingQuests()
	{
		GameInfo mainGameInfo = GameInfo.GetGameInfo();

		if( mainGameInfo.Quests == null ) {
			return null;
		}

		QuestManager questManager = GetQuestManager();


		// サーバ送信用データ
		JSONObject sendUserQuest = new JSONObject();


		// サーバの状態コピーベース
		JSONObject serverQuest = mainGameInfo.Quests;

		// JSONObject keeps names in keys and values in list at matching positions, so index i
		// pairs a category name with its data.
		int numServerQuestsCategory = serverQuest.keys.Count;
		for( int i = 0; i < numServerQuestsCategory; i++ )
		{
			// Daily / Normal
			string questCategory = serverQuest.keys[ i ];
			JSONObject serverQuestByCategory = serverQuest.list[ i ];
			
			// DailyQuest
			int numServerQuestsByCategory = serverQuestByCategory.keys.Count;
			for( int j = 0; j < numServerQuestsByCategory; j++ )
			{
				string questType = serverQuestByCategory.keys[ j ];
				JSONObject questTypedList = serverQuestByCategory.list[ j ];

				JSONObject jsonQuestStatus = questTypedList.GetField( "status" );
				JSONObject jsonQuestCounts = questTypedList.GetField( "counts" );
				JSONObject jsonQuestClientCounts = questTypedList.GetField( "client_counts" );

				// Arrays of different lengths would pair the wrong quests by index, so the whole
				// type is skipped.
				if( jsonQuestStatus.Count != jsonQuestCounts.Count ) {
					continue;
				}
				
				if( jsonQuestStatus.Count != jsonQuestClientCounts.Count ) {
					continue;
				}


				//一個ずつチェックする.
				for( int k = 0; k < jsonQuestStatus.Count; k++ )
				{
					// The status value is used as the step index passed to GetQuestStep below.
					int questStatus = (int)jsonQuestStatus[ k ].ToUlong();

					// クエスト空け.
					QuestCategory.QuestBase questDataBase = questManager.FindQuest( questCategory, questType, k );
					// A quest with no definition for this category, type and index is not
					// reported.
					if( questDataBase == null ) {
						continue;
					}

					// A status at or past the end of the step list gives null, and that quest is
					// skipped.
					QuestCategory.QuestStep questDataStep = questDataBase.GetQuestStep( questStatus );
					if( questDataStep == null ) {
						continue;
					}


					// その他データ.
					int questCount = (int)jsonQuestCounts[ k ].ToUlong();
					int clientQuestCount = (int)jsonQuestClientCounts[ k ].ToUlong();
					
					// The current step's TargetCount is the highest count that gets reported.
					int clientQuestCountMax = questDataStep.TargetCount;
					
					
					
					// 数値が違うなら送信する.
					if( questCount == clientQuestCount ) {
						// Equal counts mean the server already holds this value, so there is
						// nothing to send.
						continue;
					}
					
					
					// クライアントのほうが大きかったらマックスは条件数にしておく.
					if( clientQuestCountMax < clientQuestCount ) {
						// Example: TargetCount 10, server count 3, client count 14 gives a
						// reported count of 10.
						clientQuestCount = clientQuestCountMax;
					}
					
					
					// おそらくない気もするが、なかったら作る.
					JSONObject jsonUserQuestCategory = sendUserQuest.GetField( questCategory );
					// Containers are created only on the first change, so categories and types
					// with no changes stay out of the data.
					if( jsonUserQuestCategory == null ) {
						jsonUserQuestCategory = new JSONObject();
						sendUserQuest.AddField( questCategory, jsonUserQuestCategory );  // importUserQuest PUSH
					}


					JSONObject jsonUserQuestType = jsonUserQuestCategory.GetField( questType );
					if( jsonUserQuestType == null ) {
						jsonUserQuestType = new JSONObject( JSONObject.Type.ARRAY );
						jsonUserQuestCategory.AddField( questType, jsonUserQuestType );  // importUserQuest PUSH
					}
					

					JSONObject tmpQuestData = new JSONObject();
					// index_id is k, the same array position used to find the quest definition.
					tmpQuestData.AddField( "index_id", k );
					tmpQuestData.AddField( "count", clientQuestCount );
					jsonUserQuestType.Add( tmpQuestData );
				}
			}
		}

		// If no category was added, nothing changed, and null is returned just as for empty input.
		if( sendUserQuest.keys == null ) {
			return null;
		}

		if( sendUserQuest.keys.Count == 0 ) {
			return null;
		}
		return sendUserQuest;
	}




	/// <summary>
	/// Only stores the id; Update does the Daily reset on its next run.
	/// </summary>
	public void SetServerDailyQuestEventId( string serverDailyQuestEventId )
	{
		this.ServerDailyQuestEventId = serverDailyQuestEventId;
	}


	/// <summary>
	/// Unity calls this every frame. The client id is copied before the rebuild, so each new server
	/// id resets "Daily" just once.
	/// </summary>
	public void Update()
	{
		// デイリー update.
		if( this.ServerDailyQuestEventId != this.ClientDailyQuestEventId ) {
			this.ClientDailyQuestEventId = this.ServerDailyQuestEventId;
			
			// デイリーのデータを新Questにする

			QuestManager manager = GetQuestManager();
			// The rebuilt Daily category comes from the QuestManager and replaces the current one
			// through the static QuestManager call below.
			JSONObject jsonCategory = manager.CreateInitializedServerQuestCategory( "Daily" );
			QuestManager.ChangeServerQuestCategoryString( "Daily", jsonCategory );
		}
	}


	public string GetClientDailyQuestEventId()
	{
		return this.ClientDailyQuestEventId;
	}


	public string GetServerDailyQuestEventId()
	{
		return this.ServerDailyQuestEventId;
	}


	/// <summary>
	/// Returns null and sends nothing when there are no changed counts. Otherwise it posts the user
	/// id and the quest data, and the reply goes to on_recv_quests_report.
	/// </summary>
	public HttpPacket SendToReportingQuest()
	{
		JSONObject jsonData = MakeReportingQuestSendData();
		if( jsonData != null )
		{
			GameInfo mainGameInfo = GameInfo.GetGameInfo();

			JSONObject sendData = new JSONObject();
			sendData.AddField( "user_id", GameInfo.GetMyUserId() );
			sendData.AddField( "quests", jsonData );

			//本体 -------------------------------------------------
			HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot( "/quests/report", sendData, this.on_recv_quests_report, null, jsonData );

			return httpPacket;
		}

		return null;
	}


	// 成功通知.
	void on_recv_quests_report( HttpPacket httpPacket ) 
	{
		// The response body is parsed as JSON text.
		string jsonText = httpPacket.Www.text;

		JSONObject statusResponse = new JSONObject( jsonText );
		if( statusResponse == null ) {
			return;
		}

		// The reply is applied only when it has a "quests" field.
		JSONObject retQuests = statusResponse.GetField( "quests" );
		if( retQuests != null ) {

			AttackOnQuestManager _quest_manager = AttackOnQuestManager.GetAttackOnQuestManager();
			_quest_manager.AssignServerQuests( retQuests );
		}
	}



	/* JSON で受け取った クエストデータを反映する */
	public void AssignServerQuests( JSONObject serverQuests )
	{
		// Expects a "user_quests" field holding serialized JSON text and a "daily_version" string
		// field.
		JSONObject jsonUserQuests = serverQuests.GetField( "user_quests" );
		JSONObject jsonDailyVersion = serverQuests.GetField( "daily_version" );

		this.ServerDailyQuestEventId = jsonDailyVersion.str;
		// Setting both ids to the same value stops Update from resetting Daily right after server
		// data has loaded.
		this.ClientDailyQuestEventId = this.ServerDailyQuestEventId;

		// サーバから受け取ったデータはシリアライズされた文字列.
		string jsonString = StringUtil.UglyJsonTextToJSONText( jsonUserQuests.str );

		QuestManager.AssignServerQuestString( jsonString );
	}
}
////////////////////////////////////////////////////////////////////////


////////////////////////////////////////////////////////////////////////
public class QuestCategory : MonoBehaviour
{
	/// <summary>
	/// The member names must match the names of the child objects FindQuestTypeGroup looks up, and
	/// their numbers follow declaration order from 0.
	/// </summary>
	public enum QUEST_TYPE
	{
		MonsterKill = 0,			// 敵キャラを倒す. 
		MonsterKillNoname,			// 敵キャラを倒す(ネームレス).
		StageClear,					// 指定したステージのクリア.
		AnyStageClear,				// 好きなステージをクリア.
		WaveClear,					// 指定したウェーブをクリアする.
		WavePlayed,					// 指定したウェーブをプレイする.
		TroopBattleWon,				// 部隊バトルの勝ち.
		TroopBattlePlayed,			// 部隊バトルのプレイ.
		ReinforcementSucceeded,		// ガチャで強化成功. (特別なコイン必要)
		ReinforcementFailed,		// ガチャで強化失敗. (通常のコイン必要)
		ReinforcementCharacterOwned,	// ガチャで指定のキャラ登場.
		CharacterStarLevelOwned,	// キャラがスターレベルに到達.
		CharacterOwned,				// キャラを持っている.
		TotalChapterClear,			// n章クリア.
		CompletedDaily,//             デイリー達成で遷移.
	}


	/// <summary>
	/// States are numbered 0 to 3 in the order listed.
	/// </summary>
	public enum QUEST_STATE
	{
		QUEST_UNCOMPLETED  = 0,				//！未達成
		QUEST_COMPLETED_UPDATED,			//！達成したが、報酬を受け取っていない.
		QUEST_COMPLETED_REWARDED,			//！達成して、報酬を受け取った.
		QUEST_COMPLETED_NO_UPDATED,			//！達成したが、報酬アップデートパッチまで更新無し
	}

	public enum REINFORCEMENT_QUEST_PURPOSE_TYPE
	{
		REINFORCEMENT_SUCCEEDED = 0,	// ガチャで強化成功.
		REINFORCEMENT_FAILED,			// ガチャで強化失敗.
	}

	public enum TROOP_BATTLE_QUEST_PURPOSE_TYPE
	{
		TROOP_BATTLE_WIN,				// 部隊バトルの勝ち.
		TROOP_BATTLE_PLAYED,			// 部隊バトルのプレイ.
	}


	// クエストタイプグループ検索.
	public QuestTypeGroup FindQuestTypeGroup( QUEST_TYPE questType )
	{
		// The enum member name is used as the child name, so "StageClear" finds the child called
		// StageClear.
		return FindQuestTypeGroup( questType.ToString() );
	}


	// クエストタイプグループ検索(名前).
	public QuestTypeGroup FindQuestTypeGroup( string questTypeName )
	{
		// Searches this object's transform for a child with that name; null is returned when none
		// exists.
		Transform groupTransform = transform.Find( questTypeName );
		if( groupTransform == null ) {
			return null;
		}

		QuestTypeGroup group = groupTransform.gameObject.GetComponent<QuestTypeGroup>();
		return group;
	}


	// クエスト検索.
	public QuestBase FindQuest( string questTypeName, int index )
	{
		QuestTypeGroup group = FindQuestTypeGroup( questTypeName );
		if( group == null ) {
			return null;
		}
		return group.GetQuest( index );
	}


	// クエストタイプ名を数値に変換. 無ければ -1.
	public static int QuestTypeNameToInt( string questTypeName )
	{
		// The name is checked first because Enum.Parse throws on unknown names. For example,
		// "StageClear" gives 2 and an unknown name gives -1.
		if( System.Enum.IsDefined( typeof( QUEST_TYPE ), questTypeName ) == false ) {
			return -1;
		}

		QUEST_TYPE questType = (QUEST_TYPE)System.Enum.Parse( typeof( QUEST_TYPE ), questTypeName );
		return (int)questType;
	}


	// クエスト条件.
	[System.Serializable]
	public class QuestStep
	{
		public bool		IsProduct = false;							// 条件にするか、商品にするか.

		public string	RewardItem = null;							// 報酬アイテム.
		public int		RewardItemCount = 0;						// 報酬アイテムの数.
		public int		TargetCount = 0;							// 条件数.

		public string UserExtendId = null;//条件追加ID

		public QuestStep()
		{
		}


		// 調整用テキストに書き出し.
		public virtual JSONObject ExportToJsonObject()
		{
			JSONObject jsonData = new JSONObject();

			jsonData.AddField( "IsProduct",			IsProduct );
			jsonData.AddField( "RewardItem",		RewardItem );
			jsonData.AddField( "RewardItemCount",	RewardItemCount );
			jsonData.AddField( "TargetCount",		TargetCount );

			return jsonData;
		}

		
		// 調整用テキストから読む.
		public virtual void ImportFromJsonObject( JSONObject jsonData )
		{
			// RewardItem is cleared before its field is read.
			RewardItem = string.Empty;

			jsonData.GetField( ref IsProduct, "IsProduct", false );
			jsonData.GetField( ref RewardItem, "RewardItem", string.Empty );
			jsonData.GetField( ref RewardItemCount, "RewardItemCount", 0 );
			jsonData.GetField( ref TargetCount, "TargetCount", 0 );
		}
	}


	// クエストベース.
	[System.Serializable]
	public class QuestBase
	{
		/// <summary>
		/// Written to and read from JSON, while QuestId is handled by neither method.
		/// </summary>
		public int		QuestIndexId = 0;							// クエストのシーケンシャルなインデックス.
		public string	QuestId = string.Empty;						// ユニークID
		
		public string	QuestTextId = string.Empty;					// 詳細テキストのID.
		public string	QuestIconId = string.Empty;					// アイコンのID.

		public QuestBase()
		{
		}

		// 調整用テキストに書き出し.
		public virtual JSONObject ExportToJsonObject()
		{
			JSONObject jsonData = new JSONObject();

			jsonData.AddField( "QuestIndexId",	QuestIndexId );
			jsonData.AddField( "QuestTextId",	QuestTextId );
			jsonData.AddField( "QuestIconId",	QuestIconId );

			// 条件ステップも書き出し.
			JSONObject QuestSteps = new JSONObject( JSONObject.Type.ARRAY );
			jsonData.AddField( "QuestSteps", QuestSteps );
			
			int numQuestStep = GetQuestStepListCount();
			for( int i = 0; i < numQuestStep; i++ )
			{
				QuestStep DataStep = GetQuestStep( i );
				// Null steps are left out of the exported array.
				if( DataStep == null ) {
					continue;
				}
				JSONObject jsonDataStep = DataStep.ExportToJsonObject();
				QuestSteps.list.Add( jsonDataStep );
			}
			return jsonData;
		}


		// 調整用テキストから読む.
		public virtual void ImportFromJsonObject( JSONObject jsonData )
		{
			// Clearing first makes an import replace the steps instead of adding to them.
			ClearQuestStepList();

			jsonData.GetField( ref QuestIndexId,	"QuestIndexId",		0 );
			jsonData.GetField( ref QuestTextId,		"QuestTextId",		string.Empty );
			jsonData.GetField( ref QuestIconId,		"QuestIconId",		string.Empty );

			// 条件ステップも読む.
			JSONObject jsonStep = jsonData.GetField( "QuestSteps" );
			// With no QuestSteps array, the quest keeps an empty step list.
			if( jsonStep == null ) {
				return;
			}
			if( jsonStep.IsArray == false ) {
				return;
			}
			for( int i = 0; i < jsonStep.list.Count; i++ )
			{
				JSONObject jsonDataStep = jsonStep.list[ i ];
				
				// The storage comes from the subclass override of AppendNewQuestStep, and the new
				// step is filled from the JSON.
				QuestStep DataStep = AppendNewQuestStep();
				DataStep.ImportFromJsonObject( jsonDataStep );
			}
		}


		// 条件ステップ数取得.
		public virtual int GetQuestStepListCount()
		{
			// The base class holds no steps; QuestNormal overrides these members with a list.
			return 0;
		}


		// 条件ステップ取得.
		public virtual QuestStep GetQuestStep( int index )
		{
			return null;
		}


		// 条件ステップクリア.
		public virtual void ClearQuestStepList()
		{
		}


		// 条件ステップ追加.
		public virtual QuestStep AppendNewQuestStep()
		{
			return null;
		}
	}


	// クエスト通常用.
	[System.Serializable]
	public class QuestNormal : QuestBase
	{
		public System.Collections.Generic.List<QuestStep> QuestSteps = new System.Collections.Generic.List<QuestStep>();

		public QuestNormal()
		{
		}


		// 条件ステップ数取得.
		public override int GetQuestStepListCount()
		{
			return QuestSteps.Count;
		}
		
		
		// 条件ステップ取得.
		public override QuestStep GetQuestStep( int index )
		{
			// An index at or past the end gives null, which callers such as MakeReportingQuests
			// treat as "no step".
			if( index < QuestSteps.Count ) {
				return QuestSteps[ index ];
			}
			return null;
		}

		
		// 条件ステップクリア.
		public override void ClearQuestStepList()
		{
			QuestSteps.Clear();
		}
		
		
		// 条件ステップ追加.
		public override QuestStep AppendNewQuestStep()
		{
			// Each new step starts with default values until ImportFromJsonObject fills it.
			QuestStep NewData = new QuestStep();

			QuestSteps.Add( NewData );
			return NewData;
		}
	}
}
