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
            // The test host may shadow-copy an assembly alone; the build output holds it with its dependencies.
            var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(entryType.Assembly.Location));
            var info = new ProcessStartInfo("mono", "\"" + program + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory ?? AppDomain.CurrentDomain.BaseDirectory,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            setup?.Invoke(info);
            return Process.Start(info);
        }
    }
}
