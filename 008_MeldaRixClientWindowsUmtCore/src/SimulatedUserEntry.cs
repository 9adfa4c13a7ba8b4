/*
 * Takes a fixed snapshot of an Active Directory user's profile fields for simulation output. The
 * snapshot can be written to JSON by hand, and FromJson reads it back through JsonConvert, using
 * the same property names as the fields.
 */
namespace MeldaRix.Client.Windows.Umt.Core
{
	using System;
	using System.IO;

	using Interfaces;

	using Newtonsoft.Json;

	[Serializable]
	public struct SimulatedUserEntry : ISimulationEntry
	{
		[JsonProperty] public readonly string PrimaryEmail;
		[JsonProperty] public readonly string LastName;
		[JsonProperty] public readonly string FirstName;
		[JsonProperty] public readonly string CompanyName;
		[JsonProperty] public readonly string AdGuid;
		[JsonProperty] public readonly bool? IsEmployee;
		[JsonProperty] public readonly bool? IsDisabled;
		[JsonProperty] public readonly bool? NotifyOnCreate;

		public SimulatedUserEntry(IMeldaRixActiveDirectoryUser user)
		{
			// A null user still yields a usable entry: every string field is empty and the three
			// flags are null.
			if (user != null)
			{
				PrimaryEmail = user.PrimaryEmail;
				LastName = user.LastName;
				FirstName = user.FirstName;
				CompanyName = user.Company;
				AdGuid = user.ADGuid;
				IsEmployee = user.IsEmployee;
				IsDisabled = user.IsDisabled;
				NotifyOnCreate = user.NotifyOnCreate;
			}
			else
			{
				PrimaryEmail = string.Empty;
				LastName = string.Empty;
				FirstName = string.Empty;
				CompanyName = string.Empty;
				AdGuid = string.Empty;

				IsEmployee = default(bool?);
				IsDisabled = default(bool?);
				NotifyOnCreate = default(bool?);
			}
		}

		public string ToJson()
		{
			using (var stringWriter = new StringWriter())
			{
				JsonWriter jsonWriter = new JsonTextWriter(stringWriter);
				this.WriteJson(jsonWriter);
				return stringWriter.ToString();
			}
		}

		public void WriteJson(JsonWriter jw)
		{
			// A null writer writes nothing. ToJson always passes a fresh writer, so this only
			// matters to outside callers.
			if (jw == null)
			{
				return;
			}
			jw.WriteStartObject();

			jw.WritePropertyName("PrimaryEmail");
			// String fields are written as they are, so a field that was null on the source user
			// becomes a JSON null.
			jw.WriteValue(this.PrimaryEmail);

			jw.WritePropertyName("LastName");
			jw.WriteValue(this.LastName);

			jw.WritePropertyName("FirstName");
			jw.WriteValue(this.FirstName);

			jw.WritePropertyName("CompanyName");
			jw.WriteValue(this.CompanyName);

			jw.WritePropertyName("AdGuid");
			jw.WriteValue(this.AdGuid);

			// Each nullable flag with no value is written as JSON null rather than false, so
			// "unknown" stays distinct from "no" when the entry is read back.
			jw.WritePropertyName("IsEmployee");
			if (this.IsEmployee.HasValue)
			{
				jw.WriteValue(this.IsEmployee.Value);
			}
			else
			{
				jw.WriteNull();
			}

			jw.WritePropertyName("IsDisabled");
			if (this.IsDisabled.HasValue)
			{
				jw.WriteValue(this.IsDisabled.Value);
			}
			else
			{
				jw.WriteNull();
			}

			jw.WritePropertyName("NotifyOnCreate");
			if (this.NotifyOnCreate.HasValue)
			{
				jw.WriteValue(this.NotifyOnCreate.Value);
			}
			else
			{
				jw.WriteNull();
			}

			jw.WriteEndObject();
		}

		public static SimulatedUserEntry FromJson(string json)
		{
			// The property names written by WriteJson match the field names, so JSON produced by
			// ToJson maps back onto the same fields.
			return JsonConvert.DeserializeObject<SimulatedUserEntry>(json);
		}
	}
}
