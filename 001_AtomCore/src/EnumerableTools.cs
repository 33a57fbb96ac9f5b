/*
 * Null-or-empty checks as extension methods; a sequence counts as empty when it is null or when
 * Any finds no first element.
 */
using System.Collections.Generic;
using System.Linq;

namespace Atom.Core
{
    public static class EnumerableTools
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }
    }
}
