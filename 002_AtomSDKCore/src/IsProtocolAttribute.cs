/*
 * Attribute placed on protocol enum members to carry the RAS name, VPN strategy and support flag
 * that the protocol extension helpers read back.
 */
using System;

namespace Atom.SDK.Core
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    sealed class IsProtocolAttribute : Attribute
    {
        readonly string nameUsedInRAS;

        /// <summary>
        /// Supplies the name that DeviceName wraps.
        /// </summary>
        public IsProtocolAttribute(string nameUsedInRAS)
        {
            this.nameUsedInRAS = nameUsedInRAS;

        }

        /// <summary>
        /// With this constructor the name stays null, so DeviceName becomes "WAN Miniport ()".
        /// </summary>
        public IsProtocolAttribute() { }
        public string NameUsedInRAS
        {
            get { return nameUsedInRAS; }
        }

        /// <summary>
        /// Composed on each read, e.g. "X" gives "WAN Miniport (X)".
        /// </summary>
        public string DeviceName
        {
            get
            {
                return "WAN Miniport (" + NameUsedInRAS + ")";
            }
        }

        public int VpnStrategy { get; set; }

        public bool IsSupported { get; set; }

    }
}
