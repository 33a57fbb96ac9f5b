/*
 * Reports a failed login; the only payload is the error code, written as a two-byte ushort.
 */
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.User
{
    public sealed class PROTO_NC_USER_LOGINFAIL_ACK : NetworkMessage
    {
        public PROTO_NC_USER_LOGINFAIL_ACK(LoginFailedErrorCode error) : base(MessageProtocol.NC_USER_LOGINFAIL_ACK)
        {
            this.Write((ushort)error);
        }
    }
}
