namespace Atom.Core.Collections
{
    /// <summary>
    /// Concurrent dictionary with its own Count that only Add and Remove update, atomically; Count
    /// is settable, and calls through base methods leave it stale.
    /// </summary>
    public class ConcurrentDictionary<TKey, TValue> : System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue>
    {
        int _count;
        public new int Count { get => _count; set => _count = value; }

        public bool Add(TKey key, TValue value)
        {
            if (!TryAdd(key, value))
            {
                return false;
            }

            System.Threading.Interlocked.Increment(ref _count);
            return true;
        }

        public bool Remove(TKey key, out TValue value)
        {
            if (!TryRemove(key, out value))
            {
                return false;
            }

            System.Threading.Interlocked.Decrement(ref _count);
            return true;
        }

        /// <summary>
        /// Missing keys read as default(TValue); writes to missing keys are dropped, so new entries
        /// need Add.
        /// </summary>
        public new TValue this[TKey index]
        {
            get
            {
                if (ContainsKey(index))
                    return base[index];

                return default(TValue);
            }
            set
            {
                if (!ContainsKey(index))
                    return;

                base[index] = value;
            }
        }
    }
}
