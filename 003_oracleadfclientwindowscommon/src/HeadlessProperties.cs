/*
 * Named text values of a headless run: what a test driver answers in place of a dialog (e.g. a
 * file path or a choice index), and what the code records for the driver to check (e.g. that a
 * form was shown).
 */
using System.Collections.Generic;

namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// Properties of the headless mode, reached through ClientInfo.Instance.Headless.Properties.
    /// </summary>
    public sealed class HeadlessProperties
    {
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        internal HeadlessProperties() { }

        /// <summary>
        /// Sets (or replaces) a value.
        /// </summary>
        public void Set(string name, string value)
        {
            lock (m_values)
            {
                m_values[name] = value;
            }
        }
    }
}
