/*
 * Records one simulated user-management action as two strings, its description and its target
 * name, and converts it to and from JSON. ToJson writes through WriteJson into a string, and
 * FromJson hands the text to JsonConvert to fill the two JsonProperty-marked fields.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;

namespace MeldaRix.Client.Windows.Umt.Core
{
    [Serializable]
    public struct SimulatedActionEntry : ISimulationEntry
    {
        [JsonProperty]
        public readonly string Action;

        [JsonProperty]
        public readonly string TargetName;

        public SimulatedActionEntry(IUserManagementAction action)
        {
            // A null action yields empty strings, so the entry always holds two non-null values.
            if (action != null)
            {
                this.Action = action.SafeDescription;
                this.TargetName = action.SafeName;
            }
            else
            {
                this.Action = string.Empty;
                this.TargetName = string.Empty;
            }
        }
        #region ISimulationEntry Members

        public string ToJson()
        {
            using (var sw = new StringWriter())
            {
                JsonWriter jsw = new JsonTextWriter(sw);
                // The writer sends its output into the StringWriter, whose text is returned as the
                // JSON.
                this.WriteJson(jsw);
                return sw.ToString();
            }
        }

        public void WriteJson(JsonWriter jw)
        {
            if (jw == null)
            {
                // A null writer means nothing is written and no exception is raised.
                return;
            }

            jw.WriteStartObject();
            jw.WritePropertyName("Action");
            jw.WriteValue(this.Action);
            jw.WritePropertyName("TargetName");
            jw.WriteValue(this.TargetName);
            jw.WriteEndObject();
        }

        public static SimulatedActionEntry FromJson(string json)
        {
            return JsonConvert.DeserializeObject<SimulatedActionEntry>(json);
        }

        #endregion
    }
}
