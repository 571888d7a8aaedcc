/// <summary>
/// Whether a skill plays its branch animation while the branch-skill spell is on.
/// </summary>
public enum BRANCH_SKILL_TYPE
{
    BRANCH_NONE,
    BRANCH,
    BRANCH_AND_MOVING,
}
