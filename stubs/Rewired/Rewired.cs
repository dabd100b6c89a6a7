// Stand-in for Rewired (input actions): a plain stand-in. The host presses, holds and releases actions
// and sets axes by action name (Fire, Jump, Reload, Horizontal, ...); Player reads those states.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        static readonly Dictionary<string, int> downFrame = new Dictionary<string, int>();
        static readonly Dictionary<string, int> upFrame = new Dictionary<string, int>();
        static readonly HashSet<string> held = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly PlayerHelper helper = new PlayerHelper();

        public static bool isReady { get { return true; } }
        public static PlayerHelper players { get { return helper; } }

        public class PlayerHelper
        {
            readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                Player p;
                if (!byId.TryGetValue(playerId, out p)) byId[playerId] = p = new Player();
                return p;
            }
        }

        // ---- set by the host, between frames: a press is "down" during the next frame ----
        public static void PressAction(string action) { if (held.Add(action)) downFrame[action] = Time.frameCount + 1; }
        public static void ReleaseAction(string action) { if (held.Remove(action)) upFrame[action] = Time.frameCount + 1; }
        public static void SetAxis(string action, float value) { axes[action] = value; }

        [RuntimeInitializeOnLoadMethod]
        static void ResetState() { downFrame.Clear(); upFrame.Clear(); held.Clear(); axes.Clear(); }

        internal static bool Held(string action) { return held.Contains(action); }
        internal static bool Down(string action) { int f; return downFrame.TryGetValue(action, out f) && f == Time.frameCount; }
        internal static bool Up(string action) { int f; return upFrame.TryGetValue(action, out f) && f == Time.frameCount; }

        /// <summary>An axis set by the host, else 1 while the action is held as a button.</summary>
        internal static float Axis(string action)
        {
            float v;
            return axes.TryGetValue(action, out v) ? v : held.Contains(action) ? 1f : 0f;
        }
    }

    public class Player
    {
        public bool GetButton(string actionName) { return ReInput.Held(actionName); }
        public bool GetButtonDown(string actionName) { return ReInput.Down(actionName); }
        public bool GetButtonUp(string actionName) { return ReInput.Up(actionName); }
        public float GetAxis(string actionName) { return ReInput.Axis(actionName); }
        public float GetAxisRaw(string actionName) { return ReInput.Axis(actionName); }
    }
}

namespace Rewired.UI.ControlMapper
{
    /// <summary>The controls remapping window: it draws nothing; Open makes its object active.</summary>
    public class ControlMapper : MonoBehaviour
    {
        public void Open() { gameObject.SetActive(true); }
    }
}

namespace Rewired.ComponentControls.Effects
{
    /// <summary>A touch-control effect; none is used, it is here because the game imports its namespace.</summary>
    public class RotateAroundAxis : MonoBehaviour { }
}
