namespace Atom.SDK.Core.Enumerations
{
    /// <summary>
    /// The protocol slugs that the SDK dials.
    /// </summary>
    public enum Protocols
    {
        [IsProtocol("IKEv2", IsSupported = true)] IKEv2,
        [IsProtocol(IsSupported = true)] TCP,
        [IsProtocol(IsSupported = true)] UDP,
        [IsProtocol("L2TP", IsSupported = true)] L2TP,
        [IsProtocol("PPTP", IsSupported = true)] PPTP,
        [IsProtocol("SSTP", IsSupported = true)] SSTP
    }
}
