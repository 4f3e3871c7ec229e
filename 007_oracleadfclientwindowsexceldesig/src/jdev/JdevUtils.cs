/*
 * Static helpers shared by the workspace and project parsers. One lets the user choose a page
 * definition usage, one finds a child element by name and attribute value, and the others turn
 * JDeveloper url paths into file system paths joined to a base directory. GetNode's throwing
 * overload is what turns a missing required .jws or .jpr element into a JdevConfigException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    /// <summary>
    /// Just a class to hold static methods, helpful for JDevelpper OTBM class
    /// </summary>
    internal static class JdevUtils
    {
        /// <summary>
        /// Let the user pick a page definition usage of the specified project.
        /// </summary>
        public static bool PickPageDefinitionUsage( JdevProject project, out PageDefinitionUsage usage, string currentUsageId )
        {
            // The current usage is looked up in the same list shown to the user so it can be
            // preselected. The picker receives it by ref and may replace it with the user's
            // choice, and its boolean result is returned unchanged.
            List<PageDefinitionUsage> list = project.GetUsageList();
            string title = DTResources.JdevPickPagedefTitle;
            string prompt = DTResources.JdevPickPagedefPrompt;
            usage = GetCurrentPageDefinitionUsage( list, currentUsageId );

            return Picker.PickItem<PageDefinitionUsage>( 
                list, 
                PageDefinitionUsage.PropertyName_Id, 
                title, 
                prompt,
                ref usage );
        }

        /// <summary>
        /// Given the list from which the user can choose and the current usage ID, 
        /// pick the current best guess from the dialog from the list of choises.
        /// </summary>
        private static PageDefinitionUsage GetCurrentPageDefinitionUsage( List<PageDefinitionUsage> choices, string currentUsageId )
        {
            // Find returns the first matching usage, or null when none matches, which leaves the
            // picker without a preselection.
            return choices.Find(
                delegate( PageDefinitionUsage pdu )
                {
                    return ((pdu != null) && (CommonUtils.AreNullOrEqual( pdu.Id, currentUsageId )));
                } );
        }

        /// <summary>
        /// This is a simple tree-searching utility to find a specific node.
        /// </summary>
        internal static XmlNode GetNode( XmlNodeList nodes, string nodeName, string attrName, string attrValue )
        {
            // This form throws when nothing matches, so callers use it for elements the file must
            // contain.
            return GetNode( nodes, nodeName, attrName, attrValue, true );
        }

        /// <summary>
        /// This is a simple tree-searching utility to find a specific node.
        /// </summary>
        internal static XmlNode GetNode( XmlNodeList nodes, string nodeName, string attrName, string attrValue, bool throwIfNotFound )
        {
            // find the node with the specified values                
            foreach (XmlNode node in nodes)
            {                
                // Only the given list is scanned, not deeper descendants, and names and attribute
                // values are compared case-sensitively. For example, nodeName "hash", attrName "n"
                // and attrValue "javaContentSet" match <hash n="javaContentSet">.
                if (node.Name != null && node.Name.Equals( nodeName ))
                {
                    XmlNode attrNode = node.Attributes[attrName];
                    if (attrNode != null && attrNode.Value != null && attrNode.Value.Equals( attrValue ))
                    {
                        // found the node
                        return node;
                    }
                }
            }
                        
            if (throwIfNotFound)
            {
                string errMsg = "Expected node not found: <{0} {1}=\"{2}\"...";
                errMsg = string.Format( errMsg, nodeName, attrName, attrValue );
                
                throw new JdevConfigException( errMsg );
            }

            // Reached only when throwIfNotFound is false.
            return null;
        }

        /// <summary>
        /// Concatenate the specified arguments into a valid Java path relative to JDev project.
        /// </summary>
        internal static string ComputeJDevAbsolutePath( string basePath, string pathB )
        {
            // convert path slash-letter-colon[/fileSystemPath] to [driveLetter:/fileSystemPath] before
            // calling Path.Combine so that we can use it to concatenate an absolute filesystem path
            string concatCompatiblePath = CorrectUnixStyleAbsolutePath( pathB );

            // normalize java path using Windows path delimiters
            concatCompatiblePath = FileUtils.NormalizeJavaPath( concatCompatiblePath );

            // finally, concatenate
            return FileUtils.CombinePaths( basePath, concatCompatiblePath );            
        }

        /// <summary>
        /// This code corrects paths of the form slash-letter-colon,
        /// for example inputPath='/C:/path/to/file'.
        /// Then it returns the path without the leading slash, C:/path/to/file.
        /// </summary>
        private static string CorrectUnixStyleAbsolutePath( String path )
        {
            // Null and paths shorter than three characters cannot carry a drive prefix and are
            // returned unchanged.
            if (path == null || path.Length < 3)
            {
                return path;
            }

            // Example: "/C:/path/to/file" has '/' at index 0 and ':' at index 2, so it becomes
            // "C:/path/to/file". "/src" is left alone because index 2 is 'r'.
            if (path[0] == '/' && path[2] == ':')
            {
                // strip the leading /
                return path.Substring( 1 );
            }
            else
            {
                return path;
            }
        }

    }
}
