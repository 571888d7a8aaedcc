/*
 * A menu that previews one character, using a DbCharacterInfo it builds itself in
 * SetCharacterInfoName rather than one from the user's data. SetCharacterInfoName has to run
 * before Start, because Start reads BookCharacter to spawn the avatar and fill the level, stat and
 * main-skill panels. Releasing a button changes the star level, or the reinforcement level of both
 * parts, on that local object and then redraws the level panel through
 * RefreshCharacterLevelInfoUi. The character level shown is always the maximum for the current
 * star.
 */
using UnityEngine;


public class BookCharacterInfoMenu : MainMenuBase
{
    /// <summary>
    /// Anchor the avatar is parented to. SetCharacterInfoName sets its scale, and its world y is
    /// shifted once when the avatar spawns.
    /// </summary>
    public GameObject CharacterPosition;
    /// <summary>
    /// Format with two placeholders, base value and reinforcement bonus, used for the Hp and Pw
    /// texts.
    /// </summary>
    public string PlusStateNumberFormatText;
    public string PlusStateStringFormatText;
    /// <summary>
    /// Format for the skill's max damage; {0} receives the last chain skill's damage ratio as a
    /// percent.
    /// </summary>
    public string MaxDamageFormatText;

    /// <summary>
    /// Extra vertical offset added to the anchor when the avatar spawns, set by
    /// SetCharacterInfoName.
    /// </summary>
    private float CharacterPlusY;
    private string CharacterName;
    /// <summary>
    /// Spawned avatar; once it is set, SpawnCharacter does nothing on later refreshes.
    /// </summary>
    private GameObject AvatarObject;
    /// <summary>
    /// The exp bar's x scale, captured on the first refresh; 0 means it has not been captured yet.
    /// </summary>
    private float StartingScale_ExpBar;
    private string FocusedReinforcementPartButton = string.Empty;
    private ReinforcementResultDialog ReinforcementResultDialogComponent;
    /// <summary>
    /// The previewed character. While it is null, RefreshCharacterInfoUi and
    /// RefreshCharacterSkillInfoUi return early.
    /// </summary>
    private DbCharacterInfo BookCharacter = null;

    /// <summary>
    /// The skill panel is drawn only here; the star buttons and OnBackwardRefreshMenu redraw other
    /// panels but not this one.
    /// </summary>
    public override void Start()
    {
        base.Start();

        GameInfo.RefreshLocalUserDataOnEnter();

        RefreshCharacterWealthInfo();
        RefreshCharacterInfoUi();
        RefreshCharacterSkillInfoUi();

        // top bar는 가장 늦게 Start() 호출함.
        SpawnSubMenuTopBar();
    }

    private void Update()
    {
        CheckMenuUiInput();
    }

    private void LateUpdate()
    {
        // Re-sorts all renderers every frame, after Update has run.
        LevelManager.SortAllRenderers();
    }

    private bool CheckMenuUiInput()
    {
        // Sends input for the MenuButton group to OnButton.
        return GuiManager.CheckGuiInput( "MenuButton", OnButton );
    }

    public void OnButton( GuiButton guiButton, bool buttonDown, object paramObject )
    {
        // Only releases act; presses are ignored.
        if ( false == buttonDown )
        {
            OnButtonUp( guiButton );
        }
    }

    private int GetReinforcementMaxLevel()
    {
        DbCharacterInfo characterInfo = BookCharacter;
        if ( null == characterInfo )
        {
            return -1;
        }

        int maxReinforcementLevel =
            Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel( characterInfo.star_level );
        return maxReinforcementLevel;
    }

