using System;
using Stubs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene on this thread, with the servers it asks for.</summary>
public abstract class Scene : IDisposable
{
    private NakamaServer nakama;
    private AntiAddictionServer fcm;
    private HolidayServer holiday;

    protected Scene()
    {
        Engine.Reset();
    }

    protected NakamaServer Nakama()
    {
        nakama = new NakamaServer();
        NakamaManager.Instance.port = nakama.Port;
        return nakama;
    }

    protected AntiAddictionServer AntiAddiction()
    {
        fcm = new AntiAddictionServer("biz", "secret");
        holiday = new HolidayServer();
        var manager = AntiAddictionManager.Instance;
        manager.bizId = "biz";
        manager.key = "secret";
        manager.fcmUrl = fcm.Url + "fcm/open/v1";
        manager.holidayUrl = holiday.Url + "api/holiday/info/";
        return fcm;
    }

    protected static void Run(Func<bool> condition) => Assert.True(Engine.RunUntil(condition), "timed out");

    public void Dispose()
    {
        nakama?.Dispose();
        fcm?.Dispose();
        holiday?.Dispose();
        Engine.Reset();
    }
}
