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
                from Method in type.GetMethods()
                let Attribute = Attribute.GetCustomAttribute(Method, typeof(TAttribute), false)
                where Attribute is TAttribute
                select new Pair<TAttribute, MethodInfo>(Attribute as TAttribute, Method);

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
