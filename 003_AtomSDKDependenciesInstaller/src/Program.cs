using System;

namespace Atom.SDK.DependenciesInstaller
{
    class AtomDependeniesInstaller
    {
        static bool ShouldExit = false;
        static void Main(string[] args)
        {
            Console.WriteLine("Press any key to exit the program");
            Log(1);
            // The process keeps running until ShouldExit becomes true.
            while (!ShouldExit)
            {
                // SpinWait spins briefly without yielding, so this loop keeps a CPU busy.
                System.Threading.Thread.SpinWait(100);
            }
        }


        static void Log(int count = 1)
        {

        }
    }
}
