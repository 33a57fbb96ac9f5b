/*
 * Holds a configuration text with its version, plus flags for whether it exists and whether it is
 * OVPN.
 */
namespace Atom.SDK.Core.Models
{
    class CustomConfiguration
    {
        internal string ConfigVersion { get; set; }
        internal string Configuration { get; set; }
        internal bool IsExist { get; set; }
        internal bool IsOVPN { get; set; }
    }
}
