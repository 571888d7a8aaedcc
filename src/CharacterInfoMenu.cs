/*
 * Shows one character of a chosen user (stats, experience, skills, equipped weapon and soulstones,
 * per-part reinforcement levels) and drives the reinforcement and star-upgrade requests to the
 * game server. A caller must set DisplayUserData and SelectedCharacterId before Start, because
 * every refresh re-reads the character through GetCurrentCharacterData, which reads
 * DisplayUserData without a null check. Button input is polled each frame and routed from OnButton
 * to OnButtonUp, and every spawned dialog is wired back to OnDialogButton. Reinforcement runs
 * confirm dialog, then OnReinforcementOkButton posts, then the roll callback replaces the item
 * list and OnReceivedReinforcementRollResult applies the level and refreshes. A star upgrade
 * checks levels, confirms, checks honor, posts, and its callback swaps in the server's character
 * entry and shows the before/after dialog.
 */
using UnityEngine;
using System;

public class CharacterInfoMenu : MainMenuBase
{
    public GameObject CharacterReinforcementMenuPrefab;
    /// <summary>
    /// Handed to MainMenu.GoMainMenuBaseDirect, and the returned menu is cast to EquipmentMenu, so
    /// this prefab must carry that component or the cast throws InvalidCastException;
    /// SkillMenuButtonPrefab below is cast to SkillMenu the same way.
    /// </summary>
    public GameObject EquipmentMenuPrefab;
    public GameObject SkillMenuButtonPrefab;

    /// <summary>
    /// Uniform local scale given to both avatars in the upgrade result dialog; the upgrade confirm
    /// dialog always uses 1.0 instead.
    /// </summary>
    public float UpgradeCharacterAvatarScale = 1f;

    /// <summary>
    /// Parent for the main avatar; when null the avatar is still spawned but left unattached to
    /// this menu.
    /// </summary>
    public GameObject CharacterPosition;
    /// <summary>
    /// When any of these three dialog prefabs is null, its spawn method returns null and the button
    /// press produces no dialog.
    /// </summary>
    public GameObject Dialog_ConfirmReinforcementPrefab;
    public GameObject Dialog_NotEnoughGoldForReinforcementPrefab;
    public GameObject ReinforcementResultDialogPrefab;

    /// <summary>
    /// Composite format string filled with two values by RefreshCharacterLevelInfoUi: {0} is the
    /// base stat and {1} is the bonus on top of it.
    /// </summary>
    public string PlusStateNumberFormatText;
    public string PlusStateStringFormatText;

    /// <summary>
    /// Key passed to FindCharacter on each lookup; set through SetSelectedCharacterId before Start,
    /// and also handed on to the equipment, skill and result dialogs.
    /// </summary>
    UInt64 SelectedCharacterId;

    /// <summary>
    /// The single avatar this menu shows; SpawnCharacter destroys the previous one before storing a
    /// new one, so at most one exists at a time.
    /// </summary>
    GameObject AvatarObject = null;
    /// <summary>
    /// Width of the experience bar captured on the first refresh (0 means not captured yet), so
    /// later refreshes scale from the original width instead of compounding: width 2 at ratio 0.5
    /// gives 1, and a later ratio 0.75 gives 1.5, not 0.75.
    /// </summary>
    float StartingScale_ExpBar;

    /// <summary>
    /// User whose character is displayed, which may not be the local player; IsMe on it decides
    /// which buttons are enabled.
    /// </summary>
    UserData DisplayUserData = null;

    public override void Start()
    {
        // Base setup runs first so the menu is initialised before the UI refreshes below read from
        // it.
        base.Start();

        // refresh userdata
        GameInfo.RefreshLocalUserDataOnEnter();

        RefreshCharacterWealthInfo();
        RefreshCharacterInfoUi();
        RefreshSkillInfoUi();
        RefreshEquipInfoUi();
        // Top bar and button enabling come last, after the character data has been shown.
        SpawnSubMenuTopBar();
        InitButtonActive();
    }

    void Update()
    {
        // Input is polled every frame rather than delivered by events; the bool result is ignored
        // here.
        CheckMenuUiInput();
    }

    void LateUpdate()
    {
        // LateUpdate runs after every Update in the frame, so avatars and icons spawned by button
        // handlers in this frame are included in the sort.
        LevelManager.SortAllRenderers();
    }

    bool CheckMenuUiInput()
    {
        // Matches buttons tagged "MenuButton" and calls OnButton for them; the return value only
        // reports what GuiManager found.
        bool returnValue = GuiManager.CheckGuiInput("MenuButton", OnButton);
        return returnValue;
    }

    public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
    {
        // Only the release acts; the press is ignored so a button fires once per click.
        if (buttonDown == false)
        {
            OnButtonUp(guiButton);
        }
    }

    // enum REINFORCEMENT_PART_TYPE
    static REINFORCEMENT_PART_TYPE StringToPartType(string partTypeString)
    {
        // Linear scan comparing each enum member's name with the string, exact and case-sensitive;
        // button ids such as "PART_POWER" from OnButtonUp are expected to equal member names. No
        // match returns PART_MAX, a value past every real part.
        for (int partType = 0; partType < (int)REINFORCEMENT_PART_TYPE.PART_MAX; partType++)
        {
            var realPartType = (REINFORCEMENT_PART_TYPE)partType;
            if (partTypeString == realPartType.ToString())
            {
                return realPartType;
            }
        }

        return REINFORCEMENT_PART_TYPE.PART_MAX;
    }

    bool IsFullReinforcement(REINFORCEMENT_PART_TYPE partType)
    {
        var maxLevel = GetReinforcementMaxLevel();
        var currentReinforcementLevel = FindReinforcementLevel(partType);

        if (maxLevel <= currentReinforcementLevel)
        {
            return true;
        }

        return false;
    }

    bool IsFullUpgraded()
    {
        // Requires the current character to exist. A character counts as fully upgraded when the
        // rules hold no upgrade data for the next star: at star 5 with no entry for star 6 this
        // returns true.
        var characterData = GetCurrentCharacterData();
        var starData = Rules.GetRules().characters_upgrade.GetStarLevelUpgradeData(characterData.star_level+1);
        if( starData == null)
        {
            return true;
        }
        return false;           
    }

    int FindReinforcementLevel(REINFORCEMENT_PART_TYPE partType)
    {
        var characterData = GetCurrentCharacterData();
        if (characterData == null)
        {
            return 0;
        }
        
        int level = characterData.part_levels[(int)partType];
        return level;
    }

    int GetReinforcementMaxLevel()
    {
        // Returns -1 when the character is missing, otherwise the cap the rules set for the
        // character's current star level, so the cap rises with stars.
        var characterData = GetCurrentCharacterData();
        if (characterData == null)
        {
            return -1;
        }

        int maxLevel = Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel(characterData.star_level);
        return maxLevel;
    }

