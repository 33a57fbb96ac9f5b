/*
 * Reports a failed character creation; the only payload is the error code, written as a two-byte
 * ushort.
 */
using Atom.Core.Game.GameObjects.Characters;
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;

namespace Atom.Core.Networking.Messages.Structures.Avatar
{
    public sealed class PROTO_NC_AVATAR_CREATEFAIL_ACK : NetworkMessage
    {
        public PROTO_NC_AVATAR_CREATEFAIL_ACK(CreateCharacterFailedErrorCode error) : base(MessageProtocol.NC_AVATAR_CREATEFAIL_ACK)
        {
            this.Write((ushort)error);
        }
    }
}
