/*
 * Drives one spreadsheet workbook's connection to a server web application over its whole life.
 * Initialize runs a fixed sequence: it sorts the sheets into reserved cache sheets and user
 * sheets, and reads settings, prompting for the server address if it is empty. It then builds the
 * login handler and binding context, loads text bundles, ribbon, cell menu and task panes, wraps
 * each user sheet that names a page definition in a DIWorksheet, and activates the one on screen.
 * Terminate releases task panes, bundles, sheets, menus, caches and the binding context and sets
 * IsTerminated, and ReInitializeWorkbook chains clear data, logout, terminate and a fresh
 * Initialize. Ribbon commands such as about, clear data, edit options, login, logout and exit test
 * mode, and the workbook events for save, close and shutdown, all work on the shared fields built
 * during initialization.
 */
#region Imports

using System;
using System.Collections.Generic;

using System.Reflection;
using System.Text;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.exception;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.validation;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;

#endregion

/// <summary>
/// Controls the runtime add-in for Oracle ADF DI.
/// </summary>
/// <remarks>
/// <p>
/// Invoked when workbook's ADFDIRTConnector add-in sends "connect"
/// events. 
/// </p>
/// <pr>
/// Responsible for:
/// - parsing of worksheet specifications
/// - ribbon UI creation
/// - context menu creation
/// </p>
/// </remarks>


namespace oracle.adf.client.windows.excel.runtime
{
    /// <summary>
    /// Controls the runtime add-in for Oracle ADF DI.
    /// 
    /// <p>
    /// Invoked when workbook's ADFDIRTConnector add-in sends "connect"
    /// events. 
    /// </p>
    /// <pr>
    /// Responsible for:
    /// - parsing of worksheet specifications
    /// - ribbon UI creation
    /// - context menu creation
    /// </p>
    /// </summary>
    public sealed class ExcelController : IDisposable, IEventListener
    {
        #region Constants

        /// <summary>
        /// Upper bound on how many entries of the workbook definition's bundle array
        /// InitializeResourceBundles looks at. With 25 declared bundles a warning is logged and
        /// only indexes 0 to 19 are processed, so bundles 20 to 24 are never loaded or cached.
        /// </summary>
        private const int MaxNumResourceBundles = 20;
        
        #endregion

        #region Private Methods


        #region Exit Test Mode Methods

        /// <summary>
        /// Exit runtime UI (test mode) and re-enable designtime UI.
        /// </summary>
        /// <param name="context">the current context</param>
        public void ExitTestMode(
            string context)
        {
            // Leaves test mode in a fixed order: check edit state, require the current mode to be
            // Testmode, tear down all runtime state, switch the shared startup info to Designtime,
            // and only then hand control back through the callback given to the constructor.
            Logger.CommonLogger.LogVerbose("entry");

            // ask user if it is ok to discard any pending changes
            if (DialogUtils.DisallowCommandIfEditMode(context))
                return;

            // Any other mode just logs and returns, so calling this outside test mode leaves
            // runtime state untouched.
            if (m_startupInfo.Mode != StartupMode.Test)
            {
                Logger.CommonLogger.LogVerbose("Unexpected mode: {0}", m_startupInfo.Mode);
                return;
            }

            // first terminate ourself
            Terminate();

            // Terminate has already run at this point, so the callback below sees a controller
            // whose sheets, caches and binding context are released and whose startup info already
            // reads Designtime.
            Logger.CommonLogger.LogVerbose("set mode to Designtime");
            m_startupInfo.Mode = StartupMode.Designtime;

            Logger.CommonLogger.LogVerbose("invoke: {0}", ExitTestModeCallback.Method.Name);
            ExitTestModeCallback.Invoke();
            Logger.CommonLogger.LogVerbose("exit");
        }

        #endregion

        #region Workbook Add-In Queries




        /// <summary>
        /// Builds a fresh manager over the task pane collection passed to the constructor.
        /// Terminate releases and nulls it, so each Initialize after a reinitialize creates a new
        /// one.
        /// </summary>
        private void CreateTaskPaneManager()
        {
            m_taskPaneManager = new TaskPaneManager(Workbook, m_taskPanes);
        }

        private List<ExcelWorksheet> InitializeWorksheets()
        {
            List<ExcelWorksheet> sheets = new List<ExcelWorksheet>();
            // The scan and any sheet creation run with screen updating off, so creating up to four
            // hidden sheets does not repaint the workbook.
            ExcelApplication.Instance.InvokeWithNoScreenUpdating(
                () =>
                {
                    foreach (ExcelWorksheet sheet in Workbook.GetWorksheets())
                    {
                        string sheetName = sheet.Name;
                        // Names are matched ignoring case, so a sheet named _adfdi_lov is still
                        // taken as the LOV cache. Reserved sheets never reach the returned list,
                        // which holds only the sheets that may become DI worksheets.
                        if (sheetName.Equals("_ADFDI_Metadata", StringComparison.OrdinalIgnoreCase))
                        {
                            // skip _ADFDI_Metadata sheet since we're getting _ADFDI_BCMetadata
                        }
                        else if (sheetName.Equals("_ADFDI_BCMetadata", StringComparison.OrdinalIgnoreCase))
                        {
                            m_bcMetadataCache = new BindingContainerMetadataCache(sheet);
                        }
                        else if (sheetName.Equals("_ADFDI_LOV", StringComparison.OrdinalIgnoreCase))
                        {
                            m_lovCache = new LovCache(sheet);
                        }
                        else if (sheetName.Equals("_ADFDI_WorkbookData", StringComparison.OrdinalIgnoreCase))
                        {
                            m_workbookCache = new WorkbookCache(sheet);
                        }
                        else if (sheetName.Equals("_ADFDI_DynamicTable", StringComparison.OrdinalIgnoreCase))
                        {
                            m_dynamicDEGCache = new DynamicDataEntryGridCache(sheet);
                        }
                        else
                        {
                            sheets.Add(sheet);
                        }
                    }

                    // Any of the four cache sheets the scan did not find is created as a hidden
                    // sheet, so after this block all four cache fields are non-null; the
                    // runtime-mode flag is passed to each creation call. The null checks rely on
                    // TerminateCaches having cleared these fields before a reinitialize; a cache
                    // object left over from an earlier run would otherwise be reused.
                    bool showCreate = IsRuntimeMode;
                    if (m_workbookCache == null)
                    {
                        m_workbookCache = new WorkbookCache(Workbook.CreateHiddenWorksheet(
                                "_ADFDI_WorkbookData", showCreate));
                    }
                    if (m_lovCache == null)
                    {
                        m_lovCache = new LovCache(Workbook.CreateHiddenWorksheet(
                                "_ADFDI_LOV", showCreate));
                    }
                    if (m_bcMetadataCache == null)
                    {
                        m_bcMetadataCache = new BindingContainerMetadataCache(Workbook.CreateHiddenWorksheet(
                                "_ADFDI_BCMetadata", showCreate));
                    }
                    if (m_dynamicDEGCache == null)
                    {
                        m_dynamicDEGCache = new DynamicDataEntryGridCache(Workbook.CreateHiddenWorksheet(
                                "_ADFDI_DynamicTable", showCreate));
                    }
                });
            return sheets;
        }

