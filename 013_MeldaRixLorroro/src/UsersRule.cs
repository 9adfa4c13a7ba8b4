/*
 * Synchronization rule whose source holds users, such as a group or organizational unit, tied to
 * one account. It adds user options and quota settings, and each of their setters raises a change
 * and recomputes validity. GetSourceObjectsAsync loads the source's users on a worker thread and
 * makes sure each user is loaded before returning the collection. ToDto flattens the rule,
 * including options and quota, and derives the source type from T.
 */
namespace MeldaRix.Lorroro
{
	#region   "   USINGS   "

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	#endregion

	/// <summary>
	/// Rule that governs the probing of domains for specific users and their
	/// automatic syncronization to a MeldaRix account. The object on which this
	/// rule is based must implement ICanHaveUsers and IADObject. The rule's valid
	/// source objects are groups and organization units.
	/// </summary>
	public sealed class UsersRule<T> : RuleBase<T>, IUsersRule where T : class, ICanHaveUsers, IADObject
	{
		#region   "   CTOR   "

		public UsersRule(string accountid, T sourceObj, RuleSourceObjectState sourceObjState = RuleSourceObjectState.OK)
		{
			this.AccountId = accountid;
			this.SetSourceObject(sourceObj, sourceObjState);
		}

		public UsersRule(string id, string accountid, string name, bool isActive, bool hasBeenScheduled)
			: base(id, accountid, name, isActive, hasBeenScheduled)
		{
		}

		#endregion
		#region   "▪PRIVATE▪"

		/// <summary>
		/// Rebuilds the invalid-field list on every call. For example, a blank ID with null
		/// UserOptions gives ["ID", "UserOptions"] and IsValid false. SourceObjectState is listed
		/// only when a source object exists, but IsValid always requires it to be OK.
		/// </summary>
		protected override void _RefreshIsValid()
		{
			if (this._invalidFields == null)
			{
				this._invalidFields = new List<string>(1);
			}
			else
			{
				this._invalidFields.Clear();
			}
			if (string.IsNullOrWhiteSpace(this.ID))
			{
				this._invalidFields.Add("ID");
			}
			if (this.SourceObject == null)
			{
				this._invalidFields.Add("SourceObject");
			}
			else if (this.SourceObjectState != RuleSourceObjectState.OK)
			{
				this._invalidFields.Add("SourceObjectState");
			}
			if (string.IsNullOrWhiteSpace(this.AccountId))
			{
				this._invalidFields.Add("AccountID");
			}
			if (this.UserOptions == null)
			{
				this._invalidFields.Add("UserOptions");
			}
			this.IsValid = ((this._invalidFields.Count < 1) && (this.SourceObjectState == RuleSourceObjectState.OK));
		}

		#endregion
		#region   "▪PUBLIC INTERFACE▪"

		/// <summary>
		/// For each unloaded user, calls Load and then spins until the user is loaded, has a
		/// LastError, or cancellation is requested. It returns Users even if some users ended with
		/// errors. Passing the token to Task.Run also keeps the work from starting once
		/// cancellation is already requested.
		/// </summary>
		public async Task<IEnumerable<IUser>> GetSourceObjectsAsync(CancellationToken cancellation)
		{
			await Task.Run(new Action(() =>
			{
				this._sourceObj.LoadUsers(cancellation, true);
				foreach (var user in this._sourceObj.Users)
				{
					cancellation.ThrowIfCancellationRequested();
					if (!user.IsLoaded)
					{
						user.Load();
						cancellation.ThrowIfCancellationRequested();
						while (!user.IsLoaded && (user.LastError == null))
						{
							cancellation.ThrowIfCancellationRequested();
						}
						cancellation.ThrowIfCancellationRequested();
					}
				}
			}), cancellation);
			return this._sourceObj.Users;
		}

		#endregion
		#region   "▪IUsersRule▪"

		public MeldaRixUserOptions UserOptions
		{
			get { return _userOptions; }
			set
			{
				_userOptions = value;
				OnChanged(null);
				// Validity is recomputed because a null UserOptions alone marks the rule invalid.
				this._RefreshIsValid();
			}
		}

		public bool CanChangeQuota
		{
			get { return _canChangeQuota; }
			set
			{
				_canChangeQuota = value;
				OnChanged(null);
				this._RefreshIsValid();
			}
		}

		public RuleQuotaSettings QuotaSettings
		{
			get { return _quotaSettings; }
			set
			{
				_quotaSettings = value;
				OnChanged(null);
				this._RefreshIsValid();
			}
		}

		public override RuleDto ToDto()
		{
			// For UsersRule<Group> this gives "group", since Group satisfies GroupRule's IGroup
			// constraint. Any T that does not implement IGroup gives "ou".
			var sourceobjtype = typeof(T).GetInterfaces().Contains(typeof(IGroup)) ? "group" : "ou";
			return new RuleDto()
			{
				RuleID = this.ID,
				RuleType = "userrule",
				AccountId = this.AccountId,
				Name = this.Name,
				CanCreate = this.CanCreate,
				CanUpdate = this.CanUpdate,
				IsActive = this.IsActive,
				HasBeenScheduled = this.HasBeenScheduled,
				SourceObjectId = this.SourceObject == null ? null : this.SourceObject.ID,
				SourceObjectType = sourceobjtype,
				UserOptions = this.UserOptions,
				CanChangeQuota = this.CanChangeQuota,
				QuotaSettings = this.QuotaSettings
			};
		}

		#endregion
		#region   "▪PRIVATE▪"

		private MeldaRixUserOptions _userOptions;

		private bool _canChangeQuota;

		private RuleQuotaSettings _quotaSettings;

		#endregion
	}
}
