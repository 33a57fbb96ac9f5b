/*
 * Standard generic list with its own Count that only this class's Add, Remove, AddRange and Clear
 * update. Insert, RemoveAt and calls through the base type leave it unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace Atom.Core.Collections
{
    public class List<T> : System.Collections.Generic.List<T>
    {
        public new int Count { get; private set; }

        public new void Add(T value)
        {
            base.Add(value);
            Count++;
        }

        public new bool Remove(T value)
        {
            if (!base.Remove(value))
            {
                return false;
            }

            Count--;
            return true;
        }

        public new void AddRange(IEnumerable<T> collection)
        {
            // Enumerates the input once so its length is known; an array is used as it is.
            var enumerable = collection as T[] ?? collection.ToArray();
            base.AddRange(enumerable);
            Count += enumerable.Length;
        }

        public new void Clear()
        {
            base.Clear();
            Count = 0;
        }
    }
}
