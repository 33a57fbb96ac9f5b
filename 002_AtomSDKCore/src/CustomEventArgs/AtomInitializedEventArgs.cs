using System;

namespace Atom.SDK.Core.CustomEventArgs
{
    /// <summary>
    /// Raised once the SDK has finished its initialization.
    /// </summary>
    public class AtomInitializedEventArgs : EventArgs
    {
    }
}
