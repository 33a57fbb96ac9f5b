/*
 * Public enum of eleven dial error kinds, numbered in declaration order from Exception at 0 to
 * AdapterDisabled at 10.
 */
using System;

namespace Atom.SDK.Core.Enumerations
{
    public enum DialErrorType
    {
        Exception,
        ServerEmpty,
        ConnectionTimedOut,
        CannotResolveHost,
        TLSHandshakeFailed,
        InactivityTimeout,
        AuthFailed,
        TelnetClientFailed,
        ConnectionReset,
        Stealth_Services_not_ready,
        AdapterDisabled
    }
}
