/*
 * Confirms character creation by writing the account's character count as one byte, then the new
 * character's full login record from WriteLogin.
 */
using Atom.Core.Game.GameObjects.Characters;
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;
using System;
using System.Linq;

namespace Atom.Core.Networking.Messages.Structures.Avatar
{
    public sealed class PROTO_NC_AVATAR_CREATESUCC_ACK : NetworkMessage
    {
        public PROTO_NC_AVATAR_CREATESUCC_ACK(Client client, SimpleCharacter character) : base(MessageProtocol.NC_AVATAR_CREATESUCC_ACK)
        {
            this.Write((byte)client.Account.Characters.Count);
            this.WriteLogin(character);
        }
    }
}
