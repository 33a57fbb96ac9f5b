/*
 * Interface for pooled closures that expose paired AddReference and Release calls.
 */
namespace Atom.Core.Threading
{
    public interface IPooledClosure
    {
        void AddReference();
        void Release();
    }
}
