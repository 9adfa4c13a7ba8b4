using System;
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
    public class AppLink : Models.Link, IAppItem, AutoNotifier.IAutoNotifier, System.ComponentModel.INotifyPropertyChanged, IEquatable<Models.Item>, IFavoriteable
#pragma warning restore 0618
    {
        /// <summary>
        /// Whether or not we should try to load this item.
        /// </summary>
        public bool CanLoad
        {
            get
            {
                // A null IsHidden counts as not hidden, so the link can load.
                return !IsHidden.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the item is a favorite.
        /// </summary>
        public bool IsFavorite
        {
            // Any non-null Favorite counts as a favorite; its contents are not checked.
            get { return Favorite != null; }
        }

        #region IEquatable Members

        /// <summary>
        /// Checks to see if all of the read-only, non AutoNotify properties are equal.  Should only be called for second or higher retrieval of an Item.
        /// </summary>                
        public virtual bool Equals(Models.Item other)
        {
            // Equality rests entirely on ItemComparerHelper; no link-specific fields and no type
            // check are added here.
            return ItemComparerHelper.Equals(this, other);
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
            // The handler is copied before the null check so an unsubscribe in between cannot
            // cause a null call. A null name means all properties changed.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                PropertyChangedHelper.NotifyOnUI(() => handler(this, new System.ComponentModel.PropertyChangedEventArgs(name)));
            }
        }
    }
}
