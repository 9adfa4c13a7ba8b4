/*
 * Turns a UmtConfig into JSON text by hand with a Newtonsoft JsonWriter, and reads it back with
 * JsonConvert, which maps JSON properties to UmtConfig properties by name. Each domain is written
 * by a separate Write overload that takes a single domain.
 */
using System.IO;
using Newtonsoft.Json;

namespace MeldaRix.Client.Windows.Umt.Core
{
    public static class UmtConfigExtensions
    {
        public static void Write(this JsonWriter jw, UmtConfig cfg)
        {
            if (jw == null) return;
            if (cfg == null)
            {
                jw.WriteNull();
                return;
            }

            jw.WriteStartObject();
            jw.WritePropertyName("AllowDisables"); jw.WriteValue(cfg.AllowDisables);
            jw.WritePropertyName("ContinueAfterProcessingFailure"); jw.WriteValue(cfg.ContinueAfterProcessingFailure);
            jw.WritePropertyName("PerformContainsSearch"); jw.WriteValue(cfg.PerformContainsSearch);
            // Domains is always written as an array, empty when the config has none, so the JSON
            // never holds null here.
            jw.WritePropertyName("Domains"); jw.WriteStartArray();
            if (cfg.Domains != null)
                foreach (var dom in cfg.Domains)
                    jw.Write(dom);
            jw.WriteEndArray();
            jw.WriteEndObject();
        }

        public static string ToJson(this UmtConfig cfg)
        {
            // A null config gives an empty string rather than the JSON literal null.
            if (cfg == null) return string.Empty;
            using (var stringWriter = new StringWriter())
            {
                new JsonTextWriter(stringWriter).Write(cfg);
                return stringWriter.ToString();
            }

        }

        public static UmtConfig FromJson(this string json)
        {
            return JsonConvert.DeserializeObject<UmtConfig>(json);
        }
    }
}
