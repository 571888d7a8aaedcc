/*
 * Editable component holding CombinePuzzleAutoGen's tuning: the generation settings it copies, and
 * per chain-character-type tables of chain length probabilities.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * 
 * 퍼즐 자동 생성 도구에 대한 셋업 정보
 * 
 */ 
public class CombinePuzzleAutoGenSetting : MonoBehaviour
{
    [Serializable]
    public class ChainCharacterBlockGoal
    {
        public CHAIN_CHARACTER_TYPE ChainCharacterType;
        /// <summary>
        /// Entry i is the chance of a goal of i+1 blocks, read cumulatively by SetUpNewGoal.
        /// </summary>
        public List<float> ChainBlockProbabilities = new List<float>();
    }

    public CombinePuzzleAutoGen.AutoGenSetting Setting = new CombinePuzzleAutoGen.AutoGenSetting();
    public List<ChainCharacterBlockGoal> ChainCharacterBlockGoals = new List<ChainCharacterBlockGoal>();

    public ChainCharacterBlockGoal FindChainCharacterBlockGoal(CHAIN_CHARACTER_TYPE chainCharacterType)
    {
        return ChainCharacterBlockGoals.Find(x => x.ChainCharacterType == chainCharacterType);
    }

}
