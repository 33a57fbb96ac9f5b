/*
 * Keeps split-tunnel exclusions in step with one VPN session. BeginDial records the plan before
 * connecting, OnConnected installs application exclusions through the AtomManager and route
 * prefixes through the RouteHelperClient, and OnDisconnected or Dispose remove them again. One
 * lock guards every mutable field, and each method ending in Locked expects the caller to already
 * hold it. While connected with named domains, a timer re-resolves them every five minutes and
 * reinstalls routes only when the address set moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Atom.SDK.Net;
using Newtonsoft.Json.Linq;

namespace CaldeRia.AtomBroker
{
    /// <summary>
    /// Keeps the split-tunneling rules in step with the connection.
    /// </summary>
    internal sealed class SplitTunnelController : IDisposable
    {
        /// <summary>Re-resolve named domains while connected.</summary>
        static readonly TimeSpan DomainRefreshInterval = TimeSpan.FromMinutes(5);

        /// <summary>Bound each lookup; a wedged resolver must not hold the dial thread.</summary>
        static readonly TimeSpan ResolveTimeout = TimeSpan.FromSeconds(5);

        readonly RouteHelperClient _helper;
        /// <summary>
        /// The refresh timer callback also takes this lock, so a timer tick never interleaves with
        /// a public call.
        /// </summary>
        readonly object _gate = new object();

        SplitTunnelPlan _plan = SplitTunnelPlan.Disabled;
        Timer _refresh;
        bool _connected;
        /// <summary>
        /// Fixed at BeginDial; a later UpdatePlan that adds applications cannot change it, which is
        /// what requiresReconnect in the status reports.
        /// </summary>
        bool _dialedWithApplications;
        int _appliedApplications;
        int _appliedRoutes;
        string _routesError;
        /// <summary>
        /// Static routes plus resolved addresses last sent to the helper; RefreshDomains compares
        /// against this to skip unchanged reinstalls.
        /// </summary>
        List<string> _lastResolved = new List<string>();

        public SplitTunnelController(RouteHelperClient helper)
        {
            _helper = helper;
        }

        /// <summary>Applications can only be excluded at dial time, so say whether this dial did.</summary>
        public bool BeginDial(SplitTunnelPlan plan)
        {
            lock (_gate)
            {
                // A null plan is treated as the shared Disabled plan.
                _plan = plan ?? SplitTunnelPlan.Disabled;
                _dialedWithApplications = _plan.NeedsApplications;

                // Results are reset per dial so Status never reports counts left over from the
                // previous session.
                _appliedApplications = 0;
                _appliedRoutes = 0;
                _routesError = null;
                _lastResolved = new List<string>();

                // The physical route is snapshotted only when routes will be needed, and only
                // before the tunnel comes up.
                if (_plan.NeedsRoutes && !_helper.CaptureEgress())
                {
                    // The dial itself is unaffected.
                    BrokerLog.Info("Route helper could not snapshot the physical route before the dial.");
                }

                return _dialedWithApplications;
            }
        }

        public void OnConnected(AtomManager manager)
        {
            lock (_gate)
            {
                // Set before ScheduleRefreshLocked, which declines to start the timer while
                // disconnected.
                _connected = true;
                ApplyLocked(manager);
                ScheduleRefreshLocked();
            }
        }

        public void OnDisconnected(AtomManager manager)
        {
            lock (_gate)
            {
                _connected = false;
                // The timer goes first; a tick already waiting on the lock will then see
                // _connected false and return.
                StopRefreshLocked();
                // Runs before the counts are zeroed, because it returns early when
                // _appliedApplications is already 0.
                RemoveApplicationsLocked(manager);
                _helper.ClearRoutes();
                _appliedRoutes = 0;
                _appliedApplications = 0;
                _lastResolved = new List<string>();
            }
        }

        /// <summary>Apply a changed rule set mid-session and report what actually took.</summary>
        public JObject UpdatePlan(SplitTunnelPlan plan, AtomManager manager)
        {
            lock (_gate)
            {
                _plan = plan ?? SplitTunnelPlan.Disabled;

                // While disconnected only the plan is stored; it is applied at the next
                // OnConnected, and _dialedWithApplications keeps its dial-time value.
                if (!_connected)
                {
                    return StatusLocked();
                }

                ApplyLocked(manager);
                ScheduleRefreshLocked();
                return StatusLocked();
            }
        }

        public JObject Status()
        {
            lock (_gate)
            {
                return StatusLocked();
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                StopRefreshLocked();
                _helper.ClearRoutes();
            }
        }

        void ApplyLocked(AtomManager manager)
        {
            ApplyApplicationsLocked(manager);
            ApplyRoutesLocked();
        }

        void ApplyApplicationsLocked(AtomManager manager)
        {
            // Without a manager the application step is skipped, but ApplyLocked still applies
            // routes.
            if (manager == null)
            {
                return;
            }

            // Existing exclusions are cleared first, so the new list replaces the old one instead
            // of adding to it.
            RemoveApplicationsLocked(manager);

            // Applications are added only when the current dial was made with them.
            if (!_plan.NeedsApplications || !_dialedWithApplications)
            {
                return;
            }

            int applied = 0;
            foreach (var application in _plan.Applications)
            {
                // One call per application, so one failing entry does not stop the rest; applied
                // counts only successes.
                try
                {
                    manager.ApplySplitTunneling(new[]
                    {
                        new Atom.SDK.Core.Models.SplitApplication
                        {
                            // The full path is used when present, otherwise the bare executable
                            // name.
                            CompleteExePath = application.ExePath ?? application.ExeName,
                        },
                    });
                    applied++;
                }
                catch (Exception ex)
                {
                    BrokerLog.Error("ApplySplitTunneling failed for '" + application.ExeName +
                        "': " + ex.GetType().Name + ": " + ex.Message);
                }
            }

            _appliedApplications = applied;
            BrokerLog.Info("Split tunneling: " + applied + " application(s) excluded.");
        }

        void RemoveApplicationsLocked(AtomManager manager)
        {
            if (manager == null || _appliedApplications == 0)
            {
                return;
            }

            try
            {
                manager.RemoveAllSplitTunnelingApplications();
            }
            catch (Exception ex)
            {
                BrokerLog.Error("RemoveAllSplitTunnelingApplications failed: " + ex.GetType().Name + ": " + ex.Message);
            }

            // Zeroed even when removal threw, so a failed removal is not retried by later calls.
            _appliedApplications = 0;
        }

        void ApplyRoutesLocked()
        {
            // A disabled plan or one with no routes or domains tears down any installed routes and
            // clears the last error.
            if (!_plan.NeedsRoutes)
            {
                _helper.ClearRoutes();
                _appliedRoutes = 0;
                _routesError = null;
                return;
            }

            var prefixes = new List<string>(_plan.Routes);
            // Resolution blocks while the lock is held, up to five seconds per lookup.
            prefixes.AddRange(ResolveDomains(_plan.Domains));
            _lastResolved = prefixes;

            RouteApplyResult result = _helper.ApplyRoutes(prefixes);
            _appliedRoutes = result.Installed;
            // Installed is recorded whether or not the apply succeeded; the error is kept only
            // when Ok is false.
            _routesError = result.Ok ? null : result.Error;

            foreach (string rejected in result.Rejected)
            {
                BrokerLog.Error("Route rejected: " + rejected);
            }
        }

        void ScheduleRefreshLocked()
        {
            // The old timer is always replaced, so repeated UpdatePlan calls never stack timers.
            StopRefreshLocked();

            // Static routes alone need no timer; only named domains can change address.
            if (!_connected || _plan.Domains.Count == 0)
            {
                return;
            }

            // First tick comes one interval after scheduling, then every interval.
            _refresh = new Timer(delegate { RefreshDomains(); }, null, DomainRefreshInterval,
                DomainRefreshInterval);
        }

        void StopRefreshLocked()
        {
            if (_refresh != null)
            {
                _refresh.Dispose();
                _refresh = null;
            }
        }

        void RefreshDomains()
        {
            lock (_gate)
            {
                // Rechecked under the lock because a tick can fire after a disconnect or plan
                // change but before the timer was disposed.
                if (!_connected || !_plan.NeedsRoutes)
                {
                    return;
                }

                var prefixes = new List<string>(_plan.Routes);
                prefixes.AddRange(ResolveDomains(_plan.Domains));

                // Most services have stable addresses; only move routes when they changed.
                if (prefixes.Count == _lastResolved.Count &&
                    !prefixes.Except(_lastResolved, StringComparer.OrdinalIgnoreCase).Any())
                {
                    return;
                }

                BrokerLog.Info("Split tunneling: domain addresses changed, reapplying routes.");
                _lastResolved = prefixes;

                // Unlike ApplyRoutesLocked, entries rejected here are not logged.
                RouteApplyResult result = _helper.ApplyRoutes(prefixes);
                _appliedRoutes = result.Installed;
                _routesError = result.Ok ? null : result.Error;
            }
        }

        static IEnumerable<string> ResolveDomains(IReadOnlyList<SplitTunnelDomain> domains)
        {
            var prefixes = new List<string>();
            foreach (SplitTunnelDomain domain in domains)
            {
                ResolveHost(domain.Host, true, prefixes);
                if (domain.IncludeSubdomains && !domain.Host.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                {
                    ResolveHost("www." + domain.Host, false, prefixes);
                }
            }

            return prefixes.Distinct(StringComparer.OrdinalIgnoreCase);
        }

        static void ResolveHost(string host, bool named, List<string> prefixes)
        {
            IPAddress[] addresses;
            try
            {
                Task<IPAddress[]> lookup = Dns.GetHostAddressesAsync(host);
                // The wait bounds how long the caller blocks; a timed-out lookup task is not
                // cancelled.
                if (!lookup.Wait(ResolveTimeout))
                {
                    if (named) BrokerLog.Error("DNS lookup for '" + host + "' timed out.");
                    return;
                }
                addresses = lookup.Result;
            }
            catch (Exception ex)
            {
                if (named) BrokerLog.Error("DNS lookup for '" + host + "' failed: " + ex.Message);
                return;
            }

            foreach (IPAddress address in addresses)
            {
                // Only IPv4 and IPv6 addresses are kept.
                if (address.AddressFamily != AddressFamily.InterNetwork &&
                    address.AddressFamily != AddressFamily.InterNetworkV6)
                {
                    continue;
                }

                int bits = address.AddressFamily == AddressFamily.InterNetwork ? 32 : 128;
                prefixes.Add(address + "/" + bits);
            }
        }

        /// <summary>
        /// Active requires being connected with something installed; requiresReconnect flags a plan
        /// that wants applications on a dial made without them, and canInstallRoutes asks the
        /// helper afresh on every call.
        /// </summary>
        JObject StatusLocked() => new JObject
        {
            ["active"] = _connected && (_appliedApplications > 0 || _appliedRoutes > 0),
            ["applications"] = _appliedApplications,
            ["routes"] = _appliedRoutes,
            ["canInstallRoutes"] = _helper.Probe(),
            ["routesError"] = _routesError,
            ["requiresReconnect"] = _connected && _plan.NeedsApplications && !_dialedWithApplications,
            ["rejected"] = new JArray(_plan.Rejected.Cast<object>().ToArray()),
        };
    }
}
