/// <summary>
/// How a character moves: no physics, walking on the ground, or flying at its height.
/// </summary>
public enum CHARACTER_PHYSICS_TYPE
{
    CHARACTER_PHYSICS_NONE,
    CHARACTER_PHYSICS_WALK,
    CHARACTER_PHYSICS_FLY,
}
