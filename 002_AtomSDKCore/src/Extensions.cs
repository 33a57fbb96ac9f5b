/*
 * Internal extension helpers used across the SDK. Protocol slugs are parsed into enum members
 * whose IsProtocolAttribute supplies the strategy, device name and support flag. API request
 * parameters are built as a dictionary by ToParams and then extended by the chainable With*
 * methods, each of which returns the same dictionary. The remaining helpers read and write
 * appSettings, merge dictionaries, compare strings, filter protocols, dedupe sequences, walk
 * exception chains and pick the nearest country.
 */
using Atom.Core.Enums;
using Atom.Core.Helpers;
using Atom.Core.IModels;
using Atom.Core.Models;
using Atom.SDK.Core.Enumerations;
using Atom.SDK.Core.Helpers;
using HelperMethods = Atom.SDK.Core.Helpers.HelperMethods;
using Atom.SDK.Core.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;

namespace Atom.SDK.Core
{
    internal static class Extensions
    {
        /// <summary>
        /// Parses the slug into a RASProtocols member and returns its attribute's VpnStrategy;
        /// nothing is caught, so a failed lookup throws to the caller.
        /// </summary>
        internal static int ToVpnStrategy(this Protocol protocol)
        {
            return Atom.Core.Helpers.Extensions.ToEnum<Enumerations.RASProtocols>(protocol.ProtocolSlug).GetAttributeOfType<IsProtocolAttribute>().VpnStrategy;
        }

        /// <summary>
        /// Uses the same RASProtocols lookup as ToVpnStrategy and returns the attribute's composed
        /// "WAN Miniport (...)" name.
        /// </summary>
        internal static String ToDeviceName(this Protocol protocol)
        {
            return Atom.Core.Helpers.Extensions.ToEnum<Enumerations.RASProtocols>(protocol.ProtocolSlug).GetAttributeOfType<IsProtocolAttribute>().DeviceName;
        }

        /// <summary>
        /// Unlike the two methods above, this parses against the Protocols enum and reads
        /// IsSupported from the attribute.
        /// </summary>
        internal static bool IsSupported(this Protocol protocol)
        {
            try
            {
                return Atom.Core.Helpers.Extensions.ToEnum<Enumerations.Protocols>(protocol.ProtocolSlug).GetAttributeOfType<IsProtocolAttribute>().IsSupported;
            }
            catch
            {
                // Any exception from the parse or attribute read counts as unsupported instead of
                // propagating.
                return false;
            }
        }

        internal static ProtocolCategory GetCategory(this Protocol protocol)
        {
            if (protocol.IsOpenVpnProtocol)
                return ProtocolCategory.OPENVPN;
            else
                return ProtocolCategory.RAS;
        }

