/*
 * Drives the in-stage potion buttons, one per potion returned by
 * GameStage.GetDisplayedActivePotions, with button N found at ActiveItemButtons/ItemButtonN.
 * RefreshUi does the full setup: it shows as many buttons as there are potions, spawns copies of
 * each potion prefab's icon for the normal, pressed and dimmed button layers, and writes the
 * capped count. RefreshRealtimeUi runs every frame from Update. It enables a button only when its
 * cooldown has ended and stock remains, and it sets the alpha of the cooldown mask.
 * StaticRefreshUi runs both, in that order.
 */
using UnityEngine;
using System;

public class StagePotionUi : MonoBehaviour
{
    // Static Members ==================================================

    // Static Methods ==================================================

    private const int LimitPotionCount = 99;

    // Members =========================================================


    private Character LevelUpCharacter;
    
    /// <summary>
    /// Tints applied to the spawned icon copies: white leaves the sprite as is, pressed darkens it
    /// to 30 percent, and dimmed greys it to half brightness at half opacity.
    /// </summary>
    private Color NormalButtonColor = new Color(1f, 1f, 1f, 1f);
    private Color PressedButtonColor = new Color(0.3f, 0.3f, 0.3f, 1f);
    private Color DimmedButtonColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    private Color DimmedCharacterColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    // 버튼들의 개수
    private int MaxButton = 2;

    // Events ==========================================================

    void Start()
    {
    }

    void Update()
    {
        RefreshRealtimeUi();
    }

    // Ui 관련 =========================================================

    public static GameObject GetStagePotionUi()
    {
        // Looks up the panel by name under UiBoxes and returns null if either one is absent.
        Transform uiBoxes = UiBoxes.GetUiBoxes();

        if (uiBoxes == null)
        {
            return null;
        }

        Transform itemSkillListUi = uiBoxes.Find("StagePotionUi");
        if (itemSkillListUi == null)
        {
            return null;
        }

        return itemSkillListUi.gameObject;
    }
    /// <summary>
    /// Resolves the button through the static UiBoxes lookup rather than this object's transform,
    /// so it always targets the panel named StagePotionUi.
    /// </summary>
    public GameObject FindPotionButton(int potionButtonIndex)
    {
        // 아래로 이어지는 부모 objec
        GameObject rootObject = GetStagePotionUi();
        if(rootObject == null)
        {
            return null;
        }

        Transform itemButtonTr
            = rootObject.transform.Find("ActiveItemButtons/ItemButton" + potionButtonIndex);

        if (itemButtonTr == null)
        {
            return null;
        }

        return itemButtonTr.gameObject;
    }

    private GameObject FindPotionCountGuiText(int potionButtonIndex)
    {
        GameObject itemButton = FindPotionButton(potionButtonIndex);

        if (itemButton == null)
        {
            return null;
        }

        Transform countTextTr
            = itemButton.transform.Find("PotionCountText");
        if (countTextTr == null)
        {
            return null;
        }

        return countTextTr.gameObject;
    }

    private void AttachPotion(
        int potionButtinIndex,
        GameObject normalFrontImage,
        GameObject pressedFrontImage,
        GameObject dimmedFrontImage)
    {
        GameObject itemButton = FindPotionButton(potionButtinIndex);

        if(itemButton==null)
        {
            return;
        }

        // Each of the three button states gets its front child set to the given icon; with no
        // GuiButton nothing is attached.
        GuiButton button = itemButton.GetComponent<GuiButton>();

        if (button != null)
        {
            button.SetButtonLayerChild(BUTTON_STATE.NORMAL,
                GuiBaseComponent.FrontObjectName, normalFrontImage);

            button.SetButtonLayerChild(BUTTON_STATE.PRESSED,
                GuiBaseComponent.FrontObjectName, pressedFrontImage);

            button.SetButtonLayerChild(BUTTON_STATE.DIMMED,
                GuiBaseComponent.FrontObjectName, dimmedFrontImage);
        }
    }

    private GameObject SpawnPotionIcon(string itemName, string iconObjectName)
    {
        ItemFactory itemFactory = ItemFactory.GetFactory();

        if (itemFactory == null)
        {
            return null;
        }

        GameObject potionPrefab
            = itemFactory.FindPrefab(itemName);

        if (potionPrefab == null)
        {
            return null;
        }

        // The icon is a named child of the item's prefab. A copy is instantiated from it, and null
        // is returned if the factory, the prefab or the child is missing.
        Transform iconTransform = potionPrefab.transform.Find(iconObjectName);

        if (iconTransform == null)
        {
            return null;
        }

        GameObject obj = (GameObject)Instantiate(iconTransform.gameObject);

        return obj;
    }

    private void PaintIconObject(
        GameObject iconGameObject, Color color)
    {
        if (iconGameObject != null)
        {
            SpriteRenderer iconSpiriteRenderer = iconGameObject.GetComponent<SpriteRenderer>();
            iconSpiriteRenderer.color = color;
        }
    }

