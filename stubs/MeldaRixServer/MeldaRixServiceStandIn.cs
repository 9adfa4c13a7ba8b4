// Stand-in for the MeldaRix service: listener, OAuth password grant and the OData API under /sf/v3.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MeldaRixServer
{
    public sealed class ServiceFault : Exception
    {
        public readonly int Code;
        public readonly string Reason;
        public ServiceFault(int code, string reason, string message) : base(message) { Code = code; Reason = reason; }
    }

    public sealed partial class MeldaRixServiceStandIn : IDisposable
    {
        const string JsonType = "application/json; charset=utf-8";
        static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        readonly HttpListener listener = new HttpListener();

        public MeldaRixServiceStandIn(int port, string seedPath)
        {
            State = ServiceState.Load(seedPath);
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; }

        /// <summary>Lock on State while reading it from another thread.</summary>
        public ServiceState State { get; }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (listener.IsListening) { listener.Stop(); }
            listener.Close();
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                try { lock (State) { Handle(ctx); } }
                catch (Exception ex) { try { Send(ctx, 500, JsonType, ODataError("InternalServerError", ex.Message)); } catch (Exception) { } }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath;
            var body = "";
            if (ctx.Request.HasEntityBody)
            {
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) { body = r.ReadToEnd(); }
            }
            if (path.Equals("/oauth/token", StringComparison.OrdinalIgnoreCase)) { OAuth(ctx, body); }
            else if (path.StartsWith("/sf/v3/", StringComparison.OrdinalIgnoreCase)) { OData(ctx, path.Substring(7), body); }
            else if (path.StartsWith("/rest/", StringComparison.OrdinalIgnoreCase)) { Rest(ctx, path.Substring(6), body); }
            else { Send(ctx, 404, JsonType, ODataError("NotFound", "Not served: " + path)); }
        }

        static void Send(HttpListenerContext ctx, int status, string contentType, string text) { Send(ctx, status, contentType, Encoding.UTF8.GetBytes(text)); }

        static void Send(HttpListenerContext ctx, int status, string contentType, byte[] data)
        {
            var r = ctx.Response;
            r.StatusCode = status;
            r.ContentType = contentType;
            r.ContentLength64 = data.Length;
            r.OutputStream.Write(data, 0, data.Length);
            r.Close();
        }

        static string ODataError(string code, string message)
        {
            return new JObject { ["code"] = code, ["message"] = new JObject { ["lang"] = "en-US", ["value"] = message } }.ToString(Formatting.None);
        }

        static ServiceFault Fault(int status, string reason, string message) { return new ServiceFault(status, reason, message); }

        static JObject J(object o) { return JObject.FromObject(o, Json); }

        SessionRecord NewSession(UserRecord u)
        {
            var s = new SessionRecord { Id = ServiceState.NewId("s"), UserId = u.Id };
            State.Sessions.Add(s);
            return s;
        }

        UserRecord CheckPassword(string user, string password)
        {
            var u = State.UserByEmail(user);
            return u != null && u.Password != null && u.Password == password && !u.IsDisabled ? u : null;
        }

        void OAuth(HttpListenerContext ctx, string body)
        {
            var f = body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
            string v;
            if (ctx.Request.HttpMethod != "POST" || !f.TryGetValue("grant_type", out v) || v != "password")
            {
                Send(ctx, 400, JsonType, new JObject { ["error"] = "unsupported_grant_type", ["error_description"] = "Only the password grant is served." }.ToString(Formatting.None));
                return;
            }
            f.TryGetValue("username", out var user);
            f.TryGetValue("password", out var pw);
            var u = CheckPassword(user, pw);
            if (u == null)
            {
                Send(ctx, 400, JsonType, new JObject { ["error"] = "invalid_grant", ["error_description"] = "The user name or password is incorrect." }.ToString(Formatting.None));
                return;
            }
            var s = NewSession(u);
            s.AccessToken = ServiceState.NewId("at");
            s.RefreshToken = ServiceState.NewId("rt");
            var a = State.Account;
            Send(ctx, 200, JsonType, J(new { access_token = s.AccessToken, refresh_token = s.RefreshToken, token_type = "bearer", expires_in = 28800, subdomain = a.Subdomain, apicp = a.ControlPlane, appcp = a.ControlPlane }).ToString(Formatting.None));
        }

        void OData(HttpListenerContext ctx, string rest, string body)
        {
            var auth = ctx.Request.Headers["Authorization"] ?? "";
            var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
            var s = State.Sessions.FirstOrDefault(x => token != null && x.AccessToken == token && !x.Expired);
            if (s == null)
            {
                ctx.Response.AddHeader("WWW-Authenticate", "Bearer");
                Send(ctx, 401, JsonType, ODataError("Unauthorized", "Missing or invalid access token."));
                return;
            }
            var names = new List<string>();
            var ids = new List<string>();
            foreach (var seg in rest.Split('/'))
            {
                var m = Regex.Match(seg, @"^(\w+)(?:\((.*)\))?$");
                names.Add(m.Groups[1].Value);
                ids.Add(m.Groups[2].Success ? Uri.UnescapeDataString(m.Groups[2].Value).Trim('\'') : null);
            }
            try
            {
                var b = body.Trim().Length > 0 ? JToken.Parse(body) : new JObject();
                var result = ODataRoute(ctx.Request.HttpMethod + " " + string.Join("/", names), ids, ctx.Request.QueryString, b, State.User(s.UserId), s);
                if (result == null) { Send(ctx, 204, JsonType, new byte[0]); }
                else { Send(ctx, 200, JsonType, result.ToString(Formatting.None)); }
            }
            catch (ServiceFault f) { Send(ctx, f.Code, JsonType, ODataError(f.Reason, f.Message)); }
            catch (JsonException e) { Send(ctx, 400, JsonType, ODataError("BadRequest", e.Message)); }
        }

        JToken ODataRoute(string route, List<string> ids, NameValueCollection q, JToken b, UserRecord me, SessionRecord s)
        {
            switch (route)
            {
                case "GET Sessions": return J(new { Id = s.Id, url = Url("Sessions", s.Id) });
                case "GET Accounts/Clients": return Feed(State.Users.Where(u => !u.IsEmployee).Select(ContactJson));
                case "GET Accounts/Preferences": return State.Account.Preferences;
                case "GET ActiveDirectory/Employees": return Feed(State.Users.Where(u => u.IsEmployee).Select(AdUserJson));
                case "GET ActiveDirectory/Groups": return Feed(State.Groups.Select(AdGroupJson));
                case "POST ActiveDirectory/Users":
                case "PATCH ActiveDirectory/Users":
                    {
                        var u = FindUser(ids[1]);
                        var guid = (string)b["ADGuid"];
                        if (route.StartsWith("POST") && string.IsNullOrWhiteSpace(guid)) { throw Fault(400, "BadRequest", "ADGuid is required."); }
                        if (guid != null) { u.ADGuid = guid; }
                        if (b["Emails"] is JArray e) { u.Emails = e.Select(x => (string)x).ToList(); }
                        SetPolicies(u, b["Policies"]);
                        return AdUserJson(u);
                    }
                case "POST ActiveDirectory/Groups":
                case "PATCH ActiveDirectory/Groups":
                    {
                        var g = FindGroup(ids[1]);
                        var guid = (string)b["ADGuid"];
                        if (route.StartsWith("POST") && string.IsNullOrWhiteSpace(guid)) { throw Fault(400, "BadRequest", "ADGuid is required."); }
                        if (guid != null) { g.ADGuid = guid; }
                        return AdGroupJson(g);
                    }
                case "POST Users/AccountUser":
                    {
                        var email = (string)b["Email"];
                        if (string.IsNullOrWhiteSpace(email)) { throw Fault(400, "BadRequest", "Email is required."); }
                        if (State.UserByEmail(email) != null) { throw Fault(409, "AlreadyExists", "A user with email " + email + " already exists."); }
                        var u = new UserRecord { Id = ServiceState.NewId("u"), Email = email, FirstName = (string)b["FirstName"], LastName = (string)b["LastName"], Company = (string)b["Company"], IsEmployee = true, ZoneId = State.Account.DefaultZoneId };
                        u.IsDisabled = (bool?)b["Security"]?["IsDisabled"] ?? false;
                        u.Roles.Add("Employee");
                        SetPolicies(u, b["Policies"]);
                        State.Users.Add(u);
                        return AccountUserJson(u);
                    }
                case "PATCH Users/AccountUser":
                    {
                        var u = FindUser(ids[0]);
                        var email = (string)b["Email"];
                        if (email != null)
                        {
                            var other = State.UserByEmail(email);
                            if (other != null && other != u) { throw Fault(409, "AlreadyExists", "A user with email " + email + " already exists."); }
                            u.Email = email;
                        }
                        u.FirstName = (string)b["FirstName"] ?? u.FirstName;
                        u.LastName = (string)b["LastName"] ?? u.LastName;
                        u.Company = (string)b["Company"] ?? u.Company;
                        u.IsDisabled = (bool?)b["Security"]?["IsDisabled"] ?? u.IsDisabled;
                        SetPolicies(u, b["Policies"]);
                        return AccountUserJson(u);
                    }
                case "GET Users": return UserJson(ids[0] == null ? me : FindUser(ids[0]));
                case "GET Groups": return GroupJson(FindGroup(ids[0]));
                case "POST Groups":
                    {
                        if (ids[0] != null || string.IsNullOrWhiteSpace((string)b["Name"])) { throw Fault(400, "BadRequest", "A new group needs a Name and no id."); }
                        var g = new GroupRecord { Id = ServiceState.NewId("g"), Name = (string)b["Name"], IsShared = (bool?)b["IsShared"] ?? false, OwnerId = me.Id };
                        AddMembers(g, ContactKeys(b["Contacts"]));
                        State.Groups.Add(g);
                        return GroupJson(g);
                    }
                case "PATCH Groups":
                    {
                        var g = FindGroup(ids[0]);
                        g.Name = (string)b["Name"] ?? g.Name;
                        g.IsShared = (bool?)b["IsShared"] ?? g.IsShared;
                        return GroupJson(g);
                    }
                case "POST Groups/Contacts":
                    {
                        var g = FindGroup(ids[0]);
                        AddMembers(g, ContactKeys(b));
                        return Feed(Members(g).Select(ContactJson));
                    }
                case "POST Groups/Contacts/Remove":
                    RemoveMembers(FindGroup(ids[0]), ContactKeys(b));
                    return null;
                case "GET Policies":
                    if (ids[0] == null) { return Feed(State.Policies.Select(PolicyJson)); }
                    return PolicyJson(State.Policy(ids[0]) ?? throw Fault(404, "NotFound", "Policy not found: " + ids[0]));
            }
            throw Fault(404, "NotFound", "Not served: " + route);
        }

        UserRecord FindUser(string id) { return State.User(id ?? "") ?? throw Fault(404, "NotFound", "User not found: " + id); }

        GroupRecord FindGroup(string id) { return State.Group(id ?? "") ?? throw Fault(404, "NotFound", "Group not found: " + id); }

        IEnumerable<UserRecord> Members(GroupRecord g) { return g.MemberIds.Select(State.User).Where(u => u != null); }

        static IEnumerable<string> ContactKeys(JToken contacts)
        {
            return (contacts as JArray ?? new JArray()).Select(c => (string)c["Id"] ?? (string)c["Email"]).ToList();
        }

        /// <summary>Adds users found by id or email; returns { added, invalid, preexisting }.</summary>
        int[] AddMembers(GroupRecord g, IEnumerable<string> keys)
        {
            var r = new int[3];
            foreach (var k in keys)
            {
                var u = string.IsNullOrWhiteSpace(k) ? null : State.UserByIdOrEmail(k);
                if (u == null) { r[1]++; }
                else if (g.MemberIds.Contains(u.Id)) { r[2]++; }
                else { g.MemberIds.Add(u.Id); r[0]++; }
            }
            return r;
        }

        int RemoveMembers(GroupRecord g, IEnumerable<string> keys)
        {
            return keys.Select(k => string.IsNullOrWhiteSpace(k) ? null : State.UserByIdOrEmail(k)).Count(u => u != null && g.MemberIds.Remove(u.Id));
        }

        void SetPolicies(UserRecord u, JToken policies)
        {
            if (!(policies is JArray a)) { return; }
            u.Policies = a.Select(p => new UserPolicyRecord { PolicyId = (string)p["Policy"]?["Id"], Active = (bool?)p["Active"] ?? true })
                .Where(p => State.Policy(p.PolicyId ?? "") != null).ToList();
        }

        static JObject Feed(IEnumerable<JObject> items)
        {
            var a = new JArray(items);
            return new JObject { ["odata.count"] = a.Count, ["value"] = a };
        }

        string Url(string entity, string id) { return BaseUrl + "sf/v3/" + entity + "(" + id + ")"; }

        static bool Master(UserRecord u) { return u.Roles.Contains("MasterAdmin"); }

        static List<string> AllEmails(UserRecord u)
        {
            return new[] { u.Email }.Concat(u.Emails).Where(e => !string.IsNullOrWhiteSpace(e)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        JObject ContactJson(UserRecord u)
        {
            return J(new { Id = u.Id, Email = u.Email, FirstName = u.FirstName, LastName = u.LastName, Company = u.Company, IsDisabled = u.IsDisabled, url = Url("Contacts", u.Id) });
        }

        JObject PolicyJson(PolicyRecord p)
        {
            var j = J(new { Id = p.Id, Name = p.Name, Category = p.Category, IsDefault = p.IsDefault, Settings = p.Settings, url = Url("Policies", p.Id) });
            if (p.Category == "UserAccess") { j.AddFirst(new JProperty("odata.type", "MeldaRix.Api.Client.Models.UserAccessPolicy")); }
            return j;
        }

        JArray UserPoliciesJson(UserRecord u)
        {
            return new JArray(u.Policies.Where(p => State.Policy(p.PolicyId) != null)
                .Select(p => J(new { Id = u.Id + "_" + p.PolicyId, UserId = u.Id, Active = p.Active, Policy = PolicyJson(State.Policy(p.PolicyId)) })));
        }

        JObject AdUserJson(UserRecord u)
        {
            return J(new { Id = u.Id, ADGuid = u.ADGuid, Contact = ContactJson(u), Emails = AllEmails(u), IsMasterAdmin = Master(u), IsDisabled = u.IsDisabled, Policies = UserPoliciesJson(u), url = Url("Users", u.Id) });
        }

        JObject GroupJson(GroupRecord g)
        {
            return J(new { Id = g.Id, Name = g.Name, IsShared = g.IsShared, Contacts = new JArray(Members(g).Select(ContactJson)), url = Url("Groups", g.Id) });
        }

        JObject AdGroupJson(GroupRecord g) { return J(new { Id = g.Id, ADGuid = g.ADGuid, Group = GroupJson(g), url = Url("Groups", g.Id) }); }

        JObject AccountUserJson(UserRecord u)
        {
            return J(new { Id = u.Id, Email = u.Email, FirstName = u.FirstName, LastName = u.LastName, Company = u.Company, Security = new { IsDisabled = u.IsDisabled }, Policies = UserPoliciesJson(u), url = Url("Users", u.Id) });
        }

        JObject UserJson(UserRecord u)
        {
            var a = State.Account;
            return J(new
            {
                Id = u.Id, Email = u.Email, Username = u.Email, Domain = a.Subdomain, FirstName = u.FirstName, LastName = u.LastName, FullName = (u.FirstName + " " + u.LastName).Trim(), Company = u.Company, Roles = u.Roles,
                Account = new { Id = a.Id, Subdomain = a.Subdomain, Preferences = a.Preferences, url = Url("Accounts", a.Id) },
                url = Url("Users", u.Id)
            });
        }
    }
}
