/*
 * Flat serializable form of a rule that job files store. The extension methods classify a dto by
 * RuleType and write it as one JSON or BSON object with a fixed property order. The JsonWriter and
 * BsonWriter overloads have identical bodies. Null strings are written as empty strings, and null
 * optional parts are written as nulls.
 */
namespace MeldaRix.Lorroro
{
	#region   "   USINGS   "

	using System;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Bson;

	#endregion

	[Serializable]
	public class RuleDto
	{
		#region   "   PROPS   "

		public string RuleID { get; set; }

		/// <summary>
		/// Set to "grouprule" by GroupRule and to "userrule" by UsersRule.
		/// </summary>
		public string RuleType { get; set; }

		public string Name { get; set; }

		public string AccountId { get; set; }

		public string SourceObjectId { get; set; }

		/// <summary>
		/// Set to "group" by GroupRule; UsersRule sets "group" or "ou".
		/// </summary>
		public string SourceObjectType { get; set; }

		public bool IsActive { get; set; }

		public bool HasBeenScheduled { get; set; }

		public bool CanCreate { get; set; }

		public bool CanUpdate { get; set; }

		public MeldaRixUserOptions UserOptions { get; set; }

		/// <summary>
		/// Nullable, so a missing value can be stored as null; GroupRule never sets it.
		/// </summary>
		public bool? CanChangeQuota { get; set; }

		public RuleQuotaSettings QuotaSettings { get; set; }

		#endregion
	}



	public static class RuleDtoExtensions
	{
		public static bool IsUsersRule(this RuleDto dto)
		{
			// The comparison ignores case, so "UserRule" also matches. A non-null dto must have a
			// non-null RuleType, or Equals throws. Dtos written by Write always have at least "".
			return dto != null && dto.RuleType.Equals("userrule", StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsGroupRule(this RuleDto dto)
		{
			return dto != null && dto.RuleType.Equals("grouprule", StringComparison.OrdinalIgnoreCase);
		}

		#region   "   SERIALIZATION   "

		/// <summary>
		/// A null rule throws even when the writer is null, while a null writer makes the call do
		/// nothing.
		/// </summary>
		public static void Write(this JsonWriter jw, RuleDto rule)
		{
			if (rule == null)
			{
				throw new ArgumentNullException(nameof(rule));
			}
			if (jw != null)
			{
				jw.WriteStartObject();
				jw.WritePropertyName("RuleID");
				// Null strings become "". For example, GroupRule.ToDto gives a null SourceObjectId
				// when there is no source object, and that value reads back as "".
				jw.WriteValue(rule.RuleID ?? string.Empty);
				jw.WritePropertyName("RuleType");
				jw.WriteValue(rule.RuleType ?? string.Empty);
				jw.WritePropertyName("Name");
				jw.WriteValue(rule.Name ?? string.Empty);
				jw.WritePropertyName("AccountId");
				jw.WriteValue(rule.AccountId ?? string.Empty);
				jw.WritePropertyName("SourceObjectId");
				jw.WriteValue(rule.SourceObjectId ?? string.Empty);
				jw.WritePropertyName("SourceObjectType");
				jw.WriteValue(rule.SourceObjectType ?? string.Empty);
				jw.WritePropertyName("IsActive");
				jw.WriteValue(rule.IsActive);
				jw.WritePropertyName("HasBeenScheduled");
				jw.WriteValue(rule.HasBeenScheduled);
				jw.WritePropertyName("CanCreate");
				jw.WriteValue(rule.CanCreate);
				jw.WritePropertyName("CanUpdate");
				jw.WriteValue(rule.CanUpdate);
				jw.WritePropertyName("UserOptions");
				if (rule.UserOptions != null)
				{
					jw.Write(rule.UserOptions);
				}
				else
				{
					jw.WriteNull();
				}
				jw.WritePropertyName("CanChangeQuota");
				if (rule.CanChangeQuota.HasValue)
				{
					// Only reached when a value is present, so the stored token is a plain
					// boolean.
					jw.WriteValue(rule.CanChangeQuota);
				}
				else
				{
					jw.WriteNull();
				}
				jw.WritePropertyName("QuotaSettings");
				if (rule.QuotaSettings != null)
				{
					// QuotaSettings writes its own JSON through WriteJson on the same writer.
					rule.QuotaSettings.WriteJson(jw);
				}
				else
				{
					jw.WriteNull();
				}
				jw.WriteEndObject();
			}
		}

		/// <summary>
		/// BsonWriter derives from JsonWriter, so this overload wins wherever the argument is typed
		/// as BsonWriter, as in LorroroSyncJobDto.Save. Keep its body in step with the JsonWriter
		/// version.
		/// </summary>
		public static void Write(this BsonWriter bw, RuleDto rule)
		{
			if (rule == null)
			{
				throw new ArgumentNullException(nameof(rule));
			}
			if (bw != null)
			{
				bw.WriteStartObject();
				bw.WritePropertyName("RuleID");
				bw.WriteValue(rule.RuleID ?? string.Empty);
				bw.WritePropertyName("RuleType");
				bw.WriteValue(rule.RuleType ?? string.Empty);
				bw.WritePropertyName("Name");
				bw.WriteValue(rule.Name ?? string.Empty);
				bw.WritePropertyName("AccountId");
				bw.WriteValue(rule.AccountId ?? string.Empty);
				bw.WritePropertyName("SourceObjectId");
				bw.WriteValue(rule.SourceObjectId ?? string.Empty);
				bw.WritePropertyName("SourceObjectType");
				bw.WriteValue(rule.SourceObjectType ?? string.Empty);
				bw.WritePropertyName("IsActive");
				bw.WriteValue(rule.IsActive);
				bw.WritePropertyName("HasBeenScheduled");
				bw.WriteValue(rule.HasBeenScheduled);
				bw.WritePropertyName("CanCreate");
				bw.WriteValue(rule.CanCreate);
				bw.WritePropertyName("CanUpdate");
				bw.WriteValue(rule.CanUpdate);
				bw.WritePropertyName("UserOptions");
				if (rule.UserOptions != null)
				{
					bw.Write(rule.UserOptions);
				}
				else
				{
					bw.WriteNull();
				}
				bw.WritePropertyName("CanChangeQuota");
				if (rule.CanChangeQuota.HasValue)
				{
					bw.WriteValue(rule.CanChangeQuota);
				}
				else
				{
					bw.WriteNull();
				}
				bw.WritePropertyName("QuotaSettings");
				if (rule.QuotaSettings != null)
				{
					rule.QuotaSettings.WriteJson(bw);
				}
				else
				{
					bw.WriteNull();
				}
				bw.WriteEndObject();
			}
		}

		#endregion
	}
}
