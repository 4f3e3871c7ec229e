/*
 * Reads typed values from application configuration sections, and reads environment variables. The
 * name-only GetItem builds a section name from group and section and loads it through
 * ConfigurationManager. It then looks the key up in the Hashtable that the section yields. The
 * typed overloads return the caller's default when the item is missing or will not parse, and log
 * parse failures only in verbose mode.
 */
using System;
using System.Collections;
using System.Configuration;

using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common
{
    public static class ConfigurationUtils
    {
        public static int GetItem(string group, string section, string key, int defaultValue)
        {
            int result;
            object config = ConfigurationUtils.GetItem(group, section, key);
            if (config == null)
            {
                return defaultValue;
            }

            string configStr = config.ToString();
            // Uses the default integer style, so " 42 " parses but "4.0" and "0x10" fall back to
            // defaultValue.
            if (Int32.TryParse(configStr, out result))
            {
                return result;
            }

            // Checked first so the message is not formatted when nothing would be logged.
            if (Logger.CommonLogger.IsVerbose)
            {
                string message = string.Format("ConfigurationUtils.GetItem: unable to parse integer config item. key={0}, item={1}", key, configStr);
                Logger.CommonLogger.LogVerbose(message);
            }

            return defaultValue;
        }

        public static string GetItem(string group, string section, string key, string defaultValue)
        {
            object config = ConfigurationUtils.GetItem(group, section, key);
            if (config != null)
            {
                return config.ToString();
            }
            return defaultValue;
        }

        public static bool GetItem(string group, string section, string key, bool defaultValue)
        {
            object configObj = ConfigurationUtils.GetItem(group, section, key);

            if (configObj == null)
            {
                return defaultValue;
            }

            bool result;
            string configStr = configObj.ToString();

            // Accepts only "true" or "false", in any case and with surrounding whitespace. A value
            // such as "1" or "yes" falls back to defaultValue.
            if (Boolean.TryParse(configStr, out result))
            {
                return result;
            }

            if (Logger.CommonLogger.IsVerbose)
            {
                string message = string.Format("ConfigurationUtils.GetItem: unable to parse boolean config item. key={0}, item={1}", key, configStr);
                Logger.CommonLogger.LogVerbose(message);
            }

            return defaultValue;
        }

        public static object GetItem(string group, string section, string key, object defaultValue)
        {
            object config = ConfigurationUtils.GetItem(group, section, key);
            if (config != null)
            {
                // The stored value is returned as-is, with no conversion.
                return config;
            }
            return defaultValue;
        }

        /// <summary>
        /// Retrieves an item from the configuration file.
        /// Group is the name of a sectionGroup element.
        /// Section is the name of a section element.
        /// Key is the name of an appSettings/add | category/item element.
        /// </summary>
        public static object GetItem(string group, string section, string key)
        {
            Hashtable  t = GetSection(group, section);
            if (t == null)
            {
                return null;
            }

            // A missing key and a key stored with a null value both produce null here.
            if (!t.Contains(key))
            {
                return null;
            }

            return t[key];
        }

        /// <summary>
        /// Retrieves a Hashtable for use by configuration items.
        /// The section name is built from the group and the section, joined by '/'
        /// when both are given.
        /// </summary>
        public static Hashtable GetSection(string group, string section)
        {
            bool hasGroup = !string.IsNullOrEmpty(group);
            bool hasSection = !string.IsNullOrEmpty(section);
            // For example, group g with section s gives "g/s", group g alone gives "g", and
            // section s alone gives "s".
            string sectionName =
                string.Format("{0}{1}{2}",
                              (hasGroup ? group : string.Empty),
                              (hasGroup && hasSection? "/":string.Empty),
                              (hasSection ? section : string.Empty)
                              );

            // Both parts empty means there is nothing to look up, so ConfigurationManager is never
            // called.
            if (string.IsNullOrEmpty(sectionName))
            {
                return null;
            }
            try
            {
                // Sections whose handler does not produce a Hashtable come back as null through
                // the as cast.
                return ConfigurationManager.GetSection(sectionName) as Hashtable;
            }
            catch( Exception bad )
            {
                // log it if we're in verbose mode
                Logger.CommonLogger.LogVerbose(bad, "Unexpected exception");
                // A malformed configuration file is logged in verbose mode and treated as if the
                // section were missing.
                return null;
            }
        }

        public static string GetEnvVar(string varName)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono keeps no user or machine environment on Unix; the process environment that
                // the user's session hands on stands for both.
                return Environment.GetEnvironmentVariable(varName);
            }
            // first check user then system
            string envVarValue = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.User);
            if (!String.IsNullOrEmpty(envVarValue))
            {
                return envVarValue;
            }

            // Returns null when neither scope defines the variable. On Windows, variables set only
            // for the current process are not consulted.
            return Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Machine);
        }
    }
}
