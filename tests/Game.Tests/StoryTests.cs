/*
 * Tests cinemas, stage stories, tutorials and the key storages that save them, driving a
 * StandInClient frame by frame. Cinema builds a dialog prefab in code and registers it with
 * CinemaFactory. UseStories adds a story schema for Stage to ManualFactory before login. The long
 * stage test plays through the forest's second stage from the lobby. Playing, Holds and TapOn wait
 * for a cinema, check that it stays on screen, and end it. Stored decodes a user's Base64 storage
 * from the server store, so saved tutorial and story progress can be checked as JSON text.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Cinema, story and tutorial. Stories and cinemas are made here and put in their factories, besides the stories Resources ships.</summary>
public class StoryTests
{
	/// <summary>
	/// Chapter "forest", stage index 0, shared by UseStories and the lineup test.
	/// </summary>
	internal static readonly GameInfo.GameId Stage = new GameInfo.GameId { BattleId = "adventure_battle", ChapterId = "forest", StageIndexId = 0 };

	/// <summary>The story schema: a story on entering the first forest stage and one after clearing it.</summary>
	internal static void UseStories()
	{
		// Both tests that use this call it before LogIn, and the schema reaches StoryManager only
		// through ManualFactory.
		StorySchema schema = Menus.Asset("StorySchema").AddComponent<StorySchema>();
		schema.StoryList.Add(new StorySchema.StoryData { StoryId = "Story_Enter", StoryType = StorySchema.STORY_TYPE.Enter, GameId = Stage });
		schema.StoryList.Add(new StorySchema.StoryData { StoryId = "Story_After", StoryType = StorySchema.STORY_TYPE.After, GameId = Stage });
		ManualFactory.GetFactory().AddObject(schema.gameObject);
	}

	/// <summary>A cinema prefab (in the CinemaFactory) of one sequence that types each script in turn, 20 letters a second.</summary>
	internal static GameObject Cinema(string cinemaId, params string[] scripts)
	{
		GameObject cinema = Menus.Asset(cinemaId);
		// The dialog's ScriptTypingSpeed is 1, while each Say action gets a TypingSpeed of 20.
		cinema.AddComponent<CinemaDialog>().ScriptTypingSpeed = 1;
		Menus.Child(cinema, "OkButton").AddComponent<GuiButton>().ButtonId = "OkButton";
		Menus.Child(cinema, "Sequences/Talk").AddComponent<CinemaSequence>();
		for (int i = 0; i < scripts.Length; i++)
		{
			// Each script gets its own Say{i} action under Sequences/Talk/Actions, with a Text
			// child whose TextMesh the action types into.
			GameObject text = Menus.Child(cinema, "Sequences/Talk/Actions/Say" + i + "/Text");
			text.AddComponent<TextMesh>();
			// The text is keyed by CinemaAction_Script.MultiLanguageKey and given only for the
			// current game language.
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
		// Reads what the i-th Say action has typed so far.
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
			// Counts only OkButton releases, where down is false.
			CinemaDialog dialog = (CinemaDialog)DialogBase.SpawnDialog(prefab, (d, button, down) => oks += button.ButtonId == "OkButton" && !down ? 1 : 0);
			dialog.SetStringMacro("(hero)", "Ari");

			Assert.True(StandInClient.RunUntil(() => Said(dialog, 0).Length > 0));
			// The arguments run opposite to the usual order: the text typed so far must be a
			// prefix of "Hello Ari!", which checks the macro was replaced. The next line shows the
			// text is still unfinished.
			Assert.StartsWith(Said(dialog, 0), "Hello Ari!");
			Assert.NotEqual("Hello Ari!", Said(dialog, 0));
			Assert.True(StandInClient.RunUntil(() => Said(dialog, 1) == "Bye."));
			// By the time the second line is done, the first must be complete.
			Assert.Equal("Hello Ari!", Said(dialog, 0));
			Assert.True(StandInClient.RunUntil(() => oks > 0));
			// One more frame must not report Ok a second time.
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
			// The LoadingScene is given an empty action, so reaching it only changes
			// Engine.CurrentScene.
			client.AddScene("LoadingScene", () => { });
			GlobalLoadingScene.ClearFullLoadingScene();
			GlobalLoadingScene.AddLoadingScene(BattleStarter.MakeLoadingSceneInfoForStory("infinite_Normal_tower_1_Before", false)); // the story and cinema shipped in Resources

			BattleStarter.LoadScenesForSinglePlay(null, false, "MainMenu", true);

			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "CinemaScene"));
			CinemaDialog dialog = null;
			// The dialog is captured inside the condition so that Said can read it once it exists.
			Assert.True(StandInClient.RunUntil(() => (dialog = Object.FindObjectsOfType<CinemaDialog>().FirstOrDefault()) != null && Said(dialog, 0) == "Welcome, player."));
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "LoadingScene"));
			// After the story, the pending loading info still points at the MainMenu target passed
			// in.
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
			// The story's first character is the battle's leader, and the lineup holds 3
			// characters.
			Assert.Equal(GameInfo.GetMyUserData().FindBattleInLeader(Stage.BattleId).character_info_id, stories.FindStoryStatus("Story_Enter").StoryCharacters[0].ChracterId);
			Assert.Equal(3, stories.FindStoryStatus("Story_Enter").StoryCharacters.Count);

			// A failed battle returns no story. The first clear returns Story_After, and a second
			// clear returns nothing, so the After story is given once.
			Assert.Equal(string.Empty, stories.OnEndBattle(Stage, GameStage.GAME_END_TYPE.battle_end_failed));
			Assert.Equal("Story_After", stories.OnEndBattle(Stage, GameStage.GAME_END_TYPE.battle_end_clear));
			Assert.Equal(string.Empty, stories.OnEndBattle(Stage, GameStage.GAME_END_TYPE.battle_end_clear));
		}
	}

	/// <summary>
	/// [dev] The schemas built from the cinema prefabs (CinemaPrefabInfo and the
	/// battle_difficulty_chapter_stage_type name) give back the story schema Resources ships; each
	/// storage type keeps to its own list.
	/// </summary>
	[Fact]
	public void SchemasBuiltFromTheCinemasGiveBackTheShippedStories()
	{
		using (new StandInClient())
		{
			// One schema object is reused for both storage types, so each load must replace its
			// list for the comparison to hold.
			StorySchema stories = new GameObject("StorySchema").AddComponent<StorySchema>();
			foreach ((CinemaPrefabInfo.STORAGE_TYPE storage, string schema) in new[] { (CinemaPrefabInfo.STORAGE_TYPE.CHARACTER_STORY, "StorySchema"), (CinemaPrefabInfo.STORAGE_TYPE.OWNERLESS_STORY, "OwnerlessStorySchema") })
			{
				stories.LoadFromCinemaFactory(storage);
				List<StorySchema.StoryData> shipped = ManualFactory.GetFactory().FindPrefabComponent<StorySchema>(schema).StoryList;
				// Ids are compared sorted, then each built entry's type and GameId are matched
				// against the shipped entry with the same id.
				Assert.Equal(shipped.Select(x => x.StoryId).OrderBy(x => x), stories.StoryList.Select(x => x.StoryId).OrderBy(x => x));
				foreach (StorySchema.StoryData built in stories.StoryList)
				{
					StorySchema.StoryData listed = shipped.Single(x => x.StoryId == built.StoryId);
					Assert.Equal(listed.StoryType, built.StoryType);
					Assert.True(listed.GameId.IsEqual(built.GameId));
				}
			}
			TutorialSchema tutorials = new GameObject("TutorialSchema").AddComponent<TutorialSchema>();
			tutorials.LoadFromCinemaFactory();
			// Assert.Equal on the two lists compares them element by element, in order.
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
			// Raising a type-0 character to star level 2 makes Tutorial_UpgradeSkill due, as the
			// saved storage then shows.
			GameInfo.GetMyUserData().DbCharacterInfoList.DbCharacterInfos.First(x => x.character_type == 0).star_level = 2;

			// MainMenu is created directly instead of through a lobby, and Settle runs it before
			// the checks.
			new GameObject("MainMenu").AddComponent<MainMenu>();
			Menus.Settle();

			Assert.Single(Object.FindObjectsOfType<CinemaDialog>());
			Assert.True(StandInClient.RunUntil(() => Views.Screen().Contains("\"player님, 영웅의 등급이 올랐습니다. 스킬 메뉴에서 스킬을 강화해 보세요.\"")), Views.Screen());
			// The tutorial is appended to the saved list, so it is not played again.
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
				// The user is created before login with saved storages. In the story entry's
				// character triple [2,3,""], the 3 is read back as StarLevel.
				me.Storages["tutorial"] = StringUtil.StringToBase64String("{\"Version\":1,\"Contents\":[\"Tutorial_NewUser\"]}");
				me.Storages["story"] = StringUtil.StringToBase64String("{\"Version\":1,\"Contents\":{\"Story_Enter\":{\"characters\":[[2,3,\"\"]]}}}");
			}
			client.LogIn();

			Assert.True(TutorialManager.GetTutorialManager().IsClearedTutorial("Tutorial_NewUser"));
			Assert.Equal(3, StoryManager.GetStoryManager().FindStoryStatus("Story_Enter").StoryCharacters[0].StarLevel);
			// Storages that only came from login are not reported as changes.
			Assert.Null(ServerStorageForClient.MakeServerReportingSendData());

			TutorialManager.GetTutorialManager().ClearTutorial("Tutorial_UpgradeSkill");
			JSONObject report = ServerStorageForClient.MakeServerReportingSendData();
			// Only the changed key, tutorial, is reported, carrying the full updated list.
			Assert.Equal(new[] { "tutorial" }, report.keys);
			Assert.Equal("{\"Version\":1,\"Contents\":[\"Tutorial_NewUser\",\"Tutorial_UpgradeSkill\"]}", StringUtil.Base64StringToString(report.GetField("tutorial").str));
			// OnReportedToServer clears the pending change, so the next report is null again.
			ServerStorageForClient.GetServerStorageForClient().OnReportedToServer();
			Assert.Null(ServerStorageForClient.MakeServerReportingSendData());
		}
	}
	/// <summary>Runs frames until the cinema of that story is playing.</summary>
	internal static CinemaDialog Playing(string storyId)
	{
		CinemaDialog cinema = null;
		// The screen dump becomes the failure message if the cinema never appears.
		Assert.True(StandInClient.RunUntil(() => (cinema = Object.FindObjectsOfType<CinemaDialog>().FirstOrDefault(x => x.name == storyId)) != null, 15), Views.Screen());
		return cinema;
	}

	/// <summary>The cinema's line shows, and two seconds of frames leave it playing with its line on the screen.</summary>
	internal static void Holds(CinemaDialog cinema, string line)
	{
		Assert.True(StandInClient.RunUntil(() => Views.Screen().Contains("\"" + line + "\"")), Views.Screen());
		// 100 frames of 0.02 s make the two seconds. The cinema != null check uses Unity's
		// equality, under which a destroyed object compares equal to null.
		for (int i = 0; i < 100; i++)
			Engine.RunFrame(0.02f);
		Assert.True(cinema != null);
		Assert.Contains("\"" + line + "\"", Views.Screen());
	}

	/// <summary>Taps NextButton, which lets the cinema end.</summary>
	internal static void TapOn(CinemaDialog cinema)
	{
		Views.Tap("NextButton");
		// Ending is shown either by the cinema being destroyed or by it moving past its first
		// sequence.
		Assert.True(StandInClient.RunUntil(() => cinema == null || cinema.SequenceIndex > 0));
	}

	/// <summary>
	/// The second forest stage, started from the lobby, plays its Enter story (the leader and a
	/// goblin spawned, the leader walked up, its line shown, both held until NextButton is tapped, then destroyed), its Boss
	/// story at the boss part and its After story once cleared, each once; the next visit plays the
	/// ownerless Boss story instead.
	/// </summary>
	[Fact]
	public void SecondForestStagePlaysItsStoriesOnce()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			lock (client.Servers.Store.Sync)
				Menus.Me(client).ClearedIndex["forest"] = 0;
			Views.EnterLobby(client);
			StartSecondStage();

			CinemaDialog enter = Playing("adventure_Normal_forest_2_Enter");
			Holds(enter, "player: 고블린들이 이 숲을 지키고 있다. 몰아내자!");
			Character leader = enter.FindCinemaSpawnedObjectComponent<Character>("LeaderActor");
			Character foe = enter.FindCinemaSpawnedObjectComponent<Character>("FoeActor");
			Assert.Equal(-400, leader.transform.position.x, 0);
			Assert.Equal(GameInfo.GetMyUserData().FindBattleInLeader("adventure_battle").CharacterInfoName, leader.CharacterGameData.CharacterInfoName);
			Assert.Equal(2, enter.FindCinemaObjects("Actors").Count);
			TapOn(enter);
			// Unity's null comparison holds for destroyed objects, so both spawned actors must
			// have been destroyed.
			Assert.True(leader == null && foe == null);
			// The stage object is kept so that the later Kill after the boss story acts on the
			// same stage.
			GameStage stage = Fight();
			Kill(stage);
			CinemaDialog boss = Playing("adventure_Normal_forest_2_Boss");
			Holds(boss, "고블린: 아무도 내 숲에서 못 나간다!");
			TapOn(boss);
			Fight();
			Kill(stage);
			BattleJobTests.WaitFor("StageResultHomeButton");
			Views.Tap("StageResultHomeButton");

			CinemaDialog after = Playing("adventure_Normal_forest_2_After");
			Assert.Equal("CinemaScene", Engine.CurrentScene);
			Holds(after, "player: 고블린들이 물러갔다. 숲이 다시 조용해졌다.");
			TapOn(after);
			Assert.True(StandInClient.RunUntil(() => Object.FindObjectOfType<MainMenu>() != null, 10));
			// The cleared After story is saved in the "story" storage.
			Assert.Contains("adventure_Normal_forest_2_After", Stored(client, "story"));

			// The next visit: no Enter story; at the boss the ownerless one, as the stage's Boss story is played.
			Menus.Settle();
			StartSecondStage();
			stage = Fight();
			// No cinema may play on entering, because the Enter story already played.
			Assert.Empty(Object.FindObjectsOfType<CinemaDialog>());
			Assert.Contains("StageEvent_StageBossUi(Clone): \"숲 2\", \"고블린의 숲\"", Views.Screen());
			Assert.True(StandInClient.RunUntil(() => !Views.Screen().Contains("StageEvent_StageBossUi"), 10), Views.Screen());
			Kill(stage);
			CinemaDialog ownerless = Playing("ownerless_adventure_Normal_forest_2_Boss");
			Holds(ownerless, "커다란 고블린이 길을 막아선다!");
			TapOn(ownerless);
			Kill(Fight());
			BattleJobTests.WaitFor("StageResultHomeButton");
			// The ownerless story is saved in its own "ownerless_story" storage.
			Assert.Contains("ownerless_adventure_Normal_forest_2_Boss", Stored(client, "ownerless_story"));
		}
	}

	static void StartSecondStage()
	{
		Views.Tap("AdventureBattleButton");
		// Selects the forest chapter on Normal, then map "1", the stage after index 0.
		Views.Tap("StageEnterButton", "forest.Normal");
		Views.Tap("MapSelectionButton", "1");
		Views.Tap("StageStartButton");
		Views.Tap("StartButton");
	}

	static GameStage Fight()
	{
		// Waits until the battle state reaches STATE_FIGHT_ENEMY, then hands back the current
		// GameStage.
		Assert.True(StandInClient.RunUntil(() => BattleJobTests.State() == GameStateContextBattle.STAGE_GAME_STATE.STATE_FIGHT_ENEMY, 10));
		return GameStage.GetGameStage();
	}

	static void Kill(GameStage stage)
	{
		// Kills every character in the enemy troop at this moment, which lets the stage move on.
		BattleJobTests.Kill(stage, stage.GetMyEnemyTroop().Characters);
	}
}
