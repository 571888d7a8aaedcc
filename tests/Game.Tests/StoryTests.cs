using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Cinema, story and tutorial (jobs.md §13). Stories and cinemas are made here and put in their factories, besides the one story Resources ships.</summary>
public class StoryTests
{
	internal static readonly GameInfo.GameId Stage = new GameInfo.GameId { BattleId = "adventure_battle", ChapterId = "forest", StageIndexId = 0 };

	/// <summary>The story schema: a story on entering the first forest stage and one after clearing it.</summary>
	internal static void UseStories()
	{
		StorySchema schema = Menus.Asset("StorySchema").AddComponent<StorySchema>();
		schema.StoryList.Add(new StorySchema.StoryData { StoryId = "Story_Enter", StoryType = StorySchema.STORY_TYPE.Enter, GameId = Stage });
		schema.StoryList.Add(new StorySchema.StoryData { StoryId = "Story_After", StoryType = StorySchema.STORY_TYPE.After, GameId = Stage });
		ManualFactory.GetFactory().AddObject(schema.gameObject);
	}

	/// <summary>A cinema prefab (in the CinemaFactory) of one sequence that types each script in turn, 20 letters a second.</summary>
	internal static GameObject Cinema(string cinemaId, params string[] scripts)
	{
		GameObject cinema = Menus.Asset(cinemaId);
		cinema.AddComponent<CinemaDialog>().ScriptTypingSpeed = 1;
		Menus.Child(cinema, "OkButton").AddComponent<GuiButton>().ButtonId = "OkButton";
		Menus.Child(cinema, "Sequences/Talk").AddComponent<CinemaSequence>();
		for (int i = 0; i < scripts.Length; i++)
		{
			GameObject text = Menus.Child(cinema, "Sequences/Talk/Actions/Say" + i + "/Text");
			text.AddComponent<TextMesh>();
			MultiLanguage.TargetMultiText script = new MultiLanguage.TargetMultiText { Key = CinemaAction_Script.MultiLanguageKey };
			script.MultiCountyText.Add(new MultiLanguage.CountryText { Code = GameInfo.GetGameInfo().Language, Text = scripts[i] });
			text.AddComponent<MultiLangText>().TextList.Add(script);
			CinemaAction_Script say = text.transform.parent.gameObject.AddComponent<CinemaAction_Script>();
			say.TypingSpeed = 20;
			say.ScriptObjects = new List<GameObject> { text };
		}
		CinemaFactory.GetFactory().AddObject(cinema);
		return cinema;
	}

	static string Said(CinemaDialog dialog, int index)
	{
		return dialog.transform.Find("Sequences/Talk/Actions/Say" + index + "/Text").GetComponent<TextMesh>().text;
	}

	[Fact]
	public void CinemaTypesItsScriptsInTurnAndThenReportsOk()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			GameObject prefab = Cinema("Cinema_Talk", "Hello (hero)!", "Bye.");
			int oks = 0;
			CinemaDialog dialog = (CinemaDialog)DialogBase.SpawnDialog(prefab, (d, button, down) => oks += button.ButtonId == "OkButton" && !down ? 1 : 0);
			dialog.SetStringMacro("(hero)", "Ari");

