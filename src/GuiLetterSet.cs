/*
 * Turns a string into the glyph objects of a font made of child sprites. InitChildLetters indexes
 * each child that carries GuiLetterSetChild by its Letter and records its width. The lookups then
 * walk the string one char at a time, so they must be called after that indexing.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiLetterSet : MonoBehaviour
{
	public Dictionary<string, GameObject> ChildLetterObjects = new Dictionary<string, GameObject>();

	void Awake ()
	{
		// Needs no per-frame update, so the component disables itself.
		enabled = false;
	}

	public void InitChildLetters()
	{
		AddChildLetters();
	}

	void AddChildLetters()
	{
		foreach(Transform childTransform in transform)
		{
			if(childTransform.gameObject != null)
			{
				GuiLetterSetChild letterSetChild = childTransform.gameObject.GetComponent<GuiLetterSetChild>();
				if(letterSetChild != null)
				{
					letterSetChild.UpdateLetterSetSize();
					// Dictionary.Add throws on a Letter already present, so each child needs a
					// distinct Letter and InitChildLetters can run only once per set.
					ChildLetterObjects.Add(letterSetChild.Letter, letterSetChild.gameObject);
				}
			}
		}
	}

	public List<GameObject> GetLetterObjectArray(string context)
	{
		List<GameObject> letterObjects = new List<GameObject>();

		string charString = string.Empty;
		foreach(char charData in context)
		{
			charString = charData.ToString();
			// Chars with no glyph are skipped, so the result can be shorter than the text, and
			// repeated chars repeat the same object. Only Letter values of exactly one char can
			// ever match.
			if(ChildLetterObjects.ContainsKey(charString))
			{
				GameObject letterObject = ChildLetterObjects[charString];
				letterObjects.Add(letterObject);
			}
		}

		return letterObjects;
	}

	public List<LetterInfo> GetLetterInfoArray(string context)
	{
		List<LetterInfo> letterInfos = new List<LetterInfo>();
		
		string charString = string.Empty;
		foreach(char charData in context)
		{
			charString = charData.ToString();
			if(ChildLetterObjects.ContainsKey(charString))
			{
				GameObject letterObject = ChildLetterObjects[charString];
				GuiLetterSetChild letterSetChild = letterObject.GetComponent<GuiLetterSetChild>();
				SpriteRenderer renderer = letterObject.GetComponent<SpriteRenderer>();

				LetterInfo letterInfo;
				letterInfo.Letter = letterSetChild;
				letterInfo.Sprite = renderer.sprite;
				letterInfos.Add(letterInfo);
			}
		}
		
		return letterInfos;
	}


	public struct LetterInfo
	{
		public GuiLetterSetChild Letter;
		public Sprite Sprite;
	}
}
