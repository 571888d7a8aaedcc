using UnityEngine;
using System;

/// <summary>
/// How each STATUS_SPELL_TYPE is summed into the status buffer. A spell value is zero-based
/// (0 = no change): flat values and ratios add up, cooldown and damage-received factors shrink by
/// (1 - value), and skill speed grows by (1 + value). Example: two Ratio_Cooltime spells of 0.2
/// give 0.8 * 0.8 = 0.64 of the cooldown.
/// </summary>
public class StatusSpellInfo
{
    public class StateInfo
    {
        public STATUS_SPELL_OP_TYPE OpType;
        /// <summary>
        /// Added to the spell value before it is applied.
        /// </summary>
        public float ZeroBaseToSpellValue;

        public StateInfo(STATUS_SPELL_OP_TYPE opType, float zeroBaseToSpellValue)
        {
            OpType = opType;
            ZeroBaseToSpellValue = zeroBaseToSpellValue;
        }
    }

    /// <summary>
    /// Indexed by STATUS_SPELL_TYPE.
    /// </summary>
    private static readonly StateInfo[] StateInfos = new StateInfo[] {
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Hp
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Pw
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Speed
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Pd
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Md
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Cri
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Bs
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // As
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Ratio_Hp
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Ratio_Pw
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Ratio_Speed
        new StateInfo(STATUS_SPELL_OP_TYPE.RV_MULTIPLY, 0.0f),     // Ratio_Cooltime
        new StateInfo(STATUS_SPELL_OP_TYPE.MULTIPLY, 1.0f),        // Ratio_SkillSpeed
        new StateInfo(STATUS_SPELL_OP_TYPE.RV_MULTIPLY, 0.0f),     // RvRatio_Pd
        new StateInfo(STATUS_SPELL_OP_TYPE.RV_MULTIPLY, 0.0f),     // RvRatio_Md
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Dodge
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Pdp
        new StateInfo(STATUS_SPELL_OP_TYPE.PLUS, 0.0f),            // Mdp
    };

    public static StateInfo GetStateInfo(STATUS_SPELL_TYPE statusSpellType)
    {
        return StateInfos[(int)statusSpellType];
    }

    /// <summary>
    /// One slot per SPELL_STATUS: 0 where spells add, 1 where they multiply.
    /// </summary>
    public static float[] CreateStatusClearBuffer()
    {
        float[] statusBuffer = new float[Enum.GetValues(typeof(SPELL_STATUS)).Length];
        for (int i = 0; i < statusBuffer.Length; ++i)
        {
            if (StateInfos[i].OpType == STATUS_SPELL_OP_TYPE.PLUS)
            {
                statusBuffer[i] = 0.0f;
            }
            else
            {
                statusBuffer[i] = 1.0f;
            }
        }
        return statusBuffer;
    }
}
