using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Battle in a stage: a single-player stage started as the party menu starts it
/// (BattleStarter, the loading scene, the stage map scene whose StageEnter starts the GameStage and
/// its GameStateContextBattle), on the level design, characters, skills and stage prefabs of
/// Resources/. The jobs are reached from the lobby through the shipped views (ViewStage) and the stage's
/// buttons tapped as the player taps them; the tests of rules start the stage directly (Stage). The
/// battle rules themselves (damage, spells, AI, relay) are in BattleRuleTests and its neighbours.
/// </summary>
public class BattleJobTests
{
	/// <summary>The stage's battle state.</summary>
	internal static GameStateContextBattle.STAGE_GAME_STATE State()
	{
		GameStateContext context = GameStage.GetGameStage() == null ? null : GameStage.GetGameStage().GetGameStateContext();
		if (context == null)
			return GameStateContextBattle.STAGE_GAME_STATE.STATE_NONE;
		return (GameStateContextBattle.STAGE_GAME_STATE)(int)typeof(GameStateContext).GetField("GameState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
	}

	/// <summary>Logs in and starts the stage as the party menu does; returns once its first wave is spawned.</summary>
	internal static GameStage Stage(StandInClient client, Action inScene = null)
	{
		client.LogIn();
		client.AddScene("LoadingScene");
		client.AddScene("Map_Field", () =>
		{
			GameObject scene = (GameObject)Object.Instantiate(Resources.Load("Scenes/StageMap"));
			while (scene.transform.childCount > 0)
				scene.transform.GetChild(0).parent = null;
			Object.DestroyImmediate(scene);
			if (inScene != null)
				inScene();
		});
		client.AddScene("MainMenu", () => { });
		BattleStarter.LoadScenesForSinglePlay(StageEntryTests.FirstStage(), true, string.Empty, true);
		Assert.True(StandInClient.RunUntil(() => State() == GameStateContextBattle.STAGE_GAME_STATE.STATE_FIGHT_ENEMY, 10));
		return GameStage.GetGameStage();
	}

	/// <summary>From the lobby through the adventure map and party menu to the first stage's fight, as the player taps it.</summary>
	internal static GameStage ViewStage(StandInClient client)
	{
		Views.EnterLobby(client);
		StageEntryTests.OpenParty();
		Views.Tap("StartButton");
		Assert.True(StandInClient.RunUntil(() => State() == GameStateContextBattle.STAGE_GAME_STATE.STATE_FIGHT_ENEMY, 10));
		return GameStage.GetGameStage();
	}

	/// <summary>Runs frames until the button is on the screen.</summary>
	internal static void WaitFor(string buttonId)
	{
		Assert.True(StandInClient.RunUntil(() => Object.FindObjectsOfType<GuiButton>().Any(x => x.ButtonId == buttonId), 10), Views.Screen());
	}

	/// <summary>
	/// Lethal hits (Character.AttackByWeapon, the end of every weapon) by the first hero on the victims,
	/// dealt during the next frame as weapons deal them.
	/// </summary>
	internal static void Kill(GameStage stage, IEnumerable<Character> victims)
	{
		stage.StartCoroutine(InNextFrame(() =>
		{
			foreach (Character victim in victims.Where(x => x != null).ToList())
				Kill(stage, victim);
		}));
		Engine.RunFrame(0.02f);
	}

	static System.Collections.IEnumerator InNextFrame(Action action)
	{
		yield return null;
		action();
	}

	static void Kill(GameStage stage, Character victim)
	{
		Character hero = stage.GetMyTroop().Characters.First(x => x != null);
		WeaponObject weapon = new GameObject("Weapon").AddComponent<WeaponObject>();
		weapon.GetWeaponParamData().CharacterOwnedSkill = hero.GetOwnedSkills()[0];
		weapon.GetWeaponParamData().SkillPrefab = hero.GetOwnedSkills()[0].SkillPrefab;
		weapon.GetWeaponParamData().OnAttackPower = 1e6f;
		weapon.GetWeaponParamData().AttackerCharacterId = hero.CharacterGameData.character_id;
		weapon.GetWeaponParamData().AttackerPlayerId = GameInfo.GetMyUserId();
		typeof(WeaponObject).GetField("OwnerCharacter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(weapon, hero);
		bool destroyed;
		Character.AttackByWeapon(hero, victim, weapon, out destroyed);
	}

	/// <summary>
	/// The party and the wave are set up, the party beats the wave on its own and
	/// catches its drops (the server's soulstone drop), and the server settles the gold, the drops, the clear
	/// and the quests the kills advanced; the result screen counts up the gold and the exp and opens the drops
	/// in its reward slots; Next starts the next stage.
	/// </summary>
	[Fact]
	public void PartyWinsTheStageAndTheServerSettlesIt()
	{
		using (StandInClient client = new StandInClient())
		{
			UnityEngine.Random.seed = 1;
			client.Servers.Settings.BattleDrops.RemoveAll(x => x.TableType != "soulstones");
			GameStage stage = ViewStage(client);
			List<Character> heroes = stage.GetMyTroop().Characters;
			List<Character> wave = stage.GetMyEnemyTroop().Characters;
			Assert.Equal(4, heroes.Count(x => x != null && x.IsAlive())); // three heroes and the Wolf
			// The first stage's one part spawns its goblin twice (SpawnRepeatCount 2).
			Assert.Equal(2, wave.Count(x => x != null && x.IsAlive()));
			DbBattleRuntimeData runtime = GameInfo.GetGameInfo().BattleRuntime;
			int gold;
			lock (client.Servers.Store.Sync)
				gold = Menus.Me(client).GetItem("Item_Gold");

			Assert.True(StandInClient.RunUntil(() => State() == GameStateContextBattle.STAGE_GAME_STATE.STATE_BATTLE_RESULT, 20));
			Assert.Equal(runtime.monster_gold, stage.GetStageEarningGold());
			Assert.True(StandInClient.RunUntil(() => Views.Screen().Contains("QuitButton, \"" + runtime.monster_gold + "\"")), Views.Screen()); // the coins reached DeathGold
			Assert.Equal(runtime.drop_item_indices.Count(x => x != -1), runtime.UserCaughtRewardItems.Count);
			lock (client.Servers.Store.Sync)
			{
				Assert.Empty(Menus.Me(client).Battles);
				Assert.Equal(gold + runtime.monster_gold, Menus.Me(client).GetItem("Item_Gold"));
				Assert.Equal(runtime.UserCaughtRewardItems.Count, Menus.Me(client).Soulstones.Count);
				Assert.Equal(2, (int)Menus.Me(client).Quests["Daily"]["MonsterKillNoname"]["counts"][0]);
				Assert.Equal(2, (int)Menus.Me(client).Quests["Normal"]["MonsterKill"]["counts"][0]);
			}
			Assert.Equal(runtime.UserCaughtRewardItems.Count, GameInfo.GetMyUserData().DbSoulstoneList.DbSoulstones.Count);
			Assert.Equal(gold + runtime.monster_gold, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
			Assert.Equal(1, GameInfo.GetGameInfo().GetMapCursorGameId().StageIndexId);
			// The first stage's clear is kept on both sides, so the next stage is open now and at the next login.
			Assert.Equal(0, GameInfo.GetMyUserData().DbUserInfo.GetClearedIndex("forest"));
			lock (client.Servers.Store.Sync)
				Assert.Equal(0, Menus.Me(client).ClearedIndex["forest"]);

			WaitFor("StageResultNextButton");
			Transform result = Object.FindObjectOfType<StageEvent_StageResultUi>().transform.Find("ResultDialog/ResultGroup");
			Func<string, string> text = path => result.Find(path).GetComponent<TextMesh>().text;
			Assert.True(StandInClient.RunUntil(() => text("GoldEarnedText") == runtime.monster_gold.ToString("N0") && text("UserInfo/ExpText") == "+" + client.Servers.Settings.MonsterExp
				&& result.Find("Players/Player0/RewardSlots/RewardSlot0/Reward/StarLevel").gameObject.activeSelf), Views.Screen());
			Assert.True(runtime.UserCaughtRewardItems.Count > 0);
			for (int i = 0; i < runtime.UserCaughtRewardItems.Count; i++)
				Assert.Equal(GameInfo.GetMyUserData().DbSoulstoneList.DbSoulstones[i].star_level.ToString(), text("Players/Player0/RewardSlots/RewardSlot" + i + "/Reward/StarLevel/StarLevelText"));
			Views.Tap("StageResultNextButton");
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "LoadingScene"));
			lock (client.Servers.Store.Sync)
				Assert.Equal(1, Menus.Me(client).Battles.Values.Single().StageIndexId);
		}
	}

	/// <summary>A party wiped out loses the stage, reported as failed; Home returns to the lobby.</summary>
	[Fact]
	public void LostStageIsReportedAndHomeReturnsToTheLobby()
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = ViewStage(client);
			Kill(stage, stage.GetMyTroop().Characters);
			Assert.True(StandInClient.RunUntil(() => State() == GameStateContextBattle.STAGE_GAME_STATE.STATE_BATTLE_RESULT));
			lock (client.Servers.Store.Sync)
			{
				Assert.Empty(Menus.Me(client).Battles);
				Assert.Equal(0, Menus.Me(client).UserExp);
			}
			Assert.Equal(0, GameInfo.GetGameInfo().GetMapCursorGameId().StageIndexId);

			WaitFor("StageResultHomeButton");
			Views.Tap("StageResultHomeButton");
			Assert.True(StandInClient.RunUntil(() => Object.FindObjectOfType<MainMenu>() != null, 10));
		}
	}

	/// <summary>The stage's buttons as the player taps them: a hero's skill, the creature's skill, a puzzle block, auto play, speed, pause and continue, quit.</summary>
	[Fact]
	public void StageButtonsDriveTheBattle()
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = ViewStage(client);
			GuiButton skill = Object.FindObjectsOfType<GuiButton>().Single(x => x.ButtonId == "SkillButton.0.0");
			string[] parts = skill.UserExtendId.Split('.');
			Character hero = stage.GetMyTroop().FindCharacter(ulong.Parse(parts[0]));
			Views.Tap("SkillButton.0.0");
			Assert.Equal(parts[1], hero.GetPlayingOwnedSkill().SkillTreeDataPrefab.SkillTreeName);

			Character creature = stage.GetMyTroop().Characters.Single(x => x != null && x.CharacterGameData.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE);
			Character.CharacterOwnedSkill bite = creature.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);
			bite.AddAttackPoint(bite.GetCoolAttackPoint());
			Views.Tap("CreatureSkillButton");
			Assert.Same(bite, creature.GetPlayingOwnedSkill());

			Assert.True(StandInClient.RunUntil(() => Object.FindObjectOfType<CombinePuzzleBlockContainerPool>().ActiveContainers.Any(x => x.IsBlockReached())));
			CombinePuzzleBlockContainer head = Object.FindObjectOfType<CombinePuzzleBlockContainerPool>().ActiveContainers.First(x => x.IsBlockReached());
			Views.Tap("PuzzleButton");
			Assert.Equal(0, head.GetPuzzleBlockCount());

			int auto = GameInfo.GetMyUserData().DbUserInfo.auto_play;
			Views.Tap("AutoPlayButton");
			Assert.Equal(1 - auto, GameInfo.GetMyUserData().DbUserInfo.auto_play);
			Views.Tap("X2Button");
			Assert.Equal(1.5f, Time.timeScale);

			Character monster = stage.GetMyEnemyTroop().Characters.First(x => x != null);
			Views.Tap("PauseButton");
			Vector3 paused = monster.transform.position;
			for (int i = 0; i < 20; i++)
				Engine.RunFrame(0.05f);
			Assert.Equal(paused, monster.transform.position);
			Views.Tap("ContinueButton");
			Assert.True(StandInClient.RunUntil(() => monster == null || monster.transform.position != paused));
			Views.Tap("QuitButton");
			Assert.True(Engine.QuitRequested);
		}
	}

	/// <summary>Exit in the pause dialog ends the battle on the server and returns to the lobby.</summary>
	[Fact]
	public void ExitFromThePauseDialogReturnsToTheLobby()
	{
		using (StandInClient client = new StandInClient())
		{
			ViewStage(client);
			Views.Tap("PauseButton");
			Views.Tap("ExitButton");
			Assert.True(StandInClient.RunUntil(() => Object.FindObjectOfType<MainMenu>() != null, 10));
			lock (client.Servers.Store.Sync)
				Assert.Empty(Menus.Me(client).Battles);
		}
	}

	/// <summary>
	/// A held pad key (the system default keys the pad reads through GameInput) moves the hero
	/// handed to the pad, who leaves user control when it is let go; the stage's pad option buttons
	/// switch the pad's centre, direction and display modes.
	/// </summary>
	[Fact]
	public void PadMovesTheControlledHeroAndItsButtonsSwitchThePadModes()
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = Stage(client);
			Character hero = stage.GetMyTroop().Characters.First(x => x != null);
			stage.SetUserControlCharacter(hero);
			float x = hero.transform.position.x;
			Input.SetButton("Left", true);
			Assert.True(StandInClient.RunUntil(() => hero.StateManager.GetCurrentState() is CharacterStateMoveUserControl));
			Assert.True(StandInClient.RunUntil(() => hero.transform.position.x < x - 10));
			Input.SetButton("Left", false);
			Assert.True(StandInClient.RunUntil(() => !(hero.StateManager.GetCurrentState() is CharacterStateMoveUserControl)));

			VirtualPad pad = SceneSystem.GetSystemObject<VirtualPad>("UserController");
			VirtualPad.PAD_CENTER_TYPE center = pad.PadCenterType;
			VirtualPad.PAD_DIR_TYPE direction = pad.PadDirType;
			pad.PadDisplayType = VirtualPad.PAD_DISPLAY_TYPE.PAD_DISPLAY_NONE;

			foreach (string option in new[] { "VPadFixedButton", "VPadDirButton", "VPadDisplayButton", "VPadDisplayButton" })
				Views.Tap(option);

			Assert.NotEqual(center, pad.PadCenterType);
			Assert.NotEqual(direction, pad.PadDirType);
			Assert.Equal(VirtualPad.PAD_DISPLAY_TYPE.PAD_DISPLAY_DIR_CURSOR, pad.PadDisplayType);
		}
	}

	/// <summary>When the leader falls, the next hero becomes leader and takes the leader's share of the block deck.</summary>
	[Fact]
	public void FallenLeaderHandsTheDeckShareToTheNewLeader()
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = Stage(client);
			Player me = GameInfo.GetPlayerManager().GetMe();
			CombinePuzzleBlockPipe pipe = stage.GetPuzzleBlockPipe();
			Func<ulong, int> share = id => pipe.RandomDeck.Count(x => pipe.BlockPrefabDataList[x].CharacterId == id);
			ulong leader = me.PlayingLeader.character_id;
			Assert.Equal(pipe.MainBlockGenerationChance, share(leader));

			Kill(stage, new[] { stage.GetMyTroop().FindCharacter(leader) });
			Assert.NotEqual(leader, me.PlayingLeader.character_id);
			Assert.Equal(pipe.MainBlockGenerationChance, share(me.PlayingLeader.character_id));
		}
	}

	/// <summary>A player whose puzzle is played for him (as after leaving a multiplayer battle) fires his heroes' chained skills untouched.</summary>
	[Fact]
	public void SimulatedPuzzleFiresTheHeroesSkills()
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = Stage(client);
			GameInfo.GetPlayerManager().GetMe().SetAsAutoUserPuzzleBlockPipeSkillTree("adventure_battle");
			List<Character> heroes = stage.GetMyTroop().Characters.Where(x => x != null).ToList();
			Func<bool> chaining = () => heroes.Any(x => x.GetPlayingOwnedSkill() != null && x.GetPlayingOwnedSkill().SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);
			Assert.False(chaining());

			Assert.True(StandInClient.RunUntil(chaining));
		}
	}

	/// <summary>The stage map's battlefield spell (a defence rally) reaches the characters of its target team (both, or the enemies' right side only) once its 3 s have run in the fight.</summary>
	[Theory]
	[InlineData(BattlefieldSpells.TARGET_TEAM.TARGET_TEAM_ALL, 50)]
	[InlineData(BattlefieldSpells.TARGET_TEAM.TARGET_TEAM_RIGHT, 0)]
	public void BattlefieldSpellReachesTheCharactersOnItsTime(BattlefieldSpells.TARGET_TEAM targetTeam, int heroGain)
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = ViewStage(client);
			stage.GetBattlefieldSpells().Spells[0].TargetTeam = targetTeam;
			Character hero = stage.GetMyTroop().Characters.First(x => x != null);
			Character goblin = stage.GetMyEnemyTroop().Characters.First(x => x != null);
			goblin.ApplyBaseStatus(100000, goblin.GetBaseStatus().Pw, goblin.GetBaseStatus().Speed);
			float defence = hero.GetCurrentCharacterStatus().Pd;
			float goblinDefence = goblin.GetCurrentCharacterStatus().Pd;

			for (int i = 0; i < 130; i++)
				Engine.RunFrame(0.02f);
			Assert.Equal(defence, hero.GetCurrentCharacterStatus().Pd);
			for (int i = 0; i < 30; i++)
				Engine.RunFrame(0.02f);
			Assert.Equal(defence + heroGain, hero.GetCurrentCharacterStatus().Pd);
			Assert.Equal(goblinDefence + 50, goblin.GetCurrentCharacterStatus().Pd);
		}
	}

	/// <summary>A relayed skill state, read as MultiplayGame reads it, whose skill this peer cannot find leaves the hero idle.</summary>
	[Fact]
	public void RelayedSkillStateWithAnUnknownSkillLeavesTheHeroIdle()
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = ViewStage(client);
			Character hero = stage.GetMyTroop().Characters.First(x => x != null);
			Character.CharacterOwnedSkill slash = hero.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);
			JSONObject sent = CharacterStateSkill.MakeStateParams(null, Vector3.zero, slash, false, false, 1).ExportToJsonObject(hero);
			sent.GetField("AiOwnedSkill").SetField("SkillTree", "SkillTree_Unknown");

			CharacterState.CharacterStateParams stateParams = CharacterStateManager.CreateStateParams(CHARACTER_AI_PATTERN.AI_ATTACK_TARGET);
			stateParams.ImportFromJsonObject(hero, sent);
			hero.StateManager.ChangeStateByRemoteUser(stateParams);
			Assert.Equal(CHARACTER_AI_PATTERN.AI_IDLE, hero.GetAiPattern());
		}
	}

	/// <summary>During the fight a character with lines in the chat schema speaks within the chat cycle; the line shows in his talk bubble.</summary>
	[Fact]
	public void CharactersSpeakRandomLinesDuringTheFight()
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = ViewStage(client);
			GameInfo.GetGameInfo().Language = "eng";
			// Nobody falls, so the fight lasts through a whole chat cycle.
			foreach (Character character in stage.GetMyTroop().Characters.Concat(stage.GetMyEnemyTroop().Characters).Where(x => x != null))
				character.SetUnbeatable(true);
			TextMesh line = null;
			for (int i = 0; i < 160 && line == null; i++)
			{
				Engine.RunFrame(0.1f);
				line = Object.FindObjectsOfType<TextMesh>().FirstOrDefault(x => x.text != string.Empty && x.transform.parent.name == "SpeechBubble");
			}
			Assert.Contains("\"" + line.text + "\"", Views.Screen());
			Transform speaker = line.transform;
			while (speaker.GetComponent<Character>() == null)
				speaker = speaker.parent;
			Assert.Contains(speaker.GetComponent<Character>().CharacterGameData.CharacterInfoName, new[] { "Character_Knight", "Character_Goblin" });
		}
	}

	/// <summary>An equipped active potion is set out in the stage with the count held and its cool time: its button shows the count, ready to use.</summary>
	[Fact]
	public void EquippedPotionIsSetOutWithItsCountAndCoolTime()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			lock (client.Servers.Store.Sync)
			{
				Menus.Me(client).Items["Item_PotionHp"] = 3;
				Menus.Me(client).Equipments["Item_PotionHp"] = 1;
			}
			GameStage stage = ViewStage(client);

			InGameActivePotion potion = stage.GetDisplayedActivePotions().Single();
			Assert.Equal("Item_PotionHp", potion.ActiveItem.name);
			Assert.Equal(3, potion.ItemCount);
			Assert.Equal(potion.ActiveItem.CoolTime, potion.CoolTime);
			Transform button = StagePotionUi.GetStagePotionUi().transform.Find("ActiveItemButtons/ItemButton0");
			Assert.Equal("3", button.Find("PotionCountText").GetComponent<GuiLetterText>().CurrentText);
			Assert.Contains("ItemButton0", Views.Screen());
			Assert.DoesNotContain("ItemButton1", Views.Screen());
			Assert.False(potion.IsCoolTime());
			Assert.True(button.GetComponent<GuiButton>().IsButtonEnabled());
		}
	}

	/// <summary>The fight's hits show their damage numbers on the screen, under the damage text manager.</summary>
	[Fact]
	public void HitsShowTheirDamageNumbers()
	{
		using (StandInClient client = new StandInClient())
		{
			ViewStage(client);
			Assert.Contains("StageEvent_StageStartUi(Clone): \"숲 1\", \"숲의 입구\"", Views.Screen());
			Assert.Contains("WaveStartUi(Clone): \"1\"", Views.Screen());
			Assert.True(StandInClient.RunUntil(() => Regex.IsMatch(Views.Screen(), "DamageTextManager\\(Clone\\): \"[0-9]+\""), 10), Views.Screen());
			// The banners leave by themselves while the fight goes on.
			Assert.True(StandInClient.RunUntil(() => !Regex.IsMatch(Views.Screen(), "StageEvent_StageStartUi|WaveStartUi"), 10), Views.Screen());
			Assert.Equal(GameStateContextBattle.STAGE_GAME_STATE.STATE_FIGHT_ENEMY, State());
			Assert.True(StandInClient.RunUntil(() => Views.Screen().Contains("\"고블린\", \"Lv 1\"")), Views.Screen()); // the monster info
			Assert.Matches("\"1/1\", \"[-0-9:]+\"(, \"1\"){6}", Views.Screen()); // wave, time, the heroes' stars and levels
		}
	}

	/// <summary>A relay connection that fails ends the battle as an error and returns to the lobby with the error dialog.</summary>
	[Fact]
	public void FailedRelayEndsTheBattleWithTheErrorDialog()
	{
		using (StandInClient client = new StandInClient())
		{
			Stage(client);
			MultiplayGame multiplay = MultiplayGame.CreateMultiplayGame();
			multiplay.GetRelayServer().Port = 1;
			multiplay.ConnectToServer();

			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "MainMenu"));
			Assert.Equal("BattleEndErrorDialog", AttackOnMainPreMenu.GetMainPreMenuId());
			Assert.Null(MultiplayGame.GetMultiplayGame());
		}
	}
	/// <summary>The magician's bolt (a moving weapon) flies to its target and deals its hit on touching it, then is removed.</summary>
	[Fact]
	public void MagicianBoltHitsItsTargetOnTouchingIt()
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = Stage(client);
			Character magician = stage.GetMyTroop().Characters.First(x => x != null && x.GetOwnedSkills()[0].SkillTreeDataPrefab.SkillTreeName == "SkillTree_Magician");
			foreach (Character other in stage.GetMyTroop().Characters.Where(x => x != null && x != magician))
				other.SetAiIsAllowed(false);
			GuiButton cast = Menus.Button("SkillButton.0.0", magician.CharacterGameData.character_id + ".SkillTree_Magician.1");
			WeaponMoving bolt = null;
			Assert.True(StandInClient.RunUntil(() =>
			{
				if (Time.frameCount % 60 == 0)
					StageGui.OnButtonDown(cast);
				bolt = Object.FindObjectsOfType<WeaponMoving>().FirstOrDefault();
				return bolt != null;
			}, 10));
			Character target = bolt.GetComponent<Projectile>().TargetGameObject.GetComponent<Character>();
			float hp = target.GetCurrentCharacterStatus().Hp;

			// Within a second of its 3 s life: it is removed because it touched the target.
			for (int frame = 0; bolt != null && frame < 50; frame++)
				Engine.RunFrame(0.02f);
			Assert.True(bolt == null);
			Assert.True(target.GetCurrentCharacterStatus().Hp < hp);
		}
	}

	/// <summary>The archer's shot fires its arrow, which flies to the hit enemy and is removed on reaching it.</summary>
	[Fact]
	public void ArcherShotFliesAnArrowToItsTarget()
	{
		using (StandInClient client = new StandInClient())
		{
			GameStage stage = Stage(client);
			Character archer = stage.GetMyTroop().Characters.First(x => x != null && x.GetOwnedSkills()[0].SkillTreeDataPrefab.SkillTreeName == "SkillTree_Archer");
			GuiButton shot = Menus.Button("SkillButton.0.0", archer.CharacterGameData.character_id + ".SkillTree_Archer.1");
			Projectile arrow = null;
			Assert.True(StandInClient.RunUntil(() =>
			{
				// Pressed now and then: a press every frame would restart the shot before its attack event.
				if (Time.frameCount % 60 == 0)
					StageGui.OnButtonDown(shot);
				arrow = Object.FindObjectsOfType<Projectile>().FirstOrDefault(x => x.GetComponent<ProjectileCollisionDestroyer>() != null);
				return arrow != null;
			}, 10));
			GameObject target = arrow.TargetGameObject;
			Assert.NotNull(target.GetComponent<Character>());
			float distance = (arrow.transform.position - target.transform.position).magnitude;

			Engine.RunFrame(0.02f);
			Assert.True(arrow == null || (arrow.transform.position - target.transform.position).magnitude < distance);
			Assert.True(StandInClient.RunUntil(() => arrow == null));
		}
	}

	/// <summary>
	/// In the first stage's fight the shipped skills' add-ons take effect: the knight's slash
	/// pushes its victim and gives the knight aggro and anti-stun, the archer's shot slows its victim and
	/// adds a puzzle block, the magician's bolt heals her and shrinks, slows and marks its victim, the
	/// goblins' and the Wolf's hit grabs its victim, puts its striker in branch mode and adds to the Wolf's
	/// creature skill points. A grab lets go of its victim after its time.
	/// </summary>
	[Fact]
	public void ShippedSkillsAddOnsTakeEffectInTheFight()
	{
		using (StandInClient client = new StandInClient())
		{
			UnityEngine.Random.seed = 1;
			client.Servers.Settings.StartCreatureInfoId = 4;
			GameStage stage = ViewStage(client);
			List<Character> all = stage.GetMyTroop().Characters.Concat(stage.GetMyEnemyTroop().Characters).Where(x => x != null).ToList();
			foreach (Character goblin in stage.GetMyEnemyTroop().Characters.Where(x => x != null))
				goblin.ApplyBaseStatus(100000, goblin.GetBaseStatus().Pw, goblin.GetBaseStatus().Speed);
			stage.GetPuzzleBlockPipe().PauseGeneratingBlock(true);
			Func<int> blocks = () => Object.FindObjectOfType<CombinePuzzleBlockContainerPool>().ActiveContainers.Sum(x => x.GetPuzzleBlockCount());
			int dealt = blocks();
			Character wolf = all.Single(x => x.CharacterGameData.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE);
			Character.CharacterOwnedSkill bite = wolf.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);
			float points = bite.AttackPoint;
			HashSet<string> seen = new HashSet<string>();
			Dictionary<Character, int> held = all.ToDictionary(x => x, x => 0);
			int longestHeld = 0;
			for (int i = 0; i < 500; i++)
			{
				Engine.RunFrame(0.02f);
				foreach (Character character in all)
					held[character] = character.GetAiPattern() == CHARACTER_AI_PATTERN.AI_GRABBED ? held[character] + 1 : 0;
				longestHeld = Math.Max(held.Values.Max(), longestHeld);
				foreach (Character character in all)
				{
					string name = character.CharacterGameData.CharacterInfoName.Substring("Character_".Length);
					foreach (CHARACTER_SPELL_TYPE spell in Enum.GetValues(typeof(CHARACTER_SPELL_TYPE)))
						if (character.HasSpell(spell))
							seen.Add(name + " " + spell);
					if (character.GetAiPattern() == CHARACTER_AI_PATTERN.AI_GRABBED)
						seen.Add(name + " grabbed");
				}
				if (bite.AttackPoint > points && wolf.GetPlayingOwnedSkill() != null && wolf.GetPlayingOwnedSkill().SkillTreeDataPrefab.SkillTreeName == "SkillTree_Wolf_Basic")
					seen.Add("Wolf points");
				points = bite.AttackPoint;
			}

			foreach (string effect in new[] { "Goblin SPELL_FORCE", "Knight SPELL_AGGRO", "Knight SPELL_ANTI_STUN", "Goblin SPELL_STATUS", "Magician SPELL_HEAL",
				"Goblin SPELL_SCALE", "Goblin SPELL_ANIM_SPEED", "Goblin SPELL_EFFECT", "Knight grabbed", "Goblin grabbed", "Wolf points" })
				Assert.Contains(effect, seen);
			// The goblins' hit (a goblin's or the Wolf's) puts the branch skill on its attacker.
			Assert.Contains(seen, x => x.EndsWith(" SPELL_BRANCH_SKILL"));
			Assert.True(blocks() > dealt);
			// A grab of 0.3 s lets go of its victim (within 2 s, though goblins may grab it again in turn).
			Assert.InRange(longestHeld, 1, 100);
		}
	}

	/// <summary>With an exp boost bought in the shop, the server gives the heroes ExpBoostFactor times a cleared stage's exp and says so (is_exp_up); the result shows it.</summary>
	[Fact]
	public void ExpBoostMultipliesTheHeroesExpOfTheStage()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			ShopTests.Buy("Product_ExpBoost");
			Views.Tap("OkButton");
			Views.Tap("BackArrowButton");
			StageEntryTests.OpenParty();
			Views.Tap("StartButton");
			Assert.True(StandInClient.RunUntil(() => State() == GameStateContextBattle.STAGE_GAME_STATE.STATE_FIGHT_ENEMY, 10));

			Kill(GameStage.GetGameStage(), GameStage.GetGameStage().GetMyEnemyTroop().Characters);
			WaitFor("StageResultNextButton");

			int boosted = client.Servers.Settings.MonsterExp * client.Servers.Settings.ExpBoostFactor;
			Transform slot = Object.FindObjectOfType<StageEvent_StageResultUi>().transform.Find("ResultDialog/ResultGroup/Players/Player0/CharacterSlots/Slot0");
			Assert.True(StandInClient.RunUntil(() => slot.Find("ExpCharacter/ExperienceText")?.GetComponent<TextMesh>().text == "+" + boosted), Views.Screen());
			Assert.True(slot.Find("ExpCharacter/ExpItemUsed").gameObject.activeSelf);
			lock (client.Servers.Store.Sync)
				Assert.All(Menus.Me(client).Characters.Where(x => x.CharacterInfoId != 4), x => Assert.Equal(boosted, x.CharExp));
		}
	}
}