    /// <summary>
    /// Matches the whole button id. Star up or down moves one star only if that star exists in the
    /// prefab's StarLevels. It then sets character and sub-state level to that star's max and trims
    /// reinforcement to the new cap. Reinforcement up or down is checked against part_levels[0] and
    /// applied to both parts. Unmatched ids go to the base menu.
    /// </summary>
    public void OnButtonUp( GuiButton button )
    {
        CDebug.Log( "on button up " + button.ButtonId );

        string buttonId = button.ButtonId;
        string[] buttonIds = buttonId.Split( '.' );

        if ( "StarLevelUpButton" == buttonId )
        {
            if ( true == HasStarLevel( BookCharacter, BookCharacter.star_level + 1 ) )
            {
                BookCharacter.star_level++;
                // Character and sub-state level follow the new star's cap, so the preview stays at
                // max level, e.g. star 4 gets GetMaxCharacterLevel(4).
                BookCharacter.char_level = StateCalculator.GetMaxCharacterLevel( BookCharacter.star_level );
                BookCharacter.sub_state_level = BookCharacter.char_level;

                // The clamp runs after every star change, because the new star may have a lower
                // reinforcement cap than the current level.
                ClampReinforcementLevel( BookCharacter );
                RefreshCharacterLevelInfoUi( BookCharacter );
            }
        }
        else if ( "StarLevelDownButton" == buttonId )
        {
            if ( true == HasStarLevel( BookCharacter, BookCharacter.star_level - 1 ) )
            {
                BookCharacter.star_level--;
                BookCharacter.char_level = StateCalculator.GetMaxCharacterLevel( BookCharacter.star_level );
                BookCharacter.sub_state_level = BookCharacter.char_level;

                // Going down a star can lower the cap, so both parts are cut back to it here when
                // part 0 exceeds it.
                ClampReinforcementLevel( BookCharacter );
                RefreshCharacterLevelInfoUi( BookCharacter );
            }
        }
        else if ( "ReinforcementUpButton" == buttonId )
        {
            // Only part 0 is checked; the increment then moves parts 0 and 1 together.
            if ( true == HasReinforcementLevel( BookCharacter, BookCharacter.part_levels[0] + 1 ) )
            {
                IncReinforcementLevel( BookCharacter );
                RefreshCharacterLevelInfoUi( BookCharacter );
            }
        }
        else if ( "ReinforcementDownButton" == buttonId )
        {
            if ( true == HasReinforcementLevel( BookCharacter, BookCharacter.part_levels[0] - 1 ) )
            {
                DecReinforcementLevel( BookCharacter );
                RefreshCharacterLevelInfoUi( BookCharacter );
            }
        }
        else if ( "CharacterDetailButton" == buttonId )
        {
            SpawnCharacterDetailDialog();
        }
        else
        {
            base.OnButtonUp( button );
        }
    }

    // 캐릭터 정보를 갱신한다.
    public void RefreshCharacterInfoUi()
    {
        // The avatar is spawned on the first call only; the level panel is redrawn on every call.
        DbCharacterInfo characterData = BookCharacter;
        if ( null == characterData )
        {
            return;
        }

        // 캐릭터 모델 생성.
        SpawnCharacter( characterData.CharacterInfoName );

        RefreshCharacterLevelInfoUi( characterData );
    }

    /// <summary>
    /// Skill level counts stars above the character's minimum, starting at 1. With a minimum of 3,
    /// star 3 gives level 1 and star 5 gives level 3.
    /// </summary>
    private int GetEnabledMainSkillLevel( CharacterInfo characterInfo,
                                          int starLevel )
    {
        int minStarLevel;
        int maxStarLevel;
        characterInfo.GetMinMaxStarLevel( out minStarLevel, out maxStarLevel );
        int enabledSkillLevel = starLevel - minStarLevel + 1;
        return enabledSkillLevel;
    }

