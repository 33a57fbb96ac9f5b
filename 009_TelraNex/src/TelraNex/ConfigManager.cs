/*
 * Keeps settings as a map of sections to key-value strings, loaded once from settings.json by the
 * constructor and written back whole after each change. Each get, set, reset and export holds one
 * lock. A file that is missing or cannot be read leaves the defaults in place, and they are saved
 * at once. DeleteValue treats a value as a ';'-separated list, and ExportConfigToJson feeds
 * SendToApp, which passes the settings to the page without tokens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace TelraNex
{
    /// <summary>
    /// The client's settings, by section and key, kept as JSON in the user's application-data folder.
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// Under the roaming application-data folder, for example %APPDATA%\TelraNex\settings.json;
        /// the path is fixed when the class is first used.
        /// </summary>
        private static readonly string SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelraNex", "settings.json");

        private readonly object _lock = new object();
        private Dictionary<string, Dictionary<string, string>> _settings;

        public ConfigManager()
        {
            try
            {
                _settings = File.Exists(SettingsPath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(SettingsPath))
                    : null;
            }
            catch (Exception ex)
            {
                VPNManager.debug("Settings unreadable, defaults used: " + ex.Message);
            }

            // A missing file, the JSON literal null and a parse error all leave _settings null
            // here, so the defaults are built and saved over whatever file was there.
            if (_settings == null)
                RestoreDefaults();
        }

        /// <summary>
        /// Builds fresh dictionaries on each call, so a reset never shares instances with earlier
        /// settings; flags are stored as "0" or "1" strings.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> Defaults()
        {
            return new Dictionary<string, Dictionary<string, string>>
            {
                ["Tokens"] = new Dictionary<string, string>(),
                ["AppSettings"] = new Dictionary<string, string>
                {
                    ["AutoConnect"] = "0",
                    ["AutoConnectServer"] = "Fastest",
                    ["ProtFallback"] = "1",
                    ["KillSwitch"] = "0",
                    ["SplitEnabled"] = "0",
                    ["IceShield"] = "0",
                    ["DnsLeak"] = "1",
                    ["IpLeak"] = "1",
                    ["PreventSleep"] = "0",
                    ["SystemNotifications"] = "1",
                    ["AutoUpdate"] = "1",
                    ["StartOnBoot"] = "0"
                },
                ["TunnelApps"] = new Dictionary<string, string> { ["Apps"] = "" }
            };
        }

        /// <summary>
        /// The value of a key, or null when it is not set.
        /// </summary>
        public string GetValue(string section, string key)
        {
            lock (_lock)
            {
                // Both the section and the key must exist; an unknown section gives null, while a
                // null section or key makes the dictionary throw.
                return _settings.TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : null;
            }
        }

        public void SetValue(string section, string key, string value)
        {
            lock (_lock)
            {
                // A section that does not exist yet is created on its first write.
                if (!_settings.TryGetValue(section, out var values))
                    _settings[section] = values = new Dictionary<string, string>();
                values[key] = value;
                // Saving inside the lock keeps file writes in the order of the changes; a failed
                // save is only logged and the in-memory value stays.
                Save();
            }
        }

        /// <summary>
        /// Removes one entry from a key that holds a ';'-separated list.
        /// </summary>
        public void DeleteValue(string section, string key, string value)
        {
            // Matching trims and ignores case, and empty entries are dropped: "a.exe;B.exe;;c.exe"
            // with value "b.exe" becomes "a.exe;c.exe".
            var entries = (GetValue(section, key) ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(entry => !string.Equals(entry.Trim(), value?.Trim(), StringComparison.OrdinalIgnoreCase));
            // The list is written back even when nothing matched, and a missing key is stored as
            // an empty string.
            SetValue(section, key, string.Join(";", entries));
        }

        /// <summary>
        /// Puts every setting back to its default, the sign-in tokens included.
        /// </summary>
        public void RestoreDefaults()
        {
            lock (_lock)
            {
                // Replaces the whole map, so sections added through SetValue are gone as well.
                _settings = Defaults();
                Save();
            }
        }

        /// <summary>
        /// The settings as JSON; without the Tokens section when it is for the page.
        /// </summary>
        public string ExportConfigToJson(bool withoutTokens)
        {
            lock (_lock)
            {
                // withoutTokens drops only the section whose key is exactly "Tokens", compared by
                // ordinal; otherwise every section is serialized as it is.
                return JsonConvert.SerializeObject(_settings.Where(section => !withoutTokens || section.Key != "Tokens").ToDictionary(section => section.Key, section => section.Value));
            }
        }

        /// <summary>
        /// Pushes the settings to the page.
        /// </summary>
        public void SendToApp()
        {
            // The JSON becomes the argument of a $settings.update(...) call in the page and never
            // includes the Tokens section.
            UiBridge.Instance.ExecuteJavaScript("$settings.update(" + ExportConfigToJson(true) + ");");
        }

        private void Save()
        {
            try
            {
                // Creates the TelraNex folder on the first save.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
                File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(_settings, Formatting.Indented));
            }
            catch (Exception ex)
            {
                // The error is only logged, so a failed save never reaches the caller.
                VPNManager.debug("Settings not saved: " + ex.Message);
            }
        }
    }
}
