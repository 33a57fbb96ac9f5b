using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Atom.Core.Helpers
{
    /// <summary>
    /// Provides a set of extended methods used internally.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Converts object to JSON string.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="self"></param>
        /// <returns></returns>
        internal static string ToJson<T>(this T self)
        {
            return JsonConvert.SerializeObject(self);
        }

        /// <summary>
        /// Converts JSON string to given type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        internal static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Converts the given object to anonymous or dynamic object. (e.g. response.Convert<dynamic>());
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal static T Convert<T>(this object obj)
        {
            // Round-trips through JSON so the result has only what the serializer writes and the
            // target type reads, e.g. a typed model turned into dynamic.
            var raw = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<T>(raw);
        }

        /// <summary>
        /// Converts the given JSON string to anonymous or dynamic object. (e.g. response.Convert<dynamic>());
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static T Convert<T>(this string value)
        {
            // Unlike the object overload, the string is parsed as JSON directly rather than
            // serialized first.
            return JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// Gets the attributes of an enum value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumVal"></param>
        /// <returns></returns>
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : System.Attribute
        {
            var type = enumVal.GetType();
            // GetMember uses the value's name, so a value with no named member, such as a combined
            // flag or an undefined number, yields an empty array and memInfo[0] throws.
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
            // Only the first matching attribute is returned; null when the member has none.
            return (attributes.Length > 0) ? (T)attributes[0] : null;
        }

        /// <summary>
        /// Adds key/value pairs to a dictionary.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="S"></typeparam>
        /// <param name="source"></param>
        /// <param name="collection"></param>
        /// <param name="overwrite"></param>
        public static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collection, bool overwrite = false)
        {
            if (collection == null)
            {
                return;
            }
            foreach (var item in collection)
            {
                // With overwrite false, keys already in source keep their values; with true,
                // collection wins, e.g. source {a:1} plus {a:2,b:3} gives {a:1,b:3} or {a:2,b:3}.
                if (!source.ContainsKey(item.Key) || overwrite)
                    source[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Converts an enum string to enum.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumString"></param>
        /// <returns></returns>
        public static T ToEnum<T>(this string enumString) where T : struct
        {
            try
            {
                // Parsing ignores case, so "red" matches Red; numeric strings also parse, even to
                // values not defined in T.
                return (T)Enum.Parse(typeof(T), enumString, true);
            }
            catch (Exception ex)
            {
                // Any parse failure, including null input, surfaces as this exception with the
                // original kept as inner.
                throw new AtomCoreException("Enumeration doesn't contain items.", ex);
            }
        }

        /// <summary>
        /// Copies all propeties except Icollections to given object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="destination"></param>
        /// <param name="source"></param>
        internal static void CopyAllPropertiesExceptICollections<T>(this T destination, T source) where T : IModels.ITable
        {
            // Strings implement IEnumerable but are still copied; only other enumerable properties
            // are skipped.
            foreach (var property in HelperMethods.GetPropertiesExceptICollections<T>())
            {
                if (property.CanWrite)
                {
                    // Values are copied by reference, so reference-type properties end up shared
                    // between source and destination.
                    var value = property.GetValue(source, null);
                    property.SetValue(destination, value, null);
                }
            }
        }

        /// <summary>
        /// Makes /set all ICollection properties to Null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        internal static void MakeAllICollectionsNull<T>(this T source) where T : IModels.ITable
        {
            foreach (var property in HelperMethods.GetICollections<T>())
            {
                // Looks the property up on the runtime type by name, so a derived type's property
                // of the same name is the one set.
                source.GetType().GetProperty(property.Name).SetValue(source, null);
            }
        }
        /// <summary>
        /// The slug of a server reply as the protocol inventory keys it: without surrounding blanks.
        /// </summary>
        internal static string TransformProtocolSlug(string protocolSlug)
        {
            return protocolSlug?.Trim();
        }

        /// <summary>
        /// Converts a dictionary to querystring appended url string.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        internal static string ToRequestString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, string url)
        {
            // Keys and values are joined as they are, without URL encoding, and nothing is
            // inserted between url and the pairs, so url must already end in "?" or "&".
            string output = string.Join("&", dictionary.Select(kvp => string.Concat(kvp.Key, "=", kvp.Value)));
            return url + output;
        }
    }
}
