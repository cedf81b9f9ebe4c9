// Stands in for Photon PUN's client (PhotonNetwork, PhotonView, PhotonPlayer, Room and their types): offline mode runs
// locally; online it talks to the Photon server stand-in (stubs/PhotonServer) at PHOTON_SERVER, one JSON object a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

public enum PhotonTargets { All, Others }

public enum DisconnectCause { ExceptionOnConnect }

public enum PeerState { PeerCreated, Connecting, ConnectedToMaster, JoinedLobby, Joining, Joined, Disconnected }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

/// <summary>
/// PUN's PhotonStream also has SendNext and ReceiveNext; this stub has only the isWriting flag.
/// </summary>
public class PhotonStream
{
    public bool isWriting;
}

public class PhotonMessageInfo { }

public class RoomOptions
{
    public bool isVisible, isOpen;
    public byte maxPlayers;
}

public class Room
{
    public string name;
    public int masterClientId;
    public List<PhotonPlayer> players = new List<PhotonPlayer>();
    public int playerCount { get { return players.Count; } }
}

public class PhotonPlayer
{
    public int ID = -1;
    public Hashtable customProperties = new Hashtable();

    /// <summary>Merges the properties here and sends them to the others in the room.</summary>
    public void SetCustomProperties(Hashtable properties)
    {
        foreach (var p in properties) customProperties[p.Key] = p.Value;
        JsonObject props = new JsonObject();
        foreach (var p in properties) props[(string)p.Key] = PhotonNetwork.Encode(p.Value);
        PhotonNetwork.Send(new JsonObject { ["op"] = "props", ["actor"] = ID, ["props"] = props });
    }
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    public int viewID;
    public int ownerId;
    public bool isSceneView { get { return ownerId == 0; } }
    public bool isMine { get { return isSceneView ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; } }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        // As PUN does, the others' copy is sent first and then an RPC to All runs here.
        PhotonNetwork.Send(new JsonObject { ["op"] = "rpc", ["payload"] = new JsonObject { ["view"] = viewID, ["method"] = methodName, ["args"] = new JsonArray(parameters.Select(PhotonNetwork.Encode).ToArray()) } });
        if (target == PhotonTargets.All)
        {
            Run(methodName, parameters);
        }
    }

    internal void Run(string methodName, object[] parameters)
    {
        foreach (UnityEngine.MonoBehaviour b in gameObject.components.OfType<UnityEngine.MonoBehaviour>().ToList())
        {
            if (b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.Name == methodName && m.IsDefined(typeof(PunRPC))))
            {
                Engine.Call(b, methodName, parameters);
            }
        }
    }
}

public static class PhotonExtensions
{
    public static PhotonView GetPhotonView(this GameObject go)
    {
        return go.GetComponent<PhotonView>();
    }
}

/// <summary>Hands what the connection received to PhotonNetwork on the main thread, once a frame.</summary>
public class PhotonHandler : UnityEngine.MonoBehaviour
{
    void Update()
    {
        PhotonNetwork.Dispatch();
    }
}

public static class PhotonNetwork
{
    public static bool offlineMode;
    public static int sendRate, sendRateOnSerialize;
    public static Room room;
    public static PhotonPlayer player = new PhotonPlayer();
    public static int messagesIn, messagesOut;
    public static long bytesIn, bytesOut;
    static PeerState state = PeerState.PeerCreated;
    static TcpClient client;
    static StreamWriter writer;
    static ConcurrentQueue<JsonNode> inbox = new ConcurrentQueue<JsonNode>();
    static int serverTime, fetchedAt;
    static string version;

    public static bool inRoom { get { return room != null; } }
    public static bool isMasterClient { get { return offlineMode || (room != null && room.masterClientId == player.ID); } }
    public static PeerState connectionStateDetailed { get { return offlineMode ? (inRoom ? PeerState.Joined : PeerState.ConnectedToMaster) : state; } }
    public static bool connectedAndReady { get { PeerState s = connectionStateDetailed; return s == PeerState.ConnectedToMaster || s == PeerState.JoinedLobby || s == PeerState.Joined; } }
    public static int ServerTimestamp { get { return fetchedAt == 0 || offlineMode ? Environment.TickCount : serverTime + (Environment.TickCount - fetchedAt); } }

