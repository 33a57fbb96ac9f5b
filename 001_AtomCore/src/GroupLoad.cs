using System.Collections.Generic;
using System.Linq;

namespace Atom.Core;
/// <summary>
/// One group of a <see cref="CollectionBalancer{K, V}"/>: the loads given to it, by key
/// </summary>
/// <typeparam name="K">The type of identified load</typeparam>
/// <typeparam name="V">The type of load</typeparam>
public sealed class GroupLoad<K, V>
{
    /// <summary>
    /// The loads affected to this group
    /// </summary>
    public Dictionary<K, List<V>> Loads { get; } = new Dictionary<K, List<V>>();

    /// <summary>
    /// Number of items of all the loads of this group
    /// </summary>
    public int TotalLoad => Loads.Values.Sum(l => l.Count);

    /// <summary>
    /// Affect the loads of a key to this group
    /// </summary>
    public void AddLoadToGroup(K key, IEnumerable<V> loads)
    {
        if (!Loads.TryGetValue(key, out var list))
        {
            Loads[key] = list = new List<V>();
        }
        list.AddRange(loads);
    }
}