    // 보유한 메인 스킬 정보를 갱신한다.
    private void RefreshCharacterSkillInfoUi()
    {
        DbCharacterInfo characterData = BookCharacter;
        if ( null == characterData )
        {
            return;
        }

        CharacterFactory characterFactory = CharacterFactory.GetFactory();
        CharacterInfo characterInfo =
            characterFactory.FindPrefabComponent<CharacterInfo>( characterData.CharacterInfoName );
        if ( null == characterInfo )
        {
            return;
        }

        // Uses the first skill tree entry of main attached type; if there is none, the skill panel
        // is left untouched.
        CharacterInfo.SkillTreeData skillTreeData =
            characterInfo.SkillTreeList.Find(
                delegate( CharacterInfo.SkillTreeData x )
                {
                    return ( SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN == x.SkillAttachedType );
                } );
        if ( null == skillTreeData )
        {
            return;
        }

        // The icon moves to the GuiSpriteOver sorting layer and is attached under SkillIconSlot,
        // keeping its local transform.
        GameObject skillIconObject = SkillMenu.SpawnSkillTreeIcon( skillTreeData.SkillTreeName );
        if ( null != skillIconObject )
        {
            LayerUtil.SetDescendantSortingLayer( skillIconObject.transform, "GuiSpriteOver" );
            LocalTransformData.AttachKeepingLocal( skillIconObject.transform,
                TransformUtil.GetTransform( transform, "SkillInfo/Frame/SkillIconSlot" ) );
        }

        SkillTreeFactory skillTreeFactory = SkillTreeFactory.GetFactory();
        SkillTree skillTree =
            skillTreeFactory.FindPrefabComponent<SkillTree>( skillTreeData.SkillTreeName );
        MultiLanguage.ProperLangText skillName =
            MultiLanguage.ToText( skillTree.gameObject, skillTree.ExplanationName );
        TextMeshSetter.SetText( transform, "SkillInfo/Desc/SkillNameText", skillName );

        // The max level defaults to 1 when the skill has no max level info. The max damage text
        // stays empty unless that level has chain skills, and then it uses the last chain skill's
        // ratio.
        SkillTree.SkillTreeLevelInfo maxLevelInfo = skillTree.FindMaxSkillLevelInfo();
        string maxDamageStr = string.Empty;
        int maxSkillLevel = 1;
        if ( maxLevelInfo != null )
        {
            maxSkillLevel = maxLevelInfo.SkillTreeLevel;
            if ( 0 < maxLevelInfo.ChainSkills.Count )
            {
                SkillTree.ChainSkillInfo lastChainSkill =
                    maxLevelInfo.ChainSkills[maxLevelInfo.ChainSkills.Count - 1];
                if ( null != lastChainSkill )
                {
                    MultiLanguage.ProperLangText maxDamageProper =
                        MultiLanguage.ToText( gameObject, MaxDamageFormatText );
                    maxDamageStr = string.Format( maxDamageProper.Text,
                        StateCalculator.StateToPercentDisplay( lastChainSkill.DamageRatio ) );
                }
            }
        }

        int enabledSkillLevel = GetEnabledMainSkillLevel( characterInfo, BookCharacter.star_level );

        // Example: enabled level 2 of max 5 shows "Lv 2/5".
        string skillLevelStr = "Lv " + enabledSkillLevel + "/" + maxSkillLevel;
        TextMeshSetter.SetText( transform, "SkillInfo/Frame/SkillLevelText", skillLevelStr );

        string skillDescStr = skillTree.MakeSkillDescText( enabledSkillLevel );
        TextMeshSetter.SetText( transform, "SkillInfo/Desc/SkillExplanationText", skillDescStr );

        DAMAGE_ATTRIBUTE_TYPE damageAttributeType = skillTree.DisplayDamageAttributeType;
        // The child whose name matches the attribute type's enum name is the one activated.
        GameObjectActiveSetter.SetActiveOneChildren( transform,
            "SkillInfo/Desc/DamageAttributeType/" + damageAttributeType,
            true );
    }

