// Stand-in for the engine (UnityEngine): the simulated clock, 60 frames a second, FixedUpdate every 0.02 s.
namespace UnityEngine
{
    public static class Time
    {
        public const float frameStep = 1f / 60f;

        static float m_Time, m_FixedTime, m_Unscaled, m_Delta, m_LevelLoadTime;
        static bool inFixedStep;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }

        public static float time { get { return inFixedStep ? m_FixedTime : m_Time; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : m_Delta; } }
        public static float unscaledTime { get { return m_Unscaled; } }
        public static float unscaledDeltaTime { get { return frameStep; } }
        /// <summary>
        /// Simulated time here, not the wall clock Unity reads; it advances only with frames.
        /// </summary>
        public static float realtimeSinceStartup { get { return m_Unscaled; } }
        public static float fixedTime { get { return m_FixedTime; } }
        public static float timeSinceLevelLoad { get { return m_Time - m_LevelLoadTime; } }

        internal static void Reset()
        {
            m_Time = m_FixedTime = m_Unscaled = m_Delta = m_LevelLoadTime = 0f;
            timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; inFixedStep = false;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            m_Delta = frameStep * timeScale;
            m_Time += m_Delta;
            m_Unscaled += frameStep;
        }

        internal static void BeginFixedStep() { m_FixedTime += fixedDeltaTime; inFixedStep = true; }
        internal static void EndFixedStep() { inFixedStep = false; }
        internal static void SceneLoaded() { m_LevelLoadTime = m_Time; }
    }
}
