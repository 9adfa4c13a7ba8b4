/*
 * Writes an ExceptionDto as one JSON object with five string properties: Message, MessageTrace,
 * Method, Source and StackTrace, with each null property replaced by an empty string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;

namespace MeldaRix.Lorroro
{
    public static class JsonWriters
    {
        public static void Write(this JsonWriter jw, ExceptionDto dto)
        {
            if (jw == null) { throw new ArgumentNullException("jw"); }

            // A null writer throws, but a null DTO writes nothing at all, not even a JSON null.
            if (dto != null)
            {
                jw.WriteStartObject();

                jw.WritePropertyName(@"Message");
                jw.WriteValue(dto.Message ?? string.Empty);

                jw.WritePropertyName(@"MessageTrace");
                jw.WriteValue(dto.MessageTrace ?? string.Empty);

                jw.WritePropertyName(@"Method");
                jw.WriteValue(dto.Method ?? string.Empty);

                jw.WritePropertyName(@"Source");
                jw.WriteValue(dto.Source ?? string.Empty);

                jw.WritePropertyName(@"StackTrace");
                jw.WriteValue(dto.StackTrace ?? string.Empty);

                jw.WriteEndObject();
            }
        }
    }
}
