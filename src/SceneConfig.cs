/// <summary>
/// Holds scene-wide settings in one lazily created instance returned by GetSceneConfig;
/// SpriteIsShear starts false.
/// </summary>
public class SceneConfig
{
    public bool SpriteIsShear;

    // Singleton implementation
    private static SceneConfig SceneConfigObject;

    public static SceneConfig GetSceneConfig()
    {
        if (SceneConfigObject == null)
        {
            SceneConfigObject = new SceneConfig();
        }

        return SceneConfigObject;
    }
}
