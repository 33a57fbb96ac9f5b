/*
 * Describes a game world: its connection, name, number, address, port, load and status, with
 * status starting at High. Serialize ignores the mode and writes only the number byte, the name
 * padded to 16 bytes and the status byte; that is the entry the world list messages write for each
 * world.
 */
using Atom.Core.Diagnostics;
using Atom.Core.Extensions;
using Atom.Core;
using Atom.Core.Networking;
using Atom.Core.Networking.Messages;
using Atom.Core.Serialization;
using static Atom.Core.Extensions.ServerExtensions;

namespace Atom.Core.Local
{
    public class World : ISerializable
    {
        public Client Client { get; set; }

        public string Name { get; set; }

        public byte Number { get; set; }

        public string IPAddress { get; set; }

        public int Port { get; set; }
        public long LastStatusUpdate { get; set; }
        public int Load { get; set; }

        public WorldStatus Status { get; set; } = WorldStatus.High;

        public void Serialize(NetworkMessage msg, SerializeType mode = SerializeType.Default)
        {
            msg.Write(this.Number);
            msg.Write(this.Name, 16);
            msg.Write((byte)this.Status);
        }
    }
}
