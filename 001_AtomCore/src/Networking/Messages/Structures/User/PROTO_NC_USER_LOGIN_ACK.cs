/*
 * Sends the world list as a one-byte count, followed by each world's Serialize output, sorted by
 * world number rather than by list order.
 */
using System;
using System.Linq;
using Atom.Core.Local;
using Atom.Core.Serialization;
using Atom.Core.Collections;

namespace Atom.Core.Networking.Messages.Structures.User
{
    public sealed class PROTO_NC_USER_LOGIN_ACK : NetworkMessage
    {
        public PROTO_NC_USER_LOGIN_ACK(List<World> worlds) : base(MessageProtocol.NC_USER_LOGIN_ACK)
        {
            this.Write((byte)worlds.Count);

            foreach (World world in worlds.OrderBy(x => x.Number))
            {
                this.Write(world);
            }
        }
    }
}
