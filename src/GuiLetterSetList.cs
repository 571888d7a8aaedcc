/*
 * At Awake, indexes each listed GuiLetterSet and deactivates it so the glyph templates aren't
 * rendered; null entries are skipped.
 */
using UnityEngine;

public class GuiLetterSetList : MonoBehaviour
{
	public GameObject[] GuiLetterSetObjects;

	void Awake ()
	{
		foreach(GameObject GuiLetterSetObject in GuiLetterSetObjects)
		{
			if(GuiLetterSetObject != null)
			{
				GuiLetterSet letterSet = GuiLetterSetObject.GetComponent<GuiLetterSet>();
				letterSet.InitChildLetters();
				GuiLetterSetObject.SetActive(false);
			}
		}
			
		enabled = false;
	}
}
