/*
 * Grabbed state: the owner is held beside a grabber character for a limited time. Entry copies the
 * release time, adds a "Grab" anim-speed spell with speed 0 and restarts the damage animation.
 * Each update places the owner relative to the grabber, records the grabber's location and counts
 * down the hold, returning idle when it expires or the grabber is cleared. Exit calls
 * ReleaseGrabbed, which drops the owner at the last recorded grabber location and removes the
 * spell by the sender id saved on entry.
 */
using UnityEngine;

public class CharacterStateGrabbed : CharacterStateIdle
{
    /// <summary>
    /// Carries the grabber, positions, hold time and skill name. The grabber is written with
    /// CharacterToJSONObject and resolved by CharacterFromJSONObject on import; a missing time or
    /// name defaults to 0 or an empty string.
    /// </summary>
    public class CharacterStateGrabbedParams : CharacterStateParams {
        public Character    GrabberCharacter;
        public Vector3      GrabbedBasePosition;
        public Vector3      GrabberCharacterLocation;
        public float        GrabReleaseTime;
        public string       GrabbedSkillName;

        public CharacterStateGrabbedParams() { }

        public override CharacterStateParams Duplicate() {
            return base.Duplicate();
        }

        public override JSONObject ExportToJsonObject(Character ownerCharacter) {			
            JSONObject jsonData = base.ExportToJsonObject(ownerCharacter);

            jsonData.AddField("GrabberCharacter",           CharacterToJSONObject(GrabberCharacter));
            jsonData.AddField("GrabbedBasePosition",        Vector3ToJSONObject(GrabbedBasePosition));
            jsonData.AddField("GrabberCharacterLocation",   Vector3ToJSONObject(GrabberCharacterLocation));
            jsonData.AddField("GrabReleaseTime",            GrabReleaseTime);
            jsonData.AddField("GrabbedSkillName",           GrabbedSkillName);

            return jsonData;
        }

        public override void ImportFromJsonObject(Character ownerCharacter, JSONObject jsonData) {
            base.ImportFromJsonObject(ownerCharacter, jsonData);

            GrabberCharacter = CharacterFromJSONObject(jsonData.GetField("GrabberCharacter"));

            GrabbedBasePosition = Vector3FromJSONObject(jsonData.GetField("GrabbedBasePosition"));

            GrabberCharacterLocation = Vector3FromJSONObject(jsonData.GetField("GrabberCharacterLocation"));

            jsonData.GetField(ref GrabReleaseTime, "GrabReleaseTime", 0.0f);

            jsonData.GetField(ref GrabbedSkillName, "GrabbedSkillName", string.Empty);
        }
    } // CharacterStateGrabbedParams

    /// <summary>
    /// Cast from StateParams on entry, so params given with AI_GRABBED must be
    /// CharacterStateGrabbedParams or the cast throws.
    /// </summary>
    private CharacterStateGrabbedParams ThisStateParams;

    /// <summary>
    /// Countdown copy of GrabReleaseTime; the params value itself stays unchanged and is also
    /// passed to the spell.
    /// </summary>
    private float GrabbedReleaseTime;
    /// <summary>
    /// The grabber's id, kept for removing the grab spell once the grabber is cleared.
    /// </summary>
    private ulong GrabberCharacterId;


    public override CharacterStateParams OnEnterState()
    {
        ThisStateParams = (CharacterStateGrabbedParams)StateParams;

        GrabbedReleaseTime = ThisStateParams.GrabReleaseTime;

        if (StateManager.OwnerCharacter == null) {
            return null;
        }

        AddGrabbedSpell();

        StateManager.OwnerCharacter.PlayAnimation("Damage");
        StateManager.OwnerCharacter.JumpAnimationTo("Damage", 0.0f);
        AnimationState animationState = StateManager.OwnerCharacter.GetAnimationState("Damage");

        return null;
    }

