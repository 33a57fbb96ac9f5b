/*
 * Runs the dependencies installer as a child process and checks that it prints its exit prompt,
 * quits with code 0 after one key, and does so within five seconds.
 */
using Xunit;

namespace Atom.Tests
{
    public class DependenciesInstallerTests
    {
        [Fact]
        public void A_key_ends_the_installer_after_its_prompt()
        {
            using (var process = Run.Start(typeof(Atom.SDK.DependenciesInstaller.AtomDependenciesInstaller)))
            {
                Assert.Equal("Press any key to exit the program", process.StandardOutput.ReadLine());
                process.StandardInput.Write('x');
                // Without the flush the key may stay in the pipe buffer, and the wait would time
                // out.
                process.StandardInput.Flush();
                Assert.True(process.WaitForExit(5000));
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
