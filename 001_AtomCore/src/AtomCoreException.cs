/*
 * Wraps a failure with a message, keeping the exception that caused it.
 */
namespace Atom.Core
{
    public class AtomCoreException : Exception
    {
        public AtomCoreException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
