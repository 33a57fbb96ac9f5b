/*
 * Installs or reinstalls a Windows service package from folders next to the working directory, as
 * a fixed sequence of steps run from Main. It removes leftover shortcuts when an OpenVPN service
 * is present, stops and deletes any existing Atom service, runs chmod.exe, copies the Utility,
 * OpenVPN and Service folders to their targets, and creates the log and asset folders with Modify
 * rights for the built-in Users group. It then runs the TAP driver uninstall and install scripts
 * and a finisher script. Most steps sit in their own try block, so a failure is logged to the
 * console and the next step still runs.
 */
using System;
using System.IO;
using System.Diagnostics;
using Atom.SDK.Core;
using Atom.SDK.Core.Helpers;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ServiceInstaller
{
    internal partial class ServiceInstaller
    {
        /// <summary>
        /// Well-known SID for Authenticated Users, built once; the domain argument is null because
        /// a well-known SID of this type needs no domain.
        /// </summary>
        private static readonly SecurityIdentifier AuthenticatedUsersSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);

        static void Main(string[] args)
        {
            // The OpenVPN service only decides whether shortcut cleanup runs; installation
            // continues either way.
            bool isOpenVpnInstalled = ServiceHelper.IsServiceExist(Common.OPENVPN_SERVICE_NAME);

            if (isOpenVpnInstalled)
            {
                WriteLog("Installing utility.");
                RemoveDefectiveAtomIcon();
            }

            try
            {
                // The service is stopped before removal so the copy steps below can replace its
                // files.
                bool atomServiceExist = ServiceHelper.IsServiceExist(Common.AtomServiceName);

                // Service exist try to stop and remove service.
                if (atomServiceExist)
                {
                    // Try stop service if running.
                    ServiceHelper.StopService(Common.AtomServiceName);

                    // Remove existing atom service
                    ServiceHelper.RemoveService(Common.AtomServiceName);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error while removing service exception: " + ex.Message);
            }

            // Runs before any copy, and waits for chmod.exe to exit, so its changes are in place
            // when files are written.
            Chmod();

            try
            {
                WriteLog("Copying utility files.");

                // Sources are resolved against the current working directory, not the executable's
                // folder, so the installer must be started from the package folder or these copies
                // fail and are only logged.
                CopyAll(new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "Utility")), new DirectoryInfo(Common.UtilityFolderPath), true);
            }
            catch (Exception ex)
            {
                WriteLog("Error copying utility files exception: " + ex.Message);
            }

            try
            {
                // Copying OpenVPN files
                WriteLog("Copying OpenVPN files.");

                CopyAll(new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "OpenVPN")), new DirectoryInfo(Common.OvpnFolderPath), true);
            }
            catch (Exception ex)
            {
                WriteLog("Error copying OpenVPN files exception: " + ex.Message);
            }

            try
            {
                // Copy Service files
                WriteLog("Copying service files.");

                CopyAll(new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "Service")), new DirectoryInfo(Common.AtomServiceFolderPath), true);
            }
            catch (Exception ex)
            {
                WriteLog("Error copying service files exception: " + ex.Message);
            }

            try
            {
                WriteLog("Cleaning logs directory" + Common.LOG_DIR);

                Directory.CreateDirectory(Common.LOG_DIR);
                // Creating a folder that already exists does nothing, so this step only adds the
                // Users rule to an existing folder; the account name argument is passed through
                // but the SID decides who gets access.
                SetDirectoryAccess(Common.LOG_DIR, "Users", new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), true);
            }
            catch (Exception ex)
            {
                WriteLog("Error cleaning logs directory exception: " + ex.Message);
            }

            try
            {
                WriteLog("Validating ASSET directory existance -> " + Common.ASSET_DIR);

                Directory.CreateDirectory(Common.ASSET_DIR);
                WriteLog("ASSET directory already exist. -> " + Common.ASSET_DIR);

                SetDirectoryAccess(Common.ASSET_DIR, "Users", new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), true);
            }
            catch (Exception ex)
            {
                WriteLog("Error validating ASSETS directory existance exception: " + ex.Message);
            }

            WriteLog("Setup has been finished.");

            // The old TAP driver is removed before the new one is installed; both calls pass 0 as
            // their last argument.
            ExecuteTapDriverBatFile("tap-windows.uninstall.bat", true, 0);
            WriteLog("TAP driver cleanend");

            ExecuteTapDriverBatFile("tap-windows.install.bat", false, 0);
            WriteLog("TAP driver installed.");

            CompleteSetup(0);

            try
            {
                WriteLog("Executing finishing process.");

                string finisherPath = GetFinisherPath();
                WriteLog(finisherPath);

                // If the finisher path is blank, Main returns early and only the log line records
                // it.
                if (Extensions.IsNullOrEmptyOrWhitespace(finisherPath))
                {
                    WriteLog("Finishing process path not found.");
                    return;
                }

                // The finisher runs with the executable's own folder as its working folder, the
                // same folder GetFinisherPath looks in.
                HelperMethods.ExecuteBatFile(finisherPath, new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent.FullName);
                WriteLog("Finishing process executed.");
            }
            catch (Exception ex)
            {
                WriteLog("Error executing finishing process exception: " + ex.Message);
            }
        }

        #region Helper method
        internal static void WriteLog(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Adds one Modify rule for the given SID to the directory's existing ACL, leaving other
        /// rules in place. ContainerInherit and ObjectInherit with NoPropagateInherit make the rule
        /// apply to the folder and its direct files and subfolders, but not to deeper levels. The
        /// method returns true whenever it finishes; a missing folder or denied ACL change throws
        /// to the caller.
        /// </summary>
        public static bool SetDirectoryAccess(string directoryPath, string account, SecurityIdentifier securityIdentifier, bool allow)
        {
            // Create a new DirectoryInfo object.
            DirectoryInfo dInfo = new DirectoryInfo(directoryPath);

            // Get a DirectorySecurity object that represents the 
            // current security settings.
            DirectorySecurity dSecurity = dInfo.GetAccessControl();

            // Add the FileSystemAccessRule to the security settings. 
            dSecurity.AddAccessRule(new FileSystemAccessRule(securityIdentifier, FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, allow ? AccessControlType.Allow : AccessControlType.Deny));

            // Set the new access settings.
            dInfo.SetAccessControl(dSecurity);

            return true;
        }

        /// <summary>
        /// Copies a directory tree depth first: files of the current folder first, then each
        /// subfolder by recursion. For example, Utility\a.dll and Utility\x\b.dll end up as
        /// target\a.dll and target\x\b.dll. Target folders are created as needed, and an empty
        /// source still produces an empty target folder.
        /// </summary>
        private static void CopyAll(DirectoryInfo source, DirectoryInfo target, bool overwrite = false)
        {
            overwrite = true;

            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                bool fileExist = false;

                // Existence is checked before the copy so the log can say whether the file was
                // replaced or newly copied.
                if (File.Exists(Path.Combine(target.FullName, fi.Name)))
                {
                    fileExist = true;
                }

                fi.CopyTo(Path.Combine(target.FullName, fi.Name), overwrite);

                WriteLog(string.Format(@"{0} {1} Target: {2}. Copied {3}\{4}", overwrite && fileExist ? "Replacing file" : "Copying file", fi.Name, target.FullName, source.FullName, fi.Name));
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                // Subdirectories are copied with the default argument, which the start of this
                // method turns back into overwrite anyway.
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        private static string GetFinisherPath()
        {
            // Looks next to the running executable, so the result is a full path even when the
            // finisher file is absent.
            return Path.Combine(new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent.FullName, Common.HOST_FINISHER_CS_FILE_NAME);
        }

        /// <summary>
        /// Deletes matching .lnk shortcuts from the desktop and start menu folders when those
        /// folders exist. Any exception ends the whole method, so a failure in the desktop pass
        /// also skips the start-menu pass.
        /// </summary>
        static void RemoveDefectiveAtomIcon()
        {
            try
            {
                if (Directory.Exists(Common.ACTUAL_DESKTOP_ICON_PATH))
                {
                    WriteLog("REMOVING ICON FROM DESKTOP");
                    var files = Directory.GetFiles(Common.ACTUAL_DESKTOP_ICON_PATH, "*.lnk");

                    foreach (var file in files)
                    {
                        // The tests run on the full path that GetFiles returns, so folder names
                        // count as well as the file name, and Contains compares case-sensitively.
                        if ((file.Contains("Atom") && file.Contains(".lnk") && file.Contains("Desktop")))
                        {
                            WriteLog("FILE NAME: " + file);
                            System.IO.File.Delete(file);
                        }

                        // A file matching both tests is deleted twice; File.Delete does not throw
                        // when the file is already gone, so the second call has no effect.
                        if (file.Contains("Atom") && file.Contains("Client") && file.Contains("Panel"))
                        {
                            WriteLog("FILE NAME: " + file);
                            System.IO.File.Delete(file);
                        }
                    }
                }

                if (Directory.Exists(Common.ACTUAL_START_MENU_ICON_PATH))
                {
                    WriteLog("REMOVING ICON FROM START MENU");
                    var files = Directory.GetFiles(Common.ACTUAL_START_MENU_ICON_PATH, "*.lnk");

                    foreach (var file in files)
                    {
                        if ((file.Contains("Atom") && file.Contains(".lnk") && file.Contains("Desktop")))
                        {
                            WriteLog("FILE NAME: " + file);
                            System.IO.File.Delete(file);
                        }

                        if (file.Contains("Atom") && file.Contains("Client") && file.Contains("Panel"))
                        {
                            WriteLog("FILE NAME: " + file);
                            System.IO.File.Delete(file);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLog("Error removing defective Icons: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts chmod.exe from the working directory and blocks until it exits. Its exit code is
        /// not checked, and a missing executable only produces a logged error.
        /// </summary>
        static void Chmod()
        {
            try
            {
                WriteLog("Tunning permission");

                string exePath = Path.Combine(Environment.CurrentDirectory, "chmod.exe");
                Process.Start(exePath).WaitForExit();
            }
            catch (Exception ex)
            {
                WriteLog("Error tunning permission exception: " + ex.Message);
            }
        }

        #endregion

    }
}
