/*
 * Records a group's name and member emails for a simulation and converts it to and from JSON.
 * WriteJson joins the emails with ";" into one string, and FromJson reads either that string or a
 * JSON array back into an array, using the private constructor to keep whatever was parsed.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;

namespace MeldaRix.Client.Windows.Umt.Core
{
    [Serializable]
    public struct SimulatedGroupEntry : ISimulationEntry
    {
        public readonly string Name;

        public readonly string[] MemberEmails;

        public SimulatedGroupEntry(IMeldaRixActiveDirectoryGroup group)
        {
            if (group != null)
            {
                this.Name = group.Name;
                this.MemberEmails = group.MemberEmails.ToArray();
            }
            else
            {
                this.Name = string.Empty;
                this.MemberEmails = new string[0];
            }
        }

        /// <summary>
        /// Used by FromJson so a parsed null name or null member list is kept as it is.
        /// </summary>
        private SimulatedGroupEntry(string name, string[] memberEmails)
        {
            this.Name = name;
            this.MemberEmails = memberEmails;
        }

        #region ISimulationEntry Members

        public string ToJson()
        {
            using (var sw = new StringWriter())
            {
                JsonWriter jsw = new JsonTextWriter(sw);
                this.WriteJson(jsw);
                return sw.ToString();
            }
        }

        public void WriteJson(JsonWriter jw)
        {
            if (jw == null)
            {
                return;
            }

            jw.WriteStartObject();
            jw.WritePropertyName("Name");
            jw.WriteValue(this.Name);
            jw.WritePropertyName("MemberEmails");
            // A null member list is written as JSON null, which FromJson reads back as null rather
            // than an empty array.
            if (this.MemberEmails == null)
            {
                jw.WriteNull();
            }
            else
            {
                // ["a@x", "b@x"] becomes "a@x;b@x", and an empty array becomes "".
                jw.WriteValue(String.Join(";", this.MemberEmails));
            }

            jw.WriteEndObject();
        }

        public static SimulatedGroupEntry FromJson(string json)
        {
            // Reads back MemberEmails either as the ";"-joined string written by WriteJson or as a
            // JSON array.
            JObject obj = JObject.Parse(json);
            JToken nameToken = obj["Name"];
            // A missing or null Name property gives a null name, not an empty string.
            string name = (nameToken == null || nameToken.Type == JTokenType.Null) ? null : (string)nameToken;
            JToken membersToken = obj["MemberEmails"];
            string[] members = null;
            // An array in the input is read directly, without splitting.
            if (membersToken != null && membersToken.Type == JTokenType.Array)
            {
                members = membersToken.ToObject<string[]>();
            }
            else if (membersToken != null && membersToken.Type != JTokenType.Null)
            {
                string joined = (string)membersToken;
                // An empty string gives zero members instead of one empty email; "a@x;b@x" splits
                // into two.
                members = joined.Length == 0 ? new string[0] : joined.Split(';');
            }

            return new SimulatedGroupEntry(name, members);
        }

        #endregion
    }
}
