/*
 * Reads a JDeveloper project (.jpr) file to find where ADF metadata and Java sources live, and
 * sets up the DataBindingRegistry that resolves page definitions from them. The constructor runs
 * the steps in a fixed order. First, LoadFile computes AdfmSourcePath and JavaContentPaths from
 * the .jpr XML. Then LoadDataBindingRegistry reads META-INF/adfm.xml under AdfmSourcePath and
 * registers each listed .cpx file, which needs AdfmSourcePath set first. Reading and parsing
 * errors in both steps surface as JdevConfigException, which the constructor stores in
 * LastException before resetting the object to an invalid, empty state. Lookups on an invalid
 * project return empty results instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    /// <summary>
    /// Signals a project configuration that cannot be read or lacks a required element.
    /// JdevUtils.GetNode throws it for a missing node, and the load steps wrap other errors in it.
    /// </summary>
    internal sealed class JdevConfigException : ApplicationException
    {
        public JdevConfigException(string msg)
            : base(msg)
        {
        }

        public JdevConfigException(string msg, Exception inner)
            : base(msg, inner)
        {
        }
    }

    internal sealed class JdevProject
    {
        /// <summary>
        /// IsValid becomes true only when both load steps finish without a JdevConfigException.
        /// </summary>
        internal JdevProject(string path)
        {
            m_jprFilePath = path;
            Initialize();
            try
            {
                LoadFile();
                LoadDataBindingRegistry();
                m_isValid = true;
            }
            catch (JdevConfigException ex)
            {
                // Kept so a caller can report why the project is invalid; the second Initialize
                // below drops any paths and registry files set before the failure.
                LastException = ex;
                Logger.CommonLogger.LogVerbose(ex, "JdevProject ctor failed for: {0}", path);

                // Otherwise, the user can use this instance to create a new properly initialized instance.
                Initialize();
            }

            Logger.CommonLogger.LogVerbose("created Jdev Project: {0}", path);
        }

        /// <summary>
        /// Used only by CreateInvalidInstance; it leaves IsValid false and both path members null.
        /// </summary>
        private JdevProject()
        {
            Initialize();
        }

        #region Public Properties

        public bool IsValid
        {
            get
            {
                return m_isValid;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// An invalid project answers with an empty PageDef without touching the registry.
        /// </summary>
        public PageDef GetPageDefinition(string usageId)
        {
            if (!IsValid)
            {
                return PageDef.CreateEmptyPageDef();
            }
            return m_dataBindingRegistry.GetPageDefinition(usageId);
        }

        /// <summary>
        /// On an invalid project the registry is the fresh one from Initialize with no files, so
        /// the list comes back empty.
        /// </summary>
        internal List<PageDefinitionUsage> GetUsageList()
        {
            return m_dataBindingRegistry.GetUsageList();
        }

        #endregion Public Methods

        #region Internal Properties

        internal string AdfmSourcePath
        {
            get
            {
                return m_adfmSourcePath;
            }
        }

        /// <summary>
        /// Returns the list itself, not a copy. It is null until LoadFile has run, and
        /// DataBindingRegistry probes it in order when looking for page definition files.
        /// </summary>
        internal List<string> JavaContentPaths
        {
            get
            {
                return m_javaContentPathList;
            }
        }

        internal JdevConfigException LastException { get; private set; }

        #endregion Internal Properties

        #region Private Methods

        /// <summary>
        ///     Calculate the list of paths that represent the Java content. This is the list of all source file
        ///     directories in the project.
        ///     This file does not support invoking from instances that are !IsValid.
        /// </summary>
        /// <param name="doc">
        ///     The root xmldoc for the Jdev project file (*.jpr). This document will have been
        ///     loaded previously.
        /// </param>
        private void CalculateJavaContentPathList(XmlDocument doc)
        {
            // Find the javaContentSet
            XmlNode node = JdevUtils.GetNode(doc.DocumentElement.ChildNodes, "hash", "n",
                "oracle.jdeveloper.model.PathsConfiguration", false);
            // PathsConfiguration and javaContentSet are looked up without throwing; if either is
            // missing, the default src/ folder is used below.
            if (node != null)
            {
                node = JdevUtils.GetNode(node.ChildNodes, "hash", "n", "javaContentSet", false);
            }
            // When javaContentSet has a constituent-sets list, the hash entries are read from that
            // list; otherwise they are read directly from javaContentSet.
            if (node != null)
            {
                XmlNode ccs = JdevUtils.GetNode(node.ChildNodes, "list", "n", "constituent-sets", false);
                if (ccs != null)
                {
                    node = ccs;
                }
            }

            m_javaContentPathList = new List<string>();

            // Example: for C:\work\App\App.jpr the default src/ is resolved against C:\work\App
            // through ComputeJDevAbsolutePath.
            if (node == null)
            {
                // If java content set is not found, we use the default path.
                const string defaultPath = "src/";

                string basePath = Path.GetDirectoryName(m_jprFilePath);
                string javaContentPath = JdevUtils.ComputeJDevAbsolutePath(basePath, defaultPath);

                m_javaContentPathList.Add(javaContentPath);
                return;
            }

            // We have the javaContentSet node. Now, generate the path list.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                // The foreach captured node.ChildNodes before the loop, so reusing the node
                // variable below does not change which children are visited.
                if (childNode.Name == null || !childNode.Name.Equals("hash"))
                {
                    continue;
                }

                // Search for something like this:  
                // <list n="url-path">
                //   <url path="${oracle.j2ee.http.port}/contentSets/Test/Task_Flows/xyz/src" encoding="url"/>
                // </list>
                node = JdevUtils.GetNode(childNode.ChildNodes, "list", "n", "url-path");

                // The GetNode call above uses the throwing overload, so a hash entry with no
                // url-path list raises JdevConfigException and the whole project load fails.
                // Entries whose first child is not a url element are only skipped.
                node = node.FirstChild;
                if (node == null || node.Name == null || !node.Name.Equals("url"))
                {
                    continue;
                }

                XmlNode uriNode = node.Attributes["path"];
                if (uriNode == null)
                {
                    continue;
                }

                string path = uriNode.Value;
                if (path == null)
                {
                    continue;
                }

                Logger.CommonLogger.LogVerbose("javaContentSet path found: " + path);

                // Each content path is resolved relative to the folder holding the .jpr file, the
                // same base used for the default.
                string basePath = Path.GetDirectoryName(m_jprFilePath);
                string javaContentPath = JdevUtils.ComputeJDevAbsolutePath(basePath, path);
                m_javaContentPathList.Add(javaContentPath);
            }

            Logger.CommonLogger.LogVerbose("paths found: " + m_javaContentPathList.Count);
        }

        /// <summary>
        ///     Calculate the ADF source path. This is the source directory that contains the cpx files.
        ///     This file does not support invoking from instances that are !IsValid.
        /// </summary>
        /// <param name="doc">
        ///     The root xmldoc for the Jdev project file (*.jpr). This document will have been
        ///     loaded previously.
        /// </param>
        private void CalculateAdfmSourcePath(XmlDocument doc)
        {
            string path = GetAdfmContentSetUrlPath(doc);

            if (path == null)
            {
                throw new JdevConfigException("JdevProject.CalculateAdfmSourcePath: path not found.");
            }

            // The content-set path is relative to the .jpr folder. For C:\work\App\App.jpr with
            // the default adfmsrc/, it points at the adfmsrc folder beside the project file.
            string basePath = Path.GetDirectoryName(m_jprFilePath);

            m_adfmSourcePath = JdevUtils.ComputeJDevAbsolutePath(basePath, path);
        }

        /// <summary>
        /// Walks ADFMSettings, then adfmContentSet, then url-path with the throwing GetNode. A
        /// missing level raises JdevConfigException, which is caught here so that the default
        /// adfmsrc/ is returned instead.
        /// </summary>
        private static string GetAdfmContentSetUrlPath(XmlDocument doc)
        {
            try
            {
                // Search for something like this:  
                // <hash n="oracle.adfdtinternal.model.ide.settings.ADFMSettings">
                //   <hash n="adfmContentSet">
                //      <list n="url-path" length="1">
                //        <url path="ADFmSrc/" encoding="url"/>
                XmlNode node = JdevUtils.GetNode(doc.DocumentElement.ChildNodes, "hash", "n",
                    "oracle.adfdtinternal.model.ide.settings.ADFMSettings");

                node = JdevUtils.GetNode(node.ChildNodes, "hash", "n", "adfmContentSet");

                node = JdevUtils.GetNode(node.ChildNodes, "list", "n", "url-path");

                // Only the first child of url-path is read; if it is not a url element, the
                // default folder is used.
                node = node.FirstChild;
                if (node == null || node.Name == null || !node.Name.Equals("url"))
                {
                    return DefaultAdfmContentSetDir;
                }

                return node.Attributes["path"].Value;
            }
            catch (JdevConfigException)
            {
                return DefaultAdfmContentSetDir;
            }
        }

        /// <summary>
        /// Rethrows JdevConfigException unchanged and wraps every other exception, such as a
        /// missing or malformed adfm.xml, so the constructor's single catch handles them all.
        /// </summary>
        private void LoadDataBindingRegistry()
        {
            try
            {
                LoadAdfmMetadataDirectory();
            }
            catch (JdevConfigException)
            {
                throw;
            }
            #pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception ex)
            #pragma warning restore CA1031 // Do not catch general exception types
            {
                throw new JdevConfigException("Unable to load the data bindings registries.", ex);
            }
        }

        /// <summary>
        /// Requires AdfmSourcePath, so it must run after LoadFile. Each DataBindingRegistry
        /// element's path is resolved against AdfmSourcePath and handed to the registry, which
        /// defers parsing. Elements without a path are logged and skipped.
        /// </summary>
        private void LoadAdfmMetadataDirectory()
        {
            string metaInfDir = "META-INF";
            // With AdfmSourcePath C:\work\App\adfmsrc, this reads
            // C:\work\App\adfmsrc\META-INF\adfm.xml on Windows.
            string dataBindingFileName = metaInfDir + Path.DirectorySeparatorChar + "adfm.xml";
            string dataBindingPath = Path.Combine(AdfmSourcePath, dataBindingFileName);

            Logger.CommonLogger.LogVerbose("Loading {0}", dataBindingPath);
            XmlDocument doc = JdevWorkspace.CreateXmlDocument();
            doc.Load(dataBindingPath);

            XmlNodeList nodeList = doc.DocumentElement.ChildNodes;

            int foundCount = 0;
            foreach (XmlNode node in nodeList)
            {
                if (!node.Name.Equals("DataBindingRegistry"))
                {
                    continue;
                }
                XmlNode path = node.Attributes["path"];
                if (path == null)
                {
                    Logger.CommonLogger.LogWarning("DataBindingRegistry node does not have path attribute.");
                    continue;
                }

                string pathValue = path.Value;
                if (pathValue == null)
                {
                    Logger.CommonLogger.LogWarning("DataBindingRegistry node's path is null.");
                    continue;
                }

                pathValue = JdevUtils.ComputeJDevAbsolutePath(AdfmSourcePath, pathValue);

                m_dataBindingRegistry.AddFile(pathValue);
                foundCount++;
            }
            // Finding no registry files is not an error: the project stays valid and every lookup
            // returns an empty PageDef.
            if (foundCount == 0)
            {
                Logger.CommonLogger.LogVerbose("No CPX files identified.");
            }
        }

        /// <summary>
        /// Checks that the file exists first, so a missing .jpr gets its own message. The ADFM path
        /// is computed before the Java content paths, and any non-config error is wrapped together
        /// with the file path.
        /// </summary>
        private void LoadFile()
        {
            Logger.CommonLogger.LogVerbose("Loading {0}", m_jprFilePath);
            if (!File.Exists(m_jprFilePath))
            {
                throw new JdevConfigException("JdevProject.LoadFile failed. File does not exist: " + m_jprFilePath);
            }

            try
            {
                XmlDocument doc = JdevWorkspace.CreateXmlDocument();
                doc.Load(m_jprFilePath);

                CalculateAdfmSourcePath(doc);
                CalculateJavaContentPathList(doc);
            }
            catch (JdevConfigException)
            {
                throw;
            }
            #pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception ex)
            #pragma warning restore CA1031 // Do not catch general exception types
            {
                throw new JdevConfigException("JdevProject.LoadFile failed for: " + m_jprFilePath, ex);
            }
        }

        /// <summary>
        ///     This method is invoked by the ctor to initilize member state.
        /// </summary>
        private void Initialize()
        {
            // Resets every member so a failed load leaves no partial paths. The new registry keeps
            // a reference to this project and checks IsValid on each lookup.
            m_isValid = false;
            m_dataBindingRegistry = new DataBindingRegistry(this);
            m_adfmSourcePath = null;
            m_javaContentPathList = null;
        }

        /// <summary>
        /// Gives callers a project that reports IsValid false without touching the file system.
        /// </summary>
        internal static JdevProject CreateInvalidInstance()
        {
            return new JdevProject();
        }

        /// <summary>
        /// For C:\work\App\App.jpr this returns App.
        /// </summary>
        public static string GetProjectNameFromProjectFilePath(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        #endregion Private Methods

        #region Private Fields

        private string m_jprFilePath;
        private DataBindingRegistry m_dataBindingRegistry;
        private string m_adfmSourcePath;
        private List<string> m_javaContentPathList;
        private bool m_isValid;

        #endregion Private Fields

        #region Constants

        private const string DefaultAdfmContentSetDir = "adfmsrc/";
        public const string JdevProjectFileExtension = ".jpr";

        #endregion Constants
    }
}
