/*
 * A ThickCollisionBox with a FightingLineCount setting that defaults to 3.
 */
using UnityEngine;

public class FightingBox : ThickCollisionBox
{
    public int FightingLineCount = 3;

}
