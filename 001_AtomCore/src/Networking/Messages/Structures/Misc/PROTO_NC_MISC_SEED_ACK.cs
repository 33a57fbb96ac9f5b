/*
 * Sends a single ushort seed as the whole payload after the protocol value.
 */
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.Misc
{
    public sealed class PROTO_NC_MISC_SEED_ACK : NetworkMessage
    {
        public PROTO_NC_MISC_SEED_ACK(ushort seed) : base(MessageProtocol.NC_MISC_SEED_ACK)
        {
            this.Write(seed);
        }
    }
}
