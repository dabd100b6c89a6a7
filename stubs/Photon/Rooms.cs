// Stand-in for Photon's networking (PUN classic): the rooms of the in-process server, their players and custom
// properties, PUN's Hashtable, and the turn start that PunTurnManager keeps in the room properties. The host adds
// rooms of other players and lets other players enter and leave the current room (PhotonServer).
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>A Dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
    }
}

public class RoomOptions
{
    public byte maxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class PhotonPlayer
{
    internal int id = -1;

    internal PhotonPlayer(string name) { this.name = name; }

    public string name { get; internal set; }
    public bool isMasterClient { get { Room r = PhotonNetwork.room; return r != null && r.masterId == id && r.players.Contains(this); } }
}

/// <summary>A room as the lobby lists it: its name, lobby properties and player counts.</summary>
public class RoomInfo
{
    internal RoomInfo(string name, Hashtable properties, int maxPlayers)
    {
        this.name = name;
        customProperties = properties;
        this.maxPlayers = maxPlayers;
    }

    public string name { get; private set; }
    public Hashtable customProperties { get; private set; }
    public int maxPlayers { get; private set; }
    public int playerCount { get; internal set; }
    public bool removedFromList { get { return false; } }
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId;
    int nextActor = 1;
    readonly string[] lobbyKeys;

    internal Room(string name, Hashtable properties, int maxPlayers, string[] lobbyKeys) : base(name, new Hashtable(), maxPlayers)
    {
        if (properties != null) foreach (KeyValuePair<object, object> kv in properties) customProperties[kv.Key] = kv.Value;
        this.lobbyKeys = lobbyKeys ?? new string[0];
    }

    internal bool full { get { return maxPlayers > 0 && playerCount >= maxPlayers; } }

    /// <summary>Merges the properties (a null value removes one) and tells every MonoBehaviour.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        foreach (KeyValuePair<object, object> kv in propertiesToSet)
            if (kv.Value == null) customProperties.Remove(kv.Key); else customProperties[kv.Key] = kv.Value;
        Engine.SendToAll("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }

    internal RoomInfo Listing()
    {
        Hashtable shown = new Hashtable();
        foreach (string key in lobbyKeys)
            if (customProperties.ContainsKey(key)) shown[key] = customProperties[key];
        return new RoomInfo(name, shown, maxPlayers) { playerCount = playerCount };
    }

    /// <summary>A player enters with the next actor number; the first one is the master.</summary>
    internal void Add(PhotonPlayer p)
    {
        p.id = nextActor++;
        players.Add(p);
        playerCount = players.Count;
        if (playerCount == 1) masterId = p.id;
    }

    /// <summary>A player leaves; the master's part goes to the oldest player left. True when the room is empty.</summary>
    internal bool Remove(PhotonPlayer p)
    {
        players.Remove(p);
        playerCount = players.Count;
        if (masterId == p.id && playerCount > 0) masterId = players.Min(x => x.id);
        return playerCount == 0;
    }
}

/// <summary>PunTurnManager's turn, kept in the room properties with its start in server time.</summary>
public static class TurnExtensions
{
    public static void SetTurn(this Room room, int turn, bool setStartTime)
    {
        Hashtable turnProperties = new Hashtable();
        turnProperties["Turn"] = turn;
        if (setStartTime) turnProperties["TurnStart"] = PhotonNetwork.ServerTimestamp;
        room.SetCustomProperties(turnProperties);
    }

    /// <summary>0 when there is no room (as while leaving one) or no turn started.</summary>
    public static int GetTurnStart(this Room room)
    {
        if (room == null) return 0;
        object start = room.customProperties["TurnStart"];
        return start is int ? (int)start : 0;
    }
}

/// <summary>The in-process server's rooms, and the host's entries for the other players: a room another player
/// made, and players who enter or leave the current room.</summary>
public static class PhotonServer
{
    internal static readonly List<Room> rooms = new List<Room>();

    internal class Instantiation
    {
        public string prefabName;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject go;
    }

