/*
 * Holds one serializable user record: directory link data, a policy per category and a
 * case-insensitive set of email addresses. Identity rests on UserId compared ordinally ignoring
 * case, and Equals and GetHashCode agree on that rule.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Models
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using MeldaRix.Api.Client.Models;
	using MeldaRix.Client.Windows.Umt.Core.Interfaces;
	using StringComparison = System.StringComparison;

	#endregion

	[Serializable]
	public class SfadiUser : MeldaRixBaseObject, IMeldaRixActiveDirectoryUser
	{
		public Dictionary<PolicyCategory, UserPolicy> Policies { get; } = new Dictionary<PolicyCategory, UserPolicy>();

		public SfadiUser(IEnumerable<string> emails)
		{
			EmailAddressList = new HashSet<string>(emails, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Falls back from PrimaryEmail to UserId to empty, so it is never null.
		/// </summary>
		public override string SafeDescription => $"{PrimaryEmail ?? UserId ?? string.Empty}";

		public string UserId { get; set; }

		public string LastName { get; set; }

		public string FirstName { get; set; }

		public string ADGuid { get; set; }

		public string Company { get; set; }

		public bool? NotifyOnCreate { get; set; }

		public bool? AddToSharedAddressBook { get; set; }

		public bool? IsDisabled { get; set; }

		public bool IsEmployee { get; set; }

		public bool IsMasterAdmin { get; set; }

		public string PrimaryEmail { get; set; }

		public HashSet<string> EmailAddressList { get; set; }

		/// <summary>
		/// A whitespace-only ADGuid counts as having no link.
		/// </summary>
		public bool HasSfadiLink => !string.IsNullOrWhiteSpace(ADGuid);

		public bool CanCreate { get; set; }

		public bool CanUpdate { get; set; }

		public string SourceObjectDescription { get; set; }

		public string SourceRuleDescription { get; set; }

		public bool Equals(IMeldaRixActiveDirectoryUser other)
		{
			if (other == null)
			{
				return false;
			}

			// Without a UserId a record matches only itself.
			if (UserId == null || other.UserId == null)
			{
				return ReferenceEquals(this, other);
			}

			// Use ordinal ignore because case is not significant and speed is more important here.
			return UserId.Equals(other.UserId, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			// Other interface implementations passed as object never match.
			return obj is SfadiUser && Equals(obj as SfadiUser);
		}

		public override int GetHashCode()
		{
			// Uses the same comparer as Equals, so ids differing only in case hash alike.
			return UserId == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(UserId);
		}

		public override string ToString()
		{
			// Null names render as empty, e.g. ", John".
			return $"{LastName}, {FirstName}";
		}
	}
}
