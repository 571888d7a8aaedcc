/*
 * Shows a smoothed frames-per-second readout on a singleton object that is created the first time
 * StartSceneInfo is called. When the server target is the real server, StartSceneInfo creates
 * nothing and returns null. Otherwise it builds the object once, parents the SystemSceneInfo
 * prefab under it and hands it to AttackOnRootSingletone. Each Update then decays and adds to the
 * frame sums and writes their ratio into that child's text.
 */
using UnityEngine;


public class AttackOnSceneInfo : MonoBehaviour
{
    static AttackOnSceneInfo AttackOnSceneInfoInstance;
    public static AttackOnSceneInfo StartSceneInfo()
    {
        GameServerUrl.SERVER_TARGET_TYPE serverTargetType = GameServerUrl.GetServerTargetType();
        if (serverTargetType == GameServerUrl.SERVER_TARGET_TYPE.REAL_SERVER)
        {
            // Callers must handle a null result on the real server.
            return null;
        }

        if (AttackOnSceneInfoInstance == null)
        {
            GameObject attackOnSceneInfo = new GameObject("AttackOnSceneInfo");
            AttackOnSceneInfoInstance = attackOnSceneInfo.AddComponent<AttackOnSceneInfo>();

            ManualFactory factory = ManualFactory.GetFactory();
            GameObject attackOnSceneInfoGui = factory.CreatePrefab("SystemSceneInfo");
            attackOnSceneInfoGui.name = "SystemSceneInfo";
            attackOnSceneInfoGui.transform.parent = attackOnSceneInfo.transform;

            AttackOnRootSingletone.AttachSingletoneObject(attackOnSceneInfo);
        }
        return AttackOnSceneInfoInstance;
    }

    float FrameCount;
    float FrameTime;
    void Update()
    {


        // Decaying both sums by 0.7 before adding the new frame gives an exponential moving
        // average. At a steady 60 fps the count settles near 1/(1-0.7)=3.33 and the time near
        // 3.33/60, so their ratio is 60.
        FrameTime      *= 0.7f;
        FrameCount     *= 0.7f;

        FrameTime  += Time.unscaledDeltaTime;
        FrameCount ++;


        DisplayFps();



    }



    void DisplayFps()
    {
        // This avoids a division by zero while no unscaled time has built up yet.
        if (FrameTime == 0)
        {
            return;
        }

        int fps = Mathf.FloorToInt(FrameCount / FrameTime);
        TextMeshSetter.SetText(transform, "SystemSceneInfo", fps.ToString());
    }
}
