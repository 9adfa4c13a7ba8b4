// Stand-in for the MeldaRix service: the REST pages under /rest/{page}?op=... (part 010's calls).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace MeldaRixServer
{
    public sealed partial class MeldaRixServiceStandIn
    {
        static readonly string[] BinaryOps = { "sfadi.aspx?get-a", "sfadi.aspx?list-u", "sfadi.aspx?list-g", "config.aspx?get" };
        static readonly string[] TextOps = { "getauthid.aspx?logout", "config.aspx?put" };

        void Rest(HttpListenerContext ctx, string page, string body)
        {
            var req = ctx.Request;
            Func<string, string> p = n => req.Headers[n] != null ? WebUtility.UrlDecode(req.Headers[n]) : req.QueryString[n];
            var op = page.ToLowerInvariant() + "?" + (p("op") ?? "").ToLowerInvariant();
            var plain = BinaryOps.Contains(op) || TextOps.Contains(op);
            try
            {
                var s = op == "getauthid.aspx?login" ? null : RestSession(p("authid"));
                var value = RestOp(op, p, s, req.HttpMethod, body);
                if (value is byte[] bytes) { Send(ctx, 200, "application/octet-stream", bytes); }
                else if (plain) { Send(ctx, 200, "text/plain; charset=utf-8", (string)value); }
                else { Send(ctx, 200, JsonType, J(new { Error = false, ErrorCode = 0, Value = value }).ToString(Formatting.None)); }
            }
            catch (ServiceFault f)
            {
                if (plain) { Send(ctx, 200, "text/plain; charset=utf-8", "ERROR:" + f.Message); }
                else { Send(ctx, 200, JsonType, J(new { Error = true, ErrorMessage = f.Message, ErrorCode = f.Code }).ToString(Formatting.None)); }
            }
        }

        SessionRecord RestSession(string authid)
        {
            if (string.IsNullOrWhiteSpace(authid)) { throw Fault(121, null, "Authentication required."); }
            var s = State.Sessions.FirstOrDefault(x => x.Id == authid) ?? throw Fault(124, null, "Access token is not valid.");
            if (s.Expired) { throw Fault(123, null, "Session is expired; re-authorization required."); }
            return s;
        }

        static ServiceFault RestFault(int code, string message) { return new ServiceFault(code, null, message); }

        static void Require(Func<string, string> p, params string[] names)
        {
            var missing = names.Where(n => string.IsNullOrWhiteSpace(p(n))).ToArray();
            if (missing.Length > 0) { throw RestFault(222, "Missing parameter(s): " + string.Join(", ", missing)); }
        }

        static int? Int(string v)
        {
            var d = new string((v ?? "").Where(char.IsDigit).ToArray());
            return d.Length == 0 ? (int?)null : int.Parse(d) * (v.TrimStart().StartsWith("-") ? -1 : 1);
        }

        static IEnumerable<string> SplitList(string v) { return (v ?? "").Split(';').Select(x => x.Trim()).Where(x => x.Length > 0); }

        UserRecord RestUser(string id) { return State.User(id) ?? throw RestFault(350, "User not found: " + id); }

        Dictionary<string, object> GroupAnswer(GroupRecord g, int[] added, int removed)
        {
            return new Dictionary<string, object> { ["id"] = g.Id, ["name"] = g.Name, ["accountid"] = State.Account.Id, ["ownerid"] = g.OwnerId, ["isshared"] = g.IsShared,
                ["invalid"] = added[1], ["preexisting"] = added[2], ["added"] = added[0], ["removed"] = removed };
        }

        object RestOp(string op, Func<string, string> p, SessionRecord s, string method, string body)
        {
            var a = State.Account;
            switch (op)
            {
                case "getauthid.aspx?login":
                    {
                        Require(p, "username", "password");
                        var u = CheckPassword(p("username"), p("password")) ?? throw RestFault(122, "Login failed: the user name or password is incorrect.");
                        var ns = NewSession(u);
                        return new { User = new { AccountEmployee = u.IsEmployee, AdminSso = Master(u), CanSelectZone = a.AreZonesEnabled }, Session = new { AuthId = ns.Id }, AccountInfo = new { a.Plan, a.PlanTrack } };
                    }
                case "getauthid.aspx?logout":
                    State.Sessions.Remove(s);
                    return "OK";
                case "sfadi.aspx?get-a":
                    {
                        var u = State.User(s.UserId);
                        var manage = u.Roles.Contains("UserManagement") || Master(u);
                        var dto = new { AccountID = a.Id, a.Subdomain, a.IsActiveDirectoryEnabled, a.AreZonesEnabled, DefaultZoneID = a.DefaultZoneId, CanManageUsers = manage, CanManageGroups = manage, IsSsoAdmin = Master(u), a.HasQuotas, a.QuotaLimit };
                        using (var ms = new MemoryStream())
                        {
                            using (var w = new BsonDataWriter(ms)) { JsonSerializer.Create().Serialize(w, dto); }
                            return ms.ToArray();
                        }
                    }
                case "sfadi.aspx?list-u":
                    {
                        bool zone = p("includezone") == "1", master = p("includeismasteradmin") == "1";
                        return Records("AccountID|ADGuid|FirstName|LastName|IsDisabled|IsEmployee|PrimaryEmail|EmailAddresses|SamAccountName|UPN|UserID|Company"
                            + (zone ? "|ZoneID" : "") + (master ? "|IsMasterAdmin" : ""), State.Users, (w, u) =>
                        {
                            foreach (var x in new[] { a.Id, u.ADGuid, u.FirstName, u.LastName }) { w.Write(x ?? ""); }
                            w.Write(u.IsDisabled);
                            w.Write(u.IsEmployee);
                            foreach (var x in new[] { u.Email, string.Join("|", AllEmails(u)), u.SamName, u.Upn, u.Id, u.Company }) { w.Write(x ?? ""); }
                            if (zone) { w.Write(u.ZoneId ?? ""); }
                            if (master) { w.Write(Master(u)); }
                        });
                    }
                case "sfadi.aspx?list-g":
                    return Records("AccountID|GroupID|ADGuid|Name|Members", State.Groups, (w, g) =>
                    {
                        foreach (var x in new[] { a.Id, g.Id, g.ADGuid, g.Name, string.Join("|", g.MemberIds) }) { w.Write(x ?? ""); }
                    });
                case "users.aspx?liste":
                    return State.Users.Where(u => u.IsEmployee).Select(u => new Dictionary<string, object> { ["id"] = u.Id, ["email"] = u.Email, ["firstname"] = u.FirstName,
                        ["lastname"] = u.LastName, ["company"] = u.Company, ["isdisabled"] = u.IsDisabled, ["adguid"] = u.ADGuid }).ToArray();
                case "users.aspx?create":
                    {
                        Require(p, "email", "firstname", "lastname", "company");
                        if (State.UserByEmail(p("email")) != null) { throw RestFault(450, "A user with email " + p("email") + " already exists."); }
                        var u = new UserRecord { Id = ServiceState.NewId("u"), Email = p("email"), FirstName = p("firstname"), LastName = p("lastname"), Company = p("company"),
                            IsEmployee = p("isemployee") != "0", ZoneId = p("zoneid") ?? a.DefaultZoneId, QuotaLimit = Int(p("quotalimit")) };
                        if (u.IsEmployee) { u.Roles.Add("Employee"); }
                        State.Users.Add(u);
                        return new Dictionary<string, object> { ["id"] = u.Id, ["email"] = u.Email };
                    }
                case "users.aspx?sfadiset":
                    {
                        Require(p, "email", "adguid", "upn", "samname", "altname");
                        var u = State.UserByEmail(p("email")) ?? throw RestFault(350, "User not found: " + p("email"));
                        u.ADGuid = p("adguid");
                        u.Upn = p("upn");
                        u.SamName = p("samname");
                        u.AltName = p("altname");
                        return true;
                    }
                case "users.aspx?set":
                    {
                        Require(p, "id");
                        var u = RestUser(p("id"));
                        var other = p("email") == null ? null : State.UserByEmail(p("email"));
                        if (other != null && other != u) { throw RestFault(460, "A user with email " + p("email") + " already exists."); }
                        u.ADGuid = p("adguid") ?? u.ADGuid;
                        u.FirstName = p("firstname") ?? u.FirstName;
                        u.LastName = p("lastname") ?? u.LastName;
                        u.Email = p("email") ?? u.Email;
                        u.Upn = p("upn") ?? u.Upn;
                        u.SamName = p("samname") ?? u.SamName;
                        u.Company = p("company") ?? u.Company;
                        if (p("disable") != null) { u.IsDisabled = p("disable") == "1"; }
                        if (p("promote") == "1" && !u.IsEmployee) { u.IsEmployee = true; u.Roles.Add("Employee"); }
                        u.QuotaLimit = Int(p("quotalimit")) ?? u.QuotaLimit;
                        return new Dictionary<string, object> { ["id"] = u.Id };
                    }
                case "users.aspx?edit":
                    {
                        Require(p, "id");
                        var u = RestUser(p("id"));
                        if (p("zoneid") != null && !State.Zones.Any(z => z.Id == p("zoneid"))) { throw RestFault(223, "Zone not found: " + p("zoneid")); }
                        u.ZoneId = p("zoneid") ?? u.ZoneId;
                        u.QuotaLimit = Int(p("quotalimit")) ?? u.QuotaLimit;
                        return new Dictionary<string, object> { ["id"] = u.Id };
                    }
                case "users.aspx?getquota":
                    {
                        var u = RestUser(p("id"));
                        return new Dictionary<string, object> { ["quotaisactive"] = a.HasQuotas, ["quotalimit"] = u.QuotaLimit ?? a.QuotaLimit, ["quotaiscustom"] = u.QuotaLimit != null,
                            ["quotaperc"] = u.QuotaPercentUsed, ["quotaenablehardlimit"] = false };
                    }
                case "users.aspx?resendwelcome":
                    RestUser(p("id"));
                    return true;
                case "account.aspx?supportinfo":
                    return new Dictionary<string, object> { ["accountid"] = a.Id, ["subdomain"] = a.Subdomain, ["plan"] = a.Plan, ["plantrack"] = a.PlanTrack, ["userid"] = s.UserId };
                case "zone.aspx?list":
                    return State.Zones.Where(z => p("includedisabled") == "1" || !z.IsDisabled)
                        .Select(z => new Dictionary<string, object> { ["id"] = z.Id, ["name"] = z.Name, ["type"] = z.Type, ["isavailable"] = z.IsAvailable }).ToArray();
                case "group.aspx?create":
                    {
                        Require(p, "name");
                        var g = new GroupRecord { Id = ServiceState.NewId("g"), Name = p("name"), IsShared = p("isshared") != "0", ADGuid = p("adguid"), OwnerId = s.UserId };
                        var added = AddMembers(g, SplitList(p("addcontacts")));
                        State.Groups.Add(g);
                        return GroupAnswer(g, added, 0);
                    }
                case "group.aspx?set":
                    {
                        Require(p, "id");
                        var g = State.Group(p("id")) ?? throw RestFault(350, "Group not found: " + p("id"));
                        g.Name = p("name") ?? g.Name;
                        if (p("isshared") != null) { g.IsShared = p("isshared") == "1"; }
                        g.ADGuid = p("adguid") ?? g.ADGuid;
                        var added = AddMembers(g, SplitList(p("addcontacts")));
                        return GroupAnswer(g, added, RemoveMembers(g, SplitList(p("removecontacts"))));
                    }
                case "config.aspx?get":
                    {
                        Require(p, "config");
                        string v;
                        if (!State.Configs.TryGetValue(p("config"), out v)) { throw RestFault(-22, "Configuration not found"); }
                        return Encoding.UTF8.GetBytes(v);
                    }
                case "config.aspx?put":
                    Require(p, "config");
                    if (method != "POST") { throw RestFault(222, "The configuration must be sent as the POST body."); }
                    State.Configs[p("config")] = body;
                    return "OK";
            }
            throw RestFault(221, "Operation not supported: " + op);
        }

        static byte[] Records<T>(string header, List<T> items, Action<BinaryWriter, T> write)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new BinaryWriter(ms, Encoding.UTF8))
                {
                    w.Write(header);
                    w.Write(items.Count);
                    foreach (var i in items) { write(w, i); }
                }
                return ms.ToArray();
            }
        }
    }
}
