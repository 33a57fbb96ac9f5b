/*
 * Forwards reference counting to a delegate's target when that target is an IPooledClosure; any
 * other delegate is ignored.
 */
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
            // A static method's null Target or a non-pooled target makes the cast yield null, so
            // nothing happens.
            IPooledClosure closure = pooledDelegate.Target as IPooledClosure; if (closure == null) return;
            closure.AddReference();
        }
        /// <summary>
        /// Releases.
        /// </summary>
        public static void Release(Delegate pooledDelegate)
        {
            IPooledClosure closure = pooledDelegate.Target as IPooledClosure; if (closure == null) return;
            closure.Release();
        }
    }
}
