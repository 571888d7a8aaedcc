/// <summary>
/// The user's skill tree slots; USER_SKILL_TREE_MAX marks an attached type with no slot.
/// </summary>
public enum USER_SKILL_TREE_TYPE
{
    USER_SKILL_TREE_MAIN,
    USER_SKILL_TREE_ULTRA,
    USER_SKILL_TREE_SOCKET,
    USER_SKILL_TREE_MAX,
}
