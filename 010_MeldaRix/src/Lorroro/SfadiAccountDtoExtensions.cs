/*
 * Turns a BSON byte array into a SfadiAccountDto using Json.NET's BSON reader.
 */
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace MeldaRix.Lorroro
{
    public static class SfadiAccountDtoExtensions
    {
        public static SfadiAccountDto ToAccountDto(this byte[] bson)
        {
            if (bson == null)
            {
                return null;
            }
            // Null and zero-length input both give null rather than a reader error.
            if (bson.Length < 1)
            {
                return null;
            }
            using (var ms = new MemoryStream(bson))
            {
                // With ReadRootValueAsArray off, the root is read as a BSON object, matching the
                // single DTO being deserialized.
                var reader = new BsonReader(ms) { ReadRootValueAsArray = false };
                return new JsonSerializer().Deserialize<SfadiAccountDto>(reader);
            }
        }
    }
}
