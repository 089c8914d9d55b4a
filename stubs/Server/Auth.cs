// Stand-in for the VRWARE auth API (https://auth.service.example) and its licence server, with the users of
// data/users.json. Answers carry the envelope {status, status_code, status_message, alert_message, data} and the
// field names of WorldApiResponse, WorldLoginDtos, WorldLicenseDtos and WorldSso. Every call but login needs
// "Authorization: Bearer <auto_login_token>" of a session that login opened.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class Auth
{
    static readonly string[] MemberFields = { "member_idx", "_id", "member_id", "member_name", "member_email", "member_nicname",
        "member_phone", "member_gubun", "member_reg_date", "member_login_date", "member_login_cnt" };
    static JArray _users;
    static readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();

    class Session
    {
        public JObject User;
        public DateTime Created;
    }

    public static void Load(string file) => _users = JArray.Parse(File.ReadAllText(file));

    public static void Handle(HttpListenerContext ctx, string path)
    {
        HttpListenerRequest req = ctx.Request;
        HttpListenerResponse res = ctx.Response;
        string call = req.HttpMethod + " " + path;
        NameValueCollection form = req.HttpMethod == "POST" ? ReadForm(req) : new NameValueCollection();
        NameValueCollection query = req.QueryString;

        if (call == "POST /vrware/v1.1/sessions")
        {
            JObject user = _users.OfType<JObject>().FirstOrDefault(u => (string)u["member_id"] == form["member_id"]
                && (string)u["member_password"] == form["member_password"] && form["member_password"] != null);
            if (user == null)
            {
                Reply(res, 401, null, "The ID or password does not match.");
                return;
            }
            var session = new Session { User = user, Created = DateTime.Now };
            string token = Guid.NewGuid().ToString("N");
            _sessions[token] = session;
            lock (user)
            {
                user["member_login_cnt"] = (int)user["member_login_cnt"] + 1;
                user["member_login_date"] = session.Created.ToString("yyyy-MM-dd HH:mm:ss");
            }
            Reply(res, 200, SessionData(token, session));
            return;
        }

        string bearer = req.Headers["Authorization"] ?? "";
        if (!bearer.StartsWith("Bearer ") || !_sessions.TryGetValue(bearer.Substring(7), out Session me))
        {
            Reply(res, 401, null, "Please log in again.");
            return;
        }
        switch (call)
        {
            case "GET /vrware/v1.1/sessions":
            case "DELETE /vrware/v1.1/sessions":
            {
                string token = query["auto_login_token"] ?? "";
                if (!_sessions.TryGetValue(token, out Session session))
                    Reply(res, 404, null, "The session does not exist.");
                else if (req.HttpMethod == "GET")
                    Reply(res, 200, SessionData(token, session));
                else
                {
                    _sessions.TryRemove(token, out _);
                    Reply(res, 200, new JObject());
                }
                return;
            }
            case "POST /api/verify_sso_token":
            {
                if (!_sessions.TryGetValue(form["token"] ?? "", out Session session))
                {
                    Reply(res, 401, null, "The token is not valid.");
                    return;
                }
                JObject u = session.User;
                long iat = new DateTimeOffset(session.Created).ToUnixTimeSeconds();
                Reply(res, 200, new JObject
                {
                    ["member_idx"] = u["member_idx"], ["vrware_member_dix"] = u["member_idx"], ["member_id"] = u["member_id"],
                    ["member_name"] = u["member_name"], ["member_email"] = u["member_email"],
                    ["member_nickname"] = u["member_nicname"], ["member_role"] = u["member_role"], ["company_idx"] = u["company_idx"],
                    ["iat"] = iat, ["exp"] = iat + 86400, ["verified_service"] = "vrware-cloud",
                });
                return;
            }
            case "GET /vrware/v1.1/licenses/verify":
                // The licence server refuses every request: no scope, no licences, whoever asks for whatever type.
                Reply(res, 200, new JObject
                {
                    ["is_valid"] = false, ["license_count"] = 0, ["licenses"] = new JArray(),
                    ["verification"] = new JObject
                    {
                        ["has_all_scope"] = false, ["has_single_scope"] = false,
                        ["requested_type"] = query["license_type"], ["message"] = "No valid license.",
                    },
                });
                return;
            case "GET /vrware/v1.1/mypage/license":
            case "GET /vrware/v1.1/mypage/credits":
            {
                JObject user = _users.OfType<JObject>().FirstOrDefault(u => (string)u["member_email"] == query["member_id"]);
                if (user == null)
                {
                    Reply(res, 404, null, "The member does not exist.");
                    return;
                }
                if (user != me.User)
                {
                    Reply(res, 403, null, "Not allowed.");
                    return;
                }
                if (path.EndsWith("license"))
                {
                    // remainingDays and isExpiringSoon (30 days or less) follow from endDate and today
                    JToken license = user["license"].DeepClone();
                    int left = Math.Max(0, (DateTime.Parse((string)license["currentLicense"]["endDate"]) - DateTime.Today).Days);
                    license["currentLicense"]["remainingDays"] = left;
                    license["currentLicense"]["isExpiringSoon"] = left <= 30;
                    Reply(res, 200, license);
                    return;
                }
                if (!int.TryParse(query["limit"] ?? "20", out int limit) || !int.TryParse(query["offset"] ?? "0", out int offset)
                    || limit < 0 || offset < 0)
                {
                    Reply(res, 400, null, "limit and offset must be numbers of 0 or more.");
                    return;
                }
                var history = (JArray)user["credits"]["creditHistory"];
                Reply(res, 200, new JObject
                {
                    ["currentBalance"] = user["credits"]["currentBalance"],
                    ["creditHistory"] = new JArray(history.Skip(offset).Take(limit)),
                    ["totalCount"] = history.Count,
                });
                return;
            }
            default:
                Reply(res, 404, null, "Unknown API.");
                return;
        }
    }

    static JObject SessionData(string token, Session session)
    {
        var member = new JObject();
        lock (session.User)
            foreach (string field in MemberFields)
                member[field] = session.User[field];
        return new JObject
        {
            ["member"] = member,
            ["auto_login_token"] = token,
            ["session_created"] = session.Created.ToString("yyyy-MM-dd HH:mm:ss"),
        };
    }

    static NameValueCollection ReadForm(HttpListenerRequest req)
    {
        var form = new NameValueCollection();
        string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
        foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = pair.Split(new[] { '=' }, 2);
            form[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
        }
        return form;
    }

    static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

    static void Reply(HttpListenerResponse res, int code, JToken data, string alert = null)
    {
        var body = new JObject
        {
            ["status"] = code == 200 ? "successful" : "failed",
            ["status_code"] = code,
            ["status_message"] = ((HttpStatusCode)code).ToString(),
            ["alert_message"] = alert,
            ["data"] = data,
        };
        Program.Send(res, code, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body.ToString(Formatting.None)));
    }
}
