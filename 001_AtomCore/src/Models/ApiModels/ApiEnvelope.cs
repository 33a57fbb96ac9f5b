/*
 * Generic wrapper pairing a shared Header with a body of type T.
 */
namespace Atom.Core.Models.ApiModels
{
    class ApiEnvelope<T>
    {
        public Header header { get; set; }
        public T body { get; set; }
    }
}
