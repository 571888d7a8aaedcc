using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// cinema typing text for color
/// </summary>
public class CinemaUtil_TypingText
{
	/// <summary>
	/// part colored text
	/// </summary>
	public class PartialColorText
	{
		public string Key = string.Empty;
		public string Text = string.Empty;
		public bool HasColor = false;
		public Color TextColor = Color.black;

		public int Depth = 0;
		public int Place = 0;

		/// <summary>
		/// 현재까지의 Text 전체를 TextColor 색상에서 가져온 길이만큼 컬러링 해서 리턴함
		/// </summary>
		/// <param name="length">Length.</param>
		public string GetPaintPartialText( int length )
		{
			// length must be between 0 and Text.Length, or Substring throws. MakeLengthText passes
			// at most the part's own length.
			string text = this.Text.Substring(0, length);
			if( this.HasColor == true )
			{
				// Colour is applied to the cut text, so a half-typed coloured part is still
				// wrapped in its colour.
				return CinemaAction_Script.PaintColor(text, this.TextColor);
			}
			return text;
		}
	}

	/// <summary>
	/// 한 라인에 해당되는 Color Text 모음
	/// </summary>
	public class CombinedPartialColorText
	{
		public List<PartialColorText> PartialColorTextList = new List<PartialColorText>();

		public CombinedPartialColorText()
		{
		}

		/// <summary>
		/// length 만큼의 텍스트를 PartialColorText에서 가져와서 컬러링해서 Return한다.
		/// 틀린 그림 찾기 문제를 풀고있을 때 채팅 타이핑과 같은 곳에서 사용됨.
		/// </summary>
		/// <returns>The length text.</returns>
		/// <param name="length">Length.</param>
		public string MakeLengthText(int length)
		{
			string completeText = string.Empty;
			int remainLength = length;
			foreach (PartialColorText partialColorText in PartialColorTextList)
			{
				if (remainLength <= partialColorText.Text.Length)
				{
					string paintText = partialColorText.GetPaintPartialText(remainLength);
					completeText += paintText;
					// Sets the remainder to zero so the check below ends the loop after this part.
					remainLength -= remainLength;
				} else
				{
					string paintText = partialColorText.GetPaintPartialText(partialColorText.Text.Length);
					completeText += paintText;
					remainLength -= partialColorText.Text.Length;
				}
				if (remainLength <= 0)
				{
					break;
				}
			}
			return completeText;
		}
	}

	/// <summary>
	/// comparer for partialColorText
	/// </summary>
	public static int ComparePartialColorText(PartialColorText a, PartialColorText b)
	{
		if (a.Depth == b.Depth)
		{
			// 같은 Key를 가진 Macro가 중첩된경우네 사용한 Key의 종류에 따라 우선순위를 먼저 고려하고 order 고려
			return a.Place - b.Place;
		} else
		{
			// depth를 먼저 고려해서 어떤 문장에 잘못사용된 string macro로 보이는 문장도 먼저 컬러링하지 않도록 한다.
			return a.Depth - b.Depth;
		}
	}

	/// <summary>
	/// 맨 앞에서 찾은 macro를 color text로 리턴함.
	/// </summary>
	/// <returns>The make first color text.</returns>
	/// <param name="text">Text.</param>
	/// <param name="macros">Macros.</param>
	static bool FindFirstMacro(string text, List<CinemaDialog.MacroString> macros, out int macroPlace, out int macroKeyIndex)
	{
		bool found = false;
		macroPlace = 0;
		macroKeyIndex = 0;
		for (int index = 0; index < macros.Count; index++)
		{
			// An empty Key matches at 0, and the caller then advances by zero characters, so only
			// the escape limit ends that case.
			int place = text.IndexOf(macros[index].Key);
			if (place == -1)
			{
				continue;
			}
			if (found == false)
			{
				macroPlace = place;
				macroKeyIndex = index;
				found = true;
			} else
			{
				if (place < macroPlace)
				{
					macroPlace = place;
					macroKeyIndex = index;
				}
			}
		}
		return found;
	}

	/// <summary>
	/// 주어진 macro 들을 제거한 문장을 리턴함.
	/// 이미 Apply된 글에 대해서는 처리하지 않음. 선행이 필요함.
	/// macros가 "www."->"속담" 이고  "www.tld.go.kr" 에서 macros를 적용하면 "속담tld.go.kr" 이 됨.
	/// </summary>
	/// <returns>The apply macro text.</returns>
	/// <param name="text">Text.</param>
	/// <param name="macros">Macros.</param>
	public static CombinedPartialColorText MakeCombinedPartialColorText(string text, List<CinemaDialog.MacroString> macros)
	{
		CombinedPartialColorText combinedText = new CombinedPartialColorText();

		string currentText = text;
		// Caps the number of macros replaced in one line at 100. If that many are found, the text
		// after the hundredth is dropped rather than added as a plain part.
		const int maxMacroEscape = 100;
		for (int escapeCount = 0; escapeCount < maxMacroEscape; escapeCount++)
		{
			int macroPlace = 0;
			int macroKeyIndex = 0;
			bool found = FindFirstMacro(currentText, macros, out macroPlace, out macroKeyIndex);

			if (found == true)
			{
				// A macro at the very start adds no empty plain part before it.
				if (macroPlace != 0)
				{
					PartialColorText partialText = new PartialColorText();
					partialText.Key = string.Empty;
					partialText.Text = currentText.Substring(0, macroPlace);
					partialText.HasColor = false;
					partialText.TextColor = Color.black;
					combinedText.PartialColorTextList.Add(partialText);
				}

				PartialColorText partialText_macro = new PartialColorText();
				partialText_macro.Key = macros[macroKeyIndex].Key;
				partialText_macro.Text = macros[macroKeyIndex].Value;
				partialText_macro.HasColor = macros[macroKeyIndex].HasColor;
				partialText_macro.TextColor = macros[macroKeyIndex].Color;
				combinedText.PartialColorTextList.Add(partialText_macro);

				int remainPlace = macroPlace + macros[macroKeyIndex].Key.Length;
				// Searching resumes after the Key in the source text, so a Value that contains a
				// Key is never expanded again.
				currentText = currentText.Substring(remainPlace);
				if (currentText == string.Empty)
				{
					break;
				}
			}  else
			{
				PartialColorText partialText = new PartialColorText();
				partialText.Key = string.Empty;
				partialText.Text = currentText;
				partialText.HasColor = false;
				partialText.TextColor = Color.black;
				combinedText.PartialColorTextList.Add(partialText);

				break;
			}
		}

		return combinedText;
	}
}
