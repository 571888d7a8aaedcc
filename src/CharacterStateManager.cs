/*
 * Per-character state machine component. It collects CharacterState components from its children
 * into a list indexed by AI pattern, and each UpdateState advances the AI brain and runs the
 * current state's update. A non-null params object returned by an update triggers a transition:
 * exit the old state, switch pattern, pass the params on and enter the new state, repeating while
 * OnEnterState returns further params. Local transitions are relayed to a multiplayer game when
 * one exists, while remote characters change state only through ChangeStateByRemoteUser.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterStateManager : MonoBehaviour {

    public const string CharacterAiChildObjectName = "CharacterAi";

    // 캐릭터가 갖는 인공지능의 타입
    // 이 값에 맞는 CharacterStateList 배열에 해당 CharacterState가 들어있다.
    private CHARACTER_AI_PATTERN CurrentAiPattern;

    // state들의 리스트
    public List<CharacterState> CharacterStateList = new List<CharacterState>();

    public Character   OwnerCharacter;

    /// <summary>
    /// Assigned by CreateAiBrain. UpdateState skips the brain when it is null, while the states
    /// call Think on it directly.
    /// </summary>
    public CharacterAi AiBrain;


    // 이전 캐릭터 상태
    private CharacterState PrevCharacterState;

    /// <summary>
    /// With no prefab, an existing child named CharacterAi is adopted. With a prefab, any such
    /// child is destroyed and a new instance is parented here under the same name. In both cases
    /// the CharacterAi component, if present, is given this manager as owner.
    /// </summary>
    public void CreateAiBrain(GameObject aiPrefab)
    {
        if (aiPrefab == null) {
            Transform aiTransform = transform.Find(CharacterAiChildObjectName);
            if (aiTransform == null) {
                return;
            }

            AiBrain = aiTransform.gameObject.GetComponent<CharacterAi>();
            if (AiBrain != null)
            {
                AiBrain.SetOwner(this);
            }
        } else {
            Transform aiTransform = transform.Find(CharacterAiChildObjectName);
            if (aiTransform != null)
            {
                // Unity's Destroy is deferred to the end of the frame, so the old child still
                // exists while the new instance is created.
                Destroy(aiTransform.gameObject);
            }

            GameObject aiObject = Object.Instantiate(aiPrefab) as GameObject;
            if (aiObject == null) {
                return;
            }
            aiObject.name = CharacterAiChildObjectName;

            aiObject.transform.parent = transform;

            AiBrain = aiObject.GetComponent<CharacterAi>();
            if (AiBrain != null)
            {
                AiBrain.SetOwner(this);
            }
        }
    }

    public CharacterState GetCurrentState()
    {
        // Patterns beyond the list length yield null; before GatherTerminalStates has filled the
        // list, every pattern does.
        if (CurrentAiPattern < (CHARACTER_AI_PATTERN)CharacterStateList.Count) {
            return CharacterStateList[(int)CurrentAiPattern];
        }
        return null;
    }
    /// <summary>
    /// Unlike GetCurrentState this indexes without a bounds check, so it relies on
    /// GatherTerminalStates having already filled the 16 slots.
    /// </summary>
    public CharacterState GetCharacterState(CHARACTER_AI_PATTERN aiPattern)
    {
        return CharacterStateList[(int)aiPattern];
    }

    /// <summary>
    /// Child states first gather their nested states into one flat list, each linked to this
    /// manager and its parent. Then, for each of the 16 pattern values, the first state whose class
    /// pattern matches fills that slot. The list index therefore equals the pattern number, and
    /// unmatched patterns hold null.
    /// </summary>
    public void GatherTerminalStates()
    {
        List<CharacterState> subCharacterStates = new List<CharacterState>();
        foreach (Transform child in transform) {
            CharacterState characterState = child.gameObject.GetComponent<CharacterState>();
            if (characterState == null) {
                continue;
            }

            characterState.GatherAllStates(subCharacterStates);
        }

        foreach (CharacterState state in subCharacterStates) {
            state.SetStateManager(this);
            state.LinkParentState();
        }

        for (int i = 0; i < 16; ++i) {
            CHARACTER_AI_PATTERN aiPattern = (CHARACTER_AI_PATTERN)i;

            int index = subCharacterStates.FindIndex(
                delegate(CharacterState x)
                {
                    return x.GetClassAiPattern() == aiPattern;
                }
            );

            if (index != -1) {
                CharacterState state = subCharacterStates[index];
                state.SetAiPattern(aiPattern);
                CharacterStateList.Add(state);
            } else {
                CharacterStateList.Add(null);
            }
        }
    }

    public void UpdateState()
    {
        // Thinking time advances by GameTimer's unscaled delta, whereas the states count their
        // timers down with Time.deltaTime.
        if (AiBrain != null) {
            AiBrain.UpdateThinkingTime(GameTimer.GetUnscaledDeltaTime());
            AiBrain.ThinkRealtime();
        }

        CharacterState aiState = GetCharacterState(CurrentAiPattern);
        if (aiState != null)
        {
            CharacterState.CharacterStateParams newStateParams = aiState.OnUpdateState();
            if (newStateParams != null)
            {
                ChangeState(newStateParams);
            }
        }
    }

    // 로컬에서의 state가 변할때는 state 교환후 패킷전송을 수행하고
    // 전송된 패킷을 받는 쪽에서는 state 교환만 수행한다.
    public void ChangeStateByRemoteUser(CharacterState.CharacterStateParams newStateParams)
    {
        ChangeCharacterState(newStateParams);
    }

    /// <summary>
    /// Remote characters ignore local requests. The state is changed first, and then the same
    /// params object is passed to the relay.
    /// </summary>
    public void ChangeState(CharacterState.CharacterStateParams newStateParams) {
        if (OwnerCharacter.IsRemoteCharacter()) {
            return;
        }

        ChangeCharacterState(newStateParams);

        MultiplayGame mpGame = MultiplayGame.GetMultiplayGame();
        if (mpGame != null) {
            mpGame.SendRelay_ChangeCharacterState(newStateParams, this);
        }
    }

    float LastChangedTime;
    List<CharacterState> DebugRecordStates = new List<CharacterState>();

    /// <summary>
    /// Transitions chain: each OnEnterState may return params for a further state, handled in the
    /// same call. A pattern with no state still becomes current and ends the chain, and the old
    /// state's exit still runs.
    /// </summary>
    void ChangeCharacterState(CharacterState.CharacterStateParams newStateParams) {
        while (newStateParams != null) {
            CharacterState oldState = GetCharacterState(CurrentAiPattern);
            CharacterState newState = GetCharacterState(newStateParams.AiPattern);

            // Debug : 최근 10개중 새로운 Ai Pattern으로 바뀌는 state이면 
            DebugRecordStates.Add(newState);
            // Only the 10 most recent target states are kept; the 11th addition drops the oldest.
            if (10 < DebugRecordStates.Count) {
                DebugRecordStates.RemoveAt(0);
            }

            LastChangedTime = Time.time;

            // 이전 state를 떠나고
            if (oldState != null) {
                oldState.OnExitState();
            }

            // 현재 Ai 타입을 변경후
            CurrentAiPattern = newStateParams.AiPattern;

            if (newState != null)
            {
                // 새로운 state로 진입한다.
                newState.OnSetStateParams(this, newStateParams);
                // Set before OnEnterState so the entering state can compare against it, as the
                // idle state does to decide whether to restart its animation.
                PrevCharacterState = oldState;
                newStateParams = newState.OnEnterState();
            } else {
                newStateParams = null;
            }
        }
    }

    public CharacterState GetPrevCharacterState()
    {
        return PrevCharacterState;
    }

    /// <summary>
    /// Each case asks the matching state class for a bare params object carrying its own pattern,
    /// and the log reports a class whose params carry a different pattern. Patterns that no case
    /// matches return null.
    /// </summary>
    public static CharacterState.CharacterStateParams CreateStateParams(CHARACTER_AI_PATTERN aiPattern) {
        CharacterState.CharacterStateParams newStateParams = null;
        switch(aiPattern) {
            case CHARACTER_AI_PATTERN.AI_NONE : {
                    CharacterStateNone.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_IDLE: {
                    newStateParams = CharacterStateIdle.NewStateParams();
                    break;
            }
            case CHARACTER_AI_PATTERN.AI_DAMAGE: {
                newStateParams = CharacterStateDamage.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_STUN: {
                newStateParams = CharacterStateStun.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_USER_CONTROL: {
                newStateParams = CharacterStateMoveUserControl.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_MOVE_FOR_ATTACK: {
                newStateParams = CharacterStateMoveForAttack.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_MOVE_BACK_MY_POSITION: {
                newStateParams = CharacterStateMoveBackMyPosition.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_MOVE_TO: {
                newStateParams = CharacterStateMoveTo.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_POINT: {
                newStateParams = CharacterStateMoveToFightingPoint.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE: {
                newStateParams = CharacterStateMoveToFightingLine.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_ATTACK_TARGET: {
                newStateParams = CharacterStateSkill.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_SKILL_DIRECTING_READY: {
                newStateParams = CharacterStateMoveSkillDirecting.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_GRABBED: {
                newStateParams = CharacterStateGrabbed.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_DEATH: {
                newStateParams = CharacterStateDeath.NewStateParams();
                break;
            }
            case CHARACTER_AI_PATTERN.AI_SPAWN_UNMOVED: {
                newStateParams = CharacterStateUnmovedSpawn.NewStateParams();
                break;
            }

            default: {
                    break;
            }
        }

        if (newStateParams != null && newStateParams.AiPattern != aiPattern) {
            Debug.Log("wrong ai pattern:" + aiPattern);
        }

        return newStateParams;
    }

} // CharacterStateManager
