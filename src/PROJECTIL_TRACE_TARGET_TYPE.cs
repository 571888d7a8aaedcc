/// <summary>
/// What a tracing projectile follows.
/// </summary>
public enum PROJECTIL_TRACE_TARGET_TYPE
{
    TRACING_ACTOR,
}
