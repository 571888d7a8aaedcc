// Stand-in for the Unity player, written for this project: it does the host's part and no more. It
// installs the stand-in Android activity, holds the scene table, loads scene "Start" (or the scene
// named by the first argument that is no option) and runs the frames at about 30 per second until
// Application.Quit or a typed "quit". Typed commands (one a line on standard input): "tap" = one
// Fire1 press and release, "tap <ButtonId> [<UserExtendId>]" = a finger on that button (Phone.Tap),
// "drag <RegionId> <dx> <dy>" = a finger moved over that region, "click <label>" = the OnGUI button
// drawn with that text, "hold <Left|Right|Up|Down> <seconds>" = that key held so long, "screen" =
// what the screen shows, "type <text>" = the text into the touch keyboard, "back" = the back key
// (Cancel), "quit". Debug.Log lines go to standard output as they come. "--account <email>" signs
// in as that Google account.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using GooglePlay;
using UnityEngine;

namespace StandInPlayer
{
    public static class Program
    {
        private const float FrameSeconds = 1f / 30f;

        /// <summary>The scenes the code loads by a fixed name; each is built from Resources/Scenes/&lt;name&gt;.</summary>
        private static readonly string[] SceneNames = { "Start", "MainMenu", "LoadingScene", "CinemaScene", "NetworkReLogin", "ClientVersionUpScene",
            "SkillViewer", "CombinePuzzle", "ScenarioStage", "HttpPacketTest" };

        /// <summary>What every stage map scene holds when the map has no scene file of its own.</summary>
        private const string StageMapScene = "StageMap";

        public static int Main(string[] args)
        {
            GooglePlayActivity activity = GooglePlayActivity.Install();
            int account = Array.IndexOf(args, "--account");
            string accountEmail = null;
            if (account >= 0 && account + 1 < args.Length)
            {
                accountEmail = args[account + 1];
                activity.AccountEmail = accountEmail;
            }
            RegisterScenes();

            BlockingCollection<string> commands = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    commands.Add(line.Trim());
                }
            });
            reader.IsBackground = true;
            reader.Start();

            string startScene = Array.Find(args, x => x.StartsWith("-") == false && x != accountEmail) ?? "Start";
            Engine.LoadScene(startScene);
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            int inputFrames = 0;
            // A held key is released once the clock passes heldUntil; the next command waits for it.
            string heldKey = null;
            double heldUntil = 0;
            while (Engine.QuitRequested == false)
            {
                string command;
                bool quit = false;
                // A tap's press and release take the next two frames; the next command waits for them.
                while (inputFrames == 0 && heldKey == null && commands.TryTake(out command))
                {
                    string[] words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    if (command == "quit")
                    {
                        quit = true;
                    }
                    else if (command == "tap")
                    {
                        Phone.PressAndRelease("Fire1");
                        inputFrames = 2;
                    }
                    else if (words[0] == "tap")
                    {
                        if (Phone.Tap(words[1], words.Length > 2 ? words[2] : null) == false)
                        {
                            Console.Out.WriteLine("no button " + command.Substring(4) + " on the screen");
                        }
                        inputFrames = 2;
                    }
                    else if (words[0] == "drag")
                    {
                        inputFrames = Phone.Drag(command.Substring(4));
                        if (inputFrames == 0)
                        {
                            Console.Out.WriteLine("no region " + command.Substring(4).Trim() + " on the screen");
                        }
                    }
                    else if (command == "screen")
                    {
                        Console.Out.Write(Phone.Screen());
                    }
                    else if (words[0] == "type")
                    {
                        if (Phone.Type(command.Substring(4).Trim()) == false)
                        {
                            Console.Out.WriteLine("no keyboard is open");
                        }
                    }
                    else if (words[0] == "click")
                    {
                        string label = command.Substring(5).Trim();
                        if (Phone.Click(label))
                        {
                            inputFrames = 2;
                        }
                        else
                        {
                            Console.Out.WriteLine("no button " + label + " on the screen");
                        }
                    }
                    else if (words[0] == "hold" && words.Length == 3 && Array.IndexOf(new[] { "Left", "Right", "Up", "Down" }, words[1]) >= 0
                        && double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                    {
                        Input.SetButton(words[1], true);
                        heldKey = words[1];
                        heldUntil = clock.Elapsed.TotalSeconds + seconds;
                    }
                    else if (command == "back")
                    {
                        Phone.PressAndRelease("Cancel");
                        inputFrames = 2;
                    }
                    else
                    {
                        Console.Out.WriteLine("commands: tap, tap <ButtonId> [<UserExtendId>], click <label>, hold <Left|Right|Up|Down> <seconds>, screen, type <text>, back, quit");
                    }
                }
                if (quit)
                {
                    break;
                }

                double now = clock.Elapsed.TotalSeconds;
                Engine.RunFrame((float)(now - last));
                last = now;
                if (inputFrames > 0)
                {
                    inputFrames--;
                }
                if (heldKey != null && now >= heldUntil)
                {
                    Input.SetButton(heldKey, false);
                    heldKey = null;
                    inputFrames = 1;
                }

                double wait = last + FrameSeconds - clock.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
            Console.Out.WriteLine("player stopped");
            return 0;
        }

        /// <summary>
        /// The fixed scenes, then the stage map scenes named by the level design's stages (when the
        /// level data is there).
        /// </summary>
        public static void RegisterScenes()
        {
            foreach (string sceneName in SceneNames)
            {
                string name = sceneName;
                Engine.Scenes[name] = () => BuildScene(name);
            }

            if (File.Exists(Path.Combine(Engine.ResourcesRoot, "Rule", "rule_levels.json")) == false)
            {
                return;
            }
            LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();
            if (levelDesign == null)
            {
                return;
            }
            foreach (LevelDesign.BattleData battle in levelDesign.Battles)
            {
                if (battle == null)
                {
                    continue;
                }
                foreach (LevelDesign.ChapterData chapter in battle.Chapters)
                {
                    foreach (LevelDesign.StageData stage in chapter.GetStages())
                    {
                        string mapName = stage.MapName;
                        if (mapName == string.Empty || Engine.Scenes.ContainsKey(mapName))
                        {
                            continue;
                        }
                        string sceneFile = File.Exists(Path.Combine(Engine.ResourcesRoot, "Scenes", mapName + ".json")) ? mapName : StageMapScene;
                        Engine.Scenes[mapName] = () => BuildScene(sceneFile);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the scene's data (Resources/Scenes/&lt;name&gt;: an inactive root whose children are
        /// the scene's root objects) into the scene. The whole tree is copied at once, so references
        /// between the scene's objects point at the copies; then each root object is taken out in
        /// turn, which wakes it.
        /// </summary>
        private static void BuildScene(string sceneFile)
        {
            Console.Out.WriteLine("[Player] scene " + Engine.CurrentScene);
            GameObject scene = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Scenes/" + sceneFile));
            List<Transform> rootObjects = new List<Transform>();
            for (int i = 0; i < scene.transform.childCount; i++)
            {
                rootObjects.Add(scene.transform.GetChild(i));
            }
            foreach (Transform rootObject in rootObjects)
            {
                rootObject.parent = null;
            }
            UnityEngine.Object.DestroyImmediate(scene);
        }
    }
}
