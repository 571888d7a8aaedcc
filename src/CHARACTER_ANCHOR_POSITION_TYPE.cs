/// <summary>
/// Point on a character that effects and UI attach to.
/// </summary>
public enum CHARACTER_ANCHOR_POSITION_TYPE
{
    CHARACTER_ANCHOR_BASE,
    CHARACTER_ANCHOR_BODY,
    CHARACTER_ANCHOR_HEAD,
}
