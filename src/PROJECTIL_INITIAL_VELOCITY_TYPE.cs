/// <summary>
/// How a projectile's starting velocity is chosen.
/// </summary>
public enum PROJECTIL_INITIAL_VELOCITY_TYPE
{
    INITIAL_USING_VELOCITY,
    INITIAL_USING_FORCE,
    INITIAL_USING_TARGET,
    INITIAL_USING_TARGET_LOCATION,
}
