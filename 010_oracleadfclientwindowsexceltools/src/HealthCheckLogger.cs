/*
 * Collects report log lines in memory through one shared instance. Callers append formatted lines,
 * optionally followed by the text of an exception, and Output returns everything gathered so far.
 * Nothing is ever cleared, so later calls to Output include all earlier lines.
 */
namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    using System;
    using System.Text;

    /// <summary>
    /// Logger suitable to be shipped to customer for troubleshooting 
    /// purpose.
    /// </summary>
    internal sealed class HealthCheckLogger
    {
        /// <summary>
        /// The buffer lives for as long as the single instance, which is the whole process.
        /// </summary>
        private System.Text.StringBuilder m_sbLog;

        /// <summary>
        /// The constructor is private, so s_logger is the only instance.
        /// </summary>
        private HealthCheckLogger()
        {
            m_sbLog = new StringBuilder();
        }

        /// <summary>
        /// Gets the Singleton instance
        /// </summary>
        internal static HealthCheckLogger Logger
        {
            get 
            {
                // Returns the instance created by the static initializer, the same one on every
                // call.
                return s_logger;
            }
        }

        /// <summary>
        /// Log object implementation of exception type.
        /// </summary>
        /// <param name="ex">Exception cause.</param>
        /// <param name="fmtStr">Format style string.</param>
        /// <param name="args">Variable number of optional arguments.</param>
        /// <remarks>
        /// Log the formatted message followed by the exception text.
        /// </remarks>
        internal void LogToReport(Exception ex, string fmtStr, params object[] args)
        {
            // Writes the formatted message first, then the exception's full text as a second
            // entry; passing a null exception throws a NullReferenceException from ex.ToString().
            LogToReport(fmtStr, args);
            LogToReport("{0}", ex.ToString());
        }

        /// <summary>
        /// Log object in format string with variable number of optional
        /// arguments.
        /// </summary>
        /// <param name="fmtStr">Format style string.</param>
        /// <param name="args">Variable number of optional arguments.</param>
        internal void LogToReport(string fmtStr, params object[] args)
        {
            // string.Format throws a FormatException when a placeholder has no matching argument;
            // for example, "{1}" with a single argument fails.
            m_sbLog.AppendLine(string.Format(fmtStr, args));
        }


        /// <summary>
        /// Return all the logs
        /// </summary>
        /// <returns>The collected log text.</returns>
        internal string Output()
        {
            // Reading does not clear the buffer, so repeated calls return the same growing text.
            return m_sbLog.ToString();        
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        static readonly HealthCheckLogger s_logger = new HealthCheckLogger();
    }
}
