/// <summary>
/// Which program is running the scripts: empty for the game, "SkillViewer" when the skill viewer
/// scene sets it.
/// </summary>
public class ApplicationConfig
{
    public static string ApplicationName = string.Empty;
}
