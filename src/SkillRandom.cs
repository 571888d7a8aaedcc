using UnityEngine;

public class SkillRandom
{
    public int WeaponDepth = 0;                 // weapon의 트리구조상 depth(0~)
    public uint MyRandomSeed = 1;               // 내 공격단계에서 random seed
    public uint ChildRandomSeed = 1;            // 자식에게 할당해줄 seed

    public enum STATE_TYPE
    {
        CRI,
        DODGE,
        ATTACK_EXTENDER
    }

    public void SetRandomSeed(uint randomSeed, int weaponDepth = 0)
    {
        MyRandomSeed = randomSeed;
        ChildRandomSeed = randomSeed;
        WeaponDepth = weaponDepth;
    }

    /// <summary>
    /// Advances the child seed once per call, so each child handed a seed gets a different one in
    /// call order.
    /// </summary>
    public uint RefreshChildRandomSeed()
    {
        // depth가 짝수인 경우 default seed생성방법을 이용
        if (WeaponDepth % 2 == 0)
        {
            ChildRandomSeed = FixedRandom.GenNextSeed(ChildRandomSeed);
        }
        // depth가 홀수인 경우 Branch seed생성방법을 이용
        else
        {
            ChildRandomSeed = FixedRandom.GenBranchSeed(ChildRandomSeed);
        }

        return ChildRandomSeed;
    }

    /// <summary>
    /// The child starts with both seeds equal and one level deeper, so its own children use the
    /// other seed method from this one.
    /// </summary>
    public void TransferRandomToChild(SkillRandom childSkillRandom)
    {
        childSkillRandom.MyRandomSeed = RefreshChildRandomSeed();
        childSkillRandom.ChildRandomSeed = childSkillRandom.MyRandomSeed;
        childSkillRandom.WeaponDepth = WeaponDepth + 1;							// 1 증가
    }

    /// <summary>
    /// Shallow copy; all fields are value types, so the copy's seeds advance independently.
    /// </summary>
    public SkillRandom Duplicate()
    {
        return (SkillRandom)MemberwiseClone();
    }

    public int GetTargetRandom(ulong characterId)
    {
        uint seedValue = GenTargetSeed(characterId);

        return FixedRandom.GetFixedRandom(seedValue);
    }

    /// <summary>
    /// Mixes the low 16 bits of the character id into this step's seed so each target gets its own
    /// repeatable roll.
    /// </summary>
    private uint GenTargetSeed(ulong characterId)
    {
		//모든 캐릭터는 CharacterId의 하위 비트 16bit를 배정 받는다(캐릭터 ID가 16bit이하로 제한된다, 같은 타이밍에 12345번, 55537번이 서로 상반되게 Random이 생성되는 이슈가 있어 고침
		unchecked
		{
			// Wraps on overflow by design; ids that differ only above bit 16 get the same seed,
			// e.g. ids 5 and 65541 both give 5 * 54321 + MyRandomSeed.
			uint seedValue = (uint)(characterId % (65536)) * 54321 + MyRandomSeed;
			return seedValue;
		}
    }


    public int GetTargetStateRandom(ulong characterId, int stateIndex)
    {
        uint seedValue = GenTargetSeed(characterId);
        uint stateSeed = FixedRandom.GenStateSeed(seedValue, stateIndex);

        return FixedRandom.GetFixedRandom(stateSeed);
    }

    /// <summary>
    /// Probability is a 0..1 fraction scaled to 10000, e.g. 0.25 passes when the roll is below
    /// 2500.
    /// </summary>
    public bool IsStateRandomChoosed(ulong characterId, int stateIndex, float stateProbability)
    {
        int randomValue = GetTargetStateRandom(characterId, stateIndex);

        return randomValue < (stateProbability * 10000f);
    }
}
