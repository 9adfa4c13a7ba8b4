/*
 * Turns sync state into JSON for a simulation report. Each desired user, desired group and planned
 * action is copied into a small read-only struct. ToSimulationJson then writes these as three
 * arrays under Users, Groups and Actions. Each struct writes its own fields through WriteJson,
 * which both its ToJson and the shared array writer call, and FromJson reads that output back.
 * Group members need extra handling because they are written as one joined string but held as an
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Simulated User Entry data item.
    /// </summary>
    [Serializable]
    public struct SimulatedUserEntry : ISimulationEntry
    {
        /// <summary>
        /// Marked with JsonProperty under these exact field names, so FromJson can bind the same
        /// names that WriteJson emits.
        /// </summary>
        [JsonProperty] public readonly string PrimaryEmail, LastName, FirstName, CompanyName, AdGuid, UserPrincipalName, SamAccountName;
        /// <summary>
        /// Nullable so that an unknown flag stays distinct from false; WriteJson writes a missing
        /// value as JSON null.
        /// </summary>
        [JsonProperty] public readonly bool? IsEmployee, IsDisabled, ConfirmUser;
        /// <summary>
        /// Both hold display text, not raw values: ZoneId is the literal NULL when the user has no
        /// default zone, and QuotaSetting is formatted text.
        /// </summary>
        [JsonProperty] public readonly string ZoneId, QuotaSetting;
        [JsonProperty] public readonly bool? NotifyOnCreate, CanCreateRootFolders, CanUseFileBox, CanManageUsers, CanSeeMySettings, AddToSharedAddressBook, CanAdminSharedAddressBook;

        public SimulatedUserEntry(SfadiUser user)
        {
            // A null user gives an entry of empty strings and null flags instead of throwing, so a
            // null item still yields one entry.
            if (user != null)
            {
                this.PrimaryEmail = user.PrimaryEmail;
                this.LastName = user.LastName;
                this.FirstName = user.FirstName;
                this.CompanyName = user.Company;
                this.AdGuid = user.ADGuid;
                this.UserPrincipalName = user.UPN;
                this.SamAccountName = user.SamAccountName;
                this.IsEmployee = user.IsEmployee;
                this.IsDisabled = user.IsDisabled;
                this.ConfirmUser = user.AutoConfirm;
                this.ZoneId = user.DefaultZoneId ?? "NULL";
                // N0 groups digits with no decimals in the current culture, so a limit of 10240
                // becomes 10,240 MB under an English culture; with no limit the text is NOT SET.
                this.QuotaSetting = user.CustomQuotaLimit.HasValue ? string.Format("{0:N0} MB", user.CustomQuotaLimit.Value) : "NOT SET";
                this.NotifyOnCreate = user.NotifyOnCreate;
                this.CanCreateRootFolders = user.CanCreateRootFolders;
                this.CanUseFileBox = user.CanUseFileBox;
                this.CanManageUsers = user.CanManageUsers;
                this.CanSeeMySettings = user.CanSeeMySettings;
                this.AddToSharedAddressBook = user.AddToSharedAddressBook;
                this.CanAdminSharedAddressBook = user.CanAdminSharedAddressBook;
            }
            else
            {
                this.PrimaryEmail = this.LastName = this.FirstName = this.CompanyName = this.AdGuid = this.UserPrincipalName = this.SamAccountName = string.Empty;
                this.IsEmployee = this.IsDisabled = this.ConfirmUser = this.NotifyOnCreate = this.CanCreateRootFolders = this.CanUseFileBox = this.CanManageUsers = this.CanSeeMySettings = this.AddToSharedAddressBook = this.CanAdminSharedAddressBook = default(bool?);
                // ZoneId is empty here rather than NULL, so WriteJson reports a null user's zone
                // as EMPTY, apart from a user who simply has no zone.
                this.ZoneId = this.QuotaSetting = string.Empty;
            }
        }

        /// <summary>
        /// Serializes this entry alone: WriteJson writes into a JsonTextWriter over a StringWriter,
        /// and the text collected there is returned.
        /// </summary>
        public string ToJson()
        {
            using (var writer = new System.IO.StringWriter())
            {
                JsonWriter jw = new JsonTextWriter(writer);
                this.WriteJson(jw);
                return writer.ToString();
            }
        }

        public void WriteJson(JsonWriter jw)
        {
            // With a null writer the call returns at once and writes nothing.
            if (jw == null) return;
            jw.WriteStartObject();
            jw.WritePropertyName("PrimaryEmail");
            jw.WriteValue(this.PrimaryEmail);
            jw.WritePropertyName("LastName");
            jw.WriteValue(this.LastName);
            jw.WritePropertyName("FirstName");
            jw.WriteValue(this.FirstName);
            jw.WritePropertyName("CompanyName");
            jw.WriteValue(this.CompanyName);
            jw.WritePropertyName("AdGuid");
            jw.WriteValue(this.AdGuid);
            jw.WritePropertyName("UserPrincipalName");
            jw.WriteValue(this.UserPrincipalName);
            jw.WritePropertyName("SamAccountName");
            jw.WriteValue(this.SamAccountName);
            jw.WritePropertyName("IsEmployee");
            // Each nullable flag writes either its value or an explicit null, so every property
            // appears in the output whatever the flag's state.
            if (this.IsEmployee.HasValue) jw.WriteValue(this.IsEmployee.Value); else jw.WriteNull();
            jw.WritePropertyName("IsDisabled");
            if (this.IsDisabled.HasValue) jw.WriteValue(this.IsDisabled.Value); else jw.WriteNull();
            jw.WritePropertyName("ConfirmUser");
            if (this.ConfirmUser.HasValue) jw.WriteValue(this.ConfirmUser.Value); else jw.WriteNull();
            jw.WritePropertyName("ZoneId");
            // There are three cases: null prints NULL (as on a default struct), empty prints
            // EMPTY, and anything else prints unchanged. Because the null test comes first,
            // IsNullOrEmpty only catches the empty string here.
            if (ZoneId == null) jw.WriteValue("NULL");
            else if (string.IsNullOrEmpty(ZoneId)) jw.WriteValue("EMPTY");
            else jw.WriteValue(ZoneId);
            jw.WritePropertyName("QuotaSetting");
            // Written as formatted text, so FromJson gives back text such as 10,240 MB, not a
            // number.
            jw.WriteValue(this.QuotaSetting);
            jw.WritePropertyName("NotifyOnCreate");
            if (this.NotifyOnCreate.HasValue) jw.WriteValue(this.NotifyOnCreate.Value); else jw.WriteNull();
            jw.WritePropertyName("CanCreateRootFolders");
            if (this.CanCreateRootFolders.HasValue) jw.WriteValue(this.CanCreateRootFolders.Value); else jw.WriteNull();
            jw.WritePropertyName("CanUseFileBox");
            if (this.CanUseFileBox.HasValue) jw.WriteValue(this.CanUseFileBox.Value); else jw.WriteNull();
            jw.WritePropertyName("CanManageUsers");
            if (this.CanManageUsers.HasValue) jw.WriteValue(this.CanManageUsers.Value); else jw.WriteNull();
            jw.WritePropertyName("CanSeeMySettings");
            if (this.CanSeeMySettings.HasValue) jw.WriteValue(this.CanSeeMySettings.Value); else jw.WriteNull();
            jw.WritePropertyName("AddToSharedAddressBook");
            if (this.AddToSharedAddressBook.HasValue) jw.WriteValue(this.AddToSharedAddressBook.Value); else jw.WriteNull();
            jw.WritePropertyName("CanAdminSharedAddressBook");
            if (this.CanAdminSharedAddressBook.HasValue) jw.WriteValue(this.CanAdminSharedAddressBook.Value); else jw.WriteNull();
            jw.WriteEndObject();
        }

        /// <summary>
        /// Reads JSON back with Newtonsoft; the [JsonProperty] attributes let it set the readonly
        /// fields by name.
        /// </summary>
        public static SimulatedUserEntry FromJson(string json)
        {
            // ZoneId comes back as the literal text that was written, so an EMPTY marker stays the
            // string EMPTY and does not turn back into an empty string.
            return JsonConvert.DeserializeObject<SimulatedUserEntry>(json);
        }
    }

    /// <summary>
    /// Simulated Group Entry data item.
    /// </summary>
    [Serializable]
    public struct SimulatedGroupEntry : ISimulationEntry
    {
        [JsonProperty] public readonly string Name;
        [JsonProperty] public readonly string[] MemberEmails;

        public SimulatedGroupEntry(SfadiGroup group)
        {
            if (group != null)
            {
                this.Name = group.Name;
                // Members are stored as an array taken when the entry is built.
                this.MemberEmails = group.MemberEmails.ToArray();
            }
            else
            {
                // A null group gives an empty name and a zero-length member array, not null.
                this.Name = string.Empty;
                this.MemberEmails = new string[0];
            }
        }

        public string ToJson()
        {
            using (var writer = new System.IO.StringWriter())
            {
                JsonWriter jw = new JsonTextWriter(writer);
                this.WriteJson(jw);
                return writer.ToString();
            }
        }

        public void WriteJson(JsonWriter jw)
        {
            if (jw != null)
            {
                jw.WriteStartObject();
                jw.WritePropertyName("Name");
                jw.WriteValue(this.Name);
                jw.WritePropertyName("MemberEmails");
                // Members are written as one semicolon-joined string, not a JSON array. FromJson
                // splits it back into the array.
                if (MemberEmails == null) jw.WriteNull();
                else jw.WriteValue(string.Join(";", MemberEmails));
                jw.WriteEndObject();
            }
        }

        public static SimulatedGroupEntry FromJson(string json)
        {
            // The JSON is parsed into a JObject first so the joined member string can be turned
            // back into an array before binding.
            var obj = JObject.Parse(json);
            var members = obj["MemberEmails"];
            // Only a string token is split: a;b;; gives [a, b] because empty pieces are dropped,
            // and an empty string gives an empty array. A JSON null or an existing array is left
            // as it is for binding.
            if (members != null && members.Type == JTokenType.String)
                obj["MemberEmails"] = new JArray(((string)members).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            return obj.ToObject<SimulatedGroupEntry>();
        }
    }

    /// <summary>
    /// Simulated Action Entry data item.
    /// </summary>
    [Serializable]
    public struct SimulatedActionEntry : ISimulationEntry
    {
        [JsonProperty] public readonly string Action, TargetName;

        public SimulatedActionEntry(LorroroSyncAction action)
        {
            if (action != null)
            {
                // Stores the string form of the action's Type and its SafeName; a null action
                // gives two empty strings.
                this.Action = action.Type.ToString();
                this.TargetName = action.SafeName;
            }
            else
            {
                this.Action = this.TargetName = string.Empty;
            }
        }

        public string ToJson()
        {
            using (var writer = new System.IO.StringWriter())
            {
                JsonWriter jw = new JsonTextWriter(writer);
                this.WriteJson(jw);
                return writer.ToString();
            }
        }

        public void WriteJson(JsonWriter jw)
        {
            if (jw != null)
            {
                jw.WriteStartObject();
                jw.WritePropertyName("Action");
                jw.WriteValue(this.Action);
                jw.WritePropertyName("TargetName");
                jw.WriteValue(this.TargetName);
                jw.WriteEndObject();
            }
        }

        public static SimulatedActionEntry FromJson(string json)
        {
            // Binds Action and TargetName by field name, matching what WriteJson writes.
            return JsonConvert.DeserializeObject<SimulatedActionEntry>(json);
        }
    }

    /// <summary>
    /// Extension methods that convert processing context state data into human-readable entries.
    /// </summary>
    public static class SimulationResults
    {
        /// <summary>
        /// Converts the rule processing context to a human-readable summary.
        /// </summary>
        /// <param name="rpc"></param>
        /// <returns></returns>
        public static string ToSimulationJson(this RuleProcessingContextBase rpc)
        {
            // Builds one JSON object with Users, Groups and Actions arrays, each written through
            // the shared WriteJson extension below.
            using (var writer = new System.IO.StringWriter())
            {
                JsonWriter jw = new JsonTextWriter(writer);
                jw.WriteStartObject();
                jw.WritePropertyName("Users");
                // Only the dictionary values are used and the keys are dropped. Cast boxes each
                // struct as ISimulationEntry so that one array writer handles all three kinds.
                rpc.DesiredUsers.Select(kvp => new SimulatedUserEntry(kvp.Value)).Cast<ISimulationEntry>().WriteJson(jw);
                jw.WritePropertyName("Groups");
                rpc.DesiredGroups.Select(g => new SimulatedGroupEntry(g)).Cast<ISimulationEntry>().WriteJson(jw);
                jw.WritePropertyName("Actions");
                rpc.Actions.Select(a => new SimulatedActionEntry(a)).Cast<ISimulationEntry>().WriteJson(jw);
                jw.WriteEndObject();
                return writer.ToString();
            }
        }

        /// <summary>
        /// Writes the entries as a JSON array, with a newline after the opening bracket and after
        /// each entry so every entry sits on its own line. An empty sequence gives brackets around
        /// a single newline, and a null writer writes nothing.
        /// </summary>
        public static void WriteJson(this IEnumerable<ISimulationEntry> results, JsonWriter jw)
        {
            if (jw != null)
            {
                jw.WriteStartArray();
                jw.WriteWhitespace(System.Environment.NewLine);
                foreach (var e in results)
                {
                    // Dispatches through the interface, so each entry writes its own object
                    // format.
                    e.WriteJson(jw);
                    jw.WriteWhitespace(System.Environment.NewLine);
                }
                jw.WriteEndArray();
            }
        }
    }
}
