/*
 * Runs the service installer against a fake setup folder, with ProgramFiles and ProgramData
 * pointed into a temporary root, and then checks which files were copied and what the installer
 * printed.
 */
using System;
using System.IO;
using Xunit;

namespace Atom.Tests
{
    public class ServiceInstallerTests : IDisposable
    {
        /// <summary>
        /// A new root per test instance keeps each test's copied files apart, and Dispose removes
        /// it.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        string Source => Path.Combine(root, "setup");
        string ProgramFiles => Path.Combine(root, "pf");
        string ProgramData => Path.Combine(root, "pd");

        public ServiceInstallerTests()
        {
            // Each fake file holds its own relative path as content, which is enough for a copy to
            // be checked.
            foreach (var file in new[] { "Utility/PingInfo.exe", "Utility/lang/en.txt", "OpenVPN/openvpn.exe", "Service/AtomService.exe" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Source, file)));
                File.WriteAllText(Path.Combine(Source, file), file);
            }
        }

        public void Dispose() => Directory.Delete(root, true);

        string RunInstaller()
        {
            using (var process = Run.Start(typeof(ServiceInstaller.ServiceInstaller), Source, info =>
            {
                // ProgramFiles(x86) is removed so that only the redirected ProgramFiles folder is
                // offered to the installer.
                info.EnvironmentVariables.Remove("ProgramFiles(x86)");
                info.EnvironmentVariables["ProgramFiles"] = ProgramFiles;
                info.EnvironmentVariables["ProgramData"] = ProgramData;
            }))
            {
                // Reading all output before waiting keeps the child from blocking on a full output
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }

        [Fact]
        public void Files_land_under_program_files_and_the_data_folders_exist()
        {
            string output = RunInstaller();

            Assert.Contains("Setup has been finished.", output);
            Assert.True(File.Exists(Path.Combine(ProgramFiles, "Atom", "Utility", "lang", "en.txt")));
            // The layout maps folders: OpenVPN goes to AtomService/ovpn and Service goes to
            // AtomService itself.
            Assert.True(File.Exists(Path.Combine(ProgramFiles, "Atom", "AtomService", "ovpn", "openvpn.exe")));
            Assert.True(File.Exists(Path.Combine(ProgramFiles, "Atom", "AtomService", "AtomService.exe")));
            Assert.True(Directory.Exists(Path.Combine(ProgramData, "Atom", "logs")));
            Assert.True(Directory.Exists(Path.Combine(ProgramData, "Atom", "asset")));
            // A later setup step fails in this sandbox, yet the finished message is still printed
            // and the log file is written under ProgramData.
            Assert.Contains("Error completing setup exception", output);
            Assert.True(File.Exists(Path.Combine(ProgramData, "Atom", "logs", "AtomInstallationLog.txt")));
        }

        [Fact]
        public void A_missing_folder_is_logged_and_the_others_are_still_copied()
        {
            // Deleting the OpenVPN source shows that one failed copy does not stop the others.
            Directory.Delete(Path.Combine(Source, "OpenVPN"), true);

            string output = RunInstaller();

            Assert.Contains("Error copying OpenVPN files exception", output);
            Assert.True(File.Exists(Path.Combine(ProgramFiles, "Atom", "Utility", "PingInfo.exe")));
            Assert.True(File.Exists(Path.Combine(ProgramFiles, "Atom", "AtomService", "AtomService.exe")));
            Assert.Contains("Setup has been finished.", output);
        }
    }
}
