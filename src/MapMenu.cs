/*
 * Drives a stage-selection map menu for one battle scenario. It builds chapter tabs, a scrollable
 * list of stage lines for the focused chapter, and a reward panel for the focused stage, then
 * opens the battle setting menu when a stage is started. Input arrives through Update and the
 * touch scroller, and is routed by button id in OnButtonUp. LocalFocusingGameId is the shared
 * focus state: Start sets it from the player's cleared progress, SpawnChapterGroup recomputes it
 * per chapter, and stage clicks overwrite it. BattleId, ScenarioId and Difficulty come from
 * SetBattleId, so that call must happen before Start runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapMenu : MainMenuBase {
	/// <summary>
	/// Prefab container whose children "MapGroup" and "MapLine" are cloned for the chapter view.
	/// </summary>
	public GameObject MapMenuPrefabs;
	public GameObject BattleSettingMenuPrefab;

	/// <summary>
	/// Vertical spacing between stage lines; it sets both each line's downward offset and the
	/// scroller's total size and jump position.
	/// </summary>
	public float MapLineInterval = 0;

	/// <summary>
	/// Live clone of the MapGroup prefab holding one line per stage of the focused chapter; it is
	/// replaced on every chapter change.
	/// </summary>
	private GameObject MapGroupObject = null;
	private TouchScroller TouchScrollerComponent = null;

	/// <summary>
	/// Default battle id used until SetBattleId overwrites it.
	/// </summary>
	private string BattleId = "adventure_battle";
	private string ScenarioId = string.Empty;

	private LevelDesign.GAME_DIFFICULTY_TYPE Difficulty;
	
	/// <summary>
	/// Boss-to-team ratio at or below which a stage is shown as Easy.
	/// </summary>
	public float StageDefficultyEasyDetermineRatio = 0.4f;
	/// <summary>
	/// Boss-to-team ratio at or above which a stage is shown as Hard; it is tested before the Easy
	/// threshold.
	/// </summary>
	public float StageDefficultyHardDetermineRatio = 1.0f;

	/// <summary>
	/// Format strings are read from the MapMenu prefab's component by the static
	/// GetStageNumberText, not from this instance.
	/// </summary>
	public string DashStageFormatText = string.Empty;
	public string NumberStageFormatText = string.Empty;

	/// <summary>
	/// Stage currently focused on the map; null when no stage of the focused chapter is reachable.
	/// </summary>
	private GameInfo.GameId LocalFocusingGameId = null;

	/// <summary>
	/// Cached sum of the team's rough abilities, computed only in SetBattleId.
	/// </summary>
	private float TeamRoughAbility = 0.0f;

	private CinemaDialog TutorialDialog = null;

	// Use this for initialization
	public override void Start () {
		base.Start();

		// User data is refreshed before any cleared index is read below.
		GameInfo.RefreshLocalUserDataOnEnter();

		TouchScrollerComponent = GetComponent<TouchScroller>();
		TouchScrollerComponent.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);
		GuiRegionManager.ActiveRegion(TouchScrollerComponent.PanelRegion, true);

		GameInfo info = GameInfo.GetGameInfo();
		// Start needs a non-null result here, because its ChapterId picks the initial tab.
		LocalFocusingGameId = ComputeStartingGameId(BattleId, ScenarioId, Difficulty);

		SpawnSubMenuTopBar();

		// Tab buttons must get their chapter ids in UserExtendId before SetFocusTab matches
		// against them.
		InitTabButtons();
		SetFocusTab(LocalFocusingGameId.ChapterId);
	}

	/// <summary>
	/// Picks the stage to focus on entry: the stage after the last cleared one in the scenario. If
	/// nothing maps to the cleared index, it falls back to the first chapter. If the next stage has
	/// a different difficulty than this menu, it falls back to the last chapter. Both fallbacks go
	/// through ComputeLocalFocusingGameId.
	/// </summary>
	private GameInfo.GameId ComputeStartingGameId(string battleId, string scenarioId, LevelDesign.GAME_DIFFICULTY_TYPE difficulty) {
		LevelDesign.ScenarioData scenarioData = AttackOnLevels.FindScenarioData(scenarioId);

		UserData userData = GameInfo.GetMyUserData();
		int serverClearedStageScenarioIndexId = userData.DbUserInfo.GetClearedIndex(scenarioData.ScenarioId);

		LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();
		
		// cleared
		GameInfo.GameId clearedGameId = levelDesign.ScenarioStageIndexIdToGameId(scenarioData.ScenarioId, serverClearedStageScenarioIndexId);
		if(clearedGameId == null) {
			string chapterId = FindFirstChapterId();
			return ComputeLocalFocusingGameId(battleId, chapterId, difficulty);
		}

		// defacto start
		GameInfo.GameId defactoStaringGameId = levelDesign.ScenarioStageIndexIdToGameId(scenarioId, serverClearedStageScenarioIndexId + 1);
		// With no stage after the cleared one, the cleared stage itself stays focused.
		if(defactoStaringGameId == null) {
			defactoStaringGameId = clearedGameId;
		}

		if(defactoStaringGameId.Difficulty != difficulty) {
			string chapterId = FindLastChapterId();
			return ComputeLocalFocusingGameId(battleId, chapterId, difficulty);
		}
		
		return defactoStaringGameId;
	}

	private void LateUpdate() {
		LevelManager.SortAllRenderers();
	}

	// Update is called once per frame
	private void Update() {
		CheckUiInput();
	}

	/// <summary>
	/// Feeds the scroller its input first, then checks the "MenuButton" group, with OnButton as the
	/// callback.
	/// </summary>
	private bool CheckUiInput() {
		if(TouchScrollerComponent != null) {
			TouchScrollerComponent.CheckUiInput();
		}

		if (GuiManager.CheckGuiInput("MenuButton", OnButton)) {
			return true;
		}

		return false;
	}
	
	public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject) {
		// Only releases trigger actions; presses are ignored.
		if (!buttonDown) {
			OnButtonUp(guiButton);
		}
	}

	public void OnButtonUp(GuiButton button) {
		string buttonId = button.ButtonId;
		// Ids with exactly one dot, such as "TabButton.x", count as tab buttons; other two-part
		// ids are not passed on to the base class.
		string[] splitedButtonId = buttonId.Split('.');
		if(splitedButtonId.Length == 2) {
			if(splitedButtonId[0] == "TabButton") {
				OnClickTabButton(button);
			}
		} else if (button.ButtonId == "MapSelectionButton") {
			OnMapSelectionButton(button);
		} else if (button.ButtonId == "StageStartButton") {
			OnStageStartButton(button);
		} else {
			base.OnButtonUp(button);
		}
	}

	/// <summary>
	/// Shows one tab per chapter of the current scenario and hides the rest. Each visible tab
	/// stores its chapter id in UserExtendId, and SetFocusTab and ComputeGameIdFromFocusedButton
	/// later read it back.
	/// </summary>
	private void InitTabButtons() {
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(BattleId);
		if(battleData == null) {
			return;
		}

		Transform tabButtons = transform.Find("TabMenu/TabButtons");
		if(tabButtons == null) {
			return;
		}

		LevelDesign.ScenarioData scenarioData = battleData.Scenarios.Find(x => x.ScenarioId == ScenarioId);
		if(scenarioData == null) {
			return;
		}

		for(int listIndex = 0; listIndex < tabButtons.childCount; ++listIndex) {
			// Tabs are looked up by name, "TabButton" plus the index, so the loop relies on
			// children being named TabButton0, TabButton1, and so on.
			Transform tabButton = tabButtons.Find("TabButton" + listIndex);
			if(tabButton == null) {
				continue;
			}
			
			// With 3 chapters and 5 tab children, TabButton0 to TabButton2 are shown and
			// TabButton3 and TabButton4 are hidden.
			bool chapterActive = (listIndex < scenarioData.ChapterList.Count);
			GameObjectActiveSetter.SetActive(tabButton, chapterActive);

			if(chapterActive == false) {
				continue;
			}

			string chapterId = scenarioData.ChapterList[listIndex];

			GuiButton guiButton = tabButton.gameObject.GetComponent<GuiButton>();
			guiButton.UserExtendId = chapterId;

			string chapterText = MultiLangDictionary.FindText("ChapterId_" + chapterId);
			// The chapter name is written to all four face and state variants so that it shows
			// whether the tab is pressed or not.
			TextMeshSetter.SetText(tabButton, "Normal/Front/ChapterNameText", chapterText);
			TextMeshSetter.SetText(tabButton, "Normal/Back/ChapterNameText", chapterText);
			TextMeshSetter.SetText(tabButton, "Pressed/Front/ChapterNameText", chapterText);
			TextMeshSetter.SetText(tabButton, "Pressed/Back/ChapterNameText", chapterText);
		}
	}

	/// <summary>
	/// Returns the scenario's first chapter id, or an empty string if the battle, scenario or
	/// chapter list is missing or empty.
	/// </summary>
	private string FindFirstChapterId() {
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(BattleId);
		if(battleData == null) {
			return string.Empty;
		}
		
		LevelDesign.ScenarioData scenarioData = battleData.Scenarios.Find(x => x.ScenarioId == ScenarioId);
		if(scenarioData == null) {
			return string.Empty;
		}

		if(scenarioData.ChapterList.Count <= 0) {
			return string.Empty;
		}
		
		return scenarioData.ChapterList[0];
	}

	/// <summary>
	/// Mirror of FindFirstChapterId that returns the last chapter id, with the same empty-string
	/// fallbacks.
	/// </summary>
	private string FindLastChapterId() {
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(BattleId);
		if(battleData == null) {
			return string.Empty;
		}
		
		LevelDesign.ScenarioData scenarioData = battleData.Scenarios.Find(x => x.ScenarioId == ScenarioId);
		if(scenarioData == null) {
			return string.Empty;
		}
		
		if(scenarioData.ChapterList.Count <= 0) {
			return string.Empty;
		}

		return scenarioData.ChapterList[scenarioData.ChapterList.Count - 1];
	}
	
	/// <summary>
	/// Switches on only the tab whose chapter id matches and switches off every other tab. Then it
	/// rebuilds the stage list and the reward panel. If no tab matches, such as for an empty
	/// chapter id, nothing is rebuilt.
	/// </summary>
	private void SetFocusTab(string chapterName) {
		GuiButton focusedTabButton = null;
		Transform tabButtons = this.transform.Find("TabMenu/TabButtons");
		foreach(Transform child in tabButtons) {
			GuiButton guiButton = child.gameObject.GetComponent<GuiButton>();
			if(guiButton.UserExtendId == chapterName) {
				focusedTabButton = guiButton;
				guiButton.SetSwitchedState(true);
			} else {
				guiButton.SetSwitchedState(false);
			}
		}
		
		if(focusedTabButton == null) {
			return;
		}
		
		SpawnChapterGroup(BattleId, focusedTabButton.UserExtendId, Difficulty);

		SpawnStageInfoFromFocusedButton();
	}
	
	/// <summary>
	/// Returns the first tab in the switched state; SetFocusTab keeps at most one tab switched per
	/// chapter id.
	/// </summary>
	private GuiButton FindFocusedTabButton() {
		GuiButton focusedTabButton = null;
		Transform tabButtons = this.transform.Find("TabMenu/TabButtons");
		foreach(Transform child in tabButtons) {
			GuiButton guiButton = child.gameObject.GetComponent<GuiButton>();
			if(guiButton.ButtonIsSwitched) {
				return guiButton;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Only enabled stage buttons count, so locked stages are never reported as focused.
	/// </summary>
	private GuiButton FindFocusedStageButton() {
		if(MapGroupObject == null) {
			return null;
		}
		
		foreach(Transform child in MapGroupObject.transform) {
			Transform stageButtonTransform = child.Find("SelectionButton");
			if(stageButtonTransform == null) {
				continue;
			}

			GuiButton stageButton = stageButtonTransform.gameObject.GetComponent<GuiButton>();
			if(stageButton.IsButtonEnabled() == false) {
				continue;
			}

			if(stageButton.ButtonIsSwitched) {
				return stageButton;
			}
		}
		
		return null;
	}

	private void OnClickTabButton(GuiButton focusedTabButton) {
		SetFocusTab(focusedTabButton.UserExtendId);
	}

	// Set 'switched' on/off the Switch-type GuiButton specified with Button ID.
	private void SetSwitchButton(string buttonId, bool switched) {
		Transform tr = this.transform.Find(buttonId);
		if(tr == null) {
			return;
		}
		GuiButton guiButton = tr.gameObject.GetComponent<GuiButton>();
		if(guiButton == null) {
			return;
		}
		guiButton.SetSwitchedState(switched);
	}

	/// <summary>
	/// The scroller region is deactivated and the map group destroyed before the base class tears
	/// down the rest.
	/// </summary>
	protected override void DestroyAllMenuObjects() {
		if(TouchScrollerComponent != null) {
			GuiRegionManager.ActiveRegion(TouchScrollerComponent.PanelRegion, false);
		}
		if(MapGroupObject != null) {
			Destroy(MapGroupObject);
			MapGroupObject = null;
		}
		
		base.DestroyAllMenuObjects();
	}

	public override void SetActiveMenu(bool activeMenu) {
		// When hiding, the map group and scroller region are handed to the backup helpers before
		// the base class runs.
		if(activeMenu == false) {
			BackupActiveObject(MapGroupObject);
			if(TouchScrollerComponent != null) {
				BackupRegion(TouchScrollerComponent.PanelRegion);
			}
		}
		
		base.SetActiveMenu(activeMenu);
	}

	private void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, object paramObject) {
		// Presses are dropped here; releases go through the same routing as other buttons.
		if(buttonDown) {
			return;
		}

		OnButton(button, buttonDown, paramObject);
	}

	/// <summary>
	/// A stage is open when its scenario-wide index is at most one past the cleared index. With
	/// cleared index 4, the stage at index 5 is open and the stage at index 6 is locked.
	/// </summary>
	public static bool IsOpenStage(int serverClearedStageScenarioIndexId, string battleId, string chapterId, LevelDesign.GAME_DIFFICULTY_TYPE difficulty, int stageIndexId) {
		LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();
		int checkingScenarioStageIndexId = levelDesign.GameIdToScenarioStageIndexId(battleId, chapterId, difficulty, stageIndexId);
		if(checkingScenarioStageIndexId <= serverClearedStageScenarioIndexId + 1) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Maps the next stage to play onto the given chapter and returns it as a GameId, or null if
	/// the chapter lies entirely beyond the player's progress. The comparisons work in
	/// scenario-wide stage indices, using the chapter's first stage index and its stage count.
	/// </summary>
	private GameInfo.GameId ComputeLocalFocusingGameId(string battleId, string chapterId, LevelDesign.GAME_DIFFICULTY_TYPE difficulty) {
		GameInfo info = GameInfo.GetGameInfo();

		GameInfo.GameId previousGameId = info.GetMapCursorGameId();

		LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(battleId);
		LevelDesign.ChapterData chapterData = AttackOnLevels.FindChapterData(battleId, chapterId);
		LevelDesign.ScenarioData scenarioData = AttackOnLevels.FindScenarioDataByBattleChapterId(battleId, chapterId);

		UserData userData = GameInfo.GetMyUserData();
		int serverClearedStageScenarioIndexId = userData.DbUserInfo.GetClearedIndex(scenarioData.ScenarioId);
		int defectoStageScenarioIndexId = serverClearedStageScenarioIndexId + 1;

		int defactoStageIndexId = -1;
		{
			GameInfo.GameId currentChapterFirstGameId = new GameInfo.GameId();
			currentChapterFirstGameId.BattleId = battleId;
			currentChapterFirstGameId.ChapterId = chapterId;
			currentChapterFirstGameId.Difficulty = difficulty;
			currentChapterFirstGameId.StageIndexId = 0;
			
			int currentChapterFirstScenarioStageIndexId = levelDesign.GameIdToScenarioStageIndexId(currentChapterFirstGameId);

			List<LevelDesign.StageData> stageDatas = chapterData.GetStages();
			// Example with the chapter starting at scenario index 10 and holding 5 stages. Cleared
			// index 5 gives next index 6, which is below 10, so the result is -1. Cleared index 12
			// gives 13, which stays as is. Cleared index 20 gives 21, which is at or past 15, so
			// it is clamped to 14, the chapter's last stage.
			if(defectoStageScenarioIndexId < currentChapterFirstScenarioStageIndexId) {
				defactoStageIndexId = -1;
			} else if(currentChapterFirstScenarioStageIndexId + stageDatas.Count <= defectoStageScenarioIndexId) {
				defactoStageIndexId = (currentChapterFirstScenarioStageIndexId + stageDatas.Count) - 1;
			} else {
				defactoStageIndexId = defectoStageScenarioIndexId;
			}
		}

		// -1 marks a chapter the player has not reached; the caller then sees a null focus.
		if(defactoStageIndexId == -1) {
			// not found
			return null;
		}

		return levelDesign.ScenarioStageIndexIdToGameId(scenarioData.ScenarioId, defactoStageIndexId);
	}
	
	private float GetTeamRoughAbility() {
		return TeamRoughAbility;
	}

	// Spawn a chapter group of the specified chapter.
	private void SpawnChapterGroup(string battleId, string chapterId, LevelDesign.GAME_DIFFICULTY_TYPE difficulty) {
		// Focus is recomputed before the factory check, so it updates even when the early returns
		// skip building the view.
		LocalFocusingGameId = ComputeLocalFocusingGameId(battleId, chapterId, difficulty);

		ItemFactory itemFactory = ItemFactory.GetFactory();
		if (itemFactory == null) {
			return;
		}

		// Destroy last object first.
		if (MapGroupObject != null) {
			Destroy(MapGroupObject);
			MapGroupObject = null;
		}
		
		// Find prefab.
		if (MapMenuPrefabs == null) {
			return;
		}
		Transform TrMapGroup = MapMenuPrefabs.transform.Find("MapGroup");
		if (TrMapGroup == null) {
			return;
		}
		MapGroupObject = Instantiate(TrMapGroup.gameObject);
		if(TouchScrollerComponent != null) {
			// The new group is registered with the scroller so that its buttons scroll with it.
			TouchScrollerComponent.SetScrollingTouchButton(MapGroupObject);
		}
		
		Transform TrMapLine = MapMenuPrefabs.transform.Find("MapLine");
		if (TrMapLine == null) {
			return;
		}

		UserData userData = GameInfo.GetMyUserData();

		LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(BattleId);
		LevelDesign.ScenarioData scenarioData = battleData.FindScenarioDataByChapterId(chapterId);
		
		// The total stage count of the scenario is used below to turn each stage's scenario index
		// into a 0-to-1 position.
		int totalStageCountOfScenario = battleData.ComputeTotalStageCountInScenario(scenarioData);
		LevelDesign.ChapterData chapterData = AttackOnLevels.FindChapterData(BattleId, chapterId);
		
		// The cleared index is read once and passed to IsOpenStage for every line.
		int serverClearedStageScenarioIndexId = userData.DbUserInfo.GetClearedIndex(scenarioData.ScenarioId);
		
		GameInfo.GameId clearedGameId = levelDesign.ScenarioStageIndexIdToGameId(scenarioData.ScenarioId, serverClearedStageScenarioIndexId);
		LevelDesign.ChapterLevelData chapterLevelData = AttackOnLevels.FindChapterLevelData(BattleId, chapterId, difficulty);
		
		int chapterIndexId = battleData.Chapters.FindIndex(x => x.ChapterId == chapterId);

		int menuMapLineIndex = 0;
		int selectedMapLineIndex = -1;
		
		List<LevelDesign.StageData> stageDatas = chapterData.GetStages();
		for(int stageIndex = 0; stageIndex < stageDatas.Count; ++stageIndex) {
			LevelDesign.StageData stageData = AttackOnLevels.FindStageData(BattleId, chapterId, stageIndex);
			if(stageData == null) {
				return;
			}
			
			GameObject mapLineObject = Instantiate(TrMapLine.gameObject);
			var mapLineObjectPos = mapLineObject.transform.localPosition;
			// Each line is shifted down by its index times the interval; with an interval of 2,
			// lines sit at y offsets 0, -2, -4 and so on from the prefab position.
			mapLineObjectPos.y -= MapLineInterval * menuMapLineIndex;
			mapLineObject.transform.localPosition = mapLineObjectPos;
			LocalTransformData.AttachKeepingLocal(mapLineObject.transform, MapGroupObject.transform);

			// Chapter numbers shown to the player are 1-based, so the chapter index is increased
			// by one here; the stage index is increased inside GetStageNumberText.
			string numberText = GetStageNumberText(battleData.StageNoUiType, chapterIndexId + 1, stageIndex);
			TextMeshSetter.SetText(mapLineObject.transform, "MapNumberText", numberText);
			TextMeshSetter.SetText(mapLineObject.transform, "MapTitleText", stageData.MapTitle.ToText());
			
			string ticketIconItemId = battleData.EntryTicketItem;
			GameObject ticketIcon = EquipmentMenu.SpawnItemIcon(ticketIconItemId, "SmallBoxIcon");
			if(ticketIcon != null) {
				Transform iconSlot = mapLineObject.transform.Find("PayIconSlot");
				LocalTransformData.AttachKeepingLocal(ticketIcon.transform, iconSlot);
				
				LayerUtil.SetDescendantSortingLayer(ticketIcon.transform, "Gui");
			}

			// The cost shown is the chapter level's ticket cost plus the stage's own cost; for
			// example, 3 + 2 shows "5".
			int totalTicketCost = chapterLevelData.LevelTicketCost + stageData.TicketCost;
			TextMeshSetter.SetText(mapLineObject.transform, "PayCountText", totalTicketCost.ToString());
			
			bool openPartsType = IsOpenStage(serverClearedStageScenarioIndexId, BattleId, chapterId, difficulty, stageIndex);
			Transform selectionButtonTransform = mapLineObject.transform.Find("SelectionButton");
			if(selectionButtonTransform != null) {
				GuiButton guiButton = selectionButtonTransform.GetComponent<GuiButton>();
				// The stage index is stored as text, and ComputeGameIdFromFocusedButton parses it
				// back.
				guiButton.UserExtendId = "" + stageIndex;
				
				if(openPartsType == false) {
					// A locked stage is disabled and unswitched, so the selection and focus
					// searches skip it.
					guiButton.SetButtonEnable(false);
					guiButton.SetSwitchedState(false);
				} else {
					guiButton.SetButtonEnable(true);
					
					bool scenarioGameIdFocused = false;
					// An open stage is switched on only if it equals the current focus in battle,
					// chapter, difficulty and stage.
					if(LocalFocusingGameId != null) {
						scenarioGameIdFocused =
							(
							 	  LocalFocusingGameId.BattleId == BattleId
								&&LocalFocusingGameId.ChapterId == chapterId
								&&LocalFocusingGameId.Difficulty == difficulty
								&&LocalFocusingGameId.StageIndexId == stageIndex
							);
					}
					guiButton.SetSwitchedState(scenarioGameIdFocused);
					if(scenarioGameIdFocused) {
						selectedMapLineIndex = stageIndex;
					}
				}
			}

			LevelDesign.SpawnData stageIconSpawnData = FindStageIconSpawnData(stageData);
			if(stageIconSpawnData != null) {
				// The icon's star level is taken for the chapter level matching this difficulty,
				// or for the first level if none matches.
				int levelIndex = chapterData.ChapterLevels.FindIndex(x => x.Difficulty == difficulty);
				if(levelIndex == -1) {
					levelIndex = 0;
				}

				var characterIcon = GuiCharacterSpawner.SpawnCharacterHeadIcon(stageIconSpawnData.CharacterName, stageIconSpawnData.GetStarLevel(levelIndex));
				if(characterIcon != null) {
					characterIcon.name = "CharacterIcon";
					LocalTransformData.AttachKeepingLocal(characterIcon.transform, TransformUtil.GetTransform(mapLineObject.transform, "MonsterInfo/CharacterIconSlot"));
				}
			}

			GameObjectActiveSetter.SetActive(mapLineObject.transform, "Difficult", battleData.UiShowStageDifficulty);
			if(battleData.UiShowStageDifficulty) {
				int scenarioStageIndex = levelDesign.GameIdToScenarioStageIndexId(battleId, chapterId, difficulty, stageIndex);
				// Stage position within the scenario, from 0 for the first stage to 1 for the
				// last; with 11 stages, scenario index 5 gives 5/10 = 0.5.
				float stageIndexAlpha = (float)scenarioStageIndex / (float)(totalStageCountOfScenario - 1);
				
				float stageBossRoughAbility = ComputeStageBossRoughAbility(battleId, chapterId, difficulty, stageIndex);
				string difficultyText = DetermineStageDifficult(TeamRoughAbility, stageBossRoughAbility, stageIndexAlpha);
				// The returned "Easy", "Normal" or "Hard" names the child under "Difficult" that
				// is made active.
				GameObjectActiveSetter.SetActiveOneChildren(mapLineObject.transform, "Difficult/" + difficultyText, true); 
			}

			++menuMapLineIndex;
		}

		if(TouchScrollerComponent != null) {
			// Scroll length is the line count times the interval; 5 lines with an interval of 2
			// give 10.
			TouchScrollerComponent.SetScrollingSize(Mathf.Abs(menuMapLineIndex * -MapLineInterval));
			if(selectedMapLineIndex != -1) {
				Vector3 scrollingPoint = TouchScrollerComponent.GetScrollingPoint();
				scrollingPoint.y = selectedMapLineIndex * MapLineInterval;
				TouchScrollerComponent.SetScrollingPoint(scrollingPoint);
				// After jumping to the selected line, the position is snapped to the tail bounds
				// only when it has reached or passed the tail.
				if(TouchScrollerComponent.IsOutOfScrollerBounds() == false) {
					TouchScrollerComponent.SetScrollingPointAsFittingToTailBounds();
				}
			} else {
				// Without a focused stage, the scroll position is reset.
				TouchScrollerComponent.ResetScrollingPoint();
			}
		}
	}

	// <summary>
	// Returns a StageIconSpawnData. It's chosen from SpawnedList
	// which has StageIconIndex equals 0.
	// </summary>
	public static LevelDesign.SpawnData FindStageIconSpawnData(LevelDesign.StageData stageData) {
		// Parts and their spawn lists are searched in order, and the first match wins; null means
		// the stage line gets no character icon.
		foreach(LevelDesign.StagePartData stagePartData in stageData.StageParts) {
			foreach(LevelDesign.SpawnData spawnData in stagePartData.SpawnedList) {
				if(spawnData.StageIconIndex == 0) {
					return spawnData;
				}
			}
		}
		
		return null;
	}

	public void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown) {
		// Any dialog button closes the dialog on release.
		if(buttonDown) {
			return;
		}
		dialog.CloseDilaog();
	}

	private void OnMapSelectionButton(GuiButton button) {
		GameObject buttonObject = button.gameObject;

		if(MapGroupObject == null) {
			return;
		}
		
		// Clicking the already focused stage does nothing, so focus and rewards are not rebuilt.
		if(button.ButtonIsSwitched) {
			// already switched.
			return;
		}
		
		foreach(Transform child in MapGroupObject.transform) {
			Transform childButtonTransform = child.Find("SelectionButton");
			if(childButtonTransform == null) {
				continue;
			}
			GuiButton guiButton = childButtonTransform.gameObject.GetComponent<GuiButton>();
			if(guiButton.IsButtonEnabled() == false) {
				continue;
			}
			
			// Among enabled lines, exactly those whose stored stage index equals the clicked one
			// become switched.
			guiButton.SetSwitchedState(guiButton.UserExtendId == button.UserExtendId);
		}
		
		LocalFocusingGameId = ComputeGameIdFromFocusedButton();

		SpawnStageInfoFromFocusedButton();
	}

	/// <summary>
	/// Builds the focus from the switched tab's chapter id and the switched stage button's parsed
	/// index, with this menu's battle and difficulty. It returns null if either button is missing
	/// or the index text does not parse.
	/// </summary>
	private GameInfo.GameId ComputeGameIdFromFocusedButton() {
		GuiButton focusedTabButton = FindFocusedTabButton();
		GuiButton focusedGuiButton = FindFocusedStageButton();
		if(focusedTabButton == null || focusedGuiButton == null) {
			return null;
		}
		
		string focusedChapterId = focusedTabButton.UserExtendId;
		string focusedStageText = focusedGuiButton.UserExtendId;
		
		int focusedStageIndexId = 0;
		if(!int.TryParse(focusedStageText, out focusedStageIndexId)) {
			return null;
		}

		GameInfo.GameId gameId = new GameInfo.GameId();
		gameId.BattleId = BattleId;
		gameId.ChapterId = focusedChapterId;
		gameId.Difficulty = Difficulty;
		gameId.StageIndexId = focusedStageIndexId;
		return gameId;
	}

	/// <summary>
	/// Character, weapon and soulstone rewards count as star items, and only these make the
	/// star-level headline appear.
	/// </summary>
	private bool IsStarItem(LevelDesign.STAGE_REWARD_TYPE rewardType) {
		switch(rewardType) {
		case LevelDesign.STAGE_REWARD_TYPE.character_knight:
		case LevelDesign.STAGE_REWARD_TYPE.character_striker:
		case LevelDesign.STAGE_REWARD_TYPE.character_archer:
		case LevelDesign.STAGE_REWARD_TYPE.character_gunner:
		case LevelDesign.STAGE_REWARD_TYPE.character_magician:

		case LevelDesign.STAGE_REWARD_TYPE.weapon_knight:
		case LevelDesign.STAGE_REWARD_TYPE.weapon_striker:
		case LevelDesign.STAGE_REWARD_TYPE.weapon_archer:
		case LevelDesign.STAGE_REWARD_TYPE.weapon_gunner:
		case LevelDesign.STAGE_REWARD_TYPE.weapon_magician:

		case LevelDesign.STAGE_REWARD_TYPE.soulstone:
			return true;

		default:
			return false;
		}
	}

	private bool HasStarItem(List<LevelDesign.STAGE_REWARD_TYPE> rewardItemList) {
		foreach(LevelDesign.STAGE_REWARD_TYPE rewardType in rewardItemList) {
			bool isStarItem = IsStarItem(rewardType);
			if(isStarItem) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the reward panel for LocalFocusingGameId. It removes the previous reward items from
	/// every slot, resets the headline, optionally shows a star range, and fills slots in list
	/// order.
	/// </summary>
	private void SpawnStageInfoFromFocusedButton() {
		// destroy childs
		int rewardSlotChildCount = TransformUtil.GetChildCount(this.transform, "RewardInfo/RewardSlots");
		for(int childIndex = 0; childIndex < rewardSlotChildCount; ++childIndex) {
			TransformUtil.DetachAndDestroyGameObject(this.transform, "RewardInfo/RewardSlots/Slot" + childIndex + "/RewardItem");
		}
		// The NoStarReward headline is the default and stays if the focus is null or no star item
		// is found.
		GameObjectActiveSetter.SetActiveOneChildren(this.transform, "RewardInfo/RewardHeadline/NoStarReward", true);
		
		if(LocalFocusingGameId == null) {
			return;
		}
		
		List<LevelDesign.STAGE_REWARD_TYPE> rewardItemList = GatherRewardUiItemList(LocalFocusingGameId);
		
		OutgamePrefabFactory outgamePrefabFactory = OutgamePrefabFactory.GetFactory();
		GameObject rewardListPrefab = outgamePrefabFactory.FindPrefab("RewardListPrefab");
		if(rewardListPrefab == null) {
			return ;
		}

		if(HasStarItem(rewardItemList)) {
			Vector2 starLevelRange = FindItemStarLevelRange(LocalFocusingGameId);
			// Both ends are clamped to at least 1, so a range of (0, 3) shows "1~3" and an
			// all-zero range shows "1".
			starLevelRange.x = Mathf.Max(1.0f, starLevelRange.x);
			starLevelRange.y = Mathf.Max(1.0f, starLevelRange.y);

			GameObjectActiveSetter.SetActiveOneChildren(this.transform, "RewardInfo/RewardHeadline/StarLevelReward", true);
			string starLevelRangeText = string.Empty;
			// Equal ends show a single number, for example "2" instead of "2~2".
			if(starLevelRange.x == starLevelRange.y) {
				starLevelRangeText = string.Empty + (int)(starLevelRange.x);
			} else {
				starLevelRangeText = string.Empty + (int)(starLevelRange.x) + "~" + (int)(starLevelRange.y);
			}
			TextMeshSetter.SetText(this.transform, "RewardInfo/RewardHeadline/StarLevelReward/StarLevelRangeText", starLevelRangeText);
		}
		
		int rewardUiSlotLimitPerPage = TransformUtil.GetChildCount(this.transform, "RewardInfo/RewardSlots");
		int rewardUiSlotIndex = 0;
		for(int rewardItemListIndex = 0; rewardItemListIndex < rewardItemList.Count; ++rewardItemListIndex) {
			// Once every slot is used, the remaining rewards are skipped.
			if(rewardUiSlotLimitPerPage <= rewardUiSlotIndex) {
				continue;
			}
			
			string itemName = rewardItemList[rewardItemListIndex].ToString();
			// Reward prefabs are looked up by the enum value's name; a reward with no matching
			// prefab is skipped without using a slot.
			Transform componentRewardItemPrefab = rewardListPrefab.transform.Find(itemName);
			if(componentRewardItemPrefab == null) {
				continue;
			}
			
			GameObject componentRewardItemObject = GameObject.Instantiate(componentRewardItemPrefab.gameObject) as GameObject;
			if(componentRewardItemObject == null) {
				continue;
			}
			// Named "RewardItem" so that the cleanup at the top of this method can find and
			// destroy it on the next refresh.
			componentRewardItemObject.name = "RewardItem";
			
			Transform rewardColTransform = TransformUtil.GetTransform(this.transform, ("RewardInfo/RewardSlots/Slot" + rewardUiSlotIndex));
			LocalTransformData.AttachKeepingLocal(componentRewardItemObject.transform, rewardColTransform);
			LayerUtil.SetDescendantSortingLayer(componentRewardItemObject.transform, "Gui");
			
			++rewardUiSlotIndex;
		}
	}

	/// <summary>
	/// Collects the distinct reward types for a stage in first-seen order. For DROP_ITEM it reads
	/// drop slots; for RESULT_REWARD_ITEM it reads won-team rewards, then lost-team rewards. Any
	/// other UI type yields an empty list.
	/// </summary>
	private List<LevelDesign.STAGE_REWARD_TYPE> GatherRewardUiItemList(GameInfo.GameId gameId) {
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(gameId.BattleId);
		LevelDesign.StageData stageData = AttackOnLevels.FindStageData(gameId);

		List<LevelDesign.STAGE_REWARD_TYPE> rewardList = new List<LevelDesign.STAGE_REWARD_TYPE>();

		switch(battleData.RewardUiType) {
		case LevelDesign.REWARD_UI_TYPE.DROP_ITEM:
		{
			foreach(LevelDesign.DropItemSlot dropItemSlot in stageData.DropItemSlots) {
				foreach(LevelDesign.STAGE_REWARD_TYPE stageRewardType in dropItemSlot.OneOfItems) {
					// The duplicate check keeps each reward type once even when it appears in
					// several slots.
					if(rewardList.FindIndex(x => x == stageRewardType) == -1) {
						rewardList.Add(stageRewardType);
					}
				}
			}
		}
			break;

		case LevelDesign.REWARD_UI_TYPE.RESULT_REWARD_ITEM:
		{
			foreach(LevelDesign.PlayerReward playerReward in stageData.WonTeamPlayersRewards) {
				foreach(LevelDesign.RewardItemSlot rewardItemSlot in playerReward.RewardItemSlots) {
					foreach(LevelDesign.RewardItem rewardItem in rewardItemSlot.OneOfItems) {
						LevelDesign.STAGE_REWARD_TYPE stageRewardType = rewardItem.Item;
						if(rewardList.FindIndex(x => x == stageRewardType) == -1) {
							rewardList.Add(stageRewardType);
						}
					}
				}
			}
			
			foreach(LevelDesign.PlayerReward playerReward in stageData.LostTeamPlayersRewards) {
				foreach(LevelDesign.RewardItemSlot rewardItemSlot in playerReward.RewardItemSlots) {
					foreach(LevelDesign.RewardItem rewardItem in rewardItemSlot.OneOfItems) {
						LevelDesign.STAGE_REWARD_TYPE stageRewardType = rewardItem.Item;
						if(rewardList.FindIndex(x => x == stageRewardType) == -1) {
							rewardList.Add(stageRewardType);
						}
					}
				}
			}
		}
			break;
		}

		return rewardList;
	}

	/// <summary>
	/// Returns the lowest and highest star levels among the stage's star rewards. The first star
	/// item seeds the range, and each later one can only widen it. If nothing qualifies, the result
	/// stays (0, 0), which the caller clamps to 1.
	/// </summary>
	private Vector2 FindItemStarLevelRange(GameInfo.GameId gameId) {
		Vector2 starRange = Vector2.zero;

		bool hasStarItem = false;
		
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(gameId.BattleId);
		LevelDesign.StageData stageData = AttackOnLevels.FindStageData(gameId);
		
		List<LevelDesign.STAGE_REWARD_TYPE> rewardItemList = new List<LevelDesign.STAGE_REWARD_TYPE>();
		
		switch(battleData.RewardUiType) {
		case LevelDesign.REWARD_UI_TYPE.DROP_ITEM:
		{
			// For DROP_ITEM, the difficulty enum's integer value indexes the per-level star ranges
			// directly, and no star-item check is made.
			int difficultyList = (int)gameId.Difficulty;
			Vector2 dropRewardItemStarRange = stageData.LevelsDropItemStarRange[difficultyList];
				
			if(hasStarItem == false) {
				starRange = dropRewardItemStarRange;
				hasStarItem = true;
			}
				
			if(dropRewardItemStarRange.x < starRange.x) {
				starRange.x = dropRewardItemStarRange.x;
			}
			if(starRange.y < dropRewardItemStarRange.y) {
				starRange.y = dropRewardItemStarRange.y;
			}
		}
			break;
			
		case LevelDesign.REWARD_UI_TYPE.RESULT_REWARD_ITEM:
		{
			foreach(LevelDesign.PlayerReward playerReward in stageData.WonTeamPlayersRewards) {
				foreach(LevelDesign.RewardItemSlot rewardItemSlot in playerReward.RewardItemSlots) {
					foreach(LevelDesign.RewardItem rewardItem in rewardItemSlot.OneOfItems) {
						// Non-star rewards do not affect the range.
						if(IsStarItem(rewardItem.Item) == false) {
							continue;
						}
						
						Vector2 dropRewardItemStarRange = rewardItem.ItemStarRange;
						
						if(hasStarItem == false) {
							starRange = dropRewardItemStarRange;
							hasStarItem = true;
						}
						
						if(dropRewardItemStarRange.x < starRange.x) {
							starRange.x = dropRewardItemStarRange.x;
						}
						if(starRange.y < dropRewardItemStarRange.y) {
							starRange.y = dropRewardItemStarRange.y;
						}
					}
				}
			}
			
			foreach(LevelDesign.PlayerReward playerReward in stageData.LostTeamPlayersRewards) {
				foreach(LevelDesign.RewardItemSlot rewardItemSlot in playerReward.RewardItemSlots) {
					foreach(LevelDesign.RewardItem rewardItem in rewardItemSlot.OneOfItems) {
						if(IsStarItem(rewardItem.Item) == false) {
							continue;
						}

						Vector2 dropRewardItemStarRange = rewardItem.ItemStarRange;
						
						if(hasStarItem == false) {
							starRange = dropRewardItemStarRange;
							hasStarItem = true;
						}
						
						if(dropRewardItemStarRange.x < starRange.x) {
							starRange.x = dropRewardItemStarRange.x;
						}
						if(starRange.y < dropRewardItemStarRange.y) {
							starRange.y = dropRewardItemStarRange.y;
						}
					}
				}
			}
		}
			break;
		}

		return starRange;
	}

	private void OnStageStartButton(GuiButton button) {
		// Focus is recomputed from the switched buttons rather than taken from
		// LocalFocusingGameId.
		GameInfo.GameId focusedGameId = ComputeGameIdFromFocusedButton();
		if(focusedGameId == null) {
			return;
		}

		// If a not-enough-ticket dialog is spawned, the start is stopped; the equipment slot check
		// follows the same rule, and the setting menu opens only if both checks pass.
		MessageDialog notEnoughTicketMessageDialog = BattleStarter.SpawnNotEnoughTicketDialog(focusedGameId, OnDialogButton, this.gameObject);
		if(notEnoughTicketMessageDialog != null) {
			return;
		}

		MessageDialog notEnoughEquipmentSlotMessageDialog = BattleStarter.SpawnNotEnoughEquipmentSlotDialog(OnDialogButton, this.gameObject);
		if(notEnoughEquipmentSlotMessageDialog != null) {
			return;
		}

		SpawnBattleSettingMenu(focusedGameId);
	}

	private GameObject SpawnBattleSettingMenu(GameInfo.GameId gameId) {
		MainMenuBase mainMenuBase = MainMenu.GoMainMenuBaseDirect(BattleSettingMenuPrefab, this);
		if(mainMenuBase == null) {
			return null;
		}
		
		// The menu opened from BattleSettingMenuPrefab is cast to BattleSettingMenu before the
		// entry game id is handed over.
		BattleSettingMenu settingMenu = (BattleSettingMenu)mainMenuBase;
		if(settingMenu == null) {
			return null;
		}

		// The setting menu receives gameId.Duplicate() rather than gameId itself.
		GameInfo.GameId entryGameId = gameId.Duplicate();
		settingMenu.SetEntryGameId(entryGameId);

		if(TutorialDialog != null) {
			// The tutorial dialog is given the setting menu's object under the name
			// "BattleSettingMenu" and then passed on to that menu.
			TutorialDialog.SetCinemaObject("BattleSettingMenu", settingMenu.gameObject);
			settingMenu.SetTutorialDialog(TutorialDialog);
		}

		return mainMenuBase.gameObject;
	}

	/// <summary>
	/// Must be called before Start, which reads these fields; it also computes the team ability
	/// once, so later team changes are not reflected until it is called again.
	/// </summary>
	public void SetBattleId(string battleId, string scenarioId, LevelDesign.GAME_DIFFICULTY_TYPE difficulty) {
		BattleId = battleId;
		ScenarioId = scenarioId;
		Difficulty = difficulty;
		this.SetTicketBattleId(battleId);

		TeamRoughAbility = ComputeMyTeamRoughAbility();
	}

	// <summary>
	// Compute a number text of the stage.
	// </summary>
	// <param name='stageNoUiType'>
	// Stage number text UI type.
	// </param>
	// <param name='chapterNo'>
	// A chapter number. You can set -1 if it's not necessary.
	// </param>
	// <param name='stageIndexId'>
	// A stage number. You can set -1 if it's not necessary.
	// </param>
	public static string GetStageNumberText(LevelDesign.STAGE_NO_UI_TYPE stageNoUiType, int chapterNo, int stageIndexId) {
		// Format strings come from the MapMenu prefab's component, so this static method works
		// without an instance.
		OutgamePrefabFactory outgamePrefabFactory = OutgamePrefabFactory.GetFactory();
		GameObject mapMenuPrefab = outgamePrefabFactory.FindPrefab("MapMenu");
		MapMenu mapMenu = mapMenuPrefab.GetComponent<MapMenu>();

		string text = string.Empty;
		switch(stageNoUiType) {
		case LevelDesign.STAGE_NO_UI_TYPE.CHAPTER_DASH_STAGE:
			// For stage index 2 in chapter 2, the arguments passed are 2 and 3; a UI type other
			// than these two yields an empty string.
			text = string.Format(mapMenu.DashStageFormatText, chapterNo, (stageIndexId + 1));
			break;

		case LevelDesign.STAGE_NO_UI_TYPE.NUMBER_STAGE:
			text = string.Format(mapMenu.NumberStageFormatText, (stageIndexId + 1));
			break;
		}
		
		return text;
	}

	/// <summary>
	/// Sums the rough ability of each character assigned to this battle, skipping null entries and
	/// those whose default role is ROLE_CREATURE; for example, 120 + 80 gives 200.
	/// </summary>
	private float ComputeMyTeamRoughAbility() {
		UserData myUserData = GameInfo.GetMyUserData();

		List<DbCharacterInfo> playerCharacterList = myUserData.FindBattleInCharacters(BattleId);
		float myTeamState = 0.0f;
		foreach(DbCharacterInfo playerCharacterInfo in playerCharacterList) {
			if(playerCharacterInfo == null) {
				continue;
			}

			if(playerCharacterInfo.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE) {
				continue;
			}

			float roughAbility = StateCalculator.ComputeRoughCharacterAbility(myUserData, playerCharacterInfo);
			myTeamState += roughAbility;
		}

		return myTeamState;
	}

	private float ComputeStageBossRoughAbility(string battleId, string chapterId, LevelDesign.GAME_DIFFICULTY_TYPE difficulty, int stageIndexId) {
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(battleId);
		LevelDesign.ChapterData chapterData = AttackOnLevels.FindChapterData(battleId, chapterId);
		LevelDesign.ChapterLevelData chapterLevelData = AttackOnLevels.FindChapterLevelData(battleId, chapterId, difficulty);
		LevelDesign.StageData stageData = AttackOnLevels.FindStageData(battleId, chapterId, stageIndexId);

		// The boss is taken from the stage's last part.
		int lastStagePartIndex = stageData.StageParts.Count - 1;
		float monsterState = chapterData.ComputePartMonsterAbility(difficulty, stageIndexId, lastStagePartIndex);
		
		float monsterHpFactor = chapterLevelData.ComputeMonsterHpFactor(stageIndexId, true, stageData.IsBossStage);
		
		// Strength is the part monster ability times the square root of the HP factor, times the
		// square root of the battle's HP and power refactors. For example, 100 × √4 = 200, then ×
		// √(1 × 4) gives 400.
		float monsterPower = monsterState * Mathf.Sqrt(monsterHpFactor);

		float amendment = Mathf.Sqrt(battleData.MonsterHpRefactor * battleData.MonsterPwRefactor);
		monsterPower *= amendment;

		return monsterPower;
	}

	private string DetermineStageDifficult(float teamRoughAbility, float stageBossAbility, float stageAlphaFactor) {
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(BattleId);
		// The expected team multiplier moves from the range's x to its y as the stage gets later
		// in the scenario.
		float factor = Mathf.Lerp(battleData.HeroDifficultyFactorRange.x, battleData.HeroDifficultyFactorRange.y, stageAlphaFactor);
		
		// Example with default thresholds: a rate of 1.2 gives Hard, 0.3 gives Easy and 0.7 gives
		// Normal.
		float rate = stageBossAbility / (teamRoughAbility * factor);

		if(StageDefficultyHardDetermineRatio <= rate) {
			return "Hard";
		}
		if(rate <= StageDefficultyEasyDetermineRatio) {
			return "Easy";
		}
		
		return "Normal";
	}

	public void SetTutorialDialog(CinemaDialog tutorialDialog) {
		TutorialDialog = tutorialDialog;
	}
	
	protected override void OnPreBackKey() {
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		// Pressing back clears the player manager before leaving this menu.
		playerManager.Clear();
	}
}
