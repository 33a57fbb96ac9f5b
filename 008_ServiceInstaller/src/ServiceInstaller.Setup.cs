/*
 * Two installer setup steps, each taking an attempt number for its log lines and catching every
 * exception so the caller carries on: running a TAP driver batch file from the folder for this
 * Windows version and bitness, and installing, granting rights to and starting the Atom service. A
 * failed service setup is also appended to the installation log file in the log directory.
 */
using System;
using System.IO;
using Atom.SDK.Core;
using Atom.SDK.Core.Helpers;

namespace ServiceInstaller
{
    internal partial class ServiceInstaller
    {
        /// <summary>
        /// Runs a TAP driver batch file from the driver folder that fits this Windows version and
        /// bitness; a failure is logged and setup continues.
        /// </summary>
        static void ExecuteTapDriverBatFile(string fileName, bool isUninstall, int attempt)
        {
            try
            {
                // A major version of 10 or more picks the Windows 10 driver folders; any earlier
                // version, such as 6.x, picks the others.
                bool isWindows10 = Environment.OSVersion.Version.Major >= 10;
                string driverFolder = Environment.Is64BitOperatingSystem
                    ? (isWindows10 ? Common.DriverFolderPathWindows10x64 : Common.DriverFolderPathWindowsx64)
                    : (isWindows10 ? Common.DriverFolderPathWindows10x86 : Common.DriverFolderPathWindowsx86);

                WriteLog(string.Format("{0} TAP driver, attempt {1}: {2}", isUninstall ? "Uninstalling" : "Installing", attempt, fileName));
                // The driver folder is also the working directory, so relative paths inside the
                // batch file resolve there.
                HelperMethods.ExecuteBatFile(Path.Combine(driverFolder, fileName), driverFolder);
            }
            catch (Exception ex)
            {
                WriteLog("Error executing TAP driver file " + fileName + " exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Installs the Atom service from its folder, grants its rights and starts it; a failure is
        /// written to the installation log.
        /// </summary>
        static void CompleteSetup(int attempt)
        {
            try
            {
                WriteLog("Installing Atom service, attempt " + attempt);

                string serviceExePath = Path.Combine(Common.AtomServiceFolderPath, Common.AtomServiceName + ".exe");
                if (!ServiceHelper.InstallService(serviceExePath, out string installationError))
                {
                    // Throwing sends the installer's message to the catch below, which logs it and
                    // records the attempt.
                    throw new InvalidOperationException(installationError);
                }

                ServiceHelper.AssignRightsToService(Common.AtomServiceName);

                // Starting is judged by the error text alone: a null or empty startError counts as
                // success.
                ServiceHelper.StartService(Common.AtomServiceName, out string startError);
                if (!string.IsNullOrEmpty(startError))
                {
                    throw new InvalidOperationException(startError);
                }

                WriteLog("Atom service installed and started.");
            }
            catch (Exception ex)
            {
                WriteLog("Error completing setup exception: " + ex.Message);
                try
                {
                    // Creating the directory first lets AppendAllText create the file; nothing
                    // changes if the folder already exists.
                    Directory.CreateDirectory(Common.LOG_DIR);
                    // {0:u} writes the local time in the sortable pattern yyyy-MM-dd HH:mm:ssZ,
                    // giving one line per failed attempt.
                    File.AppendAllText(Path.Combine(Common.LOG_DIR, Common.AtomInstallationLog), string.Format("{0:u} Attempt {1}: {2}{3}", DateTime.Now, attempt, ex.Message, Environment.NewLine));
                }
                catch (Exception logEx)
                {
                    // A failure to write the file is only passed to WriteLog.
                    WriteLog("Error writing installation log exception: " + logEx.Message);
                }
            }
        }
    }
}