    /// <summary>What the local client instantiated (PhotonNetwork.Instantiate) in the current room. The other players'
    /// clients run the same game, so each other player in the room (there before, or joining later) has its own copy.</summary>
    internal static readonly List<Instantiation> instantiated = new List<Instantiation>();

    internal static Room Find(string name) { return rooms.FirstOrDefault(r => r.name == name); }

    /// <summary>A room made by another player ("Player1", its master); all its properties show in the lobby.</summary>
    public static bool AddRoom(string name, Hashtable properties, int maxPlayers)
    {
        if (Find(name) != null) return false;
        Room r = new Room(name, properties, maxPlayers, properties.Keys.Select(k => k.ToString()).ToArray());
        r.Add(new PhotonPlayer("Player1"));
        rooms.Add(r);
        return true;
    }

    /// <summary>Another player's room ends: the server drops it. False when there is no such room or the local player is in it.</summary>
    public static bool EndRoom(string name)
    {
        Room r = Find(name);
        return r != null && r != PhotonNetwork.room && rooms.Remove(r);
    }

    /// <summary>Other players fill another player's room up to its max players. False when there is no such room or the local player is in it.</summary>
    public static bool FillRoom(string name)
    {
        Room r = Find(name);
        if (r == null || r == PhotonNetwork.room) return false;
        while (!r.full) r.Add(new PhotonPlayer("Player" + (r.playerCount + 1)));
        return true;
    }

    /// <summary>Another player enters the current room: OnPhotonPlayerConnected. Its client runs the same game, so it
    /// then instantiates, owned by it, the objects the local client instantiated that still exist (the player), where
    /// the local client made them, and logs their view ids. Null when not in an online room or it is full.</summary>
    public static PhotonPlayer PlayerJoins(string name)
    {
        Room r = PhotonNetwork.room;
        if (r == null || r.full || PhotonNetwork.offlineMode) return null;
        PhotonPlayer p = new PhotonPlayer(name);
        r.Add(p);
        Engine.SendToAll("OnPhotonPlayerConnected", p);
        instantiated.RemoveAll(i => i.go == null);
        foreach (Instantiation i in instantiated.ToArray()) MakeFor(p, i);
        return p;
    }

    /// <summary>Another player's copy of what the local client instantiated, as its client makes it; the view id is
    /// logged.</summary>
    internal static void MakeFor(PhotonPlayer p, Instantiation i)
    {
        GameObject go = PhotonNetwork.InstantiateFor(p, i.prefabName, i.position, i.rotation);
        if (go != null) Debug.Log(p.name + "'s client instantiated " + i.prefabName + " (view " + go.GetComponent<PhotonView>().viewID + ")");
    }

    /// <summary>Another player's client calls an RPC on a view (for all players, the master client or this client):
    /// the [PunRPC] method runs here on that view. False when there is no such player or view.</summary>
    public static bool PlayerSendsRpc(string name, int viewId, string methodName, object[] args)
    {
        Room r = PhotonNetwork.room;
        PhotonPlayer p = r == null ? null : r.players.FirstOrDefault(x => x.name == name && x != PhotonNetwork.player);
        PhotonView view = Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewId);
        if (p == null || view == null) return false;
        view.Execute(methodName, args);
        return true;
    }

    /// <summary>Another player leaves the current room: OnPhotonPlayerDisconnected, and the objects it instantiated
    /// are destroyed, as PUN cleans up after a player who leaves. False when there is no such player.</summary>
    public static bool PlayerLeaves(string name)
    {
        Room r = PhotonNetwork.room;
        PhotonPlayer p = r == null ? null : r.players.FirstOrDefault(x => x.name == name && x != PhotonNetwork.player);
        if (p == null) return false;
        r.Remove(p);
        foreach (PhotonView v in Object.FindObjectsOfType<PhotonView>())
            if (v.ownerId == p.id) Object.Destroy(v.gameObject);
        Engine.SendToAll("OnPhotonPlayerDisconnected", p);
        return true;
    }
}
