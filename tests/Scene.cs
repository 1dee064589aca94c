/*
 * Gives each test a fresh engine. The constructor resets the engine and records every game event
 * name, and Dispose resets it again and stops whichever stub servers were started. Servers starts
 * local Nakama, anti-addiction and holiday stubs and points the managers at them. Login starts
 * them on first use, then logs in and waits. Run and Wait step the engine until a condition holds
 * and fail the test otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine;
using Doozy.Engine.UI;
using Stubs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene on this thread, with the servers it asks for.</summary>
public abstract class Scene : IDisposable
{
    protected NakamaServer nakama;
    protected AntiAddictionServer fcm;
    private HolidayServer holiday;
    /// <summary>
    /// Filled in arrival order by the listener added in the constructor, so tests can check the
    /// last event or search all of them.
    /// </summary>
    protected readonly List<string> events = new List<string>();

    protected Scene()
    {
        Engine.Reset();
        Message.AddListener<GameEventMessage>(m => events.Add(m.EventName));
    }

    protected void Servers()
    {
        nakama = new NakamaServer();
        NakamaManager.Instance.port = nakama.Port;
        // The biz id and key given to the stub must match the ones written to the manager below.
        fcm = new AntiAddictionServer("biz", "secret");
        holiday = new HolidayServer();
        var manager = AntiAddictionManager.Instance;
        manager.bizId = "biz";
        manager.key = "secret";
        manager.fcmUrl = fcm.Url + "fcm/open/v1";
        manager.holidayUrl = holiday.Url + "api/holiday/info/";
    }

    /// <summary>Logs this device in, as the login button does, and waits for the holiday check.</summary>
    protected Nakama.IApiUser Login()
    {
        // The stub servers are started at most once per test, on the first login.
        if (nakama == null) Servers();
        Wait(LoginManager.Instance.LoginAsync());
        Run(() => !AntiAddictionManager.Instance.isCheckingYoungDate);
        return GameDataManager.Instance.user;
    }

    protected static void Wait(System.Threading.Tasks.Task task)
    {
        Run(() => task.IsCompleted);
        // GetResult rethrows the task's exception, so a failed login fails the test.
        task.GetAwaiter().GetResult();
    }

    protected static void Run(Func<bool> condition) => Assert.True(Engine.RunUntil(condition), "timed out");

    protected static UIPopup Popup(string name) => UIPopup.VisiblePopups.LastOrDefault(p => p.PopupName == name);

    protected static bool Shown(string text) => UIPopup.VisiblePopups.Any(p => p.Data.Labels.Contains(text));

    /// <summary>
    /// Null when no Tips popup is visible; otherwise the first label of the most recent one.
    /// </summary>
    protected static string Tips() => Popup("Tips")?.Data.Labels[0];

    public void Dispose()
    {
        // The engine is reset before the stub servers are disposed.
        Engine.Reset();
        nakama?.Dispose();
        fcm?.Dispose();
        holiday?.Dispose();
    }
}