    /// <summary>
    /// Resolves base and reinforcement status through StateCalculator from the star, character,
    /// sub-state and part 0 levels, then fills the level panel. Hp and Pw show the base plus a
    /// bonus of base times the reinforcement ratio; e.g. base Hp 1000 with Ratio_Hp 0.1 gives 100
    /// before display conversion. Speed, critical and defenses show the base only.
    /// </summary>
    private void RefreshCharacterLevelInfoUi( DbCharacterInfo characterData )
    {
        CharacterInfo characterInfo = characterData.PrefabCharacterInfo;
        int reinforcementLevel = characterData.part_levels[0];

        AssistStatus baseStatus = new AssistStatus();
        ReinforcementStatus reinforcementAssistStatus = new ReinforcementStatus();
        AssistStatus finalBaseStatus = new AssistStatus();

        StateCalculator.ResolveBookCharacterStatus( characterInfo, characterData.star_level,
                                                    characterData.char_level,
                                                    characterData.sub_state_level,
                                                    reinforcementLevel,
                                                    baseStatus,
                                                    reinforcementAssistStatus,
                                                    finalBaseStatus );

        // final Hp(required)
        string hpStr = string.Format( PlusStateNumberFormatText,
                                      StateCalculator.StateToIntDisplay(
                                          baseStatus.Hp ),
                                      StateCalculator.StateToIntDisplay(
                                          baseStatus.Hp * reinforcementAssistStatus.Ratio_Hp ) );
        // final Pw
        string pwStr = string.Format( PlusStateNumberFormatText,
                                       StateCalculator.StateToIntDisplay(
                                           baseStatus.Pw ),
                                       StateCalculator.StateToIntDisplay(
                                           baseStatus.Pw * reinforcementAssistStatus.Ratio_Pw ) );

        // 속도는 강화가 적용되지 않음.
        string speedStr = StateCalculator.StateToIntDisplay(
                              baseStatus.Speed ).ToString();
        // Critical is converted with StateToPercentDisplay and gets a "%" appended.
        string criticalStr = StateCalculator.StateToPercentDisplay(
                                 baseStatus.Cri ).ToString() + "%";
        string physicalDefenseStr = StateCalculator.StateToIntDisplay(
                                        baseStatus.Pd ).ToString();
        string magicalDefenseStr = StateCalculator.StateToIntDisplay(
                                       baseStatus.Md ).ToString();

        // If the panel root is missing, the exp bar, stars and buttons below are not updated
        // either.
        Transform characterInfoRoot =
            transform.Find( "CharacterLevelInfo" );
        if ( null == characterInfoRoot )
        {
            return;
        }

        // 시작하자 마자 만렙.
        int maxCharacterLevel =
            StateCalculator.GetMaxCharacterLevel( characterData.star_level );
        int maxReinforcementLevel =
            Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel(
                characterData.star_level );

        // Both sides of LevelText use the star's max level, and the exp text is fixed at 100%,
        // since the preview is always at max level.
        TextMeshSetter.SetText( characterInfoRoot, "LevelText",
                                "Lv " + maxCharacterLevel + "/" + maxCharacterLevel );
        GameObjectActiveSetter.SetActiveOneChildren( characterInfoRoot,
            "ClassLabel/" + characterInfo.ClassType, true );
        TextMeshSetter.SetText( characterInfoRoot, "NameText",
                                characterData.FindCharacterFullName() );

        TextMeshSetter.SetText( characterInfoRoot, "HpText", hpStr );
        TextMeshSetter.SetText( characterInfoRoot, "PwText", pwStr );
        TextMeshSetter.SetText( characterInfoRoot, "SpeedText", speedStr );
        TextMeshSetter.SetText( characterInfoRoot, "CriticalText", criticalStr );
        TextMeshSetter.SetText( characterInfoRoot, "PhysicalDefenseText",
                                physicalDefenseStr );
        TextMeshSetter.SetText( characterInfoRoot, "MagicalDefenseText", magicalDefenseStr );
        TextMeshSetter.SetText( transform, "CharacterExp/ExpText", "100%" );

        Transform expBarTransform = transform.Find( "CharacterExp/ExpBar" );
        if ( null != expBarTransform )
        {
            // The first refresh records the bar's original x scale; later refreshes reset the bar
            // to that width.
            if ( 0.0f == StartingScale_ExpBar )
            {
                StartingScale_ExpBar = expBarTransform.localScale.x;
            }

            Vector3 newExpBarScale = new Vector3( StartingScale_ExpBar, 1.0f, 1.0f );
            newExpBarScale.x *= 1.0f;
            expBarTransform.localScale = newExpBarScale;
        }

        // 별을 켬.
        for ( int i = 0; i < 6; ++i )
        {
            // Only the icon matching the star level is active; star 4 shows Star4 and hides the
            // other five. Star levels outside 1 to 6 light none.
            GameObjectActiveSetter.SetActive(
                transform, "CharacterLevelInfo/Stars/Star" + (i + 1),
                ( (i + 1) == characterData.star_level ) );
        }

        // Each arrow is enabled only when a step in that direction is valid. The star must exist
        // in the prefab's list, and reinforcement must stay within 0 and the cap.
        GuiButtonSetter.SetButtonEnable( transform, "StarLevel/DownButton",
            HasStarLevel( characterData, characterData.star_level - 1 ) );
        GuiButtonSetter.SetButtonEnable( transform, "StarLevel/UpButton",
            HasStarLevel( characterData, characterData.star_level + 1 ) );
        GuiButtonSetter.SetButtonEnable( transform, "Reinforcement/DownButton",
            HasReinforcementLevel( characterData, characterData.part_levels[0] - 1 ) );
        GuiButtonSetter.SetButtonEnable( transform, "Reinforcement/UpButton",
            HasReinforcementLevel( characterData, characterData.part_levels[0] + 1 ) );

        // Shows part 0's level over the cap, e.g. "3/5".
        TextMeshSetter.SetText( transform, "Reinforcement/NumberText",
                                characterData.part_levels[0].ToString() + "/" +
                                maxReinforcementLevel );

        GameObjectActiveSetter.SetActiveOneChildren( characterInfoRoot,
            "CharacterClass/" + characterInfo.ClassType, true );
    }

