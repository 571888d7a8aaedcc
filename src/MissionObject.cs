using UnityEngine;

//--[[ MissionObject
/*--

등록된 미션을 수행한다.

--*/
//--]]
public class MissionObject : MonoBehaviour
{
	//-- 미션 수행 객체
	GameObject OwnerObject;
	MissionDelegate Mission;

	//-- 이 스크립트를 Enabled시켜 게임오브젝트가 동작하지 않게 합니다
	void Awake()
	{
		// Missions run only through DoMission, so the per-frame update is turned off.
		enabled = false;
	}

	//--[[ 미션을 수행한다
	//--]]
	public virtual void DoMission()
	{
		// Calling DoMission before RegisterMission does nothing.
		if (null != Mission)
		{
			Mission(OwnerObject);
		}
	}

	//--[[ 미션 대리자 등록
	//--]]
	public void RegisterMission(GameObject ownerObject, MissionDelegate missionDelegate)
	{
		OwnerObject = ownerObject;
		Mission = missionDelegate;
	}
}
