/*
 * Wraps a group as a synchronization rule for one account, built on RuleBase. One constructor
 * attaches a live source object through SetSourceObject, while the other rebuilds a rule from
 * stored id, name and flags with no source object. GetDesiredState turns the source group into a
 * LorroroGroup, and ToDto flattens the rule into a RuleDto tagged "grouprule" and "group".
 */
namespace MeldaRix.Lorroro
{
	using System;
	using System.Threading.Tasks;

	public sealed class GroupRule<T> : RuleBase<T>, IGroupRule where T : class, IGroup
	{
		#region   "   CTOR   "

		public GroupRule(T sourceObj, string accountid, RuleSourceObjectState sourceObjState = RuleSourceObjectState.OK)
		{
			this.AccountId = accountid;
			this.SetSourceObject(sourceObj, sourceObjState);
		}

		public GroupRule(string id, string accountid, string name, bool isActive, bool hasBeenScheduled)
			: base(id, accountid, name, isActive, hasBeenScheduled)
		{
		}

		#endregion
		#region   "   PUBLIC   "

		public async Task<IGroup> GetSourceObjectAsync()
		{
			return await Task.Run(() => { return this.SourceObject; });
		}

		/// <summary>
		/// Returns null when there is no source object or it fails IsValidForMeldaRix; otherwise
		/// converts it using this rule's AccountId.
		/// </summary>
		public LorroroGroup GetDesiredState()
		{
			if (this._sourceObj == null)
			{
				return null;
			}
			if (!this._sourceObj.IsValidForMeldaRix())
			{
				return null;
			}
			return this._sourceObj.ToLorroroGroup(AccountId);
		}

		/// <summary>
		/// UserOptions is null and the quota fields stay unset, so Write stores them as nulls.
		/// </summary>
		public override RuleDto ToDto()
		{
			return new RuleDto()
			{
				RuleID = this.ID,
				RuleType = "grouprule",
				AccountId = this.AccountId,
				Name = this.Name,
				CanCreate = this.CanCreate,
				CanUpdate = this.CanUpdate,
				IsActive = this.IsActive,
				HasBeenScheduled = this.HasBeenScheduled,
				SourceObjectId = this.SourceObject == null ? null : this.SourceObject.ID,
				SourceObjectType = "group",
				UserOptions = null
			};
		}

		#endregion
   }
}
