using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaldeRia.AtomBroker
{
    internal sealed class RouteApplyResult
    {
        public RouteApplyResult()
        {
            Rejected = new List<string>();
        }

        public bool Ok { get; set; }
        public int Installed { get; set; }
        public string Error { get; set; }
        public List<string> Rejected { get; }
    }

    /// <summary>
    /// Synchronous client for CaldeRia.RouteHelper over a named pipe. It
    /// installs and clears split-tunnel routes and drives the kill switch.
    ///
    /// Every exchange carries a deadline and the connection is dropped after a
    /// timeout, so a helper that stopped reading cannot wedge the caller.
    /// </summary>
    internal sealed class RouteHelperClient : IDisposable
    {
        private const string PipeName = "CaldeRia.RouteHelper.v1";

        private readonly object _gate = new object();
        private NamedPipeClientStream _pipe;
        private int _nextId;
        private bool _leaseHeld;
        private bool _killSwitchHeld;
        private bool _lastProbe;

        // A Probe answers from here for the TTL, so a missing helper does not
        // cost the full connect timeout on every call; ApplyRoutes refreshes
        // it. A connection that already holds a lease short-circuits above this.
        private static readonly TimeSpan ProbeCacheTtl = TimeSpan.FromSeconds(30);
        private DateTime _lastProbeAt = DateTime.MinValue;

        private const int ConnectTimeoutMs = 3000;
        private const int ResponseTimeoutMs = 15000;

        // Bounds a corrupt or hostile reply so a garbled stream cannot grow
        // the reader's buffer without limit.
        private const int MaxResponseCharacters = 256 * 1024;

        public string LastError { get; private set; }

        public bool IsConnected
        {
            get { lock (_gate) return _pipe != null && _pipe.IsConnected; }
        }

        /// <summary>True once the helper answers a ping.</summary>
        public bool Probe()
        {
            lock (_gate)
            {
                if (HoldsLease && _pipe != null && _pipe.IsConnected) return true;
                if (DateTime.UtcNow - _lastProbeAt < ProbeCacheTtl) return _lastProbe;

                _lastProbe = Send("ping", null) != null;
                _lastProbeAt = DateTime.UtcNow;

                // Only a held lease keeps the pipe open.
                if (!HoldsLease) Close();
                return _lastProbe;
            }
        }

        /// <summary>Asks the helper whether it captured the egress.</summary>
        public bool CaptureEgress()
        {
            lock (_gate)
            {
                JObject result = Send("captureEgress", null);
                return result != null && ((bool?)result["captured"] ?? false);
            }
        }

        public RouteApplyResult ApplyRoutes(IEnumerable<string> prefixes)
        {
            RouteApplyResult outcome = new RouteApplyResult();
            JArray routes = new JArray(prefixes.Cast<object>().ToArray());

            lock (_gate)
            {
                JObject result = Send("applyRoutes", new JObject { ["routes"] = routes });
                if (result == null)
                {
                    outcome.Error = LastError ?? "route helper is unavailable";
                    return outcome;
                }

                outcome.Ok = true;
                _leaseHeld = true;
                _lastProbe = true;
                _lastProbeAt = DateTime.UtcNow;
                outcome.Installed = (int?)result["installed"] ?? 0;

                JArray rejected = result["rejected"] as JArray;
                if (rejected != null) outcome.Rejected.AddRange(rejected.Select(entry => entry.ToString()));
                return outcome;
            }
        }

        /// <summary>Installs the kill-switch filters and holds the helper's
        /// pipe while they are armed.</summary>
        public KillSwitchArmResult ArmKillSwitch(bool allowLan, bool blockIpv6,
                                                  IEnumerable<string> permitApps)
        {
            KillSwitchArmResult outcome = new KillSwitchArmResult();
            JArray apps = new JArray((permitApps ?? new string[0]).Cast<object>().ToArray());

            lock (_gate)
            {
                JObject result = Send("killSwitchArm",
                    new JObject { ["allowLan"] = allowLan, ["blockIpv6"] = blockIpv6, ["permitApps"] = apps });
                if (result == null)
                {
                    _killSwitchHeld = false;
                    outcome.Error = LastError ?? "route helper is unavailable";
                    return outcome;
                }

                outcome.Armed = (bool?)result["armed"] ?? false;
                _killSwitchHeld = outcome.Armed;

                if (!outcome.Armed)
                {
                    // Reported per attempt rather than through LastError.
                    outcome.Error = (string)result["killSwitchError"] ?? "the helper could not install the filters";
                }

                JArray rejected = result["rejected"] as JArray;
                if (rejected != null) outcome.Rejected.AddRange(rejected.Select(entry => entry.ToString()));
                return outcome;
            }
        }

        /// <summary>Tells the helper to bind the filters to the tunnel
        /// interface. False while the tunnel could not be bound.</summary>
        public bool BindKillSwitchTunnel()
        {
            lock (_gate)
            {
                JObject result = Send("killSwitchBindTunnel", null);
                return result != null && ((bool?)result["bound"] ?? false);
            }
        }

        /// <summary>Unties the filters from the last bound interface.</summary>
        public void UnbindKillSwitchTunnel()
        {
            lock (_gate)
            {
                Send("killSwitchUnbindTunnel", null);
            }
        }

        public void DisarmKillSwitch()
        {
            lock (_gate)
            {
                Send("killSwitchDisarm", null);
                _killSwitchHeld = false;
            }
        }

        /// <summary>Asks the helper to clear the vendor's LAN block. Returns the
        /// number removed, or -1 when the helper could not be reached.</summary>
        public int ClearVendorLanBlock()
        {
            lock (_gate)
            {
                JObject result = Send("clearVendorLanBlock", null);
                if (!HoldsLease) Close();
                return result == null ? -1 : (int?)result["removed"] ?? 0;
            }
        }

        /// <summary>Removes the applied routes. Safe to call without any
        /// having been applied.</summary>
        public void ClearRoutes()
        {
            lock (_gate)
            {
                if (_pipe != null && _pipe.IsConnected) Send("clearRoutes", null);
                _leaseHeld = false;
                // An armed kill switch keeps the pipe.
                if (!_killSwitchHeld) Close();
            }
        }

        /// <summary>True while either job keeps the lease alive.</summary>
        private bool HoldsLease
        {
            get { return _leaseHeld || _killSwitchHeld; }
        }

        private JObject Send(string method, JObject parameters)
        {
            // One reconnect covers a helper that exited between calls. A second
            // consecutive failure means the helper is unreachable.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (!EnsureConnected()) return null;

                int id = ++_nextId;
                JObject request = new JObject { ["version"] = 1, ["id"] = id.ToString(), ["method"] = method };
                if (parameters != null) request["params"] = parameters;

                try
                {
                    byte[] bytes = new UTF8Encoding(false).GetBytes(request.ToString(Formatting.None) + "\n");
                    _pipe.Write(bytes, 0, bytes.Length);
                    _pipe.Flush();

                    DateTime deadline = DateTime.UtcNow.AddMilliseconds(ResponseTimeoutMs);
                    string line = ReadLine(deadline);
                    if (line == null) { Close(); continue; }

                    JObject response = JObject.Parse(line);
                    if ((bool?)response["ok"] == true)
                    {
                        LastError = null;
                        return response["result"] as JObject ?? new JObject();
                    }

                    JObject fault = response["error"] as JObject;
                    LastError = fault == null ? "route helper refused the request" : (string)fault["message"];
                    BrokerLog.Error("Route helper refused '" + method + "': " + LastError);
                    return null;
                }
                catch (TimeoutException)
                {
                    // Never wedge on a helper that stopped reading; drop the
                    // connection and report unavailable.
                    LastError = "route helper did not answer '" + method + "' within " + (ResponseTimeoutMs / 1000) + " s";
                    BrokerLog.Error(LastError + "; dropping the connection.");
                    _leaseHeld = false;
                    _killSwitchHeld = false;
                    Close();
                    return null;
                }
                catch (Exception ex)
                {
                    BrokerLog.Error("Route helper '" + method + "' failed: " + ex.GetType().Name + ": " + ex.Message);
                    LastError = ex.Message;
                    Close();
                }
            }

            return null;
        }

        private bool EnsureConnected()
        {
            if (_pipe != null && _pipe.IsConnected) return true;

            Close();
            try
            {
                // No impersonation is granted. The pipe is opened for
                // asynchronous I/O so ReadLine can time out its reads.
                NamedPipeClientStream pipe = new NamedPipeClientStream(
                    ".", PipeName,
                    PipeDirection.InOut,
                    PipeOptions.Asynchronous,
                    TokenImpersonationLevel.Anonymous);
                pipe.Connect(ConnectTimeoutMs);
                _pipe = pipe;
                LastError = null;
                BrokerLog.Info("Connected to the route helper.");
                return true;
            }
            catch (TimeoutException)
            {
                LastError = "route helper is not running";
                return false;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                BrokerLog.Error("Could not reach the route helper: " + ex.GetType().Name + ": " + ex.Message);
                return false;
            }
        }

        private void Close()
        {
            if (_pipe == null) return;
            try { _pipe.Dispose(); } catch { }
            _pipe = null;
        }

        private string ReadLine(DateTime deadlineUtc)
        {
            List<byte> line = new List<byte>();
            byte[] buffer = new byte[1];

            while (true)
            {
                int value;
                try
                {
                    Task<int> read = _pipe.ReadAsync(buffer, 0, 1);
                    TimeSpan remaining = deadlineUtc - DateTime.UtcNow;
                    if (remaining < TimeSpan.Zero || !read.Wait(remaining)) throw new TimeoutException();
                    value = read.Result == 0 ? -1 : buffer[0];
                }
                catch (AggregateException ae) when (ae.InnerException is IOException ||
                                                    ae.InnerException is ObjectDisposedException ||
                                                    ae.InnerException is OperationCanceledException)
                {
                    return null;
                }
                catch (IOException) { return null; }
                catch (ObjectDisposedException) { return null; }

                if (value < 0) return null;
                if (value == '\n') return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                if (line.Count >= MaxResponseCharacters) return null;
                line.Add((byte)value);
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                _leaseHeld = false;
                _killSwitchHeld = false;
                Close();
            }
        }
    }
}
