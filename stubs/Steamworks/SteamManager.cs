// Stand-in for the game's SteamManager, the usual Steamworks.NET start-up script: one hidden object, kept across
// scenes and made when first asked for, that starts the Steam API. Steam starts when a user is signed in to the
// Steam client stand-in (GAME_STEAM_ID is not 0).
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager s_instance;
    bool m_bInitialized;

    public static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("SteamManager");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<SteamManager>();
            }
            return s_instance;
        }
    }

    public static bool Initialized { get { return Instance.m_bInitialized; } }

    void Awake()
    {
        CheckSteamManager();
    }

    /// <summary>Starts the Steam API if it is not running yet (it runs while a user is signed in).</summary>
    public void CheckSteamManager()
    {
        if (m_bInitialized) return;
        m_bInitialized = SteamUser.GetSteamID() != CSteamID.Nil;
        if (!m_bInitialized) Debug.LogWarning("[Steamworks.NET] SteamAPI_Init() failed: Steam is not running.");
    }
}