    /// <summary>
    /// 포션과 관련된 ui를 세팅한다.
    /// </summary>
    /// <param name="potionButtonIndex"> 포션 버튼 번호 </param>
    /// <param name="itemName"> 아이템의 프리팹 이름 </param>
    private void SetPotionUi(int potionButtonIndex, string itemName)
    {
        // 아이템 아이콘 생성
        GameObject normalIconGameObject = SpawnPotionIcon(itemName, "InGameIcon");
        PaintIconObject(normalIconGameObject, NormalButtonColor);

        // The normal and pressed layers each get their own instantiated copy.
        GameObject pressedIconGameObject = SpawnPotionIcon(itemName, "InGameIcon");
        PaintIconObject(pressedIconGameObject, PressedButtonColor);

        // A dedicated dimmed child is used as authored. Only when the prefab lacks one is a normal
        // icon tinted with the dimmed colour instead.
        GameObject dimmedIconGameObject = SpawnPotionIcon(itemName, "InGameIcon_Dimmed");
        if (dimmedIconGameObject == null)
        {
            dimmedIconGameObject = SpawnPotionIcon(itemName, "InGameIcon");
            PaintIconObject(dimmedIconGameObject, DimmedButtonColor);
        }

        AttachPotion(
            potionButtonIndex,
            normalIconGameObject,
            pressedIconGameObject,
            dimmedIconGameObject);
    }


    private void UpdatePotionCountTextUi(int potionButtonIndex, int potionCount)
    {
        // Display cap: a stock of 150 is shown as 99.
        if (LimitPotionCount < potionCount)
        {
            potionCount = LimitPotionCount;
        }

        GameInfo gameInfo = GameInfo.GetGameInfo();
        GameObject countTextTr = FindPotionCountGuiText(potionButtonIndex);
        GuiLetterText countText = countTextTr.GetComponent<GuiLetterText>();
        countText.SetText(potionCount.ToString());
    }
    public static void StaticRefreshUi()
    {
        GameObject stageSkillUis = GetStagePotionUi();
        if (stageSkillUis != null)
        {
            StagePotionUi stageSkills = stageSkillUis.GetComponent<StagePotionUi>();

            // RefreshRealtimeUi follows, so the enable state and cooldown masks match the new
            // icons without waiting for the next Update.
            stageSkills.RefreshUi();
            stageSkills.RefreshRealtimeUi();
        }
    }

    /// <summary>
    /// 표시되는 포션의 수만큼 ui를 세팅한다.
    /// </summary>
    public void RefreshUi()
    {
        GameStage m_inGameUi = GameStage.GetGameStage();

        if (m_inGameUi == null) 
        { 
            return; 
        }

        var potionList = m_inGameUi.GetDisplayedActivePotions();

        Transform uisBox = this.transform.Find("ActiveItemButtons");
        if (uisBox == null)
        {
            return;
        }

        // Buttons are looked up by "ItemButton" plus an index below the child count, so children
        // must be named in sequence from 0 to be reached.
        for (int childIndex = 0; childIndex < uisBox.childCount; childIndex++)
        {
            Transform child
                = uisBox.Find("ItemButton" + childIndex);
            if (child == null)
            {
                continue;
            }

            // Buttons past the end of the potion list are hidden. Each shown button gets fresh
            // icons and its count from the potion at the same list position.
            if (childIndex < potionList.Count)
            {
                child.gameObject.SetActive(true);

                // 포션 ui 세팅
                SetPotionUi(childIndex, potionList[childIndex].ActiveItem.gameObject.name);

                // 포션 텍스트 ui 세팅
                UpdatePotionCountTextUi(childIndex, potionList[childIndex].ItemCount);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

    }

    private void SetPotionCooltimeButtonState(int potionButtonIndex, bool buttonIsEnabled)
    {
        GameObject potionButton = FindPotionButton(potionButtonIndex);

        if (potionButton == null)
        {
            return;
        }

        GuiButton buttonComponent
            = potionButton.GetComponent<GuiButton>();

        buttonComponent.SetButtonEnable(buttonIsEnabled);
    }

    // cooltime 보여주기
    private void SetSkillCooltimeMaskUi(
        int potionButtonIndex,
        float remainedUsableTime,
        float coolTime)
    {
        GameObject potionButton = FindPotionButton(potionButtonIndex);

        if (potionButton == null)
        {
            return;
        }

        Transform coolTimeMaskTransform
            = potionButton.transform.Find("CooltimeMask");

        if (coolTimeMaskTransform == null)
        {
            return;
        }

        // Mask alpha is 1 minus remaining time over cooldown: 3 s left of 12 gives 0.25, so alpha
        // is 0.75. A zero cooldown gives full alpha.
        float alphaRatio = 0;

        if (coolTime != 0f)
        {
            alphaRatio = remainedUsableTime / coolTime;
        }

        GameObject coolTimeMaskObject =
            coolTimeMaskTransform.gameObject;

        SpriteRenderer renderer
            = coolTimeMaskObject.GetComponent<SpriteRenderer>();

        if (renderer == null)
        {
            return;
        }

        Color color = renderer.color;
        color.a = 1f - alphaRatio;
        renderer.color = color;
    }


    private void RefreshRealtimeUi()
    {
        GameStage m_inGameUi
            = GameStage.GetGameStage();

        if (m_inGameUi == null)
        {
            return;
        }

        var potionList = m_inGameUi.GetDisplayedActivePotions();

        // Indexes match those in RefreshUi, so button N reflects the potion at list position N.
        for (int potionIndex = 0; potionIndex < potionList.Count; potionIndex++)
        {
            // A button is enabled only when its cooldown has run out and at least one potion
            // remains; if either condition fails it stays disabled.
            bool flag = false;
            // 쿨타임이 끝났고 포션이 남아 있을 때
            if (potionList[potionIndex].RemainedUsabelTime <= 0f && 0 < potionList[potionIndex].ItemCount)
            {
                flag = true;
            }

            // 현재 활성화 or 비활성화 시킨다.
            SetPotionCooltimeButtonState(potionIndex, flag);

            // 남은 시간 표시
            SetSkillCooltimeMaskUi(
                    potionIndex,
                    potionList[potionIndex].RemainedUsabelTime,
                    potionList[potionIndex].CoolTime);

        }
    }
}
