// Stand-in for UNET's HLAPI: connections, client, server, behaviours and the manager's virtuals. The transport comes in a later issue.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    public class PlayerController
    {
        public GameObject gameObject;
    }

    public class NetworkConnection : IDisposable
    {
        public int hostId;
        public int connectionId;
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        public List<PlayerController> playerControllers { get; } = new List<PlayerController>();
        public bool isConnected { get; protected set; }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        public virtual bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, 0);
        public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
            => throw new NotImplementedException("UNET transport is not in the stand-in yet");
        public void FlushChannels() { }
        public void Disconnect() => isConnected = false;
        public void Dispose() => Disconnect();
    }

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
        public bool SendByChannel(short msgType, MessageBase msg, int channelId) => connection.SendByChannel(msgType, msg, channelId);
        public void Disconnect() => connection?.Disconnect();
    }

    public class NetworkServer
    {
        static readonly List<NetworkConnection> list = new List<NetworkConnection>();
        public static bool active { get; internal set; }
        public static ReadOnlyCollection<NetworkConnection> connections { get; } = list.AsReadOnly();
        public static bool localClientActive => false;

        public static void Spawn(GameObject obj)
        {
            if (!active)
            {
                Debug.LogWarning("SpawnObject for " + obj.name + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            foreach (var nb in obj.GetComponents<NetworkBehaviour>()) nb.OnStartServer();
        }
    }

    public class NetworkTransport
    {
        public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port,
            out NetworkID network, out NodeID dstNode, out byte error)
            => throw new NotImplementedException("UNET transport is not in the stand-in yet");
    }

    public class ClientScene
    {
        public static bool AddPlayer(short playerControllerId) => throw new NotImplementedException("UNET transport is not in the stand-in yet");
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public NetworkConnection connectionToClient { get; internal set; }
        public void RebuildObservers(bool initialize) { }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity Identity => GetComponent<NetworkIdentity>();
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnection connectionToClient => Identity?.connectionToClient;
        public NetworkConnection connectionToServer => NetworkManager.singleton?.client?.connection;
        protected bool syncVarHookGuard { get; set; }
        protected uint syncVarDirtyBits { get; private set; }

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

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public NetworkClient client;
        public string networkAddress { get; set; } = "localhost";
        public int networkPort { get; set; } = 7777;
        public int maxConnections { get; set; } = 4;
        public string onlineScene { get; set; } = "";
        public string offlineScene { get; set; } = "";
        public ConnectionConfig connectionConfig { get; } = new ConnectionConfig();

        public bool StartServer() => throw new NotImplementedException("UNET transport is not in the stand-in yet");
        public NetworkClient StartClient() => throw new NotImplementedException("UNET transport is not in the stand-in yet");
        public void StopServer() { }
        public void StopClient() { }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopClient() { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientSceneChanged(NetworkConnection conn) { }
    }
}
