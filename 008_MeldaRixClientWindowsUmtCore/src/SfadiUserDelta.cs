namespace MeldaRix.Client.Windows.Umt.Core
{
	using System;
	using System.Linq;

	using NullGuardEx;

	using Api.Client.Models;

	using Extensions;

	using Interfaces;

	using Client.Services;

	using ViewModels;

	/// <summary>
	/// Difference between the expected user profile and live profile.
	/// </summary>
	public sealed class SfadiUserDelta
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SfadiUserDelta"/> class.
		/// </summary>
		/// <param name="desired">
		/// New user state.
		/// </param>
		/// <param name="current">
		/// Existing user state.
		/// </param>
		public SfadiUserDelta([CheckNull] IMeldaRixActiveDirectoryUser desired, [CheckNull] IMeldaRixActiveDirectoryUser current)
		{
			if (desired == null)
			{
				// The explicit checks give the same messages as the NullGuard attributes.
				throw new ArgumentNullException("desired", "[NullGuardEx] desired is null.");
			}

			if (current == null)
			{
				throw new ArgumentNullException("current", "[NullGuardEx] current is null.");
			}

			// Equals is expected to identify the same account, not equal profiles; the fields
			// compared below may still differ.
			if (!desired.Equals(current))
			{
				throw new ArgumentException("Original & Current instances do not represent the same User.");
			}

			// An empty directory GUID means the account exists but is not yet tied to a directory
			// entry, and linking is recorded even for admins.
			this.LinkExisting = string.IsNullOrWhiteSpace(current.ADGuid);

			// do no further work for master admins
			if (desired.IsMasterAdmin || current.IsMasterAdmin)
			{
				return;
			}

			var user = ServiceLocator.Current.GetInstance<IAppService>().CurrentUser;
			// The signed-in account is never changed by a sync, so only linking is considered.
			if (desired.IsSameMeldaRixUserAs(user) || current.IsSameMeldaRixUserAs(user))
			{
				return;
			}

			this.PromoteClient = desired.IsEmployee && !current.IsEmployee;

			this.DisabledChanged = desired.IsDisabled != current.IsDisabled;

			// PrimaryEmailChanged if...
			this.PrimaryEmailChanged =
				// new email specified
				!string.IsNullOrWhiteSpace(desired.PrimaryEmail)

				// AND email is different
				&& !string.Equals(desired.PrimaryEmail, current.PrimaryEmail, StringComparison.OrdinalIgnoreCase)

				// AND new email does not already appear in the secondary emails list.
				&& !current.EmailAddressList.Contains(desired.PrimaryEmail, StringComparer.OrdinalIgnoreCase);

			if (this.PrimaryEmailChanged)
			{
				this.OldPrimaryEmail = current.PrimaryEmail;
			}

			// Blank directory names never clear an existing name; case-only differences are
			// ignored.
			this.LastNameChanged = !string.IsNullOrWhiteSpace(desired.LastName)
				&& !string.Equals(desired.LastName, current.LastName, StringComparison.OrdinalIgnoreCase);

			if (this.LastNameChanged)
			{
				this.OldLastName = current.LastName;
			}

			this.FirstNameChanged = !string.IsNullOrWhiteSpace(desired.FirstName)
				&& !string.Equals(desired.FirstName, current.FirstName, StringComparison.OrdinalIgnoreCase);

			if (this.FirstNameChanged)
			{
				this.OldFirstName = current.FirstName;
			}

			// Runs after PromoteClient is set because policy reconciliation depends on it.
			this.ReconcilePolicies(desired, current);
		}

		/// <summary>
		/// Gets a value indicating whether this contains changes.
		/// </summary>
		/// <value><c>true</c> if this instance has changes; otherwise, <c>false</c>.</value>
		public bool HasChanges
		{
			get
			{
				return this.LinkExisting || this.PromoteClient || this.DisabledChanged || this.LastNameChanged || this.FirstNameChanged || this.PrimaryEmailChanged || this.PoliciesChanged;
			}
		}

		/// <summary>
		/// True if AD has more information than that represented in the current MeldaRix profile.
		/// </summary>
		public bool HasOnlyActiveDirectoryChanges
		{
			get
			{
				// True only when linking is the one pending change.
				return this.LinkExisting && (!this.PromoteClient && !this.DisabledChanged && !this.LastNameChanged && !this.FirstNameChanged && !this.PrimaryEmailChanged && !this.PoliciesChanged);
			}
		}

		/// <summary>
		/// True to link an existing Account. FALSE to not link and fail if exists.
		/// </summary>
		public bool LinkExisting { get; }

		/// <summary>
		/// True to promote the existing user to an employee.
		/// </summary>
		public bool PromoteClient { get; }

		/// <summary>
		/// True to disable a current user.
		/// </summary>
		public bool DisabledChanged { get; }

		/// <summary>
		/// True to update the last name.
		/// </summary>
		public bool LastNameChanged { get; }

		/// <summary>
		/// Gets the last/sur/family name to query on as well as to replace with if option allows.
		/// </summary>
		public string OldLastName { get; }

		/// <summary>
		/// True to update the first name.
		/// </summary>
		public bool FirstNameChanged { get; }

		/// <summary>
		/// Gets the first/given name to query on as well as to replace with if option allows.
		/// </summary>
		public string OldFirstName { get; }

		/// <summary>
		/// True to alter the primary email address of an existing user.
		/// </summary>
		public bool PrimaryEmailChanged { get; }

		/// <summary>
		/// Gets the primary email address to query with as well as to update with if option allows.
		/// </summary>
		public string OldPrimaryEmail { get; }

		/// <summary>
		/// True if there are policy changes.
		/// </summary>
		public bool PoliciesChanged { get; private set; }

		/// <summary>
		/// Reconciles the policies state between the two.
		/// </summary>
		/// <param name="desired">
		/// The desired.
		/// </param>
		/// <param name="current">
		/// The current.
		/// </param>
		private void ReconcilePolicies(IMeldaRixActiveDirectoryUser desired, [CheckNull] IMeldaRixActiveDirectoryUser current)
		{
			if (current == null)
			{
				throw new ArgumentNullException("current", "[NullGuardEx] current is null.");
			}

			// if an exchange policy exists then copy the policy from the current state to the desired state to ensure we compare the user correctly
			if (current.Policies.ContainsKey(PolicyCategory.ExchangeFolders))
			{
				desired.Policies[PolicyCategory.ExchangeFolders] = current.Policies[PolicyCategory.ExchangeFolders];
			}
			else if (!this.PromoteClient)
			{
				// current user has no exchange policy and we are not promoting, so drop it from the desired state
				desired.Policies.Remove(PolicyCategory.ExchangeFolders);
			}

			// Ids are sorted so the comparison ignores order: {B,a} equals {A,b}. Null or empty
			// ids are left out.
			var desiredPolicyIds = desired.Policies.Values.Select(p => p?.Policy?.Id).Where(x => !string.IsNullOrEmpty(x)).OrderBy(i => i, StringComparer.OrdinalIgnoreCase);
			var currentPolicyIds = current.Policies.Values.Select(p => p?.Policy?.Id).Where(x => !string.IsNullOrEmpty(x)).OrderBy(i => i, StringComparer.OrdinalIgnoreCase);

			// policies have changed if..
			this.PoliciesChanged = !desiredPolicyIds.SequenceEqual(currentPolicyIds, StringComparer.OrdinalIgnoreCase);

			if (this.PoliciesChanged)
			{
				// mismatched policies because we are activating/deactivating policies..
				foreach (var desiredPolicy in desired.Policies)
				{
					UserPolicy currentPolicy;
					if (current.Policies.TryGetValue(desiredPolicy.Key, out currentPolicy))
					{
						// Keeps the current active flag for policies in both maps, so only the id
						// set counts as the change.
						desiredPolicy.Value.Active = currentPolicy.Active;
					}
				}
			}
		}
	}
}
