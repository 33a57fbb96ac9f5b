/*
 * Drives the helper's kill-switch filters through a connection lifecycle. BeginDial and UpdatePlan
 * store a plan and arm or disarm the filters, OnConnected binds them to the tunnel, and
 * OnDisconnected unbinds them while keeping them armed. A failed bind is retried on one-shot
 * timers with growing delays. Every public entry point takes the same lock, and the retry callback
 * rechecks a generation counter, so a retry scheduled before a disconnect, plan change or dispose
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace CaldeRia.AtomBroker
{
    /// <summary>
    /// Coordinates the user's IP kill switch with CaldeRia.RouteHelper.
    ///
    /// The filters are armed when a dial begins and bound to the tunnel once it
    /// is connected. When the bind fails it is retried on a timer; a generation
    /// counter invalidates pending retries when the tunnel goes away or the
    /// plan changes.
    /// </summary>
    internal sealed class KillSwitchController : IDisposable
    {
        // Caps the list of applications sent to the helper.
        private const int MaxPermittedApps = 16;

        private readonly RouteHelperClient _helper;
        /// <summary>
        /// Serialises all state below, including timer callbacks, which re-enter through RetryBind.
        /// </summary>
        private readonly object _gate = new object();

        private KillSwitchPlan _plan = KillSwitchPlan.Disabled;
        private bool _connected;
        /// <summary>
        /// Mirrors the helper's last answer to an arm request; it is not set by binding.
        /// </summary>
        private bool _armed;
        /// <summary>
        /// Last arm or bind failure reported in Status, or null once the filters are disarmed or a
        /// bind succeeds.
        /// </summary>
        private string _error;

        public KillSwitchController(RouteHelperClient helper)
        {
            _helper = helper;
        }

        /// <summary>Called when a dial begins.</summary>
        public void BeginDial(KillSwitchPlan plan)
        {
            lock (_gate)
            {
                // A null plan is treated as disabled, which disarms any armed filters.
                _plan = plan ?? KillSwitchPlan.Disabled;
                ApplyLocked();
            }
        }

        /// <summary>The tunnel is up.</summary>
        public void OnConnected()
        {
            lock (_gate)
            {
                _connected = true;
                // Without armed filters there is nothing to bind, so a connect with the kill
                // switch off only records the flag.
                if (_armed) BindOrRetryLocked();
            }
        }

        /// <summary>The tunnel is going away; the filters stay armed.</summary>
        public void OnDisconnected()
        {
            lock (_gate)
            {
                _connected = false;
                // Stopping retries first bumps the generation, so a retry already waiting on the
                // lock returns instead of rebinding a tunnel that is gone.
                StopBindRetryLocked();
                if (_armed) _helper.UnbindKillSwitchTunnel();
            }
        }

        /// <summary>Applies a new setting and returns the resulting status.</summary>
        public JObject UpdatePlan(KillSwitchPlan plan)
        {
            lock (_gate)
            {
                _plan = plan ?? KillSwitchPlan.Disabled;
                ApplyLocked();
                return StatusLocked();
            }
        }

        public JObject Status()
        {
            lock (_gate) return StatusLocked();
        }

        public bool IsArmed
        {
            get { lock (_gate) return _armed; }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                StopBindRetryLocked();
                if (!_armed) return;
                _helper.DisarmKillSwitch();
                _armed = false;
            }
        }

        /// <summary>
        /// Callers must hold _gate. Retries are cancelled before anything else, because a plan
        /// change re-arms with new settings and any earlier bind no longer applies.
        /// </summary>
        private void ApplyLocked()
        {
            StopBindRetryLocked();

            if (!_plan.NeedsFilters)
            {
                if (_armed)
                {
                    _helper.DisarmKillSwitch();
                    _armed = false;
                }
                _error = null;
                return;
            }

            KillSwitchArmResult result = _helper.ArmKillSwitch(_plan.AllowLan, _plan.BlockIpv6, PermittedApplications());
            _armed = result.Armed;
            // Arm failures keep the helper's per-attempt message, falling back to a fixed text.
            _error = result.Armed ? null : (result.Error ?? "the kill switch could not be armed");

            BrokerLog.Info("Kill switch " + (_armed ? "armed" : "not armed") + " for " + _plan + ".");

            // Re-armed while a tunnel is already up: bind it now.
            if (_armed && _connected) BindOrRetryLocked();
        }

        private void BindOrRetryLocked()
        {
            // This increments _bindGeneration, so the value passed to the scheduler below is the
            // new generation and every older callback is stale.
            StopBindRetryLocked();
            if (TryBindLocked()) return;

            BrokerLog.Info("Kill switch could not bind the tunnel yet (" + _error + "); retrying.");
            ScheduleBindRetryLocked(0, _bindGeneration);
        }

        private bool TryBindLocked()
        {
            if (_helper.BindKillSwitchTunnel())
            {
                _error = null;
                return true;
            }
            _error = _helper.LastError ?? "the tunnel interface could not be identified";
            return false;
        }

        private Timer _bindRetry;
        private int _bindGeneration;

        /// <summary>
        /// Attempt n waits entry n; from attempt 6 on, Math.Min keeps reusing the last entry, so
        /// retries continue every 8 s indefinitely.
        /// </summary>
        private static readonly int[] BindRetryDelaysMs = new int[] { 250, 500, 1000, 2000, 4000, 8000 };

        /// <summary>
        /// Retries after the last value, so the hold settles at 8 seconds.
        /// </summary>
        private void ScheduleBindRetryLocked(int attempt, int generation)
        {
            // Only one retry timer exists at a time; rescheduling from inside its own callback
            // replaces it.
            if (_bindRetry != null)
            {
                _bindRetry.Dispose();
                _bindRetry = null;
            }

            // Trace: the first bind fails, attempts 0 to 5 fail after 250 ms up to 8 s, then
            // attempt 6 logs this error once and keeps going at 8 s.
            if (attempt == BindRetryDelaysMs.Length)
            {
                BrokerLog.Error("Kill switch could not bind the tunnel yet: " + _error + "; still retrying.");
            }

            int delay = BindRetryDelaysMs[Math.Min(attempt, BindRetryDelaysMs.Length - 1)];
            // Due time is the delay and the period is Infinite, so each timer fires once and the
            // next one is created only after a failure.
            _bindRetry = new Timer(delegate(object _)
            {
                RetryBind(attempt, generation);
            }, null, delay, Timeout.Infinite);
        }

        private void RetryBind(int attempt, int generation)
        {
            lock (_gate)
            {
                // A callback may already be queued when a stop runs, so it must also check that
                // the filters are still armed and the tunnel is still up.
                if (generation != _bindGeneration || !_armed || !_connected) return;

                if (TryBindLocked())
                {
                    StopBindRetryLocked();
                    BrokerLog.Info("Kill switch bound the tunnel on retry " + (attempt + 1) + ".");
                    return;
                }

                ScheduleBindRetryLocked(attempt + 1, generation);
            }
        }

        private void StopBindRetryLocked()
        {
            // The generation is bumped even when no timer exists, because a callback that has
            // already fired could be waiting on the lock.
            _bindGeneration++;
            if (_bindRetry == null) return;
            _bindRetry.Dispose();
            _bindRetry = null;
        }

        private JObject StatusLocked()
        {
            // The helper is probed only when filters are wanted but not armed; otherwise
            // enforcement is assumed possible without contacting it.
            bool helperUp = !_plan.NeedsFilters || _armed || _helper.Probe();
            return new JObject
            {
                ["enabled"] = _plan.Enabled,
                ["armed"] = _armed,
                ["blocking"] = _armed && !_connected,
                ["canEnforce"] = helperUp,
                ["systemSetting"] = "notRequired",
                ["requiresReconnect"] = false,
                ["error"] = _error
            };
        }

        /// <summary>
        /// Order is this executable, then siblings, then the parent directory's executables.
        /// Distinct drops the running executable's second appearance in its own directory listing,
        /// and Take keeps the first 16.
        /// </summary>
        private static IEnumerable<string> PermittedApplications()
        {
            // This process and the executables beside it and one level up.
            var apps = new List<string>();
            try
            {
                string exe = Process.GetCurrentProcess().MainModule.FileName;
                apps.Add(exe);
                string dir = Path.GetDirectoryName(exe);
                if (!string.IsNullOrEmpty(dir))
                {
                    apps.AddRange(Directory.GetFiles(dir, "*.exe"));
                    string parent = Path.GetDirectoryName(dir);
                    if (!string.IsNullOrEmpty(parent) && Directory.Exists(parent))
                        apps.AddRange(Directory.GetFiles(parent, "*.exe"));
                }
            }
            catch (Exception ex)
            {
                // A failure part-way keeps whatever paths were gathered before it.
                BrokerLog.Error("Kill switch could not enumerate the executables to permit: " + ex.Message);
            }

            return apps.Where(path => !String.IsNullOrEmpty(path))
                       .Distinct(StringComparer.OrdinalIgnoreCase)
                       .Take(MaxPermittedApps)
                       .ToList();
        }
    }

    /// <summary>
    /// The kill-switch settings the GUI exposes.
    /// </summary>
    internal sealed class KillSwitchPlan
    {
        /// <summary>
        /// Off, with LAN allowed and IPv6 blocked, matching FromJson's defaults.
        /// </summary>
        public static readonly KillSwitchPlan Disabled = new KillSwitchPlan(false, true, true);

        public bool Enabled { get; }
        public bool AllowLan { get; }
        public bool BlockIpv6 { get; }

        /// <summary>Filters are needed only while the kill switch is enabled.</summary>
        public bool NeedsFilters
        {
            get { return Enabled; }
        }

        private KillSwitchPlan(bool enabled, bool allowLan, bool blockIpv6)
        {
            Enabled = enabled;
            AllowLan = allowLan;
            BlockIpv6 = blockIpv6;
        }

        public static KillSwitchPlan FromJson(JObject source)
        {
            // A missing or null "enabled" counts as false, and any other fields in that object are
            // ignored.
            if (source == null || !((bool?)source["enabled"] ?? false)) return Disabled;
            return new KillSwitchPlan(
                true,
                (bool?)source["allowLan"] ?? true,
                (bool?)source["blockIpv6"] ?? true);
        }

        /// <summary>
        /// Compares all three settings field by field, so two distinct instances with equal values
        /// match; null never matches.
        /// </summary>
        public bool SameAs(KillSwitchPlan other)
        {
            return other != null && Enabled == other.Enabled && AllowLan == other.AllowLan && BlockIpv6 == other.BlockIpv6;
        }

        public override string ToString()
        {
            return (Enabled ? "on" : "off") + " (allowLan=" + AllowLan + ", blockIpv6=" + BlockIpv6 + ")";
        }
    }
}
