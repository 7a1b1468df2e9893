using System.Collections;
using System.Collections.Generic;

namespace Miyagi.Collections
{
    /// <summary>
    /// Keeps its items in reverse order of adding: the newest, topmost in z-order, comes first.
    /// </summary>
    public class BaseCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        public virtual void Add(T item)
        {
            items.Insert(0, item);
        }

        public virtual void Insert(int index, T item)
        {
            items.Insert(index, item);
        }

        public virtual bool Remove(T item)
        {
            return items.Remove(item);
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        /// <summary>
        /// Goes through the items in the order they were added.
        /// </summary>
        public IEnumerable<T> GetReverseEnumerator()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                yield return items[i];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
