#nullable enable
#pragma warning disable CS1573

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CaldeRia.AtomBroker
{
    /// <summary>
    /// Makes a wedged start self-healing: it finds the tunnel half that a previously failed
    /// start left behind and asks its owner to let go of it, then waits for what it owns to
    /// actually be gone before the caller goes on.
    /// <para>
    /// Two halves are looked at: a TAP adapter that is still up, and a RAS connection on the
    /// phonebook entry this product dials. RAS connections are hung up only when the entry is
    /// ours; openvpn processes are asked to exit through their management interface
    /// (<c>signal SIGTERM</c>) only when a running Atom service started them.
    /// </para>
    /// <para>
    /// A tunnel we cannot match to any of those is left untouched.
    /// </para>
    /// </summary>
    internal static class TunnelReconciler
    {
        /// <summary>Part of the description of the TAP adapter openvpn uses.</summary>
        private const string TapDescriptionPrefix = "TAP-Windows Adapter";

        /// <summary>Image name of the openvpn processes.</summary>
        private const string OpenVpnProcessName = "openvpn";

        /// <summary>
        /// The file name of the Atom service executable; a service running from it counts
        /// as this product's.
        /// </summary>
        private const string ServiceExecutable = "Atom.SDK.WindowsService.exe";

        /// <summary>
        /// What openvpn's management interface announces when a client connects. Only a
        /// port that identifies itself with it is sent the signal.
        /// </summary>
        private const string ManagementBanner = "OpenVPN Management Interface";

        /// <summary>The RAS phonebook entry this product dials.</summary>
        private static volatile string? _rasEntryName;

        /// <summary>The name of the Windows service this product registered.</summary>
        private static volatile string? _serviceName;

        public static void Configure(string rasEntryName, string serviceName)
        {
            _rasEntryName = rasEntryName;
            _serviceName = serviceName;
        }

        /// <summary>
        /// Bound on connecting to, reading from and writing to a management port.
        /// </summary>
        private static readonly TimeSpan ManagementIoTimeout = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Clears a wedge.
        /// <para>
        /// Returns <c>true</c> when there was nothing to clear, when nothing of what was there
        /// is this product's, or when what was there is gone by the time it returns.
        /// Returns <c>false</c> when the tunnel is still up after <paramref name="timeout"/>.
        /// </para>
        /// </summary>
        public static bool Reconcile(string phase, TimeSpan timeout)
        {
            if (BrokerInstance.IsTest)
            {
                return true;
            }

            var left = Describe();
            if (left == null)
            {
                return true;
            }

            BrokerLog.Info("Reconcile (" + phase + "): a tunnel is up that this broker did not dial: " + left + ".");

            var hungUp = HangUpRasConnections();
            var signalled = SignalOpenVpnProcesses();
            var closed = hungUp + signalled;
            if (closed == 0)
            {
                // Nothing of ours to hang up or signal.
                BrokerLog.Info("Reconcile (" + phase + "): none of it is this product's; leaving it alone.");
                return true;
            }

            // A TAP adapter is waited for only when an openvpn of ours was asked to exit; another
            // client's adapter stays up.
            if (AwaitTeardown(timeout, signalled > 0))
            {
                BrokerLog.Info("Reconcile (" + phase + "): the tunnel is closed.");
                return true;
            }

            BrokerLog.Error("Reconcile (" + phase + "): the tunnel is still up after " + (int)timeout.TotalSeconds
                + "s: " + (Describe(signalled > 0) ?? "<gone>") + ". It is no longer reachable from this process"
                + "; clearing it needs the elevated repair path.");
            return false;
        }

        /// <summary>
        /// What, if anything, is still up: a TAP adapter that is up (unless
        /// <paramref name="countTapAdapter"/> is false), and RAS connections on our phonebook
        /// entry. <c>null</c> when there is none.
        /// </summary>
        public static string? Describe(bool countTapAdapter = true)
        {
            var found = new List<string>();

            var adapter = countTapAdapter ? UpTapAdapter() : null;
            if (adapter != null)
            {
                found.Add("TAP adapter '" + adapter.Description + "' is up");
            }

            foreach (var connection in RasConnections())
            {
                if (IsOurRasEntry(connection))
                {
                    found.Add("RAS connection '" + connection.szEntryName + "' is up");
                }
            }

            return found.Count == 0 ? null : string.Join("; ", found);
        }

        private static bool AwaitTeardown(TimeSpan timeout, bool countTapAdapter)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline)
            {
                if (Describe(countTapAdapter) == null)
                {
                    return true;
                }

                Thread.Sleep(250);
            }

            return Describe(countTapAdapter) == null;
        }

        /// <summary>
        /// The first TAP adapter that is up, found by its description.
        /// </summary>
        private static NetworkInterface? UpTapAdapter()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(delegate (NetworkInterface adapter)
                {
                    return adapter.Description != null
                        && adapter.Description.IndexOf(TapDescriptionPrefix, StringComparison.OrdinalIgnoreCase) >= 0
                        && adapter.OperationalStatus == OperationalStatus.Up;
                });
            }
            catch (NetworkInformationException exception)
            {
                BrokerLog.Error("Reconcile: could not enumerate network adapters: " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Asks every openvpn <b>this product's service started</b> to leave through its
        /// management interface, with <c>signal SIGTERM</c>. Returns how many such processes
        /// were found.
        /// </summary>
        private static int SignalOpenVpnProcesses()
        {
            var serviceProcessIds = AtomServiceProcessIds();
            var signalled = 0;

            foreach (var process in FindOpenVpnProcesses())
            {
                using (process)
                {
                    if (!BelongsToThisProduct(process.Id, serviceProcessIds))
                    {
                        continue;
                    }

                    signalled++;

                    foreach (var port in LoopbackListenerPorts(process.Id))
                    {
                        if (SendManagementSignal(port))
                        {
                            BrokerLog.Info("Reconcile: asked openvpn (pid " + process.Id + ") to exit through its management interface on port " + port + ".");
                            break;
                        }
                    }
                }
            }

            return signalled;
        }

        /// <summary>
        /// True when the parent of <paramref name="processId"/> is one of the running Atom
        /// services. When none of them is running the process cannot be attributed, and is
        /// left alone.
        /// </summary>
        private static bool BelongsToThisProduct(int processId, ICollection<int> serviceProcessIds)
        {
            if (serviceProcessIds.Count == 0)
            {
                BrokerLog.Info("Reconcile: no running Atom service was found; leaving openvpn (pid " + processId + ") alone.");
                return false;
            }

            var parent = ParentProcessId(processId);
            if (!serviceProcessIds.Contains(parent))
            {
                BrokerLog.Info("Reconcile: openvpn (pid " + processId + ") was started by pid "
                    + parent + ", which is not an Atom service; leaving it alone.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Process IDs of the running Atom services, read from <c>Win32_Service</c>.
        /// </summary>
        private static HashSet<int> AtomServiceProcessIds()
        {
            var result = new HashSet<int>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Name, ProcessId, PathName FROM Win32_Service WHERE State = 'Running'"))
                using (var services = searcher.Get())
                {
                    foreach (ManagementObject service in services)
                    {
                        using (service)
                        {
                            var pid = service["ProcessId"];
                            if (pid == null || !IsAtomService(service["Name"] as string, service["PathName"] as string))
                            {
                                continue;
                            }

                            var value = Convert.ToInt32(pid, CultureInfo.InvariantCulture);
                            if (value != 0)
                            {
                                result.Add(value);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                BrokerLog.Error("Reconcile: could not enumerate the Atom services: "
                    + exception.GetType().Name + ": " + exception.Message);
            }

            return result;
        }

        /// <summary>
        /// True for the service this product registered (its name is configured), or for a
        /// service running from <c>Atom.SDK.WindowsService.exe</c>.
        /// </summary>
        private static bool IsAtomService(string? name, string? imagePath)
        {
            if (!string.IsNullOrEmpty(_serviceName)
                && string.Equals(name, _serviceName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return (imagePath ?? string.Empty).Replace("\"", string.Empty)
                .TrimEnd().EndsWith(ServiceExecutable, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The parent of <paramref name="processId"/>; 0 when it cannot be read.</summary>
        private static int ParentProcessId(int processId)
        {
            return QueryInt("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = " + processId.ToString(CultureInfo.InvariantCulture), "ParentProcessId");
        }

        /// <summary>
        /// First row's <paramref name="property"/>, or <c>0</c> when the query fails: the
        /// caller treats 0 as "cannot attribute", which leaves the process untouched.
        /// </summary>
        private static int QueryInt(string query, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                using (var results = searcher.Get())
                {
                    foreach (ManagementObject row in results)
                    {
                        using (row)
                        {
                            var value = row[property];
                            if (value != null)
                            {
                                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                BrokerLog.Error("Reconcile: WMI query failed: " + exception.GetType().Name + ": " + exception.Message);
            }

            return 0;
        }

        private static IEnumerable<Process> FindOpenVpnProcesses()
        {
            try
            {
                return Process.GetProcessesByName(OpenVpnProcessName);
            }
            catch (Exception exception)
            {
                BrokerLog.Error("Reconcile: could not enumerate openvpn processes: "
                    + exception.GetType().Name + ": " + exception.Message);
                return Enumerable.Empty<Process>();
            }
        }

        /// <summary>
        /// Connects to the port on the loopback address, checks the management banner and
        /// sends <c>signal SIGTERM</c>. Connecting, reading and writing are each bounded by
        /// <see cref="ManagementIoTimeout"/>.
        /// </summary>
        private static bool SendManagementSignal(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    var pending = client.BeginConnect(IPAddress.Loopback, port, null, null);
                    if (!pending.AsyncWaitHandle.WaitOne(ManagementIoTimeout))
                    {
                        return false;
                    }

                    client.EndConnect(pending);
                    client.ReceiveTimeout = (int)ManagementIoTimeout.TotalMilliseconds;
                    client.SendTimeout = (int)ManagementIoTimeout.TotalMilliseconds;

                    using (var stream = client.GetStream())
                    {
                        var banner = ReadAvailable(stream);
                        if (banner.IndexOf(ManagementBanner, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            return false;
                        }

                        var request = Encoding.ASCII.GetBytes("signal SIGTERM\r\n");
                        stream.Write(request, 0, request.Length);
                        stream.Flush();

                        // The reply is read and discarded.
                        ReadAvailable(stream);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                BrokerLog.Info("Reconcile: management port " + port + " did not answer: " + exception.GetType().Name + ": " + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// One read of up to 1024 bytes, bounded by the stream's receive timeout; an empty
        /// string when nothing arrives.
        /// </summary>
        private static string ReadAvailable(NetworkStream stream)
        {
            var buffer = new byte[1024];
            try
            {
                var received = stream.Read(buffer, 0, buffer.Length);
                return received > 0 ? Encoding.ASCII.GetString(buffer, 0, received) : string.Empty;
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        private static bool IsOurRasEntry(RASCONN connection)
        {
            var entry = _rasEntryName;
            return !string.IsNullOrEmpty(entry) && string.Equals(connection.szEntryName, entry, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hangs up only the RAS connections whose phonebook entry is the one this product
        /// dials (set through <see cref="Configure"/>); any other connection is left alone.
        /// Returns how many of ours were found.
        /// </summary>
        private static int HangUpRasConnections()
        {
            var hungUp = 0;

            foreach (var connection in RasConnections())
            {
                if (!IsOurRasEntry(connection))
                {
                    BrokerLog.Info("Reconcile: RAS connection '" + connection.szEntryName + "' is not this product's; leaving it alone.");
                    continue;
                }

                hungUp++;
                var result = RasHangUp(connection.hrasconn);
                if (result == 0)
                {
                    BrokerLog.Info("Reconcile: hung up RAS connection '" + connection.szEntryName + "'.");
                }
                else
                {
                    BrokerLog.Error("Reconcile: could not hang up RAS connection '" + connection.szEntryName + "' (RAS error " + result + ").");
                }
            }

            return hungUp;
        }

        private const int ErrorBufferTooSmall = 603;

        /// <summary>
        /// The active RAS connections. The buffer starts at one entry and grows to the size
        /// <c>RasEnumConnections</c> asks for; an empty list when enumeration fails.
        /// </summary>
        private static List<RASCONN> RasConnections()
        {
            var entrySize = Marshal.SizeOf(typeof(RASCONN));
            var bufferSize = entrySize;
            var buffer = Marshal.AllocHGlobal(bufferSize);
            try
            {
                for (var attempt = 0; attempt < 3; attempt++)
                {
                    // The first entry's dwSize tells the API which structure version is used.
                    Marshal.WriteInt32(buffer, entrySize);

                    var size = bufferSize;
                    int count;
                    var result = RasEnumConnections(buffer, ref size, out count);

                    if (result == ErrorBufferTooSmall)
                    {
                        Marshal.FreeHGlobal(buffer);
                        bufferSize = size < entrySize ? entrySize : size;
                        buffer = Marshal.AllocHGlobal(bufferSize);
                        continue;
                    }

                    if (result != 0)
                    {
                        BrokerLog.Error("Reconcile: could not enumerate RAS connections (RAS error " + result + ").");
                        return new List<RASCONN>();
                    }

                    var connections = new List<RASCONN>(count);
                    for (var index = 0; index < count; index++)
                    {
                        connections.Add((RASCONN)Marshal.PtrToStructure(
                            new IntPtr(buffer.ToInt64() + index * (long)entrySize),
                            typeof(RASCONN))!);
                    }

                    return connections;
                }

                return new List<RASCONN>();
            }
            catch (Exception exception)
            {
                BrokerLog.Error("Reconcile: RAS enumeration failed: " + exception.GetType().Name + ": " + exception.Message);
                return new List<RASCONN>();
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The IPv4 ports <paramref name="processId"/> listens on at the loopback or the
        /// wildcard address, read from the OS's TCP table.
        /// </summary>
        private static List<int> LoopbackListenerPorts(int processId)
        {
            var ports = new List<int>();

            var size = 0;
            var result = GetExtendedTcpTable(IntPtr.Zero, ref size, false, AfInet, TcpTableOwnerPidListener, 0);
            if (result != ErrorInsufficientBuffer && result != 0)
            {
                BrokerLog.Error("Reconcile: could not size the TCP table (Win32 error " + result + ").");
                return ports;
            }

            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                result = GetExtendedTcpTable(buffer, ref size, false, AfInet, TcpTableOwnerPidListener, 0);
                if (result != 0)
                {
                    BrokerLog.Error("Reconcile: could not read the TCP table (Win32 error " + result + ").");
                    return ports;
                }

                var count = Marshal.ReadInt32(buffer);
                var rowSize = Marshal.SizeOf(typeof(MIB_TCPROW_OWNER_PID));
                var first = buffer.ToInt64() + Marshal.SizeOf(typeof(int));

                for (var index = 0; index < count; index++)
                {
                    var row = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(
                        new IntPtr(first + index * (long)rowSize),
                        typeof(MIB_TCPROW_OWNER_PID))!;

                    if (row.owningPid != processId)
                    {
                        continue;
                    }

                    if (row.localAddr != LoopbackV4 && row.localAddr != AnyV4)
                    {
                        // A wildcard listener answers on 127.0.0.1 too; anything else is skipped.
                        continue;
                    }

                    ports.Add((((int)row.localPort & 0xFF) << 8) | (((int)row.localPort >> 8) & 0xFF));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return ports;
        }

        /// <summary>127.0.0.1 in network byte order.</summary>
        private const uint LoopbackV4 = 0x0100007F;

        /// <summary>0.0.0.0.</summary>
        private const uint AnyV4 = 0x00000000;

        private struct LUID
        {
            public uint LowPart;

            public int HighPart;
        }

        /// <summary>
        /// The native <c>RASCONN</c>. The strings are inline wchar arrays so the layout
        /// matches the native declaration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RASCONN
        {
            public int dwSize;

            public IntPtr hrasconn;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasMaxEntryName + 1)]
            public string szEntryName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasMaxDeviceType + 1)]
            public string szDeviceType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasMaxDeviceName + 1)]
            public string szDeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
            public string szPhonebook;

            public int dwSubEntry;

            public Guid guidEntry;

            public int dwFlags;

            public LUID luid;

            public Guid guidCorrelationId;
        }

        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RasEnumConnectionsW")]
        private static extern int RasEnumConnections(IntPtr connections, ref int bufferSize, out int count);

        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RasHangUpW")]
        private static extern int RasHangUp(IntPtr connection);

        private const int RasMaxEntryName = 256;

        private const int RasMaxDeviceType = 16;

        private const int RasMaxDeviceName = 128;

        private const int MaxPath = 260;

        private const int AfInet = 2;

        private const int TcpTableOwnerPidListener = 3;

        private const int ErrorInsufficientBuffer = 122;

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern int GetExtendedTcpTable(IntPtr table, ref int size, bool order, int addressFamily, int tableClass, int reserved);

        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_TCPROW_OWNER_PID
        {
            public uint state;

            public uint localAddr;

            public uint localPort;

            public uint remoteAddr;

            public uint remotePort;

            public int owningPid;
        }
    }
}
