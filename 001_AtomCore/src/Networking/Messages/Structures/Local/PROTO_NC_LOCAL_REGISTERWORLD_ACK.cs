/*
 * Answers a world registration request with a single boolean success byte as its only payload.
 */
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.Local
{
    public sealed class PROTO_NC_LOCAL_REGISTERWORLD_ACK : NetworkMessage
    {
        public PROTO_NC_LOCAL_REGISTERWORLD_ACK(bool success) : base(MessageProtocol.NC_LOCAL_REGISTERWORLD_ACK)
        {
            this.Write(success);
        }
    }
}