    public static void FetchServerTimestamp()
    {
        Send(new JsonObject { ["op"] = "time" });
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (GameObject.Find("PhotonMono") == null)
        {
            GameObject handler = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(handler);
            handler.AddComponent<PhotonHandler>();
        }
        string[] address = (Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "127.0.0.1:5055").Split(':');
        ConcurrentQueue<JsonNode> queue = inbox = new ConcurrentQueue<JsonNode>();
        TcpClient tcp = client = new TcpClient();
        writer = null;
        version = gameVersion;
        state = PeerState.Connecting;
        new Thread(() =>
        {
            try
            {
                tcp.Connect(address[0], int.Parse(address[1]));
                StreamReader reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
                queue.Enqueue(new JsonObject { ["op"] = "connected" });
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Interlocked.Add(ref bytesIn, line.Length + 1);
                    queue.Enqueue(JsonNode.Parse(line));
                }
                queue.Enqueue(new JsonObject { ["op"] = "closed" });
            }
            catch (Exception)
            {
                queue.Enqueue(new JsonObject { ["op"] = tcp.Connected ? "closed" : "connectFailed" });
            }
        }) { IsBackground = true }.Start();
        return true;
    }

    public static void Disconnect()
    {
        room = null;
        if (offlineMode)
        {
            offlineMode = false;
            return;
        }
        if (client != null) client.Close();
        client = null;
        writer = null;
        inbox = new ConcurrentQueue<JsonNode>();
        state = PeerState.Disconnected;
    }

    public static bool JoinRandomRoom()
    {
        state = PeerState.Joining;
        return Send(new JsonObject { ["op"] = "joinRandom" });
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, object typedLobby)
    {
        if (offlineMode)
        {
            return JoinRoom(roomName);
        }
        state = PeerState.Joining;
        return Send(new JsonObject { ["op"] = "create", ["room"] = roomName, ["maxPlayers"] = roomOptions.maxPlayers, ["isVisible"] = roomOptions.isVisible, ["isOpen"] = roomOptions.isOpen });
    }

    /// <summary>In offline mode a local room of one, whose only player is master.</summary>
    public static bool JoinRoom(string roomName)
    {
        // Online, this stub sends nothing and returns false, whereas PUN asks the server to join
        // the named room.
        if (!offlineMode)
        {
            return false;
        }
        player.ID = 1;
        room = new Room { name = roomName, masterClientId = 1, players = { player } };
        return true;
    }

    internal static bool Send(JsonObject message)
    {
        if (offlineMode || writer == null)
        {
            return false;
        }
        string line = message.ToJsonString();
        try
        {
            writer.WriteLine(line);
        }
        catch (Exception)
        {
            return false;
        }
        messagesOut++;
        bytesOut += line.Length + 1;
        return true;
    }

    /// <summary>
    /// Only int, byte, string and int[] are carried. Any other value is sent as null and arrives as
    /// null, whereas PUN also serializes types such as float, bool and Vector3.
    /// </summary>
    internal static JsonNode Encode(object value)
    {
        switch (value)
        {
            case int i: return new JsonObject { ["i"] = i };
            case byte b: return new JsonObject { ["b"] = b };
            case string s: return new JsonObject { ["s"] = s };
            case int[] a: return new JsonObject { ["ia"] = new JsonArray(a.Select(x => (JsonNode)x).ToArray()) };
            default: return null;
        }
    }

    static object Decode(JsonNode node)
    {
        if (node == null) return null;
        var (type, value) = node.AsObject().First();
        switch (type)
        {
            case "i": return (int)value;
            case "b": return (byte)(int)value;
            case "s": return (string)value;
            default: return value.AsArray().Select(x => (int)x).ToArray();
        }
    }

    /// <summary>The player a message names (this one, one already in the room, or a new one), with its properties merged in.</summary>
    static PhotonPlayer ReadPlayer(JsonNode node)
    {
        int id = (int)node["actor"];
        PhotonPlayer p = id == player.ID ? player : room.players.FirstOrDefault(x => x.ID == id) ?? new PhotonPlayer { ID = id };
        foreach (var prop in node["props"].AsObject()) p.customProperties[prop.Key] = Decode(prop.Value);
        return p;
    }

    static void Callback(string name, params object[] args)
    {
        foreach (UnityEngine.MonoBehaviour b in Engine.Behaviours())
        {
            Engine.Call(b, name, args);
        }
    }

    /// <summary>Handles, in order, what has arrived; an RPC for a view that isn't loaded yet waits, and so does all after it.</summary>
    internal static void Dispatch()
    {
        ConcurrentQueue<JsonNode> queue = inbox;
        while (queue == inbox && queue.TryPeek(out JsonNode message))
        {
            string op = (string)message["op"];
            PhotonView view = null;
            if (op == "rpc")
            {
                view = Engine.Behaviours().OfType<PhotonView>().FirstOrDefault(v => v.viewID == (int)message["payload"]["view"]);
                if (view == null) return;
            }
            queue.TryDequeue(out message);
            messagesIn++;
            switch (op)
            {
                case "rpc":
                    view.Run((string)message["payload"]["method"], message["payload"]["args"].AsArray().Select(Decode).ToArray());
                    break;
                case "connected":
                    writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    Send(new JsonObject { ["op"] = "connect", ["version"] = version });
                    break;
                case "lobby":
                    state = PeerState.JoinedLobby;
                    FetchServerTimestamp();
                    Callback("OnJoinedLobby");
                    break;
                case "joinRandomFailed":
                case "createFailed":
                    state = PeerState.JoinedLobby;
                    Callback("OnPhoton" + (op == "createFailed" ? "CreateRoom" : "RandomJoin") + "Failed");
                    break;
                // PUN would raise OnJoinedRoom here, and OnCreatedRoom for the creator. This stub
                // raises neither, so the join shows only through inRoom and
                // connectionStateDetailed.
                case "joined":
                    player.ID = (int)message["actor"];
                    room = new Room { name = (string)message["room"], masterClientId = (int)message["master"] };
                    room.players.AddRange(message["players"].AsArray().Select(ReadPlayer));
                    state = PeerState.Joined;
                    break;
                // PUN would also call OnPhotonPlayerConnected; this stub adds the player without
                // any callback.
                case "playerJoined":
                    room?.players.Add(ReadPlayer(message));
                    break;
                case "playerLeft":
                    PhotonPlayer gone = room?.players.FirstOrDefault(p => p.ID == (int)message["actor"]);
                    if (gone == null) break;
                    room.players.Remove(gone);
                    room.masterClientId = (int)message["master"];
                    Callback("OnPhotonPlayerDisconnected", gone);
                    break;
                case "props":
                    if (room != null) ReadPlayer(message);
                    break;
                case "time":
                    serverTime = (int)message["serverTime"];
                    fetchedAt = Environment.TickCount;
                    break;
                case "connectFailed":
                    state = PeerState.Disconnected;
                    Callback("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                    break;
                // PUN would raise OnConnectionFail or OnDisconnectedFromPhoton. This stub only
                // drops the room and marks the state Disconnected.
                case "closed":
                    room = null;
                    state = PeerState.Disconnected;
                    break;
            }
        }
    }
}
