/*
 * Public enum of seven connection kinds, valued 0 (PSK) to 6.
 */
namespace Atom.SDK.Core.Enumerations
{
    public enum ConnectionType
    {
        PSK,
        Country,
        City,
        Channel,
        SmartConnect,
        Manual,
        ManualWithConfig
    }
}
