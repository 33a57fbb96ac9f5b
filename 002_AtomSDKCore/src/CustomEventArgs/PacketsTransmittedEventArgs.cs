using System;

namespace Atom.SDK.Core.CustomEventArgs
{
    /// <summary>
    /// The byte counters of the connected tunnel since it came up.
    /// </summary>
    public class PacketsTransmittedEventArgs : EventArgs
    {
        public long BytesReceived { get; set; }

        public long BytesSent { get; set; }
    }
}
