/*
 * Runs one battle stage as a state machine over STAGE_GAME_STATE. OnEnterGameState does the
 * one-time work for a state as it is entered, and UpdateGameState polls every frame and calls
 * ChangeGameState once that state's exit condition holds. Several states wait on a spawned event
 * GameObject (fade, cinema, boss warning, victory slow) and end once that field compares equal to
 * null, which for Unity objects includes destroyed ones. Shared fields carry data between states:
 * BaseTeamId from InitPlayers, StageSpawner from STATE_INIT, the runner lists, and BattleResult.
 * STATE_BATTLE_END reports to the game server, and the reply callback (or the not-logged-in path)
 * moves on to STATE_BATTLE_RESULT.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameStateContextBattle : GameStateContext
{
	/// <summary>
	/// The declared order matters: ChangeGameStateByExternal compares states numerically and treats
	/// STATE_BATTLE_END and everything after it as already ending, so these two must stay last.
	/// </summary>
	public enum STAGE_GAME_STATE {
		STATE_NONE = 0,
		STATE_INIT,
		STATE_FADE_IN,
		STATE_ENTER,
		STATE_WARNING_BOSS,
		STATE_CINEMA_BOSS,
		STATE_RUN_TO_FIGHTING_POINT,
		STATE_FIGHT_ENEMY,
		STATE_VICTORY_SLOW,
		STATE_VICTORY_FORMATION,
		STATE_BATTLE_END,
		STATE_BATTLE_RESULT
	};
	/// <summary>
	/// One entry per living character of the base team while it runs to the next part.
	/// TargetLocation is its formation slot at the fighting point and WaveEventLocation its slot at
	/// the earlier wave-UI point. CharacterIsReached latches once the fighting point is reached, so
	/// that character is neither checked nor driven again.
	/// </summary>
	private class RunningCharacterToNextPart {
		public Vector3 TargetLocation;
		public Vector3 WaveEventLocation;
		public Character RunningCharacter;
		public bool CharacterIsReached;
	};
	/// <summary>
	/// Destination record for one character running to the victory formation; entries are appended
	/// by RunToVictoryFormation.
	/// </summary>
	private class RunningCharacterToVictoryFormation {
		public Vector3 TargetLocation;
		public Character RunningCharacter;
	};
	private Vector3 RunningTargetPointToNextPart = Vector3.zero;
	private List<RunningCharacterToNextPart> RunningCharactersToNextPart = new List<RunningCharacterToNextPart>();
	private List<RunningCharacterToVictoryFormation> RunningCharactersToVictoryFormation = new List<RunningCharacterToVictoryFormation>();

	/// <summary>
	/// Each of these event handles gates a state: UpdateGameState leaves the state once its handle
	/// is null, so a null from the spawn call skips the wait.
	/// </summary>
	private GameObject FadeBlackSpawnEvent = null;
	private GameObject WaitEnemySpawnEvent = null;
	private GameObject EnterCinemaSpawnEvent = null;
	private GameObject BossWarningSpawnEvent = null;
	private GameObject BossCinemaSpawnEvent = null;
	private GameObject VictorySlowSpawnEvent = null;
	private GameObject TroopIsFindingTrigger = null;

	public const int MAX_STAGE_BOSS_COUNT = 3;
	
	/// <summary>
	/// Team id of the first battle team in the level data, set by InitPlayers; AI toggling,
	/// running, and the victory formation all act on this team.
	/// </summary>
	private int BaseTeamId = 0;
	private Spawner StageSpawner = null;
	/// <summary>
	/// Starts as clear; SetBattleResult overwrites it on failure, exit, network error, or a server
	/// reply error.
	/// </summary>
	private GameStage.GAME_END_TYPE BattleResult = GameStage.GAME_END_TYPE.battle_end_clear;
	private BattleRandomChatManager BattleRandomChatManagerInstance = null;

	/// <summary>
	/// Bounds of the random idle wait from GenerateIdleWaitTime, inclusive at both ends for a float
	/// Random.Range.
	/// </summary>
	private const float IdleWaitRandomRangeStart = 1.0f;
	private const float IdleWaitRandomRangeEnd = 2.0f;
	private const float OverWallFightingGapHeight = 50f;

	/// <summary>
	/// Latched once the wave UI has fired during a run; StartRunningToNextPart resets it so the
	/// event fires at most once per run.
	/// </summary>
	private bool WaveUiEventIsOccured = false;
	/// <summary>
	/// Slack on the x axis for the reach checks: a runner counts as arrived once it is within 20
	/// units short of its target x, or past it.
	/// </summary>
	private const float ReachToNextPartCheckRadius = 20.0f;

	/// <summary>
	/// Move state built once in STATE_INIT; the same params object is given to every runner that
	/// needs to be restarted.
	/// </summary>
	private CharacterState.CharacterStateParams RunningCharacterState = null;

	/// <summary>
	/// Stays false until RunToVictoryFormation manages to hand out destinations;
	/// UpdateVictoryFormation retries that call each frame until then.
	/// </summary>
	private bool RunningToVictoryFormationIsStarted = false;
	/// <summary>
	/// Passed as the stop radius of each character's move to its victory slot.
	/// </summary>
	private const float ReachToVictoryFormationCheckRadius = 10.0f;

	/// <summary>
	/// Result dialog component stored by SpawnStageEvent_StageResultUi; null until a result screen
	/// is shown.
	/// </summary>
	private StageEvent_StageResultUi StageEvent_StageResultUiObject = null;

	/// <summary>
	/// Story id returned by the story manager at battle end; when non-empty,
	/// AddSceneAfterClearedStoryScene queues that story before leaving the battle.
	/// </summary>
	private string SceneAfterClearedStoryId = string.Empty;

	/// <summary>
	/// Turns the behaviour off as soon as Unity starts it, so any Unity per-frame callbacks on this
	/// component do not run.
	/// </summary>
	void Start() {
		this.enabled = false;
	}

	/// <summary>
	/// Builds teams and players, then sets troop layers and destroy types, and leaves the game
	/// timer unpaused at normal speed. This has to run before STATE_INIT, because that state relies
	/// on BaseTeamId and on the players that InitPlayers creates.
	/// </summary>
	public override void InitContext() {
		this.InitPlayers();
		this.InitTeamsTroops();

		GameTimer.SetPause(false);
		GameTimer.SetTimeScale(1.0f);
	}

	public override void StartContext() {
		ChangeGameState((int)STAGE_GAME_STATE.STATE_INIT);
	}

	public override void OnEnterGameState() {
		STAGE_GAME_STATE gameState = (STAGE_GAME_STATE)GameState;
		switch(gameState) {
		case STAGE_GAME_STATE.STATE_NONE: {
			break;
		}

		// The order here matters. The spawner must exist before reward items are numbered onto its
		// spawn infos. Players must be seated in the battle box before their troops are placed,
		// because placement looks up the seat's band index. Puzzle, spells, and chat stay paused
		// until STATE_FIGHT_ENEMY.
		case STAGE_GAME_STATE.STATE_INIT: {
			OwnerGame.InitBattleBox();
			OwnerGame.InitBattlefieldSpells();
			InitBattleRandomChat();

			this.InitStageSpawner();

			this.NumberingRewardItemsToMonsters();
			
			this.InitRunningCharacterState();
			this.InitStageAudioListener();
			this.InitBattleSceneBalanceConfig();
			this.InitBattleRuntime();

			this.InitTransparentGround();

			OwnerGame.InitCollisionLayer();

			// Fills the seat numbers that LocateTroopToLeftEntry and LocateTroopToRightEntry
			// convert into band indices.
			this.SeatPlayersToBattleBox();
			// Only left-side user troops are placed here; right-side user troops are spawned into
			// the world in STATE_FIGHT_ENEMY.
			this.SpawnUserTeamCharacters(PlayTeam.TEAM_PLACE.LEFT_TEAM);

			this.InitPuzzleBlockPipeCount();
			this.InitPuzzleBlockPipeSkillTree();
			this.PausePuzzle(true);
			this.PauseBattlefieldSpells(true);
			this.PauseBattleRandomChat(true);

			this.InitCharactersInfoUi();

			OwnerGame.StartGameUi();
			this.DisplayStageStartUi();

			StageGameInfoUi.StaticFindComponent().UpdateWaveInfo();
			StageCreatureSkillUi.StaticGetComponent().InitUi();

			OwnerGame.RelocateBattleBox(this.BaseTeamId, OwnerGame.GetCurrentPart());
			OwnerGame.SetCameraFocusingBox(OwnerGame.GetCurrentPart());

			// The base team starts idle with AI off, so nothing acts during the fade and cinemas.
			this.SetTeamAsIdle(this.BaseTeamId);
			this.AllowAi(this.BaseTeamId, false);

			// The black overlay is spawned with its fade timer paused, which holds the screen
			// black until STATE_FADE_IN releases it.
			this.FadeBlackSpawnEvent = StageEvents.SpawnStageEvent_PartFadeBlackUi();
			StageEvent_PartFadeBlackUi partFadeBlackUi = this.FadeBlackSpawnEvent.GetComponent<StageEvent_PartFadeBlackUi>();
			partFadeBlackUi.PauseFadingTime(true);

			// In multiplayer, tells the other side this client is ready; STATE_INIT's update then
			// waits until every player reports ready.
			this.OnReadyToPlay();
			break;
		}

		// Releases the held black overlay. The update for this state waits until
		// FadeBlackSpawnEvent is null.
		case STAGE_GAME_STATE.STATE_FADE_IN: {
			StageEvent_PartFadeBlackUi partFadeBlackUi = this.FadeBlackSpawnEvent.GetComponent<StageEvent_PartFadeBlackUi>();
			partFadeBlackUi.PauseFadingTime(false);

			// The fade-in UI handle is not kept, so it does not gate any state.
			GameObject go = StageEvents.SpawnStageEvent_PartFadeInUi();
			break;
		}

		case STAGE_GAME_STATE.STATE_ENTER: {
			// The enter cinema plays only when FindUnplayedCinema finds an uncleared story, which
			// needs at most one real user. Otherwise EnterCinemaSpawnEvent stays null and the next
			// update moves on at once.
			if (FindUnplayedCinema(GameInfo.GetCurrentGameId(), StorySchema.STORY_TYPE.Enter) != null) {
				StoryManager storyManager = StoryManager.GetStoryManager();
				storyManager.OnEnterBattle(GameInfo.GetCurrentGameId());

				this.EnterCinemaSpawnEvent = this.SpawnCinemaEvent(StorySchema.STORY_TYPE.Enter);
			}
			break;
		}

		case STAGE_GAME_STATE.STATE_WARNING_BOSS: {
			// Only the last part gets a warning. SpawnBossWarningEvent returns null when the
			// battle data turns it off, and then nothing waits.
			if (this.IsBossPart()) {
				this.BossWarningSpawnEvent = this.SpawnBossWarningEvent();
				// On parts after the first, STATE_FIGHT_ENEMY had turned these on, so they are
				// stopped again for the warning.
				this.AllowAi(this.BaseTeamId, false);
				this.PausePuzzle(true);
				this.PauseBattlefieldSpells(true);
				this.PauseBattleRandomChat(true);
			}
			break;
		}
			
		case STAGE_GAME_STATE.STATE_CINEMA_BOSS: {
			// An owned story takes priority; the ownerless boss cinema is tried only when no
			// unplayed owned one exists, so at most one plays.
			if (this.IsBossPart()) {
				if (FindUnplayedCinema(GameInfo.GetCurrentGameId(), StorySchema.STORY_TYPE.Boss) != null) {
					StoryManager storyManager = StoryManager.GetStoryManager();
					storyManager.OnBossMeet(GameInfo.GetCurrentGameId());
				
					this.BossCinemaSpawnEvent = this.SpawnCinemaEvent(StorySchema.STORY_TYPE.Boss);
				} else if (FindUnplayedOwnerlessCinema(GameInfo.GetCurrentGameId(), StorySchema.STORY_TYPE.Boss) != null) {
					OwnerlessStoryManager ownerlessStoryManager = OwnerlessStoryManager.GetOwnerlessStoryManager();
					ownerlessStoryManager.OnBossMeet(GameInfo.GetCurrentGameId());

					this.BossCinemaSpawnEvent = this.SpawnOwnerlessCinemaEvent(StorySchema.STORY_TYPE.Boss);
				}
			}
			break;
		}

		case STAGE_GAME_STATE.STATE_RUN_TO_FIGHTING_POINT: {
			// AI stays off so the scripted run state is not overridden while the team heads to the
			// fighting point.
			this.AllowAi(this.BaseTeamId, false);

			this.StartRunningToNextPart(OwnerGame.GetCurrentPart());
			break;
		}
			
		// Enemies for the current part spawn first, then right-side user troops.
		// ProcessAllDeathCharacters forces any character still in its death state to be destroyed
		// before combat resumes. ThinkRunningCharacters then lets runners pick combat states, now
		// that AI is allowed.
		case STAGE_GAME_STATE.STATE_FIGHT_ENEMY: {
			OwnerGame.RelocateBattleBoxToFightingCenter(this.BaseTeamId);
			OwnerGame.SetCameraFocusingBox(OwnerGame.GetCurrentPart());

			this.SpawnPartSpawnerCharacters();

			this.SpawnUserTeamCharacters(PlayTeam.TEAM_PLACE.RIGHT_TEAM);
			this.ProcessAllDeathCharacters();

			this.AllowAi(this.BaseTeamId, true);
			this.PausePuzzle(false);
			this.PauseBattlefieldSpells(false);
			this.PauseBattleRandomChat(false);

			this.ThinkRunningCharacters();
			OwnerGame.SetCameraFocusingBox(OwnerGame.GetCurrentPart());
			break;
		}
			
		// The slow-motion prefab supplies its own time scale. If the prefab or component is
		// missing, the scale stays unchanged and a null handle ends the state on the next update.
		case STAGE_GAME_STATE.STATE_VICTORY_SLOW: {
			this.PausePuzzle(true);
			this.PauseBattlefieldSpells(true);
			this.PauseBattleRandomChat(true);

			PrefabFactory factory = PrefabFactory.GetFactory();
			this.VictorySlowSpawnEvent = factory.CreatePrefab("StageVictorySlowEvent");

			if (this.VictorySlowSpawnEvent != null) {
				StageVictorySlowEvent victorySlowEvent = this.VictorySlowSpawnEvent.GetComponent<StageVictorySlowEvent>();
				if (victorySlowEvent != null) {
					GameTimer.SetTimeScale(victorySlowEvent.SlowScale);
				}
			}
			break;
		}
			
		case STAGE_GAME_STATE.STATE_VICTORY_FORMATION: {
			this.StartRunningToVictoryFormation();
			break;
		}

		case STAGE_GAME_STATE.STATE_BATTLE_END: {
			// Restores normal speed in case the battle ends during slow motion.
			GameTimer.SetTimeScale(1.0f);

			// battle_end_exit and battle_end_error show no alarm.
			switch (this.BattleResult) {
			case GameStage.GAME_END_TYPE.battle_end_clear: {
				StageEvents.SpawnStageEvent_ResultAlarmStageClearUi();
				break;
			}

			case GameStage.GAME_END_TYPE.battle_end_failed: {
				StageEvents.SpawnStageEvent_ResultAlarmStageFailedUi();
				break;
			}

			case GameStage.GAME_END_TYPE.battle_end_exit: {
				break;
			}
			}

			QuestManager questManager = AttackOnQuestManager.GetQuestManager();
			questManager.OnQuest_BattleEnd(GameInfo.GetCurrentGameId(), this.BattleResult);

			ArchivementsManager achievementManager = ArchivementsManager.GetArchivementsManager();
			achievementManager.OnQuest_BattleEnd(GameInfo.GetCurrentGameId(), this.BattleResult);

			// The story manager returns the after-battle story id that is later used when loading
			// the next scene.
			StoryManager storyManager = StoryManager.GetStoryManager();
			this.SceneAfterClearedStoryId = storyManager.OnEndBattle(GameInfo.GetCurrentGameId(), this.BattleResult);

			this.PausePuzzle(true);
			this.PauseBattlefieldSpells(true);
			this.PauseBattleRandomChat(true);
			OwnerGame.FadeOutBackMusic();
			OwnerGame.EndAllAi();

			// ComputePlayersBattleResult must run before SendBattleEndToServer, because the
			// request carries the RankedIndex and Scored values it writes.
			this.ApplyClearedStageToGameInfo(this.BattleResult);
			this.ComputePlayersBattleResult(this.BattleResult);

			// When logged in, the reply callback moves on to STATE_BATTLE_RESULT. When not logged
			// in, the call changes state itself.
			this.SendBattleEndToServer(this.BattleResult);
			break;
		}

		case STAGE_GAME_STATE.STATE_BATTLE_RESULT: {
			this.OnBattleResult(this.BattleResult);
			break;
		}
		}
	}

	/// <summary>
	/// Per-frame polling for the current state. A state branch that returns early also skips the
	/// shared updates at the end of this method for that frame.
	/// </summary>
	public override void UpdateGameState() {
		STAGE_GAME_STATE gameState = (STAGE_GAME_STATE)GameState;
		switch(gameState) {

		case STAGE_GAME_STATE.STATE_NONE: {
			break;
		}

		case STAGE_GAME_STATE.STATE_INIT: {
			PlayerManager playerManager = GameInfo.GetPlayerManager();
			// In multiplayer, this client marks itself ready and relays its own characters' spawns
			// before the fade starts.
			if (playerManager.IsReadyToPlayAll()) {
				MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
				if (multiplayGame != null) {
					multiplayGame.SetGamePlayIsReady(true);

					this.SpawnMultiplayUserCharacters();
				}

				ChangeGameState((int)STAGE_GAME_STATE.STATE_FADE_IN);
			}
			break;
		}

		case STAGE_GAME_STATE.STATE_FADE_IN: {
			if (this.FadeBlackSpawnEvent == null) {
				// Once the fade is gone, the stage starts at part 0.
				OwnerGame.SetCurrentPart(0);
				ChangeGameState((int)GameStateContextBattle.STAGE_GAME_STATE.STATE_ENTER);
				return;
			}
			break;
		}

		case STAGE_GAME_STATE.STATE_ENTER: {
			if (this.EnterCinemaSpawnEvent == null) {
				ChangeGameState((int)STAGE_GAME_STATE.STATE_WARNING_BOSS);
			}
			break;
		}
		
		case STAGE_GAME_STATE.STATE_WARNING_BOSS: {
			if (this.BossWarningSpawnEvent == null) {
				ChangeGameState((int)STAGE_GAME_STATE.STATE_CINEMA_BOSS);
			}
			break;
		}
			
		case STAGE_GAME_STATE.STATE_CINEMA_BOSS: {
			if (this.BossCinemaSpawnEvent == null) {
				ChangeGameState((int)STAGE_GAME_STATE.STATE_RUN_TO_FIGHTING_POINT);
			}
			break;
		}
			
		case STAGE_GAME_STATE.STATE_RUN_TO_FIGHTING_POINT: {
			bool allIsReached = false;
			// The wave UI check runs before the run update, and the battle box and camera follow
			// the runners each frame.
			this.UpdateWaveUiEvent();
			this.UpdateRunningToFightingPoint(out allIsReached);

			OwnerGame.RelocateBattleBox(this.BaseTeamId, OwnerGame.GetCurrentPart());
			OwnerGame.SetCameraFocusingBox(OwnerGame.GetCurrentPart());

			if (allIsReached) {
				ChangeGameState((int)STAGE_GAME_STATE.STATE_FIGHT_ENEMY);
				return;
			}
			break;
		}

		case STAGE_GAME_STATE.STATE_FIGHT_ENEMY: {
			// Defeat is checked before victory, so when both sides are wiped out in the same frame
			// the battle counts as failed.
			bool oneAliveMyTeamCharacter = OwnerGame.HasAliveMyTeamCharacter();
			if (!oneAliveMyTeamCharacter) {
				this.SetBattleResult(GameStage.GAME_END_TYPE.battle_end_failed);
				ChangeGameState((int)STAGE_GAME_STATE.STATE_BATTLE_END);
				return;
			}

			bool oneAliveEnemyTeamCharacter = OwnerGame.HasAliveEnemyTeamCharacter();
			if (!oneAliveEnemyTeamCharacter) {
				// With parts left, the next part starts again at the boss-warning state. With 3
				// parts at part 1, 3 <= 2 is false, so part 2 follows; at part 2, 3 <= 3 sends the
				// battle to victory. While IsPartEnd is false, the state keeps waiting for more
				// spawns. With no spawner, no enemies counts as victory at once.
				if (this.StageSpawner != null) {
					if (this.StageSpawner.IsPartEnd(OwnerGame.GetCurrentPart())) {
						if (this.StageSpawner.GetSpawningParts().Count <= OwnerGame.GetCurrentPart() + 1) {
							ChangeGameState((int)STAGE_GAME_STATE.STATE_VICTORY_SLOW);
							return;
						} else {
							OwnerGame.SetCurrentPart(OwnerGame.GetCurrentPart() + 1);
							ChangeGameState((int)STAGE_GAME_STATE.STATE_WARNING_BOSS);
							return;
						}
					}
				} else {
					ChangeGameState((int)STAGE_GAME_STATE.STATE_VICTORY_SLOW);
					return;
				}
			}
			break;
		}

		case STAGE_GAME_STATE.STATE_VICTORY_SLOW: {
			if (this.VictorySlowSpawnEvent == null) {
				// Normal speed returns once the slow-motion event object is gone.
				GameTimer.SetTimeScale(1.0f);
				ChangeGameState((int)STAGE_GAME_STATE.STATE_VICTORY_FORMATION);
			}
			break;
		}

		case STAGE_GAME_STATE.STATE_VICTORY_FORMATION: {
			bool allFormationIsDone = false;
			this.UpdateVictoryFormation(out allFormationIsDone);
			if (allFormationIsDone) {
				this.SetBattleResult(GameStage.GAME_END_TYPE.battle_end_clear);
				ChangeGameState((int)STAGE_GAME_STATE.STATE_BATTLE_END);
				return;
			}
			break;
		}

		case STAGE_GAME_STATE.STATE_BATTLE_END: {
			break;
		}
		}

		// Unscaled delta time keeps the puzzle, spells, and chat at real-time speed during victory
		// slow motion; they stop only while GameTimer is paused.
		if (!GameTimer.IsPause()) {
			this.UpdatePuzzleBlockPipe(Time.unscaledDeltaTime);
			this.UpdateBattlefieldSpells(Time.unscaledDeltaTime);
			this.UpdateBattleRandomChat(Time.unscaledDeltaTime);
		}

		// The network check and score relay run every frame, even while paused.
		this.CheckNetworkError();
		this.UpdateMultiplayScore();
	}

	/// <summary>
	/// Player input is refused during setup, fade, boss warning, and the end states; cinemas,
	/// running, fighting, and victory states allow it.
	/// </summary>
	public override bool IsUserControllerbaleGameState() {
		STAGE_GAME_STATE gameState = (STAGE_GAME_STATE)GameState;
		if (gameState == STAGE_GAME_STATE.STATE_INIT ||
			gameState == STAGE_GAME_STATE.STATE_FADE_IN ||
			gameState == STAGE_GAME_STATE.STATE_WARNING_BOSS ||
			gameState == STAGE_GAME_STATE.STATE_BATTLE_END ||
			gameState == STAGE_GAME_STATE.STATE_BATTLE_RESULT) {

			return false;
		}
		return true;
	}

	/// <summary>
	/// Stricter than IsUserControllerbaleGameState: it also excludes the two victory states, so
	/// skills cannot be used after the last enemy falls.
	/// </summary>
	public override bool IsSkillUsefulState() {
		STAGE_GAME_STATE gameState = (STAGE_GAME_STATE)GameState;
		if (gameState == STAGE_GAME_STATE.STATE_INIT ||
			gameState == STAGE_GAME_STATE.STATE_FADE_IN ||
			gameState == STAGE_GAME_STATE.STATE_WARNING_BOSS ||
			gameState == STAGE_GAME_STATE.STATE_VICTORY_SLOW ||
			gameState == STAGE_GAME_STATE.STATE_VICTORY_FORMATION ||
			gameState == STAGE_GAME_STATE.STATE_BATTLE_END ||
			gameState == STAGE_GAME_STATE.STATE_BATTLE_RESULT) {

			return false;
		}
		return true;
	}

	public override GAME_STATE_CONTEXT_TYPE GetContextType() {
		return GAME_STATE_CONTEXT_TYPE.GAME_STATE_CONTEXT_STAGE;
	}

	/// <summary>
	/// Troop battles show a versus banner with both user names and the league chosen by ChapterId.
	/// Other battles show the normal or boss stage start UI, depending on the stage data.
	/// </summary>
	private void DisplayStageStartUi() {
		PrefabFactory factory = PrefabFactory.GetFactory();
		if (factory == null)
			return;

		GameInfo.GameId gameId = GameInfo.GetCurrentGameId();

		if (gameId.BattleId == "troop_battle") {
			GameObject go = factory.CreatePrefab("TroopBattleEvent_VsTroop");
			if (go != null) {
				UserData userData = GameInfo.GetMyUserData();
				TextMeshSetter.SetText(go.transform, "LeftTroop/UserNameText", userData.DbLoginUserInfo.user_name);

				PlayerManager playerManager = GameInfo.GetPlayerManager();
				Player enemyPlayer = playerManager.FindEnemyPlayer();
				if (enemyPlayer != null) {
					TextMeshSetter.SetText(go.transform, "RightTroop/UserNameText", enemyPlayer.ClientUserData.DbLoginUserInfo.user_name);
				}

				string leagueName = gameId.ChapterId;
				// ChapterId is used directly as the child name under "Leagues/" for the troop
				// battle banner.
				GameObjectActiveSetter.SetActiveOneChildren(go.transform, "Leagues/" + leagueName, true);
			}
		} else {
			LevelDesign.StageData stageData = AttackOnLevels.FindStageData(gameId);

			GameObject go = null;

			if (!stageData.IsBossStage) {
				go = factory.CreatePrefab("StageEvent_StageStartUi");
			} else {
				go = factory.CreatePrefab("StageEvent_StageBossUi");
			}
			if (go != null) {
				StageEvent_StageStartUi stageStartUi = go.GetComponent<StageEvent_StageStartUi>();
				stageStartUi.InitUi(gameId);
			}
		}
	}

	/// <summary>
	/// Shifts a freshly spawned character from spawner-relative to world coordinates. Example: a
	/// spawn x of 30 with the team head at x 100 lands at x 130, and its z gets the battle box z
	/// added. It is then moved to the wall-free layer, clipped into the battle box, and started
	/// either in the unmoved spawn state or idle.
	/// </summary>
	private void StartWorldSpawn(Character character, bool isStandingSpawn) {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player player = playerManager.GetMe();
		PlayTeam playTeam = playerManager.FindPlayTeam(player.GetTeamId());
	
		BattleBox battleBox = OwnerGame.GetBattleBox();

		Vector3 headPos;
		// The offset comes from the local player's team head, so enemies appear relative to where
		// that team currently stands.
		playTeam.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.HEAD, null, out headPos);
		
		Vector3 spawnPnt = character.transform.position;
		spawnPnt.x += headPos.x;
		spawnPnt.z += battleBox.transform.position.z;

		character.transform.position = spawnPnt;

		bool isWithin;
		OwnerGame.ComputeOverWallFightingPoint(character, out isWithin);
		character.gameObject.layer = LayerMask.NameToLayer("WallFreeCharacters");

		CharacterMovement.ClipToBattleBox(battleBox, character);

		// Standing spawns stay in place in the unmoved-spawn state, which is given the
		// "MonsterCharacters" layer name; other spawns start idle.
		if (isStandingSpawn) {
			character.StateManager.ChangeState(CharacterStateUnmovedSpawn.MakeStateParams("MonsterCharacters"));

		} else {
			character.StateManager.ChangeState(CharacterStateIdle.MakeStateParams());
		}
	}

	/// <summary>
	/// Attaches each reward drop slot to a random spawn info among all parts. The spawn infos of
	/// every part are flattened in order. For each slot whose value is not -1, its index i is added
	/// to the chosen spawn info's DropItemIndices.
	/// </summary>
	private void NumberingRewardItemsToMonsters() {
		Spawner stageSpawner = this.StageSpawner;
		if (stageSpawner == null)
			return;

		List<Spawner.SpawningInfo> spawnInfos = new List<Spawner.SpawningInfo>();
		foreach(Spawner.SpawningPart spawningPart in stageSpawner.SpawningParts) {
			spawnInfos.AddRange(spawningPart.SpawningInfos);
		}

		if (spawnInfos.Count <= 0)
			return;

		GameInfo gameInfo = GameInfo.GetGameInfo();

		for (int i = 0; i < gameInfo.BattleRuntime.drop_item_indices.Count; i++) {
			if (gameInfo.BattleRuntime.drop_item_indices[i] == -1) {
				continue;
			}
		
			// t1 is at least 0.001, so t2 = 1 - t1*t1 is below 1 and spawnIndex stays within
			// range. Example with 10 spawn infos: t1 0.5 gives 0.75 and index 7, t1 0.9 gives 0.19
			// and index 1. Since P(t2 > x) = sqrt(1 - x), later spawn infos are picked more often.
			float t1 = UnityEngine.Random.Range(0.001f, 1.0f);
			float t2 = 1.0f - t1 * t1;
			int spawnIndex = (int)(spawnInfos.Count * t2);

			spawnInfos[spawnIndex].DropItemIndices.Add(i);

			CDebug.Log("spawnned reward item. spawn index:" + spawnIndex + ", drop item index:" + i);
		}
	}

	private void InitTransparentGround() {
		GameWorldPrefabFactory factory = GameWorldPrefabFactory.GetFactory();
		if (factory == null)
			return;

		GameObject bottomCollider = factory.CreatePrefab("TransparentGround");
	}

	/// <summary>
	/// Only runs in multiplayer. For each local player whose runtime score changed since the last
	/// send, it records the value as sent and relays it, so each distinct score goes out once.
	/// </summary>
	public void UpdateMultiplayScore() {
		MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
		if (multiplayGame != null) {
			PlayerManager playerManager = GameInfo.GetPlayerManager();

			List<Player> players = playerManager.GetPlayers();
			foreach(Player player in players) {
				if (player.IsRemotePlayer())
					continue;

				Player.PlayerBattleData battleData = player.BattleData;
				if (battleData.RuntimeScore == battleData.SentRuntimeScore)
					continue;

				battleData.SentRuntimeScore = battleData.RuntimeScore;

				multiplayGame.SendRelay_Score(player.PlayerId, battleData.RuntimeScore);
			}
		}
	}

	/// <summary>
	/// For a local victim, recomputes its player's leader. When the leader changes, the new leader
	/// goes to that player's auto puzzle, or to the manual puzzle pipe if the player is this user,
	/// and the leader UI refreshes. Every victim, remote or not, is then marked dead in the
	/// characters UI.
	/// </summary>
	private void RefreshUiOnCharacterIsDead(Character victimCharacter) {
		if (victimCharacter == null)
			return;

		StageCharactersInfo stageCharactersInfo = StageCharactersInfo.StaticFindComponent();

		if (!victimCharacter.IsRemoteCharacter()) {
			Player player = victimCharacter.GetOwnerTroop().GetOwnerPlayer();
			DbCharacterInfo newPlayingLeader = player.ComputeNewPlayingLeader();

			if (newPlayingLeader != null && player.PlayingLeader != newPlayingLeader) {
				player.SetPlayingLeader(newPlayingLeader);

				if (player.AutoUserPuzzle != null) {
					player.AutoUserPuzzle.SetLeaderCharacter(newPlayingLeader.character_id);

				} else if (player.GetPlayerId() == GameInfo.GetMyUserId()) {
					CombinePuzzleBlockPipe puzzleBlockPipe = OwnerGame.GetPuzzleBlockPipe();
					puzzleBlockPipe.SetLeaderCharacter(newPlayingLeader.character_id);
				}

				stageCharactersInfo.RefreshLeaderInfo();
			}
		}

		stageCharactersInfo.UpdateDeadCharacter(victimCharacter.CharacterGameData.character_id);
	}

	/// <summary>
	/// Adds the victim's stage kill ratio to the killer's total. When the killer is this user, it
	/// also grants gold and reports quests and achievements. No matching killer means only the UI
	/// refresh happens.
	/// </summary>
	public override void OnCharacterIsDead(ulong attackerCharacterId, Character victimCharacter) {
		this.RefreshUiOnCharacterIsDead(victimCharacter);

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player killerPlayer = playerManager.FindPlayerByCharacterId(attackerCharacterId);

		if (killerPlayer == null)
			return;

		Player.PlayerBattleData runtimeBattleData = killerPlayer.BattleData;

		float wantedKilledRatio = victimCharacter.GetKillingRatioOnStage();
		float oldKilledRatio = runtimeBattleData.KilledRatio;

		runtimeBattleData.KilledRatio += wantedKilledRatio;

		if (killerPlayer.GetPlayerId() == GameInfo.GetMyUserId()) {
			// Gold is the difference between the rounded-up totals before and after the kill, so
			// rounding never over-grants. Example with monster_gold 100: a ratio from 0.125 to
			// 0.25 gives 25 - 13 = 12 gold, and the running sum always equals ceil(ratio * 100).
			int oldAccEarningGold = ComputeStageKilledRatioToGold(oldKilledRatio);
			int newAccEarningGold = ComputeStageKilledRatioToGold(runtimeBattleData.KilledRatio);
		
			int additionalEarningGold = newAccEarningGold - oldAccEarningGold;
			if (0 < additionalEarningGold) {
				killerPlayer.ClientUserData.DbItemInfoList.AddItemCount("Item_Gold", additionalEarningGold);
				victimCharacter.SpawnEarningGold(additionalEarningGold);

				StageGameInfoUi.StaticRefreshUi();
			}

			QuestManager questManager = AttackOnQuestManager.GetQuestManager();
			questManager.OnQuest_MonsterKill(GameInfo.GetCurrentGameId(), victimCharacter.CharacterGameData.CharacterInfoName);
			questManager.OnQuest_MonsterKillNoname(victimCharacter.IsBossCharacter());

			ArchivementsManager achievementManager = ArchivementsManager.GetArchivementsManager();
			achievementManager.OnQuest_MonsterKill(GameInfo.GetCurrentGameId(), victimCharacter.CharacterGameData.CharacterInfoName);
		}
	}

	/// <summary>
	/// Rounds up: with monster_gold 100, a ratio of 0.125 gives 13, and a ratio of 0 gives 0.
	/// </summary>
	public int ComputeStageKilledRatioToGold(float stageKilledRatio) {
		GameInfo gameInfo = GameInfo.GetGameInfo();
		int fullGoldOnStage = gameInfo.BattleRuntime.monster_gold; 
		int accGold = Mathf.CeilToInt(stageKilledRatio * fullGoldOnStage);
		return accGold;
	}
	/// <summary>
	/// Gold earned so far by the local player, recomputed from that player's accumulated kill
	/// ratio.
	/// </summary>
	public override int GetStageEarningGold() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player player = playerManager.GetMe();

		GameInfo gameInfo = GameInfo.GetGameInfo();
		int fullGoldOnStage = gameInfo.BattleRuntime.monster_gold;

		int accGold = this.ComputeStageKilledRatioToGold(player.BattleData.KilledRatio);

		return accGold;
	}

	/// <summary>
	/// Creates the bottom collider prefab and renames it. When no factory exists, it returns
	/// without doing anything.
	/// </summary>
	public override void InitColliders() {
		GameWorldPrefabFactory factory = GameWorldPrefabFactory.GetFactory();
		if (factory == null)
			return;

		GameObject bottomCollider = factory.CreatePrefab("BottomCollider");
		bottomCollider.name = "BottomCollider";
	}

	private float GenerateIdleWaitTime() {
		return UnityEngine.Random.Range(IdleWaitRandomRangeStart, IdleWaitRandomRangeEnd);
	}

	/// <summary>
	/// Builds a default character record with the given level and id. The info id is looked up by
	/// the prefab's name, and the head and body part levels are both set to reinforcementLevel.
	/// </summary>
	public static DbCharacterInfo CreateDbCharacterInfo(CharacterInfo characterInfo, bool isMain, int characterId, int level, int reinforcementLevel) {
		DbCharacterInfo dbCharacterInfo = new DbCharacterInfo();
		dbCharacterInfo.InitAsDefault();

		dbCharacterInfo.char_level = level;
		dbCharacterInfo.character_info_id = Rules.GetRules().characters_ids.FindCharacterInfoId(characterInfo.name);
		dbCharacterInfo.character_id = (ulong)characterId;

		dbCharacterInfo.part_levels[(int)PlayerInventory.CHARACTER_PART_IDS.HEAD] = reinforcementLevel;
		dbCharacterInfo.part_levels[(int)PlayerInventory.CHARACTER_PART_IDS.BODY] = reinforcementLevel;

		return dbCharacterInfo;
	}
		
	/// <summary>
	/// Reads the number after the "Part" prefix: "Part3" gives 3, and a non-numeric rest gives 0.
	/// The name must be at least four characters long, or Substring throws.
	/// </summary>
	private int FindPartNumber(string partName) {
		const string partPrefix = "Part";

		string numberString = partName.Substring(partPrefix.Length);
		int partId;
		if (!Int32.TryParse(numberString, out partId)) {
			return 0;
		}

		return partId;
	}

	private void RelocateGeneratedSpawnInfoList(Troop ownerTroop) {
	}

	/// <summary>
	/// The rank is the number of teammates with a strictly higher battle score, so tied players
	/// share a rank. Example with scores 50, 80, 80: both 80s get rank 0 and the 50 gets rank 2.
	/// The player's own score is returned through playerScore.
	/// </summary>
	private int ComputePlayerRankIndex(Player player, out int playerScore) {
		playerScore = (int)player.BattleData.ComputeBattleScore();

		int teamId = player.GetTeamId();

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> teamPlayers = playerManager.FindPlayersByTeam(teamId);

		int rankIndex = 0;

		for (int i = 0; i < teamPlayers.Count; i++) {
			if (player.PlayerId == teamPlayers[i].PlayerId)
				continue;

			if (playerScore < teamPlayers[i].BattleData.ComputeBattleScore()) {
				rankIndex++;
			}
		}
		return rankIndex;
	}
	/// <summary>
	/// The left team wins only on a clear. Every other side wins on any other result, including
	/// exit and error. Each player's score and rank are stored for the end request.
	/// </summary>
	private void ComputePlayersBattleResult(GameStage.GAME_END_TYPE endType) {
		PlayerManager playerManager = GameInfo.GetPlayerManager();

		List<Player> allPlayers = playerManager.GetPlayers();
		foreach(Player player in allPlayers) {
			if (player.OwnerTeam.TeamPlace == PlayTeam.TEAM_PLACE.LEFT_TEAM) {
				if (endType == GameStage.GAME_END_TYPE.battle_end_clear) {
					player.BattleData.IsWon = true;
				} else {
					player.BattleData.IsWon = false;
				}
			} else {
				player.BattleData.IsWon = (endType == GameStage.GAME_END_TYPE.battle_end_clear) ? false : true;
			}
			int playerScore = 0;
			// The score is written straight into BattleData.Scored through the out parameter.
			int rankIndex = this.ComputePlayerRankIndex(player, out player.BattleData.Scored);
			player.BattleData.RankedIndex = rankIndex;
		}
	}
	/// <summary>
	/// Reports the battle to the game server with kill ratio, caught reward items, rank, and score.
	/// It adds the room id in multiplayer, plus quest and client storage reports when present.
	/// on_recv_game_end handles the reply. When not logged in, no request is made and the state
	/// goes straight to STATE_BATTLE_RESULT.
	/// </summary>
	private HttpPacket SendBattleEndToServer(GameStage.GAME_END_TYPE endType) {
		if (!GameInfo.IsLogIn()) {
			ChangeGameState((int)STAGE_GAME_STATE.STATE_BATTLE_RESULT);
			return null;
		}

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player player = playerManager.GetMe();

		bool isWin = false;
		if (endType == GameStage.GAME_END_TYPE.battle_end_clear) {
			isWin = true;
		}

		GameInfo gameInfo = GameInfo.GetGameInfo();

		JSONObject json_caughtRewardItems = new JSONObject(JSONObject.Type.ARRAY);
		// These indices were cleared in STATE_INIT by InitBattleRuntime, so only items caught in
		// this battle are sent.
		foreach(int rewardItemIndex in gameInfo.BattleRuntime.UserCaughtRewardItems) {
			json_caughtRewardItems.Add(rewardItemIndex);
		}

		JSONObject req_json = new JSONObject();
		req_json.AddField("user_id", GameInfo.GetMyUserId());
		req_json.AddField("game_key", gameInfo.BattleRuntime.game_key);
		req_json.AddField("game_id", GameInfo.CurrentGameId.ToJsonObject());
		req_json.AddField("dropped_items", json_caughtRewardItems);
		req_json.AddField("killed_ratio", player.BattleData.KilledRatio);
		req_json.AddField("battle_end_type", endType.ToString());
		req_json.AddField("ranked", player.BattleData.RankedIndex);
		req_json.AddField("scored", player.BattleData.Scored);

		MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
		if (multiplayGame != null) {
			MultiplayGame.PlayRoomInfo roomInfo = multiplayGame.GetRoom();
			if (roomInfo != null) {
				req_json.AddField("room_id", roomInfo.play_room_id);
			}
		}

		JSONObject req_quests = AttackOnQuestManager.MakeReportingQuestSendData();
		if (req_quests != null) {
			req_json.AddField("quests", req_quests);
		}

		JSONObject req_clientStorages = ServerStorageForClient.MakeServerReportingSendData();
		if (req_clientStorages != null) {
			req_json.AddField("client_storages", req_clientStorages);
		}
		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/battle/end", req_json, this.on_recv_game_end, null, null);
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
		return httpPacket;
	}
	/// <summary>
	/// Treats the reply as an error when parsing yields null or res_result is not "ok"; a missing
	/// field reads as empty and counts as an error. An error changes the result to
	/// battle_end_error, which OnBattleResult turns into a return to the menu with an error dialog.
	/// </summary>
	private void on_recv_game_end(HttpPacket httpPacket) {
		string stringResult = httpPacket.Www.text;

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		UserData userData = GameInfo.GetMyUserData();

		JSONObject jsonResult = new JSONObject(stringResult);
		bool isError = false;
		if (jsonResult == null) {
			isError = true;
		} else {
			string result = string.Empty;
			jsonResult.GetField(ref result, "res_result", string.Empty);
			if (result != "ok") {
				isError = true;
			}
		}
		if (isError) {
			this.SetBattleResult(GameStage.GAME_END_TYPE.battle_end_error);
			ChangeGameState((int)STAGE_GAME_STATE.STATE_BATTLE_RESULT);
			return;
		}

		// Each section is optional; a missing one leaves that part of the user data unchanged.
		JSONObject dropped_result = jsonResult.GetField("dropped_result");
		JSONObject rewarded_result = jsonResult.GetField("rewarded_result");
		JSONObject killed_result = jsonResult.GetField("killed_result");
		JSONObject updated_items = jsonResult.GetField("updated_items");
		JSONObject updated_troopBattles = jsonResult.GetField("updated_troop_battles");
		JSONObject user_exp_result = jsonResult.GetField("user_exp_result");
		JSONObject quests = jsonResult.GetField("quests");

		if (dropped_result != null) {
			Player player = playerManager.GetMe();
			player.BattleData.DroppedResult = ServerOpenedResult.CreateOpenedResult(dropped_result);
			userData.UpdateOpenedProductResult(dropped_result);
		}
		if (rewarded_result != null) {
			Player player = playerManager.GetMe();
			player.BattleData.RewardedResult = ServerOpenedResult.CreateOpenedResult(rewarded_result);
			userData.UpdateOpenedProductResult(rewarded_result);
		}
		if (killed_result != null) {
			JSONObject updated_characters = killed_result.GetField("updated_characters");
			if (updated_characters != null) {
				List<DbCharacterInfo> dbCharacterInfos = GameLogIn.ReceiveDbCharacterInfos(updated_characters);
				userData.DbCharacterInfoList.UpdateCharacterInfos(dbCharacterInfos);
			}

			bool isExpItemUsed = false;
			killed_result.GetField(ref isExpItemUsed, "is_exp_up", false);

			Player player = playerManager.GetMe();
			player.BattleData.IsExpItemUsed = isExpItemUsed;
		}
		if (user_exp_result != null) {
			int userLevel = 0;
			int userExp = 0;
			user_exp_result.GetField(ref userLevel, "user_level", 0);
			user_exp_result.GetField(ref userExp, "user_exp", 0);
			userData.DbUserInfo.user_level = userLevel;
			// The server sends a level plus exp within that level, which is converted to the
			// accumulated exp stored locally.
			userData.DbUserInfo.user_acc_exp = GameLogIn.ConvertUserExpToUserAccExp(userLevel, userExp);
		}
		if (quests != null) {
			AttackOnQuestManager questManager = AttackOnQuestManager.GetAttackOnQuestManager();
			questManager.AssignServerQuests(quests);
		}

		if (updated_items != null) {
			// Replaces the whole local item list rather than merging into it.
			userData.DbItemInfoList.DbItemInfos = ServerOpenedResult.CreateUpdatedItems(updated_items);
		}
		if (updated_troopBattles != null) {
			JSONObject updateTroopBattle = JsonQueryParser.ArrayToSingleObject(updated_troopBattles);
			if (updateTroopBattle != null) {
				userData.DbTroopBattleInfo = GameLogIn.ReceiveTroopBattleInfo(updateTroopBattle);
			}
		}

		// Storage is marked reported only after a successful reply has been applied.
		ServerStorageForClient serverStorage = ServerStorageForClient.GetServerStorageForClient();
		serverStorage.OnReportedToServer();

		ChangeGameState((int)STAGE_GAME_STATE.STATE_BATTLE_RESULT);
	}

	private GameObject SpawnBossWarningEvent() {
		// Returns null when the battle data turns off the last-part warning, and
		// STATE_WARNING_BOSS then ends at once.
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(GameInfo.GetCurrentGameId().BattleId);
		if (!battleData.UiEventLastPartWarning)
			return null;

		return StageEvents.SpawnStageEvent_BossWarning();
	}

	/// <summary>
	/// True only on the last part: with 3 parts, part index 2 is the boss part. With no spawner,
	/// the part count is 0, so this is never true.
	/// </summary>
	private bool IsBossPart() {
		if (this.GetPartCount() == OwnerGame.GetCurrentPart() + 1) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// After a clear that raises the stored cleared index, the map cursor moves to the next stage.
	/// Example: cleared 4 and current 5 stores 5 and points the cursor at stage 6, while a replay
	/// with cleared 7 leaves the cursor on 5. Fail and exit keep the cursor on the current stage.
	/// If no next stage id exists, a copy of the current id is used.
	/// </summary>
	public void ApplyClearedStageToGameInfo(GameStage.GAME_END_TYPE endType) {
		GameInfo.GameId gameId = GameInfo.GetCurrentGameId();
		LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();

		int currentStageIndex = levelDesign.GameIdToScenarioStageIndexId(gameId);
		int unlockedStageIndex = currentStageIndex;

		GameInfo gameInfo = GameInfo.GetGameInfo();

		LevelDesign.ScenarioData scenarioData = AttackOnLevels.FindScenarioDataByBattleChapterId(GameInfo.GetCurrentGameId().BattleId, GameInfo.GetCurrentGameId().ChapterId);

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player player = playerManager.GetMe();

		switch (endType) {
		case GameStage.GAME_END_TYPE.battle_end_clear: {
			if (player.ClientUserData.DbUserInfo.GetClearedIndex(scenarioData.ScenarioId) < currentStageIndex) {
				player.ClientUserData.DbUserInfo.SetClearedIndex(scenarioData.ScenarioId, currentStageIndex);
				unlockedStageIndex++;
			}
			break;
		}
		case GameStage.GAME_END_TYPE.battle_end_failed: {
			break;
		}
		case GameStage.GAME_END_TYPE.battle_end_exit: {
			break;
		}
		}

		GameInfo.GameId nextGameId = levelDesign.ScenarioStageIndexIdToGameId(scenarioData.ScenarioId, unlockedStageIndex);
		if (nextGameId == null) {
			nextGameId = GameInfo.GetCurrentGameId().Duplicate();
		}

		gameInfo.SetMapCursorGameId(nextGameId);
	}

	private void OnReadyToPlay() {
		MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
		if (multiplayGame == null)
			return;

		multiplayGame.SendControl_ready_to_play();
	}

	/// <summary>
	/// The fighting point is the troop head's position pushed along x by the first-part or
	/// between-parts distance. The wave point sits PreWaveUiDistanceX short of it, but never behind
	/// the head. Example: head x 100, distance 300, pre-wave 120 gives a fight x of 400 and a wave
	/// x of 280. Both points get z set to 0, and y keeps the head's value.
	/// </summary>
	private Vector3 ComputeMyTeamNextFightingPoint(int part, out Vector3 waveEventPoint) {
		GameConfig gameConfig = GameConfig.GetGameConfig();

		Troop ownerTroop = this.FindMyTroop();

		float fightingDistanceX = 0f;
		if (part == 0) {
			fightingDistanceX = gameConfig.FirstPartFightingDistanceX;
		} else {
			fightingDistanceX = gameConfig.InterPartFightingDistanceX;
		}
		float waveEventDistanceX = Mathf.Max(0f, fightingDistanceX - gameConfig.PreWaveUiDistanceX);

		bool headFound = false;
		Vector3 headLocatedPos = ownerTroop.GetHeadCharacterPosition(out headFound);

		Vector3 nextFightingPoint = headLocatedPos;
		nextFightingPoint.x += fightingDistanceX;
		nextFightingPoint.z = 0f;

		waveEventPoint = headLocatedPos;
		waveEventPoint.x += waveEventDistanceX;
		waveEventPoint.z = 0f;

		return nextFightingPoint;
	}

	/// <summary>
	/// Finds the enemy player relative to the base team.
	/// </summary>
	public override Player FindEnemyPlayer() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		return playerManager.FindEnemyPlayer(this.BaseTeamId);
	}
	private Troop FindEnemyTroop() {
		Player enemyPlayer = this.FindEnemyPlayer();
		return enemyPlayer.PlayerTroop;
	}
	private Troop FindMyTroop() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player myPlayer = playerManager.GetMe();
		return myPlayer.PlayerTroop;
	}

	/// <summary>
	/// Orders players by entry id ascending, then users before non-users, then by player id
	/// ascending; 0 is returned only for the same id.
	/// </summary>
	private int EntryIdCompare(Player x, Player y) {
		if (x.PlayerEntryId != y.PlayerEntryId) {
			return x.PlayerEntryId - y.PlayerEntryId;
		}
		if (x.IsUser() != y.IsUser()) {
			if (x.IsUser())
				return -1;
			return 1;
		}
		if (y.GetPlayerId() == x.GetPlayerId())
			return 0;
		
		if (x.GetPlayerId() < y.GetPlayerId())
			return -1;

		return 1;
	}
	private void SortAsEntryId(List<Player> players) {
		players.Sort((x, y) => {return this.EntryIdCompare(x, y); });
	}

	/// <summary>
	/// Gives user players seat numbers per side in entry order. Example: left users with entry ids
	/// 2 and 1 get seats 1 and 0. Non-user players get no seat.
	/// </summary>
	private void SeatPlayersToBattleBox() {
		BattleBox battleBox = OwnerGame.GetBattleBox();

		PlayerManager playerManager = GameInfo.GetPlayerManager();

		List<Player> players = playerManager.GetPlayers();
		List<Player> entrySortedPlayers = new List<Player>(players);
		this.SortAsEntryId(entrySortedPlayers);

		int leftTeamPlayers = 0;
		int rightTeamPlayers = 0;

		for (int i = 0; i < entrySortedPlayers.Count; i++) {
			Player player = entrySortedPlayers[i];

			if (!player.IsUser())
				continue;

			if (player.OwnerTeam.TeamPlace == PlayTeam.TEAM_PLACE.LEFT_TEAM) {
				battleBox.SetPlayerId(leftTeamPlayers, player.PlayerId, BattleBox.BATTLE_LINE_TYPE.LEFT_BATTLE_LINE);
				leftTeamPlayers++;

			} else if (player.OwnerTeam.TeamPlace == PlayTeam.TEAM_PLACE.RIGHT_TEAM) {
				battleBox.SetPlayerId(rightTeamPlayers, player.PlayerId, BattleBox.BATTLE_LINE_TYPE.RIGHT_BATTLE_LINE);
				rightTeamPlayers++;
			}
		}
	}

	/// <summary>
	/// Spawns the battle characters for each local user player on one side. This user gets manual
	/// puzzle control and other local users get auto puzzle. An optional creature is spawned
	/// unbeatable and starts with the battle's starting AP on its socket skill. The troop is then
	/// seated into formation and placed at the side's entry.
	/// </summary>
	private void SpawnUserTeamCharacters(PlayTeam.TEAM_PLACE teamPlace) {
		PlayerManager playerManager = GameInfo.GetPlayerManager();

		PlayTeam playTeam = playerManager.FindPlayTeamByTeamPlace(teamPlace);
		List<Player> players = playTeam.GetPlayers();

		string battleId = GameInfo.GetCurrentGameId().BattleId;

		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(battleId);

		foreach (Player player in players) {
			if (!player.IsUser())
				continue;

			if (player.IsRemotePlayer())
				continue;

			// Any local user that is not this client's own user is driven by the auto puzzle.
			bool isAutoPuzzle = (player.PlayerId != GameInfo.GetMyUserId());
			CHARACTER_CONTROL_TYPE controllerType = CHARACTER_CONTROL_TYPE.MANUAL_PUZZLE;
			if (isAutoPuzzle) {
				controllerType = CHARACTER_CONTROL_TYPE.AUTO_PUZZLE;
			}
			player.PlayerTroop.SpawnTroopCharacters(player.ClientUserData.FindCurrentGameBattleInCharacters(), controllerType, false);

			DbCharacterInfo battleInCreature = player.ClientUserData.FindBattleInCreature();
			if (battleInCreature != null) {
				Character creature = player.PlayerTroop.SpawnTroopCharacter(battleInCreature, controllerType, true);
				creature.SetUnbeatable(true);

				Character.CharacterOwnedSkill informationSocketSkill = creature.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);
				informationSocketSkill.AddAttackPoint(battleData.OnStartingCreatureAp);
			}

			this.SeatUserCharactersToBattleBoxFormation(player.PlayerTroop);

			if (teamPlace == PlayTeam.TEAM_PLACE.LEFT_TEAM) {
				this.LocateTroopToLeftEntry(player.PlayerTroop);

			} else if (teamPlace == PlayTeam.TEAM_PLACE.RIGHT_TEAM) {
				this.LocateTroopToRightEntry(player.PlayerTroop);
				// Right-side troops are also moved into the world through the same spawn placement
				// that enemies use.
				this.StartWorldSpawn(player.PlayerTroop);
			}

			// Auto-puzzle skill trees are set here only for right-side players;
			// InitPuzzleBlockPipeSkillTree handles the base team during STATE_INIT.
			if (isAutoPuzzle && teamPlace == PlayTeam.TEAM_PLACE.RIGHT_TEAM) {
				player.SetAsAutoUserPuzzleBlockPipeSkillTree(battleId);
			}
		}

		// The SP bar is refreshed only when starting AP was actually added.
		if (0 < battleData.OnStartingCreatureAp) {
			StageCreatureSkillUi stageLeaderSkillUi = StageCreatureSkillUi.StaticGetComponent();
			if (stageLeaderSkillUi != null) {
				stageLeaderSkillUi.UpdateSpBar();
			}
		}
	}

	private void SeatUserCharactersToBattleBoxFormation(Troop troop) {
		CharactersToFormation charactersToFormation = CharactersToFormation.GetCharactersToFormation();
		charactersToFormation.SeatChatactersToFormation(OwnerGame.GetBattleBox(), troop.GetOwnerPlayer());
	}

	/// <summary>
	/// Places the troop at its band's left-bottom point, with x taken from BandStartingXPositions
	/// for that band (0 when the list is shorter), facing unflipped.
	/// </summary>
	private void LocateTroopToLeftEntry(Troop troop) {
		BattleBox battleBox = OwnerGame.GetBattleBox();
		int battleBandIndex  = battleBox.ConvertPlayerIdToBattleBandIndex(troop.GetOwnerPlayer().PlayerId, BattleBox.BATTLE_LINE_TYPE.LEFT_BATTLE_LINE);

		float startingXPos = 0;
		if (battleBandIndex < battleBox.BandStartingXPositions.Count) {
			startingXPos = battleBox.BandStartingXPositions[battleBandIndex];
		}

		Vector3 battleCenterPos = battleBox.GetLeftBottomPoint(battleBandIndex);
		battleCenterPos.x = startingXPos;

		troop.LocateChatactersToFormation(battleCenterPos, CharacterMovement.FLIP_TYPE.FLIP_NO);
	}

	/// <summary>
	/// Like the left entry, but from the band's right-bottom point, pushed further along x by the
	/// spawn point distance, and facing flipped.
	/// </summary>
	private void LocateTroopToRightEntry(Troop troop) {
		PlayerManager playerManager = GameInfo.GetPlayerManager();

		BattleBox battleBox = OwnerGame.GetBattleBox();
		CharactersToFormation charactersToFormation = CharactersToFormation.GetCharactersToFormation();
		int battleBandIndex  = battleBox.ConvertPlayerIdToBattleBandIndex(troop.GetOwnerPlayer().PlayerId, BattleBox.BATTLE_LINE_TYPE.RIGHT_BATTLE_LINE);

		float startingXPos = 0;
		if (battleBandIndex < battleBox.BandStartingXPositions.Count) {
			startingXPos = battleBox.BandStartingXPositions[battleBandIndex];
		}

		Vector3 battleCenterPos = battleBox.GetRightBottomPoint(battleBandIndex);
		battleCenterPos.x = startingXPos;

		battleCenterPos.x += charactersToFormation.SpawningFormation.SpawnPointDistance;

		troop.LocateChatactersToFormation(battleCenterPos, CharacterMovement.FLIP_TYPE.FLIP_FLIPPED);
	}

	/// <summary>
	/// Turns each living character to face flipped and starts it idle through the per-character
	/// spawn placement.
	/// </summary>
	private void StartWorldSpawn(Troop troop) {
		foreach(Character character in troop.Characters) {
			if (character == null)
				continue;

			if (character.IsDead())
				continue;

			character.CharacterMovement.SetFlip(true);
			this.StartWorldSpawn(character, false);
		}
	}

	/// <summary>
	/// Waits until every non-null runner has passed its wave point, then fires once per run. The
	/// wave banner is skipped on the boss part when the last-part warning is on, since the boss
	/// warning already played there. The wave counter UI updates either way. An empty runner list
	/// fires at once.
	/// </summary>
	private void UpdateWaveUiEvent() {
		if (this.WaveUiEventIsOccured)
			return;

		for (int i = 0; i < this.RunningCharactersToNextPart.Count; i++) {
			Character runningCharacter = this.RunningCharactersToNextPart[i].RunningCharacter;
			if (runningCharacter == null)
				continue;

			if (!this.IsReachedToWaveEventPoint(this.RunningCharactersToNextPart[i])) {
				return;
			}
		}

		this.WaveUiEventIsOccured = true;

		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(GameInfo.GetCurrentGameId().BattleId);
		if (battleData.UiEventWave) {
			if (!battleData.UiEventLastPartWarning || !this.IsBossPart()) {
				this.SpawnWaveEventUi();
			}
		}

		StageGameInfoUi.StaticFindComponent().UpdateWaveInfo();
	}

	/// <summary>
	/// Only x is compared. Example: a target of 400 with the character at 385 gives 400 &lt;= 405,
	/// so it counts as reached.
	/// </summary>
	private bool IsReachedToNextPart(RunningCharacterToNextPart runningCharacterToNextPart) {
		if (runningCharacterToNextPart.TargetLocation.x <= runningCharacterToNextPart.RunningCharacter.transform.position.x + ReachToNextPartCheckRadius) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// The same x-only check as IsReachedToNextPart, against the wave point instead.
	/// </summary>
	private bool IsReachedToWaveEventPoint(RunningCharacterToNextPart runningCharacterToNextPart) {
		if (runningCharacterToNextPart.WaveEventLocation.x <= runningCharacterToNextPart.RunningCharacter.transform.position.x + ReachToNextPartCheckRadius) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// A rightward run toward the character's formation slot, with speed drawn from the config's
	/// between-parts range; the move ends with the AI going idle.
	/// </summary>
	private void InitRunningCharacterState() {
		GameConfig gameConfig = GameConfig.GetGameConfig();
		float minRunningSpeed = gameConfig.InterPartSpeedRange.x;
		float maxRunningSpeed = gameConfig.InterPartSpeedRange.y;

		this.RunningCharacterState = CharacterStateMoveTo.MakeStateParams_MoveToCharacterFormation(Vector3.right, minRunningSpeed, maxRunningSpeed, 1000000f, 1000000f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_TOWARD, CharacterStateMoveTo.AI_ON_MOVEMENT_IS_DONE.AI_IDLE);
	}

	private void InitStageAudioListener() {
		OwnerGame.SpawnStageAudioListener();
	}

	private void InitBattleSceneBalanceConfig() {
		GameInfo.GameId gameId = GameInfo.GetCurrentGameId();
		BattleSceneBalaceConfig.SetBalanceStatus(gameId.BattleId);
	}

	/// <summary>
	/// Builds the runner list for the coming part. Each living base-team character gets a formation
	/// slot at both the fighting point and the wave point. The list and the wave latch are reset so
	/// a previous part's entries do not linger.
	/// </summary>
	private void StartRunningToNextPart(int toNextPart) {
		Vector3 waveEventPoint;
		Vector3 nextFightingPoint = this.ComputeMyTeamNextFightingPoint(toNextPart, out waveEventPoint);

		this.RunningCharactersToNextPart.Clear();

		this.WaveUiEventIsOccured = false;

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> teamPlayers = playerManager.FindPlayersByTeam(this.BaseTeamId);
		foreach(Player teamPlayer in teamPlayers) {
			List<Character> characters = teamPlayer.PlayerTroop.Characters;

			foreach(Character character in characters) {
				if (character == null)
					continue;

				if (character.IsDead())
					continue;

				RunningCharacterToNextPart insertTarget = new RunningCharacterToNextPart();
				insertTarget.RunningCharacter = character;
				insertTarget.TargetLocation = CharacterFormationUtil.ComputeCharacterPositionOnFormation(insertTarget.RunningCharacter, nextFightingPoint, false);
				insertTarget.WaveEventLocation = CharacterFormationUtil.ComputeCharacterPositionOnFormation(insertTarget.RunningCharacter, waveEventPoint, false);
				insertTarget.CharacterIsReached = false;

				this.RunningCharactersToNextPart.Add(insertTarget);
			}
		}
	}

	/// <summary>
	/// allIsReached starts true and turns false for any living runner that has not yet arrived; an
	/// empty list counts as done. An unreached runner is restarted only when it is idle or moving
	/// to the fighting line, so other states such as being hit are not cut short. Ground characters
	/// are restarted only while standing on the ground.
	/// </summary>
	private void UpdateRunningToFightingPoint(out bool allIsReached) {
		allIsReached = true;

		for (int i = 0; i < this.RunningCharactersToNextPart.Count; i++) {
			Character runningCharacter = this.RunningCharactersToNextPart[i].RunningCharacter;
			if (runningCharacter == null)
				continue;

			if (runningCharacter.IsDead())
				continue;

			if (this.RunningCharactersToNextPart[i].CharacterIsReached) {
				continue;
			}

			if (!this.IsReachedToNextPart(this.RunningCharactersToNextPart[i])) {
				CHARACTER_AI_PATTERN aiPattern = runningCharacter.StateManager.GetCurrentState().GetAiPattern();

				if (runningCharacter.CharacterGameData.PrefabCharacterInfo.CharacterPhysicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_FLY) {
					if (aiPattern == CHARACTER_AI_PATTERN.AI_IDLE || aiPattern == CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE) {
						runningCharacter.StateManager.ChangeState(this.RunningCharacterState);
					}

				} else {
					if (runningCharacter.IsGroundCharacterOnGround()) {
						if (aiPattern == CHARACTER_AI_PATTERN.AI_IDLE || aiPattern == CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE) {
							runningCharacter.StateManager.ChangeState(this.RunningCharacterState);
						}
					}
				}

				allIsReached = false;
			} else {
				this.RunningCharactersToNextPart[i].CharacterIsReached = true;
			}
		}
	}

	/// <summary>
	/// Once fighting starts, any runner that is neither attacking nor idle, such as one still in
	/// the run state, asks its AI brain for a new state and falls back to idle when none comes
	/// back.
	/// </summary>
	private void ThinkRunningCharacters() {
		for (int i = 0; i < this.RunningCharactersToNextPart.Count; i++) {
			Character runningCharacter = this.RunningCharactersToNextPart[i].RunningCharacter;

			if (runningCharacter.StateManager.GetCurrentState().GetAiPattern() == CHARACTER_AI_PATTERN.AI_ATTACK_TARGET ||
			    runningCharacter.StateManager.GetCurrentState().GetAiPattern() == CHARACTER_AI_PATTERN.AI_IDLE) {
				continue;
			}

			CharacterState.CharacterStateParams newState = runningCharacter.StateManager.AiBrain.ThinkAgain();
			if (newState != null) {
				runningCharacter.StateManager.ChangeState(newState);
			} else {
				runningCharacter.StateManager.ChangeState(CharacterStateIdle.MakeStateParams());
			}
		}
	}

	private void SpawnWaveEventUi() {
		PrefabFactory factory = PrefabFactory.GetFactory();
		if (factory == null)
			return;

		GameObject go = factory.CreatePrefab("WaveStartUi");
		if (go != null) {
			WaveStartUi waveStartUi = go.GetComponent<WaveStartUi>();
			if (waveStartUi != null) {
				// Part indices start at 0, so the banner shows the part number plus one.
				waveStartUi.InitUi(OwnerGame.GetCurrentPart()+1);
			}
		}
	}

	/// <summary>
	/// Freezes the living base-team characters for the finale: unbeatable, no AI, and free motion.
	/// Destinations are handed out later by UpdateVictoryFormation.
	/// </summary>
	private void StartRunningToVictoryFormation() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> teamPlayers = playerManager.FindPlayersByTeam(this.BaseTeamId);
		foreach(Player teamPlayer in teamPlayers) {
			foreach(Character character in teamPlayer.PlayerTroop.Characters) {
				if (character == null)
					continue;

				if (!character.IsAlive())
					continue;

				character.SetUnbeatable(true);
				character.SetAiIsAllowed(false);
				character.CharacterMovement.SetFreeMotion(true);
			}
		}
		this.RunningToVictoryFormationIsStarted = false;
	}
	/// <summary>
	/// Returns false, handing out nothing, while any living base-team character is not idle. Once
	/// all are idle, it stops the camera's logical movement and anchors the formation at the screen
	/// center on the ground plane. Each player's troop is shifted by BandVictoryXPositions in entry
	/// order, or by 0 past the list's end.
	/// </summary>
	private bool RunToVictoryFormation() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> teamPlayers = playerManager.FindPlayersByTeam(this.BaseTeamId);
		foreach(Player teamPlayer in teamPlayers) {
			foreach(Character character in teamPlayer.PlayerTroop.Characters) {
				if (character == null)
					continue;

				if (!character.IsAlive())
					continue;

				if (character.StateManager.GetCurrentState().GetAiPattern() != CHARACTER_AI_PATTERN.AI_IDLE) {
					return false;
				}
			}
		}

		CameraDirector cameraDirector = SceneSystem.GetSystemObject<CameraDirector>("CameraDirector");
		cameraDirector.SetUpdateLogicalMovingIsEnabled(false);

		BattleBox battleBox = OwnerGame.GetBattleBox();

		Vector3 battleBoxPos = CameraUtil.GetScreenCenter();
		battleBoxPos.y = 0f;
		battleBoxPos.z = 0f;

		List<Player> entrySortedPlayers = new List<Player>(teamPlayers);
		this.SortAsEntryId(entrySortedPlayers);

		for(int i = 0; i < entrySortedPlayers.Count; i++) {
			Player player = entrySortedPlayers[i];

			float xOffset = 0f;
			if (i < battleBox.BandVictoryXPositions.Count) {
				xOffset = battleBox.BandVictoryXPositions[i];
			}

			Vector3 formationGroundPoint = battleBoxPos;
			formationGroundPoint.x += xOffset;

			this.RunToVictoryFormation(player.PlayerTroop.Characters, formationGroundPoint);
		}
		return true;
	}
	/// <summary>
	/// Each living character targets the child of the victory formation prefab named after its
	/// formation parent prefab, offset by the ground point. It moves there and goes idle within
	/// ReachToVictoryFormationCheckRadius.
	/// </summary>
	private void RunToVictoryFormation(List<Character> characters, Vector3 formationGroundPoint) {
		GameConfig gameConfig = GameConfig.GetGameConfig();
		float victoryFormationSpeed = gameConfig.VictoryFormationSpeed;

		BattleBox battleBox = OwnerGame.GetBattleBox();
		GameObject victoryFormationOrigin = GameWorldPrefabFactory.GetFactory().FindPrefab(battleBox.VictoryForamtionName);

		for (int i = 0; i < characters.Count; i++) {
			Character character = characters[i];

			if (character == null)
				continue;

			if (!character.IsAlive())
				continue;

			Transform victoryFormationPoint = victoryFormationOrigin.transform.Find(character.GetFormationParentPrefab().name);

			Vector3 characterTargetPosition = victoryFormationPoint.position + formationGroundPoint;

			RunningCharacterToVictoryFormation insertTarget = new RunningCharacterToVictoryFormation();
			insertTarget.RunningCharacter = character;
			insertTarget.TargetLocation = characterTargetPosition;
			this.RunningCharactersToVictoryFormation.Add(insertTarget);

			character.StateManager.ChangeState(CharacterStateMoveTo.MakeStateParams_MoveToPoint(character.transform.position, characterTargetPosition, victoryFormationSpeed, ReachToVictoryFormationCheckRadius, 1000000f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_TOWARD, CharacterStateMoveTo.AI_ON_MOVEMENT_IS_DONE.AI_IDLE));
		}
	}
	/// <summary>
	/// Until destinations are handed out, each frame only retries that step and reports not done.
	/// After that, the formation is done once every living base-team character is idle again;
	/// characters checked along the way are turned to face unflipped. The success animation plays
	/// in the same call that reports done.
	/// </summary>
	private void UpdateVictoryFormation(out bool allFormationIsDone) {
		allFormationIsDone = false;

		if (!this.RunningToVictoryFormationIsStarted) {
			this.RunningToVictoryFormationIsStarted = this.RunToVictoryFormation();
			return;
		}

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> teamPlayers = playerManager.FindPlayersByTeam(this.BaseTeamId);
		foreach(Player teamPlayer in teamPlayers) {
			foreach(Character character in teamPlayer.PlayerTroop.Characters) {
				if (character == null)
					continue;

				if (!character.IsAlive())
					continue;

				if (character.StateManager.GetCurrentState().GetAiPattern() != CHARACTER_AI_PATTERN.AI_IDLE) {
					return;
				}

				character.CharacterMovement.SetFlip(false);
			}
		}

		allFormationIsDone = true;

		this.PlayVictoryAnimation();
	}

	private void PlayVictoryAnimation() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> teamPlayers = playerManager.FindPlayersByTeam(this.BaseTeamId);
		foreach(Player teamPlayer in teamPlayers) {
			foreach(Character character in teamPlayer.PlayerTroop.Characters) {
				if (character == null)
					continue;

				if (!character.IsAlive())
					continue;

				character.PlayAnimation("Success");
			}
		}
	}
	/// <summary>
	/// Sets every troop of the given team to idle.
	/// </summary>
	private void SetTeamAsIdle(int teamId) {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> teamPlayers = playerManager.FindPlayersByTeam(teamId);
		foreach(Player teamPlayer in teamPlayers) {
			teamPlayer.PlayerTroop.SetTroopAsIdle();
		}
	}
	/// <summary>
	/// Turns AI on or off for every troop of the given team.
	/// </summary>
	private void AllowAi(int teamId, bool allowAi) {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> teamPlayers = playerManager.FindPlayersByTeam(teamId);
		foreach(Player teamPlayer in teamPlayers) {
			teamPlayer.PlayerTroop.AllowAi(allowAi);
		}
	}

	/// <summary>
	/// With no local player yet, it creates team 0 on the left side holding this user. Battle teams
	/// from the level data are then mapped in order. Teams with users reuse existing team ids 0, 1,
	/// and so on, and refresh their leaders. Computer-only teams are created with ids from 10000.
	/// The team at index 0 becomes BaseTeamId.
	/// </summary>
	public void InitPlayers() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();

		GameInfo gameInfo = GameInfo.GetGameInfo();
		UserData userData = GameInfo.GetMyUserData();

		Player pvpMyPlayer = playerManager.GetMe();
		bool isAdventure = false;

		if (pvpMyPlayer == null) {
			PlayTeam playerTeam = playerManager.CreatePlayTeam(0);
			playerTeam.TeamPlace = PlayTeam.TEAM_PLACE.LEFT_TEAM;

			Player player = playerTeam.CreatePlayer(userData.GetUserId());
			player.SetMasterUserId(userData.GetUserId());
			player.SetUserData(userData);
			player.SetPlayingLeader(player.FindCurrentGameBattleInLeader());

			playerManager.SetMe(player);
		}

		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(GameInfo.GetCurrentGameId().BattleId);

		int enemyTeamId = 10000;
		int userTeamId = 0;
		ulong enemyCharacterId = 100000000000ul;
		for (int i = 0; i < battleData.BattleTeams.Count; i++) {
			LevelDesign.BattleTeam battleTeam = battleData.BattleTeams[i];

			PlayTeam playTeam = null;
			// A team with neither users nor computers stops the loop, so later teams in the data
			// are not created.
			if (battleTeam.UserCount == 0 && battleTeam.ComputerCount == 0) {
				Debug.Log("worng battle team player");
				return;
			}

			if (0 < battleTeam.UserCount) {
				playTeam = playerManager.FindPlayTeam(userTeamId);
				List<Player> teamPlayers = playTeam.GetPlayers();
				foreach(Player teamPlayer in teamPlayers) {
					teamPlayer.SetPlayingLeader(teamPlayer.FindCurrentGameBattleInLeader());
				}
				userTeamId++;

			} else if (0 < battleTeam.ComputerCount) {
				playTeam = playerManager.CreatePlayTeam(enemyTeamId);
				enemyTeamId++;
				// The team's position in the battle data becomes its TEAM_PLACE value.
				playTeam.TeamPlace = (PlayTeam.TEAM_PLACE)i;
			}

			
			if (i == 0) {
				this.BaseTeamId = playTeam.TeamId;
			}

			// Computer players join whatever team was picked above, including a user team. They
			// get ascending ids from 100000000000 and the game master's user id.
			for (int j = 0; j < battleTeam.ComputerCount; j++) {
				Player player = playTeam.CreatePlayer(enemyCharacterId);
				player.SetMasterUserId(playerManager.GameMasterUserId);
				enemyCharacterId++;
			}
		}
	}

	/// <summary>
	/// User troops use the INACTIVE destroy type. Left-side troops go on the "TroopCharacters"
	/// layer and all other sides on "MonsterCharacters".
	/// </summary>
	private void InitTeamsTroops() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> players = playerManager.GetPlayers();
		foreach(Player player in players) {
			Troop troop = player.PlayerTroop;

			if (player.IsUser()) {
				troop.SetCharacterDestroyType(CHARACTER_DESTORY_TYPE.INACTIVE);
			}
			
			if (player.OwnerTeam.TeamPlace == PlayTeam.TEAM_PLACE.LEFT_TEAM) {
				troop.SetCharacterLayer("TroopCharacters");
			} else {
				troop.SetCharacterLayer("MonsterCharacters");
			}
		}
	}

	/// <summary>
	/// Clears the caught reward list that the end request reports.
	/// </summary>
	private void InitBattleRuntime() {
		GameInfo gameInfo = GameInfo.GetGameInfo();
		gameInfo.BattleRuntime.UserCaughtRewardItems.Clear();
	}

	private void InitPuzzleBlockPipeCount() {
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(GameInfo.GetCurrentGameId().BattleId);
		
		CombinePuzzleBlockPipe puzzleBlockPipe = OwnerGame.GetPuzzleBlockPipe();
		puzzleBlockPipe.StartingPuzzleBlockCount = battleData.OnStartingBlockCount;
	}

	/// <summary>
	/// Only local user players on the base team are set up. This user's characters feed the shared
	/// manual puzzle pipe, and other local users get the auto-puzzle skill tree.
	/// </summary>
	private void InitPuzzleBlockPipeSkillTree() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player myPlayer = playerManager.GetMe();

		string battleId = GameInfo.GetCurrentGameId().BattleId;

		List<Player> allPlayers = playerManager.GetPlayers();
		PlayTeam playTeam = playerManager.FindPlayTeam(this.BaseTeamId);
		foreach (Player player in allPlayers) {
			if (!player.IsUser())
				continue;

			if (player.GetTeamId() != this.BaseTeamId)
				continue;

			if (player.IsRemotePlayer()) {
				continue;
			}

			if (player.GetPlayerId() == myPlayer.GetPlayerId()) {
				this.InitControlUserPuzzleBlockPipeSkillTree(player, battleId);

			} else {
				player.SetAsAutoUserPuzzleBlockPipeSkillTree(battleId);
			}
		}
	}

	/// <summary>
	/// For each battle character, the main skill tree comes from its prefab. The socket tree is
	/// built from its socket skill when one is set, and taken from the prefab otherwise. Characters
	/// without a main tree are skipped. The block deck is built only after every tree has been
	/// added, using this battle's leader index.
	/// </summary>
	private void InitControlUserPuzzleBlockPipeSkillTree(Player player, string battleId) {
		CombinePuzzleBlockPipe puzzleBlockPipe = OwnerGame.GetPuzzleBlockPipe();

		List<DbCharacterInfo> jointCharacters = player.FindCurrentGameBattleInCharacters();
		foreach (DbCharacterInfo character in jointCharacters) {
			if (character == null)
				continue;

			CharacterInfo.SkillTreeData mainSkillTreeData = character.PrefabCharacterInfo.SkillTreeList.Find(x => x.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);

			CharacterInfo.SkillTreeData informationSkillTreeData = null;
			if (!String.IsNullOrEmpty(character.socket_skill_id)) {
				informationSkillTreeData = CharacterInfo.CreateDynamicSocketSkillTreeData(character.SocketSkillTreeName);
			} else {
				informationSkillTreeData = character.PrefabCharacterInfo.SkillTreeList.Find(x => x.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);
			}
			if (mainSkillTreeData == null)
				continue;

			Character pipedCharacter = player.PlayerTroop.FindCharacter(character.character_id);
			puzzleBlockPipe.AddPuzzleSkillTree(pipedCharacter, character.character_id, mainSkillTreeData, informationSkillTreeData);
		}

		int leaderIndex = player.ClientUserData.DbBattleCharacters.GetLeaderIndex(battleId);

		puzzleBlockPipe.InitializeBlockDeck(leaderIndex);
	}

	private void InitCharactersInfoUi() {
		StageCharactersInfo stageCharactersInfo = StageCharactersInfo.StaticFindComponent();
		PlayerManager playerManager = GameInfo.GetPlayerManager();

		List<Player> players = new List<Player>(playerManager.GetPlayers());
		// Walks backward so RemoveAt does not shift players that are still to be checked.
		for (int i = players.Count - 1; 0 <= i; i--) {
			if (!players[i].IsUser()) {
				players.RemoveAt(i);
			}
		}

		foreach (Player player in players) {
			stageCharactersInfo.AddPlayerCharacters(player, player.FindCurrentGameBattleInCharacters());
		}

		// Slots are set up after every player's characters have been added.
		stageCharactersInfo.InitPlayerSlots();
	}

	private void InitBattlefieldSpell() {
	}

	/// <summary>
	/// Advances the manual puzzle pipe, then each player's auto-puzzle AI, with the same delta
	/// time.
	/// </summary>
	private void UpdatePuzzleBlockPipe(float deltaTime) {
		CombinePuzzleBlockPipe puzzleBlockPipe = OwnerGame.GetPuzzleBlockPipe();
		puzzleBlockPipe.UpdatePuzzleBlockPipe(deltaTime);

		PlayerManager playerManager = GameInfo.GetPlayerManager();

		List<Player> players = playerManager.GetPlayers();
		foreach(Player player in players) {
			if (player.AutoUserPuzzle == null)
				continue;

			player.AutoUserPuzzle.UpdatePuzzleAi(deltaTime, player);
		}
	}

	private void UpdateBattlefieldSpells(float deltaTime) {
		BattlefieldSpells battlefieldSpells = OwnerGame.GetBattlefieldSpells();
		if (battlefieldSpells == null)
			return;

		battlefieldSpells.UpdateBattleFieldSpell(deltaTime);
	}

	private void UpdateBattleRandomChat(float deltaTime) {
		if (this.BattleRandomChatManagerInstance == null)
			return;

		this.BattleRandomChatManagerInstance.UpdateRandomChat(deltaTime);
	}

	/// <summary>
	/// Pauses or resumes the manual pipe together with every auto puzzle, so both kinds stay in
	/// step.
	/// </summary>
	private void PausePuzzle(bool pause) {
		CombinePuzzleBlockPipe puzzleBlockPipe = OwnerGame.GetPuzzleBlockPipe();
		puzzleBlockPipe.PausePuzzle(pause);

		PlayerManager playerManager = GameInfo.GetPlayerManager();

		List<Player> players = playerManager.GetPlayers();
		foreach(Player player in players) {
			if (player.AutoUserPuzzle == null)
				continue;

			player.AutoUserPuzzle.PausePuzzle(pause);
		}
	}
	private void PauseBattlefieldSpells(bool pause) {
		BattlefieldSpells battlefieldSpells = OwnerGame.GetBattlefieldSpells();
		if (battlefieldSpells == null)
			return;

		battlefieldSpells.PauseBattlefieldSpells(pause);
	}

	public void DestroyResultDialog() {
		if (this.StageEvent_StageResultUiObject != null) {
			this.StageEvent_StageResultUiObject.DestroyResultDialog();
		}
	}

	/// <summary>
	/// Each button closes the result dialog before loading. The next button is ignored, leaving the
	/// dialog open, when no later stage exists in the chapter.
	/// </summary>
	public override void OnStageEventButton(GuiButton button) {
		switch (button.ButtonId) {
		case "StageResultNextButton": {
			if (!this.IsNextStageAvailable()) {
				return;
			}
			this.DestroyResultDialog();
			this.LoadNextScene();
			break;
		}
		case "StageResultAgainButton": {
			this.DestroyResultDialog();
			this.LoadThisSceneAgain();
			break;
		}
		case "StageResultHomeButton": {
			this.DestroyResultDialog();
			this.LoadMainScene();
			break;
		}
		case "StageResultTroopBattleButton": {
			this.DestroyResultDialog();
			this.LoadMainPreMenu("TroopBattleMenu");
			break;
		}
		case "StageResultQuestButton": {
			this.DestroyResultDialog();
			this.LoadMainPreMenu("QuestMenu");
			break;
		}
		}
	}

	/// <summary>
	/// A next stage exists when StageIndexId + 1 is below the chapter's stage count. Example: with
	/// 10 stages, index 8 passes and index 9 does not.
	/// </summary>
	private bool IsNextStageAvailable() {
		GameInfo.GameId gameId = GameInfo.GetCurrentGameId();

		LevelDesign.ChapterData chapterData = AttackOnLevels.FindChapterData(gameId.BattleId, gameId.ChapterId);
		List<LevelDesign.StageData> stageDataList = chapterData.GetStages();
		if ((gameId.StageIndexId+1) < stageDataList.Count) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Each loader unpauses the timer and leaves any multiplayer room first. Each clears the full
	/// loading scene before AddSceneAfterClearedStoryScene queues the after-battle story.
	/// </summary>
	private void LoadNextScene() {
		GameTimer.SetPause(false);

		this.ExitMultiplayGame();

		GameInfo.GameId gameId = GameInfo.GetCurrentGameId();
		GameInfo.GameId nextGameId = gameId.Duplicate();
		nextGameId.StageIndexId += 1;

		GlobalLoadingScene.ClearFullLoadingScene();
		this.AddSceneAfterClearedStoryScene();

		BattleStarter.LoadScenesForSinglePlay(nextGameId, false, string.Empty, true);
	}

	private void LoadThisSceneAgain() {
		GameTimer.SetPause(false);

		this.ExitMultiplayGame();

		GameInfo.GameId gameId = GameInfo.GetCurrentGameId();

		GlobalLoadingScene.ClearFullLoadingScene();
		this.AddSceneAfterClearedStoryScene();

		BattleStarter.LoadScenesForSinglePlay(gameId, false, string.Empty, true);
	}

	private void LoadMainScene() {
		GameTimer.SetPause(false);

		this.ExitMultiplayGame();

		GlobalLoadingScene.ClearFullLoadingScene();
		this.AddSceneAfterClearedStoryScene();
		BattleStarter.LoadScenesForSinglePlay(null, false, "MainMenu", true);
	}

	private void LoadMainPreMenu(string mainPreMenu) {
		GameTimer.SetPause(false);

		this.ExitMultiplayGame();

		AttackOnMainPreMenu.SetMainPreMenu(mainPreMenu, null);

		GlobalLoadingScene.ClearFullLoadingScene();
		this.AddSceneAfterClearedStoryScene();
		BattleStarter.LoadScenesForSinglePlay(null, false, "MainMenu", true);
	}

	/// <summary>
	/// Sends the exit notice before clearing the room and destroying the multiplayer game.
	/// </summary>
	private void ExitMultiplayGame() {
		MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
		if (multiplayGame != null) {
			multiplayGame.SendControl_exit_room();
			multiplayGame.ClearRoom();
			MultiplayGame.DestoryMultiplayGame();
		}
	}

	/// <summary>
	/// Forces destruction of dead characters that are still in their death state. Dead characters
	/// in any other state are left alone.
	/// </summary>
	private void ProcessAllDeathCharacters() {
		SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();

		List<Character> allSpawnedCharacters = spawnedCharacters.GetAllCharacters();
		foreach (Character anyCharacter in allSpawnedCharacters) {
			if (anyCharacter == null)
				continue;

			if (!anyCharacter.IsDead())
				continue;

			CharacterState state = anyCharacter.StateManager.GetCurrentState();
			if (state == null)
				continue;

			if (state is CharacterStateDeath) {
				CharacterStateDeath deathState = (CharacterStateDeath)state;
				deathState.ForceProcessCharacterDestory();
			}
		}
	}

	private void InitStageSpawner() {
		StageSpawner = Spawner.MakeSpawner(GameInfo.GetCurrentGameId());
	}
	/// <summary>
	/// Nothing spawns without a spawner, past the last part, or when the enemy player is remote.
	/// Each spawned character is placed in the world, and in multiplayer every spawn is relayed
	/// afterwards.
	/// </summary>
	private void SpawnPartSpawnerCharacters() {
		if (this.StageSpawner == null)
			return;
		if (this.StageSpawner.GetSpawningParts().Count <= OwnerGame.GetCurrentPart())
			return;

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player myPlayer = playerManager.GetMe();
		PlayTeam myPlayTeam = playerManager.FindPlayTeam(myPlayer.GetTeamId());

		Player enemyPlayer = this.FindEnemyPlayer();
		if (enemyPlayer.IsRemotePlayer()) {
			return;
		}

		Spawner.SpawningPart spawningPart = this.StageSpawner.SpawnCharacters(OwnerGame.GetCurrentPart(), enemyPlayer.PlayerId, true);
		if (spawningPart == null)
			return;

		foreach(Spawner.SpawningInfo spawningInfo in spawningPart.SpawningInfos) {
			this.StartWorldSpawn(spawningInfo.SpawnningCharacter, spawningInfo.IsStandingSpawn);
		}

		MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
		if (multiplayGame != null) {
			foreach (Spawner.SpawningInfo spawningInfo in spawningPart.SpawningInfos) {
				multiplayGame.SendRelay_SpawnClientCharacter(spawningInfo.SpawnningCharacter);
			}
		}
	}

	/// <summary>
	/// Number of spawning parts, or 0 without a spawner; IsBossPart depends on this count.
	/// </summary>
	public override int GetPartCount() {
		if (this.StageSpawner == null)
			return 0;

		return this.StageSpawner.SpawningParts.Count;
	}

	/// <summary>
	/// Resumes and forces regen-item polling, then shows the matching screen. Clear and fail open
	/// the result dialog. Exit returns to the main menu, and error returns to it with the error
	/// dialog as its pre-menu.
	/// </summary>
	public void OnBattleResult(GameStage.GAME_END_TYPE endType) {
		RefreshRemoteNetworkInfo();

		switch (endType) {
		case GameStage.GAME_END_TYPE.battle_end_clear: {
			StageEvent_StageResultUi resultUi = this.SpawnStageEvent_StageResultUi();
			resultUi.SetVictory(true);
			break;
		}
		case GameStage.GAME_END_TYPE.battle_end_failed: {
			StageEvent_StageResultUi resultUi = this.SpawnStageEvent_StageResultUi();
			resultUi.SetVictory(false);
			break;
		}
		case GameStage.GAME_END_TYPE.battle_end_exit: {
			this.LoadMainScene();
			break;
		}
		case GameStage.GAME_END_TYPE.battle_end_error: {
			this.LoadMainPreMenu("BattleEndErrorDialog");
			break;
		}
		}
	}

	/// <summary>
	/// Restarts regen-item updates and polls at once.
	/// </summary>
	public static void RefreshRemoteNetworkInfo() {
		AttackOnRegenItems.PauseUpdating(false);

		AttackOnRegenItems attackonRegenItems = AttackOnRegenItems.GetAttackOnRegenItems();
		attackonRegenItems.ForcePollingRegenItems();
	}

	/// <summary>
	/// For "ExitStageByUser" before STATE_BATTLE_END, the battle ends as an exit, which still
	/// reports to the server before OnBattleResult loads the main menu. At or after
	/// STATE_BATTLE_END, it goes straight to the main menu. Other strings are ignored.
	/// </summary>
	public override void ChangeGameStateByExternal(string gameState) {
		if (gameState == "ExitStageByUser") {
			int currentState = this.GameState;
			int exitState = (int)STAGE_GAME_STATE.STATE_BATTLE_END;
			if (exitState <= currentState) {
				this.LoadMainScene();
			} else {
				this.SetBattleResult(GameStage.GAME_END_TYPE.battle_end_exit);
				ChangeGameState((int)STAGE_GAME_STATE.STATE_BATTLE_END);
			}
		}
	}

	private void SetBattleResult(GameStage.GAME_END_TYPE battleResult) {
		this.BattleResult = battleResult;
	}

	public override Spawner GetSpawner() {
		return this.StageSpawner;
	}

	/// <summary>
	/// In multiplayer, relays a spawn message for each of this user's characters.
	/// </summary>
	public void SpawnMultiplayUserCharacters() {
		MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
		if (multiplayGame == null)
			return;

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player myPlayer = playerManager.GetMe();
		List<Character> myCharacters = myPlayer.PlayerTroop.GetCharacters();
		foreach (Character character in myCharacters) {
			multiplayGame.SendRelay_SpawnUserCharacter(character);
		}
	}

	/// <summary>
	/// A failed socket or a disconnect by the server ends the battle with an error; other socket
	/// states are left alone.
	/// </summary>
	private void CheckNetworkError() {
		MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
		if (multiplayGame == null)
			return;

		TcpToRelayServer tcpClient = multiplayGame.GetRelayServer();
		TcpClient.SOCKET_STATE state = tcpClient.GetSocketState();
		if (state == TcpClient.SOCKET_STATE.FAILED) {
			this.ExitToMainMenuByNetworkError();
			return;
		}
		if (state == TcpClient.SOCKET_STATE.DISCONNECTED_BY_SERVER) {
			this.ExitToMainMenuByNetworkError();
			return;
		}
	}

	/// <summary>
	/// Tears down the multiplayer game without an exit notice, then ends the battle as an error.
	/// STATE_BATTLE_END shows no alarm for it, and the result step opens the error dialog.
	/// </summary>
	private void ExitToMainMenuByNetworkError() {
		MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
		if (multiplayGame != null) {
			multiplayGame.ClearRoom();
			MultiplayGame.DestoryMultiplayGame();
		}

		this.SetBattleResult(GameStage.GAME_END_TYPE.battle_end_error);
		ChangeGameState((int)STAGE_GAME_STATE.STATE_BATTLE_END);
	}

	/// <summary>
	/// Picks the result dialog prefab by battle id. For any other id, the previously stored
	/// component, or null, is returned.
	/// </summary>
	private StageEvent_StageResultUi SpawnStageEvent_StageResultUi() {
		GameInfo.GameId gameId = GameInfo.GetCurrentGameId();

		GameObject subEventUi = null;
		switch (gameId.BattleId) {
		case "adventure_battle": {
			subEventUi = StageEvents.SpawnStageEvent_StageResultUi_Adventure();
			break;
		}
		case "infinite_battle": {
			subEventUi = StageEvents.SpawnStageEvent_StageResultUi_Infinite();
			break;
		}
		case "troop_battle": {
			subEventUi = StageEvents.SpawnStageEvent_StageResultUi_Troop();
			break;
		}
		case "raid_battle": {
			subEventUi = StageEvents.SpawnStageEvent_StageResultUi_Raid();
			break;
		}
		}

		if (subEventUi != null) {
			this.StageEvent_StageResultUiObject = subEventUi.GetComponent<StageEvent_StageResultUi>();
		}

		return this.StageEvent_StageResultUiObject;
	}

	/// <summary>
	/// Creates the chat manager under this object's transform, keeping its local transform, and
	/// initializes it.
	/// </summary>
	private void InitBattleRandomChat() {
		GameObject go = ManualFactory.GetFactory().CreatePrefab("BattleRandomChatManager");

		LocalTransformData.AttachKeepingLocal(go.transform, this.transform);
		if (go == null)
			return;

		this.BattleRandomChatManagerInstance = go.GetComponent<BattleRandomChatManager>();
		this.BattleRandomChatManagerInstance.InitRandomChatManager();
	}

	private void PauseBattleRandomChat(bool pause) {
		if (this.BattleRandomChatManagerInstance == null)
			return;

		this.BattleRandomChatManagerInstance.Pause(pause);
	}

	/// <summary>
	/// Returns the uncleared "StorySchema" story for this game and type, and only when there is at
	/// most one real user. With no PlayerManager, the user count counts as 0.
	/// </summary>
	public static StorySchema.StoryData FindUnplayedCinema(GameInfo.GameId gameId, StorySchema.STORY_TYPE storyType) {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		int realUserCount = 0;
		if (playerManager != null) {
			realUserCount = playerManager.ComputeRealUserCount();
		}

		if (realUserCount <= 1) {
			StorySchema.StoryData storyData = StorySchema.FindStory("StorySchema", gameId, storyType);
			if (storyData == null)
				return null;

			StoryManager storyManager = StoryManager.GetStoryManager();
			bool isCleared = storyManager.IsClearedStory(storyData.StoryId);
			if (!isCleared) {
				return storyData;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Instantiates the story's cinema prefab under the story id. The dialog's exit type is set to
	/// destroy it, which is what lets the waiting state see its handle turn null.
	/// </summary>
	private GameObject SpawnCinemaEvent(StorySchema.STORY_TYPE storyType) {
		StorySchema.StoryData storyData = StorySchema.FindStory("StorySchema", GameInfo.GetCurrentGameId(), storyType);

		GameObject cinemaEvent = CinemaFactory.GetFactory().CreatePrefab(storyData.StoryId);
		cinemaEvent.name = storyData.StoryId;

		CinemaDialog cinemaDialog = cinemaEvent.GetComponent<CinemaDialog>();
		cinemaDialog.SetDialogUseAppExiter(false);
		cinemaDialog.DialogExitType = CinemaDialog.DIALOG_EXIT_TYPE.DestoryDialog;
		CinemaScene.SetStoryMacroStrings(cinemaDialog, storyData.StoryId);

		return cinemaEvent;
	}

	/// <summary>
	/// The same as FindUnplayedCinema, but against "OwnerlessStorySchema" and the ownerless story
	/// manager's cleared list.
	/// </summary>
	public static StorySchema.StoryData FindUnplayedOwnerlessCinema(GameInfo.GameId gameId, StorySchema.STORY_TYPE storyType) {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		int realUserCount = 0;
		if (playerManager != null) {
			realUserCount = playerManager.ComputeRealUserCount();
		}

		if (realUserCount <= 1) {
			StorySchema.StoryData storyData = StorySchema.FindStory("OwnerlessStorySchema", gameId, storyType);
			if (storyData == null)
				return null;
	
			OwnerlessStoryManager ownerlessStoryManager = OwnerlessStoryManager.GetOwnerlessStoryManager();
			bool isCleared = ownerlessStoryManager.IsClearedStory(storyData.StoryId);
			if (!isCleared) {
				return storyData;
			}
		}

		return null;
	}
	
	/// <summary>
	/// The same as SpawnCinemaEvent for ownerless stories, without setting story macro strings.
	/// </summary>
	private GameObject SpawnOwnerlessCinemaEvent(StorySchema.STORY_TYPE storyType) {
		StorySchema.StoryData storyData = StorySchema.FindStory("OwnerlessStorySchema", GameInfo.GetCurrentGameId(), storyType);

		GameObject cinemaEvent = CinemaFactory.GetFactory().CreatePrefab(storyData.StoryId);
		cinemaEvent.name = storyData.StoryId;

		CinemaDialog cinemaDialog = cinemaEvent.GetComponent<CinemaDialog>();
		cinemaDialog.SetDialogUseAppExiter(false);
		cinemaDialog.DialogExitType = CinemaDialog.DIALOG_EXIT_TYPE.DestoryDialog;

		return cinemaEvent;
	}

	/// <summary>
	/// Queues the stored after-battle story as an async loading scene. It returns false when no id
	/// is stored, the story is missing or not of the After type, or no loading info could be made.
	/// </summary>
	private bool AddSceneAfterClearedStoryScene() {
		if (this.SceneAfterClearedStoryId == string.Empty)
			return false;

		bool isAsync = true;

		StorySchema.StoryData storyData = StorySchema.FindStory("StorySchema", this.SceneAfterClearedStoryId);
		if (storyData == null)
			return false;

		if (storyData.StoryType != StorySchema.STORY_TYPE.After)
			return false;

		GlobalLoadingScene.LoadingSceneInfo loadingSceneInfo = BattleStarter.MakeLoadingSceneInfoForStory(storyData.StoryId, isAsync);
		if (loadingSceneInfo == null)
			return false;

		GlobalLoadingScene.AddLoadingScene(loadingSceneInfo);
		return true;
	}
};
