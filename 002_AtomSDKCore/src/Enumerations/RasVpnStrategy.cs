namespace Atom.SDK.Core.Enumerations
{
    /// <summary>
    /// The VPN strategies of a Windows RAS phone-book entry (its dwVpnStrategy).
    /// </summary>
    internal static class RasVpnStrategy
    {
        internal const int VS_Default = 0;
        internal const int VS_PptpOnly = 1;
        internal const int VS_L2tpOnly = 3;
        internal const int VS_SstpOnly = 5;
        internal const int VS_Ikev2Only = 7;
    }
}
