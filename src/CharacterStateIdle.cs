/*
 * Idle state: it stops the owner's movement on entry and, after an optional wait counted down in
 * frame time, hands each update's decision to the AI brain. The death and grabbed states derive
 * from this class.
 */
using UnityEngine;

public class CharacterStateIdle : CharacterState
{
    public class CharacterStateIdleParams : CharacterStateParams {
        public float    WaitTime;

        public CharacterStateIdleParams() { }

        public override CharacterStateParams Duplicate() {
            return base.Duplicate();
        }

        public override JSONObject ExportToJsonObject(Character ownerCharacter) {			
            JSONObject jsonData = base.ExportToJsonObject(ownerCharacter);

            jsonData.AddField("WaitTime", WaitTime);

            return jsonData;
        }

        public override void ImportFromJsonObject(Character ownerCharacter, JSONObject jsonData) {
            base.ImportFromJsonObject(ownerCharacter, jsonData);

            jsonData.GetField(ref WaitTime, "WaitTime", 0.0f);
        }
    } // CharacterStateIdleParams

    
    /// <summary>
    /// The WaitTime in these params is decremented in place by OnUpdateState, so each params object
    /// supports only one wait.
    /// </summary>
    private CharacterStateIdleParams ThisStateParams;


    public override CharacterStateParams OnEnterState()
    {
        ThisStateParams = (CharacterStateIdleParams)StateParams;

        if (StateManager.OwnerCharacter == null) {
            return null;
        }

        // The idle animation is restarted only when arriving from a different state; an
        // idle-to-idle transition keeps it playing.
        if (StateManager.GetPrevCharacterState() != this)
        {
            StateManager.OwnerCharacter.PlayAnimation("Idle");
        }

        StateManager.OwnerCharacter.CharacterMovement.Command_InternalStop();

        return null;
    }
    
    /// <summary>
    /// While WaitTime is positive it is reduced by frame time and nothing is returned. For example,
    /// a WaitTime of 0.5 s skips the brain for about 30 frames at 60 fps; after that every update
    /// returns what Think proposes, where null means stay idle.
    /// </summary>
    public override CharacterStateParams OnUpdateState()
    {
        if (0.0f < ThisStateParams.WaitTime)
        {
            ThisStateParams.WaitTime -= Time.deltaTime;
        } else {
            return StateManager.AiBrain.Think();
        }

        return null;
    }

    public override void OnExitState()
    {
        // nothing
    }

    public override CHARACTER_AI_PATTERN GetClassAiPattern() { return CHARACTER_AI_PATTERN.AI_IDLE; }

    public static CharacterStateParams MakeStateParams()
    {
        return new CharacterStateIdleParams { AiPattern = CHARACTER_AI_PATTERN.AI_IDLE, WaitTime = 0.0f };
    }

    public static CharacterStateParams MakeStateParams(float waitTime)
    {
        return new CharacterStateIdleParams { AiPattern = CHARACTER_AI_PATTERN.AI_IDLE, WaitTime = waitTime };
    }

    // packet sniffing for PvP
    public static CharacterStateParams NewStateParams()
    {
        CharacterStateParams stateParams = new CharacterStateIdleParams();
        stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_IDLE;
        return stateParams;
    }
} // CharacterStateIdle
