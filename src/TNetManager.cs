using TNet;
using UnityEngine;
using Doozy.Engine;
using UniRx.Triggers;
using UniRx;
using System;

public class TNetManager : Singleton<TNetManager>
{
    public bool isVirtualServer;
    public PlaySceneData[] playSceneData;

    void Awake() {
        // Adds the UDP lobby client that StartLANServer looks up and GetLanServerList reads from.
        gameObject.AddComponent<TNUdpLobbyClient>();
        
            gameObject
            .GetOrAddComponent<ObservableFixedUpdateTrigger>()
             .UpdateAsObservable()
            .SampleFrame( 240)
            .Subscribe(x => {
                print("ping:" + TNetManager.Instance.GetPing());
            });
    }
    public bool IsConnected()
    {
        return TNManager.isConnected;
    }

    public bool IsTryingToConnect() {
        return TNManager.isTryingToConnect;
    }

    public bool IsServerActive() {
        return TNServerInstance.isActive;
    }

    public void ServerStop() {
        TNServerInstance.Stop();
    }

    public string serverAddress = "127.0.0.1";
    public int serverTcpPort = 5127;
    public string serverFileName = "server.dat";

    public void StartOrConnectServer()
    {
        // isVirtualServer picks an in-process server over a connection to serverAddress.
        if (isVirtualServer)
        {
            StartVirtualServer();
        }
        else
        {
            ConnectServer();
        }
    }

    public void ConnectServer()
    {
        TNManager.Connect(serverAddress);
    }
    public void StartLANServer()
    {
        // The UDP port is picked at random from 10000 to 39999 on every call, so it changes
        // between server starts.
        int localPort = UnityEngine.Random.Range(10000, 40000);


        // Try the lobby client first
        LobbyClient client = GetComponent<LobbyClient>();

        // Without a lobby client the server starts with no lobby link; with one, the server type
        // follows the client so the server announces itself in the same way the client listens.
        if (client == null)
        {
            // Start a local TCP server using the specified port
            if (TNServerInstance.Start(serverTcpPort, localPort, serverFileName, true))
            {
                // We have successfully started a TCP server -- now connect to it
                TNManager.Connect();
            }
        }
        else
        {
            // Determine the server type
            TNServerInstance.Type type = (client is TNUdpLobbyClient) ? TNServerInstance.Type.Udp : TNServerInstance.Type.Tcp;

            // Start the server with the required parameters
            if (TNServerInstance.Start(serverTcpPort, localPort, client.remotePort, serverFileName, type, true))
            {
                // We have successfully started the server -- now connect to it
                TNManager.Connect();
            }
        }
    }

    //The Server List is a list of LAN hosted servers found by the lobby client
    public ServerList GetLanServerList()
    {
        return LobbyClient.knownServers;
    }

    public void StartVirtualServer() {
        //the server is simulated inside of the current application. Great for single-player gaming.
        TNServerInstance.Start(serverFileName);
        TNManager.Connect();
    }

    public void Disconnect() {
        //This function will drop all the open channels (releasing Game Objects associated with those channels in the process),
        //leave the lobby (if still there), and disconnect from any active game server (local or remote).
        TNManager.Disconnect();
    }
    public void JoinChannel(int channelID, string levelName, bool leaveCurrentChannel = true) {
        TNManager.JoinChannel(channelID, levelName, leaveCurrentChannel);
    }
    public void JoinChannel(int channelID, string levelName, bool persistent, int playerLimit, string password, bool leaveCurrentChannel = true)
    {
        TNManager.JoinChannel(channelID, levelName, persistent, playerLimit, password, leaveCurrentChannel);
    }
    public string GetChannelPassword(string type)
    {
       // Players only match when game name, app version and mode type are all equal, so builds
       // with different versions never share a quick-play room.
       return Singleton<GameDataManager>.Instance.gameName+"|"+Application.version +"|"+ type;
    }

    public void JoinQuickPlayChannel(string type="endless")
    {
        // Random.Range with ints excludes the upper bound, so every index is valid; an empty
        // playSceneData array would throw here.
        var board = playSceneData[UnityEngine.Random.Range(0,playSceneData.Length)];
        TNManager.JoinRandomChannel(board.sceneName, false, board.playerLimit, GetChannelPassword(type), true);
    }

