/*
 * Holds an IP geolocation result with every field, including the coordinates, kept as a string.
 */
namespace Atom.SDK.Core.Models
{
    class IPLocation
    {
        internal string success { get; set; }
        internal string ip { get; set; }
        internal string city { get; set; }
        internal string country { get; set; }
        internal string iso2 { get; set; }
        /// <summary>
        /// Coordinates are strings here, so callers must parse them before any numeric use.
        /// </summary>
        internal string latitude { get; set; }
        internal string longituge { get; set; }
        internal string isp { get; set; }
        internal string organization { get; set; }
    }
}
