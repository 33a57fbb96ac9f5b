/*
 * Manages the lifecycle of a Windows service: installing it from its executable, uninstalling,
 * starting and stopping it, waiting for a target state, changing its start type through advapi32
 * calls, granting rights with an external tool, and reading its existence and start mode. Apart
 * from ChangeStartMode and ExecuteCommand, each method catches its exceptions and reports through
 * return values or out parameters, or drops the failure silently. RestartService chains
 * MakeSureServiceIsStopped and then MakeSureServiceIsRunning, which both poll GetServiceStatus.
 * SetStartMode stops the service, changes its start type and starts it again. Paths and the
 * service name come from Common; the class keeps no state of its own.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.ServiceProcess;
using Atom.SDK.Core.Enumerations;

namespace Atom.SDK.Core.Helpers
{
    internal class ServiceHelper
    {
        #region Import DLL

        /// <summary>
        /// Passed to ChangeServiceConfig for service type and error control, so only the start type
        /// is actually changed.
        /// </summary>
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        private const uint SERVICE_QUERY_CONFIG = 0x00000001;
        /// <summary>
        /// ChangeServiceConfig requires a handle opened with SERVICE_CHANGE_CONFIG; ChangeStartMode
        /// requests both rights together.
        /// </summary>
        private const uint SERVICE_CHANGE_CONFIG = 0x00000002;
        /// <summary>
        /// Full manager access; if it is refused OpenSCManager returns zero, which ChangeStartMode
        /// turns into a SecurityException.
        /// </summary>
        private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;

        #region External Functions

        /// <summary>
        /// Null strings and a null dependency array tell the API to leave those settings as they
        /// are.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ChangeServiceConfig(IntPtr hService, uint nServiceType, uint nStartType,
                                                       uint nErrorControl, string lpBinaryPathName,
                                                       string lpLoadOrderGroup, IntPtr lpdwTagId,
                                                       [In] char[] lpDependencies, string lpServiceStartName,
                                                       string lpPassword, string lpDisplayName);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        /// <summary>
        /// ExactSpelling binds directly to the wide-character entry point OpenSCManagerW.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        private static extern IntPtr OpenSCManager(
            string machineName,
            string databaseName,
            uint dwAccess);

        [DllImport("advapi32.dll")]
        private static extern int CloseServiceHandle(IntPtr hSCObject);

        #endregion

        #endregion

        /// <summary>
        /// Runs the installer classes inside the service executable, first Install and then Commit,
        /// returning true with an empty error, or false with the exception message if either step
        /// throws.
        /// </summary>
        internal static bool InstallService(string serviceExePath, out string serviceInstallationError)
        {
            try
            {
                string[] cmdline = {string.Format("/LogFile={0}", Path.Combine(Common.LOG_DIR, "AtomServiceInstallationLog.txt"))};
                // UseNewContext makes the installer build a fresh context from cmdline, so its log
                // goes to the file under LOG_DIR.
                var ai = new AssemblyInstaller(serviceExePath, cmdline) {UseNewContext = true};
                ai.Install(null);
                ai.Commit(null);
                serviceInstallationError = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                serviceInstallationError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Uninstalls by name; every failure, including a missing service, is swallowed, so callers
        /// that need certainty must check IsServiceExist afterwards.
        /// </summary>
        internal static void RemoveService(string serviceName)
        {
            try
            {
                var si = new ServiceInstaller();
                // The installer writes its progress to Context, so a context pointing at the
                // shared log file is set before Uninstall.
                var context = new InstallContext(Path.Combine(Common.LOG_DIR, "AtomServiceInstallationLog.txt"), null);
                si.Context = context;
                si.ServiceName = serviceName;
                si.Uninstall(null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only sends the stop request and returns at once; MakeSureServiceIsStopped is the variant
        /// that waits for the Stopped state.
        /// </summary>
        internal static void StopService(string serviceName)
        {
            try
            {
                var svc = new ServiceController(serviceName);
                // Skipping an already stopped service avoids the exception Stop raises in that
                // state.
                if (svc.Status != ServiceControllerStatus.Stopped)
                {
                    svc.Stop();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs subinacl.exe from the application directory, elevated and hidden, and blocks until
        /// it exits; a missing tool or a declined elevation prompt is ignored.
        /// </summary>
        internal static void AssignRightsToService(string serviceName, bool toUserOnly = false)
        {
            try
            {
                if (toUserOnly)
                {
                    string currentUser = Environment.UserName;
                }
                string exePath = Path.Combine(Common.AppDirectory, "subinacl.exe");
                string exeCurrDir = Common.AppDirectory;
                var exeProcess = new Process
                {
                    StartInfo =
                    {
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = exePath
                    }
                };

                // Cannot grant rights to current uer because we will in service context when we try to uninstall from registery that can be done only from admin context
                // So we grant to everyone so both system and user can uninstall the service
                string arguments = "/service " + serviceName + " /GRANT=everyone=TO";

                exeProcess.StartInfo.Arguments = arguments;
                // The runas verb is honoured only with UseShellExecute true, which also requires
                // all redirections to stay off.
                exeProcess.StartInfo.Verb = "runas";
                exeProcess.StartInfo.WorkingDirectory = exeCurrDir;
                exeProcess.StartInfo.UseShellExecute = true;
                exeProcess.StartInfo.RedirectStandardOutput = false;
                exeProcess.StartInfo.RedirectStandardInput = false;
                exeProcess.StartInfo.RedirectStandardError = false;
                exeProcess.EnableRaisingEvents = false;
                exeProcess.Start();
                // Waiting ensures the rights are in place before the caller goes on to use the
                // service.
                exeProcess.WaitForExit();
                exeProcess.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends a start request without waiting for Running; the message is empty on success or
        /// holds the exception text.
        /// </summary>
        internal static void StartService(string serviceName, out string serviceErrorMessage)
        {
            try
            {
                var svc = new ServiceController(serviceName);
                if (svc.Status != ServiceControllerStatus.Running)
                {
                    svc.Start();
                }
                serviceErrorMessage = string.Empty;
            }
            catch (Exception ex)
            {
                serviceErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Stops with the given timeout, then starts with the fixed five-second limit of
        /// MakeSureServiceIsRunning; the start is skipped if stopping failed, and neither result
        /// reaches the caller.
        /// </summary>
        internal static void RestartService(string serviceName, int timeoutInMilliseconds = 500)
        {
            string errorMessage = string.Empty;
            bool isError;
            MakeSureServiceIsStopped(serviceName, timeoutInMilliseconds, out isError);
            // If there is an error stoping the service we don't need to start it
            if (!isError)
            {
                MakeSureServiceIsRunning(serviceName, out isError, out errorMessage);
            }
        }

        /// <summary>
        /// Any failure, such as an unknown service name, yields Stopped, so a caller tells a real
        /// Stopped from an error only by a non-empty message.
        /// </summary>
        internal static ServiceControllerStatus GetServiceStatus(string serviceName, out string serviceErrorMessage)
        {
            try
            {
                using (var svc = new ServiceController(serviceName))
                {
                    serviceErrorMessage = string.Empty;
                    return svc.Status;
                }
            }
            catch (Exception ex)
            {
                serviceErrorMessage = ex.Message;
                return ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// StartService runs only if ChangeStartMode returned without throwing; the stop request is
        /// not awaited before the configuration change. A SecurityException comes from
        /// ChangeStartMode when the service manager cannot be opened and sets isPermissionDenied;
        /// other failures only fill errorMessage.
        /// </summary>
        internal static void SetStartMode(string serviceName, ServiceStartMode serviceStartMode,
                                          out bool isPermissionDenied, out string errorMessage)
        {
            isPermissionDenied = false;
            errorMessage = null;
            try
            {
                var svc = new ServiceController(serviceName);
                if (svc != null)
                {
                    StopService(serviceName);
                    ChangeStartMode(svc, serviceStartMode);
                    StartService(serviceName, out errorMessage);
                }
            }
            catch (SecurityException ex)
            {
                isPermissionDenied = true;
                errorMessage = ex?.Message;
            }
            catch (Exception ex)
            {
                errorMessage = ex?.Message;
            }
        }

        /// <summary>
        /// Like SetStartMode but leaves the service stopped after changing the start type, and
        /// swallows every error.
        /// </summary>
        internal static void ChangeServiceStatus(string serviceName, ServiceStartMode serviceStartMode)
        {
            try
            {
                StopService(serviceName);
                var svc = new ServiceController(serviceName);
                if (svc != null)
                {
                    ChangeStartMode(svc, serviceStartMode);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts the service if needed, then re-reads its status in a loop with no pause until it
        /// is Running or more than five seconds have passed; isError is set only on timeout or
        /// exception.
        /// </summary>
        internal static void MakeSureServiceIsRunning(string serviceName, out bool isError, out string serviceErrorMessage)
        {
            try
            {
                isError = false;
                var start = DateTime.Now;
                string errorMessage = string.Empty;
                if (GetServiceStatus(serviceName, out serviceErrorMessage) !=
                    ServiceControllerStatus.Running)
                {
                    StartService(serviceName, out serviceErrorMessage);
                    // Kept because each later GetServiceStatus call overwrites
                    // serviceErrorMessage, usually with an empty string.
                    errorMessage = serviceErrorMessage;
                    while (GetServiceStatus(serviceName, out serviceErrorMessage) !=
                           ServiceControllerStatus.Running)
                    {
                        ServiceControllerStatus status = GetServiceStatus(serviceName, out serviceErrorMessage);
                        var totalSeconds = (DateTime.Now - start).TotalSeconds;
                        if ((status == ServiceControllerStatus.Running) || (totalSeconds > 5))
                        {
                            // Example: started at t=0 and still StartPending at 5.2 s, isError
                            // becomes true and the start error, if any, replaces the last status
                            // message.
                            if (totalSeconds > 5)
                            {
                                isError = true;
                                if (errorMessage.IsNotNullOrEmptyOrWhitespace())
                                {
                                    serviceErrorMessage = errorMessage;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                serviceErrorMessage = ex.Message;
                isError = true;
            }
        }

        /// <summary>
        /// Same polling scheme as MakeSureServiceIsRunning but with a caller-supplied millisecond
        /// timeout and no error text; a failed status read counts as Stopped and ends the wait.
        /// </summary>
        internal static void MakeSureServiceIsStopped(string serviceName, int timeOutInMilliseconds, out bool isError)
        {
            try
            {
                isError = false;
                var start = DateTime.Now;
                string errorMessage = string.Empty;
                if (GetServiceStatus(serviceName, out errorMessage) !=
                    ServiceControllerStatus.Stopped)
                {
                    StopService(serviceName);
                    while (GetServiceStatus(serviceName, out errorMessage) !=
                           ServiceControllerStatus.Stopped)
                    {
                        ServiceControllerStatus status = GetServiceStatus(serviceName, out errorMessage);
                        var totalMilliseconds = (DateTime.Now - start).TotalMilliseconds;
                        // Example: with the default 500 ms from RestartService, a service still
                        // StopPending at 510 ms sets isError and leaves the loop.
                        if ((status != ServiceControllerStatus.Stopped) && (totalMilliseconds > timeOutInMilliseconds))
                        {
                            isError = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                isError = true;
            }
        }

        /// <summary>
        /// Only the service name is taken from svc; the enum value is cast straight to the Win32
        /// start type, which ServiceStartMode mirrors. Each path that opened a handle closes it
        /// before returning or throwing.
        /// </summary>
        private static void ChangeStartMode(ServiceController svc, ServiceStartMode mode)
        {
            IntPtr scManagerHandle = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scManagerHandle == IntPtr.Zero)
            {
                throw new SecurityException("Permission denied. Open Service Manager Error");
            }
            else
            {
                IntPtr serviceHandle = OpenService(scManagerHandle, svc.ServiceName, SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG);
                if (serviceHandle == IntPtr.Zero)
                {
                    CloseServiceHandle(scManagerHandle);
                    throw new ExternalException("Open Service Error");
                }
                else
                {
                    bool result = ChangeServiceConfig(serviceHandle, SERVICE_NO_CHANGE, (uint) mode,
                                                      SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, null, null,
                                                      null);
                    if (result == false)
                    {
                        // The last Win32 error is captured before CloseServiceHandle runs, since
                        // that call can overwrite it.
                        var error = new Win32Exception(Marshal.GetLastWin32Error());
                        CloseServiceHandle(serviceHandle);
                        CloseServiceHandle(scManagerHandle);

                        throw new ExternalException("Could not change service start type: "
                                                    + error.Message);
                    }
                    CloseServiceHandle(serviceHandle);
                    CloseServiceHandle(scManagerHandle);
                }
            }
        }

        /// <summary>
        /// Compares names exactly and case-sensitively against the enumerated services; a failure
        /// to enumerate reads as not existing.
        /// </summary>
        internal static bool IsServiceExist(string serviceName)
        {
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                ServiceController service = services.FirstOrDefault(s => s.ServiceName == serviceName);
                return service != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads StartMode through WMI: Unknown if nothing matches or the value is blank, Disabled
        /// only when it equals the enum name, Enabled for any other mode such as Auto or Manual,
        /// Refused on a SecurityException and Error on other failures.
        /// </summary>
        internal static ServiceStartupState GetServiceStartupState(string serviceName)
        {
            ServiceStartupState serviceStartupState = ServiceStartupState.Unknown;
            try
            {
                // Backslashes and single quotes are escaped so the name stays inside the quoted
                // WQL literal; null becomes an empty name.
                string escapedServiceName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                using (var management = new ManagementObjectSearcher("SELECT * FROM Win32_Service WHERE Name='" + escapedServiceName + "'"))
                {
                    using (ManagementObjectCollection managementObjectCollection =
                        management.Get())
                    {
                        foreach (ManagementObject o in managementObjectCollection)
                        {
                            string startMode = o["StartMode"]?.ToString();
                            if (!string.IsNullOrWhiteSpace(startMode))
                            {
                                serviceStartupState = startMode == ServiceStartupState.Disabled.ToString() ? ServiceStartupState.Disabled : ServiceStartupState.Enabled;
                            }
                        }
                    }
                }
                return serviceStartupState;
            }
            catch (SecurityException)
            {
                return ServiceStartupState.Refused;
            }
            catch (Exception)
            {
                return ServiceStartupState.Error;
            }
        }

        /// <summary>
        /// Sends a custom control code to the service named by Common.AtomServiceName; unlike the
        /// other methods, any failure is rethrown to the caller.
        /// </summary>
        internal static void ExecuteCommand(int commandId)
        {
            try
            {
                var svc = new ServiceController(Common.AtomServiceName);
                svc.ExecuteCommand(commandId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
