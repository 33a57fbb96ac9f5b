using System;

namespace Atom.SDK.Core.CustomEventArgs.AtomShield
{
    /// <summary>
    /// What the shield has blocked on the connected tunnel.
    /// </summary>
    public class AtomShieldDataEventArgs : EventArgs
    {
        public AtomShieldData AtomShieldData { get; set; }
    }

    public class AtomShieldData
    {
        public int BlockerCount { get; set; }
    }
}
