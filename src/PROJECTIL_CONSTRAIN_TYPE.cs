/// <summary>
/// How a projectile's rotation is held while it flies.
/// </summary>
public enum PROJECTIL_CONSTRAIN_TYPE
{
    CONSTRAIN_NO_CONSTRAIN,
    CONSTRAIN_Z,
}
