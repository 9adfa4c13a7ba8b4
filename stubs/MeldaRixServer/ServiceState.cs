// Stand-in for the MeldaRix service: the in-memory state, seeded from a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MeldaRixServer
{
    public sealed class AccountRecord
    {
        public string Id, Subdomain, ControlPlane, Plan, PlanTrack, DefaultZoneId;
        public bool IsActiveDirectoryEnabled, AreZonesEnabled, HasQuotas;
        public int? QuotaLimit;
        public JObject Preferences = new JObject();
    }

    public sealed class UserPolicyRecord
    {
        public string PolicyId;
        public bool Active = true;
    }

    public sealed class UserRecord
    {
        public string Id, Email, Password, FirstName, LastName, Company, ADGuid, Upn, SamName, AltName, ZoneId;
        public bool IsEmployee, IsDisabled, IsMasterAdmin;
        public int? QuotaLimit;
        public int QuotaPercentUsed;
        public List<string> Emails = new List<string>();
        public List<string> Roles = new List<string>();
        public List<UserPolicyRecord> Policies = new List<UserPolicyRecord>();
    }

    public sealed class GroupRecord
    {
        public string Id, Name, ADGuid, OwnerId;
        public bool IsShared;
        public List<string> MemberIds = new List<string>();
    }

    public sealed class PolicyRecord
    {
        public string Id, Name, Category;
        public bool IsDefault;
        public JObject Settings;
    }

    public sealed class ZoneRecord
    {
        public string Id, Name, Type;
        public bool IsAvailable = true, IsDisabled;
    }

    public sealed class SessionRecord
    {
        public string Id, UserId, AccessToken, RefreshToken;
        public bool Expired;
    }

    public sealed class ServiceState
    {
        public AccountRecord Account = new AccountRecord();
        public List<UserRecord> Users = new List<UserRecord>();
        public List<GroupRecord> Groups = new List<GroupRecord>();
        public List<PolicyRecord> Policies = new List<PolicyRecord>();
        public List<ZoneRecord> Zones = new List<ZoneRecord>();
        public List<SessionRecord> Sessions = new List<SessionRecord>();
        public Dictionary<string, string> Configs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ServiceState Load(string path)
        {
            var j = JObject.Parse(File.ReadAllText(path));
            foreach (var c in (j["Configs"] as JObject)?.Properties().ToList() ?? new List<JProperty>())
            {
                if (c.Value.Type != JTokenType.String) { c.Value = c.Value.ToString(Formatting.None); }
            }
            var s = j.ToObject<ServiceState>();
            s.Configs = new Dictionary<string, string>(s.Configs, StringComparer.OrdinalIgnoreCase);
            return s;
        }

        public static string NewId(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 12); }

        public UserRecord User(string id) { return Users.FirstOrDefault(u => string.Equals(u.Id, id, StringComparison.OrdinalIgnoreCase)); }
        public UserRecord UserByEmail(string email) { return Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)); }
        public UserRecord UserByIdOrEmail(string key) { return User(key) ?? UserByEmail(key); }
        public GroupRecord Group(string id) { return Groups.FirstOrDefault(g => string.Equals(g.Id, id, StringComparison.OrdinalIgnoreCase)); }
        public PolicyRecord Policy(string id) { return Policies.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase)); }
    }
}
