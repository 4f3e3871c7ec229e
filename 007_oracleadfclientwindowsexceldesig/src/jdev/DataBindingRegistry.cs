/*
 * Holds the page definition usages read from one or more .cpx files of a project, and turns a
 * usage ID into a PageDef located on disk. The owning JdevProject creates it and calls LoadFile
 * once per registered .cpx file, so usages from all files build up in one dictionary keyed by ID.
 * The project later asks for page definitions or for the full usage list. File lookup reads the
 * project's ADFM source path and Java content paths, so the project must have parsed its .jpr
 * first. Every failure path returns an empty PageDef rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.designtime.pagedef;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    /// <summary>
    /// This class is responsible for parsing and returning contents of .cpx files
    /// registered in adfm.xml.
    /// </summary>
    internal sealed class DataBindingRegistry
    {
        #region Data members

        /// <summary>
        /// The extension of page definition files
        /// </summary>
        private const string PageDefFileExtension = ".xml";

        /// <summary>
        /// dictionary of PageDefinitionUsages, stored by usage Id
        /// </summary>
        Dictionary<string, PageDefinitionUsage> m_usages;

        /// <summary>
        /// owning JdevProject
        /// </summary>
        JdevProject m_jdevProject;

        /// <summary>
        /// Whether or not this object is valid
        /// </summary>
        bool m_isValid;

        #endregion // Data members

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        internal DataBindingRegistry( JdevProject project )
        {
            m_jdevProject = project;
            // The dictionary starts empty, and IsValid stays false until a LoadFile call adds at
            // least one usage.
            m_usages = new Dictionary<string, PageDefinitionUsage>();
        }

        /// <summary>
        /// Whether or not this objct is valid for use
        /// </summary>
        internal bool IsValid
        {
            get { return m_isValid; }
        }

        /// <summary>
        /// Get the PageDef for the given usage ID
        /// </summary>
        internal PageDef GetPageDefinition( string usageId )
        {
            if (usageId == null)
            {
                return PageDef.CreateEmptyPageDef();
            }

            // Both the registry and its owning project must be valid, because the path search
            // below reads the project's ADFM source path and Java content paths, which stay null
            // when the project failed to parse.
            if ((!this.IsValid) || (!m_jdevProject.IsValid))
            {
                return PageDef.CreateEmptyPageDef();
            }

            PageDefinitionUsage pageDefUsage;
            if (!m_usages.TryGetValue( usageId, out pageDefUsage ))
            {                
                Logger.CommonLogger.LogVerbose( "DataBindingRegistry.GetPageDefinition: requested PageDefinitionUsage not found: " + usageId );
                return PageDef.CreateEmptyPageDef();
            }

            // A null path means no candidate file existed; CalculateFilePath has already logged
            // the usage ID and relative path.
            string path = CalculateFilePath( pageDefUsage );
            if (path == null)
            {
                // already logged
                return PageDef.CreateEmptyPageDef();
            }

            // filename will be the same, but with a different extension
            path = Path.ChangeExtension( path, PageDefFileExtension );

            return new PageDef( pageDefUsage.Id, path );
        }

        /// <summary>
        /// Return the list of usages
        /// </summary>
        internal List<PageDefinitionUsage> GetUsageList()
        {
            // Copies the values into a new list so callers can sort or change it without touching
            // the dictionary; the order is not guaranteed to follow the .cpx file.
            List<PageDefinitionUsage> ret = new List<PageDefinitionUsage>( m_usages.Count );
            foreach (PageDefinitionUsage pdu in m_usages.Values)
            {
                ret.Add( pdu );
            }
            return ret;
        }

        /// <summary>
        /// Compute the path of the page definition file.
        /// Check adfmsrc directory relative to .jpr.
        /// If not found, check each java content path.
        /// </summary>
        private string CalculateFilePath( PageDefinitionUsage pdu )
        {
            // The dot-delimited path becomes a relative file path:
            // "ProcCustomersAssy.Customer.ProjectPageDefs.ProcCustomersAssy" turns into
            // ProcCustomersAssy\Customer\ProjectPageDefs\ProcCustomersAssy after the replace, and
            // ".xml" is then appended because no dot is left.
            string path = pdu.Path;

            // convert to path using OS directory separator
            path = path.Replace( '.', Path.DirectorySeparatorChar );

            // concatenate extension
            path = Path.ChangeExtension( path, PageDefFileExtension );

            // compute absolute path by checking adfmsrc
            string possiblePath = Path.Combine( m_jdevProject.AdfmSourcePath, path );
            // The ADFM source directory is searched first, so a file there wins over a file with
            // the same relative path under a Java content directory.
            if (File.Exists( possiblePath ))
            {
                return possiblePath;
            }
            
            // check each java content path
            foreach (string contentPath in m_jdevProject.JavaContentPaths)
            {
                // Content paths are tried in the order they were read from the .jpr, and the first
                // existing file is returned.
                possiblePath = Path.Combine( contentPath, path );
                if (File.Exists( possiblePath ))
                {
                    return possiblePath;
                }
            }

            // not found
            string s = "PageDefinitionUsage not found. usage ID: {0}, path: {1}";
            Logger.CommonLogger.LogVerbose( s, pdu.Id, path );

            return null;              
        }

        /// <summary>
        /// Load the specified cpx file pointed to by path.
        /// </summary>
        internal void LoadFile( string path )
        {
            // Validity is recomputed after each call from the total usage count, so once any file
            // has contributed usages the registry stays valid even if a later file fails.
            try
            {
                // Every exception is logged and swallowed, so one broken .cpx file does not stop
                // the project from loading the others.
                LoadFile_Private( path );
            }
            catch (Exception e)
            {
                Logger.CommonLogger.LogVerbose( e, "DataBindingRegistry.LoadFile failed: " + path );
                // don't rethrow: will be handled in following logic
            }

            // valid if any usages were added
            m_isValid = (m_usages.Count > 0);
        }        

        /// <summary>
        /// Private implementation of LoadFile
        /// </summary>
        private void LoadFile_Private( string path )
        {
            XmlDocument doc = new XmlDocument();
            // Load throws for a missing or malformed file; LoadFile catches it.
            doc.Load( path );

            // retrieve nodes
            XmlNodeList apps = doc.DocumentElement.ChildNodes;

            // retrieve pageDefinitionUsages node
            XmlNode node = null;
            // Only direct children of the root element are searched, and the first element named
            // pageDefinitionUsages is used.
            foreach (XmlNode tmpNode in apps)
            {
                if (tmpNode.Name.Equals("pageDefinitionUsages"))
                {
                    node = tmpNode;
                    break;
                }
            }
            if (node == null)
            {
                String msg = "The .cpx file has no 'pageDefinitionUsages' node. File: " + path;
                // A missing node is treated as a configuration error; usages already read from
                // earlier files are kept.
                throw new JdevConfigException( msg );
            }

            // read all usages into dictionary
            foreach (XmlNode child in node.ChildNodes)
            {                
                // Create throws for a child lacking a non-empty id or path. That stops reading the
                // rest of this file, while usages already added stay in the dictionary.
                PageDefinitionUsage usage = PageDefinitionUsage.Create( child );
                // Indexer assignment means a duplicate ID, within one file or across files,
                // replaces the earlier usage instead of throwing.
                m_usages[usage.Id] = usage;
            }
        }

        #endregion // Methods
    }
}
