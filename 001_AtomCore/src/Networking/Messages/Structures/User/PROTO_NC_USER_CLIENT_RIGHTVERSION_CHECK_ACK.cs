/*
 * Accepts the client version by writing a key length byte and then the key bytes; the length byte
 * comes from the caller, not from the array.
 */
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.User
{
    public sealed class PROTO_NC_USER_CLIENT_RIGHTVERSION_CHECK_ACK : NetworkMessage
    {
        public PROTO_NC_USER_CLIENT_RIGHTVERSION_CHECK_ACK(byte xtrapServerKeyLength, byte[] xtrapServerKey) : base(MessageProtocol.NC_USER_CLIENT_RIGHTVERSION_CHECK_ACK)
        {
            this.Write(xtrapServerKeyLength);
            this.Write(xtrapServerKey);
        }
    }
}
