/*
 * Holds one Windows power request that asks the system to stay running. Enable builds a reason
 * context, creates the request handle and sets the system-required type; Disable clears that type
 * and closes the handle. The handle and the active flag are the shared state, and both return to
 * their starting values on release.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// RAII wrapper around the PowerRequest API.
///
/// Sets the PowerRequestSystemRequired flag so Windows keeps the system
/// running while the tunnel is active.
///
/// Each PowerGuard is a single kernel object. Allocate one per active
/// VPN session; dispose to release.
/// </summary>
public sealed class PowerGuard : IDisposable
{
    private IntPtr _handle = IntPtr.Zero;
    private bool _active = false;

    [DllImport("kernel32.dll")]
    private static extern IntPtr PowerCreateRequest(ref REASON_CONTEXT context);

    [DllImport("kernel32.dll")]
    private static extern bool PowerSetRequest(IntPtr powerRequest, POWER_REQUEST_TYPE requestType);

    [DllImport("kernel32.dll")]
    private static extern bool PowerClearRequest(IntPtr powerRequest, POWER_REQUEST_TYPE requestType);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle(IntPtr handle);

    private enum POWER_REQUEST_TYPE
    {
        PowerRequestSystemRequired = 0,
        PowerRequestDisplayRequired = 1,
        PowerRequestAwayModeRequired = 2,
        PowerRequestExecutionRequired = 3,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct REASON_CONTEXT
    {
        public uint Version;
        public uint Flags;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string SimpleReasonString;
    }

    public bool IsActive => _active;

    public void Enable(string reason = "TelraNex: keep system awake while VPN is connected")
    {
        // A second Enable keeps the existing request rather than creating another handle.
        if (_active) return;

        // Flag value 1 selects the simple-string reason, so the reason text is marshalled as a
        // wide-string pointer.
        var context = new REASON_CONTEXT
        {
            Version = 0,
            Flags = 1, // POWER_REQUEST_CONTEXT_SIMPLE_STRING
            SimpleReasonString = reason,
        };

        _handle = PowerCreateRequest(ref context);
        // A zero handle leaves _active false, so a later Disable returns early.
        if (_handle != IntPtr.Zero)
        {
            PowerSetRequest(_handle, POWER_REQUEST_TYPE.PowerRequestSystemRequired);
            _active = true;
        }
    }

    public void Disable()
    {
        // Clearing before closing drops the request; resetting the fields lets Enable create a
        // fresh one.
        if (!_active || _handle == IntPtr.Zero) return;
        PowerClearRequest(_handle, POWER_REQUEST_TYPE.PowerRequestSystemRequired);
        CloseHandle(_handle);
        _active = false;
        _handle = IntPtr.Zero;
    }

    /// <summary>
    /// A repeated Dispose finds _active false and does nothing.
    /// </summary>
    public void Dispose() => Disable();
}