    /// <summary>
    /// Spawns the avatar once. The anchor is raised by half the controller height minus its center
    /// y, times the anchor's y scale, plus CharacterPlusY; the avatar is then attached under it and
    /// looped in Idle. Example: height 2, center y 0.5, y scale 1 and plus 0.2 give 1 − 0.5 + 0.2 =
    /// 0.7.
    /// </summary>
    private void SpawnCharacter( string characterInfoName )
    {
        if ( null == AvatarObject )
        {
            int killCount;
            AvatarObject =
                GuiCharacterSpawner.SpawnCharacterAvatar( characterInfoName, BookCharacter.star_level,
                                                          string.Empty, 1,
                                                          string.Empty, "GuiSprite",
                                                          out killCount );
            CharacterController characterController =
                AvatarObject.GetComponent<CharacterController>();
            float deltaYForBallancing = (characterController.height * 0.5f) - characterController.center.y;

            Vector3 characterPosition = CharacterPosition.transform.position;
            characterPosition.y += (deltaYForBallancing * CharacterPosition.transform.localScale.y) + CharacterPlusY;
            CharacterPosition.transform.position = characterPosition;

            if ( null != AvatarObject )
            {
                GuiCharacterSpawner.PlayAvatarAnimation( AvatarObject, "Idle", WrapMode.Loop );
            }

            if ( null != CharacterPosition && null != AvatarObject )
            {
                LocalTransformData.AttachKeepingLocal( AvatarObject.transform,
                                                       CharacterPosition.transform );
            }
        }
    }

    private void SetMeshText( string path, string text )
    {
        TextMeshSetter.SetText( transform, path, text );
    }

