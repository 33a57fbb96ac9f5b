/*
 * Writes a one-byte world count, then each world's number, 16-byte name and status byte, sorted by
 * Number, in the same layout as the login world list.
 */
using Atom.Core.Local;
using Atom.Core.Serialization;
using Atom.Core.Collections;
using System;
using System.Linq;

namespace Atom.Core.Networking.Messages.Structures.User
{
    public sealed class PROTO_NC_USER_WORLD_STATUS_ACK : NetworkMessage
    {
        public PROTO_NC_USER_WORLD_STATUS_ACK(List<World> worlds) : base(MessageProtocol.NC_USER_WORLD_STATUS_ACK)
        {
            this.Write((byte)worlds.Count);

            foreach (World world in worlds.OrderBy(x => x.Number))
            {
                this.Write(world);
            }
        }
    }
}
