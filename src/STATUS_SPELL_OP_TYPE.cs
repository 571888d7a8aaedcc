/// <summary>
/// How a status spell's value is applied to its buffer slot.
/// </summary>
public enum STATUS_SPELL_OP_TYPE
{
    PLUS,
    MULTIPLY,
    RV_MULTIPLY,
}
