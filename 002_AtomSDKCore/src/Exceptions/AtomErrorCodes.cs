/*
 * Pairs seven error codes with fixed messages, each about a required value that was null or empty;
 * GetErrorMessage turns a code into its text.
 */
using System.Collections.Generic;

namespace Atom.SDK.Core.Exceptions
{
    /// <summary>
    /// The error codes that the SDK throws with, and their messages.
    /// </summary>
    public static class AtomErrorCodes
    {
        public const int Code_5035 = 5035;
        public const int Code_5036 = 5036;
        public const int Code_5070 = 5070;
        public const int Code_5071 = 5071;
        public const int Code_5084 = 5084;
        public const int Code_5088 = 5088;
        public const int Code_5089 = 5089;

        /// <summary>
        /// Indexer initializers overwrite, so a code listed twice keeps its last message instead of
        /// failing.
        /// </summary>
        static readonly Dictionary<int, string> Messages = new Dictionary<int, string>
        {
            [Code_5035] = "Country cannot be null or empty.",
            [Code_5036] = "Protocol cannot be null or empty.",
            [Code_5070] = "Dedicated host name cannot be null or empty.",
            [Code_5071] = "PSK cannot be null or empty.",
            [Code_5084] = "Configuration cannot be null or empty for an OpenVPN protocol.",
            [Code_5088] = "Channel cannot be null or empty.",
            [Code_5089] = "City cannot be null or empty.",
        };

        public static string GetErrorMessage(int code)
        {
            // A code missing from the table still gets a text: 1234 yields "Unknown error 1234."
            return Messages.TryGetValue(code, out var message) ? message : "Unknown error " + code + ".";
        }
    }
}
