/// <summary>
/// The pattern a character state stands for. The value doubles as the index of the state in
/// CharacterStateManager.CharacterStateList (16 slots, 0 to 15) and travels as an int in relay
/// packets and exported state params, so the order must stay.
/// </summary>
public enum CHARACTER_AI_PATTERN
{
    AI_NONE,
    AI_IDLE,
    AI_DAMAGE,
    AI_STUN,
    AI_USER_CONTROL,
    AI_MOVE_FOR_ATTACK,
    AI_MOVE_BACK_MY_POSITION,
    AI_MOVE_TO,
    AI_MOVE_TO_FIGHTING_POINT,
    AI_MOVE_TO_FIGHTING_LINE,
    AI_ATTACK_TARGET,
    AI_SKILL_DIRECTING_READY,
    AI_GRABBED,
    AI_DEATH,
    AI_SPAWN_UNMOVED,
    /// <summary>
    /// Reported by states that only group other states (such as CharacterStateMove).
    /// </summary>
    AI_NONE_TERMINAL,
}
