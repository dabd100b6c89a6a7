// Stand-in for the engine (UnityEngine): gizmos and the immediate-mode GUI draw nothing; no GUI button is ever
// pressed and no GUI control is hot.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class GUI
    {
        public static bool Button(Rect position, string text) { return false; }
    }

    public static class GUIUtility
    {
        public static int hotControl { get { return 0; } }
    }
}
