/*
 * Bundles what one connection needs: credentials or a UUID, a PSK, the VPNProperties, the redial
 * attempt count and the auto-reconnect flag. Each constructor sets only one of Credentials and
 * UUID.
 */
using Atom.Core.Models;

namespace Atom.SDK.Core.Models
{
    internal class VPNProfile
    {
        internal VPNProfile(Credentials credentials)
        {
            Credentials = credentials;
        }

        internal VPNProfile(string UUID)
        {
            this.UUID = UUID;
        }
        internal Credentials Credentials { get; set; }
        internal string UUID { get; set; }
        internal string PSK { get; set; }
        internal VPNProperties VPNProperties { get; set; }
        internal int RedialAttempts { get; set; }
        bool UseSplitTunneling { get; set; }
        internal bool ReConnectAutomatically { get; set; }
    }
}
