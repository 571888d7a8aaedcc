using System.Collections.Generic;
using UnityEngine;

//--[[ 다국어 지원 텍스트 기본리소스
//--]]
public class MultiLangText : MonoBehaviour
{
	//--[[ 소스 가져오기
	//--]]
	public List<MultiLanguage.TargetMultiText> TextList = new List<MultiLanguage.TargetMultiText>();

	//--[[ Awake
	//--]]
	void Awake()
	{
		// The language is applied once at Awake; later language changes need an explicit
		// ApplyLanguage call.
		ApplyLanguage();

		//-- 프레임 업데이트를 멈춘다.
		enabled = false;
	}

	//--[[ TextMesh컴포넌트의 정보를 추가한다
	//--]]
	public void AddTextMeshText()
	{
		TextMesh textMesh = gameObject.GetComponent<TextMesh>();
		if (null == textMesh)
		{
			return;
		}

		//-- 삽입 시도시 기본키가 중복된 경우
		int foundIndex = TextList.FindIndex(x => x.Key == "TextMesh");
		// The "TextMesh" key is added at most once.
		if (-1 != foundIndex)
		{
			return;
		}
		
		MultiLanguage.TargetMultiText targetMultiText = new MultiLanguage.TargetMultiText();
		targetMultiText.Key = "TextMesh";
		TextList.Add(targetMultiText);
	}

	//--[[ 비워진 키값을 임의의 키값으로 매번다
	//--]]
	public void FillEmptyKeys()
	{
		for (int iter = 0; iter < TextList.Count; ++iter)
		{
			// Every key is overwritten, not only empty ones, so existing keys are replaced by
			// "ele" plus the index.
			TextList[iter].Key = "ele" + iter;
		}
	}

	//--[[ plain text 컴포넌트의 언어 변경
	//--]]
	public void ApplyLanguage()
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();
		if (null == gameInfo)
		{
			return;
		}

		//-- plain text 컴포넌트
		MultiLanguage.SwitchTextMeshText(this, gameInfo.Language);
	}

	//--[[ 타켓 텍스트 찾기 
	//--]]
	public MultiLanguage.TargetMultiText FindTargetMultiText(string key)
	{
		return TextList.Find(x => x.Key == key);
	}
}
