/*
 * Maps page definition usage ids to page definition XML files on disk, using the project's
 * registry (.cpx) files, which are read lazily. JdevProject adds registry files by path through
 * AddFile, and nothing is parsed until a lookup or the full list is requested. At that point each
 * DataBindingRegistryFile parses itself and calls RegisterUsage back into the shared m_usages
 * dictionary. GetPageDefinition resolves an id to a file under the ADFM source path or a Java
 * content path, and returns an empty PageDef instead of throwing when a step fails. Warnings about
 * failed registry files appear at most once per instance, and a missing page definition at most
 * once per usage id.
 */
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    using System.IO;
    using System.Text;
    using common.ui;
    using common_internal.util;
    using common.logging;
    using res;

    internal sealed class DataBindingRegistry
    {
        internal DataBindingRegistry(JdevProject project)
        {
            m_jdevProject = project;
            m_usages = new Dictionary<string, PageDefinitionUsage>();
        }

        #region Public Methods

        /// <summary>
        /// Returns an empty PageDef for a null id, an invalid project, an unknown id or a file
        /// found in none of the searched folders. A path that is too long yields a separate PageDef
        /// that carries the usage id and its dotted path, so the caller can report it.
        /// </summary>
        internal PageDef GetPageDefinition(string usageId)
        {
            if (usageId == null)
            {
                return PageDef.CreateEmptyPageDef();
            }

            if (!m_jdevProject.IsValid)
            {
                return PageDef.CreateEmptyPageDef();
            }

            PageDefinitionUsage pdu = FindUsage(usageId);
            if (pdu == null)
            {
                Logger.CommonLogger.LogVerbose("requested PageDefinitionUsage not found: {0}", usageId);
                // FindUsage returns null only after every pending registry file has been loaded,
                // so at this point the list of failed files is complete.
                ShowCpxWarning();
                return PageDef.CreateEmptyPageDef();
            }

            string path;
            try
            {
                path = CalculateFilePath(pdu);
            }
            catch (PathTooLongException)
            {
                Logger.CommonLogger.LogVerbose(
                    "page definition usage with id: {0} has path that is too long, path: {1}",
                    pdu.Id, pdu.Path);
                return PageDef.CreatePathTooLongPageDef(pdu.Id, pdu.Path);
            }

            if (path == null)
            {
                ReportPageDefNotFoundWarning(pdu);
                return PageDef.CreateEmptyPageDef();
            }
            // CalculateFilePath already ends the path in .xml, so this second change leaves it as
            // it is.
            path = Path.ChangeExtension(path, PageDefFileExtension);
            return new PageDef(pdu.Id, path);
        }

        /// <summary>
        /// Checks the cache first, then loads pending registry files one at a time and stops as
        /// soon as the id appears, leaving later files unread. Only a full pass without a hit sets
        /// m_loadingComplete, after which misses return null with no file access.
        /// </summary>
        private PageDefinitionUsage FindUsage(string usageId)
        {
            PageDefinitionUsage pdu;
            if (m_usages.TryGetValue(usageId, out pdu))
            {
                return pdu;
            }
            if (m_loadingComplete)
            {
                return null;
            }

            foreach (DataBindingRegistryFile file in m_registryFiles)
            {
                if (!file.LoadPending)
                {
                    continue;
                }
                file.Load();

                if (m_usages.TryGetValue(usageId, out pdu))
                {
                    return pdu;
                }
            }
            m_loadingComplete = true;
            return null;
        }

        private void ReportPageDefNotFoundWarning(PageDefinitionUsage pdu)
        {
            // m_pageDefWarnings is created on first use and only its keys are consulted, so a
            // later lookup of the same missing usage stays silent.
            if (m_pageDefWarnings == null || !m_pageDefWarnings.ContainsKey(pdu.Id))
            {
                MsgUtils.ReportWarning(DTErrors.WarningPagedefsFileNotFound.GetMessage(pdu.Id, pdu.Path));

                // Only warning once per usage.
                if (m_pageDefWarnings == null)
                {
                    m_pageDefWarnings = new Dictionary<string, PageDefinitionUsage>();
                }

                m_pageDefWarnings[pdu.Id] = pdu;
            }
        }

        /// <summary>
        /// Forces every remaining registry file to load so the list covers all usages. When two
        /// files register the same id, the later-loaded one wins because RegisterUsage overwrites
        /// it. The result is a new list, so callers can change it without touching the registry.
        /// </summary>
        internal List<PageDefinitionUsage> GetUsageList()
        {
            if (!m_loadingComplete)
            {
                LoadRemainingFiles();
            }
            var usageList = new List<PageDefinitionUsage>(m_usages.Count);
            foreach (PageDefinitionUsage pdu in m_usages.Values)
            {
                usageList.Add(pdu);
            }

            ShowCpxWarning();

            return usageList;
        }

        /// <summary>
        /// A file that failed to load is listed because LoadSucceeded stays false after a caught
        /// error. The shown flag is set even when nothing failed, so this check runs once per
        /// registry.
        /// </summary>
        private void ShowCpxWarning()
        {
            if (m_cpxWarningShown)
            {
                return;
            }
            var failedList = new List<string>();
            foreach (DataBindingRegistryFile file in m_registryFiles)
            {
                if (!file.LoadSucceeded)
                {
                    failedList.Add(file.Path);
                }
            }

            if (failedList.Count > 0)
            {
                var sb = new StringBuilder();
                foreach (string path in failedList)
                {
                    sb.Append(path).Append(System.Environment.NewLine);
                }
                oracle.adf.client.windows.common.ui.MsgUtils.ReportWarning(
                    null,
                    oracle.adf.client.windows.excel.designtime.res.DTErrors.DataBindingRegistryFileLoadingFailure.Message,
                    sb.ToString());
            }
            m_cpxWarningShown = true;
        }

        private void LoadRemainingFiles()
        {
            foreach (DataBindingRegistryFile file in m_registryFiles)
            {
                if (!file.LoadPending)
                {
                    continue;
                }
                file.Load();
            }
            m_loadingComplete = true;
        }

        #endregion Public Methods

        /// <summary>
        /// Turns a dotted usage path into a relative file path, then probes the ADFM source path
        /// first and each Java content path in order. For example, view.pageDefs.MainPageDef
        /// becomes view\pageDefs\MainPageDef.xml on Windows, and the first folder holding that file
        /// wins. Null means no folder has it.
        /// </summary>
        private string CalculateFilePath(PageDefinitionUsage pdu)
        {
            string path = pdu.Path;
            path = path.Replace('.', Path.DirectorySeparatorChar);
            path = Path.ChangeExtension(path, PageDefFileExtension);
            string ret1 = Path.Combine(m_jdevProject.AdfmSourcePath, path);
            if (LongPathUtils.FileExists(ret1))
            {
                return ret1;
            }

            foreach (string contentPath in m_jdevProject.JavaContentPaths)
            {
                string ret2 = Path.Combine(contentPath, path);
                if (LongPathUtils.FileExists(ret2))
                {
                    return ret2;
                }
            }

            Logger.CommonLogger.LogVerbose("PageDefinitionUsage not found. usage ID: {0}, path: {1}",
                pdu.Id, path);
            return null;
        }

        /// <summary>
        /// Only records the file; it is parsed later, on demand, by FindUsage or
        /// LoadRemainingFiles.
        /// </summary>
        internal void AddFile(string path)
        {
            var file = new DataBindingRegistryFile(this, path);
            m_registryFiles.Add(file);
        }

        /// <summary>
        /// Called back by DataBindingRegistryFile.Load for each usage it parses; an existing entry
        /// with the same Id is replaced.
        /// </summary>
        internal void RegisterUsage(PageDefinitionUsage pdu)
        {
            m_usages[pdu.Id] = pdu;
        }

        #region Private Fields

        private const string PageDefFileExtension = ".xml";
        private readonly List<DataBindingRegistryFile> m_registryFiles = new List<DataBindingRegistryFile>();
        private Dictionary<string, PageDefinitionUsage> m_pageDefWarnings;

        private bool m_cpxWarningShown;
        private Dictionary<string, PageDefinitionUsage> m_usages;
        private JdevProject m_jdevProject;
        private bool m_loadingComplete;

        #endregion Private Fields
    }
}
