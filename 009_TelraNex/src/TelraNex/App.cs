/*
 * Hosts the WPF application object. The constructor builds the config, notification, UI bridge and
 * VPN managers. Startup allows a single running instance through a named mutex. It then opens the
 * main window when both stored tokens are non-empty, or the login window otherwise. LoginSuccess
 * stores new tokens and swaps the login window for the main window. Unlinking resets the config
 * and relaunches through a helper process that waits for this one to end. The exit paths set
 * IsExiting, then turn off the manual kill switch or disconnect the VPN, and OnExit releases the
 * mutex only if this instance created it.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Drawing;

namespace TelraNex
{
    public partial class App : Application
    {
        public MainWindow mainWindow;
        private LoginWindow loginWindow;
        public NotificationManager notificationManager;
        private UiBridge uiBridge;
        public VPNManager vpnManager;
        public ConfigManager ConfigManager { get; private set; }
        /// <summary>
        /// Set to true by every exit and restart path in this class before shutdown begins.
        /// </summary>
        public bool IsExiting { get; set; }

        private static string mutexName = "TelraNexAppMutex";
        private static Mutex _mutex;
        /// <summary>
        /// True only when this process created the mutex; OnExit releases it only in that case,
        /// since releasing a mutex the thread doesn't own throws.
        /// </summary>
        private static bool _isMutexOwned;

        public App()
        {
            this.ConfigManager = new ConfigManager();
            notificationManager = new NotificationManager();
            uiBridge = UiBridge.Instance;
            vpnManager = new VPNManager();
        }

        public static string GetUserAgent()
        {
            string osVersion = Environment.OSVersion.Version.ToString();
            // With OS version 10.0.19045.0 this yields "TelraNex Desktop/2.1 (Windows
            // 10.0.19045.0)", which UpdateManager sends as its User-Agent.
            return "TelraNex Desktop/" + GetCurrentVersion() + " (Windows " + osVersion + ")";
        }

        public static string GetCurrentVersion()
        {
            return "2.1";
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // initiallyOwned true plus the out flag tells whether this call created the mutex. A
            // second launch gets false, shows the message and exits with code 0 before any window
            // or tray icon exists.
            _mutex = new Mutex(true, mutexName, out _isMutexOwned);
            if (!_isMutexOwned)
            {
                MessageBox.Show("TelraNex is already running.", "TelraNex", MessageBoxButton.OK, MessageBoxImage.Information);
                Environment.Exit(0);
            }

            base.OnStartup(e);

            string accessToken  = this.ConfigManager.GetValue("Tokens", "AccessToken");
            string refreshToken = this.ConfigManager.GetValue("Tokens", "RefreshToken");

            // Both tokens must be present to skip login. If either is missing or empty, the login
            // window opens and the tray icon waits for LoginSuccess.
            if (!string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(refreshToken))
            {
                mainWindow = new MainWindow();
                mainWindow.Show();
                uiBridge.setMainWindow(mainWindow);
                notificationManager.InitializeTrayIcon();
            }
            else
            {
                loginWindow = new LoginWindow();
                loginWindow.Show();
            }

            // The task is discarded, so startup does not wait for the network; the automatic check
            // itself returns early unless AutoUpdate is set to something other than "0".
            _ = new UpdateManager().CheckForUpdatesAsync();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The notification is shown before Dispose below tears the notification manager down.
            if (vpnManager.vpnConnected)
            {
                vpnManager.forceDisconnectVPN();
                notificationManager.ShowNotification("TelraNex", "Disconnecting...", 2000);
            }

            IsExiting = true;
            notificationManager?.Dispose();

            if (_isMutexOwned)
                _mutex.ReleaseMutex();

            base.OnExit(e);
        }

        public void OpenUrlInBrowser(string url)
        {
            // UseShellExecute lets Windows open the URL with the default handler; failures are
            // shown in a message box rather than thrown.
            try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
            catch (Exception ex) { MessageBox.Show("Failed to open URL: " + ex.Message); }
        }

        public void LoginSuccess(string accessToken, string refreshToken)
        {
            // Persisting both tokens lets the next start take the main-window branch of OnStartup;
            // the rest mirrors that branch and closes the login window last.
            this.ConfigManager.SetValue("Tokens", "AccessToken", accessToken);
            this.ConfigManager.SetValue("Tokens", "RefreshToken", refreshToken);

            mainWindow = new MainWindow();
            mainWindow.Show();
            uiBridge.setMainWindow(mainWindow);
            notificationManager.InitializeTrayIcon();
            loginWindow.Close();
        }

        /// <summary>
        /// Async void, so callers can't await it. Each step catches and logs its own errors, so
        /// Shutdown is reached even if the disconnect or the helper launch fails.
        /// </summary>
        public async void RestartApplication()
        {
            IsExiting = true;

            try
            {
                if (vpnManager != null)
                {
                    await vpnManager.SetManualKillSwitchAsync(false);
                    vpnManager.forceDisconnectVPN();
                }
            }
            catch (Exception ex)
            {
                VPNManager.debug("Restart disconnect failed: " + ex.Message);
            }

            try
            {
                var current = Process.GetCurrentProcess();
                string exe = current.MainModule.FileName;
                int pid = current.Id;

                // Doubling single quotes escapes the path for PowerShell's single-quoted string,
                // e.g. C:\it's\TelraNex.exe becomes C:\it''s\TelraNex.exe.
                string safeExe = exe.Replace("'", "''");

                // The hidden helper waits for this PID to exit, pauses 750 ms, then starts the
                // same executable, so the new instance only starts after this one has released the
                // single-instance mutex.
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -Command \"Wait-Process -Id " + pid + "; Start-Sleep -Milliseconds 750; Start-Process -FilePath '" + safeExe + "'\"",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                Process.Start(psi);
            }
            catch (Exception ex)
            {
                VPNManager.debug("Restart failed: " + ex.Message);
            }

            Application.Current.Shutdown();
        }

        public void UnlinkAccount()
        {
            // The config is reset before the restart, so the relaunched process reads the reset
            // values.
            this.ConfigManager.RestoreDefaults();
            RestartApplication();
        }

        public static (Icon extractedIcon, string extractedName) GetProgramIconAndName(string exePath)
        {
            if (!File.Exists(exePath))
                throw new FileNotFoundException("Executable not found at the specified path.");

            Icon icon = Icon.ExtractAssociatedIcon(exePath);
            // ProductName from the version resource, falling back to the file name without
            // extension when it is null, e.g. C:\Tools\app.exe gives "app".
            string name = FileVersionInfo.GetVersionInfo(exePath).ProductName ?? Path.GetFileNameWithoutExtension(exePath);

            return (icon, name);
        }

        public async Task<string> PickExecutableFileAsync()
        {
            // The dialog runs through the Dispatcher, so it is created on the UI thread even when
            // this is called from a background task; a cancelled dialog yields null.
            return await Dispatcher.InvokeAsync(() =>
            {
                var dlg = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Executable Files (*.exe)|*.exe",
                    Title = "Select an Executable File"
                };

                return dlg.ShowDialog() == true ? dlg.FileName : null;
            });
        }

        public void SetStartupLaunch(bool enable)
        {
            string appName = "TelraNex";
            string appPath = Assembly.GetExecutingAssembly().Location;

            // The per-user Run key is opened for writing; the path is stored quoted so spaces in
            // it stay one argument, and deleting with throwOnMissingValue false ignores an absent
            // entry.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
            {
                if (enable)
                    key.SetValue(appName, $"\"{appPath}\"");
                else
                    key.DeleteValue(appName, false);
            }
        }

        /// <summary>
        /// Derives a per-machine id as the SHA-256 of "MachineGuid|MachineName" in 64 lowercase hex
        /// characters. A missing registry value leaves only the machine name in the hash. Any
        /// exception falls back to a random 32-character GUID, which changes on every call.
        /// </summary>
        public static string GetDeviceId()
        {
            try
            {
                string machineGuid = "";
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    machineGuid = key?.GetValue("MachineGuid")?.ToString() ?? "";

                string raw = machineGuid + "|" + Environment.MachineName;
                using (var sha = SHA256.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
            catch
            {
                return Guid.NewGuid().ToString("N");
            }
        }

        public async Task ExitApplicationAsync()
        {
            // The kill switch is turned off before Shutdown; OnExit still force-disconnects if the
            // VPN is connected.
            if (vpnManager != null)
                await vpnManager.SetManualKillSwitchAsync(false);

            IsExiting = true;
            Shutdown();
        }
    }
}
