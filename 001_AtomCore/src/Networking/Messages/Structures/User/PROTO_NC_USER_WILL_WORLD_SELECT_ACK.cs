/*
 * Replies with a ushort error value, followed by the otp string padded with zero bytes to 32
 * bytes.
 */
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.User
{
    public sealed class PROTO_NC_USER_WILL_WORLD_SELECT_ACK : NetworkMessage
    {
        public PROTO_NC_USER_WILL_WORLD_SELECT_ACK(ushort error, string otp) : base(MessageProtocol.NC_USER_WILL_WORLD_SELECT_ACK)
        {
            this.Write(error);
            this.Write(otp, 32);
        }
    }
}