    private void SetMeshText( string path, MultiLanguage.ProperLangText properLangText )
    {
        TextMeshSetter.SetText( transform, path, properLangText );
    }

    public void DestroyAllDialogObjects()
    {
    }

    public void OnDialogButton( DialogBase dialog, GuiButton guiButton, bool buttonDown )
    {
        // Only releases close the dialog; press events are ignored.
        if ( true == buttonDown )
        {
            return;
        }

        dialog.CloseDilaog();
    }

    protected override void OnBackwardRefreshMenu()
    {
        // Coming back from a sub menu redraws wealth and character info but not the skill panel.
        RefreshCharacterWealthInfo();
        RefreshCharacterInfoUi();
    }

    /// <summary>
    /// Builds the preview character from defaults. The id is looked up from the name, and
    /// ExtendClientRedundantFields runs before PrefabCharacterInfo is read. star_level is first set
    /// to the prefab's minimum and then overwritten with starLevel, and both levels take
    /// starLevel's max. Scale and plusY are kept for SpawnCharacter, so this must run before Start.
    /// </summary>
    public void SetCharacterInfoName( string characterInfoName, float scale, float plusY, int starLevel )
    {
        BookCharacter = new DbCharacterInfo();
        BookCharacter.InitAsDefault();
        BookCharacter.character_info_id = Rules.GetRules().characters_ids.FindCharacterInfoId( characterInfoName );
        BookCharacter.ExtendClientRedundantFields();
        int maxStarLevel;
        BookCharacter.PrefabCharacterInfo.GetMinMaxStarLevel(
            out BookCharacter.star_level, out maxStarLevel );
        BookCharacter.char_level = StateCalculator.GetMaxCharacterLevel(
            starLevel );
        BookCharacter.star_level = starLevel;
        BookCharacter.sub_state_level = BookCharacter.char_level;

        if ( null != CharacterPosition )
        {
            CharacterPosition.transform.localScale = Vector3.one * scale;
        }
        CharacterPlusY = plusY;
    }

    private bool HasStarLevel( DbCharacterInfo characterData, int starLevel )
    {
        // A star level is valid only when it is positive and listed in the prefab's StarLevels. A
        // missing StatusInfo or missing list counts as invalid.
        if ( starLevel <= 0 )
        {
            return false;
        }
        if ( null == characterData.PrefabCharacterInfo.StatusInfo )
        {
            return false;
        }
        if ( null == characterData.PrefabCharacterInfo.StatusInfo.StarLevels )
        {
            return false;
        }

        int findIndex = characterData.PrefabCharacterInfo.StatusInfo.StarLevels.FindIndex(
            delegate( StarLevelStatus x )
            {
                return ( x.StarLevel == starLevel );
            } );
        return ( findIndex != -1 );
    }

    private bool HasReinforcementLevel( DbCharacterInfo characterData,
                                        int reinforcementLevel )
    {
        // The valid range is 0 through the rules' cap for the current star, inclusive. With a cap
        // of 5, levels 0 to 5 pass, while 6 and -1 fail.
        if ( reinforcementLevel < 0 )
        {
            return false;
        }

        int maxReinforcementLevel =
            Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel( characterData.star_level );
        if ( reinforcementLevel <= maxReinforcementLevel )
        {
            return true;
        }

        return false;
    }

    private void ClampReinforcementLevel( DbCharacterInfo characterData )
    {
        // Only part 0 is compared with the cap; when it is over, parts 0 and 1 are both set to the
        // cap.
        int maxReinforcementLevel =
            Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel( characterData.star_level );
        if ( maxReinforcementLevel < characterData.part_levels[0] )
        {
            for ( int i = 0; i < 2; ++i )
            {
                characterData.part_levels[i] = maxReinforcementLevel;
            }
        }
    }

