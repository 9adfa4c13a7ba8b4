/*
 * Extends ObservableCollection with bulk add, remove and replace. These write to the backing Items
 * list directly and raise one collection-changed event instead of one per item. Every item change
 * runs under itemsLock, so Snapshot and Lock see a consistent list. QueueUpEvents turns on event
 * queueing and returns a disposable handle. While queueing is on, collection and property
 * notifications are held back, and disposing the handle, either directly or through a UI
 * dispatcher, turns queueing off and replays what was held.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NullGuardEx;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.ViewModels.Models
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Guards the backing Items list. Every single-item override, the range methods, Snapshot
        /// and Lock take it.
        /// </summary>
        private readonly object itemsLock = new object();
        private readonly object queueLock = new object();
		/// <summary>
		/// Collection notifications held back while queueing, replayed in arrival order when
		/// flushed.
		/// </summary>
		private readonly Queue<System.Collections.Specialized.NotifyCollectionChangedEventArgs> eventQueue = new Queue<System.Collections.Specialized.NotifyCollectionChangedEventArgs>();
        private readonly Queue<PropertyChangedEventArgs> propertyChangeQueue = new Queue<PropertyChangedEventArgs>();
        /// <summary>
        /// When true, notifications are queued instead of raised. The flag is written only under
        /// queueLock.
        /// </summary>
        private bool queueEvents;

        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public void AddRange([CheckNull] IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection), $"[{nameof(NullGuardEx)}] {nameof(collection)} is null.");
            }

            // Materialises the input once because it is walked twice, once to add and once for the
            // event. An input that is already an IList is used as it is.
            var collectionAsList = collection as IList<T> ?? collection.ToList();
            lock (this.itemsLock)
            {
                // Adding straight to Items bypasses InsertItem, so no per-item events fire.
                foreach (T i in collectionAsList)
                    (Items as ICollection<T>).Add(i);
            }

            // A single Add event lists every added item, taken from a ToList copy. An empty input
            // still raises an Add event with an empty list.
            OnCollectionChanged(
                new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                    System.Collections.Specialized.NotifyCollectionChangedAction.Add, collectionAsList.ToList()));
        }

        public void RemoveRange([CheckNull] IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection), $"[{nameof(NullGuardEx)}] {nameof(collection)} is null.");
            }

            var collectionAsList = collection as IList<T> ?? collection.ToList();

            lock (this.itemsLock)
            {
                // Remove drops the first equal element for each entry. Entries that are not
                // present are skipped, yet they still appear in the Remove event.
                foreach (T i in collectionAsList)
                    (Items as ICollection<T>).Remove(i);
            }
            
            OnCollectionChanged(
                new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                    System.Collections.Specialized.NotifyCollectionChangedAction.Remove, collectionAsList.ToList()));
        }

        /// <summary>
        /// The single-item overrides wrap the base operations in itemsLock. The base still raises
        /// its own events, which pass through OnCollectionChanged and can be queued.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            lock (this.itemsLock)
            {
                base.SetItem(index, item);
            }
        }

        protected override void ClearItems()
        {
            lock (this.itemsLock)
            {
                base.ClearItems();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            lock (this.itemsLock)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            lock (this.itemsLock)
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (this.itemsLock)
            {
                base.RemoveItem(index);
            }
        }

		public void ReplaceRange([CheckNull] IEnumerable<T> collection, bool notifyChange = true)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection), $"[{nameof(NullGuardEx)}] {nameof(collection)} is null.");
            }

            // The clear and the refill happen under one lock hold, so Snapshot never sees a
            // half-replaced list.
            lock (this.itemsLock)
            {
                (Items as ICollection<T>).Clear();

                foreach (T i in collection)
                    (Items as ICollection<T>).Add(i);
            }

		    // With notifyChange false the list changes silently, and SendResetEvent can raise the
		    // Reset later.
		    if (notifyChange)
		    {
				OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
					System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		    }
		}

		public void SendResetEvent()
		{
			OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
					System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}
        protected override void OnCollectionChanged(
			System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The unlocked read skips locking in the usual case. The second check under queueLock
            // stops an event from being queued after FlushAndStopQueue has cleared the flag.
            if (this.queueEvents)
            {
                lock (this.queueLock)
                {
                    if (this.queueEvents)
                    {
                        this.eventQueue.Enqueue(e);                        
                        return;
                    }
                }
            }

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.queueEvents)
            {
                lock (this.queueLock)
                {
                    if (this.queueEvents)
                    {
                        this.propertyChangeQueue.Enqueue(e);
                        return;
                    }
                }
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Each call sets the flag and returns a new handle. Open handles are not counted, so the
        /// first one disposed flushes the queues and stops queueing for all of them.
        /// </summary>
        public IDisposable QueueUpEvents(IUIDispatcherService dispatcher = null)
        {
            lock (this.queueLock)
            {
                this.queueEvents = true;

                return new EventQueue(this, dispatcher);
            }
        }

        private void FlushAndStopQueue()
        {
            lock (this.queueLock)
            {
                // The flag is cleared before the replay, so events raised by handlers during the
                // flush are delivered directly. All queued collection events replay before any
                // queued property events, so their relative order is lost.
                this.queueEvents = false;

                while (this.eventQueue.Count > 0)
                {
                    base.OnCollectionChanged(this.eventQueue.Dequeue());
                }

                while (this.propertyChangeQueue.Count > 0)
                {
                    base.OnPropertyChanged(this.propertyChangeQueue.Dequeue());
                }
            }
        }

        private class EventQueue : IDisposable
        {
            private readonly ObservableRangeCollection<T> collection;
            private readonly IUIDispatcherService dispatcher;

            public EventQueue(ObservableRangeCollection<T> collection, IUIDispatcherService dispatcher)
            {
                this.collection = collection;
                this.dispatcher = dispatcher;
            }

            public void Dispose()
            {
                // Without a dispatcher the flush runs on the thread that disposes the handle.
                // Otherwise the flush is passed to CheckBeginInvokeOnUI.
                if (this.dispatcher == null)
                {
                    this.collection.FlushAndStopQueue();
                }
                else
                {
                    this.dispatcher.CheckBeginInvokeOnUI(this.collection.FlushAndStopQueue);
                }
            }
		}

        public IReadOnlyList<T> Snapshot()
        {
            lock (this.itemsLock)
            {
                // Copies the items into a new list under the lock, so the returned view does not
                // change with later edits.
                return new ReadOnlyCollection<T>(new List<T>(this.Items));
            }
        }

        /// <summary>
        /// Runs the action while holding itemsLock, which blocks every item change until it
        /// returns. The action must not wait on another thread that changes this collection.
        /// </summary>
        public void Lock(Action action)
        {
            lock (this.itemsLock)
            {
                action();
            }
        }
    }
}
