/*
 * Drives AntiAddictionManager through its tips popup, id-card authentication, server queries,
 * minor play-time lockout and the privacy link. Stored states seen here are 2 for an adult, 1 for
 * a minor and 0 after a failure or reset. The constructor starts the test servers before taking
 * the manager singleton, and state that must outlive the app, the cpUid, is read back from
 * PlayerPrefs.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class AntiAddictionTests : Scene
{
    private readonly AntiAddictionManager manager;

    public AntiAddictionTests()
    {
        Servers();
        manager = AntiAddictionManager.Instance;
    }

    /// <summary>An id card whose holder turns 18 tomorrow.</summary>
    private static readonly string minorTurning18 = "110101" + DateTime.Now.AddDays(1).AddYears(-18).ToString("yyyyMMdd") + "001X";

    /// <summary>
    /// The old Tips popup is hidden first, so Run waits for the reply to this request and not for a
    /// popup left by an earlier step.
    /// </summary>
    private void Authenticate(string cpUid, string idCard)
    {
        UIManager.Instance.HidePopup("Tips");
        manager.StartAuthentication(cpUid, "张三", idCard);
        Run(() => Tips() != null);
    }

    [Fact]
    public void CheckShowsTipsWhoseButtonsOpenTheFormOrQuit()
    {
        manager.CheckAntiAddiction();
        Run(() => !manager.isCheckingYoungDate);
        // The expectation is computed from today's weekday, so the test holds on any day: Friday
        // to Sunday count as play days.
        Assert.Equal(DateTime.Now.DayOfWeek is DayOfWeek.Friday or DayOfWeek.Saturday or DayOfWeek.Sunday, manager.isYoungPlayDay);
        bool quit = false;
        Application.quitting += () => quit = true;
        // The quit button is clicked first because it leaves the tips popup open, so the other
        // button can still be clicked on it afterwards.
        Popup("AntiAddictionTips").Data.Buttons[1].ExecuteClick();
        Assert.True(quit);
        Popup("AntiAddictionTips").Data.Buttons[0].ExecuteClick();
        Assert.NotNull(Popup("AntiAddictionAuth"));
        Assert.Null(Popup("AntiAddictionTips"));
    }

    [Fact]
    public void AdultAuthenticationHidesPopupsAndStoresState()
    {
        manager.ShowUIAntiAddictionTips();
        Authenticate("a-1", "11010119900307001X");
        Assert.Equal(2, manager.getAntiAddictionState());
        Assert.False(manager.isYoung);
        Assert.Null(Popup("AntiAddictionTips"));
        Assert.Equal("验证成功", Tips());
    }

    [Fact]
    public void MinorIsYoungAndStateOneStaysYoung()
    {
        Authenticate("m-1", minorTurning18);
        Assert.Equal(1, manager.getAntiAddictionState());
        Assert.True(Shown("验证成功，未成年人"));
        manager.isYoung = false;
        // isYoung is cleared by hand; CheckAntiAddiction must restore it from the stored state 1.
        manager.CheckAntiAddiction();
        Assert.True(manager.isYoung);
    }

    [Fact]
    public void RejectedOrUnreachableServiceShowsFailure()
    {
        // An id card of only five digits is rejected and leaves the state at 0.
        Authenticate("x-1", "12345");
        Assert.Equal("验证失败", Tips());
        Assert.Equal(0, manager.getAntiAddictionState());
        PlayerPrefs.SetString(AntiAddictionManager.cpUidPrefName, "x-1");
        manager.StartQuery();
        Run(() => Popup("Loading") == null);
        // Port 1 on localhost refuses the connection, so both requests take the network-error
        // path.
        manager.fcmUrl = manager.holidayUrl = "http://127.0.0.1:1/";
        Authenticate("x-1", "11010119900307001X");
        Assert.Equal("网络连接错误", Tips());
        // A failed holiday lookup gives its own message, different from the authentication error.
        manager.startCheckYoungDate();
        Run(() => Tips() == "防沉迷系统连接错误");
    }

    [Fact]
    public void SecondAuthKeepsCpUidForALaterQuery()
    {
        Authenticate("q-1", minorTurning18);
        // Resetting to 0 makes the second attempt run as a new authentication.
        manager.setAntiAddictionState(0);
        Authenticate("q-1", minorTurning18);
        Assert.True(Shown("此次验证成功"));
        // The cpUid is stored without its hyphen: "q-1" becomes "q1".
        Assert.Equal("q1", PlayerPrefs.GetString(AntiAddictionManager.cpUidPrefName));
        manager.CheckAntiAddiction();
        // With the stored cpUid, the check queries the server behind a Loading popup, and the
        // reply brings back state 1.
        Assert.NotNull(Popup("Loading"));
        Run(() => Popup("Loading") == null);
        Assert.Equal(1, manager.getAntiAddictionState());
    }

    [Fact]
    public void MinorOutsidePlayTimeIsLockedOut()
    {
        manager.isYoung = true;
        manager.isYoungPlayDay = false;
        manager.isCheckingYoungDate = false;
        // A short check interval makes the lockout appear within Engine.Run(10).
        manager.checkyYoungTime = 0.05f;
        Engine.Run(10);
        var confirm = Popup("Confirm");
        Assert.StartsWith("未成年", confirm.Data.Labels[0]);
        // The lockout dialog hides its second button, leaving only the quit choice.
        Assert.False(confirm.Data.Buttons[1].gameObject.activeSelf);
        bool quit = false;
        Application.quitting += () => quit = true;
        confirm.Data.Buttons[0].ExecuteClick();
        Assert.True(quit);
    }

    [Fact]
    public void PrivacyLinkClickShowsAgreement()
    {
        var rich = new GameObject().AddComponent<AntiAddictionClickRichText>();
        rich.text = rich.gameObject.AddComponent<TextMeshProUGUI>();
        rich.text.text = "同意<link=\"p\">《隐私协议》</link>";
        // The first click misses the link and opens nothing; the second falls on it.
        rich.OnPointerClick(new PointerEventData {position = new Vector2(0.5f, 0)});
        Assert.Null(Popup("PrivacyAgreement"));
        rich.OnPointerClick(new PointerEventData {position = new Vector2(3.5f, 0)});
        Popup("PrivacyAgreement").Data.Buttons[0].ExecuteClick();
        Assert.Null(Popup("PrivacyAgreement"));
    }
}
