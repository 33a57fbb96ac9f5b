/*
 * Sends one boolean success flag, written as a single byte, as its whole payload.
 */
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.User
{
    public sealed class PROTO_NC_USER_XTRAP_ACK : NetworkMessage
    {
        public PROTO_NC_USER_XTRAP_ACK(bool success) : base(MessageProtocol.NC_USER_XTRAP_ACK)
        {
            this.Write(success);
        }
    }
}
