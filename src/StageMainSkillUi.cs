/*
 * Fills up to five skill buttons, SkillButton0 to SkillButton4, with icons for a character's main,
 * socket and ultra skills and keeps them refreshed. RefreshUi assigns the icons and tags each
 * button's UserExtendId with a three-part dotted id. RefreshSkillCooltimeUi then walks the button
 * children, splits that id to find the owned skill again, and updates each button's cool-time mask
 * alpha and enabled state. Whether buttons may be enabled at all is decided by the StageSkillUis
 * component on the parent.
 */
using System.Collections.Generic;
using UnityEngine;

public class StageMainSkillUi : MonoBehaviour 
{
    private const int MAX_SKILL_BUTTON_COUNT = 5;

    /// <summary>
    /// Tints applied to spawned icon copies: white for normal, dark gray for pressed, and half gray
    /// at half alpha for a dimmed icon that has no _Dimmed variant.
    /// </summary>
    private Color NormalButtonColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    private Color PressedButtonColor = new Color(0.3f, 0.3f, 0.3f, 1.0f);
    private Color DimmedButtonColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    private Color DimmedCharacterColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

	private GuiButton FindSkillButton(int skillIndex)
	{
		Transform guiButtonTransform = transform.Find("SkillButton" + skillIndex);
		if (guiButtonTransform == null)
			return null;

		return guiButtonTransform.gameObject.GetComponent<GuiButton>();
	}

    private GameObject FindSkillLevelGuiText(int skillButtonIndex)
    {
        Transform iconTransform = transform.Find("SkillLevel" + skillButtonIndex);
        if (iconTransform == null)
            return null;
        
        return iconTransform.gameObject;
    }