    public override CharacterStateParams OnUpdateState()
    {
        if (StateManager.OwnerCharacter == null) {
            return null;
        }

        // While a grabber is set, the owner's transform is moved each frame to the grabber's base
        // position offset by ComputeCharacterDirection toward GrabbedBasePosition, converted to a
        // centre position.
        if (ThisStateParams.GrabberCharacter != null)
        {
            Vector3 direction = ThisStateParams.GrabberCharacter.ComputeCharacterDirection(ThisStateParams.GrabbedBasePosition);
            Vector3 basePosition = ThisStateParams.GrabberCharacter.GetCharacterBasePosition() + direction;

            StateManager.OwnerCharacter.transform.position = StateManager.OwnerCharacter.GetCharacterCenterPositionFromBasePosition(basePosition);

            ThisStateParams.GrabberCharacterLocation = ThisStateParams.GrabberCharacter.transform.position;

            // For example, a GrabReleaseTime of 1.5 s at 60 fps lasts about 90 updates. On the
            // update where it reaches zero the grabber is cleared, and idle is returned in that
            // same call.
            GrabbedReleaseTime -= Time.deltaTime;
            if (GrabbedReleaseTime <= 0.0f)
            {
                ThisStateParams.GrabberCharacter = null;
                GrabbedReleaseTime = 0.0f;
            }
        }

        if (ThisStateParams.GrabberCharacter == null)
        {
            return CharacterStateIdle.MakeStateParams();
        }

        return null;
    }

    public void ReleaseGrabbed()
    {
        ThisStateParams.GrabberCharacter = null;
        ThisStateParams.GrabbedBasePosition = Vector3.zero;

        if (StateManager.OwnerCharacter == null) {
            return;
        }

        Vector3 grabberCharacterLocation = ThisStateParams.GrabberCharacterLocation;
        // The drop point is the last recorded grabber location, with its height replaced by the
        // owner's current base height clamped to no lower than 0.
        float heightOfTerrainLevel = Mathf.Max(StateManager.OwnerCharacter.GetCharacterBasePosition().y, 0);
        grabberCharacterLocation.y = heightOfTerrainLevel;

        Vector3 grabberCharacterCenterLocation = StateManager.OwnerCharacter.GetCharacterCenterPositionFromBasePosition(grabberCharacterLocation);

        Vector3 deltaPosition = StateManager.OwnerCharacter.transform.position - grabberCharacterCenterLocation;
        StateManager.OwnerCharacter.transform.position = grabberCharacterCenterLocation;

        RemoveGrabbedSpell();
    }
    
    /// <summary>
    /// Runs on every exit, including the exit caused by the timer, so the drop and the spell
    /// removal happen once per exit.
    /// </summary>
    public override void OnExitState()
    {
        ReleaseGrabbed();
    }

    private void AddGrabbedSpell()
    {
        CharacterSpellManager spellManager = StateManager.OwnerCharacter.GetSpellManager();
        if (spellManager == null) {
            return;
        }

        CharacterSpellAnimSpeed animSpeedSpell = CharacterSpellManager.CreateSpellObject<CharacterSpellAnimSpeed>(CHARACTER_SPELL_TYPE.SPELL_ANIM_SPEED);
        if (animSpeedSpell == null) {
            return;
        }

        animSpeedSpell.InitSpellObject("Grab", ThisStateParams.GrabReleaseTime, ThisStateParams.GrabberCharacter);
        // The sender id is read from the spell right after initialization, so RemoveGrabbedSpell
        // can match the same spell after the grabber reference has been cleared.
        GrabberCharacterId = animSpeedSpell.GetSpellSender();
        animSpeedSpell.InitSpellCycleContext(null);
        animSpeedSpell.SpeedValue = 0.0f;

        spellManager.AddSpell(animSpeedSpell);
    }

    private void RemoveGrabbedSpell()
    {
        CharacterSpellManager spellManager = StateManager.OwnerCharacter.GetSpellManager();
        if (spellManager == null) {
            return;
        }

        spellManager.RemoveSpellObject(CHARACTER_SPELL_TYPE.SPELL_ANIM_SPEED, "Grab", GrabberCharacterId);
    }

    public override CHARACTER_AI_PATTERN GetClassAiPattern() { return CHARACTER_AI_PATTERN.AI_GRABBED; }

    /// <summary>
    /// Builds fully populated params. NewStateParams below builds an instance with only the pattern
    /// set, leaving every other field at its default.
    /// </summary>
    public static CharacterStateGrabbedParams MakeStateParams(Character grabberCharacter, Vector3 grabbedBasePosition, Vector3 grabberCharacterLocation, float grabReleaseTime, string grabbedSkillName)
    {
        return new CharacterStateGrabbedParams { GrabberCharacter = grabberCharacter, GrabbedBasePosition = grabbedBasePosition, GrabberCharacterLocation = grabberCharacterLocation, GrabReleaseTime = grabReleaseTime, GrabbedSkillName = grabbedSkillName, AiPattern = CHARACTER_AI_PATTERN.AI_GRABBED };
    }

    // packet sniffing for PvP
    public static CharacterStateParams NewStateParams()
    {
        CharacterStateParams stateParams = new CharacterStateGrabbedParams();
        stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_GRABBED;
        return stateParams;
    }

} // CharacterStateGrabbed
