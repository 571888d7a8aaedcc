/*
 * Holds a serializable code and text pair. Static helpers escape line breaks and quotes into <br>,
 * <qt> and <sqt> tags, and turn those tags back.
 */
using UnityEngine;
using System;

// 각각의 나라 언어에 대응하는 코드와 대체된 단어.
[Serializable]
public class LanguageText
{
	public string 		Code = string.Empty;
	[Multiline]public string 		Text = string.Empty;
	
	static public string	ReplaceLineFeedToCharacter( string inputText )
	{
		// "\r\n" is replaced first so a Windows line break becomes one <br> rather than two.
		inputText = inputText.Replace("\r\n","<br>");
		inputText = inputText.Replace("\n","<br>");
		inputText = inputText.Replace("\r","<br>");
		return inputText;
	}

	static public string	ReplaceQuatoToCharacter( string inputText )
	{
		inputText = inputText.Replace("\"","<qt>");
		inputText = inputText.Replace("'","<sqt>");
		return inputText;
	}

	static public string	ReplaceSpecialCharacters( string inputText )
	{
		return ReplaceQuatoToCharacter( ReplaceLineFeedToCharacter( inputText) );
	}
	
	/// <summary>
	/// Every line-break style comes back as "\n", so a text containing "\r\n" does not round-trip
	/// exactly.
	/// </summary>
	static public string	ReplaceSpecialTagToCharacters( string inputText )
	{
		inputText = inputText.Replace("<br>","\n");
		inputText = inputText.Replace("<qt>","\"");
		inputText = inputText.Replace("<sqt>","'");
		return inputText;
	}
}
