/*
 * Answers a world login with the client's handle, a one-byte count of the account's characters,
 * and then one WriteLogin record for each character, in list order.
 */
using Atom.Core.Diagnostics;
using Atom.Core.Extensions;
using Atom.Core.Game.GameObjects.Characters;
using Atom.Core.Networking.Messages;
using System;
using System.Linq;

namespace Atom.Core.Networking.Messages.Structures.User
{
    public sealed class PROTO_NC_USER_LOGINWORLD_ACK : NetworkMessage
    {
        public PROTO_NC_USER_LOGINWORLD_ACK(Client client) : base(MessageProtocol.NC_USER_LOGINWORLD_ACK)
        {
            Write(client.Handle);
            Write((byte)client.Account.Characters.Count);

            foreach (SimpleCharacter character in client.Account.Characters)
            {
                WriteLogin(character);
            }
        }
    }
}
