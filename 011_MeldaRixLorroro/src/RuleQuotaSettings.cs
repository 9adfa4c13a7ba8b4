/*
 * Quota setting for a rule, compared by value: two instances are equal when both limits are null
 * or both hold the same number, and the hash agrees with that.
 */
using System;

namespace MeldaRix.Lorroro
{
    [Serializable]
    public class RuleQuotaSettings
    {
        /// <summary>
        /// The quota limit. A null value means the rule applies Custom Quotas with a default quota limit.
        /// </summary>
        public int? Limit { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as RuleQuotaSettings;
            if (other is null) { return false; }
            if (Limit.HasValue != other.Limit.HasValue) { return false; }
            if (Limit.HasValue)
            {
                if (!other.Limit.HasValue) { return false; }
                if (Limit.Value != other.Limit.Value) { return false; }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // A null limit hashes to 0, which fits every null-limit instance comparing equal.
            if (!Limit.HasValue) { return 0; }
            return Limit.Value.GetHashCode();
        }

        public override string ToString()
        {
            // Example: Limit 1500 gives "Custom Quota Limit:  1,500 GB" under an English culture,
            // and null gives "Default Quota".
            return Limit == null ? "Default Quota" : string.Format("Custom Quota Limit:  {0:N0} GB", Limit.Value);
        }


        public void WriteJson(Newtonsoft.Json.JsonWriter jw)
        {
            if (jw is null) { return; }
            // Emits one object, for example {"Limit":25}, or {"Limit":null} when no limit is set.
            jw.WriteStartObject();
            jw.WritePropertyName("Limit"); jw.WriteValue(Limit);
            jw.WriteEndObject();
        }

    }
}
