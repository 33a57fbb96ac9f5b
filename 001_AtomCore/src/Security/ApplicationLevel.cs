/*
 * Maps application names and ids to level strings, each built by an am.gm lookup.
 * GetDefaultAppLevel and GetTrialApplicationLevel test the same three ids, and every level any
 * method returns is also in GetAll.
 */
using System.Collections.Generic;

namespace Atom.Core.Security
{
    public class ApplicationLevel
    {
        public const string Team = "TEAM";
        public const string Pro = "PRO";
        public const string Starter = "STARTER";
        public const string Standard = "STANDARD";
        public const string Advanced = "ADVANCED";

        public static List<string> GetAll()
        {
            return new List<string>() { am.gm(292067791), am.gm(292067778), am.gm(292067796), am.gm(292067818), am.gm(292067833) };
        }

        public static List<string> GetLevelByApplication(string appName)
        {
            List<string> result = new List<string>();
            // A name matching none of the three values yields an empty list; a match yields the
            // last three entries of GetAll, in the same order.
            if (appName == am.gm(292067434) || appName == am.gm(292067357) || appName == am.gm(292067389))
            {
                result.Add(am.gm(292067796));
                result.Add(am.gm(292067818));
                result.Add(am.gm(292067833));
            }
            return result;
        }

        public static string GetDefaultAppLevel(string appId)
        {
            // An unmatched id returns string.Empty, not null; a match returns GetAll's third
            // entry.
            if (appId == am.gm(292067552) || appId == am.gm(292067483) || appId == am.gm(292067604))
            {
                return am.gm(292067796);
            }
            return string.Empty;
        }

        public static string GetTrialApplicationLevel(string appId)
        {
            if (appId == am.gm(292067552) || appId == am.gm(292067483) || appId == am.gm(292067604))
            {
                // Same three ids as GetDefaultAppLevel, but a match returns GetAll's last entry
                // instead of its third.
                return am.gm(292067833);
            }
            return string.Empty;
        }

    }
}
