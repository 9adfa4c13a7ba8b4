using System;
using System.IO;
using System.Collections.Generic;
using MeldaRix.Api.Client.Converters;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Client.Core.Extensions;

namespace MeldaRix.Client.Core.AppModel
{
    using Models = MeldaRix.Api.Client.Models;
    /// <summary>
    /// This class defines an application model against the Infrastructure OData interface.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{GetType().Name}: Name = {Name}, StreamID = {StreamID}")]
#pragma warning disable 0618
    public class AppFile : Models.File, IAppItem, AutoNotifier.IAutoNotifier, System.ComponentModel.INotifyPropertyChanged, IEquatable<Models.Item>, IFavoriteable
#pragma warning restore 0618
    {
        /// <summary>Gets or sets a value indicating whether current user has checked out this file.</summary>
        public bool? IsCheckedOutByCurrentUser
        {
            get { return _isCheckedOutByCurrentUser; }
            set
            {
                // PropertyChanged is raised only when the value changes; the field starts at
                // false, not null.
                if (_isCheckedOutByCurrentUser == value)
                    return;
                _isCheckedOutByCurrentUser = value;
                OnPropertyChanged(nameof(IsCheckedOutByCurrentUser));
            }
        }
        private bool? _isCheckedOutByCurrentUser = false;

        /// <summary>
        /// Whether or not we should try to load this item.
        /// </summary>
        public bool CanLoad
        {
            get
            {
                // A null IsHidden counts as not hidden, so the file can load.
                return !IsHidden.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the item is a favorite.
        /// </summary>
        public bool IsFavorite
        {
            // Any non-null Favorite counts; its contents are not checked.
            get { return Favorite != null; }
        }

        #region IEquatable Members

        /// <summary>
        /// Checks to see if all of the read-only, non AutoNotify properties are equal.  Should only be called for second or higher retrieval of an Item.
        /// </summary>                
        public virtual bool Equals(Models.Item other)
        {
            // Only another AppFile can be equal; any other Item type returns false even with the
            // same Id.
            var file = other as AppFile;

            if (file == null) return false;

            // FileLockInfo and Info use null-tolerant extension comparisons, and a missing
            // ESignatureDocument on both sides compares equal.
            if (ItemComparerHelper.Equals(this, other) &&
                this.Hash == file.Hash &&
                this.HasMultipleVersions == file.HasMultipleVersions &&
                this.IsCheckedOutByCurrentUser == file.IsCheckedOutByCurrentUser &&
                this.FileLockInfo.IsEqual(file.FileLockInfo) &&
                (this.ESignatureDocument?.DateLastUpdated == file.ESignatureDocument?.DateLastUpdated) &&
                this.DlpInfoAreEqual(file) &&
                this.Info.IsEqualTo(file.Info))
            {
                return true;
            }

            return false;
        }

        private bool DlpInfoAreEqual(AppFile otherFile)
        {
            // Only Status is compared; if just one side has DlpInfo, the files differ.
            if (this.DlpInfo != null && otherFile.DlpInfo != null)
            {
                return this.DlpInfo.Status == otherFile.DlpInfo.Status;
            }

            return this.DlpInfo == null && otherFile.DlpInfo == null;
        }

        #endregion

        /// <summary>
        /// Event raised when a property of this object is changed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="name">The name of the property that was changed.</param>
        public void OnPropertyChanged(string name = null)
        {
            // Copying the handler first means an unsubscribe between the check and the call cannot
            // leave a null delegate. A null name signals that all properties changed.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                PropertyChangedHelper.NotifyOnUI(() => handler(this, new System.ComponentModel.PropertyChangedEventArgs(name)));
            }
        }
    }
}
