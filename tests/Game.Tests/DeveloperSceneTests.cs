using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using StandInPlayer;
using UnityEngine;
using Xunit;

/// <summary>
/// The developers' test scenes: the skill viewer, the scenario stage and
/// the packet test, each loaded from its shipped scene file as the player starts it by name, then
/// driven by the player's clicks and holds (the stand-alone puzzle is in PuzzleTests).
/// </summary>
public class DeveloperSceneTests
{
	/// <summary>Loads the scene as `dotnet run --project stubs/Player -- &lt;scene&gt;` does.</summary>
	static void Load(string scene)
	{
		Program.RegisterScenes();
		Engine.LoadScene(scene);
	}

	/// <summary>The player's `click &lt;label&gt;`: the OnGUI button drawn with that text, and the two frames after.</summary>
	static void Click(string label)
	{
		Assert.True(Phone.Click(label), "no button " + label + " on the screen:\n" + Phone.Screen());
		Engine.RunFrame(0.02f);
		Engine.RunFrame(0.02f);
	}

	/// <summary>The skill viewer: a character's button spawns it for the pad, a held key walks it right, a skill's button plays that skill, and a monster set to fight it fights until one falls.</summary>
	[Fact]
	public void SkillViewerSpawnsMovesPlaysSkillsAndFights()
	{
		using (new StandInClient())
		{
			Load("SkillViewer");
			Engine.RunFrame(0.02f);
			Click("Character_Knight");
			CharacterSelector selector = Object.FindObjectOfType<CharacterSelector>();
			Character knight = selector.SpawnedCharacter;
			float x = knight.transform.position.x;

			// The player's `hold Right 1`.
			Input.SetButton("Right", true);
			for (int i = 0; i < 20; i++)
				Engine.RunFrame(0.05f);
			Input.SetButton("Right", false);
			Assert.True(knight.transform.position.x > x);

			Click("Skill_Knight_Slash");
			Assert.Equal("Skill_Knight_Slash", knight.GetPlayingSkill().name);

			Click("spawn monster");
			Click("fight monster");
			Character monster = selector.SpawnedMonster;
			for (int i = 0; i < 10000 && !knight.IsDead() && !monster.IsDead(); i++)
				Engine.RunFrame(0.1f);
			Assert.True(knight.IsDead());
		}
	}

	/// <summary>The scenario stage: its stage starts its scenario context, which makes a left and a right team, each with its player, and sets them idle.</summary>
	[Fact]
	public void ScenarioStageStartsWithTwoIdleTeams()
	{
		using (new StandInClient())
		{
			Load("ScenarioStage");
			Engine.RunFrame(0.02f);

			Assert.IsType<GameStateContextScenario>(GameStage.GetGameStage().GetGameStateContext());
			PlayerManager players = GameInfo.GetPlayerManager();
			Assert.Equal(PlayTeam.TEAM_PLACE.LEFT_TEAM, players.FindPlayer(100000000000).OwnerTeam.TeamPlace);
			Assert.Equal(PlayTeam.TEAM_PLACE.RIGHT_TEAM, players.FindPlayer(100000000001).OwnerTeam.TeamPlace);
		}
	}

	/// <summary>The packet test: its packets reach the server one at a time in their order, the second t3 sent from the first one's answer and t4 once the manual packet's waiting object is gone.</summary>
	[Fact]
	public void PacketTestSendsItsPacketsInSequence()
	{
		using (new StandInClient())
		using (HttpListener server = new HttpListener())
		{
			string url = "http://127.0.0.1:" + GameServer.HttpServerBase.FreePort() + "/";
			server.Prefixes.Add(url);
			server.Start();
			List<string> bodies = new List<string>();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext context = server.GetContext();
						lock (bodies)
							bodies.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
						context.Response.Close();
					}
				}
				catch (HttpListenerException)
				{
				}
			}) { IsBackground = true }.Start();

			Load("HttpPacketTest");
			// The inspector's part: the scene's Url names the stand-in server's fixed port.
			Object.FindObjectOfType<HttpPacketTest>().Url = url;
			Assert.True(StandInClient.RunUntil(() => bodies.Count == 6, 15));
			Assert.Equal(new[] { "{\"t1\":\"1\"}", "{\"t2\":\"1\"}", "{\"t2\":\"2\"}", "{\"t3\":\"1\"}", "{\"t3\":\"2\"}", "{\"t4\":\"1\"}" }, bodies);
		}
	}
}
