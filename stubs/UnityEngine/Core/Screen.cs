// Stand-in for Unity's Screen and Resolution: the window size is set by the host (default 1920x1080);
// SetResolution and fullScreen keep the values they are given.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} x {1} @ {2}Hz", width, height, refreshRate);
        }
    }

    public static class Screen
    {
        internal const int DefaultWidth = 1920;
        internal const int DefaultHeight = 1080;

        internal static int s_Width = DefaultWidth;
        internal static int s_Height = DefaultHeight;
        // The display's own size: the largest mode in the resolution list.
        internal static int s_DisplayWidth = DefaultWidth;
        internal static int s_DisplayHeight = DefaultHeight;
        internal static bool s_FullScreen = true;

        private static readonly int[][] s_CommonModes =
        {
            new[] { 800, 600 }, new[] { 1024, 768 }, new[] { 1280, 720 }, new[] { 1280, 800 }, new[] { 1280, 1024 },
            new[] { 1366, 768 }, new[] { 1440, 900 }, new[] { 1600, 900 }, new[] { 1680, 1050 }, new[] { 1920, 1080 },
            new[] { 1920, 1200 }, new[] { 2560, 1440 }, new[] { 2560, 1600 }, new[] { 3840, 2160 },
        };

        internal static void Reset()
        {
            s_Width = s_DisplayWidth = DefaultWidth;
            s_Height = s_DisplayHeight = DefaultHeight;
            s_FullScreen = true;
        }

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }

        public static bool fullScreen
        {
            get { return s_FullScreen; }
            set { s_FullScreen = value; }
        }

        // The display's modes: common modes that fit on the display, and the display's own size, at 60 Hz, smallest first.
        public static Resolution[] resolutions
        {
            get
            {
                List<Resolution> list = new List<Resolution>();
                foreach (int[] m in s_CommonModes)
                    if (m[0] <= s_DisplayWidth && m[1] <= s_DisplayHeight && !(m[0] == s_DisplayWidth && m[1] == s_DisplayHeight))
                        list.Add(new Resolution { width = m[0], height = m[1], refreshRate = 60 });
                list.Add(new Resolution { width = s_DisplayWidth, height = s_DisplayHeight, refreshRate = 60 });
                list.Sort((a, b) => a.width != b.width ? a.width.CompareTo(b.width) : a.height.CompareTo(b.height));
                return list.ToArray();
            }
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = s_DisplayWidth, height = s_DisplayHeight, refreshRate = 60 }; }
        }

        /// <summary>
        /// The new width and height show in Screen.width and Screen.height at once here, while
        /// Unity applies a resolution switch only when the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width > 0) s_Width = width;
            if (height > 0) s_Height = height;
            s_FullScreen = fullscreen;
        }
    }
}
