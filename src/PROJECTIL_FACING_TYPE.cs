/// <summary>
/// The local axis a projectile faces along. The value indexes the facing-vector table that
/// Projectile.Start builds, so the order must match it.
/// </summary>
public enum PROJECTIL_FACING_TYPE
{
    FACING_NO_FACING,
    FACING_X,
    FACING_Y,
    FACING_Z,
    FACING_MINUS_X,
    FACING_MINUS_Y,
    FACING_MINUS_Z,
}
