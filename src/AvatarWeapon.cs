using UnityEngine;

/// <summary>
/// Marks a weapon sprite on an avatar. AvatarInfo.ChangeAvatarWeapon replaces it with a copy of the
/// weapon prefab's "AvatarWeapon" child, or of that child's part named PartName when it is set.
/// </summary>
public class AvatarWeapon : MonoBehaviour
{
    public string PartName = string.Empty;
}
