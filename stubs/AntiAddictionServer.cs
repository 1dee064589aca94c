// Stand-in for the real-name (anti-addiction) service: signed /auth and /query requests, remembered per cpUid.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Stubs
{
    public class AntiAddictionServer : StubHttpServer
    {
        private readonly string bizId, key;
        private readonly ConcurrentDictionary<string, string> idCards = new ConcurrentDictionary<string, string>();

        public AntiAddictionServer(string bizId, string key)
        {
            this.bizId = bizId;
            this.key = key;
        }

        protected override Task Handle(HttpListenerContext context)
        {
            var q = context.Request.QueryString;
            var path = context.Request.Url.AbsolutePath;
            string code, message;
            var sign = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(q["bizId"] + q["timestamp"] + key))).ToLowerInvariant();
            if (q["bizId"] != bizId || q["sign"] != sign) (code, message) = ("20001", "sign error");
            else if (string.IsNullOrEmpty(q["cpUid"])) (code, message) = ("20002", "cpUid missing");
            else if (path.EndsWith("/auth"))
            {
                if (idCards.ContainsKey(q["cpUid"])) (code, message) = ("30407", "cpUid already authenticated");
                else if (string.IsNullOrEmpty(q["name"]) || !Regex.IsMatch(q["idCard"] ?? "", @"^\d{17}[\dX]$")) (code, message) = ("30401", "name or idCard invalid");
                else
                {
                    idCards[q["cpUid"]] = q["idCard"];
                    (code, message) = ("00000", "success");
                }
            }
            else if (path.EndsWith("/query"))
                (code, message) = idCards.ContainsKey(q["cpUid"]) ? ("00000", "success") : ("30404", "cpUid not found");
            else
            {
                Reply(context, 404, "{}");
                return Task.CompletedTask;
            }
            Reply(context, 200, $"{{\"head\":{{\"responseCode\":\"{code}\",\"responseMsg\":\"{message}\"}},\"body\":{{}}}}");
            return Task.CompletedTask;
        }
    }

    /// <summary>Stand-in for the holiday service: today's weekday and type; it keeps no holiday calendar.</summary>
    public class HolidayServer : StubHttpServer
    {
        protected override Task Handle(HttpListenerContext context)
        {
            int week = ((int)DateTime.Now.DayOfWeek + 6) % 7 + 1;
            int type = week >= 6 ? 1 : 0;
            var name = "周" + "一二三四五六日"[week - 1];
            Reply(context, 200, $"{{\"code\":0,\"type\":{{\"type\":{type},\"name\":\"{name}\",\"week\":{week}}},\"holiday\":null}}");
            return Task.CompletedTask;
        }
    }
}
