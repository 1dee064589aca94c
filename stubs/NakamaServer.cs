// Stand-in for a Nakama server: device accounts, the search_user RPC, friends and a held-open socket.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    public class NakamaServer : StubHttpServer
    {
        public class Account
        {
            public string id, username, display_name, avatar_url, device;
            public readonly Dictionary<string, int> friends = new Dictionary<string, int>();
        }

        private const int Friend = 0, InviteSent = 1, InviteReceived = 2, Blocked = 3;
        private readonly string serverKey;
        private readonly List<Account> accounts = new List<Account>();
        public int OpenSockets;

        public NakamaServer(string serverKey = "defaultkey") => this.serverKey = serverKey;

        public Account AddAccount(string username, string displayName = null, string avatarUrl = null, string device = null)
        {
            var account = new Account { id = Guid.NewGuid().ToString(), username = username, display_name = displayName, avatar_url = avatarUrl, device = device };
            lock (accounts) accounts.Add(account);
            return account;
        }

        /// <summary>What user holds of other: 0 friend, 1 invite sent, 2 invite received, 3 blocked; null for nothing.</summary>
        public int? FriendState(string userId, string otherId)
        {
            lock (accounts) return Find(userId).friends.TryGetValue(otherId, out var s) ? s : (int?)null;
        }

        private Account Find(string id) => accounts.FirstOrDefault(a => a.id == id);

        protected override async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var route = request.HttpMethod + " " + request.Url.AbsolutePath;
            if (route == "POST /v2/account/authenticate/device")
            {
                var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(serverKey + ":"));
                if (request.Headers["Authorization"] != expected)
                {
                    Error(context, 401, 16, "Server key invalid");
                    return;
                }
                var device = (string)JsonNode.Parse(Body(request))["id"];
                Account account;
                lock (accounts) account = accounts.FirstOrDefault(a => a.device == device);
                bool created = account == null;
                if (created && request.QueryString["create"] != "true")
                {
                    Error(context, 404, 5, "User account not found.");
                    return;
                }
                account ??= AddAccount(request.QueryString["username"] ?? "user" + Guid.NewGuid().ToString("N").Substring(0, 8), device: device);
                Reply(context, 200, Json(new { created, token = Token(account), refresh_token = "" }));
                return;
            }
            Account me;
            lock (accounts) me = Find(UserOf(request.Headers["Authorization"] ?? "Bearer " + request.QueryString["token"]));
            if (me == null)
            {
                Error(context, 401, 16, "Auth token invalid");
                return;
            }
            var ids = request.QueryString.GetValues("ids") ?? new string[0];
            if (route == "GET /ws" && request.IsWebSocketRequest)
            {
                await Hold((await context.AcceptWebSocketAsync(null)).WebSocket);
                return;
            }
            lock (accounts)
            {
                if (route == "GET /v2/account")
                    Reply(context, 200, Json(new { user = User(me), devices = new[] { new { id = me.device } } }));
                else if (route.StartsWith("POST /v2/rpc/") && route.EndsWith(".search_user"))
                {
                    var payload = JsonNode.Parse(JsonSerializer.Deserialize<string>(Body(request)));
                    var users = accounts.Where(a => a.username == (string)payload["username"]).Select(User).ToArray();
                    Reply(context, 200, Json(new { id = route.Substring("POST /v2/rpc/".Length), payload = Json(new { users }) }));
                }
                else if (route == "POST /v2/friend")
                    Relate(context, ids, me, other =>
                    {
                        if (me.friends.GetValueOrDefault(other.id, -1) == Blocked || other.friends.GetValueOrDefault(me.id, -1) == Blocked) return;
                        bool accept = me.friends.GetValueOrDefault(other.id, -1) == InviteReceived;
                        me.friends[other.id] = accept ? Friend : me.friends.GetValueOrDefault(other.id, InviteSent);
                        other.friends[me.id] = accept ? Friend : other.friends.GetValueOrDefault(me.id, InviteReceived);
                    });
                else if (route == "DELETE /v2/friend")
                    Relate(context, ids, me, other =>
                    {
                        me.friends.Remove(other.id);
                        if (other.friends.GetValueOrDefault(me.id, -1) != Blocked) other.friends.Remove(me.id);
                    });
                else if (route == "POST /v2/friend/block")
                    Relate(context, ids, me, other =>
                    {
                        me.friends[other.id] = Blocked;
                        if (other.friends.GetValueOrDefault(me.id, -1) != Blocked) other.friends.Remove(me.id);
                    });
                else Error(context, 404, 5, "Not found");
            }
        }

        private void Relate(HttpListenerContext context, string[] ids, Account me, Action<Account> change)
        {
            var others = ids.Select(Find).ToList();
            if (others.Contains(null) || ids.Contains(me.id))
            {
                Error(context, 400, 3, "Invalid user ID");
                return;
            }
            others.ForEach(change);
            Reply(context, 200, "{}");
        }

        private async Task Hold(WebSocket socket)
        {
            Interlocked.Increment(ref OpenSockets);
            var buffer = new byte[4096];
            try
            {
                // In this stub, incoming socket messages are read and dropped without any reply,
                // unlike a Nakama server, which processes realtime envelopes such as RPCs,
                // statuses and matches.
                while (socket.State == WebSocketState.Open)
                    if ((await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType == WebSocketMessageType.Close)
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (WebSocketException) { }
            finally
            {
                Interlocked.Decrement(ref OpenSockets);
            }
        }

        private static object User(Account a) => new { a.id, a.username, a.display_name, a.avatar_url };

        private static string Json(object value) => JsonSerializer.Serialize(value, new JsonSerializerOptions { IncludeFields = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull });

        private static string Base64Url(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// Here tokens end in the literal text unsigned and UserOf only decodes the payload, so any
        /// well-formed token naming a known uid is accepted and exp is never checked, unlike
        /// Nakama, which verifies the HS256 signature and rejects expired tokens.
        /// </summary>
        private static string Token(Account a) =>
            Base64Url("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Base64Url(Json(new { uid = a.id, usn = a.username, exp = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds() })) + ".unsigned";

        private static string UserOf(string authorization)
        {
            try
            {
                var part = authorization.Substring("Bearer ".Length).Split('.')[1].Replace('-', '+').Replace('_', '/');
                return (string)JsonNode.Parse(Convert.FromBase64String(part.PadRight((part.Length + 3) / 4 * 4, '=')))["uid"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void Error(HttpListenerContext context, int status, int code, string message) =>
            Reply(context, status, Json(new { error = message, code, message }));
    }
}
