/*
 * Classifies rule DTOs by their RuleType text and serializes them to JSON or BSON, nesting the
 * user options through MeldaRixUserOptionsExtensions. The two Write overloads emit the same
 * property sequence. Null string fields are written as empty strings, while ProcessingOrder and
 * UserOptions keep an explicit null. A null rule throws before the writer is checked, so it throws
 * even with a null writer. A null writer with a valid rule is a silent no-op.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using MeldaRix.Client.Windows.Umt.Core.Rules;

namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    public static class RuleDtoExtensions
    {
        /// <summary>
        /// The match is case-insensitive and whole-string, so "UserRule" and "userrule" both count.
        /// A null dto gives false, not an error.
        /// </summary>
        public static bool IsUsersRule(this RuleDto dto)
        {
            return dto != null && dto.RuleType.Equals("userrule", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same case-insensitive whole-string test against "grouprule". A null dto gives false.
        /// </summary>
        public static bool IsGroupRule(this RuleDto dto)
        {
            return dto != null && dto.RuleType.Equals("grouprule", StringComparison.OrdinalIgnoreCase);
        }

        public static void Write(this JsonWriter jw, RuleDto rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule", "[NullGuardEx] rule is null.");
            }

            if (jw == null) return;

            jw.WriteStartObject();
            jw.WritePropertyName("RuleID");
            jw.WriteValue(rule.RuleID ?? string.Empty);
            jw.WritePropertyName("RuleType");
            jw.WriteValue(rule.RuleType ?? string.Empty);
            jw.WritePropertyName("ProcessingOrder");
            // ProcessingOrder is nullable. An absent value is written as null rather than a
            // number, so an unset order stays distinct from 0.
            if (rule.ProcessingOrder.HasValue)
            {
                jw.WriteValue(rule.ProcessingOrder.Value);
            }
            else
            {
                jw.WriteNull();
            }

            jw.WritePropertyName("Name");
            jw.WriteValue(rule.Name ?? string.Empty);
            jw.WritePropertyName("AccountId");
            jw.WriteValue(rule.AccountId ?? string.Empty);
            jw.WritePropertyName("SourceObjectId");
            jw.WriteValue(rule.SourceObjectId ?? string.Empty);
            jw.WritePropertyName("SourceObjectType");
            jw.WriteValue(rule.SourceObjectType ?? string.Empty);
            jw.WritePropertyName("CanCreate");
            jw.WriteValue(rule.CanCreate);
            jw.WritePropertyName("CanUpdate");
            jw.WriteValue(rule.CanUpdate);
            jw.WritePropertyName("IsActive");
            jw.WriteValue(rule.IsActive);
            jw.WritePropertyName("HasBeenScheduled");
            jw.WriteValue(rule.HasBeenScheduled);
            jw.WritePropertyName("UserOptions");
            // This resolves to the JsonWriter overload for user options, which writes them as a
            // nested object.
            if (rule.UserOptions == null) jw.WriteNull();
            else jw.Write(rule.UserOptions);
            jw.WriteEndObject();
        }

        public static void Write(this BsonWriter bw, RuleDto rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule", "[NullGuardEx] rule is null.");
            }

            if (bw == null) return;

            bw.WriteStartObject();
            bw.WritePropertyName("RuleID");
            bw.WriteValue(rule.RuleID ?? string.Empty);
            bw.WritePropertyName("RuleType");
            bw.WriteValue(rule.RuleType ?? string.Empty);
            bw.WritePropertyName("ProcessingOrder");
            if (rule.ProcessingOrder.HasValue)
            {
                bw.WriteValue(rule.ProcessingOrder.Value);
            }
            else
            {
                bw.WriteNull();
            }

            bw.WritePropertyName("Name");
            bw.WriteValue(rule.Name ?? string.Empty);
            bw.WritePropertyName("AccountId");
            bw.WriteValue(rule.AccountId ?? string.Empty);
            bw.WritePropertyName("SourceObjectId");
            bw.WriteValue(rule.SourceObjectId ?? string.Empty);
            bw.WritePropertyName("SourceObjectType");
            bw.WriteValue(rule.SourceObjectType ?? string.Empty);
            bw.WritePropertyName("CanCreate");
            bw.WriteValue(rule.CanCreate);
            bw.WritePropertyName("CanUpdate");
            bw.WriteValue(rule.CanUpdate);
            bw.WritePropertyName("IsActive");
            bw.WriteValue(rule.IsActive);
            bw.WritePropertyName("HasBeenScheduled");
            bw.WriteValue(rule.HasBeenScheduled);
            bw.WritePropertyName("UserOptions");
            // The null check matters here: the BsonWriter overload for user options throws on null
            // instead of writing null.
            if (rule.UserOptions == null) bw.WriteNull();
            else bw.Write(rule.UserOptions);
            bw.WriteEndObject();
        }
    }
}
