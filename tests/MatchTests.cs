/*
 * Drives whole-match scenarios on a booted game world. Some tests exercise the TNet connection and
 * channel calls directly. Others use Match to log in, choose products, quick-play on a virtual
 * server and wait until the expected number of Player objects exists. The constructor boots the
 * world before any test body runs. Game time moves through Engine.Run and the base class's Run, so
 * each assertion sees the state after those steps, and the base class's event list lets tests
 * check which game events fired and in what order.
 */
using System.IO;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using Doozy.Engine;
using TNet;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchTests : Scene
{
    /// <summary>
    /// Read after World.Boot, so every test uses the manager instance that the boot left in place.
    /// </summary>
    private readonly TNetManager tnet;

    public MatchTests()
    {
        World.Boot();
        tnet = TNetManager.Instance;
    }

    /// <summary>
    /// Bots carry the Player tag too, so tests compare this count with the human player plus bots.
    /// </summary>
    private static GameObject[] Players() => GameObject.FindGameObjectsWithTag("Player");

    /// <summary>Logs in, picks products (or none), quick-plays on the virtual server and waits for the full channel.</summary>
    private TNetBalloonPlayer Match(params string[] products)
    {
        Login();
        // Products are added before the join so they are in place when the match scene spawns the
        // local player.
        GameDataManager.Instance.currentProductData.products.AddRange(products);
        tnet.StartVirtualServer();
        tnet.JoinQuickPlayChannel();
        World.MatchScene();
        // With products, the wait is for a full channel of four objects, the player plus bots;
        // with none, only the player. Run fails the test with "timed out" if neither happens.
        Run(() => BalloonManager.Instance.myPlayer != null && Players().Length == (products.Length > 0 ? 4 : 1));
        return BalloonManager.Instance.myPlayer;
    }

    /// <summary>
    /// Sends the kill zone's trigger message with the player's collider, as if the player had
    /// entered it, without moving anything.
    /// </summary>
    private static void Fall(TNetBalloonPlayer player) =>
        Object.FindObjectOfType<KillZone>().gameObject.SendMessage("OnTriggerEnter2D", player.GetComponent<Collider2D>());

    [Fact]
    public void RefusedConnectFallsBackToVirtualServerOtherErrorsOnlyLog()
    {
        // Nothing listens on a freshly chosen free port, so the connect is refused and the call is
        // expected to start a server itself and connect to it.
        tnet.serverAddress = "127.0.0.1:" + Program.FreePort();
        tnet.StartOrConnectServer();
        Assert.True(tnet.IsServerActive() && tnet.IsConnected());
        tnet.ServerStop();
        tnet.Disconnect();
        Assert.False(tnet.IsServerActive() || tnet.IsConnected());
        // Any other error text, such as a timeout, is expected only to be reported and not to
        // start a server.
        TNManager.onError("Timed out");
        Assert.False(tnet.IsServerActive());
        tnet.isVirtualServer = true;
        tnet.StartOrConnectServer();
        Assert.True(tnet.IsServerActive() && tnet.IsConnected());
    }

    [Fact]
    public void LanServerListensAndIsListed()
    {
        tnet.serverTcpPort = Program.FreePort();
        tnet.StartLANServer();
        Assert.True(tnet.IsServerActive() && tnet.IsConnected());
        // The first LAN list entry is expected to advertise the TCP port chosen above.
        Assert.Equal(tnet.serverTcpPort, tnet.GetLanServerList().list[0].internalAddress.Port);
        TNManager.Connect("127.0.0.1:" + tnet.serverTcpPort);
        Assert.True(tnet.IsConnected());
    }

    [Fact]
    public void QuickPlaySharesChannelsByTypeAndLeavingLastLogsOut()
    {
        tnet.StartVirtualServer();
        // The quick-play channel is expected to hold four players, and its password carries the
        // mode name.
        tnet.JoinQuickPlayChannel("endless");
        var endless = tnet.GetChannels()[0];
        Assert.Equal((4, "balloon|1.0|endless"), (endless.playerLimit, endless.password));
        // Joining again for the same mode reuses that channel, while another mode leaves a
        // different single channel.
        tnet.JoinQuickPlayChannel("endless");
        Assert.Equal(endless, tnet.GetChannels().Single());
        tnet.JoinQuickPlayChannel("time");
        Assert.NotEqual(endless, tnet.GetChannels().Single());
        tnet.CreateChannel("Sky", false, 2, null, false);
        tnet.JoinChannel(40, "Sky", false);
        Assert.Equal(3, tnet.GetChannels().size);
        Assert.Single(tnet.GetPlayers(40));
        List<Channel> listed = null;
        tnet.GetChannels(list => listed = list);
        Assert.Equal(3, listed.size);
        // Up to here, every recorded event is a channel join, with no other game event fired.
        Assert.Equal(new[] {"OnJoinChannel"}, events.Distinct());
        tnet.LeaveChannel(40);
        // Leaving the last channel is expected to show the disconnect tip and fire the logout
        // event.
        tnet.LeaveAllChannels();
        Assert.Equal("断开连接", Tips());
        Assert.Contains(LoginManager.Instance.logoutEvent, events);
    }

    [Fact]
    public void CreatorSpawnsPlayerAndBotsAndRemovesSurplusBot()
    {
        // The three products pick the character, the weapon and the balloon colour.
        var me = Match("knight", "sword", "blue");
        Assert.Equal(GameDataManager.Instance.user.Username, me.displayName);
        Assert.Equal((me.displayName, "Sword", 3, "Blue"), (me.name, me.weapon.name, me.balloons.Count, me.balloons[0].name));
        // The local player spawns at height 2.
        Assert.Equal(2, me.transform.position.y);
        Assert.Equal(me.displayName, me.nameHud.GetComponent<Text>().text);
        Assert.Contains(me.transform, Object.FindObjectOfType<ProCamera2D>().CameraTargets);
        Assert.Equal(3, Players().Count(p => p.GetComponent<BotBalloonPlayer>() != null));
        // Lowering the channel limit to three and running 31 steps is expected to remove one
        // surplus bot.
        TNManager.GetChannel(TNManager.lastChannelID).playerLimit = 3;
        Engine.Run(31);
        Assert.Equal(3, Players().Length);
        // Leaving destroys every Player object, bots included.
        tnet.LeaveChannel();
        Assert.Empty(Players());
        Assert.Contains("OnLeaveChannel", events);
    }

    [Fact]
    public void WithoutChosenProductsCreatorUsesItsPrefabsAndNoBots()
    {
        var me = Match();
        Assert.Equal("没有设置人物或装备", Tips());
        Assert.Equal("Sword", me.weapon.name);
        // After 61 steps only the player exists, since no bots spawn without chosen products.
        Engine.Run(61);
        Assert.Single(Players());
    }

    [Fact]
    public void OnlyTheChannelHostSpawnsBots()
    {
        Match("knight", "sword");
        // Inserting another player first in the channel list makes this client no longer the host,
        // so the destroyed bot is not replaced and three players remain.
        TNManager.GetChannel(TNManager.lastChannelID).players.Insert(0, new Player {id = 2, name = "host"});
        TNet.UnityTools.DestroySelf(Players().First(p => p.GetComponent<BotBalloonPlayer>() != null));
        Engine.Run(61);
        Assert.Equal(3, Players().Length);
    }

    [Fact]
    public void HitThenKillZoneScoresTheKillerAndRefillsTheBot()
    {
        var me = Match("knight", "sword");
        var bot = Players().Select(p => p.GetComponent<BotBalloonPlayer>()).First(b => b != null);
        Engine.Run(300);
        // Known starting values: the player has score 20 and 2 kills, and the bot has score 47.
        me.SetScore(20, 2);
        bot.SetScore(47, 0);
        // Two weapon hits and one reverse contact are expected to record each side as the other's
        // last toucher.
        me.weapon.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(bot.gameObject));
        me.weapon.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(bot.gameObject));
        bot.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(me.weapon.gameObject));
        Assert.Equal((bot.tno.uid, me.tno.uid), (me.lastTouchUid, bot.lastTouchUid));
        // The hit is expected to write exactly one moment_ file within the last two seconds.
        Assert.Single(Directory.GetFiles(Application.persistentDataPath, "moment_*"), f => File.GetLastWriteTime(f) > System.DateTime.Now.AddSeconds(-2));
        Fall(bot);
        // The killer goes from score 20 to 35 and from 2 kills to 3, and the fallen bot is
        // destroyed.
        Assert.Equal((35, 3), (me.score, me.kill));
        Assert.True(bot == null);
        // Height scale follows sqrt(1 + 0.005 × score): at 35 this is sqrt(1.175), about 1.084.
        Assert.Equal(Mathf.Sqrt(1 + 0.005f * 35), me.transform.localScale.y);
        Engine.Run(31);
        Assert.Equal(4, Players().Length);
    }

    [Fact]
    public void PlayerRevivesOnceThenGameOver()
    {
        var me = Match("knight", "sword");
        Fall(me);
        Assert.Equal("NeedRevive", events.Last());
        // Moving the player down and giving it velocity checks that the revive puts it back at
        // height 2 and stops it.
        me.transform.position = new Vector3(0, -10, 0);
        me.GetComponent<Rigidbody2D>().velocity = new Vector2(3, 3);
        GameEventMessage.SendEvent("ReviveByAds");
        // The ad revive sets needShowAds and uses up the single revive, leaving reviveCount at 0.
        Assert.True(me.needShowAds && me.reviveCount == 0);
        Assert.Equal((2f, 0f), (me.transform.position.y, me.GetComponent<Rigidbody2D>().velocity.magnitude));
        Fall(me);
        Assert.Equal("GameOver", events.Last());
        // With no revive left, a gold revive changes nothing and GameOver stays the last event.
        GameEventMessage.SendEvent("ReviveByGold");
        Assert.Equal("GameOver", events.Last());
    }

    [Fact]
    public void BotSteersTowardTheNearestPlayer()
    {
        // A bare Player-tagged object at the origin is the only target, so steering from x = 5
        // toward it means a negative x velocity.
        var target = new GameObject {tag = "Player"};
        var bot = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/Character/Pirate"), new Vector3(5, 0, 0), Quaternion.identity)).AddComponent<BotBalloonPlayer>();
        Engine.Run(3);
        Assert.True(bot.GetComponent<Rigidbody2D>().velocity.x < -0.5f);
    }
}
