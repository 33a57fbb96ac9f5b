/*
 * Installs and removes routes through the Windows IP Helper API, pinning each one to a physical
 * egress interface captured per address family. CaptureEgress probes the best route to a fixed
 * public address for IPv4 and IPv6, and falls back to the lowest-cost connected non-tunnel default
 * route when that best route is a tunnel. Apply then deletes the routes it created earlier and
 * creates one row per prefix on the captured egress. Created rows are kept in _owned so RemoveAll
 * deletes exactly those, and _gate serializes access to _owned and the captured egress. Apply
 * rejects every prefix of a family whose egress has never been captured, so CaptureEgress must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace CaldeRia.RouteHelper
{
    /// <summary>
    /// Owns the route table change surface of the helper.
    ///
    /// Every route is bound to the captured physical egress interface, never to
    /// whatever the table happens to prefer once the tunnel exists.
    ///
    /// A route that already exists is left alone and not recorded as owned, but it is
    /// counted as installed and accepted.
    /// </summary>
    internal sealed class RouteTable
    {
        /// <summary>
        /// Guards _owned and both egress fields; the create and delete calls in Apply and RemoveAll
        /// run while it is held.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// Rows exactly as passed to CreateIpForwardEntry2, kept so deletion can hand the same row
        /// back to DeleteIpForwardEntry2.
        /// </summary>
        private readonly List<MibIpforwardRow2> _owned = new List<MibIpforwardRow2>();

        /// <summary>
        /// Last captured egress per family; HasValue stays false until a capture succeeds.
        /// </summary>
        private Egress _egressV4;
        private Egress _egressV6;

        public bool CaptureEgress()
        {
            // The probes run outside the lock, since they only read system route state.
            var v4 = PhysicalEgress(IPAddress.Parse("8.8.8.8"), AfInet);
            var v6 = PhysicalEgress(IPAddress.Parse("2001:4860:4860::8888"), AfInet6);

            lock (_gate)
            {
                // A failed probe keeps the previous capture instead of clearing it, so Apply can
                // still use the old egress; the return value tells whether either family has one.
                if (v4.HasValue) _egressV4 = v4;
                if (v6.HasValue) _egressV6 = v6;

                return _egressV4.HasValue || _egressV6.HasValue;
            }
        }

        /// <summary>
        /// The interface the best IPv4 route to the internet currently leaves through.
        /// </summary>
        public bool TryGetCurrentInterface(out ulong interfaceLuid)
        {
            // Unlike PhysicalEgress this has no fallback, so while the tunnel holds the best route
            // it returns the tunnel interface.
            var best = BestEgress(IPAddress.Parse("8.8.8.8"));

            interfaceLuid = best.InterfaceLuid;

            return best.HasValue;
        }

        /// <summary>
        /// Whether an interface type is one a tunnel adapter can have: PPP,
        /// proprietary virtual or tunnel.
        /// </summary>
        public static bool IsTunnelInterface(ulong interfaceLuid)
        {
            uint family = InterfaceType(interfaceLuid);

            // Decided from the type bits alone, e.g. a LUID whose top 16 bits are 0x0083 yields
            // 131 and counts as a tunnel.
            return family == IfTypePpp
                || family == IfTypePropVirtual
                || family == IfTypeTunnel;
        }

        /// <summary>The interface type encoded in an IF_LUID (NET_IFTYPE).</summary>
        public static uint InterfaceType(ulong interfaceLuid)
        {
            // An IF_LUID is a 64-bit bitfield: Reserved:24, NetLuidIndex:24, IfType:16.
            // The type is the top 16 bits.
            return (uint)((interfaceLuid >> 48) & 0xFFFF);
        }

        /// <summary>
        /// The physical egress for a family.
        ///
        /// If the best route to <paramref name="probe"/> leaves through a tunnel interface,
        /// the lowest-metric default route through a connected, non-tunnel interface is
        /// used instead.
        /// </summary>
        private static Egress PhysicalEgress(IPAddress probe, ushort family)
        {
            // A missing or non-tunnel best route is returned as is; only a tunnel best route
            // triggers the scan of default routes.
            var best = BestEgress(probe);

            if (!best.HasValue || !IsTunnelInterface(best.InterfaceLuid))
            {
                return best;
            }

            // May come back without a value when no connected non-tunnel interface has a default
            // route; CaptureEgress then keeps its previous capture.
            var physical = PhysicalDefaultRoute(family);
            string familyName = (family == AfInet) ? "IPv4" : "IPv6";

            HelperLog.Info(physical.HasValue
                ? "The best " + familyName + " route leaves through tunnel interface " + Describe(best.InterfaceLuid)
                    + "; took the default route through " + Describe(physical.InterfaceLuid) + " instead."
                : "Egress not captured: the best " + familyName + " route leaves through tunnel interface "
                    + Describe(best.InterfaceLuid) + ", and no network card has a default route.");

            return physical;
        }

        private static Egress PhysicalDefaultRoute(ushort family)
        {
            IntPtr table;

            // A failed table read is treated like having no default route.
            if (GetIpForwardTable2(family, out table) != NoError)
            {
                return default(Egress);
            }

            try
            {
                // The table starts with a 32-bit row count and its rows begin
                // ForwardTableRowsOffset bytes in; the stride is the managed size of
                // MibIpforwardRow2, so that struct must keep the native row size.
                int count = Marshal.ReadInt32(table);
                int row = Marshal.SizeOf(typeof(MibIpforwardRow2));

                var best = default(Egress);
                ulong bestMetric = ulong.MaxValue;

                for (int i = 0; i < count; i++)
                {
                    var entry = (MibIpforwardRow2)Marshal.PtrToStructure(
                        IntPtr.Add(table, ForwardTableRowsOffset + i * row), typeof(MibIpforwardRow2));

                    uint interfaceMetric;

                    // Only default routes (prefix length 0) on connected, non-tunnel interfaces
                    // are considered.
                    if (entry.DestinationPrefix.PrefixLength != 0
                        || IsTunnelInterface(entry.InterfaceLuid)
                        || !TryGetConnectedInterfaceMetric(family, entry.InterfaceLuid, out interfaceMetric))
                    {
                        continue;
                    }

                    // Route and interface metrics are summed, e.g. route 0 on an interface of 25
                    // gives 25 and beats route 10 on an interface of 35 at 45; the ulong sum of
                    // two uint values cannot overflow.
                    ulong metric = (ulong)entry.Metric + interfaceMetric;

                    // Strictly less, so on a tie the first row in table order wins.
                    if (metric < bestMetric)
                    {
                        bestMetric = metric;
                        best = default(Egress);
                        best.HasValue = true;
                        best.InterfaceLuid = entry.InterfaceLuid;
                        best.InterfaceIndex = entry.InterfaceIndex;
                        best.NextHop = entry.NextHop;
                    }
                }

                return best;
            }
            finally
            {
                // The table is freed even if a row fails to marshal.
                FreeMibTable(table);
            }
        }

        /// <summary>
        /// MIB_IPFORWARD_ROW2.Metric is relative to its interface, so the interface
        /// metric is added before routes are ranked. Disconnected interfaces are skipped.
        /// </summary>
        private static bool TryGetConnectedInterfaceMetric(ushort family, ulong interfaceLuid, out uint metric)
        {
            // Family and LUID are the keys GetIpInterfaceEntry looks up; it fills in the rest of
            // the row.
            var interfaceRow = new MibIpinterfaceRow { Family = family, InterfaceLuid = interfaceLuid };
            metric = 0;

            // An interface whose entry cannot be read counts as disconnected.
            if (GetIpInterfaceEntry(ref interfaceRow) != NoError || interfaceRow.Connected == 0)
            {
                return false;
            }

            metric = interfaceRow.Metric;
            return true;
        }

        private static string Describe(ulong interfaceLuid)
        {
            return interfaceLuid.ToString(CultureInfo.InvariantCulture)
                + " (ifType " + InterfaceType(interfaceLuid).ToString(CultureInfo.InvariantCulture) + ")";
        }

        public bool HasEgress
        {
            get { lock (_gate) { return _egressV4.HasValue || _egressV6.HasValue; } }
        }

        public int OwnedCount
        {
            get { lock (_gate) { return _owned.Count; } }
        }

        /// <summary>
        /// Replace the routes this helper owns with exactly <paramref name="prefixes"/>,
        /// each bound to the captured egress of its address family.
        /// </summary>
        public ApplyResult Apply(IEnumerable<IpPrefix> prefixes)
        {
            var result = new ApplyResult();

            lock (_gate)
            {
                // Owned routes are deleted first, so after the call the owned set holds only rows
                // created by this call.
                RemoveAllLocked();

                foreach (var prefix in prefixes)
                {
                    // Any prefix that is not IPv4 uses the IPv6 egress.
                    var egress = (prefix.Family == AddressFamily.InterNetwork) ? _egressV4 : _egressV6;

                    if (!egress.HasValue)
                    {
                        result.Rejected.Add(prefix + ": no physical route for this address family");
                        continue;
                    }

                    var row = BuildRow(prefix, egress);
                    uint status = CreateIpForwardEntry2(ref row);

                    if (status == NoError)
                    {
                        _owned.Add(row);
                        result.Installed++;
                        result.Accepted.Add(prefix);
                    }
                    else if (status == ErrorObjectAlreadyExists)
                    {
                        // A route that already exists is counted and accepted but not added to
                        // _owned, so RemoveAll never deletes it.
                        HelperLog.Info("Route " + prefix + " already present; left as is.");
                        result.Installed++;
                        result.Accepted.Add(prefix);
                    }
                    else
                    {
                        // Other failures are reported with the raw status, and the loop goes on
                        // with the next prefix.
                        result.Rejected.Add(prefix + ": CreateIpForwardEntry2 failed with " + status.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }

            HelperLog.Info("Applied " + result.Installed + " route(s), rejected " + result.Rejected.Count + ".");

            return result;
        }

        public void RemoveAll()
        {
            lock (_gate)
            {
                RemoveAllLocked();
            }
        }

        private void RemoveAllLocked()
        {
            if (_owned.Count == 0) return;

            int removed = 0;

            foreach (var original in _owned)
            {
                var row = original;
                uint status = DeleteIpForwardEntry2(ref row);

                // ErrorNotFound counts as removed, since the route is gone either way.
                if (status == NoError || status == ErrorNotFound)
                {
                    removed++;
                }
                else
                {
                    HelperLog.Error("DeleteIpForwardEntry2 failed with " + status.ToString(CultureInfo.InvariantCulture));
                }
            }

            HelperLog.Info("Removed " + removed + " of " + _owned.Count + " route(s).");

            // The list is cleared even when some deletions failed, so those rows are not retried
            // later.
            _owned.Clear();
        }

        private static MibIpforwardRow2 BuildRow(IpPrefix prefix, Egress egress)
        {
            var row = new MibIpforwardRow2();

            // Fills the row with defaults before the fields below are set; setting the fields
            // first would have them overwritten.
            InitializeIpForwardEntry(ref row);

            row.InterfaceLuid = egress.InterfaceLuid;
            row.InterfaceIndex = egress.InterfaceIndex;
            row.DestinationPrefix.Prefix = SockaddrInet.From(prefix.ToIPAddress());
            row.DestinationPrefix.PrefixLength = (byte)prefix.Length;
            // The captured next hop and interface keep the route on the physical adapter whichever
            // route the table would otherwise prefer.
            row.NextHop = egress.NextHop;
            row.Metric = RouteMetric;
            row.Protocol = ProtocolNetMgmt;

            return row;
        }

        private static Egress BestEgress(IPAddress destination)
        {
            var address = SockaddrInet.From(destination);
            var row = new MibIpforwardRow2();
            var source = new SockaddrInet();

            // A null LUID, zero index and no source address let the system choose the route from
            // the destination alone.
            uint status = GetBestRoute2(IntPtr.Zero, 0, IntPtr.Zero, ref address, 0, ref row, ref source);

            if (status != NoError)
            {
                return default(Egress);
            }

            return new Egress
            {
                HasValue = true,
                InterfaceLuid = row.InterfaceLuid,
                InterfaceIndex = row.InterfaceIndex,
                NextHop = row.NextHop
            };
        }

        /// <summary>
        /// default(Egress) has HasValue false, which the code uses to mean no egress.
        /// </summary>
        private struct Egress
        {
            public bool HasValue;
            public ulong InterfaceLuid;
            public uint InterfaceIndex;
            public SockaddrInet NextHop;
        }

        /// <summary>What <see cref="Apply"/> did with each prefix it was given.</summary>
        public sealed class ApplyResult
        {
            public ApplyResult()
            {
                Accepted = new List<IpPrefix>();
                Rejected = new List<string>();
            }

            /// <summary>
            /// Counts both newly created and already present routes, so it can exceed OwnedCount.
            /// </summary>
            public int Installed { get; set; }

            /// <summary>
            /// Prefixes this call newly installed, plus the ones already present and left as is.
            /// </summary>
            public List<IpPrefix> Accepted { get; private set; }
            /// <summary>
            /// One reason string for each prefix that could not be installed.
            /// </summary>
            public List<string> Rejected { get; private set; }
        }

        // ------------------------------------------------------------------
        // IP Helper API (iphlpapi)
        // ------------------------------------------------------------------

        private const uint NoError = 0;
        /// <summary>
        /// Apply treats the first code as success without ownership; RemoveAllLocked treats the
        /// second as a completed removal.
        /// </summary>
        private const uint ErrorObjectAlreadyExists = 5010;
        private const uint ErrorNotFound = 1168;

        /// <summary>
        /// Address family numbers stored in SockaddrInet.Family and passed to the table and
        /// interface queries.
        /// </summary>
        private const ushort AfInet = 2;
        private const ushort AfInet6 = 23;

        private const uint IfTypePpp = 23;
        private const uint IfTypePropVirtual = 53;
        private const uint IfTypeTunnel = 131;

        private const uint ProtocolNetMgmt = 3;
        private const uint RouteMetric = 1;

        /// <summary>
        /// Offset of the first row in the table from GetIpForwardTable2, past its row count.
        /// </summary>
        private const int ForwardTableRowsOffset = 8;

        [DllImport("iphlpapi.dll")]
        private static extern uint GetIpForwardTable2(ushort family, out IntPtr table);

        [DllImport("iphlpapi.dll")]
        private static extern void FreeMibTable(IntPtr memory);

        [DllImport("iphlpapi.dll")]
        private static extern uint GetIpInterfaceEntry(ref MibIpinterfaceRow row);

        [DllImport("iphlpapi.dll")]
        private static extern void InitializeIpForwardEntry(ref MibIpforwardRow2 row);

        [DllImport("iphlpapi.dll")]
        private static extern uint CreateIpForwardEntry2(ref MibIpforwardRow2 row);

        [DllImport("iphlpapi.dll")]
        private static extern uint DeleteIpForwardEntry2(ref MibIpforwardRow2 row);

        [DllImport("iphlpapi.dll")]
        private static extern uint GetBestRoute2(IntPtr interfaceLuid, uint interfaceIndex, IntPtr sourceAddress,
            ref SockaddrInet destinationAddress, uint addressSortOptions, ref MibIpforwardRow2 bestRoute, ref SockaddrInet bestSourceAddress);

        [StructLayout(LayoutKind.Sequential)]
        internal struct SockaddrInet
        {
            /// <summary>
            /// The sequential fields take 2 + 2 + 6 × 4 = 28 bytes, room for either an IPv4 or an
            /// IPv6 socket address.
            /// </summary>
            public ushort Family;
            public ushort Port;

            // IPv4 address in Word1; for IPv6, flow info in Word1 and the address in Words 2-5, then scope id.
            public uint Word1;
            public uint Word2;
            public uint Word3;
            public uint Word4;
            public uint Word5;
            public uint ScopeId;

            public static SockaddrInet From(IPAddress address)
            {
                byte[] bytes = address.GetAddressBytes();
                var result = new SockaddrInet();

                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    result.Family = AfInet;
                    // Reading with BitConverter and storing the result as a uint keeps the four
                    // address bytes in their original order in memory.
                    result.Word1 = BitConverter.ToUInt32(bytes, 0);
                }
                else
                {
                    result.Family = AfInet6;
                    // For IPv6, Word1 (flow info) stays zero and the 16 address bytes fill Words 2
                    // to 5 in order.
                    result.Word2 = BitConverter.ToUInt32(bytes, 0);
                    result.Word3 = BitConverter.ToUInt32(bytes, 4);
                    result.Word4 = BitConverter.ToUInt32(bytes, 8);
                    result.Word5 = BitConverter.ToUInt32(bytes, 12);
                    result.ScopeId = (uint)address.ScopeId;
                }

                return result;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct IpAddressPrefix
        {
            public SockaddrInet Prefix;
            public byte PrefixLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct MibIpforwardRow2
        {
            /// <summary>
            /// Field order and types mirror the native forward row; PhysicalDefaultRoute strides
            /// through native tables by this struct's size, and the create and delete calls pass it
            /// by reference.
            /// </summary>
            public ulong InterfaceLuid;
            public uint InterfaceIndex;
            public IpAddressPrefix DestinationPrefix;
            public SockaddrInet NextHop;
            public byte SitePrefixLength;
            public uint ValidLifetime;
            public uint PreferredLifetime;
            public uint Metric;
            public uint Protocol;
            public byte Loopback;
            public byte AutoconfigureAddress;
            public byte Publish;
            public byte Immortal;
            public uint Age;
            public uint Origin;
        }

        /// <summary>
        /// The row is bigger than the fields we use. Keeping the real size lets Windows
        /// write the interface metric and connected state at their documented offsets.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 168)]
        internal struct MibIpinterfaceRow
        {
            [FieldOffset(0)] public ushort Family;
            [FieldOffset(8)] public ulong InterfaceLuid;
            [FieldOffset(148)] public uint Metric;
            [FieldOffset(156)] public byte Connected;
        }
    }
}
