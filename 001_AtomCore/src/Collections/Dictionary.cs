/*
 * Standard generic dictionary with its own Count that only this class's Add, Remove and Clear keep
 * in step. Other members, and calls through the base type, leave Count unchanged.
 */
namespace Atom.Core.Collections
{
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
        public new int Count { get; private set; }

        public new void Add(TKey key, TValue value)
        {
            // base.Add throws on a duplicate key before Count++ runs, so Count stays correct.
            base.Add(key, value);
            Count++;
        }

        public new bool Remove(TKey key)
        {
            if (!base.Remove(key))
            {
                return false;
            }

            Count--;
            return true;
        }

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
                // Setting a missing key does nothing, so new keys must go through Add to be
                // counted.
                if (!ContainsKey(index))
                    return;

                base[index] = value;
            }
        }

        public new void Clear()
        {
            base.Clear();
            Count = 0;
        }
    }
}
