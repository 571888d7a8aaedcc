/*
 * Provides UTF-8 and Base64 conversions that all share one static UTF8Encoding. It also has a pair
 * of character swaps that hide and restore double quotes in JSON text.
 */
using UnityEngine;
using System.Text;

public class StringUtil
{
	static private UTF8Encoding UTF8EncodingObject = new UTF8Encoding();
	
	public StringUtil()
	{
	}

	static public string UTF8ByteArrayToString(byte[] characters)
	{
		UTF8Encoding encoding = UTF8EncodingObject;
		string constructedString = encoding.GetString(characters);
		return (constructedString);
	}

	static public byte[] StringToUTF8ByteArray(string stringText)
	{
		UTF8Encoding encoding = UTF8EncodingObject;
		byte[] uftBytes = encoding.GetBytes(stringText);
		return (uftBytes);
	}

	static public string UTF8ToString(string utf8Text)
	{
		// Encoding and then decoding gives back the same text, except that invalid surrogate
		// characters become U+FFFD under the default replacement behaviour.
		return UTF8ByteArrayToString(StringToUTF8ByteArray(utf8Text));
	}

	static public string JSONTextToUglyJsonText(string jsonText)
	{
		// The reverse turns every '!' into a quote, so the pair round-trips only text that had no
		// '!' to begin with.
		return jsonText.Replace('"','!');
	}

	static public string UglyJsonTextToJSONText(string uglyjsonText)
	{
		return uglyjsonText.Replace('!','"');
	}

    static public string StringToBase64String(string text)
    {
        byte[] bytes = StringUtil.StringToUTF8ByteArray(text);
        // For example, "hi" is the bytes 0x68 0x69 and encodes to "aGk=".
        string base64String = System.Convert.ToBase64String(bytes);
        return base64String;
    }

    static public string Base64StringToString(string base64String)
    {
        // Input that is not valid Base64 throws FormatException here.
        byte[] bytes = System.Convert.FromBase64String(base64String);
        string result = StringUtil.UTF8ByteArrayToString(bytes);
        return result;
    }
}
