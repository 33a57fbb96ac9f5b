/*
 * Tests three Atom.Core utilities: splitting keyed item lists into groups of equal total load,
 * keeping a concurrent dictionary's count exact under parallel adds and removes, and comparing
 * doubles within a precision while counting their decimal places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Atom.Core;
using Xunit;

namespace Atom.Tests.AtomCore
{
    public class CollectionsAndNumbersTests
    {
        [Fact]
        public void Loads_are_balanced_into_the_lightest_groups()
        {
            var balancer = new CollectionBalancer<string, int>();
            var loads = new Dictionary<string, List<int>>
            {
                ["a"] = new List<int> { 1, 2, 3 },
                ["b"] = new List<int> { 4, 5 },
                ["c"] = new List<int> { 6 },
            };

            // Six items at three per group gives the two groups asserted below; "a" fills one
            // group alone with its three items, and "b" (2) and "c" (1) share the other.
            var groups = balancer.BalanceLoad(loads, balancer.EvaluateNbGroupExpected(6, 3)).ToList();

            Assert.Equal(2, groups.Count);
            Assert.All(groups, g => Assert.Equal(3, g.TotalLoad));
            Assert.Contains(groups, g => g.Loads.Keys.SequenceEqual(new[] { "a" }));
            Assert.Empty(balancer.BalanceLoad(new Dictionary<string, List<int>>(), 2));
        }

        [Fact]
        public void A_group_size_that_is_not_positive_is_refused()
        {
            var balancer = new CollectionBalancer<string, int>();
            Assert.Throws<ArgumentOutOfRangeException>(() => balancer.EvaluateNbGroupExpected(5, 0));
            // ToList forces enumeration, so the zero-size check is reached even if BalanceLoad
            // yields its groups lazily.
            Assert.Throws<ArgumentOutOfRangeException>(() => balancer.BalanceLoad(new Dictionary<string, List<int>> { ["a"] = new List<int> { 1 } }, 0).ToList());
        }

        [Fact]
        public void The_count_stays_exact_when_threads_add_and_remove_at_once()
        {
            // The full name selects the Atom.Core dictionary, not the framework one; one million
            // parallel adds then removes of keys 0 to 499999 must leave exactly 500000, which a
            // single lost count update would break.
            var dictionary = new Atom.Core.Collections.ConcurrentDictionary<int, int>();
            Parallel.For(0, 1000000, i => dictionary.Add(i, i));
            Parallel.For(0, 500000, i => dictionary.Remove(i, out _));

            Assert.Equal(500000, dictionary.Count);
        }

        [Fact]
        public void Doubles_compare_within_a_precision_and_decimals_are_counted()
        {
            Assert.True(DoubleHelper.AreDoubleAlmostEqual(1234.5, 1234.5 + 1e-9));
            Assert.False(DoubleHelper.AreDoubleAlmostEqual(1234.5, 1234.6));
            // A value near zero is not equal to zero, so the check is not a plain absolute
            // tolerance.
            Assert.False(DoubleHelper.AreDoubleAlmostEqual(0, 1e-20));
            Assert.False(DoubleHelper.AreDoubleAlmostEqual(-1, 1));
            // Unlike ==, two NaN values count as equal here.
            Assert.True(DoubleHelper.AreDoubleAlmostEqual(double.NaN, double.NaN));
            Assert.Equal(3, DoubleHelper.CountDecimalPlaces(-12.125));
            Assert.Equal(0, DoubleHelper.CountDecimalPlaces(42.0));
            // -12.125 gives 3, so the sign is ignored; infinity has no decimal places and yields
            // -1.
            Assert.Equal(-1, DoubleHelper.CountDecimalPlaces(double.PositiveInfinity));
        }
    }
}
