/*
 * Builds a scenario-selection screen for one battle: Start refreshes local user data, spawns the
 * top bar, then places one card per difficulty level of each scenario's first chapter into
 * numbered slots. Card building, card activation and the chapter menu all read BattleId, so
 * SetBattleId has to be called before Start for the cards to match a battle. Each card's enter
 * button carries a "scenarioId.difficulty" string. When that button is released, the string is
 * split back apart to configure a newly opened chapter menu. Update polls menu button input each
 * frame and LateUpdate re-sorts all renderers.
 */
using UnityEngine;
using System;
using System.Linq;

public class MapScenarioMenu : MainMenuBase
{
	public GameObject MapChapterMenuPrefab;
	/// <summary>
	/// Battle id stored by SetBattleId; it selects which battle's scenarios are listed and which
	/// activation rule IsActiveCard applies.
	/// </summary>
	private string BattleId = string.Empty;

    /// <summary>
    /// Optional tutorial dialog; when set, it is handed on to the chapter menu opened from a card.
    /// </summary>
    private CinemaDialog TutorialDialog;

	void LateUpdate()
	{
		LevelManager.SortAllRenderers();
	}

	void Update()
	{
		CheckUiInput();
	}

	public override void Start()
	{
		base.Start();

        GameInfo.RefreshLocalUserDataOnEnter();

		SpawnSubMenuTopBar();

        SpawnScenarioCards();
	}

    void SpawnScenarioCards()
    {
        LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(BattleId);

        // Slots are numbered across all scenarios in order: two scenarios whose first chapters
        // each have three levels fill slots 0-5, with the second scenario starting at slot 3.
        int scenarioCardIndex = 0;
        foreach (LevelDesign.ScenarioData scenarioData in battleData.Scenarios)
        {
            if (scenarioData.ChapterList.Count < 1)
                return;
            // Only the scenario's first chapter is consulted, and its level list decides which
            // difficulties get a card.
            LevelDesign.ChapterData chapterData = AttackOnLevels.FindChapterData(BattleId, scenarioData.ChapterList[0]);
            for (int chapterLevelIndex = 0; chapterLevelIndex < chapterData.ChapterLevels.Count; ++chapterLevelIndex)
            {
                LevelDesign.GAME_DIFFICULTY_TYPE difficultyType = chapterData.ChapterLevels[chapterLevelIndex].Difficulty;
                SpawnScenarioCard(scenarioCardIndex, scenarioData, difficultyType);
                scenarioCardIndex++;
            }
        }
    }

	// 해당 챕터가 활성화된 챕터인지 판별해보자.
	public static bool IsOpenedChapter(int serverClearedStageScenarioIndexId,
		string battleId, string chapterId, LevelDesign.GAME_DIFFICULTY_TYPE difficulty)
	{
		return MapMenu.IsOpenStage(serverClearedStageScenarioIndexId, battleId, chapterId, difficulty, 0);
    }

    bool IsTimeOnModeText()
    {
        if (BattleId == "raid_battle")
            return true;
        return false;
    }

    bool IsModeTextActivated()
    {
        if (BattleId == "adventure_battle")
            return true;
        return false;
    }

    void SpawnScenarioCard(int slotIndex, 
        LevelDesign.ScenarioData scenarioData, 
        LevelDesign.GAME_DIFFICULTY_TYPE difficultyType)
    {
        // The card prefab is a hidden child under Prefabs; if it, the clone or the numbered slot
        // is missing, no card is attached for this index.
        GameObject itemPrefab = TransformUtil.GetGameObject(transform, "Prefabs/ScenarioCardPrefab");
        if (itemPrefab == null)
            return;

        GameObject itemObject = GameObject.Instantiate(itemPrefab) as GameObject;
        if (itemObject == null)
            return;

        itemObject.name = "ScenarioCard";

        // Slot names are "ScenarioSlot" plus the running index, so the screen needs a
        // ScenarioSlotN child for every card spawned.
        Transform slotTransform = TransformUtil.GetTransform(transform, "ScenarioSlots/ScenarioSlot" + (int)slotIndex);
        if (slotTransform == null)
            return;

        LocalTransformData.AttachKeepingLocal(itemObject.transform, slotTransform);

        string titleText = MultiLangDictionary.FindText("ScenarioId_" + scenarioData.ScenarioId);
        string modeText = MultiLangDictionary.FindText("ScenarioMode_" + difficultyType.ToString());

        TextMeshSetter.SetText(itemObject.transform, "TitleText", titleText);
        GameObjectActiveSetter.SetActive(itemObject.transform, "ModeText", IsModeTextActivated());
        if (IsTimeOnModeText())
        {
            TextMeshSetter.SetText(itemObject.transform, "ModeText", modeText);
        }
        else
        {
            TextMeshSetter.SetText(itemObject.transform, "ModeText", modeText);
        }

        // Shows only the icon child named from difficulty and scenario id, e.g. for difficulty D
        // and scenario S the child "CardIcons/D_S".
        GameObjectActiveSetter.SetActiveOneChildren(itemObject.transform, "CardIcons/" + difficultyType.ToString() + "_" + scenarioData.ScenarioId, true);

        // Inactive cards get a dimmed cover and a disabled enter button.
        bool isActiveCard = IsActiveCard(BattleId, scenarioData, difficultyType);
        GameObjectActiveSetter.SetActive(itemObject.transform, "DimmedCover", !isActiveCard);
        GuiButtonSetter.SetButtonEnable(itemObject.transform, "StageEnterButton", isActiveCard);

        // SpawnMapChapterMenu splits this id on '.' to recover the scenario id and parses the
        // difficulty name back into the enum.
        string defaultExtendedId = scenarioData.ScenarioId + "." + difficultyType;
        GuiButtonSetter.SetButtonUserExtendedId(itemObject.transform, "StageEnterButton", defaultExtendedId);
    }

