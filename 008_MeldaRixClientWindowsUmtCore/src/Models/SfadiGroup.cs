/*
 * A serializable Active Directory group model whose identity is its GroupId compared without
 * regard to case. When either side has no GroupId, equality falls back to reference identity. The
 * hash matches that rule, with 0 for a missing GroupId. The member lists are created empty, so
 * they are never null.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Models
{
	using System;
	using System.Collections.Generic;
	using MeldaRix.Client.Windows.Umt.Core.Interfaces;

	[Serializable]
	public class SfadiGroup : MeldaRixBaseObject, IMeldaRixActiveDirectoryGroup
	{
		/// <summary>
		/// Falls back from Name to GroupId to an empty string, so it is never null.
		/// </summary>
		public override string SafeDescription => $"{Name ?? GroupId ?? string.Empty}";

		public string GroupId { get; set; }

		public string ADGuid { get; set; }

		public string Name { get; set; }

		public List<string> MeldaRixMemberIds { get; } = new List<string>();

		public List<string> MemberEmails { get; } = new List<string>();

		public List<string> ADMemberIds { get; } = new List<string>();

		public string SourceObjectDescription { get; set; }

		public string SourceRuleDescription { get; set; }

		public bool Equals(IMeldaRixActiveDirectoryGroup other)
		{
			if (other == null || GroupId == null || other.GroupId == null)
			{
				// Without two GroupIds, only the same instance counts as equal; a null other gives
				// false.
				return ReferenceEquals(this, other);
			}

			return GroupId.Equals(other.GroupId, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			// Any object that is not an IMeldaRixActiveDirectoryGroup becomes null and so compares
			// unequal.
			return Equals(obj as IMeldaRixActiveDirectoryGroup);
		}

		public override int GetHashCode()
		{
			return GroupId == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(GroupId);
		}

		public override string ToString()
		{
			// May return null when Name is unset; SafeDescription gives the non-null form.
			return Name;
		}
	}
}
