/*
 * Holds a CharacterInfoId, -1 by default, and disables its own Update in Awake.
 */
using UnityEngine;

public class FriendCharacterIcon : MonoBehaviour 
{
	public int          CharacterInfoId = -1;

	void Awake () 
	{
		this.enabled = false;
	}
}
