/*
 * Runs a named-pipe server that reads newline-delimited JSON requests, one connection at a time,
 * and turns them into route table and kill switch operations. AcceptLoop creates each pipe
 * instance, waits for a client, checks it with HelperPeer.IsTrustedClient and hands it to Serve,
 * which reads lines with ReadLine and passes each to HandleRequest. Dispatch picks the operation,
 * and every reply goes back through Write as one JSON line. The RouteTable and KillSwitchFilters
 * instances are shared across connections, and whenever a connection ends, for any reason, its
 * routes are removed and the kill switch bypass is cleared and disarmed. Stop sets the stopping
 * flag and disposes the listening pipe under the same lock AcceptLoop uses to publish it.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CaldeRia.AtomBroker;

namespace CaldeRia.RouteHelper
{
    /// <summary>
    /// Serves the route helper pipe.
    ///
    /// Every connection is checked with <c>HelperPeer.IsTrustedClient</c> before any
    /// request on it is served. Requests install routes that leave through the physical
    /// network, and control the kill switch filters.
    /// </summary>
    internal sealed class RouteHelperServer
    {
        /// <summary>The pipe both the brokered client and the service side connect to.</summary>
        public const string PipeName = "CaldeRia.RouteHelper.v1";

        /// <summary>
        /// Upper bound on the bytes ReadLine buffers before a newline; a longer request is dropped
        /// and the connection is ended rather than answered.
        /// </summary>
        private const int MaxMessageCharacters = 262144;

        /// <summary>
        /// Keep this above the client limit so a full egress-route plan can be rejected
        /// as an invalid_request response instead of looking like a broken pipe.
        /// </summary>
        private const int MaxRoutes = 512;
        /// <summary>
        /// killSwitchArm rejects the whole request when permitApps has more entries than this; the
        /// vendor tunnel binaries added later do not count toward it.
        /// </summary>
        private const int MaxPermittedApps = 16;

        /// <summary>
        /// Codes sent in the error object of a response: a malformed or over-limit request, a
        /// method Dispatch does not know, and any other exception.
        /// </summary>
        private const string InvalidRequestCode = "E_ROUTE_HELPER_REQUEST";
        private const string UnknownMethodCode = "E_ROUTE_HELPER_UNKNOWN_METHOD";
        private const string FailedCode = "E_ROUTE_HELPER_FAILED";

        /// <summary>
        /// Shared by every connection; AcceptLoop's cleanup and Stop both reset them, so no route
        /// or armed filter outlives the client that set it.
        /// </summary>
        private readonly RouteTable _routes = new RouteTable();
        private readonly KillSwitchFilters _killSwitch = new KillSwitchFilters();

        /// <summary>
        /// _listenGate guards _listening so Stop and AcceptLoop do not publish and dispose it at
        /// the same time; _stopping is volatile because it is set by Stop and read on the accept
        /// thread.
        /// </summary>
        private Thread _acceptThread;
        private NamedPipeServerStream _listening;
        private volatile bool _stopping;
        private readonly object _listenGate = new object();

        /// <summary>
        /// Start listening.
        ///
        /// Also removes, on a background thread, the vendor's firewall rule a previous
        /// session left behind.
        /// </summary>
        public void Start()
        {
            // Reset so a server stopped earlier can start again; AcceptLoop leaves at once while
            // this is true.
            _stopping = false;

            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "RouteHelperAccept" };
            _acceptThread.Start();

            HelperLog.Info("Route helper listening on " + PipeName + ".");

            // Runs after the accept thread has started, so requests can be served while the sweep
            // is still under way.
            ClearVendorLanBlockAtStart();
        }

        /// <summary>
        /// Removes any vendor LAN block rule left behind by an earlier session.
        /// </summary>
        private static void ClearVendorLanBlockAtStart()
        {
            // The sweep runs on its own background thread and catches every exception, so a
            // failing firewall call only logs and does not stop Start.
            var sweep = new Thread(delegate()
            {
                try
                {
                    int removed = VendorLanBlock.RemoveAll(VendorTunnel.ServiceName);
                    if (removed > 0)
                    {
                        HelperLog.Info("Removed " + removed.ToString(CultureInfo.InvariantCulture)
                            + " '" + VendorLanBlock.RuleName(VendorTunnel.ServiceName) + "' firewall rule(s) left from an earlier session.");
                    }
                }
                catch (Exception error)
                {
                    HelperLog.Error("Could not check for the vendor's firewall rule at start: " + error.GetType().Name + ": " + error.Message);
                }
            })
            { IsBackground = true, Name = "RouteHelperLanBlockSweep" };

            sweep.Start();
        }

        /// <summary>
        /// Stop listening and let go of the pipe.
        ///
        /// The accept thread may be sitting inside WaitForConnection; disposing the
        /// listening stream is what wakes it.
        /// </summary>
        public void Stop()
        {
            // Set before the pipe is disposed, so the accept thread, once woken, sees the flag and
            // leaves its loop instead of creating another instance.
            _stopping = true;

            lock (_listenGate)
            {
                if (_listening != null)
                {
                    // Disposing makes a pending WaitForConnection throw, which AcceptLoop catches
                    // to break out; errors from Dispose itself are ignored so Stop always reaches
                    // the cleanup below.
                    try { _listening.Dispose(); } catch { }
                    _listening = null;
                }
            }

            if (_acceptThread != null)
            {
                // Waits at most five seconds; if the thread is still busy with a request, Stop
                // goes on and tears down routes and filters anyway.
                _acceptThread.Join(TimeSpan.FromSeconds(5));
            }

            // Repeats the per-connection cleanup, so routes and filters are torn down even if the
            // accept thread did not finish within the wait.
            _routes.RemoveAll();

            _killSwitch.SetBypass(null);
            _killSwitch.Disarm();

            HelperLog.Info("Route helper stopped.");
        }

        /// <summary>Accept connections one at a time until stopped.</summary>
        private void AcceptLoop()
        {
            // HelperPipe.Create receives true only for the first instance this loop creates and
            // false for every later one.
            bool first = true;

            while (!_stopping)
            {
                NamedPipeServerStream listening = null;

                try
                {
                    listening = HelperPipe.Create(PipeName, first);
                    first = false;

                    // Checking _stopping under the lock closes the gap where Stop runs between
                    // Create and publishing: Stop would have found _listening null, so this thread
                    // disposes the new instance itself and leaves.
                    lock (_listenGate)
                    {
                        if (_stopping)
                        {
                            listening.Dispose();
                            break;
                        }

                        _listening = listening;
                    }

                    listening.WaitForConnection();

                    // Stop may have disposed the pipe just as a client connected; no request is
                    // served then.
                    if (_stopping) break;

                    // A client that fails the check gets no reply; the finally block disposes its
                    // pipe and the loop waits for the next client.
                    if (HelperPeer.IsTrustedClient(listening))
                    {
                        Serve(listening);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // Raised when Stop disposed the pipe under WaitForConnection; this is the
                    // normal way out of the loop during shutdown.
                    break;
                }
                catch (Exception error)
                {
                    HelperLog.Error("Accept loop: " + error.GetType().Name + ": " + error.Message);

                    if (!_stopping)
                    {
                        // Pauses half a second after an unexpected error so a pipe that keeps
                        // failing to be created does not spin the thread.
                        Thread.Sleep(500);
                    }
                }
                finally
                {
                    // Runs after every connection, whether served or refused, and after errors:
                    // owned routes are deleted, the bypass list is emptied and the kill switch
                    // disarmed, so state set by one client never carries over to the next.
                    _routes.RemoveAll();
                    _killSwitch.SetBypass(null);
                    _killSwitch.Disarm();

                    lock (_listenGate)
                    {
                        _listening = null;
                    }

                    if (listening != null)
                    {
                        try { listening.Dispose(); } catch { }
                    }
                }
            }
        }

        /// <summary>Answer requests on one connection until it closes.</summary>
        private void Serve(NamedPipeServerStream pipe)
        {
            // Requests are handled strictly one after another; each response is written before the
            // next line is read.
            while (!_stopping && pipe.IsConnected)
            {
                string line = ReadLine(pipe);

                // Null means end of stream, a read error or an over-long line; in each case the
                // connection is given up and AcceptLoop cleans up.
                if (line == null) return;

                if (line.Length != 0)
                {
                    HandleRequest(line, pipe);
                }
            }
        }

        private void HandleRequest(string line, Stream stream)
        {
            // Stays "0" when the line is not valid JSON or has no id, so even a parse failure gets
            // a reply with an id.
            string id = "0";

            try
            {
                // A leading byte order mark is stripped before parsing; text that is not a JSON
                // object makes Parse throw, which lands in the generic catch with FailedCode.
                var request = JObject.Parse(line.TrimStart('\uFEFF'));

                // The id is echoed back as a string whatever its JSON type, e.g. 7 becomes "7".
                id = (request["id"] == null) ? "0" : request["id"].ToString();

                string method = (string)request["method"];
                // A missing or non-object params value becomes null; each operation that reads
                // parameters checks for that itself.
                var parameters = request["params"] as JObject;

                JToken result = Dispatch(method, parameters);

                Write(stream, new JObject
                {
                    ["version"] = 1,
                    ["id"] = id,
                    ["ok"] = true,
                    ["result"] = result
                });
            }
            catch (RouteHelperException error)
            {
                // RouteHelperException already carries its wire code, so it is passed through
                // unchanged; any other exception is reported under FailedCode with its own
                // message.
                HelperLog.Error("Request " + id + " failed: " + error.Code + ": " + error.Message);
                Write(stream, ErrorResponse(id, error.Code, error.Message));
            }
            catch (Exception error)
            {
                HelperLog.Error("Request " + id + " failed: " + error.GetType().Name + ": " + error.Message);
                Write(stream, ErrorResponse(id, FailedCode, error.Message));
            }
        }

        /// <summary>
        /// Route one request to its operation.
        ///
        /// The set of methods is closed: anything not listed here is rejected with a
        /// stable code, rather than being interpreted.
        /// </summary>
        private JToken Dispatch(string method, JObject parameters)
        {
            // A null or missing method falls to default and is reported as unknown.
            switch (method)
            {
                case "ping":
                    return new JObject { ["pong"] = true };

                case "captureEgress":
                    return new JObject { ["captured"] = _routes.CaptureEgress() };

                case "applyRoutes":
                    return ApplyRoutes(parameters);

                // Clearing routes also clears the bypass list, since the bypass holds the prefixes
                // the last applyRoutes accepted.
                case "clearRoutes":
                    _routes.RemoveAll();
                    _killSwitch.SetBypass(null);
                    return Status();

                case "status":
                    return Status();

                case "killSwitchArm":
                    return ArmKillSwitch(parameters);

                case "killSwitchBindTunnel":
                    return BindKillSwitchTunnel();

                case "killSwitchUnbindTunnel":
                    _killSwitch.UnbindTunnel();
                    return Status();

                case "killSwitchDisarm":
                    _killSwitch.Disarm();
                    return Status();

                case "clearVendorLanBlock":
                    return ClearVendorLanBlock();

                default:
                    throw new RouteHelperException(UnknownMethodCode, "Unknown route helper method '" + method + "'.");
            }
        }

        /// <summary>
        /// The state snapshot most methods return; operations add their own keys to it, such as
        /// armed, bound, installed or removed.
        /// </summary>
        private JObject Status()
        {
            return new JObject
            {
                ["routes"] = _routes.OwnedCount,
                ["hasEgress"] = _routes.HasEgress,
                ["killSwitchArmed"] = _killSwitch.IsArmed,
                ["killSwitchBlocking"] = _killSwitch.IsBlocking,
                ["killSwitchAllowLan"] = _killSwitch.AllowsLan,
                ["killSwitchBlockIpv6"] = _killSwitch.BlocksIpv6,
                ["killSwitchError"] = _killSwitch.LastError
            };
        }

        private JObject ArmKillSwitch(JObject parameters)
        {
            // Both flags default to false when params is absent or the value is null; a value that
            // cannot be cast to bool throws and becomes a FailedCode reply.
            bool allowLan = (parameters != null) && ((bool?)parameters["allowLan"] ?? false);
            bool blockIpv6 = (parameters != null) && ((bool?)parameters["blockIpv6"] ?? false);

            var apps = (parameters == null) ? null : parameters["permitApps"] as JArray;

            var permitted = new System.Collections.Generic.List<string>();
            var rejected = new System.Collections.Generic.List<string>();

            if (apps != null)
            {
                // The limit is checked before any path is examined, so an oversized list is
                // refused whole rather than truncated.
                if (apps.Count > MaxPermittedApps)
                {
                    throw new RouteHelperException(
                        InvalidRequestCode,
                        "killSwitchArm accepts at most " + MaxPermittedApps + " executables.");
                }

                foreach (var app in apps)
                {
                    // Each entry must name an existing file whose signer matches the service's
                    // own; failures are collected with a reason instead of failing the request,
                    // e.g. a missing path gives "C:\x.exe: not found".
                    string path = (app == null) ? null : app.ToString();

                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    {
                        rejected.Add((path ?? "<null>") + ": not found");
                        continue;
                    }

                    if (!ImageTrust.PeerMatchesOwnSigner(path))
                    {
                        rejected.Add(path + ": signature does not match the service");
                        continue;
                    }

                    permitted.Add(path);
                }
            }

            // The vendor's tunnel binaries are permitted as well. Any that cannot be
            // trusted are logged and reported as rejected.
            var vendorRejections = new System.Collections.Generic.List<string>();

            // TrustedBinaries fills vendorRejections with reasons for the vendor binaries it
            // leaves out; those reasons are logged and returned next to the caller's own
            // rejections.
            foreach (string binary in VendorTunnel.TrustedBinaries(vendorRejections))
            {
                HelperLog.Info("Kill switch permits the vendor tunnel binary " + binary + ".");
                permitted.Add(binary);
            }

            foreach (string why in vendorRejections)
            {
                HelperLog.Error("Kill switch does not permit " + why + ".");
            }

            rejected.AddRange(vendorRejections);

            // Arm receives the permitted list even when it is empty; its boolean outcome is
            // reported as armed alongside the status snapshot.
            bool armed = _killSwitch.Arm(allowLan, blockIpv6, permitted);

            var result = Status();
            result["armed"] = armed;
            result["rejected"] = new JArray(rejected);

            return result;
        }

        /// <summary>
        /// Point an armed kill switch at the tunnel adapter, if the best route already
        /// leaves through one.
        /// </summary>
        private JObject BindKillSwitchTunnel()
        {
            bool bound = BindTunnelIfPresent();
            var result = Status();
            result["bound"] = bound;
            return result;
        }

        private bool BindTunnelIfPresent()
        {
            ulong tunnel;
            // No best IPv4 route means nothing to bind to; the request still succeeds, with bound
            // false.
            if (!_routes.TryGetCurrentInterface(out tunnel))
            {
                return false;
            }

            // Binding happens only when the current best route already uses a PPP, proprietary
            // virtual or tunnel interface type, so calling this before the tunnel is up just
            // reports bound false.
            if (!RouteTable.IsTunnelInterface(tunnel))
            {
                HelperLog.Info(
                    "Kill switch not bound: the best route still leaves through interface "
                    + tunnel.ToString(CultureInfo.InvariantCulture)
                    + " (ifType " + RouteTable.InterfaceType(tunnel).ToString(CultureInfo.InvariantCulture)
                    + "), which is not a tunnel.");
                return false;
            }

            return _killSwitch.BindTunnel(tunnel);
        }

        private JObject ClearVendorLanBlock()
        {
            // The same removal as the start-up sweep, but run on the request thread so the count
            // can be returned to the client.
            int removed = VendorLanBlock.RemoveAll(VendorTunnel.ServiceName);

            HelperLog.Info("Removed " + removed.ToString(CultureInfo.InvariantCulture)
                + " '" + VendorLanBlock.RuleName(VendorTunnel.ServiceName) + "' firewall rule(s).");

            var result = Status();
            result["removed"] = removed;

            return result;
        }

        private JObject ApplyRoutes(JObject parameters)
        {
            var prefixes = (parameters == null) ? null : parameters["routes"] as JArray;

            // A missing routes key, or one that is not an array, is an invalid request; an empty
            // array is accepted and simply removes every owned route.
            if (prefixes == null)
            {
                throw new RouteHelperException(InvalidRequestCode, "applyRoutes needs a 'routes' array.");
            }

            // Checked on the raw array, so duplicates and unparseable entries also count toward
            // the limit.
            if (prefixes.Count > MaxRoutes)
            {
                throw new RouteHelperException(
                    InvalidRequestCode, "applyRoutes accepts at most " + MaxRoutes + " prefixes.");
            }

            var valid = new System.Collections.Generic.List<IpPrefix>();
            var rejected = new System.Collections.Generic.List<string>();
            var seen = new System.Collections.Generic.HashSet<IpPrefix>();

            foreach (var raw in prefixes)
            {
                string text = (raw == null) ? null : raw.ToString();

                IpPrefix prefix;
                string why;

                // Unparseable entries are reported with the parser's reason and skipped; the rest
                // of the request still goes ahead.
                if (!IpPrefix.TryParse(text, out prefix, out why))
                {
                    rejected.Add((text ?? "<null>") + ": " + why);
                    continue;
                }

                // Duplicates, as IpPrefix equality judges them, are dropped silently so the same
                // route is not created twice.
                if (seen.Add(prefix))
                {
                    valid.Add(prefix);
                }
            }

            // Recapture on every apply, so a roam onto a new network is followed.
            _routes.CaptureEgress();

            // Apply replaces every owned route with this list, so each call must send the complete
            // set, not a delta.
            RouteTable.ApplyResult outcome = _routes.Apply(valid);
            rejected.AddRange(outcome.Rejected);

            // The bypass is set to what Apply accepted, including routes that already existed, and
            // never to prefixes that failed.
            _killSwitch.SetBypass(outcome.Accepted);

            var result = Status();
            result["installed"] = outcome.Installed;
            result["rejected"] = new JArray(rejected);

            return result;
        }

        private static JObject ErrorResponse(string id, string code, string message)
        {
            return new JObject
            {
                ["version"] = 1,
                ["id"] = id,
                ["ok"] = false,
                ["error"] = new JObject { ["code"] = code, ["message"] = message }
            };
        }

        private static void Write(Stream stream, JObject payload)
        {
            // Replies are UTF-8 without a byte order mark and end in a single newline, the same
            // framing ReadLine expects; Flush pushes each reply out before the next request is
            // read.
            var bytes = new UTF8Encoding(false).GetBytes(payload.ToString(Formatting.None) + "\n");

            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static string ReadLine(Stream stream)
        {
            // Bytes are collected raw and decoded once at the newline, so a multi-byte UTF-8
            // character is never split during decoding.
            var line = new MemoryStream();
            int value;

            while (true)
            {
                try
                {
                    value = stream.ReadByte();
                }
                catch (IOException)
                {
                    return null;
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }

                if (value < 0) return null;
                // A trailing carriage return is trimmed, so both {...}\r\n and {...}\n yield
                // {...}.
                if (value == '\n') return new UTF8Encoding(false).GetString(line.ToArray()).TrimEnd('\r');

                // The check runs before each byte is stored, so a line of exactly
                // MaxMessageCharacters bytes followed by a newline is still accepted; one byte
                // more ends the connection.
                if (line.Length >= MaxMessageCharacters)
                {
                    HelperLog.Error("Dropping an over-long request.");
                    return null;
                }

                line.WriteByte((byte)value);
            }
        }
    }
}