        /// <summary>
        /// Builds the login handler, tamper check handler and binding context from the startup
        /// info's app root and the workbook settings, so InitializeSettings must have run first. A
        /// null app root aborts with ArgumentNullException, which Initialize answers with Terminate
        /// and a rethrow.
        /// </summary>
        private void InitializeBindingContext()
        {
            String webAppRoot = WebAppRootUrl;
            if (webAppRoot == null)
                throw new ArgumentNullException("webAppRoot");

            String servletPath = m_workbookSettings.RemoteServletPath;
            int width = m_workbookSettings.LoginWindowSize.Width;
            int height = m_workbookSettings.LoginWindowSize.Height;
            // In test mode the login handler is told to suppress its UI, and the tamper check
            // status is set to pass before any request is made.
            bool suppressUI = (m_startupInfo.Mode == StartupMode.Test);

            if (m_loginHandler != null)
                m_loginHandler.Dispose();
            m_loginHandler = new WebAppLogin(webAppRoot, servletPath, servletPath,
                width, height, suppressUI);

            // don't want to send user credentials as part of tamper check request
            string tamperCheckURI = InternetUtils.CombineUri(webAppRoot, m_workbookSettings.RemoteServletPath);
            m_tamperCheckHandler = new TamperCheckHandler(this, m_workbookSettings.WorkbookID);

            // when on test mode, no need to check till the first the first
            // connection attempt is done.
            if (suppressUI)
            {
                m_tamperCheckHandler.TamperCheckStatus = TamperCheckStatus.Bypassed;
            }

            // frame id is used for keeping cookies in-sync
            String frameId = GenerateWorkbookFrameId();

            // The current context's SessionEstablished handler is removed before the field is
            // replaced. Otherwise BindingContextEventsAreHooked would stay true,
            // HookBindingContextEvents below would skip the new context, and the old context would
            // keep calling this controller.
            UnhookBindingContextEvents();

            m_bindingContext = new ADFBindingContext(
                tamperCheckURI,
                m_loginHandler,
                m_tamperCheckHandler,
                frameId);

            // The login handler and binding context point at each other: the context is built with
            // the handler, and the handler then gets the context as its session handler. A new
            // version checker is made on every call, so its state lasts only until the next
            // reinitialize.
            m_loginHandler.SessionHandler = m_bindingContext;
            VersionChecker = new ClientServerVersionChecker();
            
            HookBindingContextEvents();

        }



        /// <summary>
        /// Gather workbook parameters metadata into hashset.
        /// </summary>
        private void InitializeWorkbookParameterMD()
        {
            // The set is created only when at least one parameter is declared; with none it stays
            // null and FindWorkbookParameter answers false for every name. Duplicate names
            // collapse into one entry, and lookups use the default string comparer, so they are
            // case-sensitive.
            List<WorkbookParameter> paramsList = m_workbookSettings.WorkbookParameters;
            if (paramsList != null && paramsList.Count > 0)
            {
                m_workbookParameterSet = new HashSet<String>();
                foreach (WorkbookParameter entry in paramsList)
                {
                    m_workbookParameterSet.Add(entry.Parameter);
                }
            }
        }

        #endregion




        /// <summary>
        /// Retrieves the server resource bundles and the provided resource
        /// bundle resources baked in with this workbook.
        /// </summary>
        private void InitializeResourceBundles()
        {
            // Fills m_resourceBundles alias by alias. It prefers a copy cached in the workbook
            // data sheet, asks the server only on a cache miss, and writes server results back
            // into that cache so later loads need no round trip. It needs m_bindingContext and
            // m_workbookCache, which is why Initialize calls it after InitializeBindingContext and
            // InitializeWorksheets.
            if (m_workbookSettings == null || m_workbookSettings.WorkbookDef == null)
                return;
            
            Workbook workbookDef = m_workbookSettings.WorkbookDef;
            ResourceBundle[] bundleArr = workbookDef.Resources;
            // A null array and an empty one both return before the dictionary is created, so on a
            // fresh start GetResourceBundleString then reports every alias except _ADFDIres as not
            // found.
            int count = bundleArr == null ? 0 : bundleArr.Length;
            if (bundleArr == null || count == 0)
            {
                Logger.CommonLogger.LogVerbose("No custom resource bundles registered.");
                return;
            }

            Logger.CommonLogger.LogVerbose("Custom resource bundles registered: {0}", count);

            m_resourceBundles = new Dictionary<string, Dictionary<string,string>>();

            if (count > MaxNumResourceBundles)
            {
                Logger.CommonLogger.LogWarning(
                    RTErrors.ResourceBundleCountExceededWarning.GetMessage(
                        MaxNumResourceBundles, count));
            }

            for (int indx = 0; indx < count && indx < MaxNumResourceBundles; indx++)
            {
                ResourceBundle bundle = bundleArr[indx];

                // Bundles with a null or empty alias are skipped, and for a repeated alias only
                // the first occurrence is kept. For example, aliases A, A, B load A from index 0
                // and then B, and the second A only produces a verbose log line.
                if (string.IsNullOrEmpty(bundle.Alias) ||
                    m_resourceBundles.ContainsKey(bundle.Alias))
                {
                    Logger.CommonLogger.LogVerbose("skipping bundle: {0}", bundle.Alias == null ? "null" : bundle.Alias);
                    continue;
                }
                Dictionary<string, string> rBundle = null;

                // check for cached resource bundle
                if (m_workbookCache != null &&
                    m_workbookCache.FindResourceBundle(bundle.Alias, out rBundle))
                {
                    Logger.CommonLogger.LogVerbose("using cached bundle: {0} ({1} values)",
                        bundle.Alias, rBundle.Count);
                }
                else
                {
                    // A missing server bundle does not stop the loop. In runtime mode it is only
                    // logged, in other modes the user sees a warning, and the alias is left out of
                    // the active set and not cached.
                    try
                    {
                        Logger.CommonLogger.LogVerbose("request bundle from server: {0}={1}",
                            bundle.Alias, bundle.Class);
                        // allow attempt, session availability checked by this method
                        rBundle = m_bindingContext.GetResourceBundle(bundle.Class);
                    }
                    catch (MissingResourceBundleException ex)
                    {
                        if (m_startupInfo.Mode == StartupMode.Runtime)
                            Logger.CommonLogger.LogWarning(ex, bundle.Class);
                        else
                            MsgUtils.ReportWarning(ex);
                        rBundle = null;
                    }

                    // cache it
                    if (m_workbookCache != null && rBundle != null)
                        m_workbookCache.CacheResourceBundle(bundle.Alias, rBundle);
                }

                // add it to active cache
                if (rBundle != null)
                    m_resourceBundles.Add(bundle.Alias, rBundle);
            }

            // The alias _ADFDIres is handled differently: when its dictionary is non-empty its
            // values replace the client framework strings through RTWorkbookContext. Afterwards
            // GetResourceBundleString serves that alias from RTExpressionResources rather than
            // from this dictionary.
            if (m_resourceBundles.ContainsKey("_ADFDIres"))
            {
                Dictionary<string, string> frameworkResource = m_resourceBundles["_ADFDIres"];

                // add framework resource bundle
                if (frameworkResource != null && frameworkResource.Count > 0)
                {
                    RTWorkbookContext.OverrideResources.Overrides = frameworkResource;
                    Logger.CommonLogger.LogVerbose("override client framework bundle: {0} ({1} values)",
                        "_ADFDIres", frameworkResource.Count);
                }
                else
                    Logger.CommonLogger.LogVerbose("ignored override: null or count=0");

                // remove it from the resource bundles, don't want to use it outside of RTWorkbookContext
                m_resourceBundles.Remove("_ADFDIres");
            }
        }

        /// <summary>
        /// Ask menu (editWebAppRoot) to confirm change, update settings, and
        /// clear workbook data.
        /// </summary>
        /// <param name="oldWebAppRoot">the previous value of web application root</param>
        private void ConfirmWebAppRootChange(string oldWebAppRoot)
        {
            // ask user if it is ok to discard all workbook data
            string confirmTitle = RTWorkbookContext.OverrideResources.GetString("SETTINGS_CONFIRM_TITLE");
            // The dialog defaults to No. Answering No writes the previous address back into the
            // settings, undoing the value EditWebAppRoot already stored. Yes clears all data, logs
            // out and reinitializes the whole workbook with the new address.
            string confirmPrompt = RTWorkbookContext.OverrideResources.GetString("SETTINGS_CONFIRM_PROMPT");
            DialogResult result = MsgUtils.Message(
                confirmPrompt,
                confirmTitle,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button2);
            
            if (result == DialogResult.No)
            {
                // reset to old value
                m_workbookSettings.WebAppRoot = oldWebAppRoot;
                return;
            }

            ReInitializeWorkbook();
        }

        /// <summary>
        /// Updates the web app root in settings dependant on the winiet.
        /// </summary>
        /// <param name="newValue"></param>
        internal void SetWebAppRoot(String newValue)
        {
            // Unlike EditWorkbookOptions, this path stores the value and reinitializes without
            // asking the user, and it does so even when the value equals the current one.
            m_workbookSettings.WebAppRoot = newValue;
            ReInitializeWorkbook();
        }

        private void LogoutAndTerminate()
        {
            // Terminate does not release the login handler, so the same handler object survives
            // until InitializeBindingContext replaces it. It must be non-null here, which holds
            // only after InitializeBindingContext has run at least once.
            Logger.CommonLogger.LogVerbose("LogoutAndTerminate - entry");
            // reset login handler to ask user to log in again
            m_loginHandler.Logout();

            // cleanup, prepare for possible re-initialize
            Terminate();
        }

