using UnityEngine;

/// <summary>
/// HP bar shown over a character's head in the stage. The "StateHpBar/HpBar" child is scaled on x
/// by the character's current HP over its base HP, from the width it was authored with.
/// </summary>
public class StageCharacterHpBarUi : MonoBehaviour
{
    private Character OwnerCharacter;
    private Transform HpBarTransform;
    private float HpBarInitialScale = 1f;

    public void InitializeUi(Character ownerCharacter)
    {
        OwnerCharacter = ownerCharacter;

        HpBarTransform = this.transform.Find("StateHpBar/HpBar");
        if (HpBarTransform != null)
        {
            HpBarInitialScale = HpBarTransform.localScale.x;
        }

        DisplayHpBar();
    }

    void Update()
    {
        DisplayHpBar();
    }

    private void DisplayHpBar()
    {
        if (OwnerCharacter == null || HpBarTransform == null)
        {
            return;
        }

        AssistStatus baseStatus = OwnerCharacter.GetBaseStatus();
        AssistStatus currentStatus = OwnerCharacter.GetCurrentCharacterStatus();

        // A zero base HP shows an empty bar instead of dividing by zero.
        float hpRatio = 0f;
        if (baseStatus.Hp != 0f)
        {
            hpRatio = currentStatus.Hp / baseStatus.Hp;
        }
        hpRatio = Mathf.Clamp(hpRatio, 0f, 1f);

        Vector3 localScale = HpBarTransform.localScale;
        localScale.x = hpRatio * HpBarInitialScale;
        HpBarTransform.localScale = localScale;
    }
}
