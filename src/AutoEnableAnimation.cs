using UnityEngine;

/// <summary>
/// Plays AutoAnimName on the object's Animation each time the object is enabled again, since a
/// deactivated object stops its animation.
/// </summary>
public class AutoEnableAnimation : MonoBehaviour
{
    public string AutoAnimName = string.Empty;

    void OnEnable()
    {
        // Empty when the component has just been added and the name is not set yet.
        if (AutoAnimName == string.Empty)
        {
            return;
        }

        Animation animation = GetComponent<Animation>();
        if (animation != null)
        {
            animation.Play(AutoAnimName);
        }
    }
}
