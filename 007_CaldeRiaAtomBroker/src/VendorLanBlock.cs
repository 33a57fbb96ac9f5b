using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace CaldeRia.AtomBroker
{
    /// <summary>
    /// Finds and removes the Windows Firewall rule named after the service with the suffix
    /// <c>_Block Private IPs</c>.
    /// <para>
    /// The rule is looked up and removed through the firewall policy COM object
    /// (<c>HNetCfg.FwPolicy2</c>), by its exact name.
    /// </para>
    /// </summary>
    internal static class VendorLanBlock
    {
        /// <summary>Suffix of the rule's name; the prefix is the service name.</summary>
        private const string RuleSuffix = "_Block Private IPs";

        /// <summary>HRESULT for ERROR_FILE_NOT_FOUND -- the name does not resolve, which is "no rule".</summary>
        private const int NotFound = unchecked((int)0x80070002);

        /// <summary>
        /// Bounded so a wedged object can never spin this -- cleanup is best-effort and must terminate.
        /// </summary>
        private const int MaxRemovals = 64;

        public static string RuleName(string serviceName)
        {
            return serviceName + RuleSuffix;
        }

        public static bool Exists(string serviceName)
        {
            var rules = OpenRules();
            try
            {
                return Has(rules, RuleName(serviceName));
            }
            finally
            {
                Marshal.ReleaseComObject(rules);
            }
        }

        /// <summary>Removes every rule carrying the name; returns how many were removed.</summary>
        public static int RemoveAll(string serviceName)
        {
            var name = RuleName(serviceName);
            var rules = OpenRules();
            try
            {
                var removed = 0;
                while (removed < MaxRemovals && Has(rules, name))
                {
                    Invoke(rules, "Remove", BindingFlags.InvokeMethod, name);
                    removed++;
                }

                return removed;
            }
            finally
            {
                Marshal.ReleaseComObject(rules);
            }
        }

        private static object OpenRules()
        {
            // Late binding by ProgID: no interop assembly reference. The policy object is
            // released here; the caller releases the rules collection.
            var policy = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2", true));
            try
            {
                return Invoke(policy, "Rules", BindingFlags.GetProperty, Array.Empty<object>());
            }
            finally
            {
                Marshal.ReleaseComObject(policy);
            }
        }

        private static bool Has(object rules, string name)
        {
            object? rule = null;
            try
            {
                rule = Invoke(rules, "Item", BindingFlags.InvokeMethod, name);
                return rule != null;
            }
            catch (Exception exception) when (IsNotFound(exception))
            {
                return false;
            }
            finally
            {
                if (rule != null)
                {
                    Marshal.ReleaseComObject(rule);
                }
            }
        }

        /// <summary>Unwraps the reflection wrapper so a COM failure is judged by its own HRESULT.</summary>
        private static object? Invoke(object target, string member, BindingFlags kind, params object[] arguments)
        {
            try
            {
                return target.GetType().InvokeMember(member, kind, null, target, arguments);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw; // unreachable; keeps the flow analyzer honest
            }
        }

        private static bool IsNotFound(Exception exception)
        {
            for (var current = exception; current != null; current = current.InnerException!)
            {
                if (current.HResult == NotFound)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
