/*
 * Checks the server's Windows version info and, when the advertised version is newer, offers to
 * download and run the installer. The automatic check runs only if the AutoUpdate setting is
 * present and not "0". The manual check shows a message box for every failure and for an
 * up-to-date result, while the automatic one only logs. The download streams into a fixed temp
 * file under a cancellable progress window. The file runs only if WinVerifyTrust accepts its
 * signature and its signer subject matches this program's; otherwise it is deleted. Log lines go
 * to Trace and to the native debug output.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace TelraNex
{
    public class UpdateManager
    {
        /// <summary>
        /// Each log line is also sent to an attached debugger or debug-output viewer.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern void OutputDebugString(string message);

        private readonly string currentVersion;

        public UpdateManager()
        {
            // Captured once per instance from the version hard-coded in App.
            currentVersion = App.GetCurrentVersion();
        }

        public async Task CheckForUpdatesAsync()
        {
            await CheckForUpdatesInternalAsync(manual: false);
        }

        public async Task CheckForUpdatesManualAsync()
        {
            await CheckForUpdatesInternalAsync(manual: true);
        }

        private async Task CheckForUpdatesInternalAsync(bool manual)
        {
            if (!manual)
            {
                var autoValue = ((App)Application.Current).ConfigManager.GetValue("AppSettings", "AutoUpdate");
                // A missing key counts as off, so automatic checks need an explicit value other
                // than "0", such as "1".
                if (autoValue == "0" || autoValue == null)
                    return;
            }

            Log($"Checking for updates. Manual: {manual}");
            Log($"Current version: {currentVersion}");
            Log("Update API endpoint: version/windows");

            try
            {
                var api  = new TelraNexApi(null, null);
                var body = await api.GetWindowsVersionAsync();

                string latestVersion = body.Value<string>("latest_version");
                string downloadUrl   = body.Value<string>("download_url");

                Log($"Latest version: {latestVersion ?? "NULL"}");
                Log($"Download URL: {downloadUrl ?? "NULL"}");

                // Both fields are required; with either one missing there is nothing to compare or
                // download.
                if (string.IsNullOrEmpty(latestVersion) || string.IsNullOrEmpty(downloadUrl))
                {
                    Log("Update API returned missing data.");
                    if (manual)
                        MessageBox.Show("Could not check for updates. Please try again later.", "Update Check Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Version latest  = ParseVersion(latestVersion);
                Version current = ParseVersion(currentVersion);

                if (latest == null || current == null)
                {
                    Log("Unable to compare app versions.");
                    Log($"Current version raw: {currentVersion}");
                    Log($"Latest version raw: {latestVersion}");
                    if (manual)
                        MessageBox.Show("Could not check for updates. Please try again later.", "Update Check Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Log($"Parsed current version: {current}");
                Log($"Parsed latest version: {latest}");

                if (latest.CompareTo(current) > 0)
                {
                    var result = MessageBox.Show(
                        $"A new version {latestVersion} is available.\n\nInstall now?",
                        "Update Available",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information);

                    if (result == MessageBoxResult.Yes)
                        await DownloadUpdateAsync(downloadUrl);
                }
                else if (manual)
                {
                    MessageBox.Show("No update available.", "No Update Available", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    Log("Version up to date.");
                }
            }
            catch (TelraNexApiException ex)
            {
                // The three handlers differ only in what they log. Each shows the same message on
                // a manual check and stays silent on an automatic one.
                Log("Version Update API error:");
                Log(TelraNexApi.Msg(ex.ApiError));
                if (manual)
                    MessageBox.Show("Could not check for updates. Please try again later.", "Update Check Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (HttpRequestException ex)
            {
                Log("Version Update network error:");
                Log(ex.ToString());
                if (manual)
                    MessageBox.Show("Could not check for updates. Please try again later.", "Update Check Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                Log("Version Update error:");
                Log(ex.ToString());
                if (manual)
                    MessageBox.Show("Could not check for updates. Please try again later.", "Update Check Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public async Task DownloadUpdateAsync(string updateUrl)
        {
            // The name in the temp folder is fixed, and FileMode.Create overwrites any earlier
            // download at that path.
            string tempDownloadPath    = Path.Combine(Path.GetTempPath(), "TelraNex_Update.exe");
            var    cancellationTokenSource = new CancellationTokenSource();
            bool   downloadSucceeded   = false;
            var    progressWindow      = new UpdateProgressWindow();

            // Cancelling from the progress window cancels the token used by the request and by
            // every read and write, which ends up in the OperationCanceledException handler below.
            progressWindow.UpdateCancelled += () => cancellationTokenSource.Cancel();
            progressWindow.Show();

            Log($"Downloading update from: {updateUrl}");
            Log($"Download path: {tempDownloadPath}");

            using (var httpClient = new HttpClient())
            {
                SetHeaders(httpClient);

                try
                {
                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // in 8 KB chunks instead of being buffered whole, which is what allows
                    // progress updates.
                    using (var response = await httpClient.GetAsync(updateUrl, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource.Token))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            string errorBody = await response.Content.ReadAsStringAsync();
                            Log("Download failed.");
                            Log($"Download status: {(int)response.StatusCode} {response.ReasonPhrase}");
                            // The error body is logged in chunks so a long server response is not
                            // written as one line.
                            LogLarge("Download response body:", errorBody);

                            MessageBox.Show("Could not download the update. Please try again later.", "Download Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // Without a Content-Length header this is 0, and the bar stays at 0 while
                        // the status text keeps refreshing.
                        long totalBytes = response.Content.Headers.ContentLength ?? 0;

                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                        using (var fileStream = new FileStream(tempDownloadPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            byte[] buffer     = new byte[8192];
                            long   totalRead  = 0;
                            int    bytesRead;

                            while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationTokenSource.Token)) > 0)
                            {
                                await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationTokenSource.Token);
                                totalRead += bytesRead;

                                if (totalBytes > 0)
                                {
                                    // For example, 3,145,728 of 10,485,760 bytes gives 30%.
                                    double progress = (double)totalRead / totalBytes * 100;
                                    progressWindow.UpdateProgress(progress, "Downloading update...");
                                }
                                else
                                {
                                    progressWindow.UpdateProgress(0, "Downloading update...");
                                }
                            }
                        }

                        // Set only after the file stream is disposed, so the signature check below
                        // reads a complete, closed file.
                        downloadSucceeded = true;
                    }

                    if (downloadSucceeded)
                    {
                        if (!IsSignedLikeThisProgram(tempDownloadPath))
                        {
                            Log("The downloaded installer is not validly signed by this program's publisher.");
                            File.Delete(tempDownloadPath);
                            MessageBox.Show("Could not download the update. Please try again later.", "Download Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        Log("Download completed. Starting installer.");
                        // The installer is started before shutdown; OnExit then disconnects the
                        // VPN if it is connected.
                        Process.Start(tempDownloadPath);
                        Application.Current.Shutdown();
                    }
                }
                catch (OperationCanceledException)
                {
                    Log("Update download cancelled.");
                    MessageBox.Show("Update aborted.", "Update Cancelled", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    Log("Error downloading update:");
                    Log(ex.ToString());
                    MessageBox.Show("Could not download the update. Please try again later.", "Download Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Runs on every path, including the early returns inside the try, so the
                    // window always closes and the token source is always disposed.
                    progressWindow.Close();
                    cancellationTokenSource.Dispose();
                }
            }
        }

        // The installer runs only when Windows verifies its Authenticode signature and its signer is the one of this program.
        private static bool IsSignedLikeThisProgram(string path)
        {
            // The file-info struct is copied into unmanaged memory because WinTrustData refers to
            // it by pointer. DestroyStructure in the finally frees the marshalled path string
            // before the block itself is freed.
            IntPtr file = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            Marshal.StructureToPtr(new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = path }, file, false);
            try
            {
                // Fields that are not set here stay zero, and cbStruct carries the managed size of
                // the struct.
                var data = new WinTrustData { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)), dwUIChoice = 2, dwUnionChoice = 1, pFile = file };

                // WinVerifyTrust must return 0 before the signer subjects are compared. The second
                // check compares the certificate subject strings of the download and of this
                // assembly. An unsigned file makes CreateFromSignedFile throw, which the catch
                // turns into false.
                return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), ref data) == 0
                    && X509Certificate.CreateFromSignedFile(path).Subject == X509Certificate.CreateFromSignedFile(Assembly.GetExecutingAssembly().Location).Subject;
            }
            catch (Exception ex)
            {
                Log("Signature check failed: " + ex.Message);
                return false;
            }
            finally
            {
                Marshal.DestroyStructure(file, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(file);
            }
        }

        /// <summary>
        /// LPStruct marshalling passes the GUID to the native function by pointer.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid action, ref WinTrustData data);

        /// <summary>
        /// Sequential layout with Unicode strings keeps the field order and string form that the
        /// native side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        private static void SetHeaders(HttpClient httpClient)
        {
            string userAgent = App.GetUserAgent();
            // Any existing User-Agent is removed, then the new one is added without validation so
            // it is sent exactly as App builds it.
            httpClient.DefaultRequestHeaders.Remove("User-Agent");
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/json, text/plain, */*");
            Log($"Using User-Agent: {userAgent}");
        }

        private Version ParseVersion(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            value = value.Trim();

            if (value.StartsWith("v", StringComparison.OrdinalIgnoreCase))
                value = value.Substring(1);

            value = value.Split('-', '+')[0];
            string[] parts = value.Split('.');

            if (parts.Length == 1)
                value = $"{value}.0.0.0";
            else if (parts.Length == 2)
                value = $"{value}.0.0";
            else if (parts.Length == 3)
                value = $"{value}.0";

            if (!Version.TryParse(value, out Version parsed))
                return null;

            return parsed;
        }

        private static void Log(string line)
        {
            // The prefix uses local time and tags every line with the component name.
            string formatted = $"{DateTime.Now} [UpdateManager] {line}";
            System.Diagnostics.Trace.WriteLine(formatted);
            OutputDebugString(formatted + Environment.NewLine);
        }

        private static void LogLarge(string title, string content)
        {
            Log(title);

            if (string.IsNullOrEmpty(content))
            {
                Log("[empty response]");
                return;
            }

            // Long content is split into 3000-character log lines, e.g. 7000 characters log as
            // 3000, 3000 and 1000.
            const int chunkSize = 3000;
            for (int i = 0; i < content.Length; i += chunkSize)
            {
                int length = Math.Min(chunkSize, content.Length - i);
                Log(content.Substring(i, length));
            }
        }
    }
}
