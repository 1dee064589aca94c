/*
 * Plays one scripted session of the game against local HTTP servers for Nakama, the anti-addiction
 * service and the holiday service, printing what each step leaves behind. The session runs through
 * configuration, login, popups, friends, the shop preview, movement and a networked match. Each
 * step changes singletons or scene objects directly, then pumps Engine with Run or RunUntil so
 * pending tasks and frame updates can advance before the prints read the result. The order
 * matters: later steps use the user that login sets, the products from World.Boot and the scene
 * from World.MatchScene.
 */
using System;
using System.Linq;
using Doozy.Engine;
using Doozy.Engine.UI;
using Stubs;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>The host: starts the server stand-ins, builds the scenes and plays the user, printing what each step shows.</summary>
public static class Program
{
    public static void Main()
    {
        Engine.Reset();
        using var nakama = new NakamaServer();
        // The same bizId and key are given to AntiAddictionManager below; the server recomputes
        // the MD5 sign from bizId, timestamp and key, so a mismatch turns every request into error
        // 20001.
        using var fcm = new AntiAddictionServer("example-biz", "example-key");
        using var holiday = new HolidayServer();
        // The subscription stays for the whole session, so every GameLeaderBoardData published on
        // UniRx's default broker during the match is printed when it arrives.
        MessageBroker.Default.Receive<GameLeaderBoardData>().Subscribe(d => Say($"leaderboard: {d.displayName} score {d.score} kills {d.kill}"));

        Step("Configuration");
        // The three prints after it only read ShopManager, TNetManager and GameDataManager, so
        // they show what booting left there; playSceneData[0] throws if nothing was configured.
        World.Boot();
        Say("products: " + string.Join(", ", ShopManager.Instance.productDatas.Keys));
        Say("categories: " + string.Join(", ", ShopManager.Instance.categoryProductDatas.Select(c => c.Key + " " + c.Value.Count)));
        Say("play scenes: " + TNetManager.Instance.playSceneData[0].sceneName + ", game " + GameDataManager.Instance.gameName);

        Step("Login and anti-addiction");
        // This has to come before anything reads NakamaManager.Client, which builds its client
        // once from the port it sees at that moment.
        NakamaManager.Instance.port = nakama.Port;
        var anti = AntiAddictionManager.Instance;
        anti.bizId = "example-biz";
        anti.key = "example-key";
        anti.fcmUrl = fcm.Url + "fcm/open/v1";
        anti.holidayUrl = holiday.Url + "api/holiday/info/";
        var login = LoginManager.Instance.LoginAsync();
        // LoginAsync calls CheckAntiAddiction without awaiting it, so the task can finish first;
        // the isCheckingYoungDate condition also waits for that check before the play-day flag is
        // printed.
        Engine.RunUntil(() => login.IsCompleted && !anti.isCheckingYoungDate);
        // The task has already finished here, so Wait only rethrows a login failure, wrapped in an
        // AggregateException, instead of carrying on with a null user.
        login.Wait();
        var user = GameDataManager.Instance.user;
        Say($"logged in as {user.Username} ({user.Id}), socket connected: {NakamaManager.Instance.IsSocketConnected}, play day: {anti.isYoungPlayDay}");
        Popup("AntiAddictionTips").Data.Buttons[0].ExecuteClick();
        Say("auth form shown: " + (Popup("AntiAddictionAuth") != null));
        // The example identity meets the server's rule of a non-empty name and seventeen digits
        // followed by a digit or X; a second call for the same user id gets code 30407.
        anti.StartAuthentication(user.Id, "张三", "11010119900307001X");
        Engine.RunUntil(() => Popup("AntiAddictionAuth") == null);
        Say("anti-addiction state: " + anti.getAntiAddictionState() + " (2: adult)");

        Step("Privacy link");
        var privacy = new GameObject("PrivacyText").AddComponent<AntiAddictionClickRichText>();
        privacy.text = privacy.gameObject.AddComponent<TextMeshProUGUI>();
        privacy.text.text = "登录即同意<link=\"privacy\">《隐私协议》</link>";
        // The next line needs this click to have shown a PrivacyAgreement popup; otherwise Popup
        // returns null and reading Data throws.
        privacy.OnPointerClick(new PointerEventData {position = new Vector2(6.5f, 0)});
        Popup("PrivacyAgreement").Data.Buttons[0].ExecuteClick();
        Say("privacy popup open after its button: " + (Popup("PrivacyAgreement") != null));

        Step("Friends");
        nakama.AddAccount("lily", "Lily", "pirate");
        var find = Singleton<FriendManager>.Instance.FindUserAsync("lily");
        Engine.RunUntil(() => find.IsCompleted);
        var found = find.Result.users[0];
        Say($"found {found.username} ({found.display_name}), avatar {found.avatar_url}");
        var icon = new GameObject("AddFriendIcon").AddComponent<UIAddFriendIcon>();
        icon.nameText = icon.gameObject.AddComponent<Text>();
        icon.displayNameText = new GameObject("DisplayName").AddComponent<Text>();
        icon.iconImage = icon.gameObject.AddComponent<Image>();
        icon.button = new GameObject("AddButton").AddComponent<UIButton>();
        icon.SetUserData(found);
        Say($"list item: {icon.nameText.text} / {icon.displayNameText.text} / icon {icon.iconImage.sprite.name}");
        // This call is not awaited. UIButton.LabelText starts null, so the RunUntil below treats a
        // set label as the sign that the request finished.
        icon.AddFriendAsync();
        Engine.RunUntil(() => icon.button.LabelText != null);
        // On an invite the server stores 1 on the sender's side and 2 on the invited account's
        // side, so this reads the sender's view.
        Say($"button: {icon.button.LabelText}, interactable {icon.button.Interactable}; server friend state {nakama.FriendState(user.Id, found.id)} (1: invite sent)");

        Step("Shop preview");
        // GetCurrentProductData takes the first listed id of each category, so knight, sword and
        // blue become the chosen character, weapon and balloon.
        GameDataManager.Instance.currentProductData.products.AddRange(new[] {"knight", "sword", "blue"});
        var shop = new GameObject("BalloonShopCreator").AddComponent<BalloonShopCreator>();
        GameEventMessage.SendEvent("UpdateCurrentCharacter");
        Say($"preview: {shop.characterObj.name} holding {shop.characterObj.GetComponent<BalloonPlayer>().weapon.name}");
        // UniRx routes messages by their exact published type, so only Receive<(string,
        // ProductData)> subscribers get these tuples.
        MessageBroker.Default.Publish(("UpdateCharacter", ShopManager.Instance.productDatas["pirate"]));
        MessageBroker.Default.Publish(("UpdateCharacter", ShopManager.Instance.productDatas["hammer"]));
        Say($"preview: {shop.characterObj.name} holding {shop.characterObj.GetComponent<BalloonPlayer>().weapon.name}");
        Object.Destroy(shop.characterObj);
        Object.Destroy(shop.gameObject);

        Step("Player movement, balloon strings and Test");
        var joystick = new GameObject("Joystick").AddComponent<VariableJoystick>();
        var player = Instantiate("Prefabs/Character/Knight", Vector3.zero).AddComponent<BalloonPlayer>();
        var other = Instantiate("Prefabs/Character/Pirate", new Vector3(-3, 0, 0));
        other.tag = player.gameObject.tag = "Player";
        var balloon = Instantiate("Prefabs/Balloon/Red", new Vector3(0, 2, 0));
        player.AddBalloon(balloon.GetComponent<Rigidbody2D>());
        joystick.Horizontal = 1;
        Engine.Run(60);
        var body = player.GetComponent<Rigidbody2D>();
        Say($"player at {player.transform.position}, speed {body.velocity.magnitude:F2} (max {player.maxMoveSpeed}), facing x {player.transform.localScale.x}");
        Say($"balloon string from {balloon.GetComponent<LineRenderer>().GetPosition(0)} to {balloon.GetComponent<LineRenderer>().GetPosition(1)}, joint on: {balloon.GetComponent<DistanceJoint2D>().enabled}");
        var pushed = Instantiate("Prefabs/Weapon/Hammer", new Vector3(0, 5, 0));
        pushed.AddComponent<Test>().force = 100;
        Engine.Run(30);
        Say($"Test body pushed to {pushed.transform.position}");
        // All five objects are removed so the match starts with no Player-tagged leftovers, which
        // would throw off the count of four the match step waits for.
        foreach (var go in new[] {player.gameObject, other, balloon, pushed, joystick.gameObject}) Object.Destroy(go);

        Step("Match over TNet");
        var tnet = TNetManager.Instance;
        tnet.serverAddress = "127.0.0.1:" + FreePort();
        tnet.StartOrConnectServer();
        Say($"server active: {tnet.IsServerActive()}, connected: {tnet.IsConnected()}");
        tnet.JoinQuickPlayChannel();
        World.MatchScene();
        // Four is the playerLimit that World.Boot gives the Sky scene by default; the wait ends
        // once that many Player-tagged objects exist, bots included.
        Engine.RunUntil(() => GameObject.FindGameObjectsWithTag("Player").Length == 4);
        var me = Singleton<BalloonManager>.Instance.myPlayer; 
        var bots = GameObject.FindGameObjectsWithTag("Player").Select(p => p.GetComponent<BotBalloonPlayer>()).Where(b => b != null).ToArray();
        Say($"in channel {TNet.TNManager.lastChannelID}: {me.displayName} with {me.balloons.Count} {me.balloons[0].name} balloons and bots {string.Join(", ", bots.Select(b => b.displayName))}");
        Object.FindObjectOfType<VariableJoystick>().Horizontal = -1;
        Engine.Run(300);
        Say($"{me.displayName} at {me.transform.position}");
        var bot = bots[0];
        me.weapon.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(bot.gameObject));
        bot.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(me.weapon.gameObject));
        Say($"{me.displayName} hit {bot.displayName}; {bot.displayName} falls into the kill zone");
        Object.FindObjectOfType<KillZone>().gameObject.SendMessage("OnTriggerEnter2D", bot.GetComponent<Collider2D>());
        Say($"{me.displayName}: score {me.score}, kills {me.kill}, size {me.transform.localScale.y:F2}; bot destroyed: {bot == null}");
        // Message.Send calls its listeners synchronously, so a NeedRevive event raised by the
        // player's fall below is answered with ReviveByGold before the next print.
        Message.AddListener<GameEventMessage>(m => { if (m.EventName == "NeedRevive") GameEventMessage.SendEvent("ReviveByGold"); });
        Object.FindObjectOfType<KillZone>().gameObject.SendMessage("OnTriggerEnter2D", me.GetComponent<Collider2D>());
        Say($"revived at {me.transform.position}, revives left {me.reviveCount}");
        Object.FindObjectOfType<BalloonKillZone>().gameObject.SendMessage("OnTriggerEnter2D", me.GetComponent<Collider2D>());
        Engine.Run(30);
        Say("players now: " + GameObject.FindGameObjectsWithTag("Player").Length);
        tnet.LeaveChannel();
        Say($"left; players now: {GameObject.FindGameObjectsWithTag("Player").Length}");
        tnet.Disconnect();
        tnet.ServerStop();
        Say($"server active: {tnet.IsServerActive()}, connected: {tnet.IsConnected()}");
        Engine.Reset();
    }

    private static GameObject Instantiate(string path, Vector3 position) =>
        (GameObject)Object.Instantiate(Resources.Load(path), position, Quaternion.identity);

    /// <summary>
    /// Show appends to VisiblePopups, so LastOrDefault picks the most recently shown popup with
    /// that name, or null if none is visible.
    /// </summary>
    private static UIPopup Popup(string name) => UIPopup.VisiblePopups.LastOrDefault(p => p.PopupName == name);

    /// <summary>A TCP port on this machine that nothing listens on.</summary>
    public static int FreePort()
    {
        // Port 0 asks the system for any free port; stopping the listener releases that port so
        // the match server can bind it.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static void Step(string title) => Console.WriteLine("\n== " + title);

    private static void Say(string text) => Console.WriteLine("> " + text);
}
