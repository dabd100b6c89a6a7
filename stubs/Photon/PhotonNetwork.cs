// Stand-in for Photon's networking (PUN classic): a plain stand-in held in the process, for Photon's cloud is a
// game server. The client moves through its connection states over a few frames and sends PUN's callbacks
// (OnConnectedToMaster, OnJoinedLobby, OnCreatedRoom, OnJoinedRoom, OnLeftRoom, ...) to every MonoBehaviour that
// has them. Rooms live on the in-process server (Rooms.cs); objects and RPCs are in PhotonView.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public enum ClientState
{
    PeerCreated, Queued, ConnectingToNameServer, ConnectedToNameServer, DisconnectingFromNameServer, ConnectingToMasterserver,
    Authenticating, Authenticated, ConnectedToMaster, JoinedLobby, DisconnectingFromMasterserver, ConnectingToGameserver,
    ConnectedToGameserver, Joined, Leaving, DisconnectingFromGameserver, QueuedComingFromGameserver, Disconnecting, Disconnected
}

public enum CloudRegionCode { us, usw, cae, sa, asia, jp, au, eu, none }

public enum PhotonLogLevel { ErrorsOnly }

public class TypedLobby { }

public class ServerSettings
{
    public string AppID = "in-process";
}

public static class SceneManagerHelper
{
    public static string ActiveSceneName { get { return SceneManager.GetActiveScene().name; } }
}

/// <summary>The client's connection: its state and region, and the steps it goes through, a few frames each,
/// one after the other (a connect called while disconnecting waits for the disconnect to end).</summary>
public class NetworkingPeer
{
    class Step
    {
        public int frames = 3;
        public Action action;
    }

    readonly List<Step> steps = new List<Step>();
    bool connecting;

    public string AppId = "";
    public ClientState State { get; internal set; }
    public CloudRegionCode CloudRegion { get; private set; }

    internal NetworkingPeer() { CloudRegion = CloudRegionCode.none; }

    /// <summary>The regions are the fixed list of CloudRegionCode, there while connected.</summary>
    public bool GetRegions() { return PhotonNetwork.connected; }

    public bool ConnectToNameServer()
    {
        if (!CanConnect(false)) return false;
        Begin(() =>
        {
            State = ClientState.ConnectingToNameServer;
            Next(() => { State = ClientState.ConnectedToNameServer; connecting = false; });
        });
        return true;
    }

    public bool ConnectToRegionMaster(CloudRegionCode region)
    {
        if (!CanConnect(true)) return false;
        Begin(() =>
        {
            CloudRegion = region;
            State = ClientState.ConnectingToMasterserver;
            Next(() => { State = ClientState.Authenticating; Next(Authenticate); });
        });
        return true;
    }

    bool CanConnect(bool fromNameServer)
    {
        ClientState s = State;
        if (!connecting && (s == ClientState.PeerCreated || s == ClientState.Disconnected || s == ClientState.Disconnecting
                            || fromNameServer && s == ClientState.ConnectedToNameServer))
            return connecting = true;
        Debug.LogWarning("Connect failed: the client is connected or connecting already. State: " + s);
        return false;
    }

    /// <summary>The server accepts the client unless its AppId is empty.</summary>
    void Authenticate()
    {
        connecting = false;
        if (!string.IsNullOrEmpty(AppId))
        {
            ReachMaster();
            return;
        }
        State = ClientState.Disconnected;
        Engine.SendToAll("OnFailedToConnectToPhoton", "InvalidAuthentication");
        Engine.SendToAll("OnDisconnectedFromPhoton");
    }

    internal void ReachMaster()
    {
        State = ClientState.ConnectedToMaster;
        if (PhotonNetwork.autoJoinLobby) Next(() => { State = ClientState.JoinedLobby; Engine.SendToAll("OnJoinedLobby"); });
        Engine.SendToAll("OnConnectedToMaster");
    }

    internal void Disconnect()
    {
        if (State == ClientState.PeerCreated || State == ClientState.Disconnected || State == ClientState.Disconnecting) return;
        steps.Clear();
        connecting = false;
        State = ClientState.Disconnecting;
        Later(() => { State = ClientState.Disconnected; Engine.SendToAll("OnDisconnectedFromPhoton"); });
    }

