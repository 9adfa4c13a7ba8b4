using System;
using System.Collections.Generic;
using System.Linq;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    /// <summary>
    /// Class that provides a display wrapper for a <see cref="SyncResult"/>.
    /// </summary>
    public sealed class DisplaySyncResult : DisplayItem
    {
        /// <summary>
        /// Creates a new display wrapper for a SyncResult.
        /// </summary>
        /// <param name="res">SyncResult to wrap.</param>
        /// <param name="sourceFilePath">File path for the <see cref="UmtSyncRunResult"/> this was deserialized from.</param>
        public DisplaySyncResult(UmtSyncRunResult res, string sourceFilePath)
        {
            this.SyncResult = res;
            this.ResultsFilePath = sourceFilePath;
            // Filled once at construction, so Errors and ErrorCount are set from the start.
            this.FillDisplay();
        }

        public UmtSyncRunResult SyncResult { get; }

        /// <summary>
        /// File path for the <see cref="UmtSyncRunResult"/> this was deserialized from.
        /// </summary>
        public string ResultsFilePath { get; }

        /// <summary>
        /// Name of the underlying domain.
        /// </summary>
        public string DomainName
        {
            get { return this.SyncResult.DomainName; }
        }

        /// <summary>
        /// DateTime that the sync started.
        /// </summary>
        public DateTime StartTime
        {
            get { return this.SyncResult.StartTime; }
        }

        /// <summary>
        /// DateTime that the sync Ended.
        /// </summary>
        public DateTime EndTime
        {
            get { return this.SyncResult.EndTime; }
        }

        /// <summary>
        /// True if the sync was successful.
        /// </summary>
        public bool Success
        {
            get { return this.SyncResult.Success; }
        }

        /// <summary>
        /// Count of users created.
        /// </summary>
        public int UsersCreated
        {
            get { return this.SyncResult.UsersCreated; }
        }

        /// <summary>
        /// Count of users linked.
        /// </summary>
        public int UsersLinked
        {
            get { return this.SyncResult.UsersLinked; }
        }

        /// <summary>
        /// Count of users updated
        /// </summary>
        public int UsersUpdated
        {
            get { return this.SyncResult.UsersUpdated; }
        }

        /// <summary>
        /// Count of users disabled.
        /// </summary>
        public int UsersDisabled
        {
            get { return this.SyncResult.UsersDisabled; }
        }

        /// <summary>
        /// Count of groups created.
        /// </summary>
        public int GroupsCreated
        {
            get { return this.SyncResult.GroupsCreated; }
        }

        /// <summary>
        /// Count of groups updated.
        /// </summary>
        public int GroupsUpdated
        {
            get { return this.SyncResult.GroupsUpdated; }
        }

        /// <summary>
        /// List of exceptions that were encountered during the sync.
        /// </summary>
        public ICollection<DisplayException> Errors { get; private set; }

        /// <summary>
        /// Count of errors.
        /// </summary>
        public int ErrorCount { get; private set; }

        public override void ClearDisplay()
        {
            base.ClearDisplay();
            this.DisplayText = string.Empty;
            // Only the errors list is emptied. ErrorCount keeps its value until the next
            // FillDisplay.
            this.Errors.Clear();
        }

        public override void FillDisplay()
        {
            base.FillDisplay();
            // Shows the success flag and the short date and time in the current culture, for
            // example "True - 3/4/2015 9:05 AM".
            this.DisplayText = string.Format(@"{0} - {1:g}", this.Success, this.StartTime);
            // A new list replaces the old one on each fill, so a reference held earlier to Errors
            // no longer sees updates.
            this.Errors = this.SyncResult.Errors.Select(e => new DisplayException(e)).ToList();
            // Counted from the source errors, so it equals Errors.Count right after a fill.
            this.ErrorCount = this.SyncResult.Errors.Count();
        }
    }
}
