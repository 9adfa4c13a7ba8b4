using System;
using System.Linq;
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
    public class AppFolder : Models.Folder, IAppItem, AutoNotifier.IAutoNotifier, System.ComponentModel.INotifyPropertyChanged, IEquatable<Models.Item>, IFavoriteable
#pragma warning restore 0618
    {
        private bool isEmpty;
        /// <summary>
        /// Whether or not the folder is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return isEmpty; }
            // Each setter raises PropertyChanged only when the value actually changes, so repeated
            // assignments of the same value raise nothing.
            set { if (isEmpty != value) { isEmpty = value; OnPropertyChanged(nameof(IsEmpty)); } }
        }

        private bool isTop;
        /// <summary>
        /// Whether or not the folder is the top.
        /// </summary>
        public bool IsTop
        {
            get { return isTop; }
            set { if (isTop != value) { isTop = value; OnPropertyChanged(nameof(IsTop)); } }
        }

        private bool isAllShared;
        /// <summary>
        /// Whether or not the folder is allshared.
        /// </summary>
        public bool IsAllShared
        {
            get { return isAllShared; }
            set { if (isAllShared != value) { isAllShared = value; OnPropertyChanged(nameof(IsAllShared)); } }
        }

        /// <summary>
        /// Gets a value indicating whether or not the item is a favorite.
        /// </summary>
        public bool IsFavorite
        {
            // Any non-null Favorite counts; its contents are not checked.
            get { return Favorite != null; }
        }

        /// <summary>
        /// Whether or not we have lost access to the zone on which this folder is supposed to exist.
        /// </summary>
        public bool ZoneUnavailable
        {
            // True only when HasRemoteChildren is true and no redirection Uri is set; a null
            // HasRemoteChildren reads as false.
            get
            {
                //This looks odd, but HasRemoteChildren is set from OData attributes.  ZoneUnavailable is set in Core if there
                //is no redirection.
                return this.HasRemoteChildren.GetValueOrDefault() && 
                       Redirection?.Uri == null;
            }
        }

        /// <summary>
        /// Whether or not we should try to load this item.
        /// </summary>
        public bool CanLoad
        {
            get
            {
                // Hidden folders and folders whose zone is unavailable are not loaded; a null
                // IsHidden counts as visible.
                return !IsHidden.GetValueOrDefault() && !ZoneUnavailable;
            }
        }


        #region IEquatable Members

        /// <summary>
        /// Checks to see if all of the read-only, non AutoNotify properties are equal.  Should only be called for second or higher retrieval of an Item.
        /// </summary>                
        public virtual bool Equals(Models.Item other)
        {
            // Only another AppFolder can be equal; any other Item type returns false.
            var folder = other as AppFolder;

            if (folder == null) return false;

            // Redirection Uris compare by value through Uri's equality operator, and two missing
            // redirections are equal. Info uses the null-tolerant permission comparison.
            if (ItemComparerHelper.Equals(this, folder) &&
                this.FileCount == folder.FileCount &&
                this.Redirection?.Uri == folder.Redirection?.Uri &&
                this.Info.IsEqualTo(folder.Info))
            {
                return true;
            }

            return false;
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
