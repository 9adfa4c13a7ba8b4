/*
 * Generic base for display items that wrap one directory object. It exposes the object's ID and
 * display name and leaves loading to subclasses. Disposing the item disposes the wrapped object,
 * which it reaches through the virtual Object property.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public abstract class ADObjectDisplayItemBase<T> : DisplayItem, IADObjectDisplayItem
        where T : IADObject
    {
        protected T obj;

        protected ADObjectDisplayItemBase(T obj)
        {
            this.obj = obj;
        }

        #region IADObject

        public abstract bool IsLoaded { get; }

        public abstract Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null);

        public virtual IADObject Object { get { return obj; } }

        public virtual string ID { get { return obj.ID; } }

        #endregion IADObject

        #region IDisplayItem Members

        public virtual string Name { get { return obj.DisplayName; } }

        public override string DisplayText { get { return Name; } }

        #endregion IDisplayItem Members

        #region IDisposable Members

        /// <summary>
        /// Goes through Object rather than obj, so a subclass that overrides Object changes what
        /// gets disposed; a null object is skipped.
        /// </summary>
        public virtual void Dispose()
        {
            if (Object != null)
                Object.Dispose();
        }

        #endregion IDisposable Members
    }
}
