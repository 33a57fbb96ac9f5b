using Atom.Core.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Atom.Core
{
    /// <summary>
    /// This class holds information about the server.
    /// </summary>
    public static class AtomAssembly
    {
        /// <summary>
        /// Gets a collection of methods with a specified attribute.
        /// </summary>
        public static IEnumerable<Pair<TAttribute, MethodInfo>> GetMethodsWithAttribute<TAttribute>() where TAttribute : Attribute
        {
            return
                from assembly in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.GlobalAssemblyCache == false)
                from type in assembly.GetTypes()
                from method in type.GetMethods()
                let attribute = Attribute.GetCustomAttribute(method, typeof(TAttribute), false)
                where attribute is TAttribute
                select new Pair<TAttribute, MethodInfo>(attribute as TAttribute, method);

        }

        /// <summary>
        /// Gets the server's name.
        /// </summary>
        public static string Name = Assembly.GetEntryAssembly().GetName().Name;

        /// <summary>
        /// Gets the server's version.
        /// </summary>
        public static string Version = Assembly.GetEntryAssembly().GetName().Version.ToString(3);


    }
}
