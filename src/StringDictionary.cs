/*
 * Maps key ids to text using a list of Sentence entries serialized on a prefab.
 * GetStringDictionary finds that component once through ManualFactory and caches it statically; a
 * null result is looked up again on later calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class StringDictionary : MonoBehaviour
{
    [System.Serializable]
    public class Sentence
    {
        public string KeyId = string.Empty;
        [Multiline]
        public string Text = string.Empty;
    }

    public List<Sentence> StringList = new List<Sentence>();

    static StringDictionary StringDictionaryInstance;

    public static StringDictionary GetStringDictionary()
    {
        if (StringDictionaryInstance != null) return StringDictionaryInstance;

        ManualFactory factory = ManualFactory.GetFactory();
        StringDictionaryInstance = factory.FindPrefabComponent<StringDictionary>("StringDictionary");

        return StringDictionaryInstance;
    }

    // StringTable의 Text를 가져온다
    public static string FindText(string keyId)
    {
        StringDictionary stringDictionary = GetStringDictionary();
        if(stringDictionary == null) return string.Empty;

        GameInfo gameInfo = GameInfo.GetGameInfo();
        // A linear search where the first matching KeyId wins, so later duplicate keys are never
        // returned.
        Sentence sentence = stringDictionary.StringList.Find(x => x.KeyId == keyId);
        // A missing dictionary and a missing key both give string.Empty, so callers cannot tell
        // them apart.
        if (sentence == null) return string.Empty;

        return sentence.Text;
    }
}