    /// <summary>Queues a step after the others; Next queues one before them (the rest of the current step).</summary>
    internal void Later(Action action) { Add(steps.Count, action); }
    internal void Next(Action action) { Add(0, action); }
    void Begin(Action action) { if (steps.Count == 0) action(); else Later(action); }

    void Add(int index, Action action)
    {
        steps.Insert(index, new Step { action = action });
        PhotonNetwork.EnsureRunner();
    }

    internal void RunStep()
    {
        if (steps.Count == 0 || --steps[0].frames > 0) return;
        Step s = steps[0];
        steps.RemoveAt(0);
        s.action();
    }
}

public static class PhotonNetwork
{
    internal static NetworkingPeer networkingPeer;
    internal static PhotonPlayer player;
    public static ServerSettings PhotonServerSettings;
    public static bool autoJoinLobby, automaticallySyncScene;
    public static PhotonLogLevel logLevel;
    public static int sendRate, sendRateOnSerialize;

    static Room currentRoom;
    static readonly List<GameObject> spawned = new List<GameObject>();
    static bool isOffline;
    static PhotonRunner runner;

    static PhotonNetwork() { ResetState(); }

    [RuntimeInitializeOnLoadMethod]
    static void ResetState()
    {
        networkingPeer = new NetworkingPeer();
        player = new PhotonPlayer("");
        PhotonServerSettings = new ServerSettings();
        autoJoinLobby = true;
        automaticallySyncScene = false;
        logLevel = PhotonLogLevel.ErrorsOnly;
        sendRate = 20;
        sendRateOnSerialize = 10;
        currentRoom = null;
        isOffline = false;
        runner = null;
        PhotonView.lastViewId = 0;
        PhotonServer.rooms.Clear();
        PhotonServer.instantiated.Clear();
        spawned.Clear();
    }

    internal static void EnsureRunner()
    {
        if (runner != null) return;
        GameObject go = new GameObject("PhotonRunner");
        Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<PhotonRunner>();
    }

    // ---- state ----

    /// <summary>Offline mode needs no server: rooms are made at once and only hold the local player.</summary>
    public static bool offlineMode
    {
        get { return isOffline; }
        set
        {
            if (value == isOffline) return;
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            isOffline = value;
            currentRoom = null;
            if (value) Engine.SendToAll("OnConnectedToMaster");
        }
    }

    public static ClientState connectionStateDetailed
    {
        get { return isOffline ? (currentRoom != null ? ClientState.Joined : ClientState.ConnectedToMaster) : networkingPeer.State; }
    }

    public static bool connected
    {
        get
        {
            ClientState s = networkingPeer.State;
            return isOffline || s != ClientState.PeerCreated && s != ClientState.Disconnected && s != ClientState.Disconnecting
                && s != ClientState.ConnectingToNameServer && s != ClientState.ConnectingToMasterserver;
        }
    }

    public static bool connectedAndReady
    {
        get
        {
            ClientState s = connectionStateDetailed;
            return s == ClientState.ConnectedToMaster || s == ClientState.JoinedLobby || s == ClientState.Joined;
        }
    }

    public static bool isMasterClient { get { return isOffline || player.isMasterClient; } }
    public static Room room { get { return currentRoom; } }
    public static string playerName { get { return player.name; } set { player.name = value; } }

    /// <summary>Server time in milliseconds, from the frame clock.</summary>
    public static int ServerTimestamp { get { return (int)(Time.realtimeSinceStartup * 1000f); } }
    public static string ServerAddress { get { return connected ? "in-process/" + networkingPeer.CloudRegion : "<not connected>"; } }
    public static int GetPing() { return 0; }

    // ---- connecting ----

