/*
 * Shows the result of a reinforcement attempt on one of the local player's characters.
 * SetReinforcementResult stores the character id, part type and result. OnStart then spawns that
 * character's avatar into the Character child, where it loops Idle. DisplayReinforcementResultText
 * switches between the success and failed text objects, and PlayAnimation loops Success or Failed
 * on the avatar. DestroyAllDialogFObjects removes the avatar.
 */
using UnityEngine;

public class ReinforcementResultDialog : DialogBase {

    private ulong SelectedCharacterId;

    private string ReinforcementResultText;
    public string ResultSuccessText;
    public string ResultDecreaseLevelText;
    public string ResultDecrease2LevelText;
    public string ResultRetainLevelText;
    public string ResultVanishItemText;

    public string CharacterSortingLayerId;

    /// <summary>
    /// Uniform local scale applied to the avatar after it is attached.
    /// </summary>
    public float AvatarScale = 1.0f;

    private GameObject AvatarObject;
    
    private REINFORCEMENT_RESULT_TYPE ReinforcementResult;

    private REINFORCEMENT_PART_TYPE ReinforcementPartType;

    private bool CloseButtonIsActived = false;

    protected override void OnStart()
    {
        base.OnStart();
        SpawnCharacter();
    }

    /// <summary>
    /// Does nothing if there is no CloseButton child.
    /// </summary>
    private void ActiveCloseButton()
    {
        Transform closeButtonTransform = this.transform.Find("CloseButton");
        if (closeButtonTransform == null)
            return;

        closeButtonTransform.gameObject.SetActive(true);
    }

    /// <summary>
    /// RESULT_LEVEL_OFF uses the retain-level text. Any result outside the three cases returns an
    /// empty string, which is then passed to MultiLanguage.ToText.
    /// </summary>
    private string GetReinforcementResultText(REINFORCEMENT_RESULT_TYPE reinforcementResult)
    {
        string resultText = string.Empty;

        switch (reinforcementResult)
        {
            case REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_UP:
                resultText = ResultSuccessText;
                break;
            case REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_DOWN:
                resultText = ResultDecreaseLevelText;
                break;
            case REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_OFF:
                resultText = ResultRetainLevelText;
                break;
        }

        return resultText;
    }

    private void PlayAnimation(REINFORCEMENT_RESULT_TYPE resultType)
    {
        if (AvatarObject == null)
            return;

        string animationName = string.Empty;

        // Both level-off and level-down play Failed. Any other result leaves the name empty.
        switch (resultType)
        {
            case REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_OFF:
            case REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_DOWN:
                animationName = "Failed";
                break;
            case REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_UP:
                animationName = "Success";
                break;
        }

        GuiCharacterSpawner.PlayAvatarAnimation(AvatarObject, animationName, WrapMode.Loop);
    }

    /// <summary>
    /// Needs GameInfo, the character factory and the selected character's prefab info, and returns
    /// early when any of these is missing.
    /// </summary>
    private void DisplayReinforcementResultText()
    {
        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null)
            return;

        CharacterFactory factory = CharacterFactory.GetFactory();
        if (factory == null)
            return;
        
        DbCharacterInfo characterInfo = GetSelectedCharacter();
        CharacterInfo prefabCharacterInfo = characterInfo.PrefabCharacterInfo;
        if (prefabCharacterInfo == null)
            return;

        Transform successText = this.transform.Find("SuccessText");
        Transform failedText = this.transform.Find("FailedText");
        Transform displayTargetText;

        // Only a level-up shows SuccessText. Every other result shows FailedText, and the text is
        // written into whichever object is visible.
        if (ReinforcementResult == REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_UP)
        {
            if (successText != null)
            {
                successText.gameObject.SetActive(true);
            }

            if (failedText != null)
            {
                failedText.gameObject.SetActive(false);
            }

            displayTargetText = successText;
        }
        else
        {
            if (successText != null)
            {
                successText.gameObject.SetActive(false);
            }

            if (failedText != null)
            {
                failedText.gameObject.SetActive(true);
            }

            displayTargetText = failedText;
        }

        if (displayTargetText == null)
            return;

        TextMeshSetter.SetText(displayTargetText, MultiLanguage.ToText(gameObject, GetReinforcementResultText(ReinforcementResult)));
    }

    private void PlayReinforcementResult()
    {
        PlayAnimation(ReinforcementResult);
    }

    /// <summary>
    /// Returns null when the Character child is missing or the stored id is not among the player's
    /// characters. This is why SetReinforcementResult must run before OnStart.
    /// </summary>
    private GameObject SpawnCharacter()
    {
        Transform characterTransform = this.transform.Find("Character");
        if (characterTransform == null)
            return null;

        DbCharacterInfo characterInfo = GetSelectedCharacter();
        if (characterInfo == null)
            return null;

        UserData userData = GameInfo.GetMyUserData();
        int characterAvatarAnimationSizeRatio;

        AvatarObject = GuiCharacterSpawner.SpawnCharacterAvatar(userData, characterInfo, 1, string.Empty, CharacterSortingLayerId, out characterAvatarAnimationSizeRatio);
        if (characterTransform != null && AvatarObject != null)
        {
            LocalTransformData.AttachKeepingLocal(AvatarObject.transform, characterTransform);

            if (AvatarObject != null)
            {
                GuiCharacterSpawner.PlayAvatarAnimation(AvatarObject, "Idle", WrapMode.Loop);
            }
        }

        // Scale is set after attaching, so it overrides the kept local scale.
        if (AvatarObject != null)
            AvatarObject.transform.localScale = (Vector3.one * AvatarScale);

        return AvatarObject;
    }

    /// <summary>
    /// The foreach over a Transform visits direct children only, not deeper ones. The sorting layer
    /// is set only on children that have a Renderer.
    /// </summary>
    private static void SetChildrenLayer(Transform parentTransform, string layerName, string sortingLayerName)
    {
        int newLayer = LayerMask.NameToLayer(layerName);

        foreach (Transform childTransform in parentTransform)
        {
            childTransform.gameObject.layer = newLayer;

            if (childTransform.gameObject.GetComponent<Renderer>() != null)
            {
                childTransform.gameObject.GetComponent<Renderer>().sortingLayerName = sortingLayerName;
            }
        }
    }

    private void SetCharacterId(ulong characterId)
    {
        SelectedCharacterId = characterId;

        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null)
            return;
    }

    /// <summary>
    /// Looks the id up in the local player's character list. SpawnCharacter checks the result for
    /// null.
    /// </summary>
    private DbCharacterInfo GetSelectedCharacter()
    {
        UserData userData = GameInfo.GetMyUserData();
        DbCharacterInfo characterInfo = userData.DbCharacterInfoList.FindCharacter(SelectedCharacterId);
        return characterInfo;
    }

    /// <summary>
    /// Only stores state; nothing is shown until OnStart and the display methods run.
    /// </summary>
    public void SetReinforcementResult(ulong characterId, REINFORCEMENT_PART_TYPE partType, REINFORCEMENT_RESULT_TYPE reinforcementResult)
    {
        SetCharacterId(characterId);

        ReinforcementPartType = partType;
        ReinforcementResult = reinforcementResult;
    }

    /// <summary>
    /// Destroys the spawned avatar, if any, and clears the reference.
    /// </summary>
    public void DestroyAllDialogFObjects()
    {
        if (AvatarObject != null)
        {
            GameObject.Destroy(AvatarObject);
            AvatarObject = null;
        }
    }
}