        private void ReInitializeWorkbook()
        {
            // Order matters. Data is cleared while the DI sheets still exist, because Terminate
            // drops m_diSheets and ClearAllData would then do nothing. IsTerminated is reset
            // before Initialize so that CreateRuntimeWorksheets does not stop at its first sheet.
            Logger.CommonLogger.LogVerbose("ReInitializeWorkbook - entry");
            ClearAllData();

            // Calling Logout through the ExcelWorkbook event model would cause additional false
            // end-to-end purge events to be sent since they it does suppress UI on close.
            // So we always do Logout before Terminate.
            LogoutAndTerminate();

            // Re-initialize
            IsTerminated = false;
            Initialize();
            Logger.CommonLogger.LogVerbose("ReInitializeWorkbook - exit");
        }

        /// <summary>
        /// Check for mismatched workbook and metadata versions and warn if needed.
        /// Shouldn't happen except during development.
        /// </summary>
        private void CheckUIMetadataVersion()
        {
            // Only runtime mode reports a schema mismatch; test and design modes return before the
            // metadata manager is asked.
            if (m_startupInfo.Mode != StartupMode.Runtime)
                return;

            if (m_uiMetadataMgr.IsSchemaVersionCurrent())
                return;

            MsgUtils.ReportWarning(RTErrors.WarningMismatchedUimetadataVersion.Message);
        }

        /// <summary>
        /// Read and handle workbook settings.
        /// </summary>
        private void InitializeSettings()
        {
            // Needs m_uiMetadataMgr, so it runs after Initialize creates the manager. A missing
            // workbook metadata item aborts initialization with ArgumentNullException. When the
            // stored address is empty the user is prompted with empty input disallowed; the
            // returned flag is ignored, so a cancel lets initialization continue with the empty
            // address.
            WorkbookMetadata workbookMetadata = m_uiMetadataMgr.FindWorkbookMetadataItem();
            if (workbookMetadata == null)
            {
                throw new ArgumentNullException("WorkbookMetadata");
            }
   
            m_workbookSettings = new WorkbookSettings(workbookMetadata, m_startupInfo);

            // if webAppRoot is not set, ask user for it
            if (String.IsNullOrEmpty(m_workbookSettings.WebAppRoot))
            {
                Logger.CommonLogger.LogVerbose("web app root is empty, prompt user for it");
                EditWebAppRoot(false);
            }
        }

        /// <summary>
        /// Show editor to change app root.
        /// </summary>
        /// <param name="allowEmpty">is empty app root acceptable?</param>
        /// <returns>true if ok, false if user canceled</returns>
        private bool EditWebAppRoot(bool allowEmpty)
        {
            // On OK the edited value goes into the settings at once, before any caller decides
            // whether it counts as a change. EditWorkbookOptions compares it with the value it
            // saved beforehand, and ConfirmWebAppRootChange writes that old value back if the user
            // declines. Input is checked with InternetUtils.IsUriValid.
            string title = RTWorkbookContext.OverrideResources.GetString("SETTINGS_EDIT_TITLE");
            string prompt = RTWorkbookContext.OverrideResources.GetString("SETTINGS_EDIT_PROMPT");
            String oldVal = m_workbookSettings.WebAppRoot;
            Logger.CommonLogger.LogVerbose("editing web app root: {0}", oldVal);

            // EditTextSettingDialog is a Form, so just call dispose when done
            using (EditTextSettingDialog dlg = new EditTextSettingDialog(title, prompt, oldVal, allowEmpty))
            {
                dlg.Validator = InternetUtils.IsUriValid;

                if (dlg.ShowDialog(ParentWindow.GetInstance) == DialogResult.OK)
                {
                    String newVal = dlg.Setting;
                    m_workbookSettings.WebAppRoot = newVal;
                    Logger.CommonLogger.LogVerbose("EditWebAppRoot - exit: {0}", newVal);
                    return true;
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("EditWebAppRoot - exit, canceled");
                    return false;
                }
            }
        }

        /// <summary>
        /// Perform real disposal of relevant contents, if called yet.
        /// </summary>
        /// <param name="disposing">false when called from finalizer</param>
        private void Dispose(bool disposing)
        {
            // Runs at most once per instance because of m_disposed. From the finalizer (disposing
            // false) nothing is released and only the flag is set. From Dispose() the binding
            // context loses its handler before it is disposed, then the login handler is disposed
            // and workbook, sheet and menu events are unhooked.
            if (m_disposed)
                return;

            if (disposing)
            {
                // dispose managed resources
                if (m_bindingContext != null)
                {
                    UnhookBindingContextEvents();
                    m_bindingContext.Dispose();
                    m_bindingContext = null;
                }
                if (m_loginHandler != null)
                {
                    m_loginHandler.Dispose();
                    m_loginHandler = null;
                }

                UnhookEvents();
            }

            m_disposed = true;
        }

        /// <summary>
        /// Generate an id for this worksheet.
        /// </summary>
        /// <returns>the id for this worksheet</returns>
        private string GenerateWorkbookFrameId()
        {
            // should be overkill, but paranoia says do it.
            StringBuilder builder = new StringBuilder(m_workbook.Name);

            // The id is the workbook name, then a non-negative random integer, an underscore and
            // the workbook id; for example, name Book1.xlsx, random 12345 and id W1 give
            // Book1.xlsx12345_W1. It reads m_workbookSettings, so it only works after
            // InitializeSettings.
            Random random = new Random();
            builder.Append(random.Next());
            builder.Append('_');
            builder.Append(m_workbookSettings.WorkbookID);
            return builder.ToString();
        }

        private void TerminateTaskPanes()
        {
            // Copies the manager to a local and needs both it and the DI sheet list, so it does
            // nothing before CreateRuntimeWorksheets or after Terminate. It only notifies the
            // manager once per sheet and leaves both fields as they are, which lets Terminate call
            // it first and still walk m_diSheets afterwards.
            TaskPaneManager taskPaneMgr = m_taskPaneManager;
            if (taskPaneMgr != null && m_diSheets != null)
            {
                foreach (DIWorksheet sheet in m_diSheets)
                {
                    taskPaneMgr.HandleWorksheetShutdown(sheet);
                }
            }
        }

        /// <summary>
        /// Checks whether the excel document contains metadata complying to
        /// workbook's definition and writes the issues to log.
        /// </summary>
        private void ValidateWorkbookMetadata()
        {
            // Validation runs only when verbose logging was on at Initialize. The static
            // ExcelValidationRules.Instance is set for the run while ExcelValidationRules.Lock is
            // held and cleared in finally, so controllers validating through this method take
            // turns. Any failure is only logged and never stops initialization.
            if (!IsConfigValidationEnabled) 
            {
                return;
            }
            lock (ExcelValidationRules.Lock)
            {
                try
                { 
                    ExcelValidationRules.Instance = new RuntimeValidationRules(this);
                    Workbook workbook = m_workbookSettings.WorkbookDefComplete;
                    ValidationObject vo = new ValidationObject(workbook);

                    vo.ExecuteValidationRules();
                }
                catch (Exception e)
                {
                    Logger.CommonLogger.LogVerbose(e, "Unexpected workbook validation exception");
                }
                finally
                {
                    ExcelValidationRules.Instance = null;
                }
            }
        }
        
        private void InitializeTimeZoneInfo()
        {
            // A new TimeZoneManager is created on each Initialize with conversion mode Automatic. The
            // sensitivity found is passed on only when CheckForConflict reports a conflict.
            TimeZoneConversionMode tzsc = TimeZoneConversionMode.Automatic;
            this.TimeZoneManager = new TimeZoneManager(this, tzsc);
            TzSensitivity tzSensitivity;
            if (!this.TimeZoneManager.CheckForConflict(out tzSensitivity))
            {
                return;
            }

            this.ProcessConflictingTimeZone(tzSensitivity);
        }

