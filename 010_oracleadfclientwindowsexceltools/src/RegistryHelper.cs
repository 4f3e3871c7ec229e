/*
 * Wraps Windows registry access for the health checks. It reads keys, values and subkey lists
 * under HKCU or HKLM, and it writes values, deletes values and creates or deletes keys under HKCU
 * only. Each method builds a full key name, opens the key, writes what it finds to the report log
 * and closes the key in a finally block. Any failure is logged with its message and stack trace,
 * then rethrown as RegistryOperationFailedException carrying only a short text. The Wow6432Node
 * flag sends a path through ToWow64KeyName before it is opened, and Dump walks a whole key tree
 * into a StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    /// <summary>
    /// Holds only static members; the private constructor keeps it from being instantiated.
    /// </summary>
    sealed class RegistryHelper
    {
        private RegistryHelper()
        {
        }

        /// <summary>
        /// Reports whether a subkey exists, opening it read-only under HKLM or HKCU. A missing key
        /// is logged and returns false, while an exception from opening it (for example a
        /// SecurityException) is logged and rethrown as RegistryOperationFailedException.
        /// </summary>
        internal static bool IsKeyPresent(bool isHKLM, bool isWow6432node, String subKeyName)
        {
            RegistryKey key = null;

            if (isWow6432node)
            {
                // Maps the path into the 32-bit view, so Software\X becomes
                // SOFTWARE\Wow6432Node\X, and fullName below then shows the mapped path.
                subKeyName = ToWow64KeyName(subKeyName);
            }

            // Built before the try so the catch block can name the key in its message.
            String fullName = String.Format("{0}\\{1}", (isHKLM ? Registry.LocalMachine.Name : Registry.CurrentUser.Name), subKeyName);
            try
            {
                if (isHKLM)
                {
                    key = Registry.LocalMachine.OpenSubKey(subKeyName);
                }
                else
                {
                    key = Registry.CurrentUser.OpenSubKey(subKeyName);
                }

                if (key != null)
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} exists.", fullName);
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} does not exist.", fullName);
                }
            }
            catch (Exception e)
            {
                String message = StringHelper.SafeFormat("Unable to check registry key: {0}.", fullName);
                HealthCheckLogger.Logger.LogToReport(e.Message);
                HealthCheckLogger.Logger.LogToReport(e.StackTrace);
                // Only the short message travels with the new exception; the original message and
                // stack trace are kept only in the report log.
                throw new RegistryOperationFailedException(message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            // Closing the key in finally does not clear the local reference, so this still tells
            // whether the open succeeded.
            return (key != null);
        }

        /// <summary>
        /// Reads one value and returns defaultValue when the key or the value is missing. A null
        /// valueName reads the key's unnamed default value, as RegistryKey.GetValue does. The
        /// object keeps the registry's own type: int for DWORD, long for QWORD, byte[] for binary
        /// and string for string kinds.
        /// </summary>
        internal static Object GetKeyValue(bool isHKLM, bool isWow6432node, String subKeyName, String valueName = null, Object defaultValue = null)
        {
            RegistryKey key = null;
            // Preset so that a missing key returns the caller's default without GetValue ever
            // being called.
            Object result = defaultValue;

            if (isWow6432node)
            {
                subKeyName = ToWow64KeyName(subKeyName);
            }

            String subKeyFullName = String.Format("{0}\\{1}", (isHKLM ? Registry.LocalMachine.Name : Registry.CurrentUser.Name), subKeyName);
            String valueFullName = String.Format("{0}\\{1}", subKeyFullName, valueName);
            try
            {
                if (isHKLM)
                {
                    key = Registry.LocalMachine.OpenSubKey(subKeyName);
                }
                else
                {
                    key = Registry.CurrentUser.OpenSubKey(subKeyName);
                }

                if (key != null)
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} exists.", subKeyFullName);
                    result = key.GetValue(valueName, defaultValue);
                    // A non-null defaultValue also lands here, so with a default supplied the log
                    // cannot tell a stored value from the default.
                    if (result != null)
                    {
                        HealthCheckLogger.Logger.LogToReport("value {0} exists: {1}.",
                            valueFullName, result.ToString());
                    }
                    else
                    {
                        HealthCheckLogger.Logger.LogToReport("value {0} does not exist.",
                            valueFullName);
                    }
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} does not exist.", subKeyFullName);
                }
            }
            catch (Exception e)
            {
                // Names the key rather than the value, even when the key opened and only reading
                // the value failed.
                String message = StringHelper.SafeFormat("Unable to check registry key: {0}.", subKeyFullName);
                HealthCheckLogger.Logger.LogToReport(e.Message);
                HealthCheckLogger.Logger.LogToReport(e.StackTrace);
                throw new RegistryOperationFailedException(message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Writes a value into an existing HKCU key opened for writing. The key is never created
        /// here: a missing key is only logged and the call returns normally. The previous value is
        /// logged before the write, so the report shows both the old and the new state.
        /// </summary>
        internal static void SetKeyValue(String subKeyName, String valueName, Object value)
        {
            RegistryKey key = null;
            Object previousValue = null;

            String subKeyFullName = String.Format("{0}\\{1}", Registry.CurrentUser.Name, subKeyName);
            String valueFullName = String.Format("{0}\\{1}", subKeyFullName, valueName);
            try
            {
                key = Registry.CurrentUser.OpenSubKey(subKeyName, true);
                if (key != null)
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} exists.", subKeyFullName);
                    previousValue = key.GetValue(valueName, null);
                    if (previousValue != null)
                    {
                        HealthCheckLogger.Logger.LogToReport("value {0} exists: {1}.",
                            valueFullName, previousValue.ToString());
                    }
                    else
                    {
                        HealthCheckLogger.Logger.LogToReport("value {0} does not exist.",
                            valueFullName);
                    }

                    // The kind is always DWord, whatever the runtime type of value, so callers
                    // pass integer values such as 0 or the add-in's expected load setting.
                    key.SetValue(valueName, value, RegistryValueKind.DWord);
                    HealthCheckLogger.Logger.LogToReport("set new value {0} to {1}.",
                        value, valueFullName);
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} does not exist.", subKeyFullName);
                }
            }
            catch (Exception e)
            {
                String message = StringHelper.SafeFormat("Unable to set registry key: {0}.", subKeyFullName);
                HealthCheckLogger.Logger.LogToReport(e.Message);
                HealthCheckLogger.Logger.LogToReport(e.StackTrace);
                throw new RegistryOperationFailedException(message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Removes a value from an existing HKCU key only when the value is present. A missing key
        /// or value is logged and left alone rather than treated as an error.
        /// </summary>
        internal static void DeleteKeyValue(String subKeyName, String valueName)
        {
            RegistryKey key = null;
            Object previousValue = null;

            String subKeyFullName = String.Format("{0}\\{1}", Registry.CurrentUser.Name, subKeyName);
            String valueFullName = String.Format("{0}\\{1}", subKeyFullName, valueName);
            try
            {
                key = Registry.CurrentUser.OpenSubKey(subKeyName, true);
                if (key != null)
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} exists.", subKeyFullName);
                    previousValue = key.GetValue(valueName, null);
                    if (previousValue != null)
                    {
                        HealthCheckLogger.Logger.LogToReport("value {0} exists: {1}.",
                            valueFullName, previousValue.ToString());
                        // With throwOnMissingValue false, a value that disappears between the read
                        // above and this call does not raise an exception.
                        key.DeleteValue(valueName, false);
                        HealthCheckLogger.Logger.LogToReport("deleted value {0}.",
                            valueFullName);
                    }
                    else
                    {
                        HealthCheckLogger.Logger.LogToReport("value {0} does not exist.",
                            valueFullName);
                    }
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} does not exist.", subKeyFullName);
                }
            }
            catch (Exception e)
            {
                String message = StringHelper.SafeFormat("Unable to delete value: {0}.", valueFullName);
                HealthCheckLogger.Logger.LogToReport(e.Message);
                HealthCheckLogger.Logger.LogToReport(e.StackTrace);
                throw new RegistryOperationFailedException(message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Shared body for CreateKey and DeleteKey: opens the HKCU parent for writing, then creates
        /// or deletes one direct child. A missing parent is logged and skipped without an
        /// exception.
        /// </summary>
        private static void CreateDeleteKey(String parentKeyName, String subKeyName, bool isDelete)
        {
            RegistryKey key = null;

            String parentKeyFullName = String.Format("{0}\\{1}", Registry.CurrentUser.Name, parentKeyName);
            try
            {
                key = Registry.CurrentUser.OpenSubKey(parentKeyName, true);
                if (key != null)
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} exists.", parentKeyFullName);
                    if (isDelete)
                    {
                        // A missing child is not an error here, but deleting a child that has
                        // subkeys of its own throws, and that exception is wrapped below.
                        key.DeleteSubKey(subKeyName, false);
                    }
                    else
                    {
                        key.CreateSubKey(subKeyName);
                    }

                    // Logged as deleted even when the child was already absent, because
                    // DeleteSubKey returns nothing that would tell the two cases apart.
                    HealthCheckLogger.Logger.LogToReport("Key {0}\\{1} {2}.",
                        parentKeyFullName, subKeyName, (isDelete ? "deleted" : "created"));
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} does not exist.", parentKeyFullName);
                }
            }
            catch (Exception e)
            {
                String message = StringHelper.SafeFormat("Unable to {0} key: {1}\\{2}.", (isDelete ? "delete" : "create"), parentKeyFullName, subKeyName);
                HealthCheckLogger.Logger.LogToReport(e.Message);
                HealthCheckLogger.Logger.LogToReport(e.StackTrace);
                throw new RegistryOperationFailedException(message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        internal static void CreateKey(String parentKeyName, String subKeyName)
        {
            CreateDeleteKey(parentKeyName, subKeyName, false);
        }

        internal static void DeleteKey(String parentKeyName, String subKeyName)
        {
            CreateDeleteKey(parentKeyName, subKeyName, true);
        }

        /// <summary>
        /// Appends a text dump of a key and all of its descendants to sb. An absent root is logged
        /// as acceptable and leaves sb unchanged.
        /// </summary>
        internal static void Dump(bool isHKLM, bool isWow6432node, String subKeyName, StringBuilder sb)
        {
            if (!IsKeyPresent(isHKLM, isWow6432node, subKeyName))
            {
                HealthCheckLogger.Logger.LogToReport("Root node not found (OK)");
                return;
            }
            
            // Mapped only after IsKeyPresent, which maps on its own; mapping before that call
            // would turn SOFTWARE\Wow6432Node\X into SOFTWARE\Wow6432Node\Wow6432Node\X and the
            // key would not be found.
            if (isWow6432node)
            {
                subKeyName = ToWow64KeyName(subKeyName);
            }
            DumpNode(isHKLM, subKeyName, sb);
        }

        /// <summary>
        /// Depth-first walk: for each key it writes a blank line and the key's full name, then one
        /// "name: text" line per value, then recurses into each child by appending the child's name
        /// to the current path. Every level catches and rewraps, so a failure deep in the tree is
        /// logged once for each enclosing level, and the final message names the key Dump started
        /// from.
        /// </summary>
        private static void DumpNode(bool isHKLM, String subKeyName, StringBuilder sb)
        {
            RegistryKey key = null;
            try
            {
                if (isHKLM)
                {
                    key = Registry.LocalMachine.OpenSubKey(subKeyName);
                }
                else
                {
                    key = Registry.CurrentUser.OpenSubKey(subKeyName);
                }

                sb.AppendLine();
                // Name is the key's full path including the hive, such as HKEY_CURRENT_USER\...,
                // so each block in sb can be read on its own.
                sb.AppendLine(key.Name);

                foreach (String valueName in key.GetValueNames())
                {
                    String valueAsString = ConvertValueToString(key, valueName);
                    sb.AppendLine(StringHelper.SafeFormat("{0}: {1}", valueName, valueAsString));
                }

                foreach (String subKeyName2 in key.GetSubKeyNames())
                {
                    // The path passed down is already mapped, so children stay in the Wow6432Node
                    // view without being mapped again.
                    DumpNode(isHKLM, String.Format("{0}\\{1}", subKeyName, subKeyName2), sb);
                }
            }
            catch (Exception e)
            {
                String message = StringHelper.SafeFormat("Unable to dump registry key: {0}\\{1}.", (isHKLM ? Registry.LocalMachine.Name : Registry.CurrentUser.Name), subKeyName);
                HealthCheckLogger.Logger.LogToReport(e.Message);
                HealthCheckLogger.Logger.LogToReport(e.StackTrace);
                throw new RegistryOperationFailedException(message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Lists only the direct child names of a key, without recursing. A missing key yields an
        /// empty list, never null.
        /// </summary>
        internal static List<String> GetSubKeyNames(bool isHKLM, bool isWow6432node, String parentKeyName)
        {
            RegistryKey key = null;
            
            if (isWow6432node)
            {
                parentKeyName = ToWow64KeyName(parentKeyName);
            }

            String parentKeyFullName = String.Format("{0}\\{1}", (isHKLM ? Registry.LocalMachine.Name : Registry.CurrentUser.Name), parentKeyName);
            List<String> list = new List<String>();
            try
            {
                if (isHKLM)
                {
                    key = Registry.LocalMachine.OpenSubKey(parentKeyName);
                }
                else
                {
                    key = Registry.CurrentUser.OpenSubKey(parentKeyName);
                }

                if (key != null)
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} exists.", parentKeyFullName);
                    foreach (String subKeyName in key.GetSubKeyNames())
                    {
                        list.Add(subKeyName);
                    }
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} does not exist.", parentKeyFullName);
                }
            }
            catch (Exception e)
            {
                String message = StringHelper.SafeFormat("Unable to get all subkey names of registry key: {0}\\{1}.", (isHKLM ? Registry.LocalMachine.Name : Registry.CurrentUser.Name), parentKeyName);
                HealthCheckLogger.Logger.LogToReport(e.Message);
                HealthCheckLogger.Logger.LogToReport(e.StackTrace);
                throw new RegistryOperationFailedException(message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Collects every value of a key as name/raw-object pairs, in the order the registry
        /// enumerates them; a missing key yields an empty list. The raw objects keep their registry
        /// types, so binary entries arrive as byte[] for ConvertFromBinary to decode.
        /// </summary>
        internal static List<KeyValuePair<String, Object>> GetValues(bool isHKLM, bool isWow6432node, String subKeyName)
        {
            RegistryKey key = null;

            if (isWow6432node)
            {
                subKeyName = ToWow64KeyName(subKeyName);
            }

            String subKeyFullName = String.Format("{0}\\{1}", (isHKLM ? Registry.LocalMachine.Name : Registry.CurrentUser.Name), subKeyName);
            List<KeyValuePair<String, Object>> list = new List<KeyValuePair<String, Object>>();
            try
            {
                if (isHKLM)
                {
                    key = Registry.LocalMachine.OpenSubKey(subKeyName);
                }
                else
                {
                    key = Registry.CurrentUser.OpenSubKey(subKeyName);
                }

                if (key != null)
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} exists.", subKeyFullName);
                    foreach (String valueName in key.GetValueNames())
                    {
                        KeyValuePair<String, Object> pair = new KeyValuePair<String, Object>(valueName, key.GetValue(valueName));
                        list.Add(pair);
                    }
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("Key {0} does not exist.", subKeyFullName);
                }
            }
            catch (Exception e)
            {
                // Reuses the subkey-names wording, so a failure here reads in the log like a
                // GetSubKeyNames failure.
                String message = StringHelper.SafeFormat("Unable to get all subkey names of registry key: {0}\\{1}.", (isHKLM ? Registry.LocalMachine.Name : Registry.CurrentUser.Name), subKeyName);
                HealthCheckLogger.Logger.LogToReport(e.Message);
                HealthCheckLogger.Logger.LogToReport(e.StackTrace);
                throw new RegistryOperationFailedException(message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Turns one value into display text by its registry kind: binary values are decoded as
        /// text, DWORD values get decimal plus hex, and the string kinds, QWORD and Unknown use
        /// ToString.
        /// </summary>
        private static String ConvertValueToString(RegistryKey key, String valueName)
        {
            switch (key.GetValueKind(valueName))
            {
                case RegistryValueKind.Binary:
                    return ConvertFromBinary(key.GetValue(valueName));

                case RegistryValueKind.DWord:
                    return ConvertFromDword(key.GetValue(valueName));

                case RegistryValueKind.Unknown:
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                case RegistryValueKind.MultiString:
                case RegistryValueKind.QWord:
                    return key.GetValue(valueName).ToString();

                // Any other kind, such as None, gives a descriptive line instead of stopping the
                // dump. The exception object is created only to supply that message and is never
                // thrown.
                default:
                    return new RegistryOperationFailedException(String.Format("Value name {0} of kind {1} is unexpected.", valueName, key.GetValueKind(valueName).ToString())).Message;
            }
        }

        /// <summary>
        /// Decodes bytes as UTF-16 little-endian text, which is how the add-in's name is found
        /// inside binary DisabledItems entries. A non-byte[] object fails the cast and falls back
        /// to ToString. Null passes the cast, GetString rejects it, and the method returns the
        /// literal text null.
        /// </summary>
        internal static String ConvertFromBinary(Object rawValue)
        {
            try {
                return Encoding.Unicode.GetString((byte[])rawValue);
            } catch (Exception) {
                // ignore; just return ToString() below
            }
            return rawValue != null ? rawValue.ToString() : "null";
        }

        /// <summary>
        /// Formats a DWORD for display. Worked values: 7 gives 7, 255 gives 255 (0xFF), and -1
        /// gives -1 (0xFFFFFFFF), because the registry returns DWORDs as signed int. Any object
        /// that is not an int is printed with its type name.
        /// </summary>
        private static String ConvertFromDword(Object rawValue)
        {
            String result;
            if (rawValue is int)
            {
                int intValue = (int)rawValue;
                // Single digits stay bare because their hex form would be the same.
                if (intValue >= 0 && intValue <= 9)
                {
                    result = intValue.ToString();
                }
                else
                {
                    result = String.Format("{0} (0x{1})", intValue, intValue.ToString("X"));
                }
            }
            else
            {
                result = String.Format("{0} (type: {1})", rawValue, rawValue.GetType().Name);
            }

            return result;
        }

        /// <summary>
        /// Replaces the first occurrence of the letters SOFTWARE, in any case, with
        /// SOFTWARE\Wow6432Node. So Software\A\Software\B becomes
        /// SOFTWARE\Wow6432Node\A\Software\B. The match is not tied to a whole path segment, and a
        /// path without those letters is returned unchanged.
        /// </summary>
        private static String ToWow64KeyName(String subKeyName)
        {
            Regex r = new Regex("SOFTWARE", RegexOptions.IgnoreCase);
            return r.Replace(subKeyName, "SOFTWARE\\Wow6432Node", 1);
        }
    }
}
