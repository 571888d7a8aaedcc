// Stand-in for Unity's Application, written for this project: scene loads go to the engine's scene table, Quit is recorded for the player stand-in, data folders are under the temp folder.
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The running application. Scenes are loaded by name from Engine.Scenes; Quit only sets
    /// Engine.QuitRequested, which the player stand-in watches.
    /// </summary>
    public static class Application
    {
        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>Kept only; nothing here runs in the background.</summary>
        public static bool runInBackground { get; set; }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        /// <summary>The game's data folder (made on first use).</summary>
        public static string dataPath
        {
            get { return Folder("Assets"); }
        }

        /// <summary>The folder for files kept between runs (made on first use).</summary>
        public static string persistentDataPath
        {
            get { return Folder("Persistent"); }
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "UnityStandIn", name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Loads the scene at the end of the current frame (at once outside a frame).</summary>
        public static void LoadLevel(string name)
        {
            Engine.RequestScene(name);
        }

        /// <summary>Loads the scene in the next frame; the operation is done once the scene is in.</summary>
        public static AsyncOperation LoadLevelAsync(string name)
        {
            return Engine.RequestSceneAsync(name);
        }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        /// <summary>No browser here: the address is logged.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }
}
