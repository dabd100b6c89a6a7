// Stand-in for the engine (UnityEngine): the screen, the cursor and the system, holding values. The screen
// starts at 1920x1080, full screen, and lists a few common resolutions.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 },
                    new Resolution { width = 1920, height = 1080 }, new Resolution { width = 2560, height = 1440 }
                };
            }
        }

        /// <summary>The old cursor lock: the same as Cursor.lockState being Locked.</summary>
        public static bool lockCursor
        {
            get { return Cursor.lockState == CursorLockMode.Locked; }
            set { Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None; }
        }

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }

        [RuntimeInitializeOnLoadMethod]
        static void ResetState() { SetResolution(1920, 1080, true); }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;

        [RuntimeInitializeOnLoadMethod]
        static void ResetState() { lockState = CursorLockMode.None; visible = true; }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }
}