    private bool AttachSkill(int skillButtonIndex, ulong characterId, string skillTreeName, int chainCount,
                             GameObject normalFrontImage, GameObject pressedFrontImage, GameObject dimmedFrontImage)
	{
        // 버튼
		GuiButton guiButton = FindSkillButton(skillButtonIndex);
		if(guiButton != null)
		{
			// "<character id>.<skill tree>.<chain count>", as StageGui's press and the cool-time refresh read it.
			guiButton.UserExtendId = characterId + "." + skillTreeName + "." + chainCount;

			// Each button state gets its own icon object as its front layer child, so the three
			// images are separate instances.
			guiButton.SetButtonLayerChild(BUTTON_STATE.NORMAL, GuiBaseComponent.FrontObjectName, normalFrontImage);
			guiButton.SetButtonLayerChild(BUTTON_STATE.PRESSED, GuiBaseComponent.FrontObjectName, pressedFrontImage);
			guiButton.SetButtonLayerChild(BUTTON_STATE.DIMMED, GuiBaseComponent.FrontObjectName, dimmedFrontImage);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Strips the front layer images of all three states from a button, if the button exists.
    /// </summary>
    private void RemoveSkillButton(int skillButtonIndex)
    {
        GuiButton guiButton = FindSkillButton(skillButtonIndex);
        if (guiButton != null)
        {
            guiButton.RemoveButtonLayerChild(BUTTON_STATE.NORMAL, GuiBaseComponent.FrontObjectName);
            guiButton.RemoveButtonLayerChild(BUTTON_STATE.PRESSED, GuiBaseComponent.FrontObjectName);
            guiButton.RemoveButtonLayerChild(BUTTON_STATE.DIMMED, GuiBaseComponent.FrontObjectName);
        }
    }

    private GameObject SpawnSkillIcon(string skillName)
    {
        PrefabFactory prefabFactory = PrefabFactory.GetFactory();
        if (prefabFactory == null)
            return null;

        GameObject skillIconsGameObject = prefabFactory.FindPrefab("StageSkillIcons");
        if (skillIconsGameObject == null)
            return null;

        Transform skillIconTransform = skillIconsGameObject.transform.Find(skillName);
        if (skillIconTransform == null)
            return null;

        // A new copy is made on every call; the StageSkillIcons prefab itself is never attached to
        // a button.
        GameObject normalFrontImage = GameObject.Instantiate(skillIconTransform.gameObject) as GameObject;

        return normalFrontImage;
    }

    private void PaintIconObject(GameObject iconGameObject, Color color)
    {
		if(iconGameObject != null)
		{
			// Icons must carry a SpriteRenderer, since its color is set without a null check.
			SpriteRenderer iconSpriteRenderer = iconGameObject.GetComponent<SpriteRenderer>();
            iconSpriteRenderer.color = color;
        }
    }

    private void SetSkillTreeUi(Character character, Character.CharacterOwnedSkill ownedSkill, int skillButtonIndex)
    {
        // 스킬 아이콘 선택 (OnFrontLayer-EnemyLayer-SkillIcon)
        string skillName = ownedSkill.AttachedSkill.name;

        SkillTree skillTree = ownedSkill.SkillTreeDataPrefab.FindSkillTree();

        // Normal and pressed use the same icon and are told apart only by tint.
        GameObject normalFrontImage = SpawnSkillIcon(skillName);
        PaintIconObject(normalFrontImage, NormalButtonColor);
        GameObject pressedFrontImage = SpawnSkillIcon(skillName);
        PaintIconObject(pressedFrontImage, PressedButtonColor);

        // A dedicated _Dimmed icon is used untinted when the prefab has one; otherwise a normal
        // copy is darkened.
        GameObject dimmedFrontImage = SpawnSkillIcon(skillName + "_Dimmed");
        if (dimmedFrontImage == null)
        {
            // 마지막 이미지는, 삭제하지 않고 임시로 어둡게 표기함.
            dimmedFrontImage = SpawnSkillIcon(skillName);
            PaintIconObject(dimmedFrontImage, DimmedButtonColor);
        }

        AttachSkill(skillButtonIndex, character.CharacterGameData.character_id, skillTree.name, ownedSkill.ChainSkillInfoPrefab.ChainCount, normalFrontImage, pressedFrontImage, dimmedFrontImage);
    }

    private void UpdateSkillLevelButtonStateUi(Character character, Character.CharacterOwnedSkill ownedSkill, int skillButtonIndex)
    {
        GuiButton guiButton = FindSkillButton(skillButtonIndex);

        // Checks run in order: a dead character or a parent that disables all buttons turns the
        // button off, and a button without a CooltimeMask child is turned on.
        if (character.IsDead())
        {
            guiButton.SetButtonEnable(false);
            return;
        }

        if (!IsEnabledAllButtons())
        {
            guiButton.SetButtonEnable(false);
            return;
        }

        Transform cooltimeMaskTransform = guiButton.transform.Find("CooltimeMask");
        if (cooltimeMaskTransform == null)
        {
            guiButton.SetButtonEnable(true);
            return;
        }

        Skill skill = ownedSkill.AttachedSkill;
        if(skill == null)
            return;

        // Past this point the button ends up enabled whether or not the cool time has run out;
        // only the mask alpha reflects that time.
        float attackableTime = ownedSkill.AttackableTime;

        if (attackableTime <= 0)
        {
            guiButton.SetButtonEnable(true);
        }
        else
        {
            // 이미 불려진 상태면 굳이 매번 콜할 필요는 없음.
            if(!guiButton.IsButtonEnabled())
                guiButton.SetButtonEnable(true);
        }
    }

    public void RefreshRealtimeUi(Character character)
    {
        RefreshSkillCooltimeUi(character);
    }

    public void RefreshUi(Character character)
    {
        if (character == null)
            return;

        // save info
        List<Character.CharacterOwnedSkill> characterOwnedSkillList = character.GetOwnedSkills();

        int index = 0;
        // Other attachment types are skipped without using a button index. For example, seven
        // skills of which six qualify fill buttons 0 to 4, and the sixth qualifying skill is
        // dropped.
        foreach (Character.CharacterOwnedSkill characterOwnedSkill in characterOwnedSkillList)
        {
            SKILL_ATTACHED_TYPE skillAttachedType = characterOwnedSkill.SkillTreeDataPrefab.SkillAttachedType;
            if (skillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN ||
                skillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET || 
                skillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_ULTRA)
            {
                SetSkillTreeUi(character, characterOwnedSkill, index);
                ++index;
            }

            if (MAX_SKILL_BUTTON_COUNT <= index)
                break;
        }

        // Ends with a cool-time pass so the masks and enabled states match the newly set ids.
        RefreshRealtimeUi(character);
    }

    private void SetSkillTreeActivatedUi(Character character, Character.CharacterOwnedSkill ownedSkill, int skillButtonIndex)
    {
		GuiButton guiButton = FindSkillButton(skillButtonIndex);
        // Assumes the button exists; it only shows the cool-time mask and changes no alpha.
        Transform cooldownMaskTransform = guiButton.transform.Find("CooltimeMask");
        if (cooldownMaskTransform != null)
            cooldownMaskTransform.gameObject.SetActive(true);
    }

    // 스킬 입력 가능 여부
    private void UpdateSkillCooltimeMaskUi(Character character, Character.CharacterOwnedSkill ownedSkill, int skillButtonIndex)
    {
        GuiButton guiButton = FindSkillButton(skillButtonIndex);
        if (guiButton == null)
            return;

        Transform cooldownMaskTransform = guiButton.transform.Find("CooltimeMask");
        if (cooldownMaskTransform == null)
            return;

        float cooldownPortion = 0.0f;
        // AttackableTime divided by the cool time gives the portion. For example, 2 of 8 gives
        // 0.25 and an alpha of 0.75, while 0 gives a fully opaque mask.
        cooldownPortion = ownedSkill.AttackableTime / ownedSkill.GetCooltime();

        SpriteRenderer spriteRendererCooldown = cooldownMaskTransform.gameObject.GetComponent<SpriteRenderer>();
        if (spriteRendererCooldown == null)
            return;

        Color color = spriteRendererCooldown.color;
        color.a = 1.0f - (cooldownPortion);
        spriteRendererCooldown.color = color;
    }

    private void RefreshSkillCooltimeUi(Character character)
    {
        int index = 0;

        // The index counts only children that pass the checks below, in child order, and is then
        // used as the SkillButton number. The hierarchy must therefore list the buttons in that
        // order for each mask to land on the right button.
        foreach (Transform child in transform)
        {
            GuiButton skillButton = child.gameObject.GetComponent<GuiButton>();

            if (skillButton == null)
                continue;

            // 캐릭터id.스킬id.스킬index 순으로 String에 저장
            string[] idStrings = skillButton.UserExtendId.Split('.');

            // Ids that do not split into exactly three parts are skipped.
            if (idStrings.Length != 3)
                continue;

            // 서버에서 가져온 캐릭터의 Id
            string characterIdString = idStrings[1];

            // 스킬 맵의 ID
            string skillIdString = idStrings[2];

            int skillIndex = 0;
            if (!int.TryParse(skillIdString, out skillIndex))
            {
                // A third part that is not an integer ends the whole pass, so later buttons keep
                // their previous state.
                return;
            }

            // The second and third parts of the id are what the owned skill is looked up by.
            Character.CharacterOwnedSkill characterOwnedSkill = character.FindCharacterOnwedSkill(characterIdString, skillIndex);

            UpdateSkillCooltimeMaskUi(character, characterOwnedSkill, index);
            UpdateSkillLevelButtonStateUi(character, characterOwnedSkill, index);

            ++index;
        }
    }

    private bool IsEnabledAllButtons() {
        // Without a parent carrying StageSkillUis, every skill button is treated as disabled.
        if(transform.parent == null)
            return false;

        StageSkillUis stageSkillUis = transform.parent.gameObject.GetComponent<StageSkillUis>();

        if(stageSkillUis == null)
            return false;

        return stageSkillUis.IsEnabledAllButtons();
    }
}
