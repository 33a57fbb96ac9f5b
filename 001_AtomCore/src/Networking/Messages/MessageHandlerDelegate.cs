/*
 * Signature for a callback that takes one NetworkMessage and returns nothing.
 */
namespace Atom.Core.Networking.Messages
{
    public delegate void MessageHandlerDelegate(NetworkMessage msg);
}
