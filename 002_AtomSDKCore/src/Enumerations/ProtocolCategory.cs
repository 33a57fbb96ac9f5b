/*
 * Internal enum of three protocol categories: RAS 0, OPENVPN 1, STEALTH 2.
 */
namespace Atom.SDK.Core.Enumerations
{
    enum ProtocolCategory
    {
        RAS, OPENVPN, STEALTH
    }
}
