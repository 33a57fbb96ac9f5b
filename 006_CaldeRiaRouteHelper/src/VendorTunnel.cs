/*
 * Finds a registered Windows service's directory from its registry ImagePath, then checks three
 * executables under it for existence and signature. It returns the paths that pass and adds a
 * reason for each failure to the caller's list. Signature verdicts are cached per path and reused
 * only while the file's last write time and length are unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using CaldeRia.AtomBroker;

namespace CaldeRia.RouteHelper
{
    internal static class VendorTunnel
    {
        internal const string ServiceName = "CaldeRiaService";

        private const string Signer = "GZ Systems Limited";

        /// <summary>
        /// Relative to the service directory and checked in this order, so results and rejections
        /// follow it.
        /// </summary>
        private static readonly string[] Binaries =
        {
            @"ovpn\openvpn.exe",
            @"WireGuard\Atom.SDK.WireGuard.exe",
            @"TunnelService\Atom.SDK.TunnelService.exe"
        };

        private static readonly object CacheGate = new object();

        /// <summary>
        /// Keys compare case-insensitively, so one path in different casing shares a single
        /// verdict.
        /// </summary>
        private static readonly Dictionary<string, Verdict> Cache =
            new Dictionary<string, Verdict>(StringComparer.OrdinalIgnoreCase);

        private struct Verdict
        {
            public DateTime WrittenUtc;
            public long Length;
            public bool Trusted;
        }
        #region  TRUST

        /// <summary>
        /// rejected must be non-null; it is only appended to, so the caller can pass a list that
        /// already holds messages.
        /// </summary>
        public static List<string> TrustedBinaries(List<string> rejected)
        {
            var result = new List<string>();

            string directory = ServiceDirectory();
            if (directory == null)
            {
                rejected.Add($"vendor service '{ServiceName}' is not registered");
                return result;
            }

            foreach (string relative in Binaries)
            {
                string path = Path.Combine(directory, relative);

                if (!File.Exists(path))
                {
                    rejected.Add($"{path}: not found");
                    continue;
                }

                if (!IsTrusted(path))
                {
                    rejected.Add($"{path}: not signed by {Signer}");
                    continue;
                }

                result.Add(path);
            }

            return result;
        }

        private static bool IsTrusted(string path)
        {
            var file = new FileInfo(path);

            lock (CacheGate)
            {
                Verdict known;
                // A file that was rewritten or resized misses here and is checked again, replacing
                // its old verdict.
                if (Cache.TryGetValue(path, out known) &&
                    known.WrittenUtc == file.LastWriteTimeUtc &&
                    known.Length == file.Length)
                    return known.Trusted;

                // The signature check runs while the lock is held, so concurrent callers wait
                // rather than repeat it.
                bool trusted = ImageTrust.IsSignedBy(path, Signer);

                Cache[path] = new Verdict
                {
                    WrittenUtc = file.LastWriteTimeUtc,
                    Length = file.Length,
                    Trusted = trusted
                };

                return trusted;
            }
        }
        #endregion

        #region  SERVICE

        private static string ServiceDirectory()
        {
            try
            {
                string raw;

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Services\" + ServiceName))
                {
                    // A missing key and a missing or non-string value both give null and are
                    // treated as unregistered.
                    raw = key == null ? null : key.GetValue("ImagePath") as string;
                }

                if (string.IsNullOrWhiteSpace(raw))
                    return null;
                string path = ExecutableOf(raw);

                return path == null ? null : Path.GetDirectoryName(path);
            }
            catch (Exception ex)
            {
                HelperLog.Error("Could not read the CaldeRiaService registration: " + ex.Message);
                return null;
            }
        }

        private static string ExecutableOf(string imagePath)
        {
            if (string.IsNullOrWhiteSpace(imagePath))
                return null;

            string command = Environment.ExpandEnvironmentVariables(imagePath.Trim());

            if (command.StartsWith("\"", StringComparison.Ordinal))
            {
                // For "\"C:\A B\svc.exe\" -k x" close is 15, giving C:\A B\svc.exe; an empty pair
                // of quotes (close 1) or an unclosed quote (close -1) gives null.
                int close = command.IndexOf('"', 1);
                return close <= 1 ? null : command.Substring(1, close - 1);
            }

            // Unquoted paths keep everything through the first ".exe", e.g. "C:\Svc\run.exe -a"
            // gives C:\Svc\run.exe; if none is found, or it is at index 0, the result is null.
            int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);

            return exe <= 0 ? null : command.Substring(0, exe + 4);
        }
        #endregion
    }
}
