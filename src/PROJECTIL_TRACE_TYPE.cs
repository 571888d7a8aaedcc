/// <summary>
/// When a projectile starts steering toward its target.
/// </summary>
public enum PROJECTIL_TRACE_TYPE
{
    TRACE_NONE,
    TRACE_AFTER_TIME,
    TRACE_AFTER_TOWARD_DOWN,
}
