/*
 * Sends a world's status byte, its IP padded to 16 bytes, a ushort port, and then the validate_new
 * string padded to 64 bytes.
 */
using Atom.Core.Local;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.User
{
    public sealed class PROTO_NC_USER_WORLDSELECT_ACK : NetworkMessage
    {
        public PROTO_NC_USER_WORLDSELECT_ACK(WorldStatus worldstatus, string ip, ushort port, string validate_new) : base(MessageProtocol.NC_USER_WORLDSELECT_ACK)
        {
            this.Write((byte)worldstatus);
            this.Write(ip, 16);
            this.Write(port);
            this.Write(validate_new, 64);
        }
    }
}