    // 해당 캐릭터의 모든 파츠의 강화 레벨을 감소시킨다.
    private void DecReinforcementLevel( DbCharacterInfo characterData )
    {
        // Callers check the target level with HasReinforcementLevel first; this only steps parts 0
        // and 1 down by one.
        for ( int i = 0; i < 2; ++i )
        {
            characterData.part_levels[i]--;
        }
    }

    // 해당 캐릭터의 모든 파츠의 강화 레벨을 증가시킨다.
    private void IncReinforcementLevel( DbCharacterInfo characterData )
    {
        // Steps parts 0 and 1 up by one each, after OnButtonUp has checked the target with
        // HasReinforcementLevel.
        for ( int i = 0; i < 2; ++i )
        {
            characterData.part_levels[i]++;
        }
    }

    private void SpawnCharacterDetailDialog()
    {
        // Builds the detail dialog from a child prefab under Prepabs, attaches a head icon, and
        // fills the name, job, origin and description from the CharactersScenario entry named
        // after the character. Each missing piece stops it early, leaving the dialog open with
        // whatever was filled so far.
        GameObject prefabGameObject =
            TransformUtil.GetGameObject( this.transform, "Prepabs/CharacterDetailDialog" );
        if ( null == prefabGameObject )
        {
            return;
        }

        DialogBase dialog =
            DialogBase.SpawnDialog( prefabGameObject, OnDialogButton, gameObject );
        if ( null == dialog )
        {
            return;
        }
        GameObject charactersScenarioGO =
            ManualFactory.GetFactory().FindPrefab( "CharactersScenario" );
        if ( null == charactersScenarioGO )
        {
            return;
        }

        // char_icon_slot에 아이콘 오브젝트 부착.
        GameObject characterIconObject =
            GuiCharacterSpawner.SpawnCharacterHeadIcon( BookCharacter.CharacterInfoName,
                                                        BookCharacter.star_level );
        if ( null == characterIconObject )
        {
            return;
        }
        LocalTransformData.AttachKeepingLocal(
            characterIconObject.transform,
            TransformUtil.GetTransform( dialog.transform, "CharacterInfo/CharacterIconSlot" ) );
        LayerUtil.SetDescendantSortingLayer( characterIconObject.transform,"DialogSprite");

        // 캐릭터 정보를 찾음.
        MultiLangText multiLangText =
            TransformUtil.GetComponent<MultiLangText>( charactersScenarioGO.transform,
                                                       BookCharacter.CharacterInfoName );
        if ( null == multiLangText )
        {
            return;
        }

        // Job, Desc, From

        // Job
        MultiLanguage.ProperLangText job =
            MultiLanguage.KeyToText( multiLangText.gameObject, "Job" );
        // 'Job: %s'
        string characterJobFormat =
            MultiLanguage.KeyToPlainText(
                TransformUtil.GetGameObject( dialog.transform, "JobText" ), "Job" );
        // The JobText object's own Job key supplies the format, and the character's Job text fills
        // its placeholder.
        job.Text = string.Format( characterJobFormat, job.Text );

        // From
        MultiLanguage.ProperLangText from =
            MultiLanguage.KeyToText( multiLangText.gameObject, "From" );
        string characterFromFormat =
            MultiLanguage.KeyToPlainText(
                TransformUtil.GetGameObject( dialog.transform, "FromText" ), "From" );
        // The origin text is built the same way, from the FromText format and the character's From
        // entry.
        from.Text = string.Format( characterFromFormat, from.Text );

        // set texts
        TextMeshSetter.SetText( dialog.transform, "CharacterNameText",
                                BookCharacter.PrefabCharacterInfo.FindCharacterFullName( BookCharacter.star_level ) );
        TextMeshSetter.SetText( dialog.transform, "JobText", job );
        TextMeshSetter.SetText( dialog.transform, "FromText", from );
        TextMeshSetter.SetText( dialog.transform, "DescText",
                                MultiLanguage.KeyToText( multiLangText.gameObject, "Desc" ) );
    }
}
