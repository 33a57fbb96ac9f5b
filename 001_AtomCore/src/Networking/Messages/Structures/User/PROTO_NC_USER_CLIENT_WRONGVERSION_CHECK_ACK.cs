/*
 * Rejects the client version with no payload beyond the protocol value that the base constructor
 * writes.
 */
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.User
{
    public sealed class PROTO_NC_USER_CLIENT_WRONGVERSION_CHECK_ACK : NetworkMessage
    {
        public PROTO_NC_USER_CLIENT_WRONGVERSION_CHECK_ACK() : base(MessageProtocol.NC_USER_CLIENT_WRONGVERSION_CHECK_ACK)
        {

        }
    }
}
