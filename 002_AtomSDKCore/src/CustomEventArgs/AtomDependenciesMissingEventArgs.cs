using System;
using Atom.Core.Exceptions;

namespace Atom.SDK.Core.CustomEventArgs
{
    /// <summary>
    /// Raised when the service, drivers or files the SDK needs are not installed.
    /// </summary>
    public class AtomDependenciesMissingEventArgs : EventArgs
    {
        public AtomException Exception { get; set; }
    }
}
