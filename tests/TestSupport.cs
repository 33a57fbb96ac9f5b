using System;
using System.Diagnostics;
using System.IO;

namespace Atom.Tests
{
    /// <summary>Runs a built program of the solution under Mono, as the README starts it.</summary>
    internal static class Run
    {
        internal static Process Start(Type entryType, string workingDirectory = null, Action<ProcessStartInfo> setup = null)
        {
            var info = new ProcessStartInfo("mono", "\"" + entryType.Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory ?? Path.GetDirectoryName(entryType.Assembly.Location),
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            setup?.Invoke(info);
            return Process.Start(info);
        }
    }
}
