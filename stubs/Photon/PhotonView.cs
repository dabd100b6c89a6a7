// Stand-in for Photon's networking (PUN classic): PhotonView (view id, owner, RPCs run at once on this client),
// the serialize stream, and Photon.MonoBehaviour / Photon.PunBehaviour with the callbacks the game overrides.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

/// <summary>The stream OnPhotonSerializeView writes to. No other client is held in the process, so it only
/// writes; ReceiveNext reads the values back in order.</summary>
public class PhotonStream
{
    readonly List<object> values = new List<object>();
    int read;

    public bool isWriting { get { return true; } }
    public void SendNext(object obj) { values.Add(obj); }
    public object ReceiveNext() { return values[read++]; }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    internal PhotonMessageInfo(PhotonView view)
    {
        sender = PhotonNetwork.player;
        timestamp = PhotonNetwork.ServerTimestamp / 1000.0;
        photonView = view;
    }
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    internal static int lastViewId;

    /// <summary>Scene views (owner 0, controlled by the master) get their id when they wake; instantiated ones before.</summary>
    public int viewID { get; internal set; }
    public int ownerId { get; internal set; }

    public PhotonPlayer owner
    {
        get { Room r = PhotonNetwork.room; return ownerId == 0 || r == null ? null : r.players.FirstOrDefault(p => p.id == ownerId); }
    }

    public bool isMine { get { return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.id; } }

    void Awake()
    {
        if (viewID == 0) viewID = ++lastViewId;
    }

    /// <summary>No other client is held in the process: the call runs at once here for All, for MasterClient when
    /// the local player is master, and for a local target; Others get it elsewhere. A call that goes to one other
    /// client only (another player, or the master client) is logged.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (target == PhotonTargets.All || target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient) Execute(methodName, parameters);
        else if (target == PhotonTargets.MasterClient) Debug.Log("RPC " + methodName + " sent to the master client");
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == PhotonNetwork.player) Execute(methodName, parameters);
        else Debug.Log("RPC " + methodName + " sent to " + (targetPlayer == null ? "nobody" : targetPlayer.name));
    }

    /// <summary>Calls the [PunRPC] method of that name taking these arguments (and a PhotonMessageInfo last, if it
    /// has one) on each component of this object; logs an error when none has it.</summary>
    internal void Execute(string methodName, object[] args)
    {
        args = args ?? new object[0];
        bool found = false;
        foreach (UnityEngine.MonoBehaviour m in GetComponents<UnityEngine.MonoBehaviour>())
            for (Type t = m.GetType(); t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            {
                object[] call = null;
                MethodInfo mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == methodName && x.IsDefined(typeof(PunRPC), true) && (call = Arguments(x.GetParameters(), args)) != null);
                if (mi == null) continue;
                found = true;
                try { mi.Invoke(m, call); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                break;
            }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewID + " has no [PunRPC] method \"" + methodName + "\" that takes ("
                + string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)) + ")");
    }

    object[] Arguments(ParameterInfo[] ps, object[] args)
    {
        bool withInfo = ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo);
        if (ps.Length != args.Length && !withInfo) return null;
        // A text given to a byte[] parameter (the host's player-rpc) goes as its bytes, as LevelSerializer.JsonToBytes makes them.
        args = args.Select((a, i) => a is string && ps[i].ParameterType == typeof(byte[]) ? System.Text.Encoding.ASCII.GetBytes((string)a) : a).ToArray();
        for (int i = 0; i < args.Length; i++)
            if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return null;
        return withInfo ? args.Concat(new object[] { new PhotonMessageInfo(this) }).ToArray() : args;
    }

    internal void Serialize()
    {
        PhotonStream stream = new PhotonStream();
        PhotonMessageInfo info = new PhotonMessageInfo(this);
        foreach (IPunObservable observed in GetComponents<IPunObservable>())
        {
            try { observed.OnPhotonSerializeView(stream, info); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    /// <summary>PUN's callbacks that the game overrides; the stand-in sends each once, by name, to every MonoBehaviour.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnDisconnectedFromPhoton() { }
    }
}
