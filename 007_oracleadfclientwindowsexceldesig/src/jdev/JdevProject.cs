/*
 * Parses a JDeveloper .jpr project file to find the ADFM source directory and the Java content
 * directories. It then reads META-INF/adfm.xml under the ADFM source directory and feeds each
 * registered .cpx file into a DataBindingRegistry. The constructor runs these steps in a fixed
 * order because loading the registry needs AdfmSourcePath. Internal failures are wrapped as
 * JdevConfigException so that one catch in the constructor covers them, leaving an invalid
 * instance whose fields are reset by Initialize. An invalid project answers requests for page
 * definitions or usages with empty results instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.res;   
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    /// <summary>
    /// Class to encapsulate JDeveloper project structure, i.e. .jpr file contents
    /// </summary>
    internal sealed class JdevProject
    {
        #region Data members

        /// <summary>
        /// The default location of adfmsrc, relative to the .jpr's directory
        /// </summary>
        private const string DefaultAdfmContentSetDir = "adfmsrc" + "/";

        /// <summary>
        /// The extension of the Jdev project file
        /// </summary>
        public const string JdevProjectFileExtension = ".jpr";

        /// <summary>
        /// Path to the JDev project file
        /// </summary>
        private string m_jprFilePath;

        /// <summary>
        /// Registry of the page definition usages read from the .cpx files.
        /// </summary>
        private DataBindingRegistry m_dataBindingRegistry;

        /// <summary>
        /// Path to the ADFM source directory (typically adfmsrc)
        /// </summary>
        private string m_adfmSourcePath;

        /// <summary>
        /// List of absolute java paths in this project (from javaContentSet element of .jpr)
        /// </summary>
        private List<String> m_javaContentPathList;
            
        /// <summary>
        /// Whether or not this project is valid for use
        /// </summary>
        private bool m_isValid;

        #endregion // Data members

        #region Methods

        /// <summary>
        /// Consructor.  Use for parsing JPR file.
        /// </summary>
        /// <param name="path">The path to the project JPR file.</param>
        internal JdevProject( string path )
        {
            // LoadFile and the path helpers read this field, so it must be set before the try
            // block; Initialize leaves it untouched.
            m_jprFilePath = path;

            // set to "not-parsed" defaults
            Initialize();

            // LoadFile must run first because it fills AdfmSourcePath and the Java content paths,
            // which registry loading and later page definition lookups depend on; m_isValid is set
            // only if both steps finish.
            try
            {
                LoadFile();
                LoadDataBindingRegistry();
                m_isValid = true;
            }
            catch (JdevConfigException e)
            {
                // extremely verbose logging 
                Logger.CommonLogger.LogVerbose( e, "JdevProject ctor failed for " + path );

                // Resetting discards partly computed paths and any usages already loaded, so an
                // invalid project never exposes half-read state.
                Initialize();
            }            
        }

        /// <summary>
        /// Private ctor for invalid instance
        /// </summary>
        private JdevProject()
        {
            // Skips all file access, giving an object whose IsValid is false and whose registry is
            // empty.
            Initialize();
        }

        /// <summary>
        /// Whether or not this object is valid.
        /// i.e. Whether or not it parsed the .jpr file successfully.
        /// </summary>
        public bool IsValid
        {
            get { return m_isValid; }
        }

        /// <summary>
        /// Return the PageDef for the given usage ID, or an empty PageDef if it cannot be found.
        /// </summary>
        public PageDef GetPageDefinition( string usageId )
        {
            // IsValid only says that the .jpr and adfm.xml were read. The registry also checks its
            // own validity, since a project can be valid while none of its .cpx files produced
            // usages.
            if (!IsValid)
            {
                return PageDef.CreateEmptyPageDef();
            }

            return m_dataBindingRegistry.GetPageDefinition( usageId );
        }

        /// <summary>
        /// Return a PageDef with empty contents.
        /// </summary>
        public PageDef CreateInvalidPageDefinition()
        {
            // Does not depend on this project's state; it always yields an empty PageDef.
            return PageDef.CreateEmptyPageDef();
        }

        /// <summary>
        /// Return the list of usages
        /// </summary>
        internal List<PageDefinitionUsage> GetUsageList()
        {
            // Always returns a list: an invalid project still has the fresh, empty registry
            // created by Initialize.
            return m_dataBindingRegistry.GetUsageList();
        }

        /// <summary>
        /// Directory for ADFM applications.
        /// </summary>
        internal string AdfmSourcePath
        {
            // Null until LoadFile succeeds, and null again after a failed load.
            get { return m_adfmSourcePath; }
        }

        /// <summary>
        /// List of absolute java paths in this project (from javaContentSet element of .jpr)
        /// </summary>
        internal List<String> JavaContentPaths
        {
            get { return m_javaContentPathList; }
        }

        /// <summary>
        /// Parse project properties file jpr and compute the list of absolute java content paths.
        /// If no javaContentSet is found, the default src directory is used.
        /// </summary>
        private void CalculateJavaContentPathList(XmlDocument doc)
        {
            // get javaContentSet node
            XmlNode node = JdevUtils.GetNode( doc.DocumentElement.ChildNodes, "hash", "n", "oracle.jdeveloper.model.PathsConfiguration", false );
            // The search goes PathsConfiguration, then javaContentSet, then constituent-sets, and
            // none of them is required. If javaContentSet exists without constituent-sets, its own
            // children are scanned instead. If PathsConfiguration exists without javaContentSet,
            // node ends up null and the default is used.
            if (node != null)
	        {
                node = JdevUtils.GetNode( node.ChildNodes, "hash", "n", "javaContentSet", false );
		        if (node != null)
		        {
                    XmlNode constituentSetNode = JdevUtils.GetNode( node.ChildNodes, "list", "n", "constituent-sets", false );
                    if (constituentSetNode != null)
	                {
                        node = constituentSetNode;
	                }                    
		        }
	        }

            m_javaContentPathList = new List<string>(  );

            // With no configured content set the list holds one entry: "src/" resolved against the
            // directory of the .jpr file.
            if (node == null)
            {
                // default
                string relativeSource = "src" + "/";
                string abs = JdevUtils.ComputeJDevAbsolutePath( Path.GetDirectoryName( m_jprFilePath ), relativeSource );
                m_javaContentPathList.Add( abs );
                return;
            }

            // get each constituentSet
            foreach (XmlNode constituentSetNode in node.ChildNodes)
            {
                // Reassigning node inside the loop does not disturb the enumeration, because
                // foreach already holds the child list it started with.
                if (constituentSetNode.Name != null && constituentSetNode.Name.Equals( "hash" ))
                {
                    // get url-path
                    node = JdevUtils.GetNode( constituentSetNode.ChildNodes, "list", "n", "url-path" );
                    // The GetNode call above uses the throwing overload, so a constituent set
                    // without a url-path list fails the whole project load. FirstChild is null for
                    // an empty list, and that set is then skipped.
                    node = node.FirstChild;

                    if (node != null && node.Name != null && node.Name.Equals( "url" ))
                    {
                        // Only the first url element of each set is used; sets whose url lacks a
                        // path attribute are skipped without logging.
                        node = node.Attributes["path"];
                        if (node != null)
                        {
                            string path = node.Value;
                            if (path != null) // valid path
                            {
                                Logger.CommonLogger.LogVerbose( "javaContentSet path found: " + path );

                                // convert to absolute path
                                string abs = JdevUtils.ComputeJDevAbsolutePath( Path.GetDirectoryName( m_jprFilePath ), path );

                                // add to list
                                m_javaContentPathList.Add( abs );
                            }
                        }
                    }
                }
            }

            Logger.CommonLogger.LogVerbose( "paths found: " + m_javaContentPathList.Count );
        }

        /// <summary>
        /// Calculate the absolute filesystem path to the ADFM source directory
        /// Try the default relative path.
        /// </summary>
        private void CalculateAdfmSourcePath(XmlDocument doc)
        {
            // get the relative url-path from .jpr
            string relative = GetAdfmContentSetUrlPath( doc );
            // A null here fails the project load; GetAdfmContentSetUrlPath falls back to
            // "adfmsrc/" when the settings are missing.
            if (relative == null)
            {
                string msg = "JdevProject.CalculateAdfmSourcePath: path not found.";
                throw new JdevConfigException( msg );
            }

            // compose the absolute path by using contents of .jpr and project location
            m_adfmSourcePath = JdevUtils.ComputeJDevAbsolutePath( Path.GetDirectoryName( m_jprFilePath ), relative);
        }

        /// <summary>
        /// Return the url-path value found in the .jpr file, or the default value if not found.
        /// </summary>
        private string GetAdfmContentSetUrlPath( XmlDocument doc )
        {
            // Only a missing ADFMSettings, adfmContentSet or url-path node, reported by GetNode as
            // JdevConfigException, falls back to the default. Other exceptions propagate to
            // LoadFile, which wraps them.
            try
            {
                XmlNode node = JdevUtils.GetNode(doc.DocumentElement.ChildNodes, "hash", "n", "oracle.adfdtinternal.model.ide.settings.ADFMSettings");
                node = JdevUtils.GetNode(node.ChildNodes, "hash", "n", "adfmContentSet");
                node = JdevUtils.GetNode(node.ChildNodes, "list", "n", "url-path");
                node = node.FirstChild;

                // An empty url-path list, or one whose first child is not a url element, also
                // yields the default.
                if (node == null || node.Name == null || !node.Name.Equals("url"))
                {
                    return DefaultAdfmContentSetDir;
                }

                // A url element lacking a path attribute raises here, outside the
                // JdevConfigException catch, so LoadFile reports the project as failed rather than
                // using the default.
                return node.Attributes["path"].Value;
            }
            catch (JdevConfigException)
            {
                // just return default
                return DefaultAdfmContentSetDir;
            }
        }
             
        /// <summary>
        /// Try to retrieve the appropriate /adfmsrc/META-INF/*.cpx file corresponding
        /// to this model.
        /// Stores the page definition usages in the binding registry.
        /// </summary>
        private void LoadDataBindingRegistry()
        {
            // Lets the constructor's single JdevConfigException catch also cover a missing or
            // malformed adfm.xml: configuration errors pass through unchanged, and anything else,
            // such as an IO or XML error, is wrapped with the original as inner exception.
            try
            {
                LoadAdfmMetadataDirectory();
            }
            catch (JdevConfigException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new JdevConfigException( "JdevProject.LoadDataBindingRegistry failed", e );
            }              
        }
             
        /// <summary>
        /// Read the adfm.xml file and load each .cpx file registered in it.
        /// </summary>
        private void LoadAdfmMetadataDirectory()
        {
            // get adfm path
            string relative = "META-INF" + Path.DirectorySeparatorChar + "adfm.xml";
            // adfm.xml is expected at META-INF/adfm.xml directly under the ADFM source directory;
            // Load throws if it is absent.
            string absolute = Path.Combine( AdfmSourcePath, relative );

            // parse the adfm.xml file
            XmlDocument doc = new XmlDocument();
            doc.Load( absolute );

            // retrieve nodes
            XmlNodeList apps = doc.DocumentElement.ChildNodes;

            // collect all .cpx files
            int countFoundPageDefinitions = 0;
            foreach (XmlNode xn in apps)
            {
                // load each .cpx file
                if (xn.Name.Equals( "DataBindingRegistry" ))
                {                    
                    // A missing path attribute fails the whole project load, unlike a failing .cpx
                    // file, which DataBindingRegistry.LoadFile only logs.
                    XmlNode nodePath = xn.Attributes["path"];
                    if (nodePath == null)
                    {
                        throw new JdevConfigException( "JdevProject.LoadAdfmMetadataDirectory failed. DataBindingRegistry node does not have path attribute." );
                    }

                    string path = nodePath.Value;
                    if (path == null)
                    {
                        throw new JdevConfigException( "JdevProject.LoadAdfmMetadataDirectory: path is null" );
                    }

                    // convert path (relative to the ADFM source directory) to absolute path
                    path = JdevUtils.ComputeJDevAbsolutePath( AdfmSourcePath, path );

                    // load .cpx file specified by path
                    m_dataBindingRegistry.LoadFile( path );
                    // Counts registry entries found in adfm.xml, not files that loaded
                    // successfully. Zero entries is only logged and leaves the project valid with
                    // an empty registry.
                    countFoundPageDefinitions++;
                }
            }

            if (countFoundPageDefinitions == 0)
            {
                Logger.CommonLogger.LogVerbose( "JdevProject.LoadAdfmMetadataDirectory: No CPX files loaded." );
            }
        }

        /// <summary>
        /// Load the .jpr file, in order to understand this project model.
        /// </summary>
        private void LoadFile()
        {
            // confirm existence of file
            if (!File.Exists( m_jprFilePath ))
            {
                // Checked first so a missing file gives a clear message instead of a wrapped IO
                // error.
                throw new JdevConfigException( "JdevProject.LoadFile failed. File does not exist: " + m_jprFilePath );
            }

            // load jdev project configuration
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load( m_jprFilePath );

                // AdfmSourcePath is computed before the Java content paths; either step may throw
                // and leave the project invalid.
                CalculateAdfmSourcePath( doc );
                CalculateJavaContentPathList( doc );
            }
            catch (JdevConfigException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new JdevConfigException( "JdevProject.LoadFile failed", e );
            }
        }

        /// <summary>
        /// Set initial values for fields.
        /// </summary>
        private void Initialize()
        {
            // Called at construction and after a failed load; creating a new registry drops every
            // usage loaded so far.
            m_isValid = false;
            m_dataBindingRegistry = new DataBindingRegistry( this );
            m_adfmSourcePath = null;
            m_javaContentPathList = null;
        }
        
        /// <summary>
        /// Create invalid instance
        /// </summary>
        internal static JdevProject CreateInvalidInstance()
        {
            // JdevWorkspace returns this for unknown project names, so callers always get an
            // object and test IsValid instead of checking for null.
            return new JdevProject();
        }

        /// <summary>
        /// Return the JDeveloper project name for the specified project file path. 
        /// </summary>
        public static string GetProjectNameFromProjectFilePath( string path )
        {
            // Example: "Model/Model.jpr" gives "Model", the same rule WorkspaceProject uses to
            // name projects.
            return Path.GetFileNameWithoutExtension( path );
        }

        #endregion // Methods
    }
}
