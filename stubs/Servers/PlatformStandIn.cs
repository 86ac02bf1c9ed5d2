// 替身：适配器所连的外部数据平台（stand-in for the outside data platforms behind 006's data-server adapters: iLab-X,
// its test site, SmartEdu, the static platform and ISVR). Answers /<platform>/<action> in the formats the adapters
// parse (JSON with "code": 0 = done, 1 = bad token, 2 = missing parameter, 3 = bad data, 4 = unknown action),
// computing the answer from the request and keeping what is submitted.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

namespace StandIn
{
    public sealed partial class DataServer
    {
        public static readonly string[] Platforms = { "ilabx", "ilabxtest", "smartedu", "tfstatic", "isvr" };
        static readonly string[] Actions = { "token", "srcinfo", "opdata", "opstep", "report", "attachment" };

        sealed class SrcStat { public int finishCount, sumScore; public HashSet<string> visitors = new HashSet<string>(); }
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();      // access token → platform/user
        readonly Dictionary<string, SrcStat> stats = new Dictionary<string, SrcStat>();     // platform/srcid → counts

        string Platform(string platform, string action, HttpListenerRequest req, byte[] body)
        {
            NameValueCollection q = HttpUtility.ParseQueryString(req.Url.Query);
            lock (tokens)
            {
                if (action == "token")
                {
                    // 登录：以程序的登录码换取访问令牌与用户
                    string code = q["code"];
                    if (string.IsNullOrEmpty(code)) return Code(2);
                    string token = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(platform + ":" + code))).ToLowerInvariant();
                    tokens[token] = platform + "/" + code;
                    long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    return JsonSerializer.Serialize(new Dictionary<string, object> {
                        ["code"] = 0, ["access_token"] = token, ["create_time"] = now.ToString(), ["expires_time"] = (now + 7200000).ToString(),
                        ["un"] = platform + "_" + code, ["dis"] = "用户" + code, ["role"] = "General" });
                }
                string tok = q["access_token"];
                if (tok == null || !tokens.TryGetValue(tok, out string user) || !user.StartsWith(platform + "/")) return Code(1);
                string srcid = q["srcid"];
                if (string.IsNullOrEmpty(srcid)) return Code(2);
                string key = platform + "/" + srcid;
                if (!stats.TryGetValue(key, out SrcStat stat)) stats[key] = stat = new SrcStat();
                stat.visitors.Add(tok);
                switch (action)
                {
                    case "srcinfo":
                        return JsonSerializer.Serialize(new Dictionary<string, object> {
                            ["code"] = 0, ["id"] = srcid, ["serverID"] = platform, ["finishCount"] = stat.finishCount,
                            ["sumScore"] = stat.sumScore, ["visitorCount"] = stat.visitors.Count });
                    case "opdata":
                        // SmartEdu 收 POST 参数（&trainingId=…&score=…），其余平台收 SrcOpData 的 JSON
                        int score, status;
                        if (platform == "smartedu")
                        {
                            NameValueCollection p = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body ?? new byte[0]).TrimStart('&'));
                            if (string.IsNullOrEmpty(p["trainingId"]) || !int.TryParse(p["score"], out score)) return Code(3);
                            status = p["isEnd"] == "1" ? 1 : 0;
                        }
                        else if (!TryJson(body, JsonValueKind.Object, out JsonElement o) || !o.TryGetProperty("score", out JsonElement s)
                                 || !s.TryGetInt32(out score)) return Code(3);
                        else status = o.TryGetProperty("status", out JsonElement st) && st.TryGetInt32(out int v) ? v : 0;
                        if (status == 1) stat.finishCount++;
                        stat.sumScore += score;
                        break;
                    case "opstep":
                        // 步骤：JSON 数组，或 SrcOpDataTransferForSmartEdu 给出的以逗号相连的步骤对象
                        string steps = Encoding.UTF8.GetString(body ?? new byte[0]).Trim();
                        if (!TryJson(Encoding.UTF8.GetBytes(steps.StartsWith("[") ? steps : "[" + steps + "]"), JsonValueKind.Array, out _)) return Code(3);
                        break;
                    case "report":
                    case "attachment":
                        if (body == null || body.Length == 0 || string.IsNullOrEmpty(q["filename"])) return Code(3);
                        break;
                    default:
                        return Code(4);
                }
                Keep(req.HttpMethod, "/" + platform + "/" + action, req.Url.Query, body);
                return Code(0);
            }
        }

        static string Code(int code) => "{\"code\":" + code + "}";

        static bool TryJson(byte[] body, JsonValueKind kind, out JsonElement root)
        {
            root = default;
            try { root = JsonDocument.Parse(body ?? new byte[0]).RootElement; return root.ValueKind == kind; }
            catch (JsonException) { return false; }
        }

        /// <summary>What was submitted to a platform's action (e.g. "ilabx", "opdata").</summary>
        public ReceivedRequest[] Submitted(string platform, string action)
        {
            lock (received) return received.Where(r => r.path == "/" + platform + "/" + action).ToArray();
        }
    }
}
