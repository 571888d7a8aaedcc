/// <summary>
/// Which side a skill aims at. The values line up by number with the first five of
/// WeaponObject.WEAPON_TARGET_SIDE_TYPE, which casts them.
/// </summary>
public enum SKILL_TARGET_SIDE_TYPE
{
    TARGET_NONE,
    TARGET_ENEMY,
    TARGET_FRIEND,
    TARGET_FRIEND_INCLUDE_ME,
    TARGET_ME,
}
