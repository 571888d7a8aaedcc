using System.Collections.Generic;
using UnityEngine;

//--[[ 다국어 지원 텍스트 원본
//--]]
public class MultiLangTextSource : MonoBehaviour
{
	//-- 기본 폰트 사이즈
	public int DefaultFontSize;

	//-- 다국어 텍스트를 적용할 대상 오브젝트
	public List<GameObject> TargetObjects;

	//-- 국가별 텍스트 식별자
	public List<MultiLanguage.CountryText> MultiCountyText = new List<MultiLanguage.CountryText>();
	
	//--[[ Start
	//--]]
	void Start()
	{
		//-- 셋업 언어 설정
		ApplyLanguage();

		//--프레임업데이트 중지
		enabled = false;
	}

	//--[[ TextMesh컴포넌트를 비롯한 플레인 텍스트 컴포넌트의 언어 변경
	//--]]
	public void ApplyLanguage()
	{
		// Without GameInfo the text is left in whatever language it already shows.
		GameInfo gameInfo = GameInfo.GetGameInfo();
		if (null == gameInfo)
		{
			return;
		}

		// Runs from Start rather than Awake, so GameInfo and the target objects have already been
		// created.
		MultiLanguage.SwitchMultiLangTextSource(this, gameInfo.Language);
	}
}