    public void OnButtonUp(GuiButton button)
    {
        CDebug.Log("on button up " + button.ButtonId);
        string buttonId = button.ButtonId;
        // Exact string comparison against each known id; the first match wins.
        string[] words = buttonId.Split('.');

        // The two part buttons use enum member names as their ids so the same string converts to a
        // part type later. The gold check happens first, so the confirm dialog appears only when
        // owned gold covers the next level's cost.
        if (buttonId == "PART_POWER")
        {
            if (HasGoldToReinforce(buttonId) == true)
            {
                SpawnDialog_ConfirmReinforcement(buttonId);
            }
            else
            {
                SpawnDialog_NotEnoughGoldForReinforcement();
            }
        }
        else if (buttonId == "PART_HEALTH")
        {
            if (HasGoldToReinforce(buttonId) == true)
            {
                SpawnDialog_ConfirmReinforcement(buttonId);
            }
            else
            {
                SpawnDialog_NotEnoughGoldForReinforcement();
            }
        }
        else if (buttonId == "UpgradeCharacterButton")
        {
            // Upgrade, equipment and skill buttons each run their own handler, which does its own
            // ownership and level checks.
            OnUpgradeCharacterButton();
        }
        else if (buttonId == "EquipmentMenuButton")
        {
            OnEquipmentMenuButton();
        }
        else if (buttonId == "SkillMenuButton")
        {
            OnSkillMenuButton();
        }
        else
        {
            // Any id not handled here, such as shared top-bar buttons, goes to the base menu.
            base.OnButtonUp(button);
        }
    }

    /// <summary>
    /// Rebuilds the avatar, the stats block, the star-upgrade button and the per-part reinforcement
    /// levels and prices; nothing changes when GameInfo or the character is missing.
    /// </summary>
    public void RefreshCharacterInfoUi()
    {
        var gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null)
        {
            return;
        }

        var characterData = GetCurrentCharacterData();
        if (characterData == null)
        {
            return;
        }
        
        // The avatar is rebuilt on every call, so a star or weapon change shows without extra
        // work.
        SpawnCharacter(DisplayUserData, characterData);

        RefreshCharacterLevelInfoUi(characterData);

        RefreshUpgradeStarButtonUi();