    public static bool ConnectUsingSettings(string gameVersion)
    {
        networkingPeer.AppId = PhotonServerSettings.AppID;
        CloudRegionCode region = networkingPeer.CloudRegion;
        return networkingPeer.ConnectToRegionMaster(region == CloudRegionCode.none ? CloudRegionCode.us : region);
    }

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion) { return networkingPeer.ConnectToRegionMaster(region); }

    public static void Disconnect()
    {
        if (isOffline)
        {
            isOffline = false;
            LeaveServerRoom();
            networkingPeer.State = ClientState.Disconnected;
            Engine.SendToAll("OnDisconnectedFromPhoton");
            return;
        }
        LeaveServerRoom();
        networkingPeer.Disconnect();
    }

    public static bool LeaveLobby()
    {
        if (networkingPeer.State != ClientState.JoinedLobby) return false;
        networkingPeer.State = ClientState.ConnectedToMaster;
        return true;
    }

    // ---- rooms ----

    /// <summary>The rooms on the server, with their lobby properties, while the client is in the lobby.</summary>
    public static RoomInfo[] GetRoomList()
    {
        if (isOffline || networkingPeer.State != ClientState.JoinedLobby) return new RoomInfo[0];
        return PhotonServer.rooms.Select(r => r.Listing()).ToArray();
    }

    public static bool CreateRoom(string roomName) { return CreateRoom(roomName, null, null); }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        RoomOptions o = roomOptions ?? new RoomOptions();
        if (isOffline && currentRoom == null)
        {
            Enter(new Room(roomName, o.CustomRoomProperties, o.maxPlayers, o.customRoomPropertiesForLobby), true);
            return true;
        }
        if (!Ready("CreateRoom")) return false;
        networkingPeer.Later(() =>
        {
            if (PhotonServer.Find(roomName) != null)
            {
                Engine.SendToAll("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "A game named " + roomName + " exists already" });
                return;
            }
            Room r = new Room(roomName, o.CustomRoomProperties, o.maxPlayers, o.customRoomPropertiesForLobby);
            PhotonServer.rooms.Add(r);
            Travel(r, true);
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!Ready("JoinRoom")) return false;
        networkingPeer.Later(() =>
        {
            Room r = PhotonServer.Find(roomName);
            if (r == null) Failed("OnPhotonJoinRoomFailed", 32758, "Game does not exist");
            else if (r.full) Failed("OnPhotonJoinRoomFailed", 32765, "Game full");
            else Travel(r, false);
        });
        return true;
    }

    public static bool JoinRandomRoom() { return JoinRandomRoom(null, 0); }

    /// <summary>Joins a room that is not full, whose lobby properties hold the expected values, and whose max
    /// players is the one asked for (0: any).</summary>
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (!Ready("JoinRandomRoom")) return false;
        networkingPeer.Later(() =>
        {
            Room r = PhotonServer.rooms.FirstOrDefault(x => !x.full && (expectedMaxPlayers == 0 || x.maxPlayers == expectedMaxPlayers)
                && (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(kv => Equals(x.Listing().customProperties[kv.Key], kv.Value))));
            if (r == null) Failed("OnPhotonRandomJoinFailed", 32760, "No match found");
            else Travel(r, false);
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (currentRoom == null)
        {
            Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: not in a room. State: " + connectionStateDetailed);
            return false;
        }
        if (isOffline)
        {
            LeaveServerRoom();
            Engine.SendToAll("OnLeftRoom");
            return true;
        }
        networkingPeer.State = ClientState.Leaving;
        networkingPeer.Later(() =>
        {
            LeaveServerRoom();
            networkingPeer.State = ClientState.ConnectingToMasterserver;
            networkingPeer.Next(networkingPeer.ReachMaster);
            Engine.SendToAll("OnLeftRoom");
        });
        return true;
    }

    static bool Ready(string operation)
    {
        ClientState s = networkingPeer.State;
        if (!isOffline && currentRoom == null && (s == ClientState.ConnectedToMaster || s == ClientState.JoinedLobby)) return true;
        Debug.LogError(operation + " failed: the client is not on the master server or not ready. Wait for OnJoinedLobby or OnConnectedToMaster. State: " + connectionStateDetailed);
        return false;
    }

    static void Failed(string callback, short code, string message)
    {
        Engine.SendToAll(callback, (object)new object[] { code, message });
    }

    static void Travel(Room r, bool created)
    {
        networkingPeer.State = ClientState.ConnectingToGameserver;
        networkingPeer.Next(() => Enter(r, created));
    }

    /// <summary>The local player enters the room (master of a room it made) and, when the game syncs scenes,
    /// loads the scene the room plays.</summary>
    static void Enter(Room r, bool created)
    {
        if (!isOffline) networkingPeer.State = ClientState.Joined;
        r.Add(player);
        currentRoom = r;
        EnsureRunner();
        if (created) Engine.SendToAll("OnCreatedRoom");
        Engine.SendToAll("OnJoinedRoom");
        string scene = r.customProperties["scene"] as string;
        if (automaticallySyncScene && !created && scene != null && scene != SceneManagerHelper.ActiveSceneName) SceneManager.LoadScene(scene);
    }

    /// <summary>The local player leaves the server's room (when the server answers a leave, or on a disconnect), and
    /// every object instantiated through the network in it is destroyed here, as PUN cleans up on leaving.</summary>
    static void LeaveServerRoom()
    {
        PhotonServer.instantiated.Clear();
        foreach (GameObject go in spawned) if (go != null) Object.Destroy(go);
        spawned.Clear();
        if (currentRoom != null && currentRoom.Remove(player)) PhotonServer.rooms.Remove(currentRoom);
        currentRoom = null;
    }

    // ---- objects and scenes ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        GameObject go = Spawn(prefabName, position, rotation, player.id);
        if (go == null) return null;
        PhotonServer.Instantiation made = new PhotonServer.Instantiation { prefabName = prefabName, position = position, rotation = rotation, go = go };
        PhotonServer.instantiated.Add(made);
        foreach (PhotonPlayer other in currentRoom.players.ToArray())
            if (other != player) PhotonServer.MakeFor(other, made);
        return go;
    }

    /// <summary>Another player's client instantiates a networked object in the current room.</summary>
    internal static GameObject InstantiateFor(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation)
    {
        return Spawn(prefabName, position, rotation, owner.id);
    }

    /// <summary>A scene object: it belongs to the room, and the master client controls it.</summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (isMasterClient) return Spawn(prefabName, position, rotation, 0);
        Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
        return null;
    }

    /// <summary>Copies the Resources prefab, its PhotonViews numbered and owned before the copy wakes.</summary>
    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner)
    {
        GameObject prefab = currentRoom == null ? null : Resources.Load(prefabName) as GameObject;
        PhotonView[] views = prefab == null ? new PhotonView[0] : prefab.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + (currentRoom == null ? ". Client should be in a room."
                : ". It must be in a Resources folder and have a PhotonView component."));
            return null;
        }
        foreach (PhotonView v in views) { v.ownerId = owner; v.viewID = owner * 1000 + ++PhotonView.lastViewId; }
        GameObject go = (GameObject)Object.Instantiate(prefab, position, rotation);
        foreach (PhotonView v in views) { v.ownerId = 0; v.viewID = 0; }
        spawned.Add(go);
        return go;
    }

    public static void Destroy(GameObject targetGo) { if (targetGo != null) Object.Destroy(targetGo); }
    public static void Destroy(PhotonView targetView) { if (targetView != null) Object.Destroy(targetView.gameObject); }

    /// <summary>Loads the scene; the master of a room that syncs scenes keeps its name in the room ("scene").</summary>
    public static void LoadLevel(string levelName)
    {
        if (automaticallySyncScene && currentRoom != null && isMasterClient) currentRoom.customProperties["scene"] = levelName;
        SceneManager.LoadScene(levelName);
    }
}

/// <summary>The hidden object that runs the connection steps and, ten times a second (sendRateOnSerialize),
/// OnPhotonSerializeView on the views the local player owns.</summary>
class PhotonRunner : UnityEngine.MonoBehaviour
{
    float nextSerialize;

    void Update()
    {
        PhotonNetwork.networkingPeer.RunStep();
        if (PhotonNetwork.room == null || Time.realtimeSinceStartup + 0.001f < nextSerialize) return;
        nextSerialize = Time.realtimeSinceStartup + 1f / Mathf.Max(1, PhotonNetwork.sendRateOnSerialize);
        foreach (PhotonView view in Object.FindObjectsOfType<PhotonView>())
            if (view.isMine) view.Serialize();
    }
}
