// Unity's part for the game: the boot and world scenes built in code, the frame loop and the player's typed input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace MercuryFallen.Host
{
    /// <summary>
    /// Runs the game without a window. Start prepares the engine and loads the boot scene. Frames
    /// advances the engine in fixed steps. Run turns each typed command into input, frame steps or
    /// both, and returns text that reports the result. Frame counts the steps taken since the last
    /// Start.
    /// </summary>
    public static class GameHost
    {
        /// <summary>
        /// Each step advances the engine by one sixtieth of a second, about 0.0167 s, however long
        /// the step takes in real time.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        public static int Frame { get; private set; }

        /// <summary>
        /// Program's loop reads this to stop reading commands, and the quit command sets it.
        /// </summary>
        public static bool Quit { get { return Engine.QuitRequested; } }

        // The folder holding Mods/ and Resources/: the first parent of the program's folder (or of the working folder) that has both.
        public static string FindDataPath()
        {
            // The program's folder is searched before the working folder, and each search climbs
            // one parent at a time up to the root.
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "Mods")) && Directory.Exists(Path.Combine(dir.FullName, "Resources")))
                        return dir.FullName;
                }
            }
            // If neither search finds a folder holding both Mods and Resources, the working folder
            // is used as it is.
            return Directory.GetCurrentDirectory();
        }

        public static void Start(string dataPath, string userDataPath)
        {
            // The engine is reset before paths and scenes are set, so a later Start also begins
            // from a clean engine.
            Engine.Reset();
            Frame = 0;
            // The folder is created before use so saves can be written on a first run, and an
            // existing folder is left alone.
            Directory.CreateDirectory(userDataPath);
            Engine.DataPath = dataPath;
            Engine.PersistentDataPath = userDataPath;
            Engine.SetScreenSize(1920, 1080);
            Engine.RegisterLayer(20, "MoodVis");
            // Both scenes are registered before LoadScene(0) asks for index 0.
            Engine.RegisterScene(0, "Boot", Scenes.BuildBoot);
            Engine.RegisterScene(1, "World", Scenes.BuildWorld);
            // The mouse starts at the centre of the 1920×1080 screen set above.
            Engine.SetMousePosition(new Vector3(960f, 540f, 0f));
            Engine.LoadScene(0);
        }

        public static void Frames(int count)
        {
            // The loop stops early once quit is requested, so Frame counts only the steps that
            // ran. For example, "frames 5" at frame 10 reports frame 15 unless the game quits
            // partway.
            for (int i = 0; i < count && !Engine.QuitRequested; i++)
            {
                Engine.Step(FrameTime);
                Frame++;
            }
        }

        // One typed command: what it did, as lines of text.
        public static List<string> Run(string line)
        {
            var output = new List<string>();
            // The line splits into at most three pieces: the command, the first argument and the
            // rest of the line untouched, so typed text keeps its spaces.
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0].ToLowerInvariant();
            try
            {
                switch (command)
                {
                    case "frames":
                        Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
                        output.Add("frame " + Frame);
                        break;
                    case "screen":
                        output.AddRange(UIScreen.Describe());
                        break;
                    case "click":
                        // The object path is the whole rest of the line, so a path may contain
                        // spaces.
                        output.Add(Act(line.Substring(words[0].Length).Trim(), "click", go => UIInput.Click(go)));
                        break;
                    case "type":
                        output.Add(Act(words[1], "type", go => UIInput.Type(go, words.Length > 2 ? words[2] : "")));
                        break;
                    case "choose":
                        output.Add(Act(words[1], "choose", go => UIInput.Choose(go, int.Parse(words[2], CultureInfo.InvariantCulture))));
                        break;
                    case "slide":
                        output.Add(Act(words[1], "slide", go => UIInput.Slide(go, ParseFloat(words[2]))));
                        break;
                    case "key":
                        // Key names match without regard to case. The key is held for one step and
                        // released on the next, so code that polls Input sees both the press and
                        // the release.
                        KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                        Engine.SetKey(key, true);
                        Frames(1);
                        Engine.SetKey(key, false);
                        Frames(1);
                        output.Add("key " + key);
                        break;
                    case "keydown":
                    case "keyup":
                        KeyCode held = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                        Engine.SetKey(held, command == "keydown");
                        Frames(1);
                        output.Add(command + " " + held);
                        break;
                    case "mouse":
                        // The third piece holds the rest of the line, so only its first word is
                        // read as y.
                        Engine.SetMousePosition(new Vector3(ParseFloat(words[1]), ParseFloat(words[2].Split(' ')[0]), 0f));
                        Frames(1);
                        output.Add("mouse at " + Input.mousePosition);
                        break;
                    case "mouseworld":
                        if (Camera.main == null)
                        {
                            output.Add("mouseworld: no main camera");
                            break;
                        }
                        string[] xyz = line.Substring(words[0].Length).Trim().Split(' ');
                        // The world point is projected through the main camera. Its screen x and y
                        // become the mouse position, and the depth is dropped.
                        Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(ParseFloat(xyz[0]), ParseFloat(xyz[1]), ParseFloat(xyz[2])));
                        Engine.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
                        Frames(1);
                        output.Add("mouse at " + Input.mousePosition);
                        break;
                    case "mousedown":
                    case "mouseup":
                        Engine.SetMouseButton(int.Parse(words[1], CultureInfo.InvariantCulture), command == "mousedown");
                        Frames(1);
                        output.Add(command + " " + words[1]);
                        break;
                    case "quit":
                        Engine.QuitRequested = true;
                        output.Add("quit");
                        break;
                    default:
                        output.Add("unknown command: " + command);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                output.Add("bad command: " + line + " (" + e.Message + ")");
            }
            return output;
        }

        private static string Act(string path, string verb, Func<GameObject, bool> action)
        {
            GameObject target = UIScreen.Find(path);
            // If the path finds no object, nothing is done and no frame passes.
            if (target == null) return verb + ": no such object: " + path;
            bool done = action(target);
            // One step lets the UI react before the result is reported. If the action returns
            // false, the result says "ignored".
            Frames(1);
            return verb + " " + path + (done ? "" : ": ignored");
        }

        private static float ParseFloat(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
