using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.Umt.Core.Extensions;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
    /// <summary>
    /// Rule to create or update a MeldaRix Group using source AD group(s)
    /// </summary>
    /// <typeparam name="T">Source AD object type</typeparam>
    public sealed class GroupRule<T> : RuleBase<T>, IGroupRule where T : class, IGroup
    {
        #region Constructors

        /// <summary>
        /// Standard Constructor
        /// </summary>
        /// <param name="sourceObj">The Active Directory Object</param>
        /// <param name="accountid">MeldaRix Account Id</param>
        /// <param name="sourceObjState">State of the Source Object: defaults to OK</param>
        public GroupRule(T sourceObj, string accountid, RuleSourceObjectState sourceObjState = RuleSourceObjectState.OK)
        {
            // AccountId is assigned before SetSourceObject, so it is already set when the source
            // object is applied.
            AccountId = accountid;
            SetSourceObject(sourceObj, sourceObjState);
        }

        /// <summary>
        /// Constructor used when loading from database
        /// </summary>
        /// <param name="id"></param>
        /// <param name="accountid"></param>
        /// <param name="name"></param>
        public GroupRule(string id, string accountid, string name)
            : base(id, accountid, name)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the Source AD object async
        /// </summary>
        /// <returns>IGroup</returns>
        public async Task<IGroup> GetSourceObjectAsync()
        {
            // Wraps the already held SourceObject in a task. It does no loading and only casts it
            // to IGroup.
            return await Task.Run(() => (IGroup)SourceObject);
        }

        /// <summary>
        /// Gets the MeldaRix Group that will be generated from the AD source Ojects
        /// </summary>
        /// <returns></returns>
        public IMeldaRixActiveDirectoryGroup GetDesiredState()
        {
            // Returns null when there is no source object or when the group fails validation.
            // Callers must treat null as "nothing to create".
            if (sourceObj == null) return null;
            return Validation.IsValidForMeldaRix(sourceObj) ? Extensions.GroupExtensions.ToSfadiGroup(sourceObj, AccountId) : null;
        }

        /// <summary>
        /// ProcessingOrder and UserOptions are always null here, because group rules carry neither.
        /// SourceObjectType is always "group".
        /// </summary>
        public override RuleDto ToDto()
        {
            return new RuleDto()
            {
                RuleID = ID,
                RuleType = "grouprule",
                ProcessingOrder = null,
                AccountId = AccountId,
                Name = Name,
                CanCreate = CanCreate,
                CanUpdate = CanUpdate,
                IsActive = IsActive,
                HasBeenScheduled = HasBeenScheduled,
                SourceObjectId = SourceObject?.ID,
                SourceObjectType = "group",
                UserOptions = null
            };
        }

        #endregion
    }
}
