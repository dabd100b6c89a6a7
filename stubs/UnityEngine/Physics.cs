// Stand-in for the engine (UnityEngine): physics. The queries and trigger messages come with the physics stand-in.
namespace UnityEngine
{
    public static partial class Physics
    {
        /// <summary>One physics step after FixedUpdate.</summary>
        internal static void Step() { }

        internal static void Reset() { }
    }
}