        /// <summary>
        /// Merges collection into source in place; if either is null nothing happens.
        /// </summary>
        internal static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collection, bool overwrite = false)
        {
            if (source != null && collection != null)
            {
                foreach (var item in collection)
                {
                    // Existing keys keep their values unless overwrite is true: source {a:1} plus
                    // {a:2,b:3} gives {a:1,b:3}, or {a:2,b:3} when overwriting.
                    if (!source.ContainsKey(item.Key) || overwrite)
                    {
                        source[item.Key] = item.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Null-safe substring test: a null source or substring returns false instead of throwing.
        /// </summary>
        internal static bool Contains(this string source, string substring, System.StringComparison comparisonType)
        {
            return source != null
                  && substring != null
                  && source.IndexOf(substring, comparisonType) >= 0;
        }

        /// <summary>
        /// Builds a throwaway Protocol from the enum name so the OpenVPN test stays in one place.
        /// </summary>
        internal static bool IsOpenVpnProtocol(this Enumerations.Protocols protocol)
        {
            return new Protocol(protocol.ToString()).IsOpenVpnProtocol;
        }

        /// <summary>
        /// Matches by DisplayName against every service installed on this machine.
        /// </summary>
        internal static bool Exists(this ServiceController service)
        {
            return ServiceController.GetServices().FirstOrDefault(s => s.DisplayName == service.DisplayName) != null;
        }

        /// <summary>
        /// Returns an empty string when the config is null, the key is missing or the stored value
        /// is empty, so callers cannot tell these cases apart.
        /// </summary>
        internal static string Get(this System.Configuration.Configuration config, string key)
        {
            string value = string.Empty;

            if (config != null)
            {
                KeyValueConfigurationElement keyValueConfigurationElement = config.AppSettings.Settings[key];
                if (keyValueConfigurationElement != null)
                {
                    string keyValue = keyValueConfigurationElement.Value;
                    if (!string.IsNullOrEmpty(keyValue))
                    {
                        value = keyValue;
                    }
                }
            }

            return value;

        }

        /// <summary>
        /// Updates the key if present, otherwise adds it, then saves the configuration; a null
        /// config or empty key is ignored.
        /// </summary>
        internal static void Set(this System.Configuration.Configuration config, string key, string value)
        {
            if (config != null && !string.IsNullOrEmpty(key))
            {
                if (config.AppSettings.Settings.AllKeys.Contains(key))
                {
                    config.AppSettings.Settings[key].Value = value;
                }
                else
                {
                    config.AppSettings.Settings.Add(key, value);
                }
                // Save writes the change out at once, so each Set call persists on its own.
                config.Save();
            }
        }

        /// <summary>
        /// Starts the request parameter dictionary from the selected location and protocols; the
        /// result is meant to be extended with the With* helpers.
        /// </summary>
        internal static Dictionary<string, object> ToParams(this VPNProperties vpnProperties)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            if (vpnProperties.City != null)
            {
                parameters.Add(Common.PARAM_sCountrySlug_key, vpnProperties.City.CountrySlug.ToString());
                parameters.Add(Common.PARAM_iCityId_key, vpnProperties.City.Id.ToString());
            }
            if (vpnProperties.Country != null)
            {
                parameters.Add(Common.PARAM_sCountrySlug_key, vpnProperties.Country.CountrySlug.ToString());
            }
            if (vpnProperties.Channel != null)
            {
                parameters.Add(Common.PARAM_iChannelId_key, vpnProperties.Channel.Id.ToString());
            }
            // The primary Protocol is read without a null check, so it must be set before calling.
            parameters.Add(Common.PARAM_sProtocolSlug1_key, HelperMethods.GetProtocolName(vpnProperties.Protocol.ProtocolSlug));

            if (vpnProperties.SecondaryProtocol != null)
            {
                parameters.Add(Common.PARAM_sProtocolSlug2_key, HelperMethods.GetProtocolName(vpnProperties.SecondaryProtocol.ProtocolSlug));
            }
            if (vpnProperties.TertiaryProtocol != null)
            {
                parameters.Add(Common.PARAM_sProtocolSlug3_key, HelperMethods.GetProtocolName(vpnProperties.TertiaryProtocol.ProtocolSlug));
            }

            return parameters;
        }

        /// <summary>
        /// Every With* helper mutates and returns the same dictionary, so calls can be chained;
        /// Dictionary.Add means each key may be added only once.
        /// </summary>
        internal static Dictionary<string, object> WithDeviceType(this Dictionary<string, object> parameters)
        {
            parameters.Add(Common.PARAM_sDeviceType_key, Common.PARAM_sDeviceType_value);
            return parameters;
        }

        /// <summary>
        /// Null, empty or whitespace usernames are left out rather than sent blank.
        /// </summary>
        internal static Dictionary<string, object> WithUsername(this Dictionary<string, object> parameters, string username)
        {
            if(username.IsNotNullOrEmptyOrWhitespace())
            {
                parameters.Add(Common.PARAM_sUsername_key, username);
            }
            return parameters;
        }

        /// <summary>
        /// A reseller id of 0 counts as absent and adds nothing.
        /// </summary>
        internal static Dictionary<string, object> WithResellerId(this Dictionary<string, object> parameters, int resellerId)
        {
            if (resellerId != 0)
            {
                parameters.Add(Common.PARAM_iResellerId_key, resellerId.ToString());
            }
            return parameters;
        }

        /// <summary>
        /// Adds up to three data center ids as a list under "sDataCenters"; a null or empty input
        /// adds nothing.
        /// </summary>
        internal static Dictionary<string, object> WithDataCenters(this Dictionary<string, object> parameters, List<DataCenter> dataCenters)
        {
            if(dataCenters != null && dataCenters.Count() > 0)
            {
                // Keeps entries with positive latency and takes the first three in list order, not
                // sorted: latencies [0,40,25,60,10] yield the ids of the 40, 25 and 60 entries.
                var sDataCenters = dataCenters.Where(x => ((Pingable)x).Latency > 0)?.Take(3)?.Select(x => x.Id)?.ToList();
                if (sDataCenters?.Count > 0)
                {
                    parameters.Add("sDataCenters", sDataCenters);
                }
            }
            return parameters;
        }

        /// <summary>
        /// IsNullOrWhiteSpace already covers empty strings, so this is true only for text with at
        /// least one non-whitespace character.
        /// </summary>
        internal static bool IsNotNullOrEmptyOrWhitespace(this string source)
        {
            return !String.IsNullOrEmpty(source) && !String.IsNullOrWhiteSpace(source);
        }

        internal static bool IsNullOrEmptyOrWhitespace(this string source)
        {
            return !source.IsNotNullOrEmptyOrWhitespace();
        }

        /// <summary>
        /// Inserts the key or replaces its value, so repeated keys never throw.
        /// </summary>
        internal static void AddOrUpdate<T, W>(this Dictionary<T, W> dictionary, T key, W value)
        {
            if (dictionary == null)
            {
                dictionary = new Dictionary<T, W>();
            }

            if (!dictionary.Keys.Contains(key))
            {
                dictionary.Add(key, value);
            }
            else
            {
                dictionary[key] = value;
            }
        }

        /// <summary>
        /// Reads a public instance property by exact name through reflection; an unknown name
        /// returns null.
        /// </summary>
        internal static object GetPropValue(this object obj, string value)
        {
            var pi = obj.GetType().GetProperty(value);
            if (pi != null)
                return pi.GetValue(obj, null);
            return null;
        }

        /// <summary>
        /// Lazily yields elements whose key has not been seen yet, so the first occurrence wins and
        /// input order is kept.
        /// </summary>
        internal static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Returns the host part of an absolute URL; any parse failure, such as a relative or null
        /// string, gives an empty string.
        /// </summary>
        internal static string GetHostName(this string url)
        {
            try
            {
                Uri serverUrl = new Uri(url);
                return serverUrl.Host;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Keeps only protocols whose slug exactly matches one of six enum names; the comparison is
        /// case-sensitive.
        /// </summary>
        internal static List<Protocol> FilteredProtocol(this List<Protocol> protocols)
        {
            return protocols.Where((x) =>
            {
                if (x.ProtocolSlug == Enumerations.Protocols.IKEv2.ToString() ||
                    x.ProtocolSlug == Enumerations.Protocols.TCP.ToString() ||
                    x.ProtocolSlug == Enumerations.Protocols.UDP.ToString() ||
                    x.ProtocolSlug == Enumerations.Protocols.L2TP.ToString() ||
                    x.ProtocolSlug == Enumerations.Protocols.PPTP.ToString() ||
                    x.ProtocolSlug == Enumerations.Protocols.SSTP.ToString()) return true;

                return false;

            })?.ToList();
        }

        /// <summary>
        /// The single-protocol form of FilteredProtocol, using the same six slugs.
        /// </summary>
        internal static bool IsSupportedProtocol(this Protocol protocol)
        {
            if (protocol.ProtocolSlug == Enumerations.Protocols.IKEv2.ToString() ||
                   protocol.ProtocolSlug == Enumerations.Protocols.TCP.ToString() ||
                   protocol.ProtocolSlug == Enumerations.Protocols.UDP.ToString() ||
                   protocol.ProtocolSlug == Enumerations.Protocols.L2TP.ToString() ||
                   protocol.ProtocolSlug == Enumerations.Protocols.PPTP.ToString() ||
                   protocol.ProtocolSlug == Enumerations.Protocols.SSTP.ToString()) return true;

            return false;
        }

        /// <summary>
        /// Maps each listed tag to its display key.
        /// </summary>
        internal static string EnumToString(this SmartConnectTag smartConnectTag)
        {
            switch (smartConnectTag)
            {
                case SmartConnectTag.ATOM_AUTOMATIC:
                    return "SmartConnectAutomatic";

                case SmartConnectTag.ATOM_AUTOMATIC_FILE_SHARING:
                    return "SmartConnectAutomaticFileSharing";

                case SmartConnectTag.ATOM_AVF_FILE_SHARING:
                    return "SmartConnectAvfFileSharing";

                case SmartConnectTag.ATOM_AVF_SECURITY:
                    return "SmartConnectAvfSecurity";

                case SmartConnectTag.ATOM_FILE_SHARING:
                    return "SmartConnectFileSharing";

                case SmartConnectTag.ATOM_FREE_FILE_SHARING:
                    return "SmartConnectFreeFileSharing";

                case SmartConnectTag.ATOM_FREE_USERS:
                    return "SmartConnectFreeUsers";

                case SmartConnectTag.ATOM_NATTED:
                    return "SmartConnectNatted";

                case SmartConnectTag.ATOM_NATTED_FILE_SHARING:
                    return "SmartConnectNattedFileSharing";

                case SmartConnectTag.ATOM_PAID:
                    return "SmartConnectPaid";

                // Tags not listed here map to an empty string.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Defaults to a current-culture ignore-case search; unlike Contains above, text and value
        /// must not be null.
        /// </summary>
        internal static bool ContainsCaseInsensitive(this string text, string value,
            StringComparison stringComparison = StringComparison.CurrentCultureIgnoreCase)
        {
            return text.IndexOf(value, stringComparison) >= 0;
        }

        /// <summary>
        /// Lowercase hex, two digits per byte: {0x0A, 0xFF} gives "0aff", and an empty array gives
        /// "".
        /// </summary>
        internal static string MergeToString(this byte[] bytes)
        {
            StringBuilder hex = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
                hex.Append(bytes[i].ToString("x2"));
            return hex.ToString();
        }

        /// <summary>
        /// Returns the first WebException found by walking the InnerException chain, or null if
        /// there is none.
        /// </summary>
        internal static WebException ExtractWebException(this Exception ex)
        {
            if (ex == null)
                return null;

            if (ex is WebException)
                return (WebException)ex;

            Exception inner = ex;
            // Stops either on a WebException or when the chain has no further inner exception.
            while ((inner is WebException) == false && inner.InnerException != null)
                inner = inner.InnerException;

            if (inner is WebException)
                return (WebException)inner;
            else
                return null;
        }

        /// <summary>
        /// Linear scan for the country nearest the given coordinates, skipping slugs in
        /// countriesToIgnore; returns null when nothing qualifies.
        /// </summary>
        internal static Country GetClosestCountry(this IEnumerable<Country> countries, double sLatitude, double sLongitude, IEnumerable<string> countriesToIgnore = null)
        {
            Country closestCountry = null;
            double smallestDistance = 0.0;

            countriesToIgnore = countriesToIgnore ?? new string[0];

            if (countries != null)
            {
                foreach (Country country in countries)
                {
                    if (!countriesToIgnore.Contains(country.CountrySlug))
                    {
                        double distance = HelperMethods.GetCoordinatesDistance(sLatitude, sLongitude, country.Latitude, country.Longitude);
                        // The first country always seeds the minimum; only strictly smaller
                        // distances replace it, so ties keep the earlier country.
                        if (closestCountry == null || distance < smallestDistance)
                        {
                            smallestDistance = distance;
                            closestCountry = country;
                        }
                    }
                }
            }

            return closestCountry;
        }
    }
}
