/*
 * A sync rule that turns the users of an AD group or organisational unit into MeldaRix users. It
 * keeps a processing order and user options, and setting either raises a change notification and
 * rebuilds the validity list. GetSourceObjectsAsync loads the source's user list and then each
 * user on a pool thread before returning them, and ToDto flattens the rule into a RuleDto for
 * storage.
 */
using NullGuardEx;
using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.Umt.Core.Extensions;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
    /// <summary>
    /// Rule to create or update MeldaRix Users from AD Users
    /// </summary>
    /// <typeparam name="T">Source Object Type</typeparam>
    public sealed class UsersRule<T> : RuleBase<T>, IUsersRule where T : class, ICanHaveUsers, IADObject
    {
        #region Private Properties

        /// <summary>
        /// Backing fields for the properties below, so every write goes through the setter's
        /// notify-and-validate step.
        /// </summary>
        private int? processingOrder;
        private MeldaRixUserOptions userOptions;

        #endregion

        #region Constructors

        /// <summary>
        /// New Rule Constructor
        /// </summary>
        /// <param name="accountid">MeldaRix AccountID</param>
        /// <param name="sourceObj">Source AD Object</param>
        /// <param name="sourceObjState">State of the Source Object: defaults to OK</param>
        public UsersRule(string accountid, T sourceObj, RuleSourceObjectState sourceObjState = RuleSourceObjectState.OK)
        {
            // AccountId is assigned before SetSourceObject, so any validation it triggers sees the
            // account.
            AccountId = accountid;
            SetSourceObject(sourceObj, sourceObjState);
        }

        /// <summary>
        /// Constructor for when loading from Data source
        /// </summary>
        /// <param name="id"></param>
        /// <param name="accountid"></param>
        /// <param name="name"></param>
        public UsersRule(string id, string accountid, string name)
            : base(id, accountid, name)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Rebuilds the list of invalid field names from scratch on each call, reusing the list
        /// when it exists; example: blank ID and null options give ["ID", "UserOptions"] and
        /// IsValid false.
        /// </summary>
        protected override void RefreshIsValid()
        {
            if (invalidFields == null)
            {
                // Created lazily on the first refresh with room for one name; the list grows as
                // needed.
                invalidFields = new List<string>(1);
            }
            else
            {
                invalidFields.Clear();
            }

            if (string.IsNullOrWhiteSpace(ID))
            {
                invalidFields.Add("ID");
            }

            // A missing source object is reported alone; its state is only checked when the object
            // exists.
            if (SourceObject == null)
            {
                invalidFields.Add("SourceObject");
            }
            else if (SourceObjectState != RuleSourceObjectState.OK)
            {
                invalidFields.Add("SourceObjectState");
            }


            if (string.IsNullOrWhiteSpace(AccountId))
            {
                invalidFields.Add("AccountId");
            }

           
            if (UserOptions == null)
            {
                invalidFields.Add("UserOptions");
            }

            // The explicit state check keeps the rule invalid even when the object is null and
            // only "SourceObject" is listed.
            IsValid = invalidFields.Count < 1 && SourceObjectState == RuleSourceObjectState.OK;
        }

        /// <summary>
        /// Cancellation is checked between users and around each load, so a cancel surfaces as
        /// OperationCanceledException.
        /// </summary>
        public async Task<IEnumerable<IUser>> GetSourceObjectsAsync(CancellationToken cancellation)
        {
            await Task.Run(() =>
            {
                sourceObj.LoadUsers(cancellation, true);
                foreach (var user in sourceObj.Users)
                {
                    cancellation.ThrowIfCancellationRequested();
                    // Users already loaded are skipped, so repeated calls only load what is
                    // missing.
                    if (user.IsLoaded) continue;
                    user.Load();
                    cancellation.ThrowIfCancellationRequested();
                    // Spins on the pool thread until the user finishes loading or records an
                    // error; without either, only cancellation ends the loop.
                    while (!user.IsLoaded && user.LastError == null)
                    {
                        cancellation.ThrowIfCancellationRequested();
                    }
                    cancellation.ThrowIfCancellationRequested();
                }
            }, cancellation);

            // Returned after loading; users that failed still appear in the list with their
            // LastError set.
            return sourceObj.Users;
        }
       
        public int? ProcessingOrder
        {
            get { return processingOrder; }
            // Every assignment notifies and revalidates, even when the new value equals the old
            // one.
            set
            {
                processingOrder = value;
                OnChanged(null);
                RefreshIsValid();
            }
        }

        public MeldaRixUserOptions UserOptions
        {
            get { return userOptions; }
            set
            {
                userOptions = value;
                OnChanged(null);
                RefreshIsValid();
            }
        }
        
        /// <summary>
        /// SourceObjectType is "group" when T implements IGroup, as Group does since
        /// GroupRule&lt;Group&gt; is built, and "ou" for any other T.
        /// </summary>
        public override RuleDto ToDto()
        {
            return new RuleDto()
            {
                RuleID = ID,
                RuleType = "userrule",
                ProcessingOrder = ProcessingOrder,
                AccountId = AccountId,
                Name = Name,
                CanCreate = CanCreate,
                CanUpdate = CanUpdate,
                IsActive = IsActive,
                HasBeenScheduled = HasBeenScheduled,
                SourceObjectId = SourceObject?.ID,
                SourceObjectType = typeof (T).GetInterfaces().Contains(typeof (IGroup)) ? "group" : "ou",
                UserOptions = UserOptions,
            };
        }

        #endregion
    }
}
