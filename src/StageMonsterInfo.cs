/*
 * Shows one panel for a single enemy, chosen from the enemies that were recently damaged. OnDamage
 * adds an entry to DisplayList or refreshes an existing one. RefreshDisplayList then weights every
 * entry by the character's base HP times base power, by how long ago it was hit and by its Index,
 * sorts the list by weight and shows the heaviest entry. Each frame, Update prunes entries whose
 * character is gone, hides the panel when none are left, and redraws the HP and SP bars, name and
 * level for TopDisplayData. The head icon is swapped only when the top entry changes.
 */
using UnityEngine;
using System.Collections.Generic;
using static MultiLanguage;

public class StageMonsterInfo : MonoBehaviour
{
    // Static Methods ==================================================

    private static StageMonsterInfo StageMonsterInfoComponent = null;

    public static StageMonsterInfo StaticGetComponent()
    {
        if (StageMonsterInfoComponent != null)
        {
            return StageMonsterInfoComponent;
        }

        StageMonsterInfoComponent
            = UiBoxes.FindUiComponent<StageMonsterInfo>("StageMonsterInfo");

        return StageMonsterInfoComponent;
    }

    // Members =========================================================

    private DisplayData TopDisplayData;
    /// <summary>
    /// Candidates for display. The list is sorted by ImportantWeight, highest first, at the end of
    /// each RefreshDisplayList, and index 0 is the entry shown.
    /// </summary>
    private List<DisplayData> DisplayList = new List<DisplayData>();

    /// <summary>
    /// Authored x scale of each bar, read in Awake, so a full bar keeps its scene width. It stays 1
    /// if the bar is not found.
    /// </summary>
    private float HpBarInitialScale = 1f;
    private float SpBarInitialScale = 1f;

    // Events ==========================================================

    void Update()
    {
        // Pruning runs before UpdateBars, so the bars are drawn for the entry that is on top after
        // removals rather than for one whose character reference has gone null.
        UpdateRealtimeDisplayData();

        UpdateBars();
    }

    public void OnDamage(Character character)
    {
        if (character != null)
        {
            // Only non-user characters are tracked; damage to the player's own characters leaves
            // the panel unchanged.
            if (character.IsUserCharacter() == true)
            {
                return;
            }

            RefreshDisplayList(character);
        }
    }

    /// <summary>
    /// Keeps the top entry valid between hits without re-sorting: after pruning, the next entry in
    /// the last sorted order is promoted. This method can hide the panel but never shows it; only
    /// RefreshDisplayList shows it.
    /// </summary>
    private void UpdateRealtimeDisplayData()
    {
        Shirink();

        if (DisplayList.Count == 0)
        {
            TopDisplayData = null;

            GameObjectActiveSetter.SetActive(this.transform, "MonsterInfo", false);
        }
        else
        {
            if (TopDisplayData != DisplayList[0])
            {
                TopDisplayData = DisplayList[0];

                // 캐릭터 정보 바꾸기
                ChangeCharacerInfo(TopDisplayData);
            }
        }
    }

    void Awake()
    {
        // HP bar
        
        Transform hpBarTransform
            = this.transform.Find("MonsterInfo/StateHpBar/HpBar");
        
        if (hpBarTransform != null)
        {
            HpBarInitialScale = hpBarTransform.localScale.x;
        }

        // SP bar

        Transform spBarTransform
            = this.transform.Find("MonsterInfo/StateSpBar/SpBar");
        
        if (spBarTransform != null)
        {
            SpBarInitialScale = spBarTransform.localScale.x;
        }
    }

    private void DisplayHpBar(Character character)
    {
        Transform hpBarTransform
            = this.transform.Find("MonsterInfo/StateHpBar/HpBar");
        

        if (hpBarTransform == null)
        {
            return;
        }

        AssistStatus baseStatus = character.GetBaseStatus();
        AssistStatus currentStatus = character.GetCurrentCharacterStatus();

        float hpRatio = 0f;

        // A zero base HP would divide by zero, so the ratio stays 0 and the bar empties. Example:
        // 50 of 200 HP with an initial scale of 0.8 gives 0.25 * 0.8 = 0.2.
        if (baseStatus.Hp != 0f)
        {
            hpRatio = currentStatus.Hp / baseStatus.Hp;
        }

        // Clamping keeps HP above the base value from stretching the bar past full, and negative
        // HP from flipping it.
        hpRatio = Mathf.Clamp(hpRatio, 0f, 1f);

        float scaleX = hpRatio * HpBarInitialScale;

        Vector3 localScale = hpBarTransform.localScale;
        localScale.x = scaleX;
        hpBarTransform.localScale = localScale;
    }