        private void ProcessConflictingTimeZone(TzSensitivity tzs)
        {
            // Data is converted only when ShowConflictDialog returns true; false leaves the sheet
            // data as it is.
            if (!this.TimeZoneManager.ShowConflictDialog(tzs, false))
            {
                return;
            }
            this.TimeZoneManager.ConvertTimeZoneSensitiveData();
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Retrieves the string for the given key from the specified resource
        /// bundle.
        /// </summary>
        /// <param name="bundleAlias">alias of bundle to search</param>
        /// <param name="key">the key to find</param>
        /// <param name="retVal">the return value for the given key</param>
        /// <returns>true if value was retrieved, false if not found</returns>
        /// <see cref="ADFBindingContext.GetResourceBundle(string)"/>
        internal bool GetResourceBundleString(String bundleAlias, String key, out String retVal)
        {
            // Resolution order: a null alias or key fails at once. The alias _ADFDIres, in any
            // letter case, is looked up in RTExpressionResources. Every other alias must be in
            // m_resourceBundles as loaded by InitializeResourceBundles. Each failure after the
            // null checks logs a warning and returns false.
            retVal = null;
            if (bundleAlias == null)
            {
                Logger.CommonLogger.LogVerbose("ExcelController.GetResourceBundleString: Ignoring request for bundle with alias: null");
                return false;
            }
            if (key == null)
            {
                Logger.CommonLogger.LogVerbose("ExcelController.GetResourceBundleString: Ignoring request for bundle key: null");
                return false;
            }
            String errorMsg;

            // check for implicit frame work bundle
            if (bundleAlias.Equals("_ADFDIres", StringComparison.OrdinalIgnoreCase))
            {
                // For the framework alias a miss still sets retVal to a readable text ending in
                // the key, so a caller that uses retVal despite the false result shows that text;
                // other failures leave retVal null.
                retVal = RTExpressionResources.ResourceManager.GetString(key);
                if (retVal != null)
                    return true;

                // resource not found
                errorMsg = RTErrors.ResourceNotFound.GetMessage("_ADFDIres", key);
                Logger.CommonLogger.LogWarning(errorMsg);
                retVal = "resource not found for " + key;
                return false;
            }

            if (m_resourceBundles == null || !m_resourceBundles.ContainsKey(bundleAlias))
            {
                // bundle not found
                errorMsg = RTErrors.ResourceBundleNotFound.GetMessage(new object[] { bundleAlias });
                Logger.CommonLogger.LogWarning(errorMsg);
                return false;
            }

            Dictionary<String, String> bundle = m_resourceBundles[bundleAlias];
            if (bundle == null || !bundle.ContainsKey(key))
            {
                // key not found
                errorMsg = RTErrors.ResourceNotFound.GetMessage(new object[] { bundleAlias, key });
                Logger.CommonLogger.LogWarning(errorMsg);
                return false;
            }

            retVal =  bundle[key];
            // A key that is present with a null value returns false and leaves retVal null.
            return retVal != null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Captured once in the constructor and used only for log lines, so save and shutdown logs
        /// show the name the workbook had when the controller was created.
        /// </summary>
        private string OriginalWorkbookFullName { get; set; }

        internal ExcelWorkbook Workbook
        {
            get { return m_workbook; }
        }

        internal LovCache LovCache
        {
            get { return m_lovCache; }
        }

         internal BindingContainerMetadataCache BindingContainerMetadataCache
        {
            get { return m_bcMetadataCache; }
        }
                
        internal DynamicDataEntryGridCache DynamicDataEntryGridCache
        {
            get { return m_dynamicDEGCache; }
        }

        internal WorkbookCache WorkbookCache
        {
            get { return m_workbookCache; }
        }

        /// <summary>
        /// Reads the app root from the startup info, not from m_workbookSettings.WebAppRoot, which
        /// the edit dialog and Login use. It yields null when no startup info was given, and
        /// InitializeBindingContext then throws.
        /// </summary>
        internal String WebAppRootUrl
        {
            get
            {
                return (m_startupInfo == null) ? null : m_startupInfo.AppRoot;
            }
        }

        /// <summary>
        /// Created on first access and then kept; Terminate does not reset it, so the same proxy
        /// survives a reinitialize.
        /// </summary>
        public RuntimeAutomationProxy AutomationProxy
        {
            get
            {
                if (m_rtAutomationProxy == null)
                    m_rtAutomationProxy = new RuntimeAutomationProxy(this);
                return m_rtAutomationProxy;
            }
        }

        public RuntimeRibbonHelper RibbonHelper
        {
            get { return m_ribbonHelper; }
        }

        internal Dictionary<String, String> StartupParameters
        {
            get { return m_startupInfo.Parameters; }
        }
        
        internal bool IsRuntimeMode
        {
            get { return m_startupInfo.Mode == StartupMode.Runtime; }
        }

        internal string WorkbookMetadataHashCode
        {
            // Computed on first read and reused. Because emptiness is the test, a manager that
            // returns null or an empty string is asked again on every read. Neither Terminate nor
            // Initialize clears the stored value, so it stays fixed after a reinitialize.
            get
            {
                // calculate it just once
                // chose not to make it static for reasons:
                // 1. If we decide to use ExcelController intance prior to loading workbook
                // 2? getting it does take a bit of processing per instance
                if (string.IsNullOrEmpty(m_metadataHash))
                {
                    m_metadataHash = m_uiMetadataMgr.GetHashCodeforMetadata();
                }

                return m_metadataHash;
            }
        }

        internal TaskPaneManager TaskPaneManager
        {
            get { return m_taskPaneManager; }
        }

        internal bool IsConfigValidationEnabled
        {
            get { return m_isConfigValidationEnabled; }
        }
        
        /// <summary>
        /// Reads through the handler created in InitializeBindingContext, so it can only be used
        /// after that step.
        /// </summary>
        internal TamperCheckStatus TamperCheckStatus
        {
            get { return m_tamperCheckHandler.TamperCheckStatus; }
        }
        
        /// <summary>
        /// Null before CreateRuntimeWorksheets and again after Terminate.
        /// </summary>
        internal List<DIWorksheet> AdfdiWorksheets
        {
            get { return this.m_diSheets; }
            private set { this.m_diSheets = value; }
        }
        internal TimeZoneManager TimeZoneManager { get; private set; }
        internal WorkbookStartupInfo StartupInfo
        {
            get { return m_startupInfo; }
        }

        /// <summary>
        /// gets the <see cref="WorkbookSettings"/>; null before the first InitializeSettings.
        /// </summary>
        internal WorkbookSettings Settings
        {
            get { return m_workbookSettings; }
        }
        #endregion

        #region Public Methods

        #region Ribbon Editor Methods

        /// <summary>
        /// Invoked from the ADFDIRTConnector's aboutButton as a startup class.
        /// </summary>
        /// <param name="menuText">the text of the ribbon command for which 
        /// RTConnector invoked this method</param>
        public void About(string menuText)
        {
            // Builds three lists of name/value pairs: branding items from the workbook definition;
            // version lines from the workbook, cache sheets and binding container; and assembly
            // and workbook properties. It shows them in a modal dialog titled with the menu text
            // minus its key tip, then writes the same lists to the log once the dialog closes.
            Logger.CommonLogger.LogVerbose("entry");
            Assembly callerAssembly = GetType().Assembly;

            List<KeyValuePair<String, String>> aboutItems =
                new List<KeyValuePair<String, String>>();
            List<KeyValuePair<String, String>> versionItems =
                new List<KeyValuePair<String, String>>();
            List<KeyValuePair<String, String>> propItems =
                new List<KeyValuePair<String, String>>();

            // populate data
            PopulateAbout(aboutItems);
            DialogUtils.PopulateVersions(m_workbook, versionItems);
            CacheUtils.GetCacheWorksheetVersions(Workbook, versionItems);
            BindingContainer.PopulateVersions(versionItems);

            String title;
            String prodName = "Oracle ADF 11g Desktop Integration";
            DialogUtils.PopulateProperties(callerAssembly, prodName, Workbook, propItems, out title);

            menuText = DialogUtils.StripKeyTip(menuText);

            using (AboutDialog about = new AboutDialog(menuText, aboutItems, versionItems, propItems))
            {
                about.ShowDialog(ParentWindow.GetInstance);
            }
            DialogUtils.LogAboutInfo(aboutItems, versionItems, propItems);
            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// Ribbon (or later context menu) command to clear all data from
        /// all worksheets.
        /// </summary>
        public void ClearAllDataCommand()
        {
            // ask user if it is ok to discard all workbook data
            string confirmTitle = RTWorkbookContext.OverrideResources.GetString("CLEARDATA_CONFIRM_TITLE");
            // No is the default button and anything but Yes cancels. Yes runs the full
            // ReInitializeWorkbook, so clearing data also logs the user out and rebuilds every
            // sheet, cache and binding context.
            string confirmPrompt = RTWorkbookContext.OverrideResources.GetString("CLEARDATA_CONFIRM_PROMPT");
            DialogResult result = MsgUtils.Message(confirmPrompt, confirmTitle,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result != DialogResult.Yes)
            {
                Logger.CommonLogger.LogVerbose("ClearAllDataCommand - canceled");
                return;
            }

            Logger.CommonLogger.LogVerbose("ClearAllDataCommand - proceeding");
            ReInitializeWorkbook();
        }

        /// <summary>
        /// Clear all data from all data cache-enabled worksheets.  Does not
        /// remove worksheet cache, just clears the data.
        /// </summary>
        private void ClearAllData()
        {
            // DI worksheet objects may be null when called from finalizer
            if (m_diSheets == null)
                return;

            // Deleted sheets are skipped. For the others both the cell data and the binding
            // container's pending changes are cleared, so nothing pending remains when the
            // reinitialize that follows rebuilds the sheets.
            foreach (DIWorksheet sheet in m_diSheets)
            {
                if (!sheet.IsDeleted)
                {
                    sheet.ClearData();
                    sheet.BindingContainer.ClearPendingChanges();
                }
            }
        }

        /// <summary>
        /// Edit workbook options.
        /// </summary>
        public void EditWorkbookOptions()
        {
            Logger.CommonLogger.LogVerbose("entry");

            // don't allow empty value for web app root
            string oldApp = m_workbookSettings.WebAppRoot;
            // Cancelling the editor changes nothing. After OK the old and new addresses are
            // compared ignoring case, so changing Abc to ABC is not treated as a change and needs
            // no confirmation, while any other difference goes to ConfirmWebAppRootChange to keep
            // or revert it.
            if (EditWebAppRoot(/*allowEmpty:*/false))
            {
                Logger.CommonLogger.LogVerbose("old " + (oldApp == null ? "null" : oldApp));
                string newApp = m_workbookSettings.WebAppRoot;
                Logger.CommonLogger.LogVerbose("new " + newApp);
                // web app root has changed, check with user to re-init and clear data
                if ((string.IsNullOrEmpty(oldApp) && !string.IsNullOrEmpty(newApp)) ||
                    String.Compare(oldApp, newApp, StringComparison.OrdinalIgnoreCase) != 0)
                    ConfirmWebAppRootChange(oldApp);
            }
            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// Check the workbook level parameters list for this workbook.
        /// </summary>
        /// <param name="paramName">The parameter to look for</param>
        /// <returns>true if found</returns>
        internal bool FindWorkbookParameter(String paramName)
        {
            if (m_workbookParameterSet == null)
            {
                return false;
            }
            return m_workbookParameterSet.Contains(paramName);
        }
        #endregion
        #region Session Related Methods

        /// <summary>
        /// Handle the 'RibbonConnectorLogin' tag from the Ribbon definition
        /// for this control.
        /// </summary>
        public void LoginCommand()
        {
            // When the active sheet is a DI worksheet that failed initialization, it is activated
            // again first. Login is then called only if its SessionEstablishedInInit flag was
            // true; otherwise the re-activation is the only action. When no DI worksheet is on
            // screen, or it initialized fine, Login runs directly.
            Logger.CommonLogger.LogVerbose("Login menu command invoked");
            
            DIWorksheet activeDIWorksheet = GetActiveDIWorksheet();
            if( activeDIWorksheet != null && !activeDIWorksheet.IsInitialized) 
            {
                Logger.CommonLogger.LogVerbose("Login command: current active worksheet was not initialized sucessfully");
                // init method from com plus has tried to establish session. reinit it to try
                // It is usually the case when tamper check status has initially failed preventing
                // the login attempt since tools(java) binding job is completed on tamper check.
                
                // in this state, treat it as web login failure as well.
                bool webLoginFailed = activeDIWorksheet.SessionEstablishedInInit;
                activeDIWorksheet.ActivateWorksheet();
                    
                Logger.CommonLogger.LogVerbose("Login command: current active worksheet is re-initialized");
              
                // didn't try web login before, try to login.
                // otherwise reinit will take care of web login failure.
                if(webLoginFailed)
                {
                    Login();
                    return;
                }
            }
            else
            {
                Login();    
            }
        }

        public void Login()
        {
            // Forces a fresh login: any cached login state is dropped with Logout, the handler is
            // pointed again at the settings address and servlet path, and then Login is requested.
            // With no handler only a log line is written.
            Logger.CommonLogger.LogVerbose("ExcelController.Login: invoked");

            if (m_loginHandler != null)
            {
                // if there was no valid session, the existing login
                // status may be cached in the login handler. Clear the
                // login settings and try again.
                Logger.CommonLogger.LogVerbose("ExcelController.Login: logging out existing session");
                m_loginHandler.Logout();
                m_loginHandler.ReInitialize(
                    m_workbookSettings.WebAppRoot,
                    m_workbookSettings.RemoteServletPath,
                    m_workbookSettings.RemoteServletPath);
                
                Logger.CommonLogger.LogVerbose("ExcelController.Login: attempting to log in");
                m_loginHandler.Login();
            }
            else
            {
                Logger.CommonLogger.LogVerbose("ExcelController.Login: m_loginHandler=null");
            }
        }
        
        private void Logout(SuppressUI suppressUI)
        {
            // Both variants log out through the handler. The status message is shown only for
            // SuppressUI.No, which the ribbon command uses, while the shutdown and fatal error
            // paths pass Yes and stay silent.
            Logger.CommonLogger.LogVerbose("ExcelController.Logout: invoked, SuppressUI=" + suppressUI.ToString());

            if (m_loginHandler != null)
            {
                m_loginHandler.Logout();
                if (suppressUI == SuppressUI.No)
                {
                    string title = RTWorkbookContext.OverrideResources.GetString("LOGOUT_STATUS_TITLE");
                    string prompt = RTWorkbookContext.OverrideResources.GetString("LOGOUT_STATUS_PROMPT");
                    MsgUtils.ReportInfo(title, prompt, (Exception)null);
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose("ExcelController.Logout: m_loginHandler=null");
            }
        }
        /// <summary>
        /// Handle the 'RibbonConnectorLogout' & 'RibbonConnectorLogoutContext' tag from the Ribbon definition
        /// for this control.
        /// </summary>
        public void Logout()
        {
            Logout(SuppressUI.No);
        }

        /// <summary>
        /// This method triggers the non-application modal login dialog box for the webapp.
        /// 
        /// <p>
        /// If this method has triggered the login dialog box, this method will return true immediately.
        /// In this case, the post login dialog event will be handled in ADFBindingContextEventHandler.postLoginDialogEvent()
        /// </p>
        /// </summary>
        /// 
        /// <returns>
        ///  true, if there is an active login dialog shown that requires user inputs, 
        ///        'false', if no other active login dialog.
        /// </returns>
        /// <seealso cref="ADFBindingContextEventHandler"/>
        internal bool ConfirmCanAttemptConnection()
        {
            // Delegates to the login handler without a null check, so it needs
            // InitializeBindingContext to have run.
            return m_loginHandler.ConfirmCanAttemptConnection();
        }

        #endregion

        /// <summary>
        /// Return the bindingContext defined for this workbook.
        /// </summary>
        internal ADFBindingContext BindingContext
        {
            get
            {
                return m_bindingContext;
            }
        }

        /// <summary>
        /// If Excel active worksheet has been initialized previously, finds 
        /// the corresponding DI worksheet.
        /// </summary>
        /// <returns>DIWorksheet object</returns>
        internal DIWorksheet GetActiveDIWorksheet()
        {
            // Compares each DI worksheet's sheet object with the workbook's active sheet and
            // returns the first match. Returns null when the sheets are not created yet, nothing
            // is active, or the active sheet has no DI worksheet, for example a sheet without a
            // page definition.
            if (m_diSheets == null)
                return null;
            ExcelWorksheet activeSheet = Workbook.ActiveSheet;
            if (activeSheet == null)
                return null;
            foreach (DIWorksheet sheet in m_diSheets)
            {
                if (sheet.Worksheet.Equals(activeSheet))
                {
                    return sheet;
                }
            }
            return null;
        }

        /// <summary>
        /// Terminate this instance.  This is essential to prevent oddities
        /// with state during "end-to-end" test cycles.
        /// </summary>
        internal void Terminate()
        {
            // Teardown order: task panes are notified while m_diSheets is still set, bundles and
            // the framework override are dropped, each DI sheet is terminated and the list nulled.
            // Then ribbon, cell menu, caches, the binding context (after its handler is removed)
            // and the task pane manager are released. The login handler, settings and metadata
            // manager are kept until the next Initialize replaces them.
            Logger.CommonLogger.LogVerbose("Terminate - entry");

            // let DI worksheets be GCed
            TerminateTaskPanes();
            TerminateResourceBundles();

            if (m_diSheets != null)
            {
                foreach (DIWorksheet sheet in m_diSheets)
                {
                    sheet.Terminate();
                }
                m_diSheets = null;
            }

            // let ribbon be gced
            m_ribbonHelper = null;
            if (m_contextMenu != null)
            {
                m_contextMenu.Terminate();
                m_contextMenu = null;
            }

            TerminateCaches();

            if (m_bindingContext != null)
            {

                UnhookBindingContextEvents();
                m_bindingContext.Terminate();
                m_bindingContext = null;
            }

            // dispose of task panes
            if (m_taskPaneManager != null)
            {
                m_taskPaneManager.Terminate();
                m_taskPaneManager = null;
            }

            // already unhooked after HandleBeforeClose
            // but just to be sure
            UnhookEvents();
            
            // added "is terminated" so dispose may be called multiple times
            IsTerminated = true;

            Logger.CommonLogger.LogVerbose("Terminate - exit");
        }

        private void TerminateCaches()
        {
            // Each cache is terminated and its field nulled, so InitializeWorksheets starts from
            // empty fields on the next Initialize, and a second call here does nothing.
            if (m_workbookCache != null)
            {
                m_workbookCache.Terminate();
                m_workbookCache = null;
            }
            if (m_lovCache != null)
            {
                m_lovCache.Terminate();
                m_lovCache = null;
            }
            if (m_bcMetadataCache != null)
            {
                m_bcMetadataCache.Terminate();
                m_bcMetadataCache = null;
            }
            if (m_dynamicDEGCache != null)
            {
                m_dynamicDEGCache.Terminate();
                m_dynamicDEGCache = null;
            }
        }

        /// <summary>
        /// Set by Terminate and cleared only by ReInitializeWorkbook; CreateRuntimeWorksheets
        /// checks it before each sheet.
        /// </summary>
        internal bool IsTerminated
        {
            get { return m_isTerminated; }
            private set { m_isTerminated = value; }
        }

        /// <summary>
        /// Logs out silently only when no other open workbook looks like a runtime workbook. This
        /// workbook is excluded by name because it is still open when this runs. A null handler
        /// means there is nothing to end.
        /// </summary>
        private void EndWebAppSession()
        {
            // nothing to do
            if (m_loginHandler == null)
            {
                return;
            }

            // if no open ADFDI RT workbooks, then Logout, otherwise we may log out other workbooks
            bool lastAdfdiWorkbook = !AreThereOpenAdfdiRTWorkbooks(m_workbook.Name);

            // ok to call Logout multiple times. Not likely any other workbook
            // is open, but check anyway.
            if (lastAdfdiWorkbook)
            {
                Logout(SuppressUI.Yes);
            }

        }

        internal void ProcessFatalError()
        {
            // The session is ended while the login handler is still set, Terminate then releases
            // runtime state, and only after that are FatalRuntimeErrorEvent listeners told, with
            // the workbook as sender.
            EndWebAppSession();
            Terminate();
            RaiseFatalRuntimeErrorEvent();
        }

        private static bool AreThereOpenAdfdiRTWorkbooks(String workbookToSkip)
        {
            // since the above workbook has not yet been "deactivated" this is possible
            ExcelWorkbook[] workbookArr = ExcelApplication.Instance.GetWorkbooks();
            // Example: with Book1 (this workbook, skipped by name ignoring case) and Book2 holding
            // a _ADFDI_WorkbookData sheet, the loop returns true at Book2; with only Book1 open it
            // returns false. A null skip name checks every workbook.
            if (workbookArr == null || workbookArr.Length == 0)
            {
                // normally we wouldn't see this method called from a control with no workbooks
                return false;
            }

            // short circuit for better performance.
            foreach (ExcelWorkbook workbook in workbookArr)
            {
                if (workbookToSkip != null && workbookToSkip.Equals(workbook.Name, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (IsAdfdiRTWorkbook(workbook))
                    return true;
            }
            return false;
        }
        private static bool IsAdfdiRTWorkbook(ExcelWorkbook workbook)
        {
            // A workbook counts as a runtime workbook when it has the workbook data sheet, which
            // InitializeWorksheets creates whenever it is missing, so any workbook this controller
            // has initialized passes.
            ExcelWorksheet worksheet = workbook.GetWorksheetByName("_ADFDI_WorkbookData");
            return (worksheet != null);
        }
        /// <summary>
        /// Handle the event that fires before the workbook saves.
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">event args</param>
        private void HandleBeforeWorkbookSave(Object sender, EventArgs e)
        {
            // Before the file is written, time zone state is saved and each live DI worksheet
            // flushes its cache, so the saved workbook carries the current cached data.
            // TimeZoneManager is set during Initialize, so this handler expects initialization to
            // have reached InitializeTimeZoneInfo.
            Logger.CommonLogger.LogInfo("Before workbook save: {0}", OriginalWorkbookFullName);
            TimeZoneManager.SaveState();
            FlushWorksheetCaches();
        }

        private void FlushWorksheetCaches()
        {
            // Deleted sheets are skipped, and a null list, before creation or after Terminate,
            // makes this a no-op.
            if (m_diSheets == null)
                return;

            foreach (DIWorksheet sheet in m_diSheets)
            {
                if (!sheet.IsDeleted)
                {
                    sheet.FlushCache();
                }
            }
        }

        /// <summary>
        /// Populate the 'about' information.
        /// </summary>
        /// <param name="aboutItems">the list that will hold the 'about' data
        /// </param>
        private void PopulateAbout(List<KeyValuePair<String, String>> aboutItems)
        {
            // Branding names and values are expressions, so each is evaluated against the first DI
            // worksheet that is not deleted. With no such sheet, no branding items or no DI
            // sheets, the list is left as it was and the dialog shows no branding rows.
            if (m_workbookSettings != null)
            {
                Workbook workbook = m_workbookSettings.WorkbookDef;
                if (workbook != null && workbook.BrandingItems != null &&
                    m_diSheets != null && m_diSheets.Count > 0)
                {
                    DIWorksheet sheet = null;
                    foreach (DIWorksheet sh in m_diSheets)
                    {
                        if (!sh.IsDeleted)
                        {
                            sheet = sh;
                            break;
                        }
                    }
                    if (sheet == null)
                        return;

                    foreach (NameValuePair nvp in workbook.BrandingItems)
                    {
                        RTStringExpression nameStr = new RTStringExpression(sheet, null, nvp.Name);
                        nameStr.PropertyName = "Workbook.BrandingItems.Name";
                        RTStringExpression valueStr = new RTStringExpression(sheet, null, nvp.Value);
                        valueStr.PropertyName = "Workbook.BrandingItems.Value";

                        String name = nameStr.Value;
                        String value = valueStr.Value;

                        aboutItems.Add(new KeyValuePair<String, String>(name, value));
                    }
                }
            }
        }

        /// <summary>
        /// Read the cached definitions from worksheets and create the runtime
        /// worksheet objects.
        /// </summary>
        /// <param name="sheets">the list of sheets to create or use</param>
        private void CreateRuntimeWorksheets(List<ExcelWorksheet> sheets)
        {
            // Only sheets whose metadata names a real page definition become DI worksheets. A
            // missing metadata entry, an empty name or the placeholder text leaves the sheet as a
            // plain sheet. Each DI worksheet gets its cache from the workbook data cache and
            // shares this controller's binding context.
            m_diSheets = new List<DIWorksheet>(sheets.Count);
            foreach (ExcelWorksheet sheetMD in sheets)
            {
                // If the controller is terminated partway through, the method returns with only
                // the sheets created so far in the list.
                if (IsTerminated)
                    return;

                String sheetName = sheetMD.Name;
                WorksheetMetadata worksheetMetadata = m_uiMetadataMgr.GetSheetMetadata(sheetName);
                if (worksheetMetadata != null &&
                    worksheetMetadata.Worksheet.PageDef != null &&
                     !String.IsNullOrEmpty(worksheetMetadata.Worksheet.PageDef.PageDef) &&
                    !worksheetMetadata.Worksheet.PageDef.PageDef.Equals("[no page definition selected]"))
                {
                    DIWorksheetCache sheetCache = m_workbookCache.GetWorksheetCache(sheetMD);
                    DIWorksheet sheet = new DIWorksheet(
                        this, sheetMD, m_bindingContext,
                        worksheetMetadata, sheetCache);

                    m_diSheets.Add(sheet);
                    Logger.CommonLogger.LogVerbose("created DIWorksheet for: {0}", sheetName);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("did not create DIWorksheet for: {0}", sheetName);
                }
            }
        }

        private void InitializeRuntimeWorksheets()
        {
            // Every DI worksheet gets its title refreshed, but only the one matching the
            // application's active sheet is activated, after the loop. If the active sheet is not
            // a DI worksheet, none is activated.
            ExcelWorksheet activeSheet = ExcelApplication.Instance.ActiveSheet;
            DIWorksheet diActiveSheet = null;
            foreach (DIWorksheet sheet in AdfdiWorksheets)
            {
                if (activeSheet != null && sheet.Worksheet != null &&
                    sheet.Worksheet.Equals(activeSheet))
                {
                    diActiveSheet = sheet;
                }

                Logger.CommonLogger.LogVerbose("{0}: updating worksheet title", sheet.WorksheetName);
                sheet.UpdateWorksheetTitle();
            }
            if (diActiveSheet != null)
            {
                Logger.CommonLogger.LogVerbose("{0}: active Excel sheet being initialized", diActiveSheet.WorksheetName);
                diActiveSheet.ActivateWorksheet();
            }

        }

        private void HandleSessionEstablished(Object sender, SessionEstablishedEventArgs args)
        {
            // Null args or null server info throw before the try block, so those exceptions
            // propagate to whoever raised the event. Inside, nothing happens when versions match
            // or notification is switched off. Otherwise a visible login dialog is hidden while
            // the mismatch notice shows and restored in finally, even if Notify throws. Any
            // exception inside the try is logged and not rethrown.
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            ServerInformation serverInformation = args.ServerInfo;
            if (serverInformation == null)
            {
                throw new ArgumentNullException("args.ServerInfo");
            }

            try
            {
                if (!VersionChecker.HasVersionMismatch(serverInformation))
                {
                    // versions match, nothing more to do
                    return;
                }

                if (!VersionChecker.ShouldNotify(serverInformation))
                {
                    // user has turned off notifications, nothing more to do
                    return;
                }

                // special case here to hide login dialog if visible while we show
                // client/server version mismatch dialog. 

                bool wantFlash = false;
                try
                {
                    if (m_loginHandler != null && m_loginHandler.IsDialogVisible)
                    {
                        m_loginHandler.HideDialog();
                        wantFlash = true;

                    }
                    // notify user if appropriate (user may suppress forever)
                    VersionChecker.Notify(serverInformation);
                }
                finally
                {
                    // show login dialog again if it was visible
                    if (wantFlash)
                        m_loginHandler.RestoreDialog();
                }
            }
            catch (Exception excep)
            {
                Logger.CommonLogger.LogVerbose(excep, "caught exception during event handler");
            }
        }

        private void HookBindingContextEvents()
        {
            // The flag keeps repeated calls from subscribing twice. Nothing is hooked when the
            // context is null, and the flag then stays false.
            if (BindingContextEventsAreHooked)
            {
                Logger.CommonLogger.LogVerbose("not hooking events, already hooked");
                return;
            }    


            if (m_bindingContext == null)
            {
                Logger.CommonLogger.LogVerbose("not hooking events, binding context is null");
                return;
            }

            m_bindingContext.SessionEstablished += HandleSessionEstablished;
            BindingContextEventsAreHooked = true;
        }

        private void UnhookBindingContextEvents()
        {
            // Needs both a context and the flag. The flag is cleared only after the handler is
            // removed, and a null context leaves the flag as it is.
            if (m_bindingContext == null)
            {
                return;
            }

            if (!BindingContextEventsAreHooked)
                return;
            
            m_bindingContext.SessionEstablished -= this.HandleSessionEstablished;
            BindingContextEventsAreHooked = false;
        }
         #endregion

        #region Fields

        /// <summary>
        /// Flag for if this instance has been disposed.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Backing store for WorkbookMetadataHashCode; null or empty means not computed yet.
        /// </summary>
        private string m_metadataHash;

        /// <summary>
        /// Null when the workbook declares no parameters; filled by InitializeWorkbookParameterMD.
        /// </summary>
        private HashSet<String> m_workbookParameterSet;

        // The callback provided by the client to invoke when exitting test mode approval is granted by the user.
        private readonly System.Action ExitTestModeCallback;

        #region Startup Info

        // info about this workbook provided at connection startup (e.g. runtime vs test mode?)
        private readonly WorkbookStartupInfo m_startupInfo;

        #endregion

        #region Ribbon Definition

        // note that this is a global set of ribbon tabs for this workbook
        // the "get" operations will return the appropriate ribbon tabs for
        // the active worksheet
        private readonly OfficeTaskPaneCollection m_taskPanes;

        // Deals with creating and hoising the task panes with the correct content.
        private TaskPaneManager m_taskPaneManager;

        /// <summary>
        /// Copied from the logger's verbose flag at each Initialize, so switching verbose logging
        /// on later takes effect only after a reinitialize.
        /// </summary>
        private bool m_isConfigValidationEnabled;

        /// <summary>
        /// Created on first read of AutomationProxy and never reset.
        /// </summary>
        private RuntimeAutomationProxy m_rtAutomationProxy;

        /// <summary>
        /// Backing field for IsTerminated.
        /// </summary>
        private bool m_isTerminated;

        #endregion

        // The associate excel workbook.
        private ExcelWorkbook m_workbook;

        // LOV metadata cache
        private LovCache m_lovCache;

        // binding containers metadata cache
        private BindingContainerMetadataCache m_bcMetadataCache;

        /// <summary>
        /// Cache on the _ADFDI_WorkbookData sheet; it hands out per-sheet caches and stores
        /// resource bundles fetched from the server.
        /// </summary>
        private WorkbookCache m_workbookCache;

        /// <summary>
        /// Cache on the _ADFDI_DynamicTable sheet, found or created by InitializeWorksheets.
        /// </summary>
        private DynamicDataEntryGridCache m_dynamicDEGCache;

        /// <summary>
        /// Null after Terminate, so RibbonHelper returns null until the next Initialize.
        /// </summary>
        private RuntimeRibbonHelper m_ribbonHelper;
        private RuntimeCellContextMenu m_contextMenu;

        /// <summary>
        /// Replaced on each InitializeSettings. Holds the address, servlet path, login window size,
        /// workbook id, parameters and definitions read by the other steps.
        /// </summary>
        private WorkbookSettings m_workbookSettings;

        /// <summary>
        /// DI worksheets made by CreateRuntimeWorksheets. It is null before that and after
        /// Terminate, which most methods here treat as nothing to do.
        /// </summary>
        private List<DIWorksheet> m_diSheets;

        #region UI Metadata

        // manager for all UI metadata for this workbook
        private UIMetadataMgr m_uiMetadataMgr;

        #endregion
        /// <summary>
        /// Replaced by InitializeBindingContext, terminated and nulled by Terminate, and disposed
        /// by Dispose.
        /// </summary>
        private ADFBindingContext m_bindingContext;

        /// <summary>
        /// Replaced by InitializeBindingContext, which disposes the previous one, and released by
        /// Dispose; Terminate keeps it.
        /// </summary>
        private WebAppLogin m_loginHandler;

        /// <summary>
        /// Created in InitializeBindingContext and read by the TamperCheckStatus property;
        /// Terminate does not clear it.
        /// </summary>
        private TamperCheckHandler m_tamperCheckHandler;


        // The outer collection is the list of resource bundles for this workbook, and the key 
        // by the bundle alias name.
        private Dictionary<String, Dictionary<String, String>> m_resourceBundles;
        #region Event Handlers

        /// <summary>
        /// Raised only from ProcessFatalError, after Terminate, with the workbook as sender and
        /// empty args.
        /// </summary>
        public event EventHandler FatalRuntimeErrorEvent;

        /// <summary>
        /// Invokes all the listeners to the FatalRuntimerErrorEvent which in turn causes the
        /// workbook to transition form the test mode to the design time mode.
        /// </summary>
        private void RaiseFatalRuntimeErrorEvent()
        {
            // Copying the delegate to a local first means a listener removed on another thread
            // between the null check and the call cannot cause a call on null.
            var handler = FatalRuntimeErrorEvent;
            if (handler != null)
                handler(Workbook, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps track of whether we hooked our event handlers to the proper events.
        /// </summary>
        private bool EventsHooked { get; set; }

        /// <summary>
        /// Hook our event handlers to the proper events such as Excel's save event.
        /// </summary>
        public void HookEvents()
        {
            // hook up only if it's not been hooked up already
            if (this.EventsHooked)
            {
                return;
            }

            // HookEvents runs on every Initialize; the flag keeps a reinitialize from subscribing
            // the save handler twice.
            Workbook.BeforeSave += HandleBeforeWorkbookSave;
            this.EventsHooked = true;
        }

        /// <summary>
        /// Un-hook our event handlers.
        /// </summary>
        public void UnhookEvents()
        {
            // Context menu, sheet and binding context handlers are removed whatever the flag says;
            // only the workbook save handler depends on EventsHooked.
            if (m_contextMenu != null)
            {
                m_contextMenu.UnhookEvents();
            }

            UnhookSheetEvents();
            UnhookBindingContextEvents();

            if (!this.EventsHooked)
            {
                return;
            }

            Workbook.BeforeSave -= HandleBeforeWorkbookSave;

            this.EventsHooked = false;
        }

        private void UnhookSheetEvents()
        {
            if (m_diSheets == null)
                return;

            foreach (DIWorksheet sheet in m_diSheets)
            {
                sheet.UnhookEvents();
            }
        }
        
        /// <summary>
        /// Tracks whether HandleSessionEstablished is subscribed on the current binding context.
        /// </summary>
        private bool BindingContextEventsAreHooked { get; set; }

        #endregion

        #region Private Classes

        /// <summary>
        /// Chooses whether Logout shows its status message: No shows it, Yes keeps it silent.
        /// </summary>
        private enum SuppressUI
        {
            Yes, No
        }
        /// <summary>
        /// Created anew in InitializeBindingContext and used by HandleSessionEstablished.
        /// </summary>
        private ClientServerVersionChecker VersionChecker
        {
            get;
            set;
        }
        #endregion

        #region Public Methods

        #region IDiposable memebers

        /// <summary>
        /// Releases the unmanaged resources used by the ExcelController
        ///  and optionally releases the managed
        /// resources.
        /// </summary> 
        public void Dispose()
        {
            // Suppressing finalization means the finalizer's Dispose(false) does not run for an
            // instance already disposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Creates the controller for the given workbook.
        /// </summary>
        /// <param name="workbook">the workbook to control</param>
        /// <param name="taskPanes">the task panes of the workbook</param>
        /// <param name="exitTestModeCallback">invoked when test mode is left</param>
        /// <param name="startupInfo">info about this workbook provided at connection startup</param>
        public ExcelController(ExcelWorkbook workbook, OfficeTaskPaneCollection taskPanes,
            System.Action exitTestModeCallback, WorkbookStartupInfo startupInfo)
        {
            // Only stores references and logs a banner; nothing is loaded until Initialize is
            // called. Both workbook and startupInfo are dereferenced here, so neither may be null.
            m_workbook = workbook;
            m_startupInfo = startupInfo;
            OriginalWorkbookFullName = m_workbook.FullName;
            Logger.CommonLogger.LogInfo(RTResources.ControllerInitBanner,
                "Oracle ADF 11g Desktop Integration", "11.1.1.7.0.6882", OriginalWorkbookFullName);
            Logger.CommonLogger.LogVerbose("appRoot={0} , mode={1}", m_startupInfo.AppRoot, m_startupInfo.Mode);
            m_taskPanes = taskPanes;
            ExitTestModeCallback = exitTestModeCallback;
        }

        ~ExcelController()
        {
            // Calls Dispose(false), which releases nothing and only marks the instance as
            // disposed.
            Dispose(false);
        }

        #region Public Methods

        /// <summary>
        /// Initializes the add-in; must be called after UI handler set.
        /// </summary>
        public void Initialize()
        {
            Logger.CommonLogger.LogVerbose("Initialize - entry");
            try
            {
                // Each step depends on earlier ones: settings need the metadata manager, the
                // binding context needs settings, bundles need the binding context and workbook
                // cache, DI worksheets need the binding context, caches and metadata, and
                // activation needs the DI worksheets. Verbose logging is read here to decide
                // whether metadata validation runs.
                m_isConfigValidationEnabled = Logger.CommonLogger.IsVerbose;
               
                m_uiMetadataMgr = new UIMetadataMgr(m_workbook);
                CheckUIMetadataVersion();

                // Hooking is repeated on every Initialize, and the EventsHooked flag prevents a
                // second subscription.
                HookEvents();

                // create excel worksheets may have already been created
                List<ExcelWorksheet> sheets = InitializeWorksheets();
                // initialize settings, may ask user for app root
                InitializeSettings();

                ValidateWorkbookMetadata();

                // initialize binding context may cause a login before this point,
                // which may cause the event delegates to be performed before the invokes concerned
                // are valid (TerminateCaches...)
                InitializeBindingContext();

                // fetch and hold some workbook parameters metadata per this workbook
                InitializeWorkbookParameterMD();

                // load UI metadata, not dependant on binding context
                m_uiMetadataMgr.LoadUIMetadata();

                InitializeResourceBundles();

                CreateTaskPaneManager();

                m_ribbonHelper = new RuntimeRibbonHelper(this, m_workbookSettings.RuntimeRibbonTabDef);

                m_contextMenu = new RuntimeCellContextMenu(this);
                // create runtime sheets from seed sheets
                CreateRuntimeWorksheets(sheets);

                this.InitializeTimeZoneInfo();

                InitializeRuntimeWorksheets();
            }
            catch (RTErrors.TimeZoneConversionFailureException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.CommonLogger.LogVerbose("Initialize - caught exception: {0}", e.Message);

                // perform termination activities
                Terminate();

                // re-throw, this is not a graceful failure and should be handled as such
                throw;
            }

            Logger.CommonLogger.LogVerbose("Initialize - exit");
        }

        /// <summary>
        /// Releases the framework resource override and the resource bundles
        /// of this workbook.
        /// </summary>
        private void TerminateResourceBundles()
        {
            // The framework override is cleared only when a current workbook context exists. The
            // bundle dictionary is always dropped, so GetResourceBundleString fails for every
            // alias except _ADFDIres until bundles are loaded again.
            if (RTWorkbookContext.Current != null)
            {
                RTWorkbookContext.OverrideResources.Overrides = null;
            }
            m_resourceBundles = null;
        }

        /// <summary>
        /// Terminates the add-in and all other actions.
        /// </summary>
        public void HandleWorkbookShutdown(bool lastAdfdiWorkbook)
        {
            // Task panes are released for each sheet, and when the caller reports this as the last
            // runtime workbook the user is logged out without a message. Sheets, caches and the
            // binding context are left for Terminate or Dispose.
            Logger.CommonLogger.LogInfo("Workbook shutdown (last = {0}): {1}", lastAdfdiWorkbook, OriginalWorkbookFullName);

            TerminateTaskPanes();

            if (lastAdfdiWorkbook && m_loginHandler != null)
                Logout(SuppressUI.Yes);
        }

        public void HandleWorkbookClose()
        {
            // Tells every DI worksheet, deleted or not, that it is shutting down; a null list does
            // nothing.
            if (m_diSheets != null)
            {
                foreach (DIWorksheet sheet in m_diSheets)
                {
                    sheet.WorksheetShutdown();
                }
            }
        }

        public void CleanupOrphan()
        {
            // Releases only the task panes of the current DI worksheets and leaves the rest of the
            // controller state in place.
            TerminateTaskPanes();
        }

        #endregion
    }
}
