/*
 * Checks the login and friend flows through the client singletons (NakamaManager, LoginManager,
 * GameDataManager, FriendManager), then reads the other side of each action from the `nakama`
 * object inherited from Scene. Friend states are asked for in both directions, because one add or
 * block call changes both sides of the pair.
 */
using Doozy.Engine;
using Doozy.Engine.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests : Scene
{
    [Fact]
    public void LoginSetsUserConnectsSocketAndChecksAntiAddiction()
    {
        var user = Login();
        Assert.True(NakamaManager.Instance.IsSocketConnected);
        Assert.Equal(NakamaManager.Instance.Session.UserId, user.Id);
        Assert.NotNull(Popup("AntiAddictionTips"));
        // A second Login must return the same user id, so logging in again with the same account
        // reuses it rather than creating a new one.
        Assert.Equal(user.Id, Login().Id);
    }

    [Fact]
    public void LogoutEventClosesSocketAndClearsUser()
    {
        Login();
        bool logouted = false;
        // The handler is attached before the event is sent, so a logout that completes at once
        // still sets the flag.
        LoginManager.Instance.OnLogouted += () => logouted = true;
        GameEventMessage.SendEvent(LoginManager.Instance.logoutEvent);
        // Run is given the flag as its stop condition, so the test does not depend on OnLogouted
        // firing inside SendEvent.
        Run(() => logouted);
        Assert.False(NakamaManager.Instance.IsSocketConnected);
        Assert.Null(NakamaManager.Instance.Session);
        Assert.Null(GameDataManager.Instance.user);
        // Closing the socket on the client is not enough; this waits until the server side also
        // counts no open sockets.
        Run(() => nakama.OpenSockets == 0);
    }

    [Fact]
    public void FriendsAreFoundAddedDeletedAndBlockedOnTheServer()
    {
        World.Boot();
        var me = Login();
        var lily = nakama.AddAccount("lily", "Lily", "pirate");
        var tom = nakama.AddAccount("tom");
        var friends = FriendManager.Instance;
        var find = friends.FindUserAsync("lily");
        Wait(find);
        var found = Assert.Single(find.Result.users);
        // The tuple compares id, display name and avatar in one assertion.
        Assert.Equal((lily.id, "Lily", "pirate"), (found.id, found.display_name, found.avatar_url));
        Wait(find = friends.FindUserAsync("nobody"));
        Assert.Empty(find.Result.users);

        Wait(friends.AddFriendAsync(new[] {lily.id, tom.id}));
        // Nakama friend states: 1 means an invite was sent and 2 means one was received, so one
        // add call from me gives me→tom 1 and lily→me 2.
        Assert.Equal(1, nakama.FriendState(me.Id, tom.id));
        Assert.Equal(2, nakama.FriendState(lily.id, me.Id));
        Wait(friends.DeleteFriendsAsync(tom.id));
        Assert.Null(nakama.FriendState(me.Id, tom.id));
        Wait(friends.BlockFriendsAsync(new[] {lily.id}));
        // Blocking sets my side to 3 and removes Lily's side entirely, so her lookup gives null.
        Assert.Equal(3, nakama.FriendState(me.Id, lily.id));
        Assert.Null(nakama.FriendState(lily.id, me.Id));

        Assert.Equal("pirate", friends.GetFriendIcon("pirate").name);
        Assert.Null(friends.GetFriendIcon("nothing"));
    }

    [Fact]
    public void AddFriendIconShowsUserAndAddsFriend()
    {
        World.Boot();
        var me = Login();
        var lily = nakama.AddAccount("lily", "Lily", "knight");
        var icon = new GameObject("Icon").AddComponent<UIAddFriendIcon>();
        icon.nameText = icon.gameObject.AddComponent<Text>();
        icon.displayNameText = new GameObject().AddComponent<Text>();
        icon.iconImage = icon.gameObject.AddComponent<Image>();
        icon.button = new GameObject().AddComponent<UIButton>();
        icon.SetUserData(new FriendUserData {id = lily.id, username = "lily", display_name = "Lily", avatar_url = "knight"});
        Assert.Equal(("lily", "Lily", "knight"), (icon.nameText.text, icon.displayNameText.text, icon.iconImage.sprite.name));

        // The task is not awaited: the button must be disabled at once, before the server answers,
        // and the label changes only after the request succeeds.
        icon.AddFriendAsync();
        Assert.False(icon.button.Interactable);
        Run(() => icon.button.LabelText == "已申请");
        Assert.Equal("申请成功", Tips());
        Assert.Equal(1, nakama.FriendState(me.Id, lily.id));
    }
}
