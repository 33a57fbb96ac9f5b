/*
 * Public enum of RAS protocols, each tagged by an IsProtocol attribute carrying a name string and
 * a RasVpnStrategy.
 */
namespace Atom.SDK.Core.Enumerations
{
    public enum RASProtocols
    {
        /// <summary>
        /// AUTOMATIC shares PPTP's name string, so only its strategy sets it apart.
        /// </summary>
        [IsProtocol("PPTP", VpnStrategy = RasVpnStrategy.VS_Default)] AUTOMATIC = 0,
        [IsProtocol("PPTP", VpnStrategy = RasVpnStrategy.VS_PptpOnly)] PPTP = 1,
        [IsProtocol("L2TP", VpnStrategy = RasVpnStrategy.VS_L2tpOnly)] L2TP = 2,
        [IsProtocol("SSTP", VpnStrategy = RasVpnStrategy.VS_SstpOnly)] SSTP = 79617,
        [IsProtocol("IKEv2", VpnStrategy = RasVpnStrategy.VS_Ikev2Only)] IKEv2 = 3
    }
}
