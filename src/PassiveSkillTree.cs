using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component whose level is chosen from PassiveLevelList by character level; it is disabled in
/// Awake and only answers calls.
/// </summary>
public class PassiveSkillTree : MonoBehaviour
{
	// 패시브 스킬 종류.
	public enum PASSIVE_SKILL_TYPE
	{
		PASSIVE_SKILL_SPEED,
	};
	public PASSIVE_SKILL_TYPE	PassiveSkillType;

	[System.Serializable]
	public class PassiveLevelInfo		// 팩시브 스킬의 각 레벨 정보.
	{
		public float	PassiveValue;		// 각 패시브 스킬이 사용하는 값.
		public int		ActiveCharacterLevel;	// 해당 패시브 스킬이 활성화되는 캐릭터 레벨.
	};

	public List<PassiveLevelInfo>	PassiveLevelList = new List<PassiveLevelInfo>();

	// 현재 소켓 레벨, 활성화된 레벨.
	int	CurrentSkillLevel = -1;		// -1 = 비활성화됨.

	void Awake()
	{
		enabled = false;
	}

	// 현재 캐릭터의 레벨로 활성화되는 패시브 스킬 레벨을 찾는다.
	public int	FindActivatedSkillLevel(int characterLevel)
	{
		int	passiveSkillLevel = 0;
		foreach (var skillLevelInfo in PassiveLevelList)
		{
			if (characterLevel < skillLevelInfo.ActiveCharacterLevel)
				break;
			passiveSkillLevel++;
		}

		// Count of entries whose ActiveCharacterLevel is reached, minus one, so it is the last
		// reached index. Example: thresholds 1, 5, 10 and level 7 give count 2 and level 1. If no
		// threshold is reached the result is -1.
		passiveSkillLevel--;

		// passiveSkillLevel never reaches Count, so any value including -1 comes back here and the
		// -1 in the else branch is never returned.
		if (passiveSkillLevel < PassiveLevelList.Count)
			return passiveSkillLevel;
		else
			return -1;	// 비활성화됨.
	}

	// 현재 스킬 레벨(0부터 시작).
	public int	GetCurrentSkillLevel()
	{
		return CurrentSkillLevel;
	}

	// 현재 스킬 레벨의 정보.
	public PassiveLevelInfo	GetCurrentSkillLevelInfo()
	{
		if (0 <= CurrentSkillLevel && CurrentSkillLevel < PassiveLevelList.Count)
			return PassiveLevelList[CurrentSkillLevel];
		else
			return null;
	}

	// 캐릭터의 레벨이 올라가면 변경되는 패시브에 대해 찾아서 설정한다.
	public void	ResolveActivatedPassiveSkill(int currentCharacterLevel)
	{
		int activatedLevel = FindActivatedSkillLevel(currentCharacterLevel);
		// Stored before the checks, so a -1 result leaves the component inactive.
		CurrentSkillLevel = activatedLevel;

		if (activatedLevel == -1)
		{
			// 비활성화.
			return;
		}

		PassiveLevelInfo	skillPassiveLevelInfo = PassiveLevelList[activatedLevel];
		if (skillPassiveLevelInfo == null)
		{
			// 비활성화.
			return;
		}
	}

	// 캐릭터의 스테이터스에 패시브 스킬에 의한 스테이터스 추가.
	public void	AddPassiveStatus(ref AssistStatus passiveStatus)
	{
		switch (PassiveSkillType)
		{
		// A null level info (no level reached) adds nothing to the speed.
		case PASSIVE_SKILL_TYPE.PASSIVE_SKILL_SPEED:
			{
				PassiveLevelInfo currentInfo = GetCurrentSkillLevelInfo();
				if (currentInfo != null)
					passiveStatus.Speed += currentInfo.PassiveValue;
			}
			break;
		}
	}
}
