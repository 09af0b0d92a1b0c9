/*
 * Writes messages to the NLog logger named Translator, through the shared Default instance or a
 * new one. Every entry point funnels into Log, which formats under the invariant culture, maps the
 * level to NLog's level and swallows any failure, so a failed log call does not throw from Log.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Globalization;
using NLog;
using System.Diagnostics;
using System.Threading;

namespace SignInvoice.Common
{
    public sealed class Logger
    {
        /// <summary>
        /// NLog configuration rules written for the name Translator decide where the entries go.
        /// </summary>
        private readonly NLog.Logger _logger;
        public static readonly Logger Default = new Logger();

        public Logger()
        {
            _logger = LogManager.GetLogger("Translator");
        }

        /// <summary>
        /// Set at the start of each Log call and read back in its finally block; one field per
        /// thread, so calls on other threads do not overwrite it.
        /// </summary>
        [ThreadStatic]
        private static CultureInfo originalCultureInfo;

        public void Log(LogLevel level, string message, params object[] args)
        {

            try
            {
                ChangeCultureInfo();
                // Args are formatted only when present, so a message with literal braces and no
                // args passes through unchanged; with args, a malformed format string throws here
                // and the entry is dropped.
                var ev = new LogEventInfo { Level = GetNLogLevel(level), Message = (args == null || args.Length == 0) ? message : string.Format(message, args) };
                _logger.Log(ev);
            }
            catch
            {

            }
            finally
            {

                // Runs even when formatting or NLog fails, so the thread's culture is always put
                // back.
                RestoreCultureInfo();
            }
        }

        public void Trace(string message, params object[] args)
        {
            Log(LogLevel.Trace, message, args);
        }

        public void Info(string message, params object[] args)
        {
            Log(LogLevel.Info, message, args);
        }

        public void Error(string message, params object[] args)
        {
            Log(LogLevel.Error, message, args);
        }

        public void Error(Exception exception, string message, params object[] args)
        {
            var content = CreateLogContent(exception, message, args);
            // Passes no args, so braces inside the exception text are not taken as format items
            // again.
            Error(content);
        }

        public void Error(Exception exception)
        {
            if (exception == null)
                return;
            Log(LogLevel.Error, exception.ToString());
        }

        public void Fatal(Exception exception, string message, params object[] args)
        {
            var content = CreateLogContent(exception, message, args);
            Log(LogLevel.Fatal, content);
        }

        public void Fatal(Exception exception)
        {
            if (exception == null)
                return;
            Log(LogLevel.Fatal, exception.ToString());
        }

        private static NLog.LogLevel GetNLogLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Trace: return NLog.LogLevel.Trace;
                case LogLevel.Debug: return NLog.LogLevel.Debug;
                case LogLevel.Info: return NLog.LogLevel.Info;
                case LogLevel.Warn: return NLog.LogLevel.Warn;
                case LogLevel.Error: return NLog.LogLevel.Error;
                case LogLevel.Fatal: return NLog.LogLevel.Fatal;
                // Any level without a case maps to Off.
                default: return NLog.LogLevel.Off;
            }
        }

        /// <summary>
        /// Builds the message first and then the exception's full ToString text on a new line; for
        /// example "Save failed" and an IOException give the message followed by the exception
        /// type, text and stack trace.
        /// </summary>
        private static string CreateLogContent(Exception exception, string message, object[] args)
        {
            var builder = new StringBuilder();
            if (args == null || args.Length == 0)
            {
                builder.Append(message);
            }
            else
            {
                builder.AppendFormat(message, args);
            }
            if (exception != null)
            {
                builder.AppendLine();
                builder.Append(exception.ToString());
            }
            return builder.ToString();
        }

        private void ChangeCultureInfo()
        {
            originalCultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private void RestoreCultureInfo()
        {
            Thread.CurrentThread.CurrentCulture = originalCultureInfo;
        }

    }
}
