// Stand-in for Steamworks.NET (the Steam client's API): a plain signed-in user whose name and id come from the
// settings GAME_STEAM_NAME and GAME_STEAM_ID (id 0: no user, Steam is not running), the handles, enums and
// result structs the game names, and CallResult<T>, which hands a call's result to its callback on a later
// frame through a hidden runner object. The Workshop (SteamUGC) is in SteamUGC.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Steamworks
{
    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID(0);
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }
        public AccountID_t GetAccountID() { return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFF)); }
        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return !(a == b); }
    }

    public struct AccountID_t
    {
        public uint m_AccountID;
        public AccountID_t(uint id) { m_AccountID = id; }
    }

    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0);
        public uint m_AppId;
        public AppId_t(uint id) { m_AppId = id; }
    }

    public struct HAuthTicket
    {
        public uint m_HAuthTicket;
    }

    public struct PublishedFileId_t : IEquatable<PublishedFileId_t>
    {
        public static readonly PublishedFileId_t Invalid = new PublishedFileId_t(ulong.MaxValue);
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong id) { m_PublishedFileId = id; }
        public bool Equals(PublishedFileId_t other) { return m_PublishedFileId == other.m_PublishedFileId; }
        public override bool Equals(object other) { return other is PublishedFileId_t && Equals((PublishedFileId_t)other); }
        public override int GetHashCode() { return m_PublishedFileId.GetHashCode(); }
        public static bool operator ==(PublishedFileId_t a, PublishedFileId_t b) { return a.Equals(b); }
        public static bool operator !=(PublishedFileId_t a, PublishedFileId_t b) { return !a.Equals(b); }
        public override string ToString() { return m_PublishedFileId.ToString(); }
    }

    public struct UGCQueryHandle_t
    {
        public ulong m_UGCQueryHandle;
        public UGCQueryHandle_t(ulong h) { m_UGCQueryHandle = h; }
    }

    public struct UGCUpdateHandle_t
    {
        public ulong m_UGCUpdateHandle;
        public UGCUpdateHandle_t(ulong h) { m_UGCUpdateHandle = h; }
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong h) { m_SteamAPICall = h; }
    }

    public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8, k_EResultFileNotFound = 9, k_EResultAccessDenied = 15 }
    public enum EUserUGCList { k_EUserUGCList_Published, k_EUserUGCList_Subscribed }
    public enum EUGCMatchingUGCType { k_EUGCMatchingUGCType_Items }
    public enum EUserUGCListSortOrder { k_EUserUGCListSortOrder_CreationOrderDesc }
    public enum EUGCQuery { }
    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity }

    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
        public EResult m_eResult;
        public uint m_unNumResultsReturned;
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
        public string m_rgchTitle;
        public string m_rgchDescription;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
    }

    // Results the game's request list holds a place for; no call here makes them.
    public struct RemoteStorageSubscribePublishedFileResult_t { }
    public struct RemoteStorageUnsubscribePublishedFileResult_t { }
    public struct UserFavoriteItemsListChanged_t { }
    public struct SetUserItemVoteResult_t { }
    public struct GetUserItemVoteResult_t { }
    public struct HTML_BrowserReady_t { }

    public static class SteamUser
    {
        static uint lastTicket;

        public static CSteamID GetSteamID()
        {
            ulong id;
            string s = Environment.GetEnvironmentVariable("GAME_STEAM_ID");
            return new CSteamID(string.IsNullOrEmpty(s) ? 76561198000000001UL : ulong.TryParse(s, out id) ? id : 0UL);
        }

        /// <summary>Writes a session ticket (stand-in bytes naming the user) into the buffer.</summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            byte[] ticket = Encoding.ASCII.GetBytes("ticket:" + GetSteamID().m_SteamID);
            pcbTicket = (uint)Math.Min(ticket.Length, Math.Min(cbMaxTicket, pTicket.Length));
            Array.Copy(ticket, pTicket, pcbTicket);
            return new HAuthTicket { m_HAuthTicket = ++lastTicket };
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            string s = Environment.GetEnvironmentVariable("GAME_STEAM_NAME");
            return string.IsNullOrEmpty(s) ? "Player" : s;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() { return new AppId_t(1); }
    }

    interface IPendingCall
    {
        ulong Call { get; }
        int SetFrame { get; }
        void Deliver(object result, bool ioFailure);
    }

    /// <summary>Keeps the results of API calls and hands them to the CallResults set on them, a frame later.</summary>
    class SteamCallRunner : MonoBehaviour
    {
        static SteamCallRunner runner;
        static ulong lastCall;
        static readonly Dictionary<ulong, object> results = new Dictionary<ulong, object>();
        static readonly List<IPendingCall> waiting = new List<IPendingCall>();

        [RuntimeInitializeOnLoadMethod]
        static void ResetCalls() { lastCall = 0; results.Clear(); waiting.Clear(); }

        static void EnsureRunner()
        {
            if (runner != null) return;
            GameObject go = new GameObject("SteamCallRunner");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<SteamCallRunner>();
        }

        internal static SteamAPICall_t Post(object result)
        {
            results[++lastCall] = result;
            return new SteamAPICall_t(lastCall);
        }

        internal static void Wait(IPendingCall call) { EnsureRunner(); waiting.Add(call); }

        internal static void Forget(IPendingCall call) { waiting.Remove(call); results.Remove(call.Call); }

        void Update()
        {
            foreach (IPendingCall call in waiting.Where(c => c.SetFrame < Time.frameCount).ToArray())
            {
                object result;
                bool found = results.TryGetValue(call.Call, out result);
                Forget(call);
                call.Deliver(result, !found);
            }
        }
    }

    /// <summary>Calls its delegate with the result of the API call it is set on, on a later frame; an unknown
    /// or invalid call ends as an I/O failure.</summary>
    public sealed class CallResult<T> : IPendingCall
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        APIDispatchDelegate m_Func;
        SteamAPICall_t m_hAPICall;
        bool m_active;
        int m_setFrame;

        CallResult(APIDispatchDelegate func) { m_Func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) m_Func = func;
            Cancel();
            m_hAPICall = hAPICall;
            m_setFrame = Time.frameCount;
            m_active = true;
            SteamCallRunner.Wait(this);
        }

        public bool IsActive() { return m_active; }

        public void Cancel()
        {
            if (!m_active) return;
            m_active = false;
            SteamCallRunner.Forget(this);
        }

        ulong IPendingCall.Call { get { return m_hAPICall.m_SteamAPICall; } }
        int IPendingCall.SetFrame { get { return m_setFrame; } }

        void IPendingCall.Deliver(object result, bool ioFailure)
        {
            m_active = false;
            if (m_Func != null) m_Func(result is T ? (T)result : default(T), ioFailure);
        }
    }
}

// Imported by the launcher and not used.
namespace Facepunch.Steamworks
{
}
