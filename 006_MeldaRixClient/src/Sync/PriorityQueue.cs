/*
 * Keeps items in a linked list sorted by ascending integer priority, so the lowest number comes
 * out first and equal priorities leave in insertion order. Inserts and lookups walk the list
 * linearly. Enqueue, Dequeue, Remove and RemoveAll raise CollectionChanged with the affected
 * items, and Clear raises a Reset. Enumeration yields items in queue order without their
 * priorities.
 */
namespace MeldaRix.Client.Sync
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using System;

    public class PriorityQueue<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        private class NodeType
        {
            public readonly T Item;
            public readonly int Priority;

            public NodeType(T item, int priority)
            {
                Item = item;
                Priority = priority;
            }

            public override string ToString()
            {
                return string.Format("Item: {0}, Priority: {1}", Item, Priority);
            }
        }

        readonly LinkedList<NodeType> list = new LinkedList<NodeType>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public void Enqueue(T t, int priority)
        {
            for (var node = list.First; node != null; node = node.Next)
            {
                // Strict less-than places the new item after every existing item of equal
                // priority: with priorities 1,3,3, enqueueing 3 lands at the end, while enqueueing
                // 2 lands before the first 3.
                if (priority < node.Value.Priority)
                {
                    list.AddBefore(node, new NodeType(t, priority));
                    CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, t));
                    return;
                }
            }

            // Reached on an empty list or when no existing priority is greater, so the new item
            // becomes the last to be dequeued.
            list.AddLast(new NodeType(t, priority));
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, t));
        }

        /// <summary>
        /// Throws on an empty queue because list.First is null, so callers should check Count
        /// first.
        /// </summary>
        public T Dequeue()
        {
            NodeType temp = list.First.Value;
            list.RemoveFirst();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, temp.Item));
            return temp.Item;
        }

        public T Peek()
        {
            // Unlike Dequeue, an empty queue yields default(T), which cannot be told apart from a
            // stored default value.
            return list.Count == 0 ? default(T) : list.First.Value.Item;
        }

        public bool Remove(T item)
        {
            // Only the first item equal under the default comparer is removed, and later
            // duplicates stay queued.
            var node = list.FirstOrDefault(i => EqualityComparer<T>.Default.Equals(i.Item, item));
            if (node != null && list.Remove(node))
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, node.Item));
                return true;
            }

            return false;
        }

        public void RemoveAll(Predicate<T> predicate)
        {
            var items = new List<T>();
            LinkedListNode<NodeType> next;
            for (var node = list.First; node != null; node = next)
            {
                // Next is captured before removal because removing a node clears its Next, which
                // would end the walk early.
                next = node.Next;
                if (predicate(node.Value.Item))
                {
                    list.Remove(node);
                    items.Add(node.Value.Item);
                }
            }

            // A single Remove notification carries every removed item, and it fires even when
            // nothing matched, with an empty list.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items));
        }

        LinkedListNode<NodeType> Find(T value)
        {
            for (var node = list.First; node != null; node = node.Next)
            {
                if (EqualityComparer<T>.Default.Equals(node.Value.Item, value))
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// The replacement keeps the old node's position and priority, and a missing existing item
        /// is ignored.
        /// </summary>
        public void Replace(T existing, T newValue)
        {
            var node = Find(existing);
            if (node == null)
            {
                return;
            }

            node.Value = new NodeType(newValue, node.Value.Priority);
        }

        public void Clear()
        {
            list.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.Select(i => i.Item).GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.Select(i => i.Item).GetEnumerator();
        }
    }
}
