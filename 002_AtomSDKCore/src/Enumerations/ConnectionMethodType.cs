/*
 * Internal enum of four connection method values, Manual through SmartConnect, numbered 0 to 3.
 */
namespace Atom.SDK.Core.Enumerations
{
    enum ConnectionMethodType
    {
        Manual,
        PSK,
        Params,
        SmartConnect
    }
}
