/*
 * Holds a server filter that pairs a NAS identifier with a filter type.
 */
using Atom.SDK.Core.Enumerations;

namespace Atom.SDK.Core.Models
{
    public class ServerFilter
    {
        public string NASIdentifier
        {
            get;
            set;
        }

        public ServerFilterType FilterType
        {
            get;
            set;
        }
    }
}
