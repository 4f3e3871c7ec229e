/*
 * Holds a headless flag and a list of error messages that the logging code appends through
 * AddErrorMessage. Callers read the count, a text dump or a summary. Changing Enabled, in either
 * direction, discards stored errors. The dump reports no errors while disabled, even if some were
 * stored.
 */
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common.logging;

using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// stores information for headless mode.
    /// </summary>
    public sealed class HeadlessMode
    {
        private bool m_enabled = false;
        /// <summary>
        /// Its only writer shown is AddErrorMessage. It is emptied by ClearErrorsList and by every
        /// Enabled assignment.
        /// </summary>
        private List<ErrorMessage> m_errorMessages = new List<ErrorMessage>();

        /// <summary>
        /// Internal, so outside code reaches the one instance through ClientInfo.Headless.
        /// </summary>
        internal HeadlessMode() { }

        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
                // Cleared even when the same value is assigned again. Setting Enabled to true
                // therefore also starts a fresh error list.
                m_errorMessages.Clear();
            }
        }

        /// <summary>
        /// Named values exchanged with the driver of a headless run.
        /// </summary>
        public HeadlessProperties Properties { get; } = new HeadlessProperties();

        /// <summary>
        /// Indicates how many errors are stored in this headless mode.
        /// </summary>
        public int ErrorCount
        {
            get
            {
                return m_errorMessages.Count;
            }
        }

        /// <summary>
        /// Removes all errors from the error list on this headless mode.
        /// </summary>
        public void ClearErrorsList()
        {
            m_errorMessages.Clear();
            Logger.CommonLogger.LogVerbose("Cleared the Headless.Errors list.");
        }

        /// <summary>
        /// Retrieves all of the errors inside of the headless mode as a
        /// string with line breaks. If there are no errors, the string
        /// will simply be past to the caller with no error information.
        /// </summary>
        public string GetErrorsDump()
        {
            // While disabled, this fixed text is returned even if errors were added before.
            if (!Enabled)
            {
                return "No errors. Headless mode is disabled.";
            }

            if (m_errorMessages.Count == 0)
            {
                return "No errors reported";
            }

            StringBuilder s = new StringBuilder();
            foreach (ErrorMessage e in m_errorMessages)
            {
                // One line per error, using each ErrorMessage's ToString.
                s.AppendLine(e.ToString());
            }
            return s.ToString();
        }

        /// <summary>
        /// Method intended to only be called by the Logger for Headless addition
        /// of errors to the list.
        /// Anyone interested in Headless errors should rely on the Logger to
        /// handle headless error messages so they are captured correctly.
        /// </summary>
        internal void AddErrorMessage(ErrorMessage error)
        {
            // Adds without checking Enabled or duplicates, so the same message added twice appears
            // twice in the dump.
            m_errorMessages.Add(error);
        }


        /// <summary>
        /// Obtains a string represetation of whether the headless mode
        /// is enabled and how many errors it currently has stored.
        /// </summary>
        /// <returns>A string as "Enabled={0}, Error Count={1}"
        /// formatted</returns>
        public override string ToString()
        {
            // Reads the list directly, so it matches ErrorCount.
            return string.Format("Enabled={0}, Error Count={1}",
                Enabled, m_errorMessages.Count);
        }
    }
}
