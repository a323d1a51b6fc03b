/*
 * A minimal thread-safe FIFO queue: every operation takes a lock on one private object around an
 * inner Queue<T>, and only Enqueue, TryDequeue and Clear are offered.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace System.Collections.Concurrent
{
    public class ConcurrentQueue<T>
    {
        private object _syncRoot = new object();
        private Queue<T> _queue;

        public ConcurrentQueue()
        {
            _queue = new Queue<T>();
        }

        public ConcurrentQueue(int capacity)
        {
            _queue = new Queue<T>(capacity);
        }

        /// <summary>
        /// Copies the items in enumeration order; a null collection throws ArgumentNullException
        /// from Queue&lt;T&gt;.
        /// </summary>
        public ConcurrentQueue(IEnumerable<T> collection)
        {
            _queue = new Queue<T>(collection);
        }

        public void Enqueue(T item)
        {
            lock (_syncRoot)
            {
                _queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Checks Count and dequeues under one lock so no other thread can empty the queue in
        /// between; an empty queue yields false and default(T).
        /// </summary>
        public bool TryDequeue(out T item)
        {
            lock (_syncRoot)
            {
                if (_queue.Count > 0)
                {
                    item = _queue.Dequeue();
                    return true;
                }
                else
                {
                    item = default(T);
                    return false;
                }
            }
        }

        public void Clear()
        {
            lock (_syncRoot)
            {
                _queue.Clear();
            }
        }
    }
}
