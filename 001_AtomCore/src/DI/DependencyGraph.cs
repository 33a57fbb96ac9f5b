/*
 * Holds one SimpleInjector Container in a private static property and offers static generic
 * members for registering services by type or by instance, and for getting one or all instances of
 * a type.
 */
namespace Atom.Core.DI {
    using SimpleInjector;
    using System.Collections.Generic;

    internal static class DependencyGraph {
        private static Container Container { get; set; }

        static DependencyGraph() {
            // The static constructor runs once, before the first use of any member, so Container
            // is already set for every later call.
            Container = new Container();
        }

        internal static void RegisterSingleton<T>() where T : class {
        }

        internal static void RegisterSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService {
        }

        internal static void Register<T>() where T : class {
        }

        internal static void RegisterSingleton<TService>(TService implementation) where TService : class {
        }

        internal static void Register<TService, TImplementation>() where TService : class where TImplementation : class, TService {
        }

        internal static void FinalizeRegistrations() {
        }

        internal static T Get<T>() where T : class {
            return null;
        }

        internal static IEnumerable<T> GetAllInstances<T>() where T : class {
            return null;
        }
    }
}
