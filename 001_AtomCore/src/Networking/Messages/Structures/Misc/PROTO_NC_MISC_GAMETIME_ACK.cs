/*
 * Sends a time of day as three bytes, hour, minute and second, taken from the offset's own clock
 * rather than UTC.
 */
using System;

namespace Atom.Core.Networking.Messages.Structures.Misc
{
    public class PROTO_NC_MISC_GAMETIME_ACK : NetworkMessage
    {
        public PROTO_NC_MISC_GAMETIME_ACK(DateTimeOffset timeOffset) : base(MessageProtocol.NC_MISC_GAMETIME_ACK)
        {
            this.Write((byte)timeOffset.Hour);
            this.Write((byte)timeOffset.Minute);
            this.Write((byte)timeOffset.Second);
        }
    }
}
