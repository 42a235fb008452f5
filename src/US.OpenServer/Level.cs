/*
 * Severity of a log message, from Trace (0) up to Error (4).
 */
namespace US.OpenServer
{
    public enum Level
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error
    }
}