			Assert.True(StandInClient.RunUntil(() => Said(dialog, 0).Length > 0));
			Assert.StartsWith(Said(dialog, 0), "Hello Ari!");
			Assert.NotEqual("Hello Ari!", Said(dialog, 0));
			Assert.True(StandInClient.RunUntil(() => Said(dialog, 1) == "Bye."));
			Assert.Equal("Hello Ari!", Said(dialog, 0));
			Assert.True(StandInClient.RunUntil(() => oks > 0));
			Engine.RunFrame(0.02f);
			Assert.Equal(1, oks);
		}
	}

	[Fact]
	public void StoryCinemaSceneShowsTheQueuedStoryThenLoadsTheNextScene()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			client.AddScene("CinemaScene");
			client.AddScene("LoadingScene", () => { });
			GlobalLoadingScene.ClearFullLoadingScene();
			GlobalLoadingScene.AddLoadingScene(BattleStarter.MakeLoadingSceneInfoForStory("infinite_Normal_tower_1_Before", false)); // the story and cinema shipped in Resources

			BattleStarter.LoadScenesForSinglePlay(null, false, "MainMenu", true);

			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "CinemaScene"));
			CinemaDialog dialog = null;
			Assert.True(StandInClient.RunUntil(() => (dialog = Object.FindObjectsOfType<CinemaDialog>().FirstOrDefault()) != null && Said(dialog, 0) == "Welcome, player."));
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "LoadingScene"));
			Assert.Equal("MainMenu", GlobalLoadingScene.DanglingLoadingSceneInfo.LoadingSceneName);
		}
	}

	[Fact]
	public void StageStoriesAreClearedOnceWithTheBattleLineup()
	{
		using (StandInClient client = new StandInClient())
		{
			UseStories();
			client.LogIn();
			StoryManager stories = StoryManager.GetStoryManager();

			stories.OnEnterBattle(Stage);
			Assert.True(stories.IsClearedStory("Story_Enter"));
			Assert.Equal(GameInfo.GetMyUserData().FindBattleInLeader(Stage.BattleId).character_info_id, stories.FindStoryStatus("Story_Enter").StoryCharacters[0].ChracterId);
			Assert.Equal(3, stories.FindStoryStatus("Story_Enter").StoryCharacters.Count);

			Assert.Equal(string.Empty, stories.OnEndBattle(Stage, GameStage.GAME_END_TYPE.battle_end_failed));
			Assert.Equal("Story_After", stories.OnEndBattle(Stage, GameStage.GAME_END_TYPE.battle_end_clear));
			Assert.Equal(string.Empty, stories.OnEndBattle(Stage, GameStage.GAME_END_TYPE.battle_end_clear));
		}
	}

	/// <summary>
	/// J146 [dev]: the schemas built from the cinema prefabs (CinemaPrefabInfo and the
	/// battle_difficulty_chapter_stage_type name) give back the story schema Resources ships; each
	/// storage type keeps to its own list.
	/// </summary>
	[Fact]
	public void SchemasBuiltFromTheCinemasGiveBackTheShippedStories()
	{
		using (new StandInClient())
		{
			StorySchema stories = new GameObject("StorySchema").AddComponent<StorySchema>();
			stories.LoadFromCinemaFactory(CinemaPrefabInfo.STORAGE_TYPE.CHARACTER_STORY);
			StorySchema.StoryData shipped = ManualFactory.GetFactory().FindPrefabComponent<StorySchema>("StorySchema").StoryList.Single();
			StorySchema.StoryData built = stories.StoryList.Single();
			Assert.Equal(shipped.StoryId, built.StoryId);
			Assert.Equal(shipped.StoryType, built.StoryType);
			Assert.True(shipped.GameId.IsEqual(built.GameId));

			stories.LoadFromCinemaFactory(CinemaPrefabInfo.STORAGE_TYPE.OWNERLESS_STORY);
			Assert.Empty(stories.StoryList);
			TutorialSchema tutorials = new GameObject("TutorialSchema").AddComponent<TutorialSchema>();
			tutorials.LoadFromCinemaFactory();
			Assert.Equal(ManualFactory.GetFactory().FindPrefabComponent<TutorialSchema>("TutorialSchema").TutorialList, tutorials.TutorialList);
		}
	}

	static string Stored(StandInClient client, string key)
	{
		lock (client.Servers.Store.Sync)
			return StringUtil.Base64StringToString(Menus.Me(client).Storages[key]);
	}

	[Fact]
	public void LobbyPlaysADueTutorialOnceAndSavesIt()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			Cinema("Tutorial_UpgradeSkill", "Upgrade your skill.");
			GameInfo.GetMyUserData().DbCharacterInfoList.DbCharacterInfos.First(x => x.character_type == 0).star_level = 2;

			new GameObject("MainMenu").AddComponent<MainMenu>();
			Menus.Settle();

			Assert.Single(Object.FindObjectsOfType<CinemaDialog>());
			Assert.Equal("{\"Version\":1,\"Contents\":[\"Tutorial_NewUser\",\"Tutorial_UpgradeSkill\"]}", Stored(client, "tutorial"));
			Assert.Equal(string.Empty, TutorialManager.GetTutorialManager().FindTutorialOnMainMenu());
		}
	}

	[Fact]
	public void KeyStoragesComeBackAtLoginAndOnlyChangesAreReported()
	{
		using (StandInClient client = new StandInClient())
		{
			UseStories();
			lock (client.Servers.Store.Sync)
			{
				StoredUser me = client.Servers.Store.CreateUser("android", "player@localhost", string.Empty, "player");
				me.Storages["tutorial"] = StringUtil.StringToBase64String("{\"Version\":1,\"Contents\":[\"Tutorial_NewUser\"]}");
				me.Storages["story"] = StringUtil.StringToBase64String("{\"Version\":1,\"Contents\":{\"Story_Enter\":{\"characters\":[[2,3,\"\"]]}}}");
			}
			client.LogIn();

			Assert.True(TutorialManager.GetTutorialManager().IsClearedTutorial("Tutorial_NewUser"));
			Assert.Equal(3, StoryManager.GetStoryManager().FindStoryStatus("Story_Enter").StoryCharacters[0].StarLevel);
			Assert.Null(ServerStorageForClient.MakeServerReportingSendData());

			TutorialManager.GetTutorialManager().ClearTutorial("Tutorial_UpgradeSkill");
			JSONObject report = ServerStorageForClient.MakeServerReportingSendData();
			Assert.Equal(new[] { "tutorial" }, report.keys);
			Assert.Equal("{\"Version\":1,\"Contents\":[\"Tutorial_NewUser\",\"Tutorial_UpgradeSkill\"]}", StringUtil.Base64StringToString(report.GetField("tutorial").str));
			ServerStorageForClient.GetServerStorageForClient().OnReportedToServer();
			Assert.Null(ServerStorageForClient.MakeServerReportingSendData());
		}
	}
}
