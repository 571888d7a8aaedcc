using UnityEngine;

/// <summary>
/// Sends the device's back key to the top GUI: each press of the "Cancel" button (Escape / Android
/// back) calls OnCallByAppExiter("OnBackKey") on the object set with SetTopGui. The object that
/// loses the top place gets OnCallByAppExiter("SetTopGui").
/// </summary>
public class AppExiter : MonoBehaviour
{
    private static AppExiter AppExiterInstance = null;

    GameObject TopGui = null;

    /// <summary>
    /// The first call makes the exiter object and hands it to AttackOnRootSingletone.
    /// </summary>
    public static AppExiter GetAppExiter()
    {
        if (AppExiterInstance == null)
        {
            GameObject appExiterObject = new GameObject("AppExiter");
            AppExiterInstance = appExiterObject.AddComponent<AppExiter>();
            AttackOnRootSingletone.AttachSingletoneObject(appExiterObject);
        }
        return AppExiterInstance;
    }

    /// <summary>
    /// Makes topGui the receiver of the back key; null leaves no receiver.
    /// </summary>
    public static void SetTopGui(GameObject topGui)
    {
        AppExiter appExiter = GetAppExiter();

        GameObject oldTopGui = appExiter.TopGui;
        appExiter.TopGui = topGui;

        if (oldTopGui != null && oldTopGui != topGui)
        {
            oldTopGui.SendMessage("OnCallByAppExiter", "SetTopGui", SendMessageOptions.DontRequireReceiver);
        }
    }

    void Update()
    {
        if (Input.GetButtonDown("Cancel") == false)
        {
            return;
        }

        if (TopGui != null)
        {
            TopGui.SendMessage("OnCallByAppExiter", "OnBackKey", SendMessageOptions.DontRequireReceiver);
        }
    }
}
