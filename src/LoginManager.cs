/*
 * Logs in with the device id against Nakama and logs out when a Logout game event arrives. The
 * session, socket and user are kept in NakamaManager and GameDataManager.
 */
using System;
using System.Threading.Tasks;
using Doozy.Engine;
using UnityEngine;

public class LoginManager : Singleton<LoginManager>
{
    public string logoutEvent = "Logout";

    public event Action OnLogouted;

    /// <summary>Logs this device in, connects the socket, sets the user, then checks anti-addiction.</summary>
    public async Task LoginAsync()
    {
        var nakama = NakamaManager.Instance;
        // The session has to be stored first, because both the socket connection and the account
        // fetch below use it.
        nakama.Session = await nakama.Client.AuthenticateDeviceAsync(SystemInfo.deviceUniqueIdentifier);
        nakama.Socket = Nakama.Socket.From(nakama.Client);
        await nakama.Socket.ConnectAsync(nakama.Session);
        var account = await nakama.Client.GetAccountAsync(nakama.Session);
        GameDataManager.Instance.user = account.User;
        Log("Login:" + account.User.Id + " " + account.User.Username);
        // This is called without await, so LoginAsync can complete before the check does.
        AntiAddictionManager.Instance.CheckAntiAddiction();
    }

    public async Task LogoutAsync()
    {
        var nakama = NakamaManager.Instance;
        if (nakama.Socket != null)
        {
            await nakama.Socket.CloseAsync();
        }
        // These are cleared even when no socket was open, so a repeated logout ends in the same
        // state.
        nakama.Socket = null;
        nakama.Session = null;
        GameDataManager.Instance.user = null;
        Log("Logout");
        OnLogouted?.Invoke();
    }

    private void OnEnable()
    {
        Message.AddListener<GameEventMessage>(OnMessage);
    }

    private void OnDisable()
    {
        Message.RemoveListener<GameEventMessage>(OnMessage);
    }

    /// <summary>
    /// Because this is async void, the event sender does not wait for the logout to finish.
    /// </summary>
    private async void OnMessage(GameEventMessage message)
    {
        if (logoutEvent.Equals(message.EventName))
        {
            await LogoutAsync();
        }
    }
}
