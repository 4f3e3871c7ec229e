using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.jdev {
    /// <summary>
    /// represents an ADFv3 workspace/application.
    /// caches necessary information from the .jws and .jpr files it contains.
    /// immutable after construction.  <see cref="IsValid"/> must be checked to guarantee
    /// 1) no exceptions in this class' methods and 2) non-empty lists.
    /// </summary>
    internal sealed class JdevWorkspace {
        private string m_appHomeDirectory;
        internal const string JdevWorkspaceFileExtension = ".jws";
        private bool m_isValid;
        private Dictionary<string, WorkspaceProject> m_projects;
        /// <summary>
        /// instantiate and preload from an ADFv3 workspace app home directory
        /// </summary>
        /// <param name="appHomeFolder"></param>
        internal JdevWorkspace(string appHomeFolder) {
            m_appHomeDirectory = appHomeFolder;

            try {
                LoadFile();
                m_isValid = true;
                return;
            }
            catch (JdevConfigException ex) {
                Logger.CommonLogger.LogVerbose(ex, "JdevWorkspace ctor failed for {0}", appHomeFolder);
                InitAsInvalid(ex);                
            }
        }

        internal JdevProject GetProject(string name) {
            JdevProject retObj;

            if (!IsValid || string.IsNullOrEmpty(name)) {
                retObj = JdevProject.CreateInvalidInstance();
            }
            else {
                WorkspaceProject wsp;
                if (!m_projects.TryGetValue(name, out wsp)) {
                    Logger.CommonLogger.LogVerbose("JdevProject.GetProject: project not in workspace: " + name);
                    retObj = JdevProject.CreateInvalidInstance();
                }
                else {
                    retObj = new JdevProject(wsp.ProjectPath);
                }
            }

            return retObj;
        }


        /// <summary>
        /// indicates whether we successfully loaded the workspace or not, and whether the projects list is valid and non-empty.
        /// must be checked before invoking methods on the instance.
        /// </summary>
        internal bool IsValid {
            get { return m_isValid; }
        }

        /// <summary>
        /// gets the list of available project names in the workspace.
        /// guaranteed non-null, and non-empty if <see cref="IsValid"/> is true.  may return an empty list if IsValid is false.
        /// </summary>
        /// <returns></returns>
        internal List<string> GetProjectList() {
            if (!IsValid) {
                return new List<string>();
            }

            var list = new List<string>(m_projects.Count);

            foreach (var workspaceProject in m_projects.Values) {
                list.Add(workspaceProject.ProjectName);
            }

            return list;
        }

        /// <summary>
        /// if IsValid is false, then this will contain the exception encountered while trying to load the file(s).
        /// </summary>
        internal JdevConfigException LastException { get; private set; }

        private void LoadFile() {
            if (string.IsNullOrEmpty(m_appHomeDirectory)) {
                throw new JdevConfigException("app home directory is null/empty");
            }

            if (!Path.IsPathRooted(m_appHomeDirectory)) {
                throw new JdevConfigException(StringHelper.SafeFormat("app home directory is not rooted: {0}", m_appHomeDirectory));
            }

            if (!Directory.Exists(m_appHomeDirectory)) {
                throw new JdevConfigException(StringHelper.SafeFormat("app home directory does not exist: {0}", m_appHomeDirectory));
            }

            // get .jws file
            var filePath = FileUtils.GetFileByExtension(m_appHomeDirectory, JdevWorkspaceFileExtension);

            if (filePath == null) {
                throw new JdevConfigException(".jws file not found in app home directory.");
            }

            try {
                Logger.CommonLogger.LogVerbose("Attempting to load {0}", filePath);
                var doc = JdevWorkspace.CreateXmlDocument();
                doc.Load(filePath);
                BuildProjectList(doc);
            }
            catch (JdevConfigException) {
                throw;
            }
            catch (Exception ex) {
                throw new JdevConfigException("Unable to load file: " + filePath, ex);
            }
        }

        private void BuildProjectList(XmlDocument doc) {           
            Logger.CommonLogger.LogVerbose("Parsing JWS file to find projects...");
            m_projects = new Dictionary<string, WorkspaceProject>();

            var node = JdevUtils.GetNode(doc.DocumentElement.ChildNodes, "list", "n", "listOfChildren");

            foreach (XmlNode childNode in node.ChildNodes ) {
                if (childNode.Name == null || !childNode.Name.Equals("hash")) {
                    Logger.CommonLogger.LogVerbose("Unexpected node found: {0}", childNode.OuterXml);
                    continue;
                }

                var urlNode = JdevUtils.GetNode(childNode.ChildNodes, "url", "n", "URL");

                node = urlNode.Attributes["path"];
                if (node == null) {
                    Logger.CommonLogger.LogVerbose("path attribute not found on url node: {0}", urlNode.OuterXml);
                    continue;
                }

                var proj = new WorkspaceProject(node.Value, m_appHomeDirectory);
                m_projects[proj.ProjectName] = proj;
            }

            if (m_projects.Count == 0) {
                throw new JdevConfigException("no projects found");
            }
        }

        private void InitAsInvalid(JdevConfigException ex) {
            m_isValid = false;
            m_projects = null;
            LastException = ex;
        }

        internal static List<string> GetProjectList(Workbook workbookDef) {
            if (workbookDef == null) {
                return new List<string>();
            }

            var workspace = new JdevWorkspace(workbookDef.ApplicationHomeFolder);
            return workspace.GetProjectList();
        }


        /// <summary>
        /// represents a jpr file contained in a jws file
        /// </summary>
        private class WorkspaceProject {
            internal WorkspaceProject(string path, string parent) {
                if (string.IsNullOrEmpty(path)) {
                    throw new JdevConfigException(StringHelper.SafeFormat("path is null/empty; parent: {0}", parent));
                }

                ProjectPath = JdevUtils.ComputeJDevAbsolutePath(parent, path);
                ProjectName = Path.GetFileNameWithoutExtension(ProjectPath);                
            }

            internal string ProjectName { get; private set; }
            internal string ProjectPath { get; private set; }
        }

        internal static XmlDocument CreateXmlDocument() {
            return new AdfdiXmlDocument();
        }


    }
}
