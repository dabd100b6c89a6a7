// Stand-in for GameSparks (a sign-in and player-data service): Steam sign-in authenticates as the Steam
// stand-in's user; the player's display name and currencies are kept in persistentDataPath/GameSparks/account.txt
// (lines such as "Currency1=120", which the host or a test may write); logged events are appended to
// GameSparks/events.txt and answered without error. It computes no rewards. Answers come on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;

namespace GameSparks.Core
{
    public static class GS
    {
        /// <summary>
        /// Always true here, unlike the real GS.Available, which is true only while connected to
        /// the service.
        /// </summary>
        public static bool Available { get { return true; } }
        public static bool Authenticated { get; internal set; }

        public static void Reset() { Authenticated = false; }

        [RuntimeInitializeOnLoadMethod]
        static void ResetService() { Authenticated = false; }

        internal static string Folder { get { return Path.Combine(Application.persistentDataPath, "GameSparks"); } }
        internal static string AccountFile { get { return Path.Combine(Folder, "account.txt"); } }

        internal static Dictionary<string, string> ReadAccount()
        {
            Dictionary<string, string> account = new Dictionary<string, string>();
            if (File.Exists(AccountFile))
                foreach (string[] pair in File.ReadAllLines(AccountFile).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
                    account[pair[0].Trim()] = pair[1].Trim();
            return account;
        }

        internal static void WriteAccount(Dictionary<string, string> account)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(AccountFile, account.Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>Calls back with the response on the next frame.</summary>
        internal static void Answer<T>(Action<T> callback, T response)
        {
            GSAnswers.Later(() => { if (callback != null) callback(response); });
        }
    }

    class GSAnswers : MonoBehaviour
    {
        static GSAnswers runner;
        static readonly List<KeyValuePair<int, Action>> due = new List<KeyValuePair<int, Action>>();

        [RuntimeInitializeOnLoadMethod]
        static void ResetAnswers() { due.Clear(); }

        internal static void Later(Action answer)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("GameSparks");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<GSAnswers>();
            }
            due.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
        }

        void Update()
        {
            foreach (KeyValuePair<int, Action> answer in due.Where(a => a.Key < Time.frameCount).ToArray())
            {
                due.Remove(answer);
                answer.Value();
            }
        }
    }

    public class GSData
    {
        /// <summary>
        /// Never set in this stub, so it stays null, unlike the real GSData, which gives its data
        /// as JSON.
        /// </summary>
        public string JSON { get; private set; }
    }
}

namespace GameSparks.Api.Responses
{
    using GameSparks.Core;

    public class GSTypedResponse
    {
        public bool HasErrors { get; internal set; }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        public class _Player { }

        public string AuthToken { get; internal set; }
        public string DisplayName { get; internal set; }
        public bool? NewPlayer { get; internal set; }
        public GSData ScriptData { get; internal set; }
        public _Player SwitchSummary { get; internal set; }
        public string UserId { get; internal set; }
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        public string DisplayName { get; internal set; }
        public long? Currency1 { get; internal set; }
        public long? Currency2 { get; internal set; }
        public long? Currency3 { get; internal set; }
        public long? Currency4 { get; internal set; }
    }

    public class LogEventResponse : GSTypedResponse
    {
    }
}

namespace GameSparks.Api.Requests
{
    using GameSparks.Api.Responses;
    using GameSparks.Core;

    /// <summary>Signs in with the Steam user's session ticket; a first sign-in makes the player's account.</summary>
    public class SteamConnectRequest
    {
        string sessionTicket;
        bool syncDisplayName;

        /// <summary>
        /// These three settings are ignored here; the real service uses them to decide how a
        /// sign-in links or switches accounts.
        /// </summary>
        public SteamConnectRequest SetDoNotLinkToCurrentPlayer(bool value) { return this; }
        public SteamConnectRequest SetErrorOnSwitch(bool value) { return this; }
        public SteamConnectRequest SetSwitchIfPossible(bool value) { return this; }
        public SteamConnectRequest SetSessionTicket(string ticket) { sessionTicket = ticket; return this; }
        public SteamConnectRequest SetSyncDisplayName(bool value) { syncDisplayName = value; return this; }

        public void Send(Action<AuthenticationResponse> callback)
        {
            CSteamID user = SteamUser.GetSteamID();
            if (user == CSteamID.Nil || string.IsNullOrEmpty(sessionTicket) || sessionTicket.Trim('0').Length == 0)
            {
                GS.Authenticated = false;
                GS.Answer(callback, new AuthenticationResponse { HasErrors = true });
                return;
            }
            Dictionary<string, string> account = GS.ReadAccount();
            bool newPlayer = !File.Exists(GS.AccountFile);
            if (newPlayer || syncDisplayName || !account.ContainsKey("DisplayName")) account["DisplayName"] = SteamFriends.GetPersonaName();
            account["UserId"] = user.m_SteamID.ToString();
            GS.WriteAccount(account);
            GS.Authenticated = true;
            GS.Answer(callback, new AuthenticationResponse { AuthToken = "token-" + user.m_SteamID, DisplayName = account["DisplayName"], NewPlayer = newPlayer, UserId = account["UserId"] });
        }
    }

    /// <summary>The signed-in player's display name and currencies, from the account file.</summary>
    public class AccountDetailsRequest
    {
        public void Send(Action<AccountDetailsResponse> callback)
        {
            if (!GS.Authenticated)
            {
                GS.Answer(callback, new AccountDetailsResponse { HasErrors = true });
                return;
            }
            Dictionary<string, string> account = GS.ReadAccount();
            Func<string, long?> currency = key =>
            {
                long value;
                string text;
                return account.TryGetValue(key, out text) && long.TryParse(text, out value) ? value : 0L;
            };
            string name;
            account.TryGetValue("DisplayName", out name);
            GS.Answer(callback, new AccountDetailsResponse { DisplayName = name, Currency1 = currency("Currency1"), Currency2 = currency("Currency2"), Currency3 = currency("Currency3"), Currency4 = currency("Currency4") });
        }
    }

    /// <summary>An event with its attributes, appended to GameSparks/events.txt for the signed-in player.</summary>
    public class LogEventRequest
    {
        string eventKey = "";
        readonly List<string> attributes = new List<string>();

        public LogEventRequest SetEventKey(string key) { eventKey = key; return this; }
        public LogEventRequest SetEventAttribute(string key, long value) { attributes.Add(key + "=" + value); return this; }

        public void Send(Action<LogEventResponse> callback)
        {
            if (GS.Authenticated)
            {
                Directory.CreateDirectory(GS.Folder);
                File.AppendAllText(Path.Combine(GS.Folder, "events.txt"), string.Join(" ", new[] { eventKey }.Concat(attributes)) + Environment.NewLine);
            }
            GS.Answer(callback, new LogEventResponse { HasErrors = !GS.Authenticated });
        }
    }
}

// Imported by the game's scripts and not used.
namespace GameSparks.Platforms
{
}

namespace GameSparks.RT
{
}
