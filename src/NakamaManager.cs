/*
 * Keeps the Nakama connection settings and, after login, the session and socket that the other
 * managers share.
 */
using Nakama;

public class NakamaManager : Singleton<NakamaManager>
{
    public string scheme = "http";
    public string host = "127.0.0.1";
    public int port = 7350;
    public string serverKey = "defaultkey";

    private IClient client;

    public IClient Client
    {
        get
        {
            // The client is built on first access from the fields at that time; changing them
            // later does not affect the cached client.
            if (client == null)
            {
                client = new Client(scheme, host, port, serverKey);
            }
            return client;
        }
    }

    public ISession Session { get; set; }

    public ISocket Socket { get; set; }

    public bool IsSocketConnected => Socket != null && Socket.IsConnected;
}
