/*
 * Holds one glyph's character and width for GuiLetterSet; UpdateLetterSetSize measures the width
 * from the renderer's world-space bounds along x.
 */
using UnityEngine;

public class GuiLetterSetChild : MonoBehaviour
{
	public string Letter;
	private float LetterWidth;

	void Awake ()
	{
		enabled = false;
	}

	public void UpdateLetterSetSize()
	{
		LetterWidth = gameObject.GetComponent<Renderer>().bounds.size.x;
	}

	public void SetLetterWidth(float letterWidth)
	{
		LetterWidth = letterWidth;
	}

	public float GetLetterWidth()
	{
		return LetterWidth;
	}
}
