using System;

namespace Atom.Core.Threading
{
    static class PooledDelegateHelper
    {
        /// <summary>
        /// Adds.
        /// </summary>
        public static void AddReference(Delegate pooledDelegate)
        {
            IPooledClosure Closure = pooledDelegate.Target as IPooledClosure; if (Closure == null) return;
            Closure.AddReference();
        }
        /// <summary>
        /// Releases.
        /// </summary>
        public static void Release(Delegate pooledDelegate)
        {
            IPooledClosure Closure = pooledDelegate.Target as IPooledClosure; if (Closure == null) return;
            Closure.Release();
        }
    }
}