        // Levels are drawn before prices; the two are independent and both read the same
        // part_levels array.
        UpdateReinforcementLevelUi();
        UpdateReinforcementGoldUi();
    }

    void RefreshUpgradeStarButtonUi()
    {
        // The node is optional; menus built without it skip this refresh.
        Transform upgradeStarButtonTransform = transform.Find("UpgradeStarButton");
        if (upgradeStarButtonTransform == null)
        {
            return;
        }

        DbCharacterInfo characterData = GetCurrentCharacterData();
        if (characterData == null)
        {
            return;
        }

        // The button shows only when both the character level and reinforcement report full;
        // either one short hides it.
        bool isFullCharacterLevel = characterData.IsFullCharacterLevel();
        bool isFullReinforcement = characterData.IsFullReinforcement();
        if ((isFullCharacterLevel == true)
         && (isFullReinforcement == true))
        {
            GameObjectActiveSetter.SetActive(upgradeStarButtonTransform, true);
        }
        else
        {
            GameObjectActiveSetter.SetActive(upgradeStarButtonTransform, false);
        }
    }

    void RefreshCharacterDescriptorUi(string baseNode, string characterInfoName)
    {
        var characterFactory = CharacterFactory.GetFactory();
        if (characterFactory == null)
        {
            return;
        }

        var characterInfo = characterFactory.FindCharacterInfo(characterInfoName);
        if (characterInfo == null)
        {
            return;
        }

        SetMeshText(baseNode + "DescText", characterInfo.DescriptionText);
    }

    int ToPercent(float ratio)
    {
        int displayValue = (int)(ratio * 100 + 0.5f);
        return displayValue;        
    }

    void RefreshCharacterLevelInfoUi(DbCharacterInfo characterData)
    {
        // Template info for this character, used below for the class label.
        var characterInfo = characterData.PrefabCharacterInfo;

        // Five empty status objects are filled by ResolveCharacterStatus; only the base and the
        // combined plusAssistStatus are read here, and each bonus is shown as combined minus base.
        AssistStatus baseCharacterStatus = new AssistStatus();
        var reinforceLevels = new ReinforcementStatus();
        var itemStatus = new AssistStatus();
        var skillStatus = new AssistStatus();
        var plusAssistStatus = new AssistStatus();

        StateCalculator.ResolveCharacterStatus(DisplayUserData, characterData, 1f, 1f,
            baseCharacterStatus,
            reinforceLevels,
            itemStatus,
            skillStatus,
            plusAssistStatus);

        // With base Hp 120 and combined Hp 150 the format receives 120 and 30. Critical below uses
        // percent conversion and appends "%", all other stats use whole-number display.
        string hp = string.Format(PlusStateNumberFormatText, StateCalculator.StateToIntDisplay(baseCharacterStatus.Hp), StateCalculator.StateToIntDisplay(plusAssistStatus.Hp - baseCharacterStatus.Hp));
        string pw = string.Format(PlusStateNumberFormatText, StateCalculator.StateToIntDisplay(baseCharacterStatus.Pw), StateCalculator.StateToIntDisplay(plusAssistStatus.Pw - baseCharacterStatus.Pw));
        string speed = string.Format(PlusStateNumberFormatText, StateCalculator.StateToIntDisplay(baseCharacterStatus.Speed), StateCalculator.StateToIntDisplay(plusAssistStatus.Speed - baseCharacterStatus.Speed));
        string critical = string.Format(PlusStateNumberFormatText, StateCalculator.StateToPercentDisplay(baseCharacterStatus.Cri), StateCalculator.StateToPercentDisplay(plusAssistStatus.Cri - baseCharacterStatus.Cri)) + "%";
        string physicalDefense = string.Format(PlusStateNumberFormatText, StateCalculator.StateToIntDisplay(baseCharacterStatus.Pd), StateCalculator.StateToIntDisplay(plusAssistStatus.Pd - baseCharacterStatus.Pd));
        string magicalDefense = string.Format(PlusStateNumberFormatText, StateCalculator.StateToIntDisplay(baseCharacterStatus.Md), StateCalculator.StateToIntDisplay(plusAssistStatus.Md - baseCharacterStatus.Md));
        string physicalPenetrate = string.Format(PlusStateNumberFormatText, StateCalculator.StateToIntDisplay(baseCharacterStatus.Pdp), StateCalculator.StateToIntDisplay(plusAssistStatus.Pdp - baseCharacterStatus.Pdp));
        string magicalPenetrate = string.Format(PlusStateNumberFormatText, StateCalculator.StateToIntDisplay(baseCharacterStatus.Mdp), StateCalculator.StateToIntDisplay(plusAssistStatus.Mdp - baseCharacterStatus.Mdp));

        // The texts are formatted before this lookup, but without the CharacterLevelInfo node the
        // method returns and leaves the experience bar, representative marker and stars untouched.
        Transform characterLevelInfoTransform = transform.Find("CharacterLevelInfo");
        if (characterLevelInfoTransform == null)
        {
            return;
        }

        int maxCharacterLevel = StateCalculator.GetMaxCharacterLevel(characterData.star_level);
        // Shows current level against the cap for the star level, for example "Lv 12/30".
        TextMeshSetter.SetText(characterLevelInfoTransform, "LevelText", "Lv " + characterData.char_level + "/" + maxCharacterLevel);
        TextMeshSetter.SetText(characterLevelInfoTransform, "NameText", characterData.FindCharacterFullName());
        TextMeshSetter.SetText(characterLevelInfoTransform, "HpText", hp);
        TextMeshSetter.SetText(characterLevelInfoTransform, "PwText", pw);
        TextMeshSetter.SetText(characterLevelInfoTransform, "SpeedText", speed);
        TextMeshSetter.SetText(characterLevelInfoTransform, "CriticalText", critical);
        TextMeshSetter.SetText(characterLevelInfoTransform, "PhysicalDefenseText", physicalDefense);
        TextMeshSetter.SetText(characterLevelInfoTransform, "MagicalDefenseText", magicalDefense);
        TextMeshSetter.SetText(characterLevelInfoTransform, "PhysicalPenetrateText", physicalPenetrate);
        TextMeshSetter.SetText(characterLevelInfoTransform, "MagicalPenetrateText", magicalPenetrate);

        float realRatio = 0;
        // Only the out ratio is used: progress within the current level derived from accumulated
        // experience. The percent text truncates, so 0.996 reads 99%.
        Rules.GetRules().experiences_char_exps.FindExperienceCharacterLevel(characterData.char_acc_exp, out realRatio);
        int displayRatio = (int)(realRatio * 100f);
        // At the level cap, experience past the cap would otherwise show a partial bar, so both
        // text and bar are forced to full.
        if (Character.IsFullCharacterLevel(characterData.star_level, characterData.char_level) == true)
        {
            displayRatio = 100;
            realRatio = 1.0f;
        }

        TextMeshSetter.SetText(transform, "CharacterExp/ExpText", displayRatio.ToString() + "%");
        Transform expBarTransform = transform.Find("CharacterExp/ExpBar");
        if (expBarTransform != null)
        {
            // Captured only while still 0, so the original prefab width is remembered across
            // refreshes.
            if (StartingScale_ExpBar == 0)
            {
                StartingScale_ExpBar = expBarTransform.localScale.x;
            }
            // Only x is scaled; y and z are set to 1.
            Vector3 newScale = new Vector3(StartingScale_ExpBar, 1f, 1f);
            newScale.x = newScale.x * realRatio;
            expBarTransform.localScale = newScale;
        }


        // The marker is on only when this character's id equals the displayed user's
        // user_character_id.
        GameObjectActiveSetter.SetActive(characterLevelInfoTransform, "RepresentativeCharacter", (characterData.character_id == DisplayUserData.DbUserInfo.user_character_id));
        // Passes the class type's name as the child to activate under ClassLabel, so each class
        // needs a child named exactly after its enum value.
        GameObjectActiveSetter.SetActiveOneChildren(characterLevelInfoTransform, "ClassLabel/" + characterInfo.ClassType.ToString(), true);

        var starsTransform = transform.Find("CharacterLevelInfo/Stars");
        if (starsTransform != null)
        {
            // Only the child named "Star" plus the star level stays active: star 3 keeps Star3 on
            // and turns every other child off, and a level with no matching child turns them all
            // off.
            foreach (Transform eachStar in starsTransform)
            {
                GameObjectActiveSetter.SetActive(eachStar, (eachStar.name == ("Star" + characterData.star_level)));
            }
        }
    }

    void RefreshFullReinforcementUi()
    {
        Transform nextTransform = transform.Find("ReinforcementGroup/Next");
        if (nextTransform != null)
        {
            nextTransform.gameObject.SetActive(false);
        }

        Transform FullTransform = transform.Find("ReinforcementGroup/Full");
        if (FullTransform != null)
        {
            FullTransform.gameObject.SetActive(true);
        }

        Transform reinforcementButtonTransform = transform.Find("ReinforcementGroup/ReinforcementButton");
        if (reinforcementButtonTransform != null)
        {
            reinforcementButtonTransform.gameObject.SetActive(false);
        }

        Transform goldTransform = transform.Find("ReinforcementGroup/Gold");
        if (goldTransform != null)
        {
            goldTransform.gameObject.SetActive(false);
        }
    }

    void RefreshReinforcementGoldUi(string baseNode, int gold)
    {
        SetLetterText(baseNode + "GoldText", gold.ToString());
    }

    void RefreshSkillInfoUi()
    {
        // Requires the current character to exist; it is read without a null check.
        UserData userData = DisplayUserData;
        DbCharacterInfo characterData = GetCurrentCharacterData();

        // The main skill is the tree whose attached type is SKILL_ATTACHED_MAIN; without one, or
        // when it does not resolve, the method returns before the socket skill section is
        // refreshed.
        CharacterInfo.SkillTreeData mainSkillTreeData = characterData.PrefabCharacterInfo.SkillTreeList.Find(x => x.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);
        if (mainSkillTreeData == null)
        {
            return;
        }

        SkillTree mainSkillTree = mainSkillTreeData.FindSkillTree();
        if (mainSkillTree == null)
        {
            return;
        }

        string mainSkillDamageType = mainSkillTree.DisplayDamageAttributeType.ToString();
        GameObjectActiveSetter.SetActive(transform, "SkillInfo/MainSkill/DamageAttributeType", true);
        // The damage attribute child is chosen by the enum name of the tree's display damage type.
        GameObjectActiveSetter.SetActiveOneChildren(transform, "SkillInfo/MainSkill/DamageAttributeType/" + mainSkillDamageType, true);
        TextMeshSetter.SetText(transform, "SkillInfo/MainSkill/CharacterSkllLevelText", "Lv " + characterData.main_skill_level.ToString());

        GameObject mainSkillIcon = SkillMenu.SpawnSkillTreeIcon(mainSkillTreeData.SkillTreeName);
        if (mainSkillIcon != null)
        {
            // Named "SkillIcon" so the next refresh finds and destroys it by the path used below.
            mainSkillIcon.name = "SkillIcon";
            LayerUtil.SetDescendantSortingLayer(mainSkillIcon.transform, "Gui");

            // The old icon is removed only when a new one spawned, then the new one is attached,
            // so the slot holds one icon.
            TransformUtil.DetachAndDestroyGameObject(transform, "SkillInfo/MainSkill/SkillIcon/SkillIconSlot/SkillIcon");

            LocalTransformData.AttachKeepingLocal(mainSkillIcon.transform, TransformUtil.GetTransform(transform, "SkillInfo/MainSkill/SkillIcon/SkillIconSlot"));
        }

        // The socket icon is removed on every refresh, before it is known whether a socket skill
        // exists.
        TransformUtil.DetachAndDestroyGameObject(transform, "SkillInfo/SocketSkill/SkillIcon/SkillIconSlot/SkillIcon");
        // An empty socket tree name means no socket skill: its level and damage type are hidden
        // and the slot stays empty.
        if (characterData.SocketSkillTreeName == string.Empty)
        {            
            GameObjectActiveSetter.SetActive(transform, "SkillInfo/SocketSkill/DamageAttributeType", false);
            GameObjectActiveSetter.SetActive(transform, "SkillInfo/SocketSkill/CharacterSkllLevelText", false);
        }
        else
        {
            GameObjectActiveSetter.SetActive(transform, "SkillInfo/SocketSkill/DamageAttributeType", true);
            GameObjectActiveSetter.SetActive(transform, "SkillInfo/SocketSkill/CharacterSkllLevelText", true);

            string socketSkillDamageType = characterData.SocketPrefabSkillTree.DisplayDamageAttributeType.ToString();
            GameObjectActiveSetter.SetActiveOneChildren(transform, "SkillInfo/SocketSkill/DamageAttributeType/" + socketSkillDamageType, true);
            TextMeshSetter.SetText(transform, "SkillInfo/SocketSkill/CharacterSkllLevelText", "Lv " + characterData.socket_skill_level.ToString());

            GameObject socketSkillIcon = SkillMenu.SpawnSkillTreeIcon(characterData.SocketSkillTreeName);
            if (socketSkillIcon != null)
            {
                socketSkillIcon.name = "SkillIcon";
                LayerUtil.SetDescendantSortingLayer(socketSkillIcon.transform, "Gui");

                LocalTransformData.AttachKeepingLocal(socketSkillIcon.transform, TransformUtil.GetTransform(transform, "SkillInfo/SocketSkill/SkillIcon/SkillIconSlot"));
            }
        }
    }

    void RefreshEquipInfoUi()
    {
        UserData userData = DisplayUserData;
        // Requires the current character to exist; weapon and soulstones are looked up in the
        // displayed user's lists, not the local player's.
        DbCharacterInfo characterData = GetCurrentCharacterData();

        // equip weapon
        DbWeapon weaponData = userData.DbWeaponList.FindWeapon(characterData.weapon_id);
        // No equipped weapon hides the star and all soulstone slots and removes the weapon icon,
        // then returns.
        if (weaponData == null)
        {            
            GameObjectActiveSetter.SetActive(transform, "EquipInfo/Weapon/Star", false);
            GameObjectActiveSetter.SetActive(transform, "EquipInfo/Soulstones", false);

            TransformUtil.DetachAndDestroyGameObject(transform, "EquipInfo/Weapon/WeaponIconSlot/WeaponIcon");
            return;
        }

        GameObjectActiveSetter.SetActive(transform, "EquipInfo/Weapon/Star", true);
        GameObjectActiveSetter.SetActive(transform, "EquipInfo/Soulstones", true);

        TextMeshSetter.SetText(transform, "EquipInfo/Weapon/Star/NumberText", weaponData.star_level.ToString());

        // The icon is spawned before the old one is destroyed; the old one is removed even if
        // spawning failed, leaving the slot empty.
        GameObject itemIcon = EquipmentMenu.SpawnItemIcon(weaponData.GetItemNameId(), "SmallBoxIcon");
        TransformUtil.DetachAndDestroyGameObject(transform, "EquipInfo/Weapon/WeaponIconSlot/WeaponIcon");
        if (itemIcon != null)
        {
            itemIcon.name = "WeaponIcon";
            LocalTransformData.AttachKeepingLocal(itemIcon.transform, TransformUtil.GetTransform(transform, "EquipInfo/Weapon/WeaponIconSlot"));
            LayerUtil.SetDescendantSortingLayer(itemIcon.transform, "Gui");
        }

        // The number of usable sockets depends on the weapon's star level; the loop still visits
        // every entry in sockets.
        int socketCount = Rules.GetRules().weapons_weapon_options.GetSocketCount(weaponData.star_level);
        // For socketCount 2 and three socket entries, Soulstone0 and Soulstone1 are shown and
        // Soulstone2 is hidden. A slot node that does not exist is skipped.
        for (int idx = 0; idx < weaponData.sockets.Length; ++idx)
        {            
            Transform soulstoneTransform = TransformUtil.GetTransform(transform, "EquipInfo/Soulstones/Soulstone" + idx);
            if (soulstoneTransform == null)
            {
                continue;
            }

            if(socketCount <= idx)
            {                
                GameObjectActiveSetter.SetActive(soulstoneTransform, false);                
            }
            else
            {
                GameObjectActiveSetter.SetActive(soulstoneTransform, true);

                UInt64 soulstoneId = weaponData.sockets[idx];
                // An id of 0 is an empty socket: the slot stays visible but its star badge is
                // hidden.
                if (soulstoneId == 0)
                {                    
                    GameObjectActiveSetter.SetActive(soulstoneTransform, "Star", false);
                }
                else
                {
                    DbSoulstone soulstoneData = userData.DbSoulstoneList.FindSoulstone(soulstoneId);
                    // A soulstone missing from the user's list is logged and the slot keeps
                    // whatever it showed before.
                    if (soulstoneData == null)
                    {
                        CDebug.Log("has no socket soulstone id: " + soulstoneId + " on weapon id: " + weaponData.weapon_id);
                        continue;
                    }
                    GameObjectActiveSetter.SetActive(soulstoneTransform, "Star", true);
                    TextMeshSetter.SetText(soulstoneTransform, "Star/NumberText", soulstoneData.star_level.ToString());

                    GameObject soulstoneIcon = EquipmentMenu.SpawnScaledSoulstoneIcons(soulstoneData);
                    // Old icon destroyed before the new one is attached, keeping one icon per
                    // slot.
                    TransformUtil.DetachAndDestroyGameObject(soulstoneTransform, "SoulstoneIconSlot/SoulstoneIcon");
                    if (soulstoneIcon != null)
                    {
                        soulstoneIcon.name = "SoulstoneIcon";
                        LocalTransformData.AttachKeepingLocal(soulstoneIcon.transform, TransformUtil.GetTransform(soulstoneTransform, "SoulstoneIconSlot"));
                        LayerUtil.SetDescendantSortingLayer(soulstoneIcon.transform, "Gui");
                    }                   
                }
            }
        }        
    }

    void SetMeshText(string path, string text)
    {
        TextMeshSetter.SetText(transform, path, text);
    }

    void SetMeshText(string path, MultiLanguage.ProperLangText properLangText)
    {
        TextMeshSetter.SetText(transform, path, properLangText);
    }

    void SetLetterText(string path, string text)
    {
        var letter = transform.Find(path);
        if (letter == null)
        {
            return;
        }

        GuiLetterText guiText = letter.GetComponent<GuiLetterText>();
        if (guiText == null)
            return;

        guiText.SetText(text);
    }

    public void DestroyAllDialogObjects()
    {
        // Only the main avatar is destroyed; the field is cleared so SpawnCharacter will not try
        // to destroy it again.
        if (AvatarObject != null)
        {
            Destroy(AvatarObject);
            AvatarObject = null;
        }
    }

    public void SetSelectedCharacterId(UInt64 selectedCharacterId)
    {
        // Does not refresh the UI; callers set it before Start, or call a refresh afterwards.
        SelectedCharacterId = selectedCharacterId;
    }

    DbCharacterInfo GetCurrentCharacterData()
    {
        // Looked up on each call, so it always reflects the current list, including entries
        // replaced after an upgrade; returns whatever FindCharacter gives for an unknown id.
        var characterData = DisplayUserData.DbCharacterInfoList.FindCharacter(SelectedCharacterId);
        return characterData;
    }

    void UpdateReinforcementLevelUi()
    {
        // A local constant true used only in the comparison below.
        bool trueValue = true;
        DbCharacterInfo characterData = GetCurrentCharacterData();
        if (characterData == null)
        {
            return;
        }

        int maxLevel = Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel(characterData.star_level);
        bool isMe = IsMe();
        // Requires the current character to exist; IsFullUpgraded reads it without a null check.
        bool isFullUpgraded = IsFullUpgraded();

        // Enabled only when the local player owns the character and rules hold data for the next
        // star.
        GuiButtonSetter.SetButtonEnable(transform, "UpgradeCharacterButton", (isFullUpgraded == false) && (isMe == trueValue));

        // Every part from 0 up to PART_MAX is drawn under a node named after the part's enum
        // value, for example "ReinforcementInfo/PART_POWER".
        for (int partTypeIndex = 0; partTypeIndex < (int)REINFORCEMENT_PART_TYPE.PART_MAX; ++partTypeIndex)
        {
            REINFORCEMENT_PART_TYPE reinforcementType = (REINFORCEMENT_PART_TYPE)partTypeIndex;
            string nodePath = "ReinforcementInfo/" + reinforcementType;
            
            // At or above the cap (level 10 with cap 10) the number is replaced by MaxIcon and the
            // button disabled; below it the number reads "3/10" and the button is enabled only for
            // the owner.
            if (maxLevel <= characterData.part_levels[partTypeIndex])
            {
                GameObjectActiveSetter.SetActive(transform, nodePath + "/LevelNumberText", false);
                GameObjectActiveSetter.SetActive(transform, nodePath + "/MaxIcon", true);
                GuiButtonSetter.SetButtonEnable(transform, nodePath + "/ReinforcementButton", false);
            }
            else
            {                
                GameObjectActiveSetter.SetActive(transform, nodePath + "/LevelNumberText", true);
                GameObjectActiveSetter.SetActive(transform, nodePath + "/MaxIcon", false);
                GuiButtonSetter.SetButtonEnable(transform, nodePath + "/ReinforcementButton", isMe);

                string displayLevel = characterData.part_levels[partTypeIndex].ToString() + "/" + GetReinforcementMaxLevel().ToString();
                TextMeshSetter.SetText(transform, nodePath + "/LevelNumberText", displayLevel);
            }                            
        }        
    }

    int GetReinforcementGold(REINFORCEMENT_PART_TYPE partType, out bool isMaxLevel)
    {
        // Stays false when the character is missing, so callers then see a cost of 0 that is not
        // marked as max.
        isMaxLevel = false;

        var characterData = GetCurrentCharacterData();
        if (characterData == null)
        {
            return 0;
        }
        
        // The price is for the next level: at level 3 with cap 10 this returns the cost of level
        // 4, and at level 10 it returns 0 with isMaxLevel true.
        int nextLevel = characterData.part_levels[(int)partType] + 1;
        int reinforcementMaxLevel = Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel(characterData.star_level);

        if (nextLevel <= reinforcementMaxLevel)
        {
            // Cost is looked up by level alone, so every part shares the same price table.
            rule_characters_reinforcements.ReinfocementInfo reinforcementInfo = Rules.GetRules().characters_reinforcements.GetReinfocementInfo(nextLevel);
            return reinforcementInfo.GoldCost;
        }

        isMaxLevel = true;
        return 0;
    }

    void UpdateReinforcementGoldUi()
    {
        var characterData = GetCurrentCharacterData();
        if (characterData == null)
        {
            return;
        }

        for (int partTypeIndex = 0; partTypeIndex < (int)REINFORCEMENT_PART_TYPE.PART_MAX; ++partTypeIndex)
        {
            REINFORCEMENT_PART_TYPE partType = (REINFORCEMENT_PART_TYPE)partTypeIndex;
            bool isMaxLevel = false;
            int gold = GetReinforcementGold(partType, out isMaxLevel);

            string goldString = string.Empty;

            Transform priceText = transform.Find("ReinforcementInfo/" + partType + "/PriceText");
            Transform goldIcon = transform.Find("ReinforcementInfo/" + partType + "/GoldIcon");
            Transform maxText = transform.Find("ReinforcementInfo/" + partType + "/MaxText");

            // The price text is cleared at max before the visibility toggles below hide it.
            if (isMaxLevel == false)
            {
                TextMeshSetter.SetText(priceText, gold.ToString());
            }
            else
            {
                TextMeshSetter.SetText(priceText, string.Empty);
            }

            // Each node is optional. Price and gold icon show below the cap, MaxText shows at the
            // cap.
            if (goldIcon != null)
            {
                goldIcon.gameObject.SetActive(isMaxLevel == false);
            }
            if (priceText != null)
            {
                priceText.gameObject.SetActive(isMaxLevel == false);
            }
            if (maxText != null)
            {
                maxText.gameObject.SetActive(isMaxLevel == true);
            }
        }        
    }

    public void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
    {
        // Only the release acts; pressing a dialog button does nothing.
        if (buttonDown == true)
        {
            return;
        }

        // Each dialog acts only on OkButton; other buttons and dialog ids not listed here just
        // close the dialog at the end.
        switch (dialog.DialogId)
        {
            case "Dialog_ConfirmReinforcement":
                {
                    if (guiButton.ButtonId == "OkButton")
                    {
                        // Runs before the close below, so the handler can still read the part type
                        // stored on the dialog.
                        OnReinforcementOkButton(dialog);
                    }
                }
                break;
            case "ReinforcementResultDialog":
                {
                    if (guiButton.ButtonId == "OkButton")
                    {
                        // The full refresh of wealth and stats waits for OK on the result dialog;
                        // levels and prices were already redrawn when the result arrived.
                        RefreshCharacterWealthInfo();
                        RefreshCharacterInfoUi();
                    }
                }
                break;
            case "Dialog_UpgradeStarLevel":
                {
                    if (guiButton.ButtonId == "OkButton")
                    {
                        // Both upgrade confirm dialogs lead to the same server request.
                        OnDialog_UpgradeStarLevel();
                    }
                }
                break;
            case "Dialog_UpgradeClass":
                {
                    if (guiButton.ButtonId == "OkButton")
                    {
                        OnDialog_UpgradeClass();
                    }
                }
                break;
        }

        // Every release reaches this line, so any dialog wired to this handler closes after its
        // action.
        dialog.CloseDilaog();
    }

    bool HasGoldToReinforce(string reinforcementType)
    {
        // The string must be a part type's enum name, as passed from OnButtonUp.
        REINFORCEMENT_PART_TYPE partType = StringToPartType(reinforcementType);

        bool isFullReinforcement;
        int gold = GetReinforcementGold(partType, out isFullReinforcement);

        // Compares the next level's cost with the owned count of "Item_Gold": a cost of 500 with
        // 500 owned passes. At the cap the cost is 0, so this returns true.
        int ownedGold = DisplayUserData.DbItemInfoList.GetItemCount("Item_Gold");
        if( gold <= ownedGold )
        {
            return true;
        }

        return false;
    }

    protected override void OnBackwardRefreshMenu()
    {
        // refresh all
        RefreshCharacterWealthInfo();
        RefreshCharacterInfoUi();
        RefreshSkillInfoUi();
        RefreshEquipInfoUi();        
    }

    public void SetDisplayUserData(UserData userData)
    {
        // Stored only; no refresh happens until Start or a later refresh call.
        DisplayUserData = userData;
    }

    bool IsMe()
    {
        // With no displayed user nothing counts as owned, so owner-only buttons stay disabled.
        if (DisplayUserData == null)
        {
            return false;
        }

        return DisplayUserData.IsMe();
    }

    void InitButtonActive()
    {
        // Skill and equipment navigation are set once here and enabled only when the displayed
        // user is the local player.
        bool isMe = IsMe();
        GuiButtonSetter.SetButtonEnable(transform, "SkillInfo/SkillMenuButton", isMe);
        GuiButtonSetter.SetButtonEnable(transform, "EquipInfo/EquipmentMenuButton", isMe);
    }

    void OnEquipmentMenuButton()
    {
        // This menu is passed along with the prefab, and the new menu is told which character to
        // open with; a null result leaves this menu as it is.
        var mainMenuBase = MainMenu.GoMainMenuBaseDirect(EquipmentMenuPrefab, this);
        if (mainMenuBase == null)
        {
            return;
        }

        EquipmentMenu equipmentMenu = (EquipmentMenu)mainMenuBase;
        equipmentMenu.SetInitialCharacterId(SelectedCharacterId);
    }

    void OnSkillMenuButton()
    {
        // Same as the equipment path, but the result is cast to SkillMenu.
        var mainMenuBase = MainMenu.GoMainMenuBaseDirect(SkillMenuButtonPrefab, this);
        if (mainMenuBase == null)
        {
            return;
        }

        SkillMenu skillMenu = (SkillMenu)mainMenuBase;
        skillMenu.SetInitialCharacterId(SelectedCharacterId);
    }


    GameObject SpawnDialog_ConfirmReinforcement(string reinforcementType)
    {
        // Any missing piece returns null without a dialog, so the press appears to do nothing.
        if (Dialog_ConfirmReinforcementPrefab == null)
        {
            return null;
        }

        DbCharacterInfo characterData = GetCurrentCharacterData();
        if (characterData == null)
        {
            return null;
        }

        REINFORCEMENT_PART_TYPE partType = StringToPartType(reinforcementType);
        
        // Indexes part_levels with the converted part type, so the string must match a real part.
        int currentLevel = characterData.part_levels[(int)partType];
        int nextLevel = currentLevel + 1;

        // The rule for the next level must exist; with none, no dialog is shown.
        rule_characters_reinforcements.ReinfocementInfo reinforcementInfo = Rules.GetRules().characters_reinforcements.GetReinfocementInfo(nextLevel);
        if (reinforcementInfo == null)
        {
            return null;
        }

        GameObject confirmDialogObject = Instantiate(Dialog_ConfirmReinforcementPrefab);
        if (confirmDialogObject == null)
        {
            return null;
        }

        Dialog_ConfirmReinforcement confirmDialog = confirmDialogObject.GetComponent<Dialog_ConfirmReinforcement>();
        if (confirmDialog == null)
        {
            return null;
        }

        // The part type is stored on the dialog and read back by OnReinforcementOkButton when OK
        // is released.
        confirmDialog.SetReinforcementPartType(partType);
        confirmDialog.SetCaller(gameObject);
        confirmDialog.SetDialogButtonDelegate(OnDialogButton);

        // The dialog receives the current level and the next level's gold cost.
        confirmDialog.SetFailedResultType(partType, reinforcementInfo, currentLevel, reinforcementInfo.GoldCost);

        return confirmDialogObject;
    }

    GameObject SpawnDialog_NotEnoughGoldForReinforcement()
    {
        if (Dialog_NotEnoughGoldForReinforcementPrefab == null)
        {
            return null;
        }

        GameObject noGoldDialogObject = Instantiate(Dialog_NotEnoughGoldForReinforcementPrefab);
        if (noGoldDialogObject == null)
        {
            return null;
        }

        MessageDialog noGoldDialog = noGoldDialogObject.GetComponent<MessageDialog>();
        if (noGoldDialog == null)
        {
            return null;
        }

        // Wiring the delegate means releasing any of its buttons closes it through OnDialogButton.
        noGoldDialog.SetCaller(gameObject);
        noGoldDialog.SetDialogButtonDelegate(OnDialogButton);
        return noGoldDialogObject;
    }

    GameObject SpawnReinforcementResultDialog()
    {
        // Only instantiated here; caller, delegate and result are set by
        // OnReceivedReinforcementRollResult.
        if (ReinforcementResultDialogPrefab != null)
        {
            return Instantiate(ReinforcementResultDialogPrefab);
        }

        return null;
    }

    void OnReinforcementOkButton(DialogBase dialog)
    {
        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null)
        {
            return;
        }

        DbCharacterInfo selectedCharacterData = GetCurrentCharacterData();
        if (selectedCharacterData == null)
        {
            return;
        }

        // The cast assumes the dialog is the reinforcement confirm dialog, which is the only one
        // OnDialogButton passes here.
        Dialog_ConfirmReinforcement confirmDialog = (Dialog_ConfirmReinforcement)dialog;
        REINFORCEMENT_PART_TYPE partType = confirmDialog.GetReinforcementPartType();

        JSONObject param = new JSONObject();
        param.AddField("user_id", GameInfo.GetMyUserId());
        param.AddField("character_info_id", selectedCharacterData.character_info_id);
        param.AddField("character_id", selectedCharacterData.character_id);
        // Part name is sent lowercased, so PART_POWER becomes "part_power".
        param.AddField("part_type", partType.ToString().ToLower());

        // The part type travels as the packet's param object and is cast back in
        // post_characters_reinforcement_roll_result; the packet is also registered with the HTTP
        // event dialog.
        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/characters/reinforcement/roll", param, post_characters_reinforcement_roll_result, gameObject, partType);
        HttpEventDialog.CreateHttpEventDialog().AddPostingObject(httpPacket.gameObject);
    }

    void post_characters_reinforcement_roll_result(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        JSONObject jsonData = new JSONObject(www.text);
        string rollingResultType = string.Empty;
        // The defaults ("" and -1) mark missing fields; a level of 0 from the server is still
        // accepted.
        int rolling_result_level = -1;

        int usedGold = 0;

        int remainedGold = 0;
        jsonData.GetField(ref rollingResultType, "rolling_result_type", string.Empty);
        jsonData.GetField(ref rolling_result_level, "rolling_result_level", -1);

        var updatedItems = jsonData.GetField("updated_items");
        // Any missing field logs the raw response and returns without changing data or UI.
        if (rollingResultType == string.Empty
         || rolling_result_level == -1
         || updatedItems == null)
        {
            CDebug.Log(www.text);
            return;
        }

        GameInfo gameInfo = GameInfo.GetGameInfo();
        // Items are written to the local player's data, not to DisplayUserData.
        UserData userData = GameInfo.GetMyUserData();
        // The whole item list is replaced with updated_items before the result string is checked,
        // so gold spent is kept even when the result is not recognised.
        userData.DbItemInfoList.DbItemInfos = ServerOpenedResult.CreateUpdatedItems(updatedItems);

        REINFORCEMENT_PART_TYPE partType = (REINFORCEMENT_PART_TYPE)httpPacket.ParamObject;
        bool isValid;
        // Unrecognised result strings leave isValid false; then no result dialog is shown and no
        // level changes.
        REINFORCEMENT_RESULT_TYPE reinforcementResult = rule_characters_reinforcements.ServerStringToResultType(rollingResultType, out isValid);

        if (isValid == true)
        {
            OnReceivedReinforcementRollResult(partType, reinforcementResult, rolling_result_level);
        }
    }

    void OnReceivedReinforcementRollResult(REINFORCEMENT_PART_TYPE partType, REINFORCEMENT_RESULT_TYPE rollingResultType, int rolling_result_level)
    {
        // Without the result prefab this returns before ApplyReinforcementResult, so the stored
        // level and quests stay unchanged.
        GameObject reinforcementResultDialogObject = SpawnReinforcementResultDialog();
        if (reinforcementResultDialogObject == null)
        {
            return;
        }

        ReinforcementResultDialog reinforcementResultDialog = reinforcementResultDialogObject.GetComponent<ReinforcementResultDialog>();
        if (reinforcementResultDialog != null)
        {
            reinforcementResultDialog.SetCaller(gameObject);
            reinforcementResultDialog.SetDialogButtonDelegate(OnDialogButton);
            reinforcementResultDialog.SetReinforcementResult(SelectedCharacterId, partType, rollingResultType);
        }

        GameInfo gameInfo = GameInfo.GetGameInfo();
        // The result is applied to stored data before the levels and prices are redrawn from it.
        gameInfo.ApplyReinforcementResult(SelectedCharacterId, partType, rollingResultType, rolling_result_level);

        UpdateReinforcementLevelUi();
        UpdateReinforcementGoldUi();

        QuestManager questManager = AttackOnQuestManager.GetQuestManager();
        // Only RESULT_LEVEL_UP counts as a successful reinforcement for quest progress; the quest
        // state is then checked and reported.
        bool isSuccessed = (rollingResultType == REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_UP);
        questManager.OnQuest_Reinforcement(isSuccessed);
        questManager.OnCheckKeepingQuests();

        AttackOnQuestManager aoqMgr = AttackOnQuestManager.GetAttackOnQuestManager();
        HttpPacket executedPacket = aoqMgr.SendToReportingQuest();
    }


    void OnUpgradeCharacterButton()
    {
        // Only the owner can start an upgrade.
        if( IsMe() == false )
        {
            return;
        }

        DbCharacterInfo characterData = GetCurrentCharacterData();
        if( characterData == null )
        {
            return;
        }

        // The character level must reach the cap for its star level; below it the cannot-upgrade
        // dialog is shown.
        int maxCharacterLevel = StateCalculator.GetMaxCharacterLevel(characterData.star_level);
        if (characterData.char_level < maxCharacterLevel)
        {
            SpawnDialogFromHiddenPrefab("Dialog_CannotUpgradePrefab", "Dialog_CannotUpgrade");
            return;
        }

        int maxReinforcementLevel = Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel(characterData.star_level);
        // Every part must be at the reinforcement cap; the first part below it shows the
        // cannot-upgrade dialog and stops.
        for (int partTypeIndex = 0; partTypeIndex < (int)REINFORCEMENT_PART_TYPE.PART_MAX; partTypeIndex++)
        {
            if (characterData.part_levels[partTypeIndex] < maxReinforcementLevel)
            {
                SpawnDialogFromHiddenPrefab("Dialog_CannotUpgradePrefab", "Dialog_CannotUpgrade");
                return;
            }
        }

        int minStarLevel = 0; 
        int maxStarLevel = 0; 
        characterData.PrefabCharacterInfo.GetMinMaxStarLevel(out minStarLevel, out maxStarLevel);

        var userData = GameInfo.GetMyUserData();

        // With a star range of 1 to 5, star 4 opens the star-level dialog and star 5 opens the
        // class dialog; both confirm paths send the same request.
        if ((characterData.star_level + 1) <= maxStarLevel)
        {
            GameObject upgradeCharacterConfirmDialog = SpawnDialogFromHiddenPrefab("Dialog_UpgradeStarLevelPrefab", "Dialog_UpgradeStarLevel");
            SetUpgradeCharacterConfirmDialog(userData, upgradeCharacterConfirmDialog);
        }
        else
        {
            GameObject upgradeCharacterConfirmDialog = SpawnDialogFromHiddenPrefab("Dialog_UpgradeClassPrefab", "Dialog_UpgradeClass");
            SetUpgradeCharacterConfirmDialog(userData, upgradeCharacterConfirmDialog);
        }
    }

    void SetUpgradeCharacterConfirmDialog(UserData userData, GameObject upgradeCharacterConfirmDialog)
    {
        DbCharacterInfo characterData = GetCurrentCharacterData();

        Transform leftCharacterTransform = upgradeCharacterConfirmDialog.transform.Find("CharacterSlotLeft");
        // Left slot previews the current star, right slot the next one; SpawnDialogCharacter
        // returns null without an avatar when a slot is missing.
        SpawnDialogCharacter(leftCharacterTransform, userData, characterData, characterData.star_level, 1.0f);

        Transform rightCharacterTransform = upgradeCharacterConfirmDialog.transform.Find("CharacterSlotRight");
        if (rightCharacterTransform != null)
        {
            SpawnDialogCharacter(rightCharacterTransform, userData, characterData, characterData.star_level + 1, 1.0f);
        }

        GameObjectActiveSetter.SetActiveOneChildren(upgradeCharacterConfirmDialog.transform, "StarsLeft/Star" + characterData.star_level, true);
        GameObjectActiveSetter.SetActiveOneChildren(upgradeCharacterConfirmDialog.transform, "StarsRight/Star" + (characterData.star_level + 1), true);
    
        // The honor cost is shown only when rules hold data for the next star.
        rule_characters_upgrade.StarUpgradeData upgradeData = Rules.GetRules().characters_upgrade.GetStarLevelUpgradeData(characterData.star_level + 1);
        if (upgradeData != null)
        {
            TextMeshSetter.SetText(upgradeCharacterConfirmDialog.transform, "HonorCost/NumberText", upgradeData.HonorCost.ToString());
        }
    }

    GameObject SpawnDialogFromHiddenPrefab(string path, string name)
    {
        // The template and its DialogBase component must exist; the caller and delegate are set so
        // button releases reach OnDialogButton.
        GameObject characterUpgradeDialogObject = SpawnHiddenPrefab(path, name);
        DialogBase characterUpgradeDialog = characterUpgradeDialogObject.GetComponent<DialogBase>();
        characterUpgradeDialog.SetCaller(gameObject);
        characterUpgradeDialog.SetDialogButtonDelegate(OnDialogButton);
        return characterUpgradeDialogObject;
    }

    public GameObject SpawnHiddenPrefab(string path, string name)
    {
        // Templates live under this menu's "Prefabs" child; a missing template returns null.
        Transform prefabsTransform = transform.Find("Prefabs/" + path);
        if(prefabsTransform == null)
        {
            return null;
        }

        GameObject dialogObject = (GameObject)Instantiate(prefabsTransform.gameObject);
        // The clone gets the given name, which matches the dialog ids handled in OnDialogButton.
        dialogObject.name = name;
        return dialogObject;
    }

    public void OnDialog_UpgradeStarLevel()
    {
        OnUpgradeCharacterStartButton();
    }
    public void OnDialog_UpgradeClass()
    {
        OnUpgradeCharacterStartButton();
    }

    void OnUpgradeCharacterStartButton()
    {
        DbCharacterInfo characterData = GetCurrentCharacterData();
        if (characterData == null)
        {
            return;
        }

        // The target is always the next star; with no rule for it the request is not sent.
        rule_characters_upgrade.StarUpgradeData upgradeData = Rules.GetRules().characters_upgrade.GetStarLevelUpgradeData(characterData.star_level + 1);
        if (upgradeData == null)
        {
            return;
        }

        UserData userData = GameInfo.GetMyUserData();
        int hornorCount = userData.DbItemInfoList.GetItemCount("Item_Honor");
        // Honor is checked on the client first: a cost of 30 with 29 owned shows the
        // not-enough-honors dialog and sends nothing.
        if (hornorCount < upgradeData.HonorCost)
        {
            SpawnDialogFromHiddenPrefab("Dialog_NotEnoughHonorsPrefab", "Dialog_NotEnoughHonors");
            return;
        }

        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null)
        {
            return;
        }

        JSONObject param = new JSONObject();
        param.AddField("user_id", GameInfo.GetMyUserId());
        param.AddField("character_id", characterData.character_id);

        // No param object or caller is passed; the callback finds the character by id in the
        // response.
        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/characters/character/star_level/upgrade", param, on_recv_characters_character_star_level_upgrade, null, null);
        HttpEventDialog.CreateHttpEventDialog().AddPostingObject(httpPacket.gameObject);
    }

    void on_recv_characters_character_star_level_upgrade(HttpPacket httpPacket)
    {
        string jsonString = httpPacket.Www.text;
        CDebug.Log(jsonString);

        var userData = GameInfo.GetMyUserData();

        JSONObject obj = new JSONObject(jsonString);
        // updated_characters is required; updated_items is optional.
        JSONObject updatedCharactersJsonList = obj.GetField("updated_characters");
        JSONObject updatedItemsJsonList      = obj.GetField("updated_items");
        if (updatedCharactersJsonList == null)
        {
            return;
        }

        // The array is reduced to one object, the upgraded character.
        JSONObject updatedCharactersJson = JsonQueryParser.ArrayToSingleObject(updatedCharactersJsonList);
        if (updatedCharactersJson == null)
        {
            return;
        }

        var nextCharacterData = GameLogIn.ReceiveDbCharacterInfo(updatedCharactersJson);
        if (nextCharacterData == null)
        {
            return;
        }

        // The upgraded character must already be in the local list; otherwise this returns before
        // items or UI change.
        int characterIndex = userData.DbCharacterInfoList.DbCharacterInfos.FindIndex(x => x.character_id == nextCharacterData.character_id);
        if (characterIndex == -1)
        {            
            return;
        }

        if (updatedItemsJsonList != null)
        {
            JSONObject updateItemsJson = JsonQueryParser.ArrayToSingleObject(updatedItemsJsonList);
            var updatedItemList = GameLogIn.ReceiveItems(updateItemsJson);
            // Items are merged with UpdateItems here, whereas the reinforcement result replaces
            // the whole item list.
            userData.DbItemInfoList.UpdateItems(updatedItemList);
        }

        GameObject dialogObject = SpawnDialogFromHiddenPrefab("Dialog_UpgradeCharacterResultPrefab", "Dialog_UpgradeCharacterResult");
        if (dialogObject != null)
        {            
            // The old entry is read and drawn before it is overwritten, so the left avatar shows
            // the pre-upgrade star and the right one the new star.
            var characterData = userData.DbCharacterInfoList.DbCharacterInfos[characterIndex];
            
            Transform leftTransform = dialogObject.transform.Find("CharacterPre");
            SpawnDialogCharacter(leftTransform, userData, characterData, characterData.star_level, UpgradeCharacterAvatarScale);

            // The stored entry is replaced only inside this branch, so without the result dialog
            // template the list keeps the old character data.
            userData.DbCharacterInfoList.DbCharacterInfos[characterIndex] = nextCharacterData;
            Transform rightTransform = dialogObject.transform.Find("CharacterNext");
            SpawnDialogCharacter(rightTransform, userData, nextCharacterData, nextCharacterData.star_level, UpgradeCharacterAvatarScale);
            TextMeshSetter.SetText(dialogObject.transform, "CharacterNameText", nextCharacterData.FindCharacterFullName());
            GameObjectActiveSetter.SetActiveOneChildren(dialogObject.transform, "Stars/" + "Star" + nextCharacterData.star_level, true);
        }

        // Redraws from the updated list; equipment is not refreshed.
        RefreshCharacterInfoUi();
        RefreshSkillInfoUi();
    }

    void SpawnCharacter(UserData userData, DbCharacterInfo characterData)
    {
        if (AvatarObject != null)
        {
            // Destroy is deferred to the end of the frame, so detaching first takes the old avatar
            // off its parent at once and it does not sit beside the new one for that frame.
            AvatarObject.transform.parent = null;
            Destroy(AvatarObject);
            AvatarObject = null;
        }

        var skinName = string.Empty;

        int avatarChildIndex;
        // Spawned from the displayed user's data on the "GuiSprite" layer; a failed spawn leaves
        // AvatarObject null.
        AvatarObject = GuiCharacterSpawner.SpawnCharacterAvatar(userData, characterData, 1, skinName, "GuiSprite", out avatarChildIndex);
        if (AvatarObject != null)
        {            
            GuiCharacterSpawner.PlayAvatarAnimation(AvatarObject, "Idle", WrapMode.Loop);
        }
        if (CharacterPosition != null)
        {
            if (AvatarObject != null)
            {
                // Attached keeping its local transform, so its placement comes from the spawned
                // avatar relative to CharacterPosition.
                LocalTransformData.AttachKeepingLocal(AvatarObject.transform, CharacterPosition.transform);
            }
        }
    }

    GameObject SpawnDialogCharacter(Transform parentTransform, UserData userData, DbCharacterInfo characterData, int newStarLevel, float scaling)
    {
        if (parentTransform == null)
        {
            return null;
        }

        // The avatar is built from the character's template name and the star level passed in, so
        // the upgrade dialogs can preview a star the character does not have yet.
        var characterInfoName = characterData.CharacterInfoName;

        string weaponNameId = string.Empty;
        // A weapon id of 0 means no weapon; an id not found in the user's list also leaves the
        // avatar without one.
        if(characterData.weapon_id != 0)
        {
            var weaponData = userData.DbWeaponList.FindWeapon(characterData.weapon_id);
            if(weaponData != null)
            {
                weaponNameId = weaponData.GetWeaponNameId();
            }
        }

        var skinName = string.Empty;

        int avatarChildIndex;
        var avartarObject = GuiCharacterSpawner.SpawnCharacterAvatar(characterInfoName, newStarLevel, weaponNameId, 1, skinName, "DialogSprite", out avatarChildIndex);

        if (parentTransform != null)
        {
            if (avartarObject != null)
            {
                LocalTransformData.AttachKeepingLocal(avartarObject.transform, parentTransform);
                if (avartarObject != null)
                {
                    GuiCharacterSpawner.PlayAvatarAnimation(avartarObject, "Idle", WrapMode.Loop);
                }
            }
        }

        if (avartarObject != null)
        {
            // Scale is set after attaching, overriding the kept local scale with a uniform factor.
            avartarObject.transform.localScale = Vector3.one * scaling;
        }
        return avartarObject;
    }
}
