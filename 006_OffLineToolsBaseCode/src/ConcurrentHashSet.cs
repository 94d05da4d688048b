/*
 * Wraps a HashSet so several threads can use it at once: Count and Contains take a shared read
 * lock, while Add, AddRange, Clear and Remove take an exclusive write lock, and each of these
 * releases its lock in a finally block. Dispose releases only the lock object, after which the
 * lock can no longer be entered.
 */
using System.Collections.Generic;
using System.Threading;

namespace Peak.Tools
{
    public class ConcurrentHashSet<T> : IDisposable
    {
        #region Properties
        
        private HashSet<T> HashSet { get; } = new HashSet<T>();
        /// <summary>
        /// Recursion is allowed, so a thread that already holds the lock can enter it again instead
        /// of getting a LockRecursionException.
        /// </summary>
        private ReaderWriterLockSlim HashSetLock { get; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// The value is a snapshot taken under the read lock; another thread may change the set as
        /// soon as the lock is released.
        /// </summary>
        public int Count
        {
            get
            {
                this.HashSetLock.EnterReadLock();
                try
                {
                    return this.HashSet.Count;
                }
                finally
                {
                    // Exit is guarded by the held check, so it runs only while this thread still
                    // owns the lock.
                    if (this.HashSetLock.IsReadLockHeld)
                    {
                        this.HashSetLock.ExitReadLock();
                    }
                }
            }
        }
        
        #endregion
        
        #region Methods
        public bool Add(T item)
        {
            this.HashSetLock.EnterWriteLock();
            try
            {
                return this.HashSet.Add(item);
            }
            finally
            {
                if (this.HashSetLock.IsWriteLockHeld)
                {
                    this.HashSetLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Returns true when at least one item was new, and false when every item was already
        /// present or the sequence is empty. The caller's sequence is enumerated while the write
        /// lock is held, so all other readers and writers wait until it finishes.
        /// </summary>
        public bool AddRange(IEnumerable<T> items)
        {
            this.HashSetLock.EnterWriteLock();
            try
            {
                var added = false;
                foreach (var itemToAdd in items)
                {
                    if (this.HashSet.Add(itemToAdd))
                    {
                        added = true;
                    }
                }
                return added;
            }
            finally
            {
                if (this.HashSetLock.IsWriteLockHeld)
                {
                    this.HashSetLock.ExitWriteLock();
                }
            }
        }

        public void Clear()
        {
            this.HashSetLock.EnterWriteLock();
            try
            {
                this.HashSet.Clear();
            }
            finally
            {
                if (this.HashSetLock.IsWriteLockHeld)
                {
                    this.HashSetLock.ExitWriteLock();
                }
            }
        }

        public bool Contains(T item)
        {
            this.HashSetLock.EnterReadLock();
            try
            {
                return this.HashSet.Contains(item);
            }
            finally
            {
                if (this.HashSetLock.IsReadLockHeld)
                {
                    this.HashSetLock.ExitReadLock();
                }
            }
        }

        public bool Remove(T item)
        {
            this.HashSetLock.EnterWriteLock();
            try
            {
                return this.HashSet.Remove(item);
            }
            finally
            {
                if (this.HashSetLock.IsWriteLockHeld)
                {
                    this.HashSetLock.ExitWriteLock();
                }
            }
        }
        
        #endregion

        #region IDispose
        public void Dispose()
        {
            this.HashSetLock?.Dispose();
        }
        #endregion
    }
}
