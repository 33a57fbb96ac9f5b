/*
 * Routes JSON messages posted from a WebView2 page to app actions and sends results back to the
 * page as JavaScript. OnWebMessageReceived parses the message string into a dictionary, reads its
 * "action" key and hands it to HandleAction, whose switch calls into App, ConfigManager,
 * VPNManager, LoginManager and TelraNexApi. Replies go through ExecuteJavaScript, which runs on
 * the WPF dispatcher and targets the webView of whichever window was last registered. Several
 * cases reply through the static Instance rather than the receiving object, so the window
 * registered on Instance is the one those replies reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Microsoft.Web.WebView2.Core;
using System.Windows.Interop;
using Path = System.IO.Path; // Explicitly alias System.IO.Path
using Newtonsoft.Json.Linq;

namespace TelraNex
{
    public class UiBridge
    {
        /// <summary>
        /// Typed dynamic so any window with a webView member can be registered; members are looked
        /// up at run time in ExecuteJavaScript, so a window without that member fails there rather
        /// than at compile time.
        /// </summary>
        private dynamic? currentWindow; // Store reference to current window

        // Implement singleton pattern to ensure single instance access
        private static readonly UiBridge _instance = new UiBridge();
        /// <summary>
        /// Created by the static initializer; the public constructor still allows other instances,
        /// each with its own window reference.
        /// </summary>
        public static UiBridge Instance => _instance;

        public UiBridge()
        {

        }

        // Method to set current window reference
        public void setCurrentWindow(dynamic window)
        {
            // Replaces any earlier registration; only the last window set receives scripts.
            this.currentWindow = window;
        }

        public void setMainWindow(MainWindow mainWindow)
        {
            this.currentWindow = mainWindow;
        }


        public void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Notification data
            var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(e.TryGetWebMessageAsString());

            // A message without an "action" key is ignored.
            if (data.TryGetValue("action", out var action))
            {
                // HandleAction is not awaited, so this handler returns at the first await inside
                // it; the continuation runs only when the task faults and logs the innermost
                // exception message.
                HandleAction(action.ToString(), data).ContinueWith(t => VPNManager.debug("Action " + action + " failed: " + t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
            }

        }

        /// <summary>
        /// Values come from a Newtonsoft-deserialized Dictionary&lt;string, object&gt;, so the
        /// cases read them through ToString; a missing key throws KeyNotFoundException, which
        /// faults the task and is logged by the continuation in OnWebMessageReceived.
        /// </summary>
        private async Task HandleAction(string action, Dictionary<string, object> data)
        {

            // Services are fetched from the running App on each message.
            App app = (App)Application.Current;
            ConfigManager configManager = app.ConfigManager;
            VPNManager vpnManager = app.vpnManager;

            //Now handle the action as needed
            switch (action)
            {

                case "update-app-check":
                    await new UpdateManager().CheckForUpdatesManualAsync();
                    break;
                case "open-url":
                    app.OpenUrlInBrowser(data["url"].ToString());
                    break;

                case "login":
                    LoginManager.HandleLoginAsync(data);
                    break;

                case "logout":
                case "destroy":
                    var telranex = new TelraNexApi(null, null);
                    // Logout finishes before UnlinkAccount runs.
                    await telranex.LogoutAsync();
                    app.UnlinkAccount();
                    break;

                case "settings":
                    //Send the settings json to the webview
                    ExecuteJavaScript("$settings.show(" + configManager.ExportConfigToJson(true) + ");");
                    break;



                case "settings-update":

                    // Values are stored in string form: a JSON true arrives as a bool and is
                    // stored as "True", and a JSON 1 is stored as "1".
                    configManager.SetValue(data["section"].ToString(), data["key"].ToString(), data["value"].ToString());

                    VPNManager.debug("Config update: " + data["section"].ToString() + " " + data["key"].ToString() + " " + data["value"].ToString());


                    //Special keys
                    if (data["key"].ToString() == "StartOnBoot")
                    {
                        // Only the exact string "1" enables launch on boot; "True" or "true"
                        // disable it.
                        var enableStartup = data["value"].ToString() == "1";
                        app.SetStartupLaunch(enableStartup);
                    }
                    //Send it off
                    configManager.SendToApp();

                    break;

                case "settings-tunnel-pick":
                    var filePath = await app.PickExecutableFileAsync();
                    // A picked executable joins the split-tunnel apps
                    if (filePath != null)
                    {
                        // Apps are kept as one semicolon-joined string. Trim(';') drops the
                        // separator when nothing is stored yet: an empty or null value plus ";"
                        // and the path leaves just the path. The same path picked twice is
                        // appended twice.
                        configManager.SetValue("TunnelApps", "Apps", (configManager.GetValue("TunnelApps", "Apps") + ";" + filePath).Trim(';'));

                    }
                    //Send it off
                    configManager.SendToApp();
                    // Runs even when the picker returned null, so the list re-renders either way.
                    Instance.ExecuteJavaScript("$settings.renderTunnelApps(); $settings.updateDependentRows();");
                    break;

                case "settings-tunnel-remove":
                    configManager.DeleteValue("TunnelApps", "Apps", data["exe"].ToString());
                    configManager.SendToApp();
                    Instance.ExecuteJavaScript("$settings.renderTunnelApps(); $settings.updateDependentRows();");
                    break;



                case "vpn-quick-connect":
                    // Any provider other than "telranex" takes the else branch.
                    if (data["provider"].ToString() == "telranex")
                    {
                        vpnManager.quickConnectTelraNex();
                    }
                    else // Atom
                    {
                        vpnManager.quickConnect();
                    }
                    break;

                case "vpn-connect-location":
                    if (data["provider"].ToString() == "telranex")
                    {
                        // location_id goes through ToString and Convert.ToInt32, so a JSON number
                        // or a numeric string both work; a non-numeric value throws
                        // FormatException.
                        vpnManager.connectLocationTelraNex(Convert.ToInt32(data["location_id"].ToString()), data["protocol"].ToString());
                    }
                    else // Atom
                    {
                        vpnManager.connectLocation(Convert.ToInt32(data["location_id"].ToString()), data["protocol"].ToString());
                    }
                    break;

                case "vpn-disconnect":
                    vpnManager.disconnectVPN();
                    break;

                case "vpn-disconnect-force":
                    vpnManager.forceDisconnectVPN();
                    break;


                case "main-window-loaded":
                    VPNManager.debug("*********************MAIN WINDOW LOADED SIGNAL");
                    // SDK initialization starts only once the page reports it has loaded; the call
                    // is not awaited.
                    vpnManager.InitializeSDKAsync();
                    break;



                case "fave-toggle":
                    int id = Convert.ToInt32(data["location_id"].ToString());
                    var api = new TelraNexApi(null, null);
                    await api.ToggleFavouriteCityAsync(id);
                    break;

                case "auth-google":

                    LoginManager.HandleGoogleAuthAsync();
                    break;

                case "restart-app":

                    ((App)Application.Current).RestartApplication();
                    break;

                case "promo-check":
                    // Not awaited; HandlePromoCheckAsync catches its own exceptions and replies
                    // with null.
                    HandlePromoCheckAsync();
                    break;

                default:
                    // Unknown actions are shown to the user rather than logged.
                    System.Windows.MessageBox.Show($"Unknown action: {action}");
                    break;

            }
        }

        /// <summary>
        /// Invoke blocks the caller until the delegate has run on the UI thread, but the script is
        /// started without awaiting its result, so callers can't see its outcome.
        /// </summary>
        public void ExecuteJavaScript(string script)
        {
            // Ensure the UI updates happen on the dispatcher thread
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The ?. chain yields null when no window is registered or its webView is null,
                // which leads to the message box.
                if (currentWindow?.webView?.CoreWebView2 != null) // WebView2 is initialized
                {
                    // Discard the task (won't wait for completion)
                    currentWindow.webView.CoreWebView2.ExecuteScriptAsync(script);
                }
                else
                {
                    System.Windows.MessageBox.Show("The WebView is not initialized.");
                }
            });
        }

        // Fetch active promotion from the SDK and forward to the webview.
        // Response shape: $promoModal.receive(payload) where payload is the ToJson dict for a single active promo, or null.
        private async Task HandlePromoCheckAsync()
        {
            try
            {
                var api = new TelraNexApi(null, null);
                // Promos are a free-user feature; skip paying users.
                var profile = new AuthProfile();
                // The profile must be loaded before IsFree is read.
                await profile.EnsureUserAsync();
                // Each exit path calls $promoModal.receive, passing null for paid users, inactive
                // promos or errors.
                if (!profile.IsFree)
                {
                    Instance.ExecuteJavaScript("$promoModal.receive(null);");
                    return;
                }

                // A missing or non-object body, or an active flag that is absent or false, yields
                // null; an active value that can't be read as bool throws into the catch below.
                var body = (await api.GetActivePromoAsync())["body"] as JObject;
                if (body == null || body["active"]?.Value<bool>() != true)
                {
                    Instance.ExecuteJavaScript("$promoModal.receive(null);");
                    return;
                }
                // Formatting.None renders the object on one line so it can be placed directly as
                // the JavaScript argument.
                var payloadJson = body.ToString(Formatting.None);
                Instance.ExecuteJavaScript($"$promoModal.receive({payloadJson});");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                VPNManager.debug($"Promo check failed: {ex.Message}");
                Instance.ExecuteJavaScript("$promoModal.receive(null);");
            }
        }
    }
}
