/*
 * Builds the Filter string of open and save file dialogs from file filter types, in the order
 * given, e.g. "XML Files (*.xml)|*.xml|All Files (*.*)|*.*".
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common.res;

namespace oracle.adf.client.windows.common.ui
{
    /// <summary>
    /// File dialog filter strings.
    /// </summary>
    public static class FileFilter
    {
        /// <summary>
        /// Returns the filter string for the given types; a dialog's FilterIndex 1 is the first.
        /// </summary>
        public static string BuildString(params FileFilterType[] types)
        {
            var parts = new List<string>();
            foreach (FileFilterType type in types)
            {
                string pattern;
                string description;
                switch (type)
                {
                    case FileFilterType.Xml:
                        description = CommonResources.FileFilterXml;
                        pattern = "*.xml";
                        break;
                    case FileFilterType.Text:
                        description = CommonResources.FileFilterText;
                        pattern = "*.txt";
                        break;
                    case FileFilterType.Xlsx:
                        description = CommonResources.FileFilterXlsx;
                        pattern = "*.xlsx";
                        break;
                    case FileFilterType.All:
                        description = CommonResources.FileFilterAll;
                        pattern = "*.*";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("types", type, string.Empty);
                }
                parts.Add(description + " (" + pattern + ")|" + pattern);
            }
            return string.Join("|", parts);
        }
    }
}
