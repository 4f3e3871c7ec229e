/*
 * Helpers for reading JDeveloper XML and paths. They find child elements by name and attribute
 * value, turn a project-relative or slash-prefixed drive path into an absolute one, and let the
 * user pick a page definition usage from a project.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    internal static class JdevUtils
    {
        /// <summary>
        /// Calling GetUsageList loads every pending registry file and may show the failed-file
        /// warning once. The usage whose Id matches currentUsageId is preselected, or null when
        /// none matches, and Picker may replace it through the ref argument.
        /// </summary>
        public static bool PickPageDefinitionUsage(JdevProject project, out PageDefinitionUsage usage, string currentUsageId)
        {
            List<PageDefinitionUsage> choices = project.GetUsageList();
            string title = DTResources.JdevPickPagedefTitle;
            string itemName = DTResources.JdevPickPagedefPrompt;

            usage = GetCurrentPageDefinitionUsage(choices, currentUsageId);

            return Picker.PickItem<PageDefinitionUsage>(choices, "Id", title, itemName, ref usage);
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive; null entries are skipped and the first
        /// match wins.
        /// </summary>
        private static PageDefinitionUsage GetCurrentPageDefinitionUsage(List<PageDefinitionUsage> choices, string currentUsageId)
        {
            return choices.Find(pdu => 
                pdu != null && string.Equals(pdu.Id, currentUsageId, StringComparison.Ordinal));
        }
        #region Static Methods

        internal static XmlNode GetNode(XmlNodeList nodes, string nodeName, string attrName, string attrValue)
        {
            return GetNode(nodes, nodeName, attrName, attrValue, true);
        }

        /// <summary>
        /// Returns the first element whose name and attribute value both match exactly and
        /// case-sensitively. When none matches, it returns null only if throwIfNotFound is false;
        /// otherwise the exception message names the element, for example &lt;hash
        /// n="javaContentSet"...
        /// </summary>
        internal static XmlNode GetNode(XmlNodeList nodes, string nodeName, string attrName, string attrValue,
                                  bool throwIfNotFound)
        {
            foreach (XmlNode node in nodes)
            {
                if (node.Name == null || !node.Name.Equals(nodeName))
                {
                    continue;
                }

                XmlNode attr = node.Attributes[attrName];
                if (attr != null && attr.Value != null && attr.Value.Equals(attrValue))
                {
                    return node;
                }
            }
            if (!throwIfNotFound)
            {
                return null;
            }
            throw new JdevConfigException(string.Format("Expected node not found: <{0} {1}=\"{2}\"...", nodeName, attrName, attrValue));
        }

        /// <summary>
        /// pathB is first stripped of a slash placed before a drive letter, then normalized and
        /// combined with basePath by FileUtils.
        /// </summary>
        internal static string ComputeJDevAbsolutePath(string basePath, string pathB)
        {
            string correctedPath = CorrectUnixStyleAbsolutePath(pathB);

            correctedPath = FileUtils.NormalizeJavaPath(correctedPath);

            return FileUtils.CombinePaths(basePath, correctedPath);
        }

        /// <summary>
        /// A path like "/C:/Users/..." is converted to "C:/Users/..." because
        /// .Net will not work with it in unix systems.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        internal static string CorrectUnixStyleAbsolutePath(string path)
        {
            if (path == null || path.Length < 3)
            {
                return path;
            }
            // For /C:/Users/x, index 0 is a slash and index 2 a colon, so the result is
            // C:/Users/x. A relative path such as src/ is returned unchanged.
            if ((path[0] == '/') && (path[2] == ':'))
            {
                return path.Substring(1);
            }
            return path;
        }
        #endregion Static Methods
    }
}
