// Stand-in for TNet: an in-process server with channels and network objects (RFC/RCC); Connect(address) makes a real TCP connect.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace TNet
{
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List() { }
        public List(IEnumerable<T> items) : base(items) { }
        public int size => Count;
    }

    public enum Target { All, AllSaved, Others, OthersSaved }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RFC : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RCC : Attribute { }

    public class Player
    {
        public int id;
        public string name;
    }

    public class Channel
    {
        public int id;
        public string level;
        public bool persistent;
        public int playerLimit;
        public string password;
        public List<Player> players = new List<Player>();
    }

    public class GameClient
    {
        public delegate void OnGetChannels(List<Channel> channels);
    }

    public class ServerList
    {
        public class Entry
        {
            public string name;
            public IPEndPoint internalAddress;
        }

        public List<Entry> list = new List<Entry>();
    }

    public class LobbyClient : MonoBehaviour
    {
        public static ServerList knownServers = new ServerList();
        public int remotePort = 5129;
    }

    public class TNUdpLobbyClient : LobbyClient { }

    public class TNBehaviour : MonoBehaviour { }

    public static class Tools
    {
        public static bool IsNotEqual(float a, float b, float threshold) => Math.Abs(a - b) > threshold;
    }

    public static class UnityTools
    {
        public static GameObject Instantiate(GameObject prefab) => UnityEngine.Object.Instantiate(prefab);

        public static void DestroySelf(GameObject go)
        {
            var tno = go.GetComponent<TNObject>();
            if (tno != null) tno.DestroySelf();
            else UnityEngine.Object.Destroy(go);
        }
    }

    public static class TNServerInstance
    {
        public enum Type { Udp, Tcp }

        private static TcpListener listener;
        public static bool isActive { get; private set; }

        /// <summary>The virtual server: it lives in this process only.</summary>
        public static bool Start(string fileName)
        {
            Stop();
            Debug.Log("Virtual server started (" + fileName + ")");
            return isActive = true;
        }

        public static bool Start(int tcpPort, int udpPort, string fileName, bool openPort) => Listen(tcpPort, fileName);

        public static bool Start(int tcpPort, int udpPort, int lobbyPort, string fileName, Type type, bool openPort)
        {
            if (!Listen(tcpPort, fileName)) return false;
            LobbyClient.knownServers.list.Add(new ServerList.Entry { name = fileName, internalAddress = new IPEndPoint(IPAddress.Loopback, tcpPort) });
            Debug.Log($"LAN server on TCP {tcpPort}, UDP {udpPort}, {type} lobby on {lobbyPort}");
            return true;
        }

        private static bool Listen(int tcpPort, string fileName)
        {
            Stop();
            try
            {
                // Only a TCP listener opens, and it accepts no connections; the UDP port, openPort
                // and the file are not used. TNet's server instead serves players and loads and
                // saves that file.
                listener = new TcpListener(IPAddress.Loopback, tcpPort);
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError("Server " + fileName + ": " + e.Message);
                listener = null;
                return false;
            }
            return isActive = true;
        }

        public static void Stop()
        {
            if (!isActive) return;
            isActive = false;
            listener?.Stop();
            listener = null;
            LobbyClient.knownServers.list.Clear();
            TNManager.Disconnect();
        }
    }

    public static class TNManager
    {
        public static Action<string> onError;
        public static Action<bool, string> onConnect;
        public static Action onDisconnect;
        public static Action<int, bool, string> onJoinChannel;
        public static Action<int> onLeaveChannel;

        private static readonly Player me = new Player { id = 1, name = "Guest" };
        private static readonly Dictionary<int, Channel> serverChannels = new Dictionary<int, Channel>();
        private static readonly Dictionary<string, MethodInfo> rccs = new Dictionary<string, MethodInfo>();
        private static int lastCreatedChannelID;
        private static TcpClient connection;

        public static bool isConnected { get; private set; }
        public static bool isTryingToConnect { get; private set; }
        public static bool isJoiningChannel { get; private set; }
        public static int lastChannelID { get; private set; }
        public static int ping { get; private set; }
        public static List<Channel> channels { get; } = new List<Channel>();
        public static int playerID => me.id;
        internal static int creatingChannelID;

        /// <summary>Connects to the server started in this process.</summary>
        public static void Connect()
        {
            if (!TNServerInstance.isActive) onError?.Invoke("Connection refused");
            else Connected(0);
        }

        /// <summary>A real TCP connect to host[:port] (port 5127 when none is given).</summary>
        public static void Connect(string address)
        {
            // Only the TCP connection is made, synchronously, and onConnect fires before this
            // returns. No TNet protocol runs over it, so channels, players and RFCs stay in this
            // process. TNet connects in the background and exchanges them with its server.
            var parts = address.Split(':');
            var client = new TcpClient();
            var watch = Stopwatch.StartNew();
            isTryingToConnect = true;
            try
            {
                client.Connect(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 5127);
            }
            catch (SocketException e)
            {
                client.Dispose();
                onError?.Invoke(new SocketException((int)e.SocketErrorCode).Message);
                return;
            }
            finally
            {
                isTryingToConnect = false;
            }
            connection = client;
            Connected((int)watch.ElapsedMilliseconds);
        }

        private static void Connected(int pingTime)
        {
            isConnected = true;
            // The ping is the time the connect took and is never updated, whereas TNet keeps
            // measuring round trips to the server.
            ping = pingTime;
            onConnect?.Invoke(true, null);
        }

        public static void Disconnect()
        {
            if (!isConnected) return;
            LeaveAllChannels();
            connection?.Dispose();
            connection = null;
            isConnected = false;
            onDisconnect?.Invoke();
        }

        public static void JoinChannel(int channelID, string levelName, bool leaveCurrentChannel = true) =>
            JoinChannel(channelID, levelName, false, 65535, null, leaveCurrentChannel);

        public static void JoinChannel(int channelID, string levelName, bool persistent, int playerLimit, string password, bool leaveCurrentChannel = true)
        {
            if (serverChannels.TryGetValue(channelID, out var ch) && !string.IsNullOrEmpty(ch.password) && ch.password != password)
                onJoinChannel?.Invoke(channelID, false, "Wrong password");
            else Join(ch ?? NewChannel(channelID, levelName, persistent, playerLimit, password), leaveCurrentChannel);
        }

        public static void CreateChannel(string levelName, bool persistent, int playerLimit, string password, bool leaveCurrentChannel = true)
        {
            var id = Math.Max(lastCreatedChannelID, serverChannels.Keys.DefaultIfEmpty().Max()) + 1;
            Join(NewChannel(id, levelName, persistent, playerLimit, password), leaveCurrentChannel);
        }

        /// <summary>Joins an open channel of that level and password with room for this player, else creates one.</summary>
        public static void JoinRandomChannel(string levelName, bool persistent, int playerLimit, string password, bool leaveCurrentChannel = true)
        {
            var ch = serverChannels.Values.FirstOrDefault(c => c.level == levelName && c.password == password && c.players.Count(p => p != me) < c.playerLimit);
            if (ch != null) Join(ch, leaveCurrentChannel);
            else CreateChannel(levelName, persistent, playerLimit, password, leaveCurrentChannel);
        }

        private static Channel NewChannel(int id, string level, bool persistent, int playerLimit, string password)
        {
            lastCreatedChannelID = Math.Max(lastCreatedChannelID, id);
            return new Channel { id = id, level = level, persistent = persistent, playerLimit = playerLimit, password = password };
        }

        /// <summary>
        /// onJoinChannel and onLeaveChannel fire synchronously inside these calls; TNet raises them
        /// later, when the server's reply arrives.
        /// </summary>
        private static void Join(Channel ch, bool leaveCurrentChannel)
        {
            if (!isConnected)
            {
                onJoinChannel?.Invoke(ch.id, false, "Not connected");
                return;
            }
            if (ch.players.Count(p => p != me) >= ch.playerLimit)
            {
                onJoinChannel?.Invoke(ch.id, false, "The channel is full");
                return;
            }
            isJoiningChannel = true;
            serverChannels[ch.id] = ch;
            if (!ch.players.Contains(me)) ch.players.Add(me);
            if (!channels.Contains(ch)) channels.Add(ch);
            if (leaveCurrentChannel)
                foreach (var other in channels.Where(c => c != ch).ToList()) Leave(other);
            lastChannelID = ch.id;
            isJoiningChannel = false;
            onJoinChannel?.Invoke(ch.id, true, null);
        }

        private static void Leave(Channel ch)
        {
            channels.Remove(ch);
            ch.players.Remove(me);
            foreach (var tno in TNObject.all.Where(t => t.channelID == ch.id).ToList()) UnityEngine.Object.Destroy(tno.gameObject);
            if (!ch.persistent && ch.players.Count == 0) serverChannels.Remove(ch.id);
            onLeaveChannel?.Invoke(ch.id);
        }

        public static void LeaveChannel() => LeaveChannel(lastChannelID);

        public static void LeaveChannel(int channelID)
        {
            var ch = GetChannel(channelID);
            if (ch != null) Leave(ch);
        }

        public static void LeaveAllChannels()
        {
            foreach (var ch in channels.ToList()) Leave(ch);
        }

        public static Channel GetChannel(int channelID) => channels.FirstOrDefault(c => c.id == channelID);
        public static bool IsInChannel(int channelID) => GetChannel(channelID) != null;
        /// <summary>The channel's host is the player who has been in it longest.</summary>
        public static bool IsHosting(int channelID) => GetChannel(channelID)?.players.FirstOrDefault() == me;
        public static List<Player> GetPlayers(int channelID) => new List<Player>(GetChannel(channelID)?.players ?? new List<Player>());

        public static void GetChannelList(GameClient.OnGetChannels callback)
        {
            // The callback runs at once and only while connected, whereas TNet calls it when the
            // server's answer arrives.
            if (isConnected) callback(new List<Channel>(serverChannels.Values));
        }

        /// <summary>Loads the prefab at path and creates the object through the static [RCC] method of that name.</summary>
        public static void Instantiate(int channelID, string rccName, string path, bool persistent, params object[] args)
        {
            if (!IsInChannel(channelID))
            {
                Debug.LogError("Join channel " + channelID + " before instantiating " + path);
                return;
            }
            if (!rccs.TryGetValue(rccName, out var rcc))
                rccs[rccName] = rcc = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    .First(m => m.Name == rccName && m.IsDefined(typeof(RCC)));
            creatingChannelID = channelID;
            try
            {
                // The object is created immediately and only in this process. TNet asks the server
                // and builds it on every player in the channel when the server's instantiate
                // message comes back.
                var go = (GameObject)Engine.Invoke(rcc, null, new object[] { Resources.Load(path) as GameObject }.Concat(args).ToArray());
                if (go.GetComponent<TNObject>() == null) go.AddComponent<TNObject>();
            }
            finally
            {
                creatingChannelID = 0;
            }
        }

        internal static void Reset()
        {
            onError = null;
            onConnect = null;
            onDisconnect = null;
            onJoinChannel = null;
            onLeaveChannel = null;
            TNServerInstance.Stop();
            Disconnect();
            serverChannels.Clear();
            channels.Clear();
            TNObject.all.Clear();
            lastChannelID = lastCreatedChannelID = 0;
        }
    }

    public class TNObject : MonoBehaviour
    {
        internal static readonly System.Collections.Generic.List<TNObject> all = new System.Collections.Generic.List<TNObject>();
        private static uint lastUid;
        public uint uid;
        public int channelID;
        public int ownerID;
        public bool isMine => ownerID == TNManager.playerID;

        private void Awake()
        {
            // The uid comes from a counter in this process; in TNet the server assigns object ids.
            uid = ++lastUid;
            channelID = TNManager.creatingChannelID > 0 ? TNManager.creatingChannelID : TNManager.lastChannelID;
            ownerID = TNManager.playerID;
            all.Add(this);
        }

        private void OnDestroy() => all.Remove(this);

        public static TNObject Find(int channelID, uint uid) => all.FirstOrDefault(t => t.channelID == channelID && t.uid == uid);

        /// <summary>All and AllSaved run the [RFC] method here now; Others and OthersSaved go to the channel's other players only.</summary>
        public void Send(string rfcName, Target target, params object[] args)
        {
            if (target == Target.Others || target == Target.OthersSaved) return; // no other player runs in this process
            // All and AllSaved just call the first matching [RFC] here. Nothing is kept for
            // players who join later, unlike TNet's saved targets.
            foreach (var c in gameObject.components.ToList())
            {
                var m = Engine.FindMethod(c.GetType(), x => x.Name == rfcName && x.IsDefined(typeof(RFC)));
                if (m == null) continue;
                Engine.Invoke(m, c, args);
                return;
            }
            Debug.LogError("No RFC " + rfcName + " on " + name);
        }

        public void DestroySelf() => Destroy(gameObject);
    }
}
