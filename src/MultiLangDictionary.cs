using UnityEngine;

//--[[ 다국어 지원 텍스트 사전
//--]]
public class MultiLangDictionary : MonoBehaviour
{
	//--[[ 다국어 지원 텍스트 사전
	//--]]
	static MultiLangDictionary MultiLangDictionaryInstance = null;

	//--[[ 다국어 지원 텍스트 사전
	//--]]
	public static MultiLangDictionary GetMultiLangDictionary()
	{
		// The instance is cached after the first successful lookup; a null result is looked up
		// again on the next call.
		if (null != MultiLangDictionaryInstance)
		{
			return MultiLangDictionaryInstance;
		}

		var factory = ManualFactory.GetFactory();
		MultiLangDictionaryInstance = factory.FindPrefabComponent<MultiLangDictionary>("MultiLangDictionary");

		return MultiLangDictionaryInstance;
	}

	//--[[ 다국어 지원 텍스트 사전
	//--]]
	public static string FindText(string keyId)
	{
		var dictionary = GetMultiLangDictionary();
		if (null == dictionary)
		{
			// An empty string is returned when the dictionary cannot be found, so callers get no
			// null.
			return string.Empty;
		}

		return MultiLanguage.KeyToPlainText(dictionary.gameObject, keyId);
	}
}
