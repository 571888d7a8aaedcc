using UnityEngine;

//--[[ MessageBox
/*--

메시지 박스의 텍스트와 삭제 시간을 설정한다.

--*/
//--]]
public class MessageBox : MonoBehaviour
{
	//-- 이 스크립트를 Enabled시켜 게임오브젝트가 동작하지 않게 합니다
	void Awake()
	{
		// The box only carries data, so its per-frame update is turned off as soon as it is
		// created.
		enabled = false;
	}

	//--[[ 텍스트 설정
	//--]]
	public void SetText(string text)
	{
		// Missing child or copier leaves the text unchanged without error.
		var child = transform.Find("Text");
		if (null == child)
		{
			return;
		}

		var copyer = child.gameObject.GetComponent<TextMeshStringCopyer>();
		if (null == copyer)
		{
			return;
		}

		copyer.SetText(text);
	}

	//--[[ 삭제까지의 시간
	//--]]
	public void SetDestroyTime(float destroyAfterTime)
	{
		var destroyAfter = gameObject.GetComponent<DestroyAfterObject>();
		// Without a DestroyAfterObject the time is ignored and the box is not scheduled for
		// removal here.
		if (null == destroyAfter)
		{
			return;
		}

		destroyAfter.SetMinDestroyTime(destroyAfterTime);
	}
}
