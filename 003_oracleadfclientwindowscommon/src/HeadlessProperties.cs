/*
 * Named text values of a headless run: what a test driver answers in place of a dialog (e.g. a
 * file path or a choice index), and what the code records for the driver to check (e.g. that a
 * form was shown).
 */
using System.Collections.Generic;
using System.Globalization;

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

        /// <summary>
        /// True if the property has been set.
        /// </summary>
        public bool Exists(string name)
        {
            lock (m_values)
            {
                return m_values.ContainsKey(name);
            }
        }

        /// <summary>
        /// The value, or null if the property has not been set.
        /// </summary>
        public string GetValue(string name)
        {
            string value;
            TryGetValue(name, out value);
            return value;
        }

        /// <summary>
        /// Gets the value if the property has been set.
        /// </summary>
        public bool TryGetValue(string name, out string value)
        {
            lock (m_values)
            {
                return m_values.TryGetValue(name, out value);
            }
        }

        /// <summary>
        /// Gets the value as an integer if it has been set and is one.
        /// </summary>
        public bool TryGetInt(string name, out int value)
        {
            string text;
            value = 0;
            return TryGetValue(name, out text) &&
                int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }
}
