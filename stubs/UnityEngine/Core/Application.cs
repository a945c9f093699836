// Stand-in for Unity's Application: paths set by the host, not the editor, always playing;
// OpenURL prints the address, Quit asks the host's loop to end.
using System;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Empty until the host sets them, unlike Unity, which always gives a real path.
        /// </summary>
        internal static string s_DataPath = "";
        internal static string s_PersistentDataPath = "";

        public static string dataPath { get { return s_DataPath; } }
        public static string persistentDataPath { get { return s_PersistentDataPath; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL " + url);
        }

        public static void Quit()
        {
            StandIn.Engine.QuitRequested = true;
        }
    }
}
