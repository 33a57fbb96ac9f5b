/*
 * Turns a JSON payload into an immutable split-tunnel plan. FromJson accepts only mode "exclude",
 * parses routes and domains under size limits, and records every refused entry as a readable
 * message in Rejected. Application entries are always refused, so plans from FromJson have no
 * applications and NeedsApplications is false for them. A plan is enabled when any accepted list
 * is non-empty; Disabled is the shared empty plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CaldeRia.AtomBroker
{
    internal sealed class SplitTunnelDomain
    {
        public SplitTunnelDomain(string host, bool includeSubdomains)
        {
            Host = host;
            IncludeSubdomains = includeSubdomains;
        }

        public string Host { get; }
        public bool IncludeSubdomains { get; }
    }

    internal sealed class SplitTunnelApplication
    {
        public SplitTunnelApplication(string exeName, string exePath)
        {
            ExeName = exeName;
            ExePath = exePath;
        }

        public string ExeName { get; }
        public string ExePath { get; }
    }

    /// <summary>Validated split-tunneling rules, parsed from a JSON payload.</summary>
    internal sealed class SplitTunnelPlan
    {
        /// <summary>
        /// With Enabled false, both NeedsRoutes and NeedsApplications are false.
        /// </summary>
        public static readonly SplitTunnelPlan Disabled = new SplitTunnelPlan(
            false, new List<SplitTunnelApplication>(), new List<string>(), new List<SplitTunnelDomain>(), new List<string>());

        /// <summary>
        /// Private, so the only plans are Disabled and those built by FromJson.
        /// </summary>
        SplitTunnelPlan(
            bool enabled,
            IReadOnlyList<SplitTunnelApplication> applications,
            IReadOnlyList<string> routes,
            IReadOnlyList<SplitTunnelDomain> domains,
            IReadOnlyList<string> rejected)
        {
            Enabled = enabled;
            Applications = applications;
            Routes = routes;
            Domains = domains;
            Rejected = rejected;
        }

        public bool Enabled { get; }
        public IReadOnlyList<SplitTunnelApplication> Applications { get; }
        public IReadOnlyList<string> Routes { get; }
        public IReadOnlyList<SplitTunnelDomain> Domains { get; }
        public IReadOnlyList<string> Rejected { get; }

        public bool NeedsRoutes => Enabled && (Routes.Count > 0 || Domains.Count > 0);
        public bool NeedsApplications => Enabled && Applications.Count > 0;

        const int MaxRoutes = 512;
        const int MaxDomains = 256;
        const int MaxHostLength = 253;

        public static SplitTunnelPlan FromJson(JObject payload)
        {
            if (payload == null)
            {
                return Disabled;
            }

            // Only "exclude" is enforced. If a newer client asks for an "include" allowlist we
            // do not understand, applying its rules inverted would route backwards: do nothing.
            if (!string.Equals((string)payload["mode"], "exclude", StringComparison.Ordinal))
            {
                return Disabled;
            }

            var rejected = new List<string>();
            // The "as JArray" casts treat a field that is not an array the same as an absent one.
            var applications = RefuseApplications(payload["apps"] as JArray, rejected);
            var routes = ParseRoutes(payload["routes"] as JArray, rejected);
            var domains = ParseDomains(payload["domains"] as JArray, rejected);

            // A payload whose entries were all refused yields a disabled plan that still carries
            // its Rejected messages.
            return new SplitTunnelPlan(
                applications.Count > 0 || routes.Count > 0 || domains.Count > 0,
                applications, routes, domains, rejected);
        }

        static List<SplitTunnelApplication> RefuseApplications(JArray entries, List<string> rejected)
        {
            // Windows has no per-application routed exclusion; silently shipping unprotected
            // traffic would be worse than saying so.
            if (entries != null && entries.Count > 0)
            {
                rejected.Add("apps cannot be routed around the VPN on Windows, so they are not applied");
            }

            // Always empty, whatever was sent.
            return new List<SplitTunnelApplication>();
        }

        static List<string> ParseRoutes(JArray entries, List<string> rejected)
        {
            var routes = new List<string>();
            if (entries == null)
            {
                return routes;
            }

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (JToken entry in entries)
            {
                // Only accepted routes count toward the cap; once 512 are held, the next entry
                // adds the truncation message and stops the loop.
                if (routes.Count >= MaxRoutes)
                {
                    rejected.Add("route list truncated at " + MaxRoutes + " entries");
                    break;
                }

                string value = (entry ?? string.Empty).ToString().Trim();
                // Only a shape check: length 1 to 64 and no whitespace, quote or backslash; no
                // address or mask is parsed here.
                if (value.Length == 0 || value.Length > 64 || value.IndexOfAny(new[] { ' ', '\t', '\r', '\n', '"', '\\' }) >= 0)
                {
                    rejected.Add("'" + value + "': not a prefix");
                    continue;
                }

                // Duplicates are dropped silently, case-insensitively, keeping the first spelling.
                if (seen.Add(value))
                {
                    routes.Add(value);
                }
            }

            return routes;
        }

        static List<SplitTunnelDomain> ParseDomains(JArray entries, List<string> rejected)
        {
            var domains = new List<SplitTunnelDomain>();
            if (entries == null)
            {
                return domains;
            }

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Entries that are not JSON objects are skipped without a rejection message.
            foreach (JObject entry in entries.OfType<JObject>())
            {
                if (domains.Count >= MaxDomains)
                {
                    rejected.Add("domain list truncated at " + MaxDomains + " entries");
                    break;
                }

                // Surrounding space and trailing dots are removed, so "Example.com." is checked as
                // "Example.com" and later stored lowercased.
                string host = ((string)entry["host"] ?? string.Empty).Trim().TrimEnd('.');
                if (!IsSafeHost(host))
                {
                    rejected.Add("'" + host + "': not a host name");
                    continue;
                }

                if (seen.Add(host))
                {
                    // Subdomains are included only for a real JSON boolean true; the string "true"
                    // counts as false.
                    domains.Add(new SplitTunnelDomain(host.ToLowerInvariant(), entry["includeSubdomains"]?.Type == JTokenType.Boolean && (bool)entry["includeSubdomains"]));
                }
            }

            return domains;
        }

        static bool IsSafeHost(string value)
        {
            // A host needs at least one dot and at most 253 characters, so "localhost" is refused.
            if (value.Length == 0 || value.Length > MaxHostLength || !value.Contains("."))
            {
                return false;
            }

            foreach (string label in value.Split('.'))
            {
                // Each label is 1 to 63 characters and cannot start or end with a hyphen; "a..com"
                // fails on its empty label.
                if (label.Length == 0 || label.Length > 63 || label[0] == '-' || label[label.Length - 1] == '-')
                {
                    return false;
                }

                foreach (char ch in label)
                {
                    bool letter = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');
                    // Only ASCII letters, digits and hyphens pass, so underscores and non-ASCII
                    // names are refused.
                    if (!letter && ch != '-' && (ch < '0' || ch > '9'))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