    private void DisplaySpBar(Character character)
    {
        Transform spBarTransform = this.transform.Find("MonsterInfo/StateSpBar/SpBar");
        

        if (spBarTransform == null)
        {
            return;
        }

        var characterSkillInfos
            = character.FindCharacterOnwedSkills(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_ULTRA);

        float spRatio = 1f;

        // With no ultra skills, or none activated, the SP bar is empty.
        if (characterSkillInfos == null)
        {
            spRatio = 0f;
        }
        else
        {
            // Only the first activated skill in the list drives the bar.
            var ultimateSkill
                = characterSkillInfos.Find(x => x.SkillIsActivated == true);

            if (ultimateSkill == null)
            {
                spRatio = 0f;
            }
            else
            {
                float coolTime = ultimateSkill.GetCooltime();

                // A zero cooldown counts as fully charged. Otherwise the ratio is AttackableTime
                // over the cooldown, e.g. 3 / 12 = 0.25 of the bar's initial scale.
                if (coolTime == 0f)
                {
                    spRatio = 1f;
                }
                else
                {
                    spRatio = ultimateSkill.AttackableTime / coolTime;
                }
            }
        }

        spRatio = Mathf.Clamp(spRatio, 0f, 1f);

        float scaleX = spRatio * SpBarInitialScale;

        Vector3 localScale = spBarTransform.localScale;
        localScale.x = scaleX;
        spBarTransform.localScale = localScale;
    }

    private void DisplayLevelAndName(Character character)
    {
        var charName = character.CharacterGameData.FindCharacterFullName();

        // Name and level are rewritten every frame through UpdateBars, so a level change shows
        // without a new hit.
        TextMeshSetter.SetText(this.transform, "MonsterInfo/NameText", charName);

        var charLevel = "Lv " + character.CharacterGameData.char_level;

        TextMeshSetter.SetText(this.transform, "MonsterInfo/LvText", charLevel);
    }

    private void UpdateBars()
    {
        if (TopDisplayData == null)
        {
            return;
        }

        DisplayHpBar(TopDisplayData.DisplayCharacter);
        DisplaySpBar(TopDisplayData.DisplayCharacter);
        DisplayLevelAndName(TopDisplayData.DisplayCharacter);
    }

    private void Shirink()
    {
        // Walks backwards so that RemoveAt never shifts entries not yet visited. Entries whose
        // character reference now compares equal to null are dropped.
        for (int index = DisplayList.Count - 1; index >= 0; --index)
        {
            DisplayData displayData = DisplayList[index];
            if (displayData.DisplayCharacter == null)
            {
                DisplayList.RemoveAt(index);
            }
        }
    }

    private void ComputeImportantWeights()
    {
        for (int index = DisplayList.Count - 1; index >= 0; --index)
        {
            DisplayData displayData = DisplayList[index];
            displayData.ComputeImportantWeight();
        }
    }

    /// <summary>
    /// One tracked enemy, with the game time of its last hit and its computed display weight.
    /// </summary>
    private class DisplayData
    {
        public Character DisplayCharacter;
        public float RefreshedTime;
        public float ImportantWeight;

        /// <summary>
        /// Lowers the weight by 1 / (1 + Index * 0.25); at the default of 0 the factor is 1.
        /// </summary>
        public int Index;
        public int StarLevel;

        private float RefreshedTimeToDurationTime()
        {
            // Seconds since the last hit in scaled game time, so it stops growing while
            // Time.timeScale is 0.
            float durationTime = Time.time - RefreshedTime;
            return durationTime;
        }

