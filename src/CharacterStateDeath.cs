/*
 * Death state. On entry it clears spell effects, marks the owner dead, tints the avatar dark grey,
 * plays the death animation and moves the avatar's "root" descendants to the "DeathSprites"
 * sorting layer. Two animation callbacks drive the rest: OnAnimToDeathVanish starts a fade that
 * each update blends toward a translucent grey over 0.17 s, and OnDeathAnimationEnd makes the next
 * update dispose of the character. Disposal depends on the owner troop's destroy type, and
 * DeathIsProcessed keeps the deactivation path from running twice.
 */
using UnityEngine;

public class CharacterStateDeath : CharacterStateIdle
{
    /// <summary>
    /// Adds the attacker's id to the base params, written under "AttackerCharacterId" and read back
    /// as 0 when that field is absent.
    /// </summary>
    public class CharacterStateDeathParams : CharacterStateParams {
        public ulong    AttackerCharacterId;

        public CharacterStateDeathParams() { }

        public override CharacterStateParams Duplicate() {
            return base.Duplicate();
        }

        public override JSONObject ExportToJsonObject(Character ownerCharacter) {			
            JSONObject jsonData = base.ExportToJsonObject(ownerCharacter);

            jsonData.AddField("AttackerCharacterId", AttackerCharacterId);

            return jsonData;
        }

        public override void ImportFromJsonObject(Character ownerCharacter, JSONObject jsonData) {
            base.ImportFromJsonObject(ownerCharacter, jsonData);

            jsonData.GetField(ref AttackerCharacterId, "AttackerCharacterId", 0UL);
        }
    } // CharacterStateDeathParams

    private bool DeathAnimationIsEnd;

    private bool DeathIsProcessed;

    private Color ToDeathColor;

    private bool StartVanish;
    private float DeathVanishColorTime;
    private const float DeathVanishColorTimeAfter = 0.17f;

    private Color ToVanishColor;

    public override CharacterStateParams OnEnterState()
    {
        DeathAnimationIsEnd = false;
        DeathIsProcessed = false;

        DeathVanishColorTime = 0.0f;

        // Dark grey and fully opaque; the vanish target below is the same grey with alpha 0.3, so
        // the first part of the fade changes only transparency.
        ToDeathColor = new Color(0.3f, 0.3f, 0.3f, 1.0f);

        ToVanishColor = ToDeathColor;
        ToVanishColor.a = 0.3f;
        StartVanish = false;

        if (StateManager.OwnerCharacter == null) {
            return null;
        }

        StateManager.OwnerCharacter.GetSpellManager().RemoveAllSpellEffectObject();

        StateManager.OwnerCharacter.SetAliveState(CHARACTER_ALIVE_STATE.DEAD);

        ChangeToDeathColor();

        StateManager.OwnerCharacter.PlayAnimation("Death");
        AnimationState anim = StateManager.OwnerCharacter.GetAnimationState("Death");
        // When the owner has no Death animation state, disposal runs immediately instead of
        // waiting for OnDeathAnimationEnd.
        if (anim == null)
        {
            ProcessCharacterDestory();
        }

        GameObject avatarGameObject = StateManager.OwnerCharacter.FindAvatarGameObject();
        if (avatarGameObject != null)
        {
            Transform root = avatarGameObject.transform.Find("root");
            if (root != null)
            {
                LayerUtil.SetDescendantSortingLayer(root, "DeathSprites");
            }
        }

        return null;
    }

    private void UpdateDeathColor()
    { 
        float deltaTime = StateManager.OwnerCharacter.GetDeltaTime();
        if (StartVanish)
        {
            DeathVanishColorTime += deltaTime;
            ChangeToVanishColor();
        }
    }

    private void ChangeToDeathColor()
    {
        StateManager.OwnerCharacter.SetCharacterColorTime(0.0f);
        StateManager.OwnerCharacter.PaintAvatar(ToDeathColor);
    }

