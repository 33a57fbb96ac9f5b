/*
 * Log severities; Log maps each one to a console colour and prefix.
 */
namespace Atom.Core.Diagnostics
{
    public enum MessageSeverity
    {
        Info,
        Warning,
        PerformanceWarning,
        CriticalError
    }
}