        public float CompurteCharacterImportantValue()
        {
            // Null or dead characters weigh 0 and sink to the end of the sort, but they stay
            // listed until their reference becomes null.
            if (DisplayCharacter == null)
            {
                return 0f;
            }

            if (DisplayCharacter.IsDead() == true)
            {
                return 0f;
            }

            CharacterInfo charInfo = DisplayCharacter.CharacterGameData.PrefabCharacterInfo;
            // Uses the prefab's base stats, not current HP, so an enemy's weight does not drop as
            // it takes damage.
            return charInfo.CharacterBaseHp * charInfo.CharacterBasePw;
        }

        public void ComputeImportantWeight()
        {
            float durationTime = RefreshedTimeToDurationTime();
            // The time factor is 1 for a hit just now, 0.5 after 4 seconds and 0.25 after 12
            // seconds.
            float timeWeight = 1f / (1.0f + durationTime * 0.25f);

            float charWeight = CompurteCharacterImportantValue();
            
            float indexWeight = 1f / (1.0f + Index * 0.25f);

            // Example: HP 100 * power 10 = 1000, hit 4 s ago, gives 500. A weaker 50 * 8 = 400 hit
            // just now stays at 400, so the stronger target stays on top.
            ImportantWeight
                = charWeight * timeWeight * indexWeight;
        }
    }

    private void RefreshDisplayList(Character focusingCharacter)
    {
        // Entries are matched by reference, so a character gets at most one entry; a repeat hit
        // only resets its time.
        int dispayDataIndex
            = DisplayList.FindIndex(x => x.DisplayCharacter == focusingCharacter);

        if (dispayDataIndex == -1)
        {
            DisplayData displayData = new DisplayData();
            displayData.RefreshedTime = Time.time;
            displayData.DisplayCharacter = focusingCharacter;

            DisplayList.Add(displayData);
        }
        else
        {
            DisplayList[dispayDataIndex].RefreshedTime = Time.time;
        }

        Shirink();
        // Every entry is recomputed because each one's time factor depends on the current
        // Time.time.
        ComputeImportantWeights();

        // 가장 중요한 데이터 표시하기
        DisplayList.Sort(delegate(DisplayData x, DisplayData y)
        {
            // Passing y before x sorts in descending order, putting the heaviest entry at index 0.
            return BasicCompare.CompareFloat(y.ImportantWeight, x.ImportantWeight);
        }
        );

        if (DisplayList.Count == 0)
        {
            TopDisplayData = null;
            GameObjectActiveSetter.SetActive(this.transform, "MonsterInfo", false);
        }
        else
        {
            // The panel is activated on every hit, while the icon below changes only when the top
            // entry differs.
            GameObjectActiveSetter.SetActive(this.transform, "MonsterInfo", true);

            if (TopDisplayData != DisplayList[0])
            {
                TopDisplayData = DisplayList[0];

                // 캐릭터 정보 바꾸기
                ChangeCharacerInfo(TopDisplayData);
            }
        }
    }

    private void ChangeCharacerInfo(DisplayData displayData)
    {
        CharacterInfo charInfo = displayData.DisplayCharacter.CharacterGameData.PrefabCharacterInfo;

        // Icon slots are keyed by the name of the prefab's CharacterInfo object, both for the
        // lookup and for activation.
        string characterCode = charInfo.name;

        Transform slots
            = this.transform.Find("MonsterInfo/MonsterIcon/IconSlots");
        if (slots == null)
        {
            return;
        }

        // 없으면 캐릭터 icon을 생성한다.
        Transform charHeadIcon = slots.Find(characterCode);
        // A head icon is spawned only when no slot has this code, using the star level of the
        // character that first brings it to the top; later characters with the same code reuse
        // that slot.
        if (charHeadIcon == null)
        {
            GameObject charHeadIconObject
                = GuiCharacterSpawner.SpawnCharacterHeadIcon
                (characterCode, displayData.DisplayCharacter.CharacterGameData.star_level);

            if (charHeadIconObject != null)
            {
                charHeadIconObject.transform.AttachKeepingLocal(slots);
            }
        }

        // 현재 캐릭터 icon 만 활성화시킨다.
        foreach (Transform slot in slots)
        {
            // Only the slot whose name equals the code stays active, so a spawned icon shows only
            // if its object carries that name.
            slot.gameObject.SetActive(slot.name == characterCode);
        }
    }
}