    bool IsActiveCard(string battleId, LevelDesign.ScenarioData scenarioData, LevelDesign.GAME_DIFFICULTY_TYPE difficultyType)
    {
        bool result = false;
        // raid_battle and infinite_battle cards are always active; adventure_battle cards are
        // active only when the first chapter's stage is open for the server's cleared index of
        // this scenario; troop_battle and any other id stay inactive.
        switch (battleId)
        {
            case "raid_battle":
                result = true;
                break;
            case "adventure_battle":
                {
                    LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();
                    // A scenario without chapters stays inactive here.
                    if (0 < scenarioData.ChapterList.Count)
                    {
                        string firstChapterId = scenarioData.ChapterList[0];
                        UserData userData = GameInfo.GetMyUserData();
                        int serverIndex = userData.DbUserInfo.GetClearedIndex(scenarioData.ScenarioId);
                        result = IsOpenedChapter(serverIndex, battleId, firstChapterId, difficultyType);
                    }
                }
                break;
            case "infinite_battle":
                result = true;
                break;
            case "troop_battle":
                break;
        }
        return result;
    }

    bool CheckUiInput()
    {
        // Routes "MenuButton" input to OnButton and returns true when CheckGuiInput reports it.
        if (GuiManager.CheckGuiInput("MenuButton", OnButton))
            return true;

        return false;
    }

	public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		// Acts only on release; presses are ignored.
		if (buttonDown)
			return;

		OnButtonUp(guiButton);
	}

	public void OnButtonUp(GuiButton guiButton)
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		// Card enter buttons open the chapter menu; every other button goes to the base menu
		// handling.
		if (guiButton.ButtonId == "StageEnterButton")
		{
            SpawnMapChapterMenu(guiButton);
		}
		else
		{
			base.OnButtonUp(guiButton);
		}
	}

	protected override void DestroyAllMenuObjects()
	{
		base.DestroyAllMenuObjects();
	}

    public void SetTutorialDialog(CinemaDialog tutorialDialog)
    {
        TutorialDialog = tutorialDialog;
    }

    void SpawnMapChapterMenu(GuiButton button)
    {
        if (MapChapterMenuPrefab != null)
        {
            MapMenu mapChapterMenu
                = MainMenu.GoMainMenuBaseDirect(MapChapterMenuPrefab, this) as MapMenu;
            string[] extendedStringArray = button.UserExtendId.Split('.');
            // An id without the '.' separator, or with an unknown difficulty name, ends handling
            // here.
            if (extendedStringArray.Length < 2)
                return;
            string scenarioId = extendedStringArray[0];
            object difficultyObject = EnumTryParse.TryParse(typeof(LevelDesign.GAME_DIFFICULTY_TYPE), extendedStringArray[1]);
            if (difficultyObject == null)
                return;
            LevelDesign.GAME_DIFFICULTY_TYPE difficultyType = (LevelDesign.GAME_DIFFICULTY_TYPE)difficultyObject;
            mapChapterMenu.SetBattleId(BattleId, scenarioId, difficultyType);

            if (TutorialDialog != null)
            {
                // The tutorial is pointed at the new menu under the name "MapMenu" and then passed
                // on to it.
                TutorialDialog.SetCinemaObject("MapMenu", mapChapterMenu.gameObject);
                mapChapterMenu.SetTutorialDialog(TutorialDialog);
            }
        }
    }

    public void SetBattleId(string battleId)
    {
        BattleId = battleId;
        // Also hands the id to the base menu through SetTicketBattleId.
        SetTicketBattleId(battleId);
    }
}
