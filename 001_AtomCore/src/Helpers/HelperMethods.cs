/*
 * Reflection and string helpers that split the properties of an ITable type into collection-like
 * and plain ones, build slash-joined URLs, and throw a caller-supplied exception on null or blank
 * input.
 */
using Atom.Core.IModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Atom.Core.Helpers
{
    internal static class HelperMethods
    {
        internal static string[] IncludeMultiple<T>() where T : ITable
        {
            Type type = typeof(T);
            // nameof gives just "IEnumerable", so GetInterface matches any type that implements
            // the non-generic IEnumerable; string implements it too and is therefore excluded
            // explicitly.
            var includeProperties = type.GetProperties().Where(x =>
            (x.PropertyType != typeof(string))
            && x.PropertyType.GetInterface(nameof(IEnumerable<ITable>)) != null
            ).Select(x => x.Name);
            return includeProperties.ToArray();
        }

        internal static IEnumerable<PropertyInfo> GetICollections<T>() where T : ITable
        {
            Type type = typeof(T);
            return type.GetProperties().Where(x =>
            (x.PropertyType != typeof(string))
            && x.PropertyType.GetInterface(nameof(IEnumerable<ITable>)) != null
            );
        }
        internal static IEnumerable<PropertyInfo> GetPropertiesExceptICollections<T>() where T : ITable
        {
            Type type = typeof(T);
            // Exact complement of GetICollections, so strings count as plain properties.
            return type.GetProperties().Where(x =>
            (x.PropertyType == typeof(string)) || x.PropertyType.GetInterface(nameof(IEnumerable<ITable>)) == null
            );
        }

        internal static string MakeUrl(string baseUrl, string endPoint)
        {
            return $"{baseUrl}/{endPoint}";
        }

        internal static string MakeUrl(string baseUrl, params string[] parameters)
        {
            var url = $"{baseUrl}/";
            foreach (var p in parameters)
            {
                url += $"{p}/";
            }
            // Drops the trailing slash: MakeUrl("h", "a", "b") builds "h/a/b/" and returns
            // "h/a/b", and with no parameters it returns "h".
            return url.Remove(url.Length - 1, 1);
        }
        internal static void ThrowIfNullOrEmpty(object obj, Exception exception)
        {
            if (obj == null)
            {
                throw exception;
            }
            // Only strings are checked for content; any other non-null object passes.
            if (obj is string)
            {
                var str = ((string)obj);
                if (String.IsNullOrWhiteSpace(str) || str.Length == 0)
                {
                    throw exception;
                }
            }
        }
    }
}
