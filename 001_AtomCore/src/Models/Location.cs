namespace Atom.Core.Models
{
    /// <summary>
    /// Where a connection lands: its country, city, server and public IP address.
    /// </summary>
    public class Location
    {
        public Country Country { get; set; }

        public City City { get; set; }

        /// <summary>
        /// The host name of the server the tunnel runs through.
        /// </summary>
        public string Server { get; set; }

        public string Ip { get; set; }
    }
}
