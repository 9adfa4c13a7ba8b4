/*
 * Holds two data shapes for API results. GroupEditResponse is built from a loosely typed key/value
 * result, with each field null when its key is absent. GlobalLinkResetModeStatus is serialized to
 * JSON to become the body of the reset-mode update call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using MeldaRix;

namespace MeldaRix.Lorroro
{
	public class GroupEditResponse
	{
		public string ID { get; set; }

		public string Name { get; set; }

		public string AccountID { get; set; }

		public string OwnerID { get; set; }

		public bool? IsShared { get; set; }

		public int? Invalid { get; set; }

		public int? PreExisting { get; set; }

        public int? Added { get; set; }
        
        public int? Removed { get; set; }
		
		/// <summary>
		/// Invalid 2 with PreExisting absent gives 2 &gt; 0, so true. Added and Removed are not
		/// counted.
		/// </summary>
		public bool HasFailures { get { return Invalid.GetValueOrDefault() + PreExisting.GetValueOrDefault() > 0; } }

		/// <summary>
		/// Null or empty input gives null. Keys are matched with the dictionary's own comparer, and
		/// Convert throws if a present value can't be converted, e.g. a non-numeric string for a
		/// count.
		/// </summary>
		public static GroupEditResponse FromCR(Dictionary<string, object> cr)
		{
			if (cr == null || cr.Count < 1)
			{
				return null;
			}

			object result;

			return new GroupEditResponse()
			{
				ID = cr.TryGetValue(ApiConstants.IdKey, out result) ? Convert.ToString(result) : null,

				Name = cr.TryGetValue(ApiConstants.NameParam, out result) ? Convert.ToString(result) : null,

				AccountID = cr.TryGetValue(ApiConstants.AccountIdKey, out result) ? Convert.ToString(result) : null,

				OwnerID = cr.TryGetValue(ApiConstants.OwnerIdKey, out result) ? Convert.ToString(result) : null,

				IsShared = cr.TryGetValue(ApiConstants.IsSharedGroupKey, out result)
					? Convert.ToBoolean(result)
					: (bool?)null,

				Invalid = cr.TryGetValue(ApiConstants.InvalidContactsKey, out result)
					? Convert.ToInt32(result)
					: (int?)null,

				PreExisting = cr.TryGetValue(ApiConstants.PreExistingContactsKey, out result)
					? Convert.ToInt32(result)
					: (int?)null,

				Added = cr.TryGetValue(ApiConstants.AddedContactsKey, out result)
					? Convert.ToInt32(result)
					: (int?)null,

				Removed = cr.TryGetValue(ApiConstants.RemovedContactsKey, out result)
					? Convert.ToInt32(result)
					: (int?)null
			};
		}
	}

	[Serializable]
	public class GlobalLinkResetModeStatus
	{
		public bool IsEnabled { get; set; }

		public string UpdatedFromMachineName { get; set; }

		public DateTime UpdatedDate { get; set; }

		public string ToJson()
		{
			using (StringWriter writer = new StringWriter())
			{
				// Uses default Json.NET settings, so property names are written exactly as
				// declared.
				JsonSerializer.Create().Serialize(writer, this);
				return writer.ToString();
			}
		}
	}
}
