using System;

namespace Atom.SDK.DependenciesInstaller
{
    class AtomDependenciesInstaller
    {
        static volatile bool ShouldExit = false;
        static void Main(string[] args)
        {
            Console.WriteLine("Press any key to exit the program");
            Log(1);
            // A key press, or a character or the end of redirected input, sets ShouldExit.
            new System.Threading.Thread(() =>
            {
                if (Console.IsInputRedirected) Console.Read(); else Console.ReadKey(true);
                ShouldExit = true;
            }) { IsBackground = true }.Start();
            // The process keeps running until ShouldExit becomes true.
            while (!ShouldExit)
            {
                // Sleep between checks, so the wait leaves the CPU idle.
                System.Threading.Thread.Sleep(50);
            }
        }


        static void Log(int count = 1)
        {

        }
    }
}
