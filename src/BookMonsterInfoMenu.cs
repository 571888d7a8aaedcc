/*
 * Shows a single character's info screen. A caller passes the character name, star level, anchor
 * scale and vertical offset to SetCharacterInfoName. Start then reloads user data and refreshes
 * wealth, and RefreshMonsterInfoUi spawns the avatar and fills in the name, star and defense
 * texts. SetCharacterInfoName must run before Start, or the refresh finds no name and shows
 * nothing. Each frame, Update polls input through GuiManager and LateUpdate re-sorts renderers.
 */
using System;
using UnityEngine;

public class BookMonsterInfoMenu : MainMenuBase
{
    public GameObject CharacterPosition;
    /// <summary>
    /// Extra height added to the anchor position when the avatar is spawned.
    /// </summary>
    float CharacterPlusY;
    string CharacterInfoName;
    /// <summary>
    /// Set once by SpawnCharacter; while it is non-null, later refreshes reuse the avatar instead
    /// of spawning another.
    /// </summary>
    GameObject AvatarObject;
    int CharacterStarLevel = 1;

    public BookMonsterInfoMenu()
    {
    }

    public override void Start()
    {
        base.Start();

        GameInfo.RefreshLocalUserDataOnEnter();
        RefreshCharacterWealthInfo();
        RefreshMonsterInfoUi();

        SpawnSubMenuTopBar();
    }

    void Update()
    {
        CheckMenuUiInput();
    }

    void LateUpdate()
    {
        LevelManager.SortAllRenderers();
    }

    bool CheckMenuUiInput()
    {
        return GuiManager.CheckGuiInput("MenuButton", OnButton);
    }

    public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
    {
        // Only the release acts, so a press followed by a release is handled once.
        if (buttonDown)
            return;

        OnButtonUp(guiButton);
    }

    public void OnButtonUp(GuiButton button)
    {
        CDebug.Log("on button up " + button.ButtonId);

        string buttonId = button.ButtonId;
        string[] split = buttonId.Split('.');

        base.OnButtonUp(button);
    }

    /// <summary>
    /// Refreshes the monster info UI for the selected character.
    /// </summary>
    public void RefreshMonsterInfoUi()
    {
        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null)
            return;

        // An empty name means SetCharacterInfoName has not run yet, so no avatar or texts are set.
        if (string.IsNullOrEmpty(CharacterInfoName))
            return;

        CharacterFactory characterFactory = CharacterFactory.GetFactory();
        CharacterInfo characterInfo = characterFactory.FindCharacterInfo(CharacterInfoName);
        if (characterInfo != null)
            SpawnCharacter(characterInfo);

        string descFile = string.Empty;

        if (characterInfo != null)
        {
            MultiLanguage.ProperLangText nameText = characterInfo.FindCharacterFullName(CharacterStarLevel);
            TextMeshSetter.SetText(transform, "MonsterInfo/NameText", nameText);
            // Picks the star child named after the level; star level 3 gives
            // "CharacterLevelInfo/Stars/Star3".
            GameObjectActiveSetter.SetActiveOneChildren(transform, "CharacterLevelInfo/Stars/Star" + CharacterStarLevel, true);

            AssistStatus effectiveStatus = new AssistStatus();
            ReinforcementStatus reinforcementStatus = new ReinforcementStatus();
            AssistStatus penaltyStatus = new AssistStatus();
            // The call fills the three status objects passed in, and only effectiveStatus is read
            // below.
            StateCalculator.ResolveBookCharacterStatus(characterInfo, CharacterStarLevel, 1, 1, 0, effectiveStatus, reinforcementStatus, penaltyStatus);

            string physicalDefenseText = StateCalculator.StateToIntDisplay(effectiveStatus.Pd).ToString();
            string magicalDefenseText = StateCalculator.StateToIntDisplay(effectiveStatus.Md).ToString();

            Transform characterLevelInfo = transform.Find("CharacterLevelInfo");
            // Without this child the defense texts are skipped, but the name and stars are already
            // set.
            if (characterLevelInfo == null)
                return;

            TextMeshSetter.SetText(characterLevelInfo, "PhysicalDefenseText", physicalDefenseText);
            TextMeshSetter.SetText(characterLevelInfo, "MagicalDefenseText", magicalDefenseText);

        }
    }

    void SpawnCharacter(CharacterInfo characterInfo)
    {
        if(AvatarObject == null)
        {
            int cutLevel;
            AvatarObject = GuiCharacterSpawner.SpawnCharacterAvatar(characterInfo.name, CharacterStarLevel, string.Empty, 1, string.Empty, "GuiSprite", out cutLevel);

            CharacterController avatarCharacterController = AvatarObject.GetComponent<CharacterController>();
            // This is how far the capsule bottom sits below the avatar pivot; a height of 2 with
            // center.y 0.4 gives 0.6.
            float saveHeight = avatarCharacterController.height * 0.5f - avatarCharacterController.center.y;
            Vector3 characterPosition = CharacterPosition.transform.position;
            // Scaling by both transforms keeps the feet on the anchor; with anchor scale 2, avatar
            // scale 1 and CharacterPlusY 0.1, y rises by 0.6 * 2 * 1 + 0.1 = 1.3.
            characterPosition.y += saveHeight * CharacterPosition.transform.localScale.y * AvatarObject.transform.localScale.y +  CharacterPlusY;
            CharacterPosition.transform.position = characterPosition;

            if (AvatarObject != null)
            {
                GuiCharacterSpawner.PlayAvatarAnimation(AvatarObject, "Idle", WrapMode.Loop);
            }

            if (CharacterPosition != null && AvatarObject != null)
            {
                // Parents the avatar under the raised anchor, so it follows the anchor's position
                // and scale.
                LocalTransformData.AttachKeepingLocal(AvatarObject.transform, CharacterPosition.transform);
            }

        }
    }

    public void SetCharacterInfoName(string characterInfoName, int starLevel, float scale, float plusY)
    {
        CharacterInfoName = characterInfoName;
        CharacterStarLevel = starLevel;

        if (CharacterPosition != null)
        {
            // This scale resizes the avatar and also enlarges the lift computed in SpawnCharacter.
            CharacterPosition.transform.localScale = Vector3.one * scale;
        }

        CharacterPlusY = plusY;
    }
}
