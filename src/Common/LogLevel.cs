/*
 * The levels Logger writes at, each mapped to NLog's level of the same name.
 */
namespace SignInvoice.Common
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