    public void JoinRandomChannel(string levelName, bool persistent, int playerLimit, string password, bool leaveCurrentChannel = true) {
        // If a matching channel exists, it will be joined by the local player
        // If no channel matches the requested search criteria, a new one will be created and joined
        TNManager.JoinRandomChannel(levelName, persistent, playerLimit, password, leaveCurrentChannel);
    }

    public void CreateChannel(string levelName, bool persistent, int playerLimit, string password, bool leaveCurrentChannel = true) {
        // Create a new channel with the specified properties
        TNManager.CreateChannel(levelName, persistent, playerLimit, password, leaveCurrentChannel);
    }

 

    //To leave a channel you’re monitoring,
    public void LeaveChannel() {
        TNManager.LeaveChannel();
    }
    //To leave a specific channel
    public void LeaveChannel(int channelID) {
        TNManager.LeaveChannel(channelID);
    }

    public void LeaveAllChannels() {
        TNManager.LeaveAllChannels();
    }

    public List<Channel> GetChannels() {
        return TNManager.channels;
    }

    /// <summary>
    /// Handlers are added in OnEnable and removed in OnDisable, keeping them paired so a disabled
    /// or destroyed manager receives no TNManager events.
    /// </summary>
    private void OnEnable() {
        TNManager.onError += OnError;
        TNManager.onConnect += OnConnect;
        TNManager.onDisconnect += OnDisconnect;
        TNManager.onJoinChannel += OnJoinChannel;
        TNManager.onLeaveChannel += OnLeaveChannel;
    }

    private void OnDisable() {
        TNManager.onError -= OnError;
        TNManager.onConnect -= OnConnect;
        TNManager.onDisconnect -= OnDisconnect;
        TNManager.onJoinChannel -= OnJoinChannel;
        TNManager.onLeaveChannel -= OnLeaveChannel;
    }

    void OnConnect(bool success, string message) {
        Log("OnConnect");
    }

    void OnDisconnect() {
        Log("OnDisconnect");
    }

    void OnError(string message) {
        Log("Error:" + message);

        // Only the exact text "Connection refused" triggers the fallback; any other error message
        // is just logged and no server is started.
        if ("Connection refused".Equals(message)) {
            Log("连接多人服务器失败，使用单人模式！");
            // Falls back to an in-process server so play continues offline; reaching this when a
            // virtual server is already running would start it a second time.
            StartVirtualServer();
        }
    }

    /// <summary>
    /// The event is sent whether or not the join succeeded; listeners have to check the outcome
    /// themselves.
    /// </summary>
    void OnJoinChannel(int channelID, bool success, string message) {
        Doozy.Engine.GameEventMessage.SendEvent("OnJoinChannel");
        Log("OnJoinChannel #" + channelID);
    }

    void OnLeaveChannel(int channelID) {
        Log("Left channel #" + channelID);
        // The logout path runs only once every channel is gone, so leaving one of several channels
        // just logs.
        if (TNManager.channels.size == 0) {
            // While the Nakama socket is still connected, leaving the last channel counts as going
            // back to the menu, not as a lost connection, so the logout event is skipped.
            if(Singleton<NakamaManager>.Instance!=null && Singleton<NakamaManager>.Instance.IsSocketConnected)
            {
                Doozy.Engine.GameEventMessage.SendEvent("OnLeaveChannel");
                return;
            }
            Singleton<UIManager>.Instance.ShowTips("断开连接");
            Doozy.Engine.GameEventMessage.SendEvent(Singleton<LoginManager>.Instance.logoutEvent);
        }
    }

    public int GetPing()
    {
        return TNManager.ping;
    }
    
    public List<Player> GetPlayers(int channelID)//取同一房间 玩家列表
    {
        return TNManager.GetPlayers(channelID);
    }

    public void GetChannels(GameClient.OnGetChannels callback)//取房间列表 
    {
        TNManager.GetChannelList(callback);
    }
}
