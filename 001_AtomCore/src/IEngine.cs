/*
 * Declares a single Main method that takes a long value named now.
 */
namespace Atom.Core
{
    public interface IEngine
    {
        void Main(long now);
    }
}
