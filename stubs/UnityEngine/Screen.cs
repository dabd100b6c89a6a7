// Stand-in for the engine (UnityEngine): the screen, the cursor and the system, holding values. The screen
// starts at 1920x1080, full screen, or as the last run left it, and lists a few common resolutions.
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
        static bool full = true;

        /// <summary>Kept in PlayerPrefs, as the engine's player keeps the screen mode for the next start.</summary>
        public static bool fullScreen
        {
            get { return full; }
            set { full = value; PlayerPrefs.SetInt("Screenmanager Fullscreen mode", value ? 1 : 0); }
        }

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

        /// <summary>The size and mode are kept in PlayerPrefs for the next start, as the engine's player does.</summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
            PlayerPrefs.SetInt("Screenmanager Resolution Width", w);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", h);
        }

        [RuntimeInitializeOnLoadMethod]
        static void ResetState()
        {
            width = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
            height = PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
            full = PlayerPrefs.GetInt("Screenmanager Fullscreen mode", 1) == 1;
        }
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
