// Stands in for the Photon server (lobby, rooms, relay) for the PUN client stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class PhotonServer
{
    class Client
    {
        public TcpClient Tcp;
        public readonly object WriteLock = new object();
        public string Version = "";
        public Room Room;
        public int Actor;
        public JsonObject Props;
    }

    class Room
    {
        public string Name, Version;
        public int MaxPlayers, Master, NextActor = 1;
        public bool IsVisible, IsOpen;
        public List<Client> Players = new List<Client>();
    }

    private readonly object gate = new object();
    private readonly List<Client> clients = new List<Client>();
    private readonly List<Room> rooms = new List<Room>();
    private TcpListener listener;
    private int roomCounter;
    private bool stopped;

    public int Port { get; private set; }

    /// <summary>Listens on "host:port" (port 0 picks a free one) and returns at once.</summary>
    public static PhotonServer Start(string hostPort)
    {
        int colon = hostPort.LastIndexOf(':');
        string host = hostPort.Substring(0, colon);
        PhotonServer server = new PhotonServer();
        // Every message here travels as one JSON object per line over plain TCP, whereas the
        // Photon server speaks its own binary protocol, by default over UDP.
        server.listener = new TcpListener(host == "localhost" ? IPAddress.Loopback : IPAddress.Parse(host),
            int.Parse(hostPort.Substring(colon + 1)));
        server.listener.Start();
        server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
        new Thread(server.AcceptLoop) { IsBackground = true }.Start();
        return server;
    }

    /// <summary>Stops listening and closes every client connection.</summary>
    public void Stop()
    {
        lock (gate)
        {
            stopped = true;
            listener.Stop();
            foreach (Client c in clients)
            {
                c.Tcp.Close();
            }
        }
    }

    private void AcceptLoop()
    {
        try
        {
            while (true)
            {
                Client client = new Client { Tcp = listener.AcceptTcpClient() };
                lock (gate)
                {
                    if (stopped)
                    {
                        client.Tcp.Close();
                        return;
                    }
                    clients.Add(client);
                }
                new Thread(() => ClientLoop(client)) { IsBackground = true }.Start();
            }
        }
        catch (Exception)
        {
            // The listener was stopped.
        }
    }

    private void ClientLoop(Client client)
    {
        try
        {
            StreamReader reader = new StreamReader(client.Tcp.GetStream(), new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                lock (gate)
                {
                    Handle(client, Parse(line));
                }
            }
        }
        catch (Exception)
        {
            // The connection dropped.
        }
        lock (gate)
        {
            Leave(client);
            clients.Remove(client);
            client.Tcp.Close();
            Console.WriteLine("client disconnected");
        }
    }

    private void Handle(Client client, JsonObject msg)
    {
        switch (Get(msg, "op", ""))
        {
            case "connect":
                client.Version = Get(msg, "version", "");
                Console.WriteLine("client connected, version " + client.Version);
                Send(client, new JsonObject { ["op"] = "lobby" });
                break;
            case "joinRandom":
                Leave(client);
                Room found = rooms.FirstOrDefault(r => r.IsOpen && r.IsVisible && r.Version == client.Version
                    && (r.MaxPlayers <= 0 || r.Players.Count < r.MaxPlayers));
                if (found == null)
                {
                    Send(client, new JsonObject { ["op"] = "joinRandomFailed" });
                    break;
                }
                Join(client, found);
                break;
            case "create":
                Leave(client);
                string name = Get(msg, "room", "");
                if (name != "" && rooms.Any(r => r.Name == name))
                {
                    Send(client, new JsonObject { ["op"] = "createFailed" });
                    break;
                }
                while (name == "" || rooms.Any(r => r.Name == name))
                {
                    name = "room" + (++roomCounter);
                }
                Room room = new Room { Name = name, Version = client.Version, MaxPlayers = Get(msg, "maxPlayers", 0),
                    IsVisible = Get(msg, "isVisible", true), IsOpen = Get(msg, "isOpen", true) };
                rooms.Add(room);
                Join(client, room);
                break;
            case "rpc":
                if (client.Room != null)
                {
                    SendOthers(client, new JsonObject { ["op"] = "rpc", ["sender"] = client.Actor, ["payload"] = msg["payload"]?.DeepClone() });
                }
                break;
            case "props":
                Client target = client.Room?.Players.FirstOrDefault(p => p.Actor == Get(msg, "actor", 0));
                if (target != null && msg["props"] is JsonObject props)
                {
                    foreach (KeyValuePair<string, JsonNode> kv in props)
                    {
                        // A null value is stored here as a key holding null, whereas Photon
                        // removes a custom property that is set to null.
                        target.Props[kv.Key] = kv.Value?.DeepClone();
                    }
                    SendOthers(client, new JsonObject { ["op"] = "props", ["actor"] = target.Actor, ["props"] = props.DeepClone() });
                }
                break;
            case "time":
                Send(client, new JsonObject { ["op"] = "time", ["serverTime"] = Environment.TickCount });
                break;
        }
    }

    private void Join(Client client, Room room)
    {
        client.Room = room;
        client.Actor = room.NextActor++;
        client.Props = new JsonObject();
        room.Players.Add(client);
        if (room.Players.Count == 1)
        {
            room.Master = client.Actor;
        }
        Console.WriteLine("actor " + client.Actor + " joined room " + room.Name);
        JsonNode[] players = room.Players.Select(p => new JsonObject { ["actor"] = p.Actor, ["props"] = p.Props.DeepClone() }).ToArray();
        Send(client, new JsonObject { ["op"] = "joined", ["room"] = room.Name, ["maxPlayers"] = room.MaxPlayers,
            ["actor"] = client.Actor, ["master"] = room.Master, ["players"] = new JsonArray(players) });
        SendOthers(client, new JsonObject { ["op"] = "playerJoined", ["actor"] = client.Actor, ["props"] = new JsonObject() });
    }

    private void Leave(Client client)
    {
        Room room = client.Room;
        if (room == null)
        {
            return;
        }
        room.Players.Remove(client);
        client.Room = null;
        Console.WriteLine("actor " + client.Actor + " left room " + room.Name);
        if (room.Players.Count == 0)
        {
            rooms.Remove(room);
            return;
        }
        if (room.Master == client.Actor)
        {
            room.Master = room.Players.Min(p => p.Actor);
        }
        foreach (Client p in room.Players)
        {
            Send(p, new JsonObject { ["op"] = "playerLeft", ["actor"] = client.Actor, ["master"] = room.Master });
        }
    }

    private static void SendOthers(Client client, JsonObject msg)
    {
        foreach (Client p in client.Room.Players.Where(p => p != client))
        {
            Send(p, msg);
        }
    }

    private static void Send(Client client, JsonObject msg)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(msg.ToJsonString() + "\n");
        lock (client.WriteLock)
        {
            try
            {
                client.Tcp.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                // The client is gone; its own thread cleans up.
            }
        }
    }

    /// <summary>A line that is not a JSON object parses as {}, which has no op and is ignored.</summary>
    private static JsonObject Parse(string line)
    {
        try
        {
            return JsonNode.Parse(line) as JsonObject ?? new JsonObject();
        }
        catch (Exception)
        {
            return new JsonObject();
        }
    }

    private static T Get<T>(JsonObject o, string key, T fallback)
    {
        return o[key] is JsonValue v && v.TryGetValue(out T x) ? x : fallback;
    }

    public static void Main(string[] args)
    {
        string hostPort = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        if (string.IsNullOrEmpty(hostPort))
        {
            hostPort = "127.0.0.1:5055";
        }
        PhotonServer server = Start(hostPort);
        Console.WriteLine("Photon server stand-in listening on " + hostPort.Substring(0, hostPort.LastIndexOf(':')) + ":" + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }
}
