/*
 * Symbolic-link item for the app model that adds UI state flags (IsEmpty, IsTop, IsAllShared) and
 * raises PropertyChanged on the UI thread when they change. Derived properties report whether the
 * link can be loaded. Equality combines the shared item field comparison with these flags.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.AppModel
{
    [DebuggerDisplay("{GetType().Name}: Name = {Name}, StreamID = {StreamID}")]
    public class AppSymbolicLink : SymbolicLink,
                                   IAppItem,
                                   AutoNotifier.IAutoNotifier,
                                   INotifyPropertyChanged,
                                   IEquatable<Item>,
                                   IFavoriteable
    {
        /// <summary>
        /// Each flag setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsEmpty
        {
            get { return _isEmpty; }
            set
            {
                if (_isEmpty != value)
                {
                    _isEmpty = value;
                    OnPropertyChanged(nameof(IsEmpty));
                }
            }
        }
        private bool _isEmpty;

        public bool IsTop
        {
            get { return _isTop; }
            set
            {
                if (_isTop != value)
                {
                    _isTop = value;
                    OnPropertyChanged(nameof(IsTop));
                }
            }
        }
        private bool _isTop;

        public bool IsAllShared
        {
            get { return _isAllShared; }
            set
            {
                if (_isAllShared != value)
                {
                    _isAllShared = value;
                    OnPropertyChanged(nameof(IsAllShared));
                }
            }
        }
        private bool _isAllShared;

        public bool IsFavorite
        {
            get { return Favorite != null; }
        }

        /// <summary>
        /// True when the link reports remote children and has a Redirection whose Uri is null.
        /// </summary>
        public bool ZoneUnavailable
        {
            get { return HasRemoteChildren.GetValueOrDefault() && Redirection != null && Redirection.Uri == null; }
        }

        /// <summary>
        /// A hidden link or one whose zone is unavailable cannot be loaded.
        /// </summary>
        public bool CanLoad
        {
            get { return !(IsHidden.GetValueOrDefault() || ZoneUnavailable); }
        }

        /// <summary>
        /// Only another AppSymbolicLink can be equal. Otherwise this compares the common item
        /// fields, then the three UI flags.
        /// </summary>
        public virtual bool Equals(Item other)
        {
            var otherLink = other as AppSymbolicLink;
            if (otherLink == null) return false;

            return ItemComparerHelper.Equals(this, other)
                && IsEmpty == otherLink.IsEmpty
                && IsTop == otherLink.IsTop
                && IsAllShared == otherLink.IsAllShared;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is dispatched when there are no subscribers.
        /// </summary>
        public void OnPropertyChanged(string name = null)
        {
            if (PropertyChanged != null)
                PropertyChangedHelper.NotifyOnUI(() => PropertyChanged(this, new PropertyChangedEventArgs(name)));
        }
    }
}
