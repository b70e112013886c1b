namespace Keysight.SA.Ccl.Common
{
    using System;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// Diagnostic reporting for the library, written through <see cref="Trace"/>.
    /// </summary>
    internal static class DiagUtils
    {
        #region Constants and Fields

        /// <summary>
        /// Sets which debug messages are written.
        /// </summary>
        public static readonly TraceSwitch DebugSwitch = new TraceSwitch("Keysight.SA.Ccl", "Keysight SA CCL debug messages");

        #endregion

        #region Methods

        /// <summary>
        /// Writes a debug message when <see cref="DebugSwitch"/> allows its level.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="category">The category written with the message.</param>
        /// <param name="level">The level of the message.</param>
        public static void ReportDebugMessage(string message, string category, TraceLevel level = TraceLevel.Info)
        {
            // TraceLevel runs Off < Error < Warning < Info < Verbose, so a switch set to Warning
            // writes Error and Warning messages but drops the default Info level.
            if (DebugSwitch.Level >= level)
            {
                Trace.WriteLine(message, category);
            }
        }

        /// <summary>
        /// Writes a warning.
        /// </summary>
        /// <param name="title">What went wrong.</param>
        /// <param name="details">The details.</param>
        public static void ReportWarning(string title, string details)
        {
            // Warnings and errors go straight to Trace and are never filtered by DebugSwitch.
            Trace.TraceWarning(FormatMessage(title, details, null));
        }

        /// <summary>
        /// Writes an error.
        /// </summary>
        /// <param name="title">What went wrong.</param>
        /// <param name="details">The details, if any.</param>
        public static void ReportError(string title, string details = null)
        {
            Trace.TraceError(FormatMessage(title, details, null));
        }

        /// <summary>
        /// Writes an error caused by an exception.
        /// </summary>
        /// <param name="title">What went wrong.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="details">The details, if any.</param>
        public static void ReportException(string title, Exception exception, string details = null)
        {
            Trace.TraceError(FormatMessage(title, details, exception));
        }

        /// <summary>
        /// Formats a diagnostic message.
        /// </summary>
        /// <param name="title">What happened.</param>
        /// <param name="details">The details, if any.</param>
        /// <param name="exception">The exception, if any.</param>
        /// <returns>The text of the message.</returns>
        public static string FormatMessage(string title, string details, Exception exception)
        {
            StringBuilder message = new StringBuilder(title);
            // Null or empty details add nothing, so the text never ends in a bare ": ".
            if (!string.IsNullOrEmpty(details))
            {
                message.Append(": ").Append(details);
            }

            if (exception != null)
            {
                // Only the exception's short type name and message are kept, with no stack trace
                // or inner exception. Example: ("Read failed", "main", IOException "Disk full")
                // gives "Read failed: main (IOException: Disk full)".
                message.AppendFormat(" ({0}: {1})", exception.GetType().Name, exception.Message);
            }

            return message.ToString();
        }

        #endregion
    }
}
