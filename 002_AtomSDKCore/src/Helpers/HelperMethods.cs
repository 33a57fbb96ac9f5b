using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace Atom.SDK.Core.Helpers
{
    internal static class HelperMethods
    {
        const double EarthRadiusInMeters = 6371000;

        internal static void ThrowIfNullOrEmpty(object obj, Exception exception)
        {
            Atom.Core.Helpers.HelperMethods.ThrowIfNullOrEmpty(obj, exception);
        }

        /// <summary>
        /// The slug as the Protocols enumeration spells it, whatever its case; an unknown slug stays as it is.
        /// </summary>
        internal static string GetProtocolName(string protocolSlug)
        {
            return Enum.GetNames(typeof(Enumerations.Protocols)).FirstOrDefault(name => string.Equals(name, protocolSlug, StringComparison.OrdinalIgnoreCase)) ?? protocolSlug;
        }

        /// <summary>
        /// The base URL that the installation wrote to HKLM\SOFTWARE\Atom, value BaseUrl; null when there is none.
        /// </summary>
        internal static string ReadUrlFromRegistry()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Atom"))
            {
                return key?.GetValue("BaseUrl") as string;
            }
        }

        internal static string GetParentApplicationName()
        {
            return Assembly.GetEntryAssembly()?.GetName().Name ?? Process.GetCurrentProcess().ProcessName;
        }

        internal static string GetOSName()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// The great-circle distance in meters between two points given in degrees.
        /// </summary>
        internal static double GetCoordinatesDistance(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            double dLatitude = ToRadians(latitude2 - latitude1);
            double dLongitude = ToRadians(longitude2 - longitude1);
            double a = Math.Pow(Math.Sin(dLatitude / 2), 2) + Math.Cos(ToRadians(latitude1)) * Math.Cos(ToRadians(latitude2)) * Math.Pow(Math.Sin(dLongitude / 2), 2);
            return EarthRadiusInMeters * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>
        /// Runs a batch file through cmd.exe in the given working directory and waits for it to end.
        /// </summary>
        internal static void ExecuteBatFile(string batFilePath, string workingDirectory)
        {
            var startInfo = new ProcessStartInfo("cmd.exe", "/c \"" + batFilePath + "\"")
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }
    }
}
