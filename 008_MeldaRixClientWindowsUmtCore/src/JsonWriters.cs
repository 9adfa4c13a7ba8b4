/*
 * Turns an ExceptionDto into a flat JSON object of five string properties by extending JsonWriter;
 * the caller owns the writer and its position in any enclosing document.
 */
using System;
using Newtonsoft.Json;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// JsonWriters helper.
    /// </summary>
    public static class JsonWriters
    {
        /// <summary>
        /// </summary>
        /// <param name="jw"></param>
        /// <param name="dto"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void Write(this JsonWriter jw, ExceptionDto dto)
        {
            if (jw == null)
            {
                throw new ArgumentNullException("jw");
            }

            // A null dto writes nothing at all, not even a JSON null, so the caller's output
            // simply has no value at this point.
            if (dto == null)
            {
                return;
            }

            jw.WriteStartObject();
            jw.WritePropertyName("Message");
            // Each field is coalesced to the empty string, so a reader always finds a string and
            // never a JSON null.
            jw.WriteValue(dto.Message ?? string.Empty);
            jw.WritePropertyName("MessageTrace");
            jw.WriteValue(dto.MessageTrace ?? string.Empty);
            jw.WritePropertyName("Method");
            jw.WriteValue(dto.Method ?? string.Empty);
            jw.WritePropertyName("Source");
            jw.WriteValue(dto.Source ?? string.Empty);
            jw.WritePropertyName("StackTrace");
            jw.WriteValue(dto.StackTrace ?? string.Empty);
            jw.WriteEndObject();
        }
    }
}
