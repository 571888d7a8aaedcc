/*
 * Converts LanguageText lists to a JSON array of code/text objects, and picks one language's text
 * back out of such an array. Serializing passes each text through ReplaceSpecialCharacters, and
 * the string form passes the whole printed array through it again. Lookup converts tags back with
 * ReplaceSpecialTagToCharacters.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiMessage : MonoBehaviour
{
    /// <summary>
    /// 다국어 텍스트
    /// </summary>
    public List<LanguageText> Languages = new List<LanguageText>();

    public JSONObject ToJsonMessage()
    {
        return ToJsonMessage(Languages);
    }

    public string ToJsonMessageString()
    {
        return ToJsonMessageString(Languages);
    }

    public static JSONObject ToJsonMessage(List<LanguageText> languages)
    {
        List<JSONObject> messageFields = new List<JSONObject>();

        foreach (var language in languages)
        {
            JSONObject messageItem = new JSONObject();
            messageItem.AddField("code", language.Code);
            messageItem.AddField("text", LanguageText.ReplaceSpecialCharacters(language.Text));
            messageFields.Add(messageItem);
        }

        JSONObject message = new JSONObject(messageFields.ToArray());
        return message;
    }

    public static string ToJsonMessageString(List<LanguageText> languages)
    {
        // ReplaceSpecialCharacters runs again here on the whole printed array, on top of the
        // per-item pass in ToJsonMessage.
        return LanguageText.ReplaceSpecialCharacters((ToJsonMessage(languages).print(false)));
    }
    /// <summary>
    /// 다국어 Json에서 언어와 일치하는 텍스트를 찾는다.
    /// 언어와 일치하는 텍스트를 찾지 못할 경우 fallback 언어의 텍스트를 반환한다
    /// </summary>
    /// <param name="jsonMultiMessage">languageCode와 text를 다수 포함하는 Json array</param>
    /// <param name="langCode">찾고자하는 언어코드</param>
    /// <param name="fallbackCode">fallback 언어코드</param>
    public static string FindMatchedText(JSONObject jsonMultiMessage, string langCode, string fallbackCode)
    {
        // A non-array input yields an empty string, the same result as an array with no matching
        // code.
        if (!jsonMultiMessage.IsArray)
            return string.Empty;

        string fallbackText = string.Empty;

        for (int i = 0; i < jsonMultiMessage.list.Count; i++)
        {
            JSONObject message = jsonMultiMessage.list[i];
            string code = string.Empty;
            message.GetField(ref code, "code", string.Empty);

            // The first exact match returns at once, so it wins even when langCode equals
            // fallbackCode.
            if (code == langCode)
            {
                string text = string.Empty;
                message.GetField(ref text, "text", string.Empty);
                text = LanguageText.ReplaceSpecialTagToCharacters(text);
                return text;
            }

            // Each later fallback entry overwrites the earlier one, so the last fallback entry in
            // the array is the one returned.
            if (code == fallbackCode)
            {
                message.GetField(ref fallbackText, "text", string.Empty);
                fallbackText = LanguageText.ReplaceSpecialTagToCharacters(fallbackText);
            }
        }
        return fallbackText;
    }
}
