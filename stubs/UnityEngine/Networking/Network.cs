// Stand-in for UNET's HLAPI: connections over TCP on this machine, the client, the server, behaviours and the manager's virtuals; no object replication.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.Networking.Types;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class PlayerController
    {
        public GameObject gameObject;
        public short playerControllerId;
    }

    // One end of a connection. A frame is the message type (2 bytes), the payload's length (4 bytes)
    // and the payload; channels are accepted and ignored.
    public class NetworkConnection : IDisposable
    {
        public int hostId;
        public int connectionId;
        internal readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        public List<PlayerController> playerControllers { get; } = new List<PlayerController>();
        public bool isConnected { get; protected set; }
        internal TcpClient socket;
        internal IPEndPoint remote;

        internal NetworkConnection(TcpClient socket, int connectionId)
        {
            this.socket = socket;
            this.connectionId = connectionId;
            remote = socket.Client.RemoteEndPoint as IPEndPoint;
            isConnected = true;
            var stream = socket.GetStream();
            new Thread(() =>
            {
                try
                {
                    var reader = new BinaryReader(stream);
                    while (true)
                    {
                        short type = reader.ReadInt16();
                        var payload = reader.ReadBytes(reader.ReadInt32());
                        Transport.Post(() => Transport.Dispatch(this, type, payload));
                    }
                }
                catch (Exception) { }
                Transport.Post(() => Transport.Dropped(this));
            }) { IsBackground = true }.Start();
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        public virtual bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, 0);

        public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            return SendBytes(msgType, writer.ToArray());
        }

        internal bool SendBytes(short msgType, byte[] payload)
        {
            if (!isConnected) return false;
            var frame = new byte[6 + payload.Length];
            BitConverter.GetBytes(msgType).CopyTo(frame, 0);
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 2);
            payload.CopyTo(frame, 6);
            try
            {
                lock (this) socket.GetStream().Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception)
            {
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Does nothing, because each send writes its frame to the socket at once; UNET's
        /// FlushChannels sends data its channels still buffer.
        /// </summary>
        public void FlushChannels() { }

        // Closes the socket; the other end, and this one's own reader, see the connection drop.
        public void Disconnect()
        {
            if (!isConnected) return;
            isConnected = false;
            try { socket.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            socket.Close();
        }

        public void Dispose() => Disconnect();
        public override string ToString() => $"hostId: {hostId} connectionId: {connectionId} isConnected: {isConnected}";
    }

    /// <summary>
    /// Neither timeout is read here: a connection drops only when its socket fails or closes, while
    /// UNET also drops one that stays silent past DisconnectTimeout milliseconds.
    /// </summary>
    public class ConnectionConfig
    {
        public uint PingTimeout { get; set; } = 500;
        public uint DisconnectTimeout { get; set; } = 2000;
    }

    public class NetworkClient
    {
        public static List<NetworkClient> allClients { get; } = new List<NetworkClient>();
        public Dictionary<short, NetworkMessageDelegate> handlers { get; } = new Dictionary<short, NetworkMessageDelegate>();
        public NetworkConnection connection { get; internal set; }
        /// <summary>
        /// There is no check for a missing connection: before the connect completes this throws
        /// NullReferenceException, where UNET logs an error and returns false.
        /// </summary>
        public bool SendByChannel(short msgType, MessageBase msg, int channelId) => connection.SendByChannel(msgType, msg, channelId);
        public void Disconnect() => connection?.Disconnect();
    }

    public class NetworkServer
    {
        internal static readonly List<NetworkConnection> list = new List<NetworkConnection>();
        public static bool active { get; internal set; }
        /// <summary>
        /// Holds only live server connections in the order they were accepted, so an index is not a
        /// connectionId; UNET's list is indexed by connectionId and can hold nulls.
        /// </summary>
        public static ReadOnlyCollection<NetworkConnection> connections { get; } = list.AsReadOnly();
        /// <summary>
        /// Always false, as there is no host mode here; in UNET it is true while a local client
        /// runs inside the server.
        /// </summary>
        public static bool localClientActive => false;

        /// <summary>
        /// Unlike UNET, no NetworkIdentity is required and no client hears of the object; only the
        /// behaviours' OnStartServer runs.
        /// </summary>
        public static void Spawn(GameObject obj)
        {
            if (!active)
            {
                Debug.LogWarning("SpawnObject for " + obj.name + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            foreach (var nb in obj.GetComponents<NetworkBehaviour>()) nb.OnStartServer();
        }

        internal static void AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            if (identity != null) identity.connectionToClient = conn;
            conn.playerControllers.Add(new PlayerController { gameObject = player, playerControllerId = playerControllerId });
            Spawn(player);
        }
    }

    public class NetworkTransport
    {
        // The address and port of a connection the server accepted.
        public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port,
            out NetworkID network, out NodeID dstNode, out byte error)
        {
            var conn = NetworkServer.list.FirstOrDefault(c => c.connectionId == connectionId);
            address = conn?.remote?.Address.ToString() ?? "";
            port = conn?.remote?.Port ?? 0;
            network = NetworkID.Invalid;
            dstNode = NodeID.Invalid;
            error = (byte)(conn == null ? 2 : 0);
        }
    }

    public class ClientScene
    {
        // Asks the server for this client's player.
        public static bool AddPlayer(short playerControllerId)
            => NetworkManager.singleton?.client?.connection?.SendBytes(MsgType.AddPlayer, BitConverter.GetBytes(playerControllerId)) ?? false;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public NetworkConnection connectionToClient { get; internal set; }
        /// <summary>
        /// Does nothing; in UNET it recomputes which connections observe the object.
        /// </summary>
        public void RebuildObservers(bool initialize) { }
    }

    // Where the manager's default OnServerAddPlayer puts a new player.
    public class NetworkStartPosition : MonoBehaviour { }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity Identity => GetComponent<NetworkIdentity>();
        /// <summary>
        /// True for every behaviour while the server runs, spawned or not, while UNET's isServer
        /// also needs the object to be spawned on an active server.
        /// </summary>
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnection connectionToClient => Identity?.connectionToClient;
        public NetworkConnection connectionToServer => NetworkManager.singleton?.client?.connection;
        protected bool syncVarHookGuard { get; set; }
        protected uint syncVarDirtyBits { get; private set; }

        /// <summary>
        /// Only stores the value and sets the bit; nothing here sends or clears the dirty bits,
        /// which UNET serializes to clients.
        /// </summary>
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            syncVarDirtyBits |= dirtyBit;
            fieldValue = value;
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
        public virtual void OnStartServer() { }
        public virtual bool OnCheckObserver(NetworkConnection conn) => true;
        public virtual bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize) => false;
    }

    // The main loop's side of the transport: what the sockets' threads hand over runs in the frame.
    internal static class Transport
    {
        static readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        static bool hooked;

        internal static void Post(Action action)
        {
            if (!hooked) { Player.OnFrame += Pump; hooked = true; }
            inbox.Enqueue(action);
        }

        static void Pump()
        {
            int n = inbox.Count;
            while (n-- > 0 && inbox.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception x) { Debug.LogException(x); }
            }
        }

        internal static void Dispatch(NetworkConnection conn, short type, byte[] payload)
        {
            var manager = NetworkManager.singleton;
            if (!conn.isConnected) return;
            if (type == MsgType.AddPlayer && NetworkServer.list.Contains(conn))
                manager.OnServerAddPlayer(conn, BitConverter.ToInt16(payload, 0));
            else if (type == MsgType.Scene && manager != null && manager.client?.connection == conn)
                manager.ClientChangeScene(new NetworkReader(payload).ReadString());
            else if (conn.handlers.TryGetValue(type, out var handler))
                handler(new NetworkMessage { conn = conn, reader = new NetworkReader(payload) });
        }

        internal static void Dropped(NetworkConnection conn)
        {
            conn.Disconnect();
            var manager = NetworkManager.singleton;
            if (NetworkServer.list.Remove(conn)) manager.OnServerDisconnect(conn);
            else if (manager != null && manager.client?.connection == conn) manager.OnClientDisconnect(conn);
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public NetworkClient client;
        public GameObject playerPrefab;
        public string networkAddress { get; set; } = "localhost";
        public int networkPort { get; set; } = 7777;
        public int maxConnections { get; set; } = 4;
        public string onlineScene { get; set; } = "";
        public string offlineScene { get; set; } = "";
        public ConnectionConfig connectionConfig { get; } = new ConnectionConfig();
        public static string networkSceneName { get; private set; } = "";
        TcpListener listener;
        NetworkConnection clientReadyConnection;
        static int nextConnectionId;

        void InitializeSingleton()
        {
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        // Listens on the port, then loads the online scene for the game the clients join.
        public bool StartServer()
        {
            InitializeSingleton();
            try
            {
                listener = new TcpListener(IPAddress.Any, networkPort);
                listener.Start();
            }
            catch (SocketException x)
            {
                Debug.LogError("StartServer listen failed on port " + networkPort + ": " + x.Message);
                listener = null;
                return false;
            }
            var accepting = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var socket = accepting.AcceptTcpClient();
                        Transport.Post(() => Accept(socket));
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            NetworkServer.active = true;
            OnStartServer();
            if (!string.IsNullOrEmpty(onlineScene)) ServerChangeScene(onlineScene);
            return true;
        }

        void Accept(TcpClient socket)
        {
            if (listener == null || NetworkServer.list.Count >= maxConnections) { socket.Close(); return; }
            var conn = new NetworkConnection(socket, ++nextConnectionId);
            NetworkServer.list.Add(conn);
            if (!string.IsNullOrEmpty(networkSceneName) && networkSceneName != offlineScene)
            {
                var writer = new NetworkWriter();
                writer.Write(networkSceneName);
                conn.SendBytes(MsgType.Scene, writer.ToArray());
            }
            OnServerConnect(conn);
        }

        /// <summary>
        /// Unlike UNET's public virtual ServerChangeScene, this tells no connected client to load
        /// the scene; only connections accepted later get the scene message.
        /// </summary>
        void ServerChangeScene(string sceneName)
        {
            networkSceneName = sceneName;
            SceneManager.LoadSceneAsync(sceneName).completed += op =>
            {
                // The scene's own networked objects start as the server's.
                foreach (var identity in FindObjectsOfType<NetworkIdentity>().Where(i => i.gameObject.scene.name == sceneName))
                    NetworkServer.Spawn(identity.gameObject);
                OnServerSceneChanged(sceneName);
            };
        }

        public void StopServer()
        {
            if (listener == null) return;
            OnStopServer();
            listener.Stop();
            listener = null;
            foreach (var conn in NetworkServer.list.ToList()) conn.Disconnect();
            NetworkServer.list.Clear();
            NetworkServer.active = false;
            networkSceneName = "";
            ToOfflineScene();
        }

        // Connects in the background; the Connect or Error handler reports the outcome on the main loop.
        public NetworkClient StartClient()
        {
            InitializeSingleton();
            var started = client = new NetworkClient();
            client.handlers[MsgType.Connect] = msg =>
            {
                if (string.IsNullOrEmpty(onlineScene) || onlineScene == offlineScene) OnClientConnect(msg.conn);
                else clientReadyConnection = msg.conn;
            };
            client.handlers[MsgType.Error] = msg => { };
            NetworkClient.allClients.Add(client);
            OnStartClient(client);
            var socket = new TcpClient();
            socket.ConnectAsync(networkAddress, networkPort).ContinueWith(t => Transport.Post(() =>
            {
                if (client != started) { socket.Close(); return; }
                if (t.IsFaulted)
                {
                    Debug.LogError("Client connect to " + networkAddress + ":" + networkPort + " failed: " + t.Exception.InnerException?.Message);
                    client = null;
                    NetworkClient.allClients.Remove(started);
                    started.handlers[MsgType.Error](new NetworkMessage());
                    return;
                }
                started.connection = new NetworkConnection(socket, 0);
                started.handlers[MsgType.Connect](new NetworkMessage { conn = started.connection });
            }));
            return client;
        }

        internal void ClientChangeScene(string sceneName)
        {
            SceneManager.LoadSceneAsync(sceneName).completed += op =>
            {
                if (client == null) return;
                if (clientReadyConnection != null) OnClientConnect(clientReadyConnection);
                clientReadyConnection = null;
                OnClientSceneChanged(client.connection);
            };
        }

        // Ends the client and goes back to the offline scene.
        public void StopClient()
        {
            if (client == null) return;
            OnStopClient();
            var stopped = client;
            client = null;
            clientReadyConnection = null;
            NetworkClient.allClients.Remove(stopped);
            stopped.Disconnect();
            ToOfflineScene();
        }

        void ToOfflineScene()
        {
            if (!string.IsNullOrEmpty(offlineScene) && SceneManager.GetActiveScene().name != offlineScene)
                SceneManager.LoadSceneAsync(offlineScene);
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }

        // As UNET: the connection's players go with it.
        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            foreach (var controller in conn.playerControllers) if (controller.gameObject) Destroy(controller.gameObject);
            conn.playerControllers.Clear();
        }

        // As UNET: the player prefab at the start position, owned by the connection.
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            // Takes the first start position found. It skips UNET's checks for an empty prefab, a
            // prefab without NetworkIdentity or a controller id already in use, and UNET's choice
            // among all start positions by the spawn method.
            var start = FindObjectOfType<NetworkStartPosition>();
            var player = start
                ? Instantiate(playerPrefab, start.transform.position, start.transform.rotation)
                : Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopClient() { }
        public virtual void OnClientConnect(NetworkConnection conn) { }

        // As UNET: a client whose connection drops stops.
        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();

        public virtual void OnClientSceneChanged(NetworkConnection conn) { }
    }
}