    private void ChangeToVanishColor()
    {
        // Ratio is the elapsed fade time over 0.17 s, clamped to 1. For example, after 0.085 s it
        // is 0.5, giving alpha 0.65 between 1.0 and 0.3. At the clamp the alpha is forced to 0, so
        // the avatar ends fully transparent rather than at 0.3.
        float blendRatio = Mathf.Min(1.0f, DeathVanishColorTime / DeathVanishColorTimeAfter);
        Color blendVanishColor = Color.Lerp(ToDeathColor, ToVanishColor, blendRatio);

        if (blendRatio == 1.0f)
        {
            blendVanishColor.a = 0.0f;
        }

        // Repainting only on a change keeps the colour time from being reset every frame once the
        // fade has settled.
        if (StateManager.OwnerCharacter.GetPaintedColor() != blendVanishColor)
        {
            StateManager.OwnerCharacter.SetCharacterColorTime(0.0f);

            StateManager.OwnerCharacter.PaintAvatar(blendVanishColor);
        }
    }

    public override CharacterStateParams OnUpdateState()
    {
        if (StateManager.OwnerCharacter == null) {
            return null;
        }

        // After the deactivation path has run, updates do nothing, so neither the fade nor
        // disposal is repeated.
        if (DeathIsProcessed)
        {
            return null;
        }

        UpdateDeathColor();

        if (DeathAnimationIsEnd)
        {
            ProcessCharacterDestory();
            return null;
        }

        return null;
    }

    public override void OnExitState()
    {
        if (!DeathIsProcessed)
        {
            ProcessCharacterDestory();
        }
    }

    /// <summary>
    /// Returns without effect if the owner or its troop is missing. In the IMMEDIATE case the
    /// character is removed from the troop and its GameObject destroyed, and DeathIsProcessed stays
    /// false. Otherwise the object is deactivated, repainted white and flagged as processed.
    /// </summary>
    private void ProcessCharacterDestory()
    {
        if (StateManager.OwnerCharacter == null) {
            return;
        }

        Troop ownerTroop = StateManager.OwnerCharacter.GetOwnerTroop();
        if (ownerTroop == null) {
            return;
        }
        if(ownerTroop.GetCharacterDestroyType() == CHARACTER_DESTORY_TYPE.IMMEDIATE)
        {
            ownerTroop.RemoveCharacter(StateManager.OwnerCharacter);
            UnityEngine.Object.Destroy(StateManager.OwnerCharacter.gameObject);
        }
        else
        {
            StateManager.OwnerCharacter.gameObject.SetActive(false);

            StateManager.OwnerCharacter.SetCharacterColorTime(0.0f);
            StateManager.OwnerCharacter.PaintAvatar(Color.white);

            DeathIsProcessed = true;
        }
    }

    public void OnDeathAnimationEnd()
    {
        DeathAnimationIsEnd = true;
    }

    public void OnAnimToDeathVanish()
    {
        StartVanish = true;
    }

    /// <summary>
    /// Entry point for callers outside the state machine; it does nothing once the deactivation
    /// path has already run.
    /// </summary>
    public void ForceProcessCharacterDestory()
    {
        if (!DeathIsProcessed)
        {
            ProcessCharacterDestory();
        }
    }

    public override CHARACTER_AI_PATTERN GetClassAiPattern() { return CHARACTER_AI_PATTERN.AI_DEATH; }

    public static CharacterStateParams MakeStateParams(ulong attackCharacterId)
    {
        return new CharacterStateDeathParams { AiPattern = CHARACTER_AI_PATTERN.AI_DEATH, AttackerCharacterId = attackCharacterId };
    }

    public static CharacterStateParams NewStateParams()
    {
        return new CharacterStateDeathParams { AiPattern = CHARACTER_AI_PATTERN.AI_DEATH };
    }
} // CharacterStateDeath
