/*
 * Flags that mark which avatar levels show a part, and its default visibility.
 */
using UnityEngine;

public class AvatarPart : MonoBehaviour {
    public bool Level1 = false;
    public bool Level2 = false;
    public bool Level3 = false;
    public bool DefaultActive = true;
}
