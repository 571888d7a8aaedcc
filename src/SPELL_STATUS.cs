/// <summary>
/// Slots of the status buffer that status spells add up (StatusSpellInfo.CreateStatusClearBuffer),
/// in the order of the AssistStatus fields. STATUS_SPELL_TYPE indexes the same buffer.
/// </summary>
public enum SPELL_STATUS
{
    HP,
    PW,
    SPEED,
    PD,
    MD,
    CRI,
    BS,
    AS,
    /// <summary>
    /// Ratio_Hp spells turn into Hp when assigned, so this slot stays at its clear value.
    /// </summary>
    HPRATIO,
    PWRATIO,
    SPEEDRATIO,
    RATIO_COOLTIME,
    RATIO_SKILLSPEED,
    RVRATIO_PD,
    RVRATIO_MD,
    DODGE,
    PDP,
    MDP,
}
