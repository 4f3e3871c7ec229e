/*
 * Reads the .jws workspace file found in an application home directory and maps each listed
 * project name to its .jpr path. Parsing happens once, in the constructor. Any JdevConfigException
 * leaves the workspace invalid with no project map, and every public member checks IsValid before
 * touching the map. WorkspaceProject resolves each project url against the application home
 * directory and requires the file to exist. GetProject builds a new JdevProject on each call, so
 * the .jpr and its binding files are parsed again every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    /// <summary>
    /// Class to encapsulate JDeveloper workspace structure, i.e. .jws file contents
    /// </summary>
    internal sealed class JdevWorkspace 
    {
        /// <summary>
        /// The extension of the Jdev workspace file
        /// </summary>
        public const string JdevWorkspaceFileExtension = ".jws";

        /// <summary>
        /// path to app home folder
        /// </summary>
        private string m_appHomeDirectory;

        /// <summary>
        /// whether or not this object is valid
        /// </summary>
        private bool m_isValid;

        /// <summary>
        /// map of projects with their names as index.
        /// </summary>
        private Dictionary<string, WorkspaceProject> m_projects;
              
        /// <summary>
        /// Constructor
        /// </summary>
        public JdevWorkspace( string appHomeFolder )
        {
            // The directory is kept because it is both where the .jws is searched and the base for
            // resolving project paths.
            m_appHomeDirectory = appHomeFolder;

            // Only JdevConfigException is caught here; LoadFile wraps other exceptions into that
            // type, so the constructor does not throw for a bad workspace.
            try
            {
                LoadFile();
                m_isValid = true;
            }
            catch (JdevConfigException e)
            {
                // extremely verbose logging 
                Logger.CommonLogger.LogVerbose( e, "JdevWorkspace ctor failed for " + appHomeFolder );

                // Also clears a project map that BuildProjectList may have partly filled before
                // failing.
                InitAsInvalid();
            }
        }

        /// <summary>
        /// Return a new instance of JdevProject for the specified project name.
        /// This method will return JdevProject.CreateInvalidInstance if project is not found.
        /// </summary>
        public JdevProject GetProject( string name )
        {
            // Names are matched exactly against the .jpr file names without extension.
            if (!IsValid || string.IsNullOrEmpty( name ))
            {
                return JdevProject.CreateInvalidInstance();
            }
            
            WorkspaceProject wp;
            if (!m_projects.TryGetValue( name, out wp ))
            {
                // this is expected:  Rather than checking if the project is in the workspace before calling this method,
                // call this method, and have it return an invalid instance if the project is not in the workspace
                Logger.CommonLogger.LogVerbose( "JdevProject.GetProject: project not in workspace: " + name );
                return JdevProject.CreateInvalidInstance();
            }

            // A fresh JdevProject on every call; nothing is cached here.
            return new JdevProject( wp.projectPath );
        }

        /// <summary>
        /// whether or not this object is valid for use
        /// </summary>
        public bool IsValid
        {
            get { return m_isValid; }
        }

        /// <summary>
        /// Return the names of the projects in this workspace
        /// </summary>
        public List<string> GetProjectList()
        {
            // An invalid workspace gives an empty list, not null.
            if (!this.IsValid)
            {
                return new List<string>();
            }

            // The order is the dictionary's enumeration order, which is not guaranteed to match
            // the .jws file.
            List<String> list = new List<String>( m_projects.Count );
            foreach (WorkspaceProject wp in m_projects.Values)
            {
                list.Add( wp.projectName );
            }

            return list;
        }

        /// <summary>
        /// Load all relevant .jws files, in order to understand this project model.
        /// </summary>
        private void LoadFile()
        {
            // A null, empty or nonexistent directory fails the load before any file search.
            if (String.IsNullOrEmpty( m_appHomeDirectory ))
            {
                throw new JdevConfigException( "Invalid app home directory" );
            }

            if (!Directory.Exists( m_appHomeDirectory ))
            {
                throw new JdevConfigException( "Invalid app home directory" );
            }

            // get the first file with .jws extension in the application-home directory
            string workspacePath = FileUtils.GetFileByExtension( m_appHomeDirectory, JdevWorkspaceFileExtension );
            // Null means no .jws file was found in the directory.
            if (workspacePath == null)
            {
                throw new JdevConfigException( ".jws file not found in app home directory." );
            }

            // XML and IO errors are wrapped so the constructor's catch handles them; configuration
            // errors pass through unchanged.
            try
            {
                // open document
                XmlDocument workspace = new XmlDocument();
                workspace.Load( workspacePath );

                BuildProjectList( workspace );
            }
            catch (JdevConfigException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new JdevConfigException( "JdevWorkspace.LoadFile failed", e );
            } 
        }

        /// <summary>
        /// Compute the list of all JDeveloper projects in this workspace. (.jws)
        /// </summary>
        /// <param name="doc">The loaded workspace document.</param>
        private void BuildProjectList(XmlDocument doc)
        {
            // Assigned before parsing, so after a later failure the map may be partly filled until
            // the constructor clears it.
            m_projects = new Dictionary<string, WorkspaceProject>(  );

            // retrieve nodes
            XmlNodeList apps = doc.DocumentElement.ChildNodes;

            // retrieve listOfChildren node
            XmlNode listOfChildren = JdevUtils.GetNode( apps, "list", "n", "listOfChildren" );        
            // The listOfChildren element is required; GetNode throws if it is missing.
            XmlNodeList childrenList = listOfChildren.ChildNodes; // data structure used to retrieve data.
            
            // populate projects info.
            foreach (XmlNode xn in childrenList)
            {
                // Children other than hash elements, such as comments, are logged and skipped.
                if (xn.Name == null || !xn.Name.Equals( "hash" ))
                {
                    Logger.CommonLogger.LogVerbose( "JdevWorkspace.BuildProjectList: Unexpected node found: " + xn.OuterXml );
                    continue;
                }

                // for now, we only care about url path to project file
                XmlNode urlNode = JdevUtils.GetNode( xn.ChildNodes, "url", "n", "URL" );
                // The throwing GetNode above means a hash entry without a url n="URL" element
                // fails the whole workspace, whereas a url element without a path attribute only
                // skips that entry.
                urlNode = urlNode.Attributes["path"];
                if (urlNode == null)
                {
                    Logger.CommonLogger.LogVerbose( "JdevWorkspace.BuildProjectList: path attribute not found: " );
                    continue;
                }

                // The constructor throws when the path is empty or the resolved .jpr file does not
                // exist, which also fails the whole workspace.
                WorkspaceProject item = new WorkspaceProject( urlNode.Value, m_appHomeDirectory ); // just a data structure
                
                // Two projects with the same file name collapse into one entry, and the later one
                // wins.
                m_projects[item.projectName] = item; // store project.
            }

            if (m_projects.Count == 0)
            {
                // A workspace with no usable project is treated as invalid.
                throw new JdevConfigException( "JdevWorkspace.BuildProjectList: no projects found" );
            }
        }

        /// <summary>
        /// set to "never-loaded" states
        /// </summary>
        private void InitAsInvalid()
        {
            m_isValid = false;
            m_projects = null;
        }
    }

    /// <summary>
    /// This is a helper class that contains information about a JDEV project.
    /// </summary>
    internal class WorkspaceProject
    {
        /// <summary>
        /// File name of the .jpr without extension, used both as the dictionary key and as the name
        /// listed by GetProjectList.
        /// </summary>
        internal string projectName;
        /// <summary>
        /// Absolute .jpr path handed to the JdevProject constructor.
        /// </summary>
        internal string projectPath;

        internal WorkspaceProject( string path, string parent )
        {
            if (String.IsNullOrEmpty( path ))
            {
                throw new JdevConfigException( "JdevWorkspace.WorkspaceChild: invalid path" );
            }
            
            // The url path from the .jws is resolved against the application home directory. For
            // example, "Model/Model.jpr" gives that file under the home directory, and the project
            // name "Model".
            projectPath = JdevUtils.ComputeJDevAbsolutePath( parent, path );
            if (!File.Exists( projectPath ))
            {
                throw new JdevConfigException( "JdevWorkspace.WorkspaceChild: invalid path" );
            }

            projectName = Path.GetFileNameWithoutExtension( projectPath );
        }
    }
}
