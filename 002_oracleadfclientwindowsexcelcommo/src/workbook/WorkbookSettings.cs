/*
 * Exposes a workbook's stored definition as typed properties, and writes changes back to the
 * metadata. Reads go through the metadata's Workbook object. Setters edit that object and hand it
 * back through ReserializeWorkbookDef; only ApplicationHomeFolder and Project raise
 * SettingChanged, and only when the value really differs. The web application root is kept on the
 * startup info, not in the stored definition. WorkbookDefComplete adds it to a freshly
 * deserialized copy, and SetWorkbookDefAfterEditing strips it before storing the definition and
 * restores it afterwards.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;

namespace oracle.adf.client.windows.excel.common.workbook
{
    /// <summary>
    /// Provides an interface to a retrieve and update internal settings that are associated with a workbook.
    /// 
    /// NOTE: Changes to any of these setting require a save to be performed.
    /// </summary>
    public sealed class WorkbookSettings
    {
        private WorkbookMetadata m_workbookMetadata;
        private WorkbookStartupInfo m_startupInfo;

        /// <summary>
        /// Creates the workbook settings from a workbook metadata.
        /// </summary>
        /// <param name="workbookMD">The metadata to use as a baseline.</param>
        /// <param name="startupInfo">The startup info object used during startup of workbook.</param>
        public WorkbookSettings(WorkbookMetadata workbookMD, WorkbookStartupInfo startupInfo)
        {
            m_workbookMetadata = workbookMD;
            m_startupInfo = startupInfo;
        }

        /// <summary>
        /// Object that maintains the settings.
        /// </summary>
        /// <value>The local workbook def.</value>
        /// <seealso cref="oracle.adf.client.windows.excel.common.compdef.Workbook" />
        private Workbook CachedWorkbookDef
        {
            get { return m_workbookMetadata.Workbook; }
        }

        public string ApplicationHomeFolder
        {
            get { return CachedWorkbookDef.ApplicationHomeFolder; }
            set
            {
                // The old value is captured before the write. The event is raised after
                // reserialization, with the new value read back from the definition.
                var workbookDef = CachedWorkbookDef;
                var oldValue = workbookDef.ApplicationHomeFolder;
                workbookDef.ApplicationHomeFolder = value;
                ReserializeWorkbookDef(workbookDef);
                OnRaiseSettingChanged(new WorkbookSettingChangedEventArgs("ApplicationHomeFolder", oldValue, workbookDef.ApplicationHomeFolder));
            }
        }

        public string WorkbookID
        {
            get { return CachedWorkbookDef.WorkbookID; }
        }

        public string Project
        {
            get { return CachedWorkbookDef.Project.Value; }
            set
            {
                // Same sequence as ApplicationHomeFolder: capture the old value, write,
                // reserialize, then notify.
                var workbookDef = CachedWorkbookDef;
                var oldValue = workbookDef.Project.Value;
                workbookDef.Project.Value = value;
                ReserializeWorkbookDef(workbookDef);
                OnRaiseSettingChanged(new WorkbookSettingChangedEventArgs("Project", oldValue, workbookDef.Project.Value));
            }
        }

        public string RemoteServletPath
        {
            get { return CachedWorkbookDef.RemoteServletPath; }
        }

        public ToolbarMenu RuntimeRibbonTabDef
        {
            // Reading this has a side effect: the first read creates a default ribbon definition
            // and reserializes the workbook.
            get
            {
                // Create the Runtime Ribbon definition if it does not already exist.
                if (CachedWorkbookDef.ToolbarMenu == null)
                {
                    var workbook = this.CachedWorkbookDef;
                    workbook.ToolbarMenu = XmlComponentUtils.CreateRuntimeRibbonDef();
                    ReserializeWorkbookDef(workbook);
                }
                return CachedWorkbookDef.ToolbarMenu;
            }
        }

        public WindowSize LoginWindowSize
        {
            get { return CachedWorkbookDef.Login.WindowSize; }
        }

        public string WebAppRoot
        {
            // The value is held only on the startup info. Setting it neither reserializes the
            // metadata nor raises SettingChanged.
            get { return m_startupInfo.AppRoot; }
            set { m_startupInfo.AppRoot = value; }
        }

        public string WebPagesFolder
        {
            get { return CachedWorkbookDef.WebPagesFolder; }
            set
            {
                // Unlike ApplicationHomeFolder and Project, this setter raises no SettingChanged.
                var workbookDef = CachedWorkbookDef;
                workbookDef.WebPagesFolder = value;
                ReserializeWorkbookDef(workbookDef);
            }
        }

        public string FullWebPagesFolder
        {
            get
            {
                // Recomputed from the current folder values on every read.
                return FileUtils.Combine(this.ApplicationHomeFolder, this.WebPagesFolder);
            }
        }
        
        public event EventHandler<WorkbookSettingChangedEventArgs> SettingChanged;

        private void OnRaiseSettingChanged(WorkbookSettingChangedEventArgs e)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave the field null.
            EventHandler<WorkbookSettingChangedEventArgs> handler = SettingChanged;

            // Event will be null if there are no subscribers 
            if (handler != null && e.IsChanged())
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Gets a deserialized fresh workbook definition.  Keep in mind that setting
        /// fields in the deserialized workbook definition will not change the current
        /// settings.
        /// </summary>
        private Workbook DeserializeWorkbookDef()
        {
            // The as cast yields null if the metadata does not deserialize to a Workbook.
            return m_workbookMetadata.Deserialize(typeof(Workbook)) as Workbook;
        }

        /// <summary>
        /// This function is used to serialize a new workbook definition to the metadata ("Workbook"
        /// element).
        /// </summary>
        /// <param name="workbookDef">Object to serialize.</param>
        private void ReserializeWorkbookDef(Workbook workbookDef)
        {
            // The startup mode only chooses the log level: verbose for None or Designtime, a
            // warning otherwise. The assignment below happens in every mode.
            StartupMode startupMode = m_startupInfo.Mode;
            if (startupMode == StartupMode.None || startupMode == StartupMode.Designtime)
            {
                Logger.CommonLogger.LogVerbose("Reserializing workbook metadata with mode: {0}", startupMode);
            }
            else
            {
                string message = string.Format("Reserialization detected for workbook metadata with mode: {0}", startupMode);
                Logger.CommonLogger.LogWarning(message);
            }

            m_workbookMetadata.Workbook = workbookDef;
        }

        private void SetWebAppRootInCompdef(Workbook workbookDef, string webAppRoot)
        {
            workbookDef.WebAppRoot = webAppRoot;
        }

        /// <summary>
        /// A fresh deserialization of the workbook definition.
        /// </summary>
        public Workbook WorkbookDef
        {
            // Each read returns a new object. Edits to it leave the settings untouched until it is
            // passed to SetWorkbookDefAfterEditing.
            get { return DeserializeWorkbookDef(); }
        }

        /// <summary>
        /// A fresh deserialization that also sets the WebAppRoot.
        /// The WebAppRoot is not serialized out because it is volatile.
        /// </summary>
        public Workbook WorkbookDefComplete
        {
            get
            {
                // The root comes from the startup info, so the copy carries the current value even
                // though the stored definition does not.
                var workbookDef = DeserializeWorkbookDef();
                SetWebAppRootInCompdef(workbookDef, this.WebAppRoot);
                return workbookDef;
            }
        }

        public List<WorkbookParameter> WorkbookParameters
        {
            get
            {
                // Copies into a new list, so adding or removing items does not alter the
                // definition. A null array gives an empty list.
                WorkbookParameter[] parameters = CachedWorkbookDef.Parameters;
                List<WorkbookParameter> parameterList = new List<WorkbookParameter>();
                if (parameters != null)
                {
                    parameterList.AddRange(parameters);
                }
                return parameterList;
            }
        }

        /// <summary>
        /// Serializes the workbook defintion back to the meta data. This should only be called
        /// after editing has successfully completed and config has been saved to disk.
        /// WebAppRoot is volatile - this api effectively restores it to its original value.
        /// </summary>
        public void SetWorkbookDefAfterEditing(oracle.adf.client.windows.excel.common.compdef.Workbook workbookDef)
        {
            // The order matters. The root moves to the startup info, the definition's root is
            // blanked so it is not stored, the definition is reserialized, and the root is
            // restored on the caller's object so the caller still sees it.
            string webAppRoot = workbookDef.WebAppRoot;
            this.WebAppRoot = webAppRoot;

            SetWebAppRootInCompdef(workbookDef, string.Empty);
            ReserializeWorkbookDef(workbookDef);
            SetWebAppRootInCompdef(workbookDef, webAppRoot);
        }
    }
}
