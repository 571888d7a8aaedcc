/*
 * Queues scene transitions and carries them out one at a time through a system scene. Callers push
 * LoadingSceneInfo entries, and LoadScene takes the head of LoadingSceneList, stops time and
 * input, and waits for pending HTTP traffic to clear. The callback then removes old resources,
 * optionally clears the player manager, and records the entry in DanglingLoadingSceneInfo. Finally
 * it dequeues the entry and loads the scene. The loaded scene reads DanglingLoadingSceneInfo, as
 * CinemaScene does for its story id, and has to restore time scale and input itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlobalLoadingScene
{
	public class LoadingSceneInfo
	{
		// 배틀일 경우에 --> Battle 씬 + GameId로 이름을 만들면
		// loadingSceneName에 종속되지 않고,
		// disk에서만 load하게됨
		public GameInfo.GameId BattleGameId;

		// 로딩씬에서 상황에 따라 로드해야할 씬이름 또는 다이얼로그 아이디
		public string LoadingSceneName = string.Empty;

		// 로딩씬으로 넘어가는 시스템씬의 이름
		// [SYSTEM_SCENE_TYPE] enum명을 맵핑시킴
		public string LoadingSystemSceneName = string.Empty;

		// LoadingScene로 갈때 PlayerManager을 초기화 시키는지?
		public bool ClearPlayerManagerOnLoad;
		
		// LoadingScene로 파라메터로 전달할 오브젝트 (Story Dialog Id가 여기 포함됨)
		public object LoadingSceneParamData;

		public string GetLoadingSceneName()
		{
			// A battle entry gets its map name from chapter data by stage index, and any other
			// entry returns LoadingSceneName unchanged.
			if (BattleGameId != null)
			{
				var chapter = AttackOnLevels.FindChapterData(BattleGameId.BattleId, BattleGameId.ChapterId);
				string loadSceneName = chapter.FindStageMapName(BattleGameId.StageIndexId);
				return loadSceneName;
			}

			return LoadingSceneName;
		}
	}

	public enum SYSTEM_SCENE_TYPE
	{
		LoadingScene,
		CinemaScene
	}

    public static List<LoadingSceneInfo> LoadingSceneList = new List<LoadingSceneInfo>();
    public static LoadingSceneInfo DanglingLoadingSceneInfo = null;

    #region Method

	public static void AddLoadingScene(GameInfo.GameId gameId, string loadingSceneName, SYSTEM_SCENE_TYPE systemSceneType, bool clearPlayerManagerOnLoad, object loadingSceneParamData)
	{
		LoadingSceneInfo loadingSceneInfo = new LoadingSceneInfo();

		// A null gameId leaves BattleGameId null, so GetLoadingSceneName falls back to
		// loadingSceneName and no current game id is set on load.
		if (gameId != null)
		{
			loadingSceneInfo.BattleGameId = gameId.Duplicate();
		}

		loadingSceneInfo.LoadingSceneName = loadingSceneName;
		// The enum member name becomes the scene name that Application.LoadLevel receives, so each
		// SYSTEM_SCENE_TYPE member must match a scene name.
		loadingSceneInfo.LoadingSystemSceneName = systemSceneType.ToString();
		loadingSceneInfo.ClearPlayerManagerOnLoad = clearPlayerManagerOnLoad;
		loadingSceneInfo.LoadingSceneParamData = loadingSceneParamData;

		LoadingSceneList.Add(loadingSceneInfo);
	}

	public static void AddLoadingScene(LoadingSceneInfo loadingSceneInfo)
	{
		LoadingSceneList.Add(loadingSceneInfo);
	}

    public static void LoadScene()
    {
		// With an empty queue nothing happens, and time scale and input stay as they were.
		if (LoadingSceneList.Count == 0)
		{
			return;
		}
		
		ReserveLoadingSceneAfterNetworkClear(LoadingSceneList[0]);
	}

	private static void ReserveLoadingSceneAfterNetworkClear(LoadingSceneInfo loadingSceneInfo)
	{
		// 시간 정지
		Time.timeScale = 0;

		// The entry is passed along as the packet's param object and is cast back from
		// httpPacket.ParamObject in LoadLoadingSceneAfterNetworkClear.
		NetworkClearingWaiter.WaitNetworkClearing(
			HttpToGameServer.GetRootHttpPacket(),
			LoadLoadingSceneAfterNetworkClear,
			loadingSceneInfo);
		
		// 터치 막음
		GuiManager.SetInputIsEnabled(false);
	}

	private static void LoadLoadingSceneAfterNetworkClear(HttpPacket httpPacket)
	{
		// 화면이 바뀌기 전에 기존 자원 삭제
		ResourceFactories.RemoveOldResources();
		
		LoadingSceneInfo loadingSceneInfo = (LoadingSceneInfo)httpPacket.ParamObject;
		
		// 플레이어매니져 초기화
		if (loadingSceneInfo.ClearPlayerManagerOnLoad)
		{
			PlayerManager playerManager = GameInfo.GetPlayerManager();
			if (playerManager != null)
			{
				playerManager.Clear();
			}
		}

		// 게임ID 설정
		if (loadingSceneInfo.BattleGameId != null)
		{
			GameInfo.SetCurrentGameId(loadingSceneInfo.BattleGameId);
		}
		
		// 로딩씬 전환
		DanglingLoadingSceneInfo = loadingSceneInfo;
		// DanglingLoadingSceneInfo is set first so the new scene can read it. Dequeuing before the
		// load lets the next LoadScene call take the following entry.
		LoadingSceneList.Remove(loadingSceneInfo);
		
		Application.LoadLevel(loadingSceneInfo.LoadingSystemSceneName);
	}

	public static void ClearFullLoadingScene()
	{
		LoadingSceneList.Clear();
		DanglingLoadingSceneInfo = null;
	}

	#endregion Method
}
