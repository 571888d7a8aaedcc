using UnityEngine;

/// <summary>
/// A value kept on a GUI object, e.g. the id of the weapon a list line shows.
/// </summary>
public class GuiValueObject : MonoBehaviour
{
    public string ValueString = string.Empty;

    void Awake()
    {
        // Data only; nothing to do each frame.
        enabled = false;
    }
}
