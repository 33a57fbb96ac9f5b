namespace Atom.Core.Collections
{
    /// <summary>
    /// Concurrent dictionary with its own Count that only Add and Remove update; Count is settable
    /// and the ++/-- are not atomic, so it can drift under contention or through base methods.
    /// </summary>
    public class ConcurrentDictionary<TKey, TValue> : System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue>
    {
        public new int Count { get; set; }

        public bool Add(TKey key, TValue value)
        {
            if (!TryAdd(key, value))
            {
                return false;
            }

            Count++;
            return true;
        }

        public bool Remove(TKey key, out TValue value)
        {
            if (!TryRemove(key, out value))
            {
                return false;
            }

            Count--;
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
