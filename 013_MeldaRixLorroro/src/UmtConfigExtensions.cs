/*
 * Writes a UmtConfig to JSON by hand, one property at a time, and reads it back through Json.NET
 * deserialization of the same property names.
 */
using System.IO;
using Newtonsoft.Json;

namespace MeldaRix.Lorroro
{
    public static class UmtConfigExtensions
    {
        public static void Write(this JsonWriter jw, UmtConfig cfg)
        {
            if (jw == null) return;

            // A null config is written as JSON null, while ToJson returns an empty string for
            // null.
            if (cfg == null)
            {
                jw.WriteNull();
                return;
            }

            jw.WriteStartObject();

            jw.WritePropertyName("AllowDisables"); jw.WriteValue(cfg.AllowDisables);
            jw.WritePropertyName("ContinueAfterProcessingFailure"); jw.WriteValue(cfg.ContinueAfterProcessingFailure);
            jw.WritePropertyName("PerformContainsSearch"); jw.WriteValue(cfg.PerformContainsSearch);
            // Domains is always written as an array, empty when the property is null, so readers
            // see [] rather than null.
            jw.WritePropertyName("Domains"); jw.WriteStartArray();
            if (cfg.Domains != null)
            {
                foreach (DomainConfig dom in cfg.Domains)
                {
                    jw.Write(dom);
                }
            }
            jw.WriteEndArray();

            jw.WriteEndObject();
        }

        public static string ToJson(this UmtConfig cfg)
        {
            if (cfg == null) return string.Empty;

            using (var sw = new StringWriter())
            {
                new JsonTextWriter(sw).Write(cfg);
                return sw.ToString();
            }
        }

        public static UmtConfig FromJson(this string json)
        {
            // Uses Json.NET's default mapping by property name.
            return JsonConvert.DeserializeObject<UmtConfig>(json);
        }
    }
}
