/*
 * Wraps the Atom VPN SDK for a WPF app whose interface is a JavaScript page driven through
 * UiBridge. Startup runs SDK initialization off the UI thread under a 70-second timeout; once the
 * SDK reports it is initialized, it pushes cities, profile state, credentials and exported config
 * to the page. Every connect path, whether to an Atom location or to a backend-supplied WireGuard
 * server, ends in connectVPN, which applies the current settings and calls Atom. A connect-command
 * version counter and cancel flags let a disconnect or a newer connect invalidate one already in
 * flight, and let SDK events recognise and undo late connects. SDK events become UI and tray
 * states, and SDK byte counters feed a graph and a throttled backend usage report that can force a
 * disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Atom.SDK.Net;
using Atom.SDK.Core;
using Atom.Core.Models;
using Atom.SDK.Core.Models;
using Atom.SDK.Core.Enumerations;
using Atom.SDK.Core.Enumerations.AtomShield;
using Atom.SDK.Core.CustomEventArgs;
using Atom.SDK.Core.CustomEventArgs.AtomShield;
using System.Windows;
using System.Timers;
using TelraNex;

using NWin = System.Windows;
using NSTimers = System.Timers;

public class VPNManager
{
    /// <summary>
    /// CheckSdkLoaded ticks once a second, so startup fails on the first tick at or after 70
    /// seconds since startTime.
    /// </summary>
    private const int SdkLoadTimeoutSeconds = 70;
    /// <summary>
    /// How long watchTransitionState waits after a disconnecting or link-down event before
    /// re-reading the real SDK status.
    /// </summary>
    private const int TransitionWatchdogDelayMs = 3000;
    /// <summary>
    /// Minimum gap between non-forced bandwidth reports; a forced flush ignores it but still waits
    /// for a report already in flight.
    /// </summary>
    private static readonly TimeSpan BandwidthReportInterval = TimeSpan.FromMinutes(1);
    #region Variables
    /// <summary>
    /// The singleton bridge captured in the constructor; in this class it is reached only through
    /// ExecuteJavaScript, which swallows bridge errors.
    /// </summary>
    private readonly UiBridge uiBridge;
    private readonly string atomKey = "YOUR_ATOM_SECRET_KEY";
    /// <summary>
    /// Enabled in the Connected handler when PreventSleep is "1"; disabled in every Disconnected
    /// event that is not part of a reconnect.
    /// </summary>
    private readonly PowerGuard _powerGuard = new PowerGuard();
    public NotificationManager notificationManager;
    /// <summary>
    /// Created in InitializeSDKAsync and disposed and set to null by stopSdkLoadTimer.
    /// </summary>
    private NSTimers.Timer checkTimer;
    AtomManager atomManagerInstance;
    /// <summary>
    /// Set when initialization starts; used for the timeout check and the seconds-taken log.
    /// </summary>
    private DateTime startTime;
    public bool AtomSDKLoaded { get; private set; } = false;
    /// <summary>
    /// Set true in the Connected handler, even for a late connect that is being torn down, and
    /// false in Disconnected; the internet-loss handler reconnects only while it is true.
    /// </summary>
    public bool vpnConnected { get; set; } = false;
    /// <summary>
    /// Rebuilt by splitTunnelSetup on each connect and applied to Atom after the Connected event.
    /// </summary>
    private List<string> currentSplitTunnelApps = new List<string>();
    public bool useSplitTunneling = false;
    public bool manualProtocol = false;
    public bool manualProtocolFallback = false;
    public Atom.Core.Models.Protocol manualProtocolSelected;
    /// <summary>
    /// Bumped by every SDK state, connect, disconnect, dial-error and redial event;
    /// watchTransitionState compares a captured copy to skip its check when a newer event arrived
    /// during its delay.
    /// </summary>
    private int _vpnStateVersion = 0;
    /// <summary>
    /// Bumped when a connect command begins, completes or is cancelled. A running connect keeps the
    /// value it started with and stops once they differ. Example: a connect gets 5, the user picks
    /// another location which makes it 6, and the first connect's next check sees 5 != 6 and
    /// returns without calling Atom.
    /// </summary>
    private int _connectCommandVersion = 0;
    /// <summary>
    /// True from beginConnectCommand until completeConnectCommand or cancelPendingConnectCommand
    /// ends the command.
    /// </summary>
    private volatile bool _connectCommandActive = false;
    /// <summary>
    /// Set by a user disconnect; with no active command it marks later SDK connect events as stale,
    /// and beginConnectCommand clears it.
    /// </summary>
    private volatile bool _connectCancelRequested = false;
    /// <summary>
    /// True while prepareForNewConnection tears down the old tunnel, so the Disconnected handler
    /// keeps the UI in "connecting" instead of ending the new command.
    /// </summary>
    private volatile bool _disconnectingForReconnect = false;
    /// <summary>
    /// Location taken from the backend response for backend connections; ConnectedLocation shows
    /// these instead of the SDK's location while _telraNexConnection is true.
    /// </summary>
    private string _telraNexConnection_ISOCode = "";
    private string _telraNexConnection_Name = "";
    private string _telraNexConnection_City = "";
    private bool _telraNexConnection = false;

    // Control flags against double startup / stale SDK callbacks
    private volatile bool _startupFailed = false;
    /// <summary>
    /// Makes SDK initialization run once per instance; nothing in this class clears it, so a second
    /// call after a failed startup is also ignored.
    /// </summary>
    private volatile bool _sdkInitStarted = false;
    /// <summary>
    /// Guards _sdkInitStarted and _startupFailed so initialization and concurrent failStartup calls
    /// see a consistent pair.
    /// </summary>
    private readonly object _startupLock = new object();
    /// <summary>
    /// Guards the pending byte count and the in-progress and flush flags, shared between SDK packet
    /// events and report continuations.
    /// </summary>
    private readonly object _bandwidthReportLock = new object();
    /// <summary>
    /// Guards the city cache and its loading task, including the writes made from inside that task.
    /// </summary>
    private readonly object _atomCitiesLock = new object();

    // Bandwidth source: SDK byte counters. Throttled backend reporting
    private long previousDownloaded = 0;
    private long previousUploaded = 0;
    private bool bandwidthStarted = false;
    /// <summary>
    /// The pending total must reach this many bytes before a report is claimed.
    /// </summary>
    private const long BandwidthReportMinimumBytes = 1;
    /// <summary>
    /// Starts at construction time, so the first non-forced report waits at least one interval;
    /// updated on every attempt whether it succeeds or not.
    /// </summary>
    private DateTime _lastBandwidthReportAttemptUtc = DateTime.UtcNow;
    /// <summary>
    /// Bytes counted but not yet reported; a failed report adds its total back here.
    /// </summary>
    private long _pendingBandwidthBytes = 0;
    /// <summary>
    /// True while one report is in flight, so at most one send runs at a time.
    /// </summary>
    private bool _bandwidthReportInProgress = false;
    /// <summary>
    /// Records a forced flush that arrived during a send, so the send's finally block sends again.
    /// </summary>
    private bool _bandwidthFlushRequested = false;

    // Cities are static for a session, cache them once
    private Task<List<Atom.Core.Models.City>> _atomCitiesTask;
    private List<Atom.Core.Models.City> _atomCities;
    #endregion

    /// <summary>
    /// Reads App.Current.notificationManager, so the App must have created it before this manager
    /// is constructed.
    /// </summary>
    public VPNManager()
    {
        uiBridge = UiBridge.Instance;
        notificationManager = ((App)App.Current).notificationManager;
    }

    /// <summary>
    /// Routed-event overload so initialization can be wired directly to a WPF event.
    /// </summary>
    private void InitializeSDKAsync(object sender, RoutedEventArgs e)
    {
        InitializeSDKAsync();
    }

    #region Initialization etc
    /// <summary>
    /// async void: callers cannot await it, and success is signalled later by the SDK's
    /// AtomInitialized event, not by this method returning.
    /// </summary>
    public async void InitializeSDKAsync()
    {
        lock (_startupLock)
        {
            // A second call returns here, so the timer and SDK are never set up twice.
            if (_sdkInitStarted)
            {
                debug("SDK init ignored: already started");
                return;
            }

            _sdkInitStarted = true;
            // Cleared for this attempt so failStartup, CheckSdkLoaded and AtomInitialized start
            // from a clean state.
            _startupFailed = false;
        }

        startTime = DateTime.Now;

        // The timer starts before initialization so a hang inside AtomManager.Initialize is still
        // caught by the timeout.
        checkTimer = new NSTimers.Timer(1000);
        checkTimer.Elapsed += CheckSdkLoaded;
        checkTimer.Start();

        try
        {
            // Init in bg (otherwise WPF UI loading can freeze)
            await Task.Run(() =>
            {
                // The key is trimmed before use; PersistVPNDetails is turned on for the SDK.
                AtomConfiguration atomConfig =
                    new AtomConfiguration(
                        atomKey.Trim(),
                        "TelraNexService",
                        "TelraNex",
                        "TelraNex"
                    )
                    {
                        PersistVPNDetails = true
                    };

                atomManagerInstance = AtomManager.Initialize(atomConfig);

                // A null manager is turned into an exception so it takes the same failStartup path
                // as a thrown one.
                if (atomManagerInstance == null)
                    throw new Exception("AtomManager.Initialize returned null");

                // Bind event handlers
                atomManagerInstance.Connected += AtomManagerInstance_Connected;
                atomManagerInstance.DialError += AtomManagerInstance_DialError;
                atomManagerInstance.Disconnected += AtomManagerInstance_Disconnected;
                atomManagerInstance.StateChanged += AtomManagerInstance_StateChanged;
                atomManagerInstance.Redialing += AtomManagerInstance_Redialing;
                atomManagerInstance.OnUnableToAccessInternet += AtomManagerInstance_OnUnableToAccessInternet;
                atomManagerInstance.SDKAlreadyInitialized += AtomManagerInstance_SDKAlreadyInitialized;
                atomManagerInstance.ConnectedLocation += AtomManagerInstance_ConnectedLocation;

                // AtomInitialized, not the end of this task, marks the SDK as loaded and starts
                // the UI startup sequence; the missing-dependencies event fails startup instead.
                atomManagerInstance.AtomInitialized += AtomManagerInstance_AtomInitialized;
                atomManagerInstance.AtomDependenciesMissing += AtomManagerInstance_AtomDependenciesMissing;

                atomManagerInstance.PacketsTransmitted += Bandwidth;
                atomManagerInstance.AtomShieldDataRecieved += IceShieldCount;

                // Drops are redialed by the SDK itself; the Redialing handler only reports those
                // attempts to the UI.
                atomManagerInstance.AutoRedialOnConnectionDrop = true;
            });
        }
        catch (Exception e)
        {
            // Catches both the null-manager case and any exception thrown while configuring or
            // binding handlers.
            failStartup("TelraNex could not start. Please reinstall TelraNex.", "Atom SDK initialize exception", e);
        }
    }

    /// <summary>
    /// Runs on the timer's thread once a second and stops its own timer once the SDK is loaded or
    /// startup failed. Example: started at 12:00:00, ticks up to 12:01:09 return early and the tick
    /// at 12:01:10 calls failStartup.
    /// </summary>
    private void CheckSdkLoaded(object sender, ElapsedEventArgs e)
    {
        if (AtomSDKLoaded || _startupFailed)
        {
            stopSdkLoadTimer();
            return;
        }

        if ((DateTime.Now - startTime).TotalSeconds < SdkLoadTimeoutSeconds)
            return;

        failStartup("TelraNex is taking too long to start. Please restart the app.", "Atom SDK load timeout");
    }

    private void stopSdkLoadTimer()
    {
        // The null check makes repeat calls from the tick, AtomInitialized and failStartup
        // harmless.
        if (checkTimer == null)
            return;

        checkTimer.Stop();
        checkTimer.Dispose();
        checkTimer = null;
    }

    /// <summary>
    /// Runs once the SDK is ready, unless startup already failed. Order matters: stop the timer,
    /// mark loaded, drop any tunnel the SDK still holds, then set splash states around loading
    /// cities and the profile, set credentials, and finally start the page with appInit. Any
    /// exception in the sequence becomes a startup failure.
    /// </summary>
    private async void AtomManagerInstance_AtomInitialized(object sender, AtomInitializedEventArgs e)
    {
        if (_startupFailed)
        {
            debug("AtomInitialized ignored because startup already failed");
            return;
        }

        stopSdkLoadTimer();

        // Convert.ToInt32 rounds to the nearest second, e.g. 4.6 seconds logs as 5.
        int secondsTaken = Convert.ToInt32((DateTime.Now - startTime).TotalSeconds);
        debug("Initialized! took " + secondsTaken + " seconds");
        AtomSDKLoaded = true;

        // Clears a connection the SDK may still report at startup; this also sets the cancel flag,
        // which the next beginConnectCommand clears.
        forceDisconnectVPN();

        try
        {
            TelraNexApi api = new TelraNexApi(null, null);
            AuthProfile authProfile = new AuthProfile();

            ExecuteJavaScript("IceSplash.setState('locations');");

            // The backend's city list is passed to the page as a compact JSON literal; it is
            // separate from the Atom city cache that connectLocation uses.
            JObject citiesResult = await api.GetCitiesAsync();
            ExecuteJavaScript("$locations.setCities(" + citiesResult.ToString(Formatting.None) + ");");

            // The profile receives ExecuteJavaScript so it can push its own UI updates during
            // startup.
            await authProfile.StartupAsync(ExecuteJavaScript);

            ExecuteJavaScript("IceSplash.setState('vpn');");

            // Pro accounts fetch VPN credentials from the backend; a missing username or password
            // throws and fails startup.
            if (authProfile.IsPro)
            {
                JObject vpnCredentials = await api.GetVpnCredentialsAsync();
                string newUser = vpnCredentials.Value<string>("username");
                string newPass = vpnCredentials.Value<string>("password");

                if (string.IsNullOrWhiteSpace(newUser) || string.IsNullOrWhiteSpace(newPass))
                    throw new Exception("VPN credentials missing username or password");

                setCredentials(newUser, newPass);
            }
            else
            {
                // Other accounts get a single space for both values, the same pair the
                // backend-connection paths set before connecting.
                setCredentials(" ", " ");
            }

            // The exported config must be non-empty because it is injected as a literal into
            // appInit, the last startup step.
            string configJson = ((App)App.Current).ConfigManager.ExportConfigToJson(true);
            if (string.IsNullOrWhiteSpace(configJson))
                throw new Exception("Config export returned empty JSON");

            ExecuteJavaScript("appInit(" + configJson + ");");
        }
        catch (Exception ex)
        {
            failStartup("Error launching TelraNex. Please check your connection and restart the app.", "Post-Atom startup failed", ex);
        }
    }

    private void AtomManagerInstance_SDKAlreadyInitialized(object sender, Atom.SDK.Core.ErrorEventArgs e)
    {
        // Reported by the SDK instead of AtomInitialized; the first failure shown wins and later
        // ones are ignored.
        failStartup("TelraNex is already running or the VPN service is stuck. Please restart TelraNex.", "SDK already initialized", e?.Exception);
    }

    private void AtomManagerInstance_AtomDependenciesMissing(object sender, AtomDependenciesMissingEventArgs e)
    {
        failStartup("TelraNex is not installed correctly. Please reinstall TelraNex.", "Atom dependencies missing", e?.Exception);
    }

    /// <summary>
    /// Replaces the SDK credentials and, when AutoConnect is "1", starts auto-connect without
    /// awaiting it, so startup continues to appInit while the auto-connect delay runs.
    /// </summary>
    public void setCredentials(string username, string password)
    {
        atomManagerInstance.Credentials = new Credentials(username, password);

        // Handle autoconnect
        if (((App)App.Current).ConfigManager.GetValue("AppSettings", "AutoConnect") == "1")
        {
            runAutoConnectAsync();
        }
    }

    /// <summary>
    /// Waits 2.5 seconds, then an empty or "Fastest" server uses quickConnect and anything else is
    /// parsed as an Atom city id, e.g. "12" connects to city 12 with the recommended protocol. A
    /// non-numeric value throws inside the returned task, which its caller does not observe.
    /// </summary>
    async Task runAutoConnectAsync()
    {
        await Task.Delay(2500);

        string autoConnect = ((App)App.Current).ConfigManager.GetValue("AppSettings", "AutoConnectServer");
        if (string.IsNullOrEmpty(autoConnect) || autoConnect == "Fastest")
        {
            quickConnect();
            return;
        }

        connectLocation(Convert.ToInt32(autoConnect), null);
    }

    #endregion

    #region TelraNex fallback - for when atom has issues
    /// <summary>
    /// Backend connect path: asks the backend for a quick-connect server for this device id, stores
    /// the returned location for display, and connects through connectVPN with a WireGuard config
    /// from the response. API error codes map to specific UI responses, and any other failure shows
    /// a generic error.
    /// </summary>
    public async void quickConnectTelraNex()
    {
        int commandVersion = beginConnectCommand();

        try
        {
            TelraNexApi api = new TelraNexApi(null, null);
            string deviceId = App.GetDeviceId();
            JObject result = await api.QuickConnectAsync(deviceId);
            debug("TelraNex Quick Connect API Result: " + result.ToString());

            // Expects the response shape body.hostname, body.config and body.location.
            string hostname = result["body"]["hostname"]?.ToString();
            string config = result["body"]["config"]?.ToString();
            JToken location = result["body"]["location"];
            // Set before connecting so ConnectedLocation shows the backend's location rather than
            // the SDK's.
            _telraNexConnection = true;
            _telraNexConnection_ISOCode = location?["country_code"]?.ToString() ?? "";
            _telraNexConnection_Name = location?["country_name"]?.ToString() ?? "";
            _telraNexConnection_City = location?["name"]?.ToString() ?? "";

            atomManagerInstance.Credentials = new Credentials(" ", " ");

            // The config text from the response is passed with the host and a WireGuard protocol
            // slug.
            VPNProperties vpnProperties =
                new VPNProperties(
                    hostname,
                    new Protocol() { ProtocolSlug = "WireGuard" },
                    config
                );

            connectVPN(vpnProperties, commandVersion);
        }
        catch (TelraNexApiException ex)
        {
            // Ends the command first, so the connecting state and active flag do not outlive the
            // failed request.
            completeConnectCommand();

            // A missing ApiError gives code 0, which falls through to the generic error.
            int apiCode = ex.ApiError?.code ?? 0;
            debug("TelraNex Quick Connect API Error " + apiCode + ": " + TelraNexApi.Msg(ex.ApiError));

            // Code 12001 opens the bandwidth-limit upgrade modal instead of an error message.
            if (apiCode == 12001)
            {
                ExecuteJavaScript("$upgradeModal.bandwidthLimit();");
                updateVpnUiState("disconnected");
                return;
            }

            // Code 12002 opens the free-device-limit upgrade modal.
            if (apiCode == 12002)
            {
                ExecuteJavaScript("$upgradeModal.freeDeviceLimit();");
                updateVpnUiState("disconnected");
                return;
            }

            // Code 12003 shows the too-many-attempts message; every other code shows "Connection
            // error".
            if (apiCode == 12003)
            {
                showVpnError("Too many connection attempts. Please wait a few minutes.");
                updateVpnUiState("disconnected");
                return;
            }

            showVpnError("Connection error");
            updateVpnUiState("disconnected");
        }
        catch (Exception e)
        {
            completeConnectCommand();
            debug("TelraNex Quick Connect Error: " + e.Message);
            showVpnError("Connection error");
            updateVpnUiState("disconnected");
            return;
        }
    }

    /// <summary>
    /// Same flow as quickConnectTelraNex, but sends the chosen location id and protocol to the
    /// backend; the SDK is still given the WireGuard slug whatever protocol was passed, and a
    /// missing body yields null values instead of throwing.
    /// </summary>
    public async void connectLocationTelraNex(int location_id, string protocol)
    {
        int commandVersion = beginConnectCommand();

        try
        {
            TelraNexApi api = new TelraNexApi(null, null);
            string deviceId = App.GetDeviceId();
            JObject result = await api.ConnectLocationAsync(deviceId, location_id, protocol);
            debug("TelraNex Connect Location API Result: " + result.ToString());

            string hostname = result["body"]?["hostname"]?.ToString();
            string config = result["body"]?["config"]?.ToString();
            JToken location = result["body"]?["location"];
            _telraNexConnection = true;
            _telraNexConnection_ISOCode = location?["country_code"]?.ToString() ?? "";
            _telraNexConnection_Name = location?["country_name"]?.ToString() ?? "";
            _telraNexConnection_City = location?["name"]?.ToString() ?? "";

            atomManagerInstance.Credentials = new Credentials(" ", " ");

            VPNProperties vpnProperties =
                new VPNProperties(
                    hostname,
                    new Protocol() { ProtocolSlug = "WireGuard" },
                    config
                );

            connectVPN(vpnProperties, commandVersion);
        }
        catch (TelraNexApiException ex)
        {
            completeConnectCommand();

            int apiCode = ex.ApiError?.code ?? 0;
            debug("TelraNex Connect Location API Error " + apiCode + ": " + TelraNexApi.Msg(ex.ApiError));

            if (apiCode == 12001)
            {
                ExecuteJavaScript("$upgradeModal.bandwidthLimit();");
                updateVpnUiState("disconnected");
                return;
            }

            if (apiCode == 12002)
            {
                ExecuteJavaScript("$upgradeModal.freeDeviceLimit();");
                updateVpnUiState("disconnected");
                return;
            }

            if (apiCode == 12003)
            {
                showVpnError("Too many connection attempts. Please wait a few minutes.");
                updateVpnUiState("disconnected");
                return;
            }

            showVpnError("Connection error");
            updateVpnUiState("disconnected");
        }
        catch (Exception e)
        {
            completeConnectCommand();
            debug("TelraNex Connect Location Error: " + e.Message);
            showVpnError("Connection error");
            updateVpnUiState("disconnected");
            return;
        }
    }

    #endregion

    #region Controlling the VPN

    /// <summary>
    /// Atom path: clears the backend-location flag, then looks up the SDK's recommended location
    /// synchronously on the caller's thread and connects to that country with its recommended
    /// protocol.
    /// </summary>
    public void quickConnect()
    {
        // Atom mode
        _telraNexConnection = false;
        int commandVersion = beginConnectCommand();

        try
        {
            Atom.Core.Models.Location recommendedLocation = atomManagerInstance.GetRecommendedLocation();
            // Re-checked after the lookup because a disconnect or newer command may have arrived
            // meanwhile; a cancelled command is left as the canceller set it.
            if (connectCommandCancelled(commandVersion))
            {
                debug("quick connect cancelled before location resolved");
                return;
            }

            // A location without a country ends the command with an error instead of connecting.
            if (recommendedLocation?.Country == null)
            {
                completeConnectCommand();
                showVpnError("Unable to find recommended location");
                updateVpnUiState("disconnected");
                return;
            }

            VPNProperties props =
                new VPNProperties(
                    recommendedLocation.Country,
                    recommendedLocation.Country.RecommendedProtocol
                );

            connectVPN(props, commandVersion);
        }
        catch (Exception ex)
        {
            completeConnectCommand();
            debug("Quick Connect Error: " + ex.Message);
            showVpnError("Connection error");
            updateVpnUiState("disconnected");
        }
    }

    /// <summary>
    /// Resolves the city from the Atom city cache, which is loaded on the first call; an unknown id
    /// shows "Location unavailable".
    /// </summary>
    public async void connectLocation(int id, string protocol)
    {
        _telraNexConnection = false;
        int commandVersion = beginConnectCommand();

        try
        {
            Atom.Core.Models.City city = await getAtomCityById(id);
            if (connectCommandCancelled(commandVersion))
            {
                debug("connect location cancelled before city resolved");
                return;
            }

            if (city == null)
            {
                completeConnectCommand();
                debug("Atom city not found: " + id);
                showVpnError("Location unavailable");
                updateVpnUiState("disconnected");
                return;
            }

            // Empty or "auto" in any case uses the city's recommended protocol; any other text
            // becomes the protocol slug as given, e.g. "WireGuard".
            Protocol selectedProtocol = resolveProtocol(protocol, city.RecommendedProtocol);

            debug("CONNECT CITY ID: " + id);
            debug("PROTO: " + (selectedProtocol?.ProtocolSlug ?? "Auto"));

            VPNProperties vpnProperties = new VPNProperties(city, selectedProtocol);

            connectVPN(vpnProperties, commandVersion);
        }
        catch (Exception ex)
        {
            completeConnectCommand();
            debug("Connect Location Error: " + ex.Message);
            showVpnError("Connection error");
            updateVpnUiState("disconnected");
        }
    }

    /// <summary>
    /// Public entry that starts its own command before the shared connect path.
    /// </summary>
    public void connectVPN(VPNProperties vpnProperties)
    {
        int commandVersion = beginConnectCommand();
        connectVPN(vpnProperties, commandVersion);
    }

    /// <summary>
    /// Shared connect path. Cancellation is checked before teardown, after the teardown wait and
    /// after applying settings; a cancelled command returns without completeConnectCommand because
    /// the canceller or the newer command already owns the flags. The outcome arrives later through
    /// the Connected, DialError and StateChanged events.
    /// </summary>
    private async void connectVPN(VPNProperties vpnProperties, int commandVersion)
    {
        if (vpnProperties == null)
        {
            completeConnectCommand();
            showVpnError("Connection error");
            updateVpnUiState("disconnected");
            return;
        }

        try
        {
            if (connectCommandCancelled(commandVersion))
            {
                debug("connect cancelled before prepare");
                return;
            }

            // May wait 2.5 seconds while an existing tunnel is torn down.
            await prepareForNewConnection(commandVersion);
            if (connectCommandCancelled(commandVersion))
            {
                debug("connect cancelled after prepare");
                return;
            }

            // Reset bandwidth per connection
            ResetPreviousBandwidth();

            // Reads settings from config on every connect, so changes apply on the next
            // connection.
            applyConnectionSettings(vpnProperties);

            if (connectCommandCancelled(commandVersion))
            {
                debug("connect cancelled before Atom connect");
                return;
            }

            // Connect
            atomManagerInstance.Connect(vpnProperties);
        }
        catch (Exception ex)
        {
            completeConnectCommand();
            debug("Connect VPN Error: " + ex.Message);
            showVpnError("Connection error");
            updateVpnUiState("disconnected");
        }
    }

    /// <summary>
    /// Same as a forced disconnect, including cancelling any connect command still pending.
    /// </summary>
    public void disconnectVPN()
    {
        forceDisconnectVPN();
    }

    public void forceDisconnectVPN()
    {
        forceDisconnectVPN(true);
    }

    /// <summary>
    /// With userRequestedCancel the user intent is recorded first so late SDK events are treated as
    /// stale. The SDK status then picks the action: Connected disconnects, Connecting cancels,
    /// Disconnected with an active command cancels the command and still sends Cancel, and other
    /// states do nothing. An unreadable status only cancels the pending command.
    /// </summary>
    private void forceDisconnectVPN(bool userRequestedCancel)
    {
        debug("force disconnect trigger");

        if (userRequestedCancel)
        {
            _connectCancelRequested = true;
            _disconnectingForReconnect = false;
        }

        VPNStatus? currentStatus = getCurrentVpnStatusSafe();
        if (!currentStatus.HasValue)
        {
            if (userRequestedCancel)
                cancelPendingConnectCommand(true);
            return;
        }

        debug("force disconnect current state: " + currentStatus.Value.ToString());

        switch (currentStatus.Value)
        {
            case Atom.SDK.Core.Enumerations.VPNStatus.Connected:
                // SDK calls run on the thread pool so the caller does not block.
                runAtomCommandAsync("disconnect", () => atomManagerInstance.Disconnect());
                break;

            case Atom.SDK.Core.Enumerations.VPNStatus.Connecting:
                runAtomCommandAsync("cancel", () => atomManagerInstance.Cancel());
                break;

            case Atom.SDK.Core.Enumerations.VPNStatus.Disconnected:
                if (userRequestedCancel && _connectCommandActive)
                {
                    debug("cancel pending connect command while Atom is disconnected");
                    cancelPendingConnectCommand(true);
                    runAtomCommandAsync("cancel pending", () => atomManagerInstance.Cancel());
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Tears down an existing tunnel before a new connect: Connected or Connecting is disconnected
    /// without touching the command flags, and Disconnecting is only waited out. The wait is a
    /// fixed 2.5 seconds, not until the Disconnected event, and the reconnect flag keeps that event
    /// from ending the new command.
    /// </summary>
    private async Task prepareForNewConnection(int commandVersion)
    {
        VPNStatus? currentStatus = getCurrentVpnStatusSafe();
        if (!currentStatus.HasValue || connectCommandCancelled(commandVersion))
            return;

        switch (currentStatus.Value)
        {
            case Atom.SDK.Core.Enumerations.VPNStatus.Connected:
            case Atom.SDK.Core.Enumerations.VPNStatus.Connecting:
                _disconnectingForReconnect = true;
                forceDisconnectVPN(false);
                await Task.Delay(2500);
                _disconnectingForReconnect = false;
                break;

            case Atom.SDK.Core.Enumerations.VPNStatus.Disconnecting:
                _disconnectingForReconnect = true;
                await Task.Delay(2500);
                _disconnectingForReconnect = false;
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Clears any previous cancel, marks a command active, takes the next version atomically and
    /// shows "connecting". Example: version 3 becomes 4 and 4 is returned.
    /// </summary>
    private int beginConnectCommand()
    {
        _connectCancelRequested = false;
        _connectCommandActive = true;
        int commandVersion = System.Threading.Interlocked.Increment(ref _connectCommandVersion);
        updateVpnUiState("connecting");
        return commandVersion;
    }

    private bool connectCommandCancelled(int commandVersion)
    {
        // True when the user cancelled or any later begin, complete or cancel has changed the
        // version.
        return _connectCancelRequested || commandVersion != _connectCommandVersion;
    }

    /// <summary>
    /// Always records the cancel; only an active command is deactivated, has its version bumped and
    /// optionally shows "disconnected". The cancel flag stays set so late Connected or StateChanged
    /// events can be recognised as stale.
    /// </summary>
    private void cancelPendingConnectCommand(bool updateUi)
    {
        _connectCancelRequested = true;
        if (!_connectCommandActive)
            return;

        _connectCommandActive = false;
        _disconnectingForReconnect = false;
        System.Threading.Interlocked.Increment(ref _connectCommandVersion);

        if (updateUi)
            updateVpnUiState("disconnected");
    }

    /// <summary>
    /// Ends a command normally and clears the cancel flag; the version bump makes any connect still
    /// mid-flight for an older version stop at its next check.
    /// </summary>
    private void completeConnectCommand()
    {
        _connectCommandActive = false;
        _connectCancelRequested = false;
        _disconnectingForReconnect = false;
        System.Threading.Interlocked.Increment(ref _connectCommandVersion);
    }

    /// <summary>
    /// Fire-and-forget on the thread pool; exceptions are logged and swallowed, so callers never
    /// learn whether the SDK call failed.
    /// </summary>
    private void runAtomCommandAsync(string name, Action action)
    {
        Task.Run(() =>
        {
            try
            {
                debug("atom command start: " + name);
                action();
                debug("atom command done: " + name);
            }
            catch (Exception e)
            {
                debug("atom command error: " + name + "; " + e.Message);
            }
        });
    }

    /// <summary>
    /// Returns null when the SDK call throws, which also covers an uninitialized manager, since
    /// calling a member on null throws NullReferenceException.
    /// </summary>
    private VPNStatus? getCurrentVpnStatusSafe()
    {
        try
        {
            return atomManagerInstance.GetCurrentVPNStatus();
        }
        catch (Exception e)
        {
            debug("get vpn status error: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Each setting is on only when its config value is "1". ProtFallback turns on both protocol
    /// switching and failover, IceShield adds malicious and tracker blocking and syncs the page
    /// toggle, and tunnel-adapter dialing and optimization are always on.
    /// </summary>
    private void applyConnectionSettings(VPNProperties vpnProperties)
    {
        ConfigManager configManager = ((App)App.Current).ConfigManager;

        // Set protocol fallback
        if(configManager.GetValue("AppSettings", "ProtFallback") == "1")
        {
            vpnProperties.EnableProtocolSwitch = true;
            vpnProperties.UseFailover = true;
        }

        // The kill switch is also enabled separately through SetManualKillSwitchAsync after the
        // Connected event.
        vpnProperties.EnableIKS = killSwitchActive();
        if (vpnProperties.EnableIKS)
            notificationManager.ShowNotification("TelraNex", "Internet Kill-Switch Active", 2000);

        // Init split tunneling
        splitTunnelSetup();
        vpnProperties.UseSplitTunneling = useSplitTunneling;

        // Setup IceShield
        if (configManager.GetValue("AppSettings", "IceShield") == "1")
        {
            debug("Init IceShield");
            vpnProperties.AtomShieldFeatures = new List<AtomShieldFeatureType>()
            {
                AtomShieldFeatureType.BlockMalicious,
                AtomShieldFeatureType.BlockTrackers
            };
            ExecuteJavaScript("$iceShield.setEnabled();");
        }else
        {
            ExecuteJavaScript("$iceShield.setDisabled();");
        }

        // DNS Leak protection switch
        vpnProperties.EnableDNSLeakProtection = configManager.GetValue("AppSettings", "DnsLeak") == "1";

        // IPv6 Leak protection switch
        vpnProperties.EnableIPv6LeakProtection = configManager.GetValue("AppSettings", "IpLeak") == "1";

        vpnProperties.UseTunnelAdapterForOpenVPNDialing = true;

        vpnProperties.UseOptimization = true;
    }

    private bool killSwitchActive() 
    {
        return ((App)App.Current).ConfigManager.GetValue("AppSettings", "KillSwitch") == "1";
    }

    /// <summary>
    /// Resets split tunneling, then enables it only when SplitEnabled is "1" and at least one app
    /// path survives parsing. Returns null when disabled or empty, else the list. Example:
    /// "C:\a.exe; c:\A.EXE;;D:\b.exe" becomes C:\a.exe and D:\b.exe, as paths are trimmed and
    /// case-insensitive duplicates keep the first occurrence.
    /// </summary>
    public List<string> splitTunnelSetup()
    {
        useSplitTunneling = false;
        currentSplitTunnelApps = new List<string>();

        ConfigManager configManager = ((App)App.Current).ConfigManager;

        string splitEnabled = configManager.GetValue("AppSettings", "SplitEnabled");
        debug("Split tunnel status: " + splitEnabled);

        if (splitEnabled != "1")
        {
            debug("Split tunneling disabled");
            return null;
        }

        string appsString = configManager.GetValue("TunnelApps", "Apps");

        if (string.IsNullOrWhiteSpace(appsString))
        {
            debug("No apps specified for split tunnel");
            notificationManager.ShowNotification("TelraNex", "Split Tunneling enabled but no apps selected. Add apps or split tunneling will not be used.", 2000);
            return null;
        }

        currentSplitTunnelApps = appsString
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(app => app.Trim())
            .Where(app => !string.IsNullOrWhiteSpace(app))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        useSplitTunneling = currentSplitTunnelApps.Count > 0;

        debug(useSplitTunneling ? "Split tunneling enabled" : "No valid split tunnel apps");

        if (!useSplitTunneling)
            return null;

        return currentSplitTunnelApps;
    }

    private Protocol resolveProtocol(string protocol, Protocol recommendedProtocol)
    {
        if (string.IsNullOrWhiteSpace(protocol) || protocol.Equals("auto", StringComparison.OrdinalIgnoreCase))
            return recommendedProtocol;

        return new Protocol
        {
            ProtocolSlug = protocol
        };
    }
    #endregion

    #region VPN Event Handlers
    /// <summary>
    /// Bumps the state version for the watchdog. When the user cancelled, no command is active and
    /// the state looks like connecting, the connect is stale: the UI shows "disconnecting", Atom is
    /// stopped and the watchdog runs as for AtomDisconnecting. Otherwise the raw state name and its
    /// mapped UI state go to the page.
    /// </summary>
    private void AtomManagerInstance_StateChanged(object sender, StateChangedEventArgs e)
    {
        string state = e.State.ToString();
        string uiState = getUiStateFromAtomState(e.State);
        int currentStateVersion = System.Threading.Interlocked.Increment(ref _vpnStateVersion);

        debug("state changed to " + state + " => ui " + uiState);

        if (_connectCancelRequested && !_connectCommandActive && atomStateLooksLikeConnecting(e.State))
        {
            debug("stale Atom connect state received after user cancelled: " + state);
            updateWorkingState(state);
            updateVpnUiState("disconnecting");
            stopAtomAfterCancelledConnect();
            watchTransitionState(VPNState.AtomDisconnecting, currentStateVersion);
            return;
        }

        updateWorkingState(state);
        updateVpnUiState(uiState);
        watchTransitionState(e.State, currentStateVersion);
    }

    /// <summary>
    /// The connecting states of getUiStateFromAtomState plus AtomModeConnected, so a stale connect
    /// that already reached connected is also stopped.
    /// </summary>
    private bool atomStateLooksLikeConnecting(VPNState state)
    {
        switch (state)
        {
            case VPNState.Init:
            case VPNState.ConfigEdited:
            case VPNState.TransportConnecting:
            case VPNState.TransportConnectFail:
            case VPNState.TransportConnectSucceed:
            case VPNState.AuthAttempt:
            case VPNState.AuthSuccess:
            case VPNState.AuthFail:
            case VPNState.AuthReconnect:
            case VPNState.AuthWaiting:
            case VPNState.AuthVerified:
            case VPNState.AuthVpnConnectionStart:
            case VPNState.AuthVpnConnectionEstablishing:
            case VPNState.AuthDynamicChallenge:
            case VPNState.AuthDynamicChallengeFail:
            case VPNState.AuthDynamicChallengeStart:
            case VPNState.AtomModeConnect:
            case VPNState.AtomModeConnected:
            case VPNState.AtomModeConfigUpdateAvail:
            case VPNState.AtomModeOfflineMonitoring:
            case VPNState.AtomModeMTUServerStart:
            case VPNState.AtomModeMTUSizeAvailable:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Reads the status on the thread pool and acts only when Connected (disconnect) or Connecting
    /// (cancel); errors are swallowed by runAtomCommandAsync.
    /// </summary>
    private void stopAtomAfterCancelledConnect()
    {
        runAtomCommandAsync("stop after cancelled connect", () =>
        {
            VPNStatus status = atomManagerInstance.GetCurrentVPNStatus();
            debug("stop after cancelled connect status: " + status.ToString());

            switch (status)
            {
                case VPNStatus.Connected:
                    atomManagerInstance.Disconnect();
                    break;

                case VPNStatus.Connecting:
                    atomManagerInstance.Cancel();
                    break;

                default:
                    break;
            }
        });
    }

    /// <summary>
    /// Maps SDK states to the page's state strings; any state not listed becomes "disconnected".
    /// </summary>
    private string getUiStateFromAtomState(Atom.SDK.Core.Enumerations.VPNState state)
    {
        switch (state)
        {
            case VPNState.AtomModeConnected:
                return "connected";

            case VPNState.AtomModeDisconnected:
                return "disconnected";

            case VPNState.AtomLinkDown:
            case VPNState.AtomDisconnecting:
                return "disconnecting";

            case VPNState.AtomUserCancelled:
            case VPNState.ConfigError:
            case VPNState.AtomTerminated:
                return "disconnected";

            case VPNState.Init:
            case VPNState.ConfigEdited:
            case VPNState.TransportConnecting:
            case VPNState.TransportConnectFail:
            case VPNState.TransportConnectSucceed:
            case VPNState.AuthAttempt:
            case VPNState.AuthSuccess:
            case VPNState.AuthFail:
            case VPNState.AuthReconnect:
            case VPNState.AuthWaiting:
            case VPNState.AuthVerified:
            case VPNState.AuthVpnConnectionStart:
            case VPNState.AuthVpnConnectionEstablishing:
            case VPNState.AuthDynamicChallenge:
            case VPNState.AuthDynamicChallengeFail:
            case VPNState.AuthDynamicChallengeStart:
            case VPNState.AtomModeConnect:
            case VPNState.AtomModeConfigUpdateAvail:
            case VPNState.AtomModeOfflineMonitoring:
            case VPNState.AtomModeMTUServerStart:
            case VPNState.AtomModeMTUSizeAvailable:
                return "connecting";

            default:
                return "disconnected";
        }
    }

    /// <summary>
    /// Acts only on disconnecting and link-down states. After 3 seconds with no newer SDK event it
    /// sets the UI from the real status: Connected, Connecting, or "disconnected" for any other or
    /// unreadable status. Example: link-down captured version 7, a redial bumps it to 8 during the
    /// wait, and nothing changes.
    /// </summary>
    private async void watchTransitionState(VPNState atomState, int stateVersion)
    {
        if (atomState != VPNState.AtomDisconnecting && atomState != VPNState.AtomLinkDown)
            return;

        await Task.Delay(TransitionWatchdogDelayMs);

        if (stateVersion != _vpnStateVersion)
            return;

        VPNStatus? status = getCurrentVpnStatusSafe();
        debug("transition watchdog: atom state " + atomState.ToString() + "; status " + (status?.ToString() ?? "unknown"));

        if (!status.HasValue)
        {
            updateVpnUiState("disconnected");
            return;
        }

        switch (status.Value)
        {
            case VPNStatus.Connected:
                updateVpnUiState("connected");
                break;
            case VPNStatus.Connecting:
                updateVpnUiState("connecting");
                break;
            default:
                updateVpnUiState("disconnected");
                break;
        }
    }

    /// <summary>
    /// A connect arriving after the user cancelled with no active command is disconnected again.
    /// Otherwise it ends the command, shows connected, applies split-tunnel apps, updates tray
    /// items, may keep the machine awake and syncs the manual kill switch to the setting.
    /// </summary>
    private async void AtomManagerInstance_Connected(object sender, EventArgs e)
    {
        System.Threading.Interlocked.Increment(ref _vpnStateVersion);

        if (_connectCancelRequested && !_connectCommandActive)
        {
            debug("connected after cancelled pending connect, disconnecting again");
            vpnConnected = true;
            updateVpnUiState("disconnecting");
            runAtomCommandAsync("disconnect after cancelled connect", () => atomManagerInstance.Disconnect());
            return;
        }

        completeConnectCommand();
        debug("connected");
        updateVpnUiState("connected");
        vpnConnected = true;

        // Split tunnelling init
        if (useSplitTunneling && currentSplitTunnelApps.Count > 0)
        {
            notificationManager.ShowNotification("TelraNex", "Split Tunneling VPN connected and enabled", 2000);
            applySplitTunnelingApps();
        } else {
            notificationManager.ShowNotification("TelraNex", "VPN Connected", 2000);
        }

        notificationManager.DisableMenuItem("Quick Connect");
        notificationManager.EnableMenuItem("Disconnect");

        // Keep the machine awake while the tunnel is up.
        if (((App)App.Current).ConfigManager.GetValue("AppSettings", "PreventSleep") == "1")
        {
            _powerGuard.Enable("TelraNex: keep system awake while VPN is connected");
        }

        // Awaited last, so a kill-switch error is logged without undoing the connected state.
        await SetManualKillSwitchAsync(killSwitchActive());
    }

    /// <summary>
    /// Does nothing until the SDK has loaded; enable or disable errors are logged and swallowed.
    /// </summary>
    public async Task SetManualKillSwitchAsync(bool enabled)
    {
        if (!AtomSDKLoaded || atomManagerInstance == null)
            return;

        try
        {
            if (enabled)
            {
                await atomManagerInstance.EnableIKS();
                debug("Manual IKS enabled");
            }
            else
            {
                await atomManagerInstance.DisableIKS();
                debug("Manual IKS disabled");
            }
        }
        catch (Exception e)
        {
            debug("Manual IKS error: " + e.Message);
        }
    }

    /// <summary>
    /// Applies one app per call so a bad path fails alone and the rest are still added.
    /// </summary>
    private void applySplitTunnelingApps()
    {
        foreach (string appPath in currentSplitTunnelApps)
        {
            try
            {
                debug("Adding split tunnel app: " + appPath);
                atomManagerInstance.ApplySplitTunneling(new[]
                {
                    new SplitApplication
                    {
                        CompleteExePath = appPath
                    }
                });
            }
            catch (Exception e)
            {
                debug("Split tunnel app error: " + appPath + "; " + e.Message);
            }
        }
    }

    /// <summary>
    /// When the disconnect was caused by prepareForNewConnection for a live, uncancelled command,
    /// the UI stays "connecting" and the command stays active. Otherwise the command ends, the UI
    /// and tray show disconnected, the notification is skipped for a user-cancelled disconnect, and
    /// the wake request is released.
    /// </summary>
    private void AtomManagerInstance_Disconnected(object sender, DisconnectedEventArgs e)
    {
        System.Threading.Interlocked.Increment(ref _vpnStateVersion);
        bool cancelled = e.Cancelled;
        string msg = e.Exception?.ErrorMessage ?? "";
        string countryName = e.ConnectionDetails?.Country ?? "";
        bool disconnectingForReconnect = _disconnectingForReconnect && _connectCommandActive && !_connectCancelRequested;

        debug(
            "disconnected: msg: (" + msg + "); country: " + countryName +
            "; manual: " + cancelled +
            "; preparing_next_connect: " + disconnectingForReconnect
        );

        vpnConnected = false;

        if (disconnectingForReconnect)
        {
            updateVpnUiState("connecting");
            return;
        }

        completeConnectCommand();

        updateVpnUiState("disconnected");

        if (cancelled == false)
        {
            notificationManager.ShowNotification("TelraNex", "VPN Disconnected", 2000);
        }
        
        notificationManager.EnableMenuItem("Quick Connect");
        notificationManager.DisableMenuItem("Disconnect");

        // Release the wake request so the host PC can sleep normally again.
        _powerGuard.Disable();
    }

    /// <summary>
    /// Ends the connect command; an empty SDK message falls back to "Connection error".
    /// </summary>
    private void AtomManagerInstance_DialError(object sender, DialErrorEventArgs e)
    {
        System.Threading.Interlocked.Increment(ref _vpnStateVersion);
        completeConnectCommand();
        string message = string.IsNullOrWhiteSpace(e.Message) ? "Connection error" : e.Message;
        debug("dial error: " + message);
        notificationManager.ShowNotification("TelraNex", "Error connecting to VPN", 2000);
        showVpnError(message);
        updateVpnUiState("disconnected");
    }

    /// <summary>
    /// The SDK's own auto-redial; only the UI returns to "connecting" and the command flags are not
    /// touched.
    /// </summary>
    private void AtomManagerInstance_Redialing(object sender, Atom.SDK.Core.ErrorEventArgs e)
    {
        System.Threading.Interlocked.Increment(ref _vpnStateVersion);
        string errorCode = e?.Exception?.ErrorCode.ToString() ?? "";
        string msg = e?.Exception?.ErrorMessage ?? "";

        debug("redialing: " + errorCode + ": " + msg);
        notificationManager.ShowNotification("TelraNex", "Attempting to reconnect", 2000);
        updateVpnUiState("connecting");
    }

    /// <summary>
    /// Builds the connected-server JSON for the page. Backend connections replace the SDK's country
    /// code, country name and city with the stored backend values; protocol falls back to "Auto",
    /// and server stringification has its own try so a failure there only leaves it empty.
    /// </summary>
    private void AtomManagerInstance_ConnectedLocation(object sender, ConnectedLocationEventArgs e)
    {
        try
        {
            if (atomManagerInstance == null)
            {
                debug("Connected location skipped: atomManagerInstance null");
                return;
            }

            var connectedLocation = atomManagerInstance.GetConnectedLocation();

            if (connectedLocation == null)
            {
                debug("Connected location is null");
                return;
            }

            string protocol = atomManagerInstance.VPNProperties?.Protocol?.ProtocolSlug ?? "Auto";

            string server = "";
            try
            {
                server = connectedLocation.Server?.ToString() ?? "";
            }
            catch (Exception serverEx)
            {
                debug("Connected location server stringify error: " + serverEx.Message);
            }

            string ip = connectedLocation.Ip ?? "";
            // The conditional binds looser than ??, so the empty-string fallback applies only to
            // the SDK branch.
            string isoCode = _telraNexConnection ? _telraNexConnection_ISOCode : connectedLocation.Country?.ISOCode ?? "";
            string countryName = _telraNexConnection ? _telraNexConnection_Name : connectedLocation.Country?.Name ?? "";
            string cityName = _telraNexConnection ? _telraNexConnection_City : connectedLocation.City?.Name ?? "";

            var connectedServer = new
            {
                ip = ip,
                protocol = protocol,
                country_code = isoCode,
                country_name = countryName,
                name = cityName,
                server = server
            };

            string json = JsonConvert.SerializeObject(connectedServer);

            debug("Connected server: " + json);

            ExecuteJavaScript("$vpn.setConnectedServer(" + json + ");");
        }
        catch (Exception ex)
        {
            debug("Connected location exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Ignored after a user disconnect request or when not connected; otherwise shows
    /// "reconnecting" and calls ReConnect on the thread pool.
    /// </summary>
    private void AtomManagerInstance_OnUnableToAccessInternet(object sender, UnableToAccessInternetEventArgs e)
    {
        if (_connectCancelRequested || !vpnConnected)
        {
            debug("Internet-loss reconnect ignored: VPN disconnect requested or completed");
            return;
        }

        string msg = e?.Exception?.ErrorMessage ?? "";
        debug("Internet unavailable, automatically reconnecting: " + msg);
        updateVpnUiState("reconnecting");
        notificationManager.ShowNotification("TelraNex", "Connection lost. Attempting to reconnect...", 2000);
        runAtomCommandAsync("reconnect after internet loss", () => atomManagerInstance.ReConnect());
    }

    private void IceShieldCount(object sender, AtomShieldDataEventArgs e)
    {
        debug("Tracker block update: " + e.AtomShieldData.BlockerCount.ToString());
        // The blocked count is sent to the page as a numeric literal.
        ExecuteJavaScript("$vpn.iceShield.threatsBlocked(" + e.AtomShieldData.BlockerCount.ToString() + ");");
    }

    // Bandwidth source: the SDK's own cumulative byte counters (downstream/upstream).
    private void Bandwidth(object sender, PacketsTransmittedEventArgs e)
    {
        // Counters are cumulative; negatives are clamped to zero. Example: the first event
        // 1000/200 sets the baseline and graphs zero deltas; the next 1500/260 graphs 500/60 and
        // adds 560 to the pending total. A counter that drops gives a zero delta and becomes the
        // new baseline.
        long downloaded = Math.Max(0, e.BytesReceived);
        long uploaded = Math.Max(0, e.BytesSent);

        // First event after connect: establish the counter baseline.
        if (!bandwidthStarted)
        {
            previousDownloaded = downloaded;
            previousUploaded = uploaded;
            bandwidthStarted = true;
            UpdateGraph(0, 0, downloaded, uploaded);
            return;
        }

        // Per-event delta for each direction.
        long downloadedDelta = Math.Max(0, downloaded - previousDownloaded);
        long uploadedDelta = Math.Max(0, uploaded - previousUploaded);
        previousDownloaded = downloaded;
        previousUploaded = uploaded;

        UpdateGraph(downloadedDelta, uploadedDelta, downloaded, uploaded);

        // Bandwidth quota accounting. Report both directions as one total.
        // Failures stay local and retry on a later event.
        long transferredTotal = downloadedDelta + uploadedDelta;
        if (transferredTotal > 0)
        {
            lock (_bandwidthReportLock)
            {
                _pendingBandwidthBytes += transferredTotal;
            }
        }

        // Non-forced, so a send happens only once the report interval has passed since the last
        // attempt.
        TryReportBandwidthUsage(false);
    }

    /// <summary>
    /// Forces a report of bytes from the previous connection before the baseline is cleared, so the
    /// next packet event starts a fresh baseline; if a report is in flight, the flush is deferred
    /// to it.
    /// </summary>
    private void ResetPreviousBandwidth()
    {
        TryReportBandwidthUsage(true);
        previousDownloaded = 0;
        previousUploaded = 0;
        bandwidthStarted = false;
        ExecuteJavaScript("bandwidthReset(); renderBandwidthPanel();");
    }

    private void UpdateGraph(long downloadedDelta, long uploadedDelta, long downloadedTotal, long uploadedTotal)
    {
        ExecuteJavaScript(
            "bandwidthUpdate("
            + downloadedDelta + ", "
            + uploadedDelta + ", "
            + downloadedTotal + ", "
            + uploadedTotal +
            ");"
        );
    }

    /// <summary>
    /// Claims the pending bytes and marks a report in progress inside the lock, then sends outside
    /// it. Example: last attempt 10:00:00, a non-forced call at 10:00:30 returns and one at
    /// 10:01:00 sends.
    /// </summary>
    private void TryReportBandwidthUsage(bool force)
    {
        long bytesTotal;
        lock (_bandwidthReportLock)
        {
            if (_bandwidthReportInProgress)
            {
                if (force)
                    _bandwidthFlushRequested = true;
                return;
            }

            if (_pendingBandwidthBytes <= 0)
                return;
            if (_pendingBandwidthBytes < BandwidthReportMinimumBytes)
                return;

            bool intervalElapsed = DateTime.UtcNow - _lastBandwidthReportAttemptUtc >= BandwidthReportInterval;
            if (!force && !intervalElapsed)
                return;

            bytesTotal = _pendingBandwidthBytes;
            _pendingBandwidthBytes = 0;
            _bandwidthReportInProgress = true;
            _bandwidthFlushRequested = false;
            _lastBandwidthReportAttemptUtc = DateTime.UtcNow;
        }

        // Discarded on purpose; the report handles its own failures and clears the in-progress
        // flag.
        _ = ReportBandwidthUsageAsync(bytesTotal);
    }

    /// <summary>
    /// A breached flag in the response shows the bandwidth-limit modal and forces a disconnect. A
    /// failed send re-adds its bytes, but the interval still counts from that failed attempt. The
    /// finally block clears the in-progress flag and resends at once if a forced flush arrived
    /// meanwhile and bytes remain.
    /// </summary>
    private async Task ReportBandwidthUsageAsync(long bytesTotal)
    {
        try
        {
            TelraNexApi api = new TelraNexApi(null, null);
            JObject result = await api.LogBandwidthUsageAsync(bytesTotal);
            bool? breached = result["body"]?["breached"]?.Value<bool>();
            if (breached == true)
            {
                debug("Bandwidth limit breached, forcing VPN disconnect");
                ExecuteJavaScript("$upgradeModal.bandwidthLimit();");
                forceDisconnectVPN();
            }
        }
        catch
        {
            lock (_bandwidthReportLock)
                _pendingBandwidthBytes += bytesTotal;
        }
        finally
        {
            bool flushRequested;
            lock (_bandwidthReportLock)
            {
                _bandwidthReportInProgress = false;
                flushRequested = _bandwidthFlushRequested && _pendingBandwidthBytes > 0;
                _bandwidthFlushRequested = false;
            }

            if (flushRequested)
                TryReportBandwidthUsage(true);
        }
    }

    /// <summary>
    /// Returns the cached list, the in-flight load, or starts one. The inner locks wait until this
    /// outer lock is released, so even a fast failure clears the task only after it was assigned.
    /// On failure that load returns an empty list and the cleared task lets the next call retry.
    /// </summary>
    private Task<List<Atom.Core.Models.City>> getAtomCitiesCached()
    {
        lock (_atomCitiesLock)
        {
            if (_atomCities != null)
                return Task.FromResult(_atomCities);

            if (_atomCitiesTask != null)
                return _atomCitiesTask;

            _atomCitiesTask = Task.Run(() =>
            {
                try
                {
                    debug("Loading Atom cities on first location click");
                    List<Atom.Core.Models.City> cities = atomManagerInstance.GetCities()?.ToList() ?? new List<Atom.Core.Models.City>();

                    lock (_atomCitiesLock)
                    {
                        _atomCities = cities;
                    }

                    debug("Atom cities loaded: " + cities.Count);
                    return cities;
                }
                catch (Exception e)
                {
                    debug("Atom cities load error: " + e.Message);
                    lock (_atomCitiesLock)
                    {
                        _atomCitiesTask = null;
                    }
                    return new List<Atom.Core.Models.City>();
                }
            });

            return _atomCitiesTask;
        }
    }

    private async Task<Atom.Core.Models.City> getAtomCityById(int id)
    {
        List<Atom.Core.Models.City> cities = await getAtomCitiesCached();
        // Null when the id is missing or the city load failed, which connectLocation shows as
        // "Location unavailable".
        return cities.FirstOrDefault(city => city.Id == id);
    }

    private void updateWorkingState(string state)
    {
        // Sends the raw SDK state name alongside the mapped UI state.
        ExecuteJavaScript("$vpn.updateWorkingState(" + jsString(state) + ");");
    }

    /// <summary>
    /// Sends the state string as given to the page; the tray mapping is case-insensitive and any
    /// unknown string shows Disconnected.
    /// </summary>
    private void updateVpnUiState(string state)
    {
        if (string.IsNullOrWhiteSpace(state))
            return;

        ExecuteJavaScript("$vpn.updateState(" + jsString(state) + ");");

        switch (state.ToLowerInvariant())
        {
            case "connected":
                notificationManager.SetConnectionState(NotificationManager.TrayConnectionState.Connected);
                break;
            case "disconnecting":
                notificationManager.SetConnectionState(NotificationManager.TrayConnectionState.Disconnecting);
                break;
            case "reconnecting":
                notificationManager.SetConnectionState(NotificationManager.TrayConnectionState.Reconnecting);
                break;
            case "connecting":
                notificationManager.SetConnectionState(NotificationManager.TrayConnectionState.Connecting);
                break;
            default:
                notificationManager.SetConnectionState(NotificationManager.TrayConnectionState.Disconnected);
                break;
        }
    }

    private void showVpnError(string message)
    {
        ExecuteJavaScript("$vpn.showError(" + jsString(message) + ");");
    }

    private void setSplashError(string message)
    {
        // The message is encoded as a string literal and set as the HTML of the splash error
        // element.
        ExecuteJavaScript("$dom('#splash .error').html(" + jsString(message) + ");");
    }

    private string jsString(string value)
    {
        // JSON serialization gives a quoted, escaped literal usable in script; null becomes an
        // empty string, e.g. He said "hi" becomes "He said \"hi\"".
        return JsonConvert.SerializeObject(value ?? "");
    }

    /// <summary>
    /// Bridge errors are logged and swallowed so a UI failure never interrupts VPN handling.
    /// </summary>
    private void ExecuteJavaScript(string script)
    {
        try
        {
            uiBridge.ExecuteJavaScript(script);
        }
        catch (Exception ex)
        {
            debug("JS bridge error: " + ex.Message);
        }
    }
    #endregion
    #region Misc
    public static void debug(string line)
    {
        return;
    }

    /// <summary>
    /// The first failure wins under the lock; setting _startupFailed also makes a late
    /// AtomInitialized and the timer tick stop. The script checks window.IceSplash first, so it
    /// does nothing if the splash script is not loaded.
    /// </summary>
    private void failStartup(string userMessage, string debugMessage = null, Exception ex = null)
    {
        lock (_startupLock)
        {
            if (_startupFailed)
            {
                debug("startup failure ignored because one is already shown: " + userMessage);
                return;
            }

            _startupFailed = true;
        }

        stopSdkLoadTimer();

        string logMessage = debugMessage ?? userMessage;
        if (ex != null)
            debug("STARTUP FAILED: " + logMessage + "; " + ex.Message);
        else
            debug("STARTUP FAILED: " + logMessage);

        // Done via javascript bridge
        ExecuteJavaScript("window.IceSplash && IceSplash.error(" + jsString(userMessage) + ");");
    }
    #endregion
}
