// Not Unity API: the stand-in's control surface for the host program (and tests) that drives the frames, sets
// paths, screen size, layers, input and scenes (see tools/UNITY_STANDIN.md, "The host API").
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        // A fresh engine: every object destroyed (OnDisable/OnDestroy run), time, input, screen, layers, scenes,
        // data paths, asset caches and activeSceneChanged subscribers cleared.
        public static void Reset()
        {
            Runtime.Reset();
            SceneManager.ClearEvents();
            AssetLoader.Reset();
            TypeResolver.Reset();
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            LayerMask.ResetLayers();
            RenderState.Reset();
            Application.s_DataPath = "";
            Application.s_PersistentDataPath = "";
            QuitRequested = false;
            ExceptionCount = 0;
            LastException = null;
        }

        // The folder holding Mods/ and Resources/ (Application.dataPath).
        public static string DataPath
        {
            get { return Application.s_DataPath; }
            set
            {
                Application.s_DataPath = value ?? "";
                AssetLoader.Reset();
            }
        }

        // The folder for user files (Application.persistentDataPath).
        public static string PersistentDataPath
        {
            get { return Application.s_PersistentDataPath; }
            set { Application.s_PersistentDataPath = value ?? ""; }
        }

        // The display and window size (Screen.width/height, Screen.resolutions).
        public static void SetScreenSize(int w, int h)
        {
            Screen.s_Width = Screen.s_DisplayWidth = w;
            Screen.s_Height = Screen.s_DisplayHeight = h;
        }

        public static void RegisterLayer(int index, string name)
        {
            if (index < 0 || index >= 32) throw new ArgumentOutOfRangeException("index", "layers are 0..31");
            LayerMask.s_Names[index] = name;
        }

        public static void RegisterScene(int index, string name, Action build)
        {
            Runtime.RegisterScene(index, name, build);
        }

        // Loads a scene at once (the game's SceneManager.LoadScene waits for the end of the frame).
        public static void LoadScene(int index)
        {
            Runtime.LoadSceneNow(index);
        }

        // One frame of dt seconds (unscaled): input edges, time, Start, Update, coroutines, Invoke and delayed
        // Destroy timers, LateUpdate, end-of-frame coroutines, pending Destroy, pending scene load.
        public static void Step(float dt)
        {
            Runtime.Step(dt);
        }

        public static void SetKey(KeyCode key, bool down) { Input.QueueKey((int)key, down); }

        public static void SetMouseButton(int button, bool down)
        {
            KeyCode key = Input.MouseKey(button);
            if (key != KeyCode.None) Input.QueueKey((int)key, down);
        }

        public static void SetMousePosition(Vector3 p) { Input.SetMousePosition(p); }

        // Mouse wheel movement for the next frame (Input.mouseScrollDelta during that frame only).
        public static void SetScroll(Vector2 d) { Input.QueueScroll(d); }

        // Set by Application.Quit.
        public static bool QuitRequested { get; set; }

        // The scene's root GameObjects (DontDestroyOnLoad ones included), oldest first.
        public static GameObject[] RootObjects() { return Runtime.RootsSnapshot(); }

        public static void OnApplicationFocus(bool focus) { Runtime.SendApplicationFocus(focus); }

        // Calls OnApplicationQuit on the live behaviours (as Unity does before the player exits).
        public static void OnApplicationQuit() { Runtime.SendApplicationQuit(); }

        // Exceptions thrown by game code that the engine called (life-cycle messages, coroutines, Invoke): Unity logs
        // them and goes on; so does the stand-in (to standard error), counting them here.
        public static int ExceptionCount { get; private set; }
        public static Exception LastException { get; private set; }

        internal static void RecordException(Exception e)
        {
            ExceptionCount++;
            LastException = e;
        }
    }
}
