using System.Collections.Generic;
using System.Linq;

namespace Atom.Core;
/// <summary>
/// Class allowing to dispatch some amount of datas balanced in some group based on some expected load
/// </summary>
/// <typeparam name="K">The type of identified load</typeparam>
/// <typeparam name="V">The type of load</typeparam>
public sealed class CollectionBalancer<K, V>
{
    /// <summary>
    /// Constructor
    /// </summary>
    public CollectionBalancer()
    {
    }
    /// <summary>
    /// Evaluate number of group desired based on target load provided
    /// </summary>
    /// <param name="totalLoad">The amount of items in the load</param>
    /// <param name="targetLoadSizeByGroup">Number of items at maximum expected per group</param>
    /// <returns>The approximated number of group based on these loads</returns>
    /// <exception cref="ArgumentOutOfRangeException">throw if targetLoadSizeByGroup is not positif</exception>
    public int EvaluateNbGroupExpected(int totalLoad, int targetLoadSizeByGroup)
    {
        if (targetLoadSizeByGroup <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(targetLoadSizeByGroup));
        }
        return Math.Max(1, (int)Math.Ceiling((double)totalLoad / targetLoadSizeByGroup));
    }
    /// <summary>
    /// Balance the loads provided based on nb group expected
    /// </summary>
    /// <param name="objectsWithLoad">The balanced load of each loads</param>
    /// <param name="nbGroupExpected">The number of group expected</param>
    /// <returns>Collection of group with their load affected</returns>
    /// <exception cref="ArgumentOutOfRangeException">throw if nb group expected is not positif</exception>
    public IEnumerable<GroupLoad<K, V>> BalanceLoad(Dictionary<K, List<V>> objectsWithLoad, int nbGroupExpected)
    {
        if (objectsWithLoad.IsNullOrEmpty())
        {
            return [];
        }
        if (nbGroupExpected <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(nbGroupExpected));
        }

        var groups = InitializeGroups(nbGroupExpected);
        var objectByLoad = objectsWithLoad.OrderByDescending(i => i.Value.Count).ToArray();
        foreach (var item in objectByLoad)
        {
            AffectLoadToSmallestGroup(groups, item.Key, item.Value);
        }
        return groups;
    }
    private List<GroupLoad<K, V>> InitializeGroups(int nbGroup)
    {
        if (nbGroup <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(nbGroup));
        }
        return Enumerable.Range(0, nbGroup).Select(i => new GroupLoad<K, V>()).ToList();
    }

    private void AffectLoadToSmallestGroup(List<GroupLoad<K, V>> groups, K key, IEnumerable<V> loads)
    {
        if (groups.IsNullOrEmpty())
        {
            throw new ArgumentOutOfRangeException(nameof(groups));
        }
        var group = groups.OrderBy(g => g.TotalLoad).First();
        group.AddLoadToGroup(key, loads);
    }
}
