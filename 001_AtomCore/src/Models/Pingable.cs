namespace Atom.Core.Models
{
    /// <summary>
    /// A place whose latency the client measures by pinging it.
    /// </summary>
    public interface Pingable
    {
        long Latency { get; }
    }
}
