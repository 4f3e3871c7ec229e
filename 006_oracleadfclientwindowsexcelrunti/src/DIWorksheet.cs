/*
 * Connects one Excel worksheet to its server-side binding container and drives that sheet at run
 * time. The constructor only builds the runtime collections from metadata and hooks activation and
 * deactivation. The first activation runs Initialize with the sheet unprotected: it loads binding
 * container metadata from the cache or the server, binds events, menu items and components, then
 * creates buttons and raises the startup and activate events. Sync, Refresh and ShowErrors actions
 * come in through Invoke and move data between the sheet components, the worksheet cache and the
 * binding container. Change tracking hooks the Change event and hands edits to each table, undoing
 * edits to key columns. Every write to the sheet goes through InvokeUnprotected, which restores
 * protection afterwards, and Terminate reverses the hooks, the buttons and any title rename.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.version;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.validation;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime
{
    /// <summary>
    ///
    /// 
    /// Some of the logic in here depends on interaction between several objects so let here be a broader explanation
    /// of the DIWorksheet-related objects as well as a short explanation on how they behave
    /// 
    /// Excel Worksheet Object Model:
    /// 
    ///     - ExcelWorksheet
    ///       
    ///        Encapsulates the behavior for an Excel Worksheet. Uses wrapers around Excel API calls to access different properties and make method calls
    ///        
    ///        
    /// UI Runtime Object Model
    /// 
    ///     - DIWorksheet
    ///     
    ///        Used for runtime behavior of UI elements. Holds a reference to the appropriate ExcelWorksheet
    ///        
    ///        DIWorksheet makes extensive use of RTComponentCollection
    ///     
    ///     - RTComponentCollection
    ///     
    ///        Holds all UI components in a worksheet: Lists, RTCellLists, Tables, Trees, Buttons, etc.
    /// 
    ///     - RTComponent
    ///     
    ///        Base class for the sheet components. This classes has a specialization based on what "Type" of component
    ///        this is. Most of the DIWorksheet's logic that uses this object has switch statements based on the Type which
    ///        control the execution flow
    ///        
    ///     - RTWorksheetComponent
    ///     
    ///        This class is a specialization of the RTComponent class. This is the representation for a component in a worksheet.
    ///        This is in contrast with components such as RTForm or RTDataEntryForm which are not in a worksheet
    ///     
    /// Binding Object Model (How to populate the UI)
    /// 
    ///     - BindingContext
    ///     
    ///        Central object of the client's object model. There is generally only one static object of this type. BindingContext holds 
    ///        a BindingContainer Map which maps the pagedef id to a populated binding container
    ///     
    ///     - BindingContainer
    ///     
    ///        BindingContainer holds a map of ids to ControlBindings. These are objects returned from the dataservice. These controlbindings
    ///        also hold a reference to this bindingcontainer.
    ///        
    ///     - ControlBinding
    ///     
    ///        Base class for all controlbindings. Specializations exist for:
    ///        
    ///          - CtrlAttrsBinding: A binding to data shown in Attributes or Tables (table data is a collection of column bindings)
    ///          - CtrlListBinding:  A binding to a list of values. Used in components such as Lists
    /// 
    ///     - AttrBinding:
    ///     
    ///        Base class for all bindings to metadata. Specializations exist for:
    ///        
    ///          - AttributeBinding: Data that appears in rows
    ///          - OperationBinding: Data that corresponds to a service operation like Execute, CreateRow, etc
    ///          
    /// Data Dirty/Value Change and Row Ready Notifications
    /// 
    ///   Data that appears in rows is stored in data maps in the ControlBindings. These data maps are somewhat
    ///   pivoted. This means that instead of grouping Attributes by Row this stores a Map where the key is
    ///   the Attribute naem and the value is a List of attributes. Example:
    ///   
    ///    {"Attrib1" -> [attr1Row0, attr1Row1, ...],
    ///     "Attrib2" -> [attr2Row0, attr2Row1, ...]}
    ///     
    ///     This is important since generating notifications one cell at a time is too expensive of an operation.
    ///     Instead anytime a ControlBinding has data put/or removed from it we do our best to generate notifications
    ///     for all of the DataAttributes at once. 
    ///      
    /// 
    /// Question: Does DIWorksheet subscribe to the Row Ready and Dirty Notification?
    ///   No. The objects most closely related to DIWorksheet are RTComponentCollection and the subobjects. They
    ///   subscribe to the relevant notifications from the CtrlAttrsBinding.
    /// 
    /// </summary>
    internal sealed class DIWorksheet : IEventListener
    {
        /// <summary>
        /// Name the user gave the sheet, captured at construction; Terminate writes it back if a
        /// title expression renamed the sheet in the meantime.
        /// </summary>
        private string m_oldSheetName = string.Empty;

        /// <summary>
        /// Only the constructor assigns these references, after it has checked each argument for
        /// null; m_codeName is used only in protection and filter log messages.
        /// </summary>
        private ExcelController m_controller;
        private ExcelWorksheet m_worksheet;
        private string m_codeName;
        private WorksheetMetadata m_sheetMetadata;
        private DIWorksheetCache m_cache;
        private BindingContainer m_bindingContainer;
        /// <summary>
        /// Second binding container with the same context and id as the main one, created on first
        /// access of CheckDynamicColumnsBindingContainer and dropped by
        /// TerminateCheckDynamicColumnsBC.
        /// </summary>
        private BindingContainer m_bcCheckDynamicColumns;
        private RTLabelExpression m_titleExpression;

        private RTComponentCollection m_components;
        private RTEventCollection m_events;
        private RTMenuItemCollection m_menuItems;

        /// <summary>
        /// Components that have a worksheet errors expression, collected at the end of
        /// InitializeComponents; while it is null, setting or clearing errors redraws nothing.
        /// </summary>
        private List<RTWorksheetComponent> m_errorComponents;

        /// <summary>
        /// Stays null unless the server context declares an ID attribute or at least one cache data
        /// context, so every use checks for null first.
        /// </summary>
        private RTCacheDataContextCollection m_cacheDataContexts;

        /// <summary>
        /// Maps each Excel button wrapper to the runtime button whose ButtonClick handler it
        /// carries, so DestroyButtons and DisableButtons can detach exactly that handler.
        /// </summary>
        private Dictionary<ExcelButton, RTButton> m_buttons = new Dictionary<ExcelButton, RTButton>();
        /// <summary>
        /// Cached attribute bindings keyed by binding id, filled from RowData.CachedAttributes
        /// during component initialization and handed to the worksheet cache on every download.
        /// </summary>
        private Dictionary<string, CtrlAttrsBinding> m_cachedAttrs = new Dictionary<string, CtrlAttrsBinding>();

        /// <summary>
        /// Hook flags: each subscribe or unsubscribe checks its own flag, so repeated calls never
        /// add a handler twice or remove one that was never added.
        /// </summary>
        private bool m_selectionChangeIsHooked = false;
        /// <summary>
        /// Raw tracking request; TrackUserChanges reports true only when this is set and the Change
        /// handler is actually attached.
        /// </summary>
        private bool m_trackUserChanges = false;
        /// <summary>
        /// True while the Change event must be hooked the next time tracking is turned on;
        /// TrackUserChanges keeps it in step with m_changeEventIsHooked.
        /// </summary>
        private bool m_needToHookChangeEvent = true;
        private string m_worksheetErrorLabel;

        /// <summary>
        /// Binding named by RowData.ChangeIndicatorAttributeID; it stays null when the sheet
        /// declares none, which skips all change indicator handling.
        /// </summary>
        private CtrlAttrsBinding m_changeIndicator;

        private bool m_changeEventIsHooked = false;

        // optimization:
        private int m_lastRowInSheet = -1;
        /// <summary>
        /// Meaningful only after m_hideColumnASet is true; RequiresHidingRowCacheColumn computes it
        /// once and then returns the stored value.
        /// </summary>
        private bool m_hideColumnA = true;

        /// <summary>
        /// Sheet parameters by name, each value an expression evaluated at the moment it is sent;
        /// null until CreateBCParameters runs.
        /// </summary>
        private Dictionary<string, RTStringExpression> m_bcParameters;
        /// <summary>
        /// Taken from ServerContext.SendParameters. When true, the parameters are pushed before
        /// every metadata and data request through listeners; when false, they are set only once,
        /// before the first metadata load.
        /// </summary>
        private bool m_sendSessionParameters = false;
        private bool m_BClistenersHooked = false;
        private bool m_specialBClistenerHooked = false;
        /// <summary>
        /// Set while DoSetParameters runs, so a nested Before... notification that arrives during
        /// it returns at once.
        /// </summary>
        private bool m_inBeforeListener = false;
        /// <summary>
        /// Fixed at construction: false only when the metadata protection mode is None.
        /// </summary>
        private bool m_applyRangeLocking;

        /// <summary>
        /// Checks every argument for null, looks up the binding container for the sheet's page
        /// definition and builds the event, menu item and component collections without contacting
        /// the server; the actual initialization waits for the first activation.
        /// </summary>
        internal DIWorksheet(
            ExcelController controller,
            ExcelWorksheet worksheet,
            ADFBindingContext bindingContext,
            WorksheetMetadata sheetMetadata,
            DIWorksheetCache cache
            )
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (bindingContext == null)
            {
                throw new ArgumentNullException("bindingContext");
            }
            if (sheetMetadata == null)
            {
                throw new ArgumentNullException("sheetMetadata");
            }
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            this.m_controller = controller;
            this.m_worksheet = worksheet;
            this.m_codeName = this.m_worksheet.Codename;
            // The container is looked up by the page definition id from the metadata; metadata and
            // data loading happen later, in InitializeComponents.
            this.m_bindingContainer = bindingContext.GetBindingContainer(sheetMetadata.Worksheet.PageDef.PageDef);
            this.m_sheetMetadata = sheetMetadata;
            m_cache = cache;
            // Null when the workbook cache holds no time zone entry for this sheet; CacheTzValue
            // creates the entry later, once a known value exists.
            this.TzCacheItem = this.UIController.WorkbookCache.FindWorksheetTzCacheItem(this.Worksheet);
            m_applyRangeLocking = sheetMetadata.Worksheet.Protection.Mode != ProtectionMode.Off;

            String name = m_worksheet.Name;

            m_events = new RTEventCollection(this, m_sheetMetadata);
            m_menuItems = new RTMenuItemCollection(this, m_sheetMetadata);
            m_components = new RTComponentCollection(this, m_sheetMetadata.Components);
            ServerContextGroup serverContext = m_sheetMetadata.Worksheet.ServerContext;
            // An ID attribute with a non-empty id, or a non-empty cache data context list, is
            // enough for the collection to be created.
            if ((serverContext.IDAttributeID != null && !string.IsNullOrEmpty(serverContext.IDAttributeID.ID))
                || (serverContext.CacheDataContexts != null && serverContext.CacheDataContexts.Length > 0))
            {
                m_cacheDataContexts = new RTCacheDataContextCollection(this,
                                                                     serverContext.IDAttributeID,
                                                                     serverContext.CacheDataContexts);
            }
            m_sendSessionParameters = serverContext.SendParameters;
            // Only activation and deactivation are hooked here; the Change and SelectionChange
            // handlers are attached later, by change tracking and by activation.
            HookEvents();

            m_oldSheetName = name;
            // The title expression exists only for a non-empty title value; without it
            // UpdateWorksheetTitle returns at once and the sheet name is never changed.
            if (m_sheetMetadata.Worksheet.Title != null && !string.IsNullOrEmpty(m_sheetMetadata.Worksheet.Title.Value))
            {
                m_titleExpression = new RTLabelExpression(this, this, m_sheetMetadata.Worksheet.Title);
                m_titleExpression.PropertyName = "Worksheet.Title";
                m_titleExpression.WorksheetName = name;
            }
        }

        /**
         * Find an RT component by its ID.
         */
        internal RTComponent FindRTComponent(String id)
        {
            // Searches components first, then events, then menu items, and returns the first exact
            // id match, so a component hides an event or menu item that has the same id; returns
            // null when nothing matches.
            foreach (RTComponent comp in this.m_components.Items)
            {
                if (comp.Id.Equals(id))
                {
                    return comp;
                }
            }
            foreach (RTComponent ev in this.m_events.Items)
            {
                if (ev.Id.Equals(id))
                {
                    return ev;
                }
            }
            foreach (RTMenuItem item in m_menuItems.Items)
            {
                if (item.Id.Equals(id))
                {
                    return item;
                }
            }
            return null;
        }

        /**
         * Clear all worksheet data
         */

        internal void ClearData()
        {
            // Clearing writes into cells, so it runs with protection lifted and restored
            // afterwards.
            this.InvokeUnprotected(DoClearData);
        }

        private void DoClearData()
        {
            // Filtered-out rows are shown before any component clears its data.
            ClearWorksheetFilters("ClearData");
            bool needsPopulate = false;
            try
            {
                // The assignment records whether tracking was on. Turning tracking off unhooks the
                // Change event, so the clearing below never reaches HandleWorksheetChange, and the
                // finally block turns it back on even when a component throws.
                if (needsPopulate = this.TrackUserChanges)
                {
                    // do not track the changes made while clearing
                    this.TrackUserChanges = false;
                }
                // clear the data of each component on the sheet
                foreach (RTComponent comp in this.m_components.Items)
                {
                    // clear the data of the model objects wrapped by the rt components  
                    comp.ClearData();
                }
            }
            finally
            {
                if (needsPopulate)
                {
                    this.TrackUserChanges = true;
                }
            }


        }

        #region Sheetstartupparameters


        internal bool EvaluateWorkbookParameter(string paramId, out string retVal)
        {
            // Two gates apply: the id must be a workbook parameter the controller knows, and a
            // value must be present in the startup parameters. A known id with no startup value,
            // or with no startup parameters at all, returns false with a null retVal.
            if (!this.m_controller.FindWorkbookParameter(paramId))
            {
                Logger.CommonLogger.LogVerbose(
                    StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookParameterId, paramId));
                retVal = null;
                return false;
            }

            var startupParams = this.m_controller.StartupParameters;
            if (startupParams != null)
            {
                if (startupParams.TryGetValue(paramId, out retVal))
                {
                    return true;
                }
            }
            // nowhere to be found
            Logger.CommonLogger.LogVerbose("Worksheet parameter evaluation did not find workbook parameter: " + paramId);
            retVal = null;
            return false;
        }

        #endregion

        #region Simple Properties

        /// <summary>
        /// Returns the underlying <code>BindingContainer</code> for this
        /// worksheet.
        /// </summary>
        public BindingContainer BindingContainer
        {
            get { return m_bindingContainer; }
        }

        /// <summary>
        /// Returns the underlying <code>RTComponents</code> for this
        /// worksheet.
        /// </summary>
        public RTComponentCollection SheetComponents
        {
            get { return this.m_components; }
        }

        /// <summary>
        /// DataEntryUIManager for this worksheet.
        /// </summary>
        public ExcelController UIController
        {
            get { return m_controller; }
        }

        /// <summary>
        /// The excel worksheet object wrapped by this layer.
        /// </summary>
        internal ExcelWorksheet Worksheet
        {
            get { return this.m_worksheet; }
        }

        /// <summary>
        /// Set true when InitializeComponents had to load metadata from the server; Initialize sets
        /// it back to false when that attempt fails because a user session is required.
        /// </summary>
        internal bool SessionEstablishedInInit { get; private set; }

        /// <summary>
        /// <para>Returns the name of the worksheet</para>
        /// </summary>
        public string WorksheetName
        {
            get { return this.Worksheet.Name; }
        }

        /// <summary>
        /// Control for reading and writing data from the worksheet cache file.
        /// </summary>
        public DIWorksheetCache WorksheetCache
        {
            get { return this.m_cache; }
        }

        public RTCacheDataContextCollection CacheDataContexts
        {
            get { return this.m_cacheDataContexts; }
        }

        public string WorksheetErrorLabel
        {
            get
            {
                // Never null: an unset label reads as an empty string, which
                // DisplayWorksheetErrors replaces with the default prompt.
                return m_worksheetErrorLabel ?? String.Empty;
            }
        }

        /// <summary>
        /// Clears the in-memory label and the details stored in the worksheet cache, then redraws
        /// the error components so their expressions show the empty state.
        /// </summary>
        public void ClearErrors()
        {
            m_worksheetErrorLabel = null;
            m_cache.WorksheetErrorDetails = null;
            UpdateErrorComponents();
        }

        #endregion

        #region Internal Workbook Methods

        /// <summary>
        /// Marker text that Ensure writes into A1 of the inserted column; both Ensure and Delete
        /// compare A1 with it before acting, which makes each of them do nothing when called twice.
        /// </summary>
        private const string HiddenTableRowCacheColumnHeaderLabel = "TABLE_ROW_CACHE_COLUMN";
        private const string HiddenTableRowCacheAddr = "$A$1";

        /// <summary>
        /// Deletes column A only when A1 holds the marker; shifting left moves every column back to
        /// where it was before Ensure inserted the hidden one.
        /// </summary>
        public void DeleteHiddenTableRowCacheColumn()
        {
            ExcelRange source = Worksheet.GetRange(HiddenTableRowCacheAddr);
            object val = source.Value2;
            if (val == null || !val.ToString().Equals(HiddenTableRowCacheColumnHeaderLabel))
            {
                // no need
                return;
            }

            ExcelRange entireColumn = source.GetEntireColumn();
            entireColumn.Delete(ExcelDeleteShiftDirection.ShiftToLeft);
        }

        public void EnsureHiddenTableRowCacheColumn()
        {
            // The column is needed only when RequiresHidingRowCacheColumn says so; otherwise the
            // sheet layout is left alone.
            if (!RequiresHidingRowCacheColumn())
            {
                // no need
                return;
            }

            // we need to hide A1 and insert some tracking label naems so our caching works in this workbook
            ExcelRange source = Worksheet.GetRange(HiddenTableRowCacheAddr);
            // A missing marker means no hidden column yet, so a new column A is inserted and
            // existing content, hyperlinks included, moves one column to the right.
            object val = source.Value2;
            if (val == null || !val.ToString().Equals(HiddenTableRowCacheColumnHeaderLabel))
            {
                // Add a column and write a hidden value to it. This will take care of moving items like hyperlinks etc.
                ExcelRange entireColumn = source.GetEntireColumn();
                entireColumn.Insert(ExcelInsertShiftDirection.ShiftToRight);

                // A1 is fetched again after the insert so the marker goes into the new, empty
                // column A and not into the cell that was shifted right.
                source = Worksheet.GetRange(HiddenTableRowCacheAddr);
                // make sure to set the value after the presetting of the autotrunc etc
                source.Value2 = HiddenTableRowCacheColumnHeaderLabel;
            }

            // let's go ahead and perform some sanity checks
            ExcelRange col = source.GetEntireColumn();
            // These checks run on every call, even when the marker was already present, so a
            // column the user unhid or set to wrap is put back to hidden and unwrapped.
            if (col.WrapText)
            {
                col.WrapText = false;
            }
            if (!col.Hidden)
            {
                col.Hidden = true;
            }
        }

        public BindingContainer CheckDynamicColumnsBindingContainer
        {
            get
            {
                // Lazy creation: the container is built on first read and then reused until
                // TerminateCheckDynamicColumnsBC drops it.
                if (null == m_bcCheckDynamicColumns)
                {
                    InitializeCheckDynamicColumnsBC();
                }

                return m_bcCheckDynamicColumns;
            }
        }

        #endregion

        #region User Change Tracking

        public bool TrackUserChanges
        {
            get
            {
                // Reports true only when tracking was requested and the Change handler really is
                // attached.
                return m_trackUserChanges && m_changeEventIsHooked;
            }
            set
            {
                // Setting the current value does nothing, which keeps hook and unhook calls
                // balanced.
                if (m_trackUserChanges == value)
                {
                    return;
                }
                m_trackUserChanges = value;
				if (m_trackUserChanges)
				{
					// m_needToHookChangeEvent starts true, so the first enable hooks the event and
					// clears the flag. A later disable stores whether the event was hooked, so the
					// next enable hooks it again. Example: enable hooks it (need = false); disable
					// finds it hooked (need = true) and unhooks it; enable hooks it again.
					if (m_needToHookChangeEvent)
					{
						HookChangeEvent();
						m_needToHookChangeEvent = false;
					}
				}
				else
				{
					if (m_needToHookChangeEvent = m_changeEventIsHooked)
					{
						UnhookChangeEvent();
					}
				}

                // The new value is also pushed to every table and to the list of each cell list,
                // so their own change handling starts and stops together with the sheet.
                if (this.SheetComponents != null)
                {
                    foreach (RTWorksheetComponent comp in this.SheetComponents.Items)
                    {
                        if (comp is RTTableComponent)
                        {
                            (comp as RTTableComponent).TrackUserChanges = value;
                        }
                        else if (comp is RTCellList)
                        {
                            (comp as RTCellList).List.TrackUserChanges = value;
                        }
                    }
                }
            }
        }

        ///
        /// Excel doesn't really let me find out if a worksheet object is 'deleted'. When an Worksheet is deleted in the Excel
        /// OM directly, the wrapper is not notified.
        /// 
        /// If we have been accessing a deleted worksheet we get a COMException which we will catch and attempt to determine if
        /// there is a worksheet with that name.
        /// 
        internal bool IsDeleted
        {
            // Delegates to the Excel wrapper, which checks whether the sheet still exists.
            get { return Worksheet.IsDeleted; }
        }

        #endregion

        #region Events

        public bool IsEventCached(string eventName)
        {
            // Cached events are recorded per worksheet in the workbook cache, keyed by event name.
            return this.UIController.WorkbookCache.IsEventCached(this.Worksheet, eventName);
        }

        public void CacheEvent(string eventName)
        {
            this.UIController.WorkbookCache.CacheEvent(this.Worksheet, eventName);
        }

        internal RTMenuItemCollection MenuItems
        {
            get { return this.m_menuItems; }
        }

        internal bool IsTerminated { get; private set; }

        private void InitializeErrorComponents(RTComponentCollection components)
        {
            // The list is rebuilt from scratch on every call and skips null entries.
            m_errorComponents = new List<RTWorksheetComponent>();
            foreach (RTWorksheetComponent component in components.Items)
            {
                if (component != null && component.HasWorksheetErrorsExpression)
                {
                    m_errorComponents.Add(component);
                }
            }
        }

        private void UpdateErrorComponents()
        {
            if (m_errorComponents == null)
            {
                return;
            }
            foreach (RTWorksheetComponent component in m_errorComponents)
            {
                // Each error component redraws from its model, which picks up the label and
                // details currently stored.
                component.TransferModelDataToSheetWrapEx();
            }
        }

        #endregion

        #region Worksheet Cache

        /// <summary>
        /// Reads the cached worksheet data, once.
        /// </summary>
        private void ReadCacheData()
        {
            // The cache is read at most once per instance; HaveReadCache is never reset here, so
            // repeated InitializeComponents calls do not read it again.
            if (this.HaveReadCache)
            {
                return;
            }
            this.WorksheetCache.ReadCacheData(this);
            HaveReadCache = true;
        }

        private bool HaveReadCache { get; set; }

        /// <summary>
        /// Writes the worksheet cache data and the time zone cache item.
        /// </summary>
        internal void FlushCache()
        {
            // The worksheet data goes to the worksheet cache first; the time zone entry is flushed
            // only when one exists.
            this.WorksheetCache.WriteCacheData(this);
            if (this.TzCacheItem != null)
            {
                this.TzCacheItem.Flush();
            }
        }

        #endregion

        #region Row Cache

        // per instance cache
        private bool m_hideColumnASet = false;
        /// <summary>
        /// Memoized answers, computed on first use and kept for the life of this instance.
        /// </summary>
        private bool m_hasROTs;
        private bool m_hasROTsSet;

        private bool RequiresHidingRowCacheColumn()
        {
            // Computed once: later changes to components or to the controller's enabled version
            // are not reflected.
            if (m_hideColumnASet)
            {
                return m_hideColumnA;
            }

            // The hidden column is needed when the controller reports no enabled version or the
            // sheet holds a read-only table. Example: with an enabled version and only data entry
            // tables this is false, and EnsureHiddenTableRowCacheColumn returns without touching
            // column A.
            OracleReleaseNumber enabledControllerVersion = this.m_controller.StartupInfo.EnabledVersion;
            // we only need to force this insertion if the controller doesn't support 11.5 or we have ROTs
            m_hideColumnA = enabledControllerVersion == null || HasROTs();
            m_hideColumnASet = true;
            return m_hideColumnA;
        }

        private bool HasROTs()
        {
            if (m_hasROTsSet)
            {
                return m_hasROTs;
            }

            m_hasROTs = false;
            // Runtime tables are checked when the component collection exists; otherwise the
            // metadata is checked for read-only tree table entries.
            if (this.m_components != null)
            {
                // if the components do exist on the sheet then use that as the check
                foreach (RTTableComponent t in this.m_components.Tables)
                {
                    if (t is RTReadOnlyTable)
                    {
                        m_hasROTs = true;
                        break;
                    }
                }
            }
            else
            {
                // we didn't have components on this sheet (possibly due to an exception populating the components) so
                // simply sniff the metadata
                foreach (WorksheetComponentMetadata rt in this.m_sheetMetadata.Components)
                {
                    if (rt is ReadOnlyTreeTableMetadata)
                    {
                        m_hasROTs = true;
                        break;
                    }
                }
            }
            m_hasROTsSet = true;
            return m_hasROTs;
        }

        #endregion

        #region TZ Sensitive Data

        private TzSensitivity CheckForTzsd()
        {
            // Decision order: an initialized sheet skips the cache; a sheet never loaded has no
            // data; otherwise a cached known value wins; then the binding container metadata; and
            // only if that does not rule the data out are the components asked.
            TzSensitivity tzs = TzSensitivity.No;

            // the worksheet name is only needed for trace logging
            string wsn = Logger.CommonLogger.IsVerbose ? this.WorksheetName : string.Empty;

            bool cache;
            if (this.AreComponentsInitialized)
            {
                cache = false;
                Logger.CommonLogger.LogVerbose("Checking for time zone sensitive data in "
                    + "worksheet: {0} (initialized)", wsn);
            }
            else
            {
                // A sheet whose first load never finished has never written data to its cells, so
                // there is nothing time zone sensitive.
                if (this.WorksheetCache.IsFirstLoad)
                {
                    Logger.CommonLogger.LogVerbose("Never loaded metadata for worksheet: {0}, does "
                        + "not have any time zone sensitive items", wsn);
                    return tzs;
                }
                else
                {
                    cache = true;
                    Logger.CommonLogger.LogVerbose("Checking for time zone sensitive data in "
                        + "worksheet: {0} (un-initialized)", wsn);
                }
            }

            if (cache)
            {
                // Unknown means no usable cached value; the check then falls through to the
                // binding container.
                tzs = this.LoadTzsdCacheState();
                if (tzs != TzSensitivity.Unknown)
                {
                    Logger.CommonLogger.LogVerbose("Using cached time zone sensitive data value: "
                            + "{0} for worksheet: {1}", tzs, wsn);
                    return tzs;
                }
            }

            // Unknown comes back when the metadata is not cached; that case goes on to the
            // component check below.
            tzs = this.CheckBcForTzSensitivity();
            Logger.CommonLogger.LogVerbose("Binding container: {0} for worksheet: {1} reports time"
                    + " zone sensitivity: {2}", this.BindingContainer.Id, wsn, tzs);
            // Only an explicit No ends the check here; Unknown or a positive answer
            // continues.
            if (tzs == TzSensitivity.No)
            {
                return tzs;
            }

            // Components are built without UI, buttons or events just to answer the question.
            // Example: an uninitialized sheet with no cached value whose container reports
            // sensitive data gets Initialize(false), then the components decide.
            if (!this.AreComponentsInitialized) Initialize(false);
            tzs = this.SheetComponents.CheckTzSensitivity();
            Logger.CommonLogger.LogVerbose("Components for worksheet: {0} detected time zone "
                + "sensitivity: {1}", wsn, tzs);
            return tzs;
        }

        private TzSensitivity CheckBcForTzSensitivity()
        {
            // The server is never contacted here: missing metadata is read only from the metadata
            // cache, and if it is still missing the answer is Unknown.
            BindingContainer bc = this.BindingContainer;

            if (!bc.HasMetadata)
            {
                // Check the cache
                this.UIController.BindingContainerMetadataCache.ReadBindingContainerMetadataFromCache(bc);
                if (!bc.HasMetadata)
                {
                    Logger.CommonLogger.LogVerbose("unable to read cached metadata for BindingContainer"
                        + ": {0}, reporting time zone sensitivity: unknown", bc.Id);
                    return TzSensitivity.Unknown;
                }
            }
            return TimeZoneComponentHelper.CheckBcForTzSensitivity(bc);
        }

        private void CacheTzValue(TzSensitivity tzs)
        {
            // A new cache entry is created only for a known value, so Unknown is never written for
            // a sheet without an entry; an existing entry is overwritten with any value, Unknown
            // included.
            if (null == this.TzCacheItem)
            {
                if (tzs != TzSensitivity.Unknown)
                {
                    this.TzCacheItem =
                        this.UIController.WorkbookCache.CreateWorksheetTzCacheItem(this.Worksheet);
                    this.TzCacheItem.TzSensitivity = tzs;
                }
            }
            else
            {
                TzCacheItem.TzSensitivity = tzs;
            }
        }

        #endregion

        #region User actions

        public RTAction.ActionResult Invoke(RTAction rtAction)
        {
            // A null action, an action that is not a worksheet method, or a method other than the
            // three below all count as success without doing anything.
            if (rtAction == null)
            {
                return RTAction.ActionResult.Succeeded;
            }

            if (rtAction is RTWorksheetMethod)
            {
                var rtWorksheetMethod = rtAction as RTWorksheetMethod;
                if (rtWorksheetMethod.WorksheetMethod.Method == WorksheetMethodType.UpSync)
                {
                    // UpSync sends sheet data up to the model; DownSync brings model data down to the
                    // sheet.
                    return UpSync(rtWorksheetMethod);
                }
                else if (rtWorksheetMethod.WorksheetMethod.Method == WorksheetMethodType.DownSync)
                {
                    return DownSync(rtWorksheetMethod);
                }
                else if (rtWorksheetMethod.WorksheetMethod.Method == WorksheetMethodType.DisplayWorksheetErrors)
                {
                    return DisplayWorksheetErrors(rtAction);
                }
            }

            return RTAction.ActionResult.Succeeded;
        }

        private RTAction.ActionResult DisplayWorksheetErrors(RTAction rtAction)
        {
            // Reading the details from the worksheet cache can throw; that is reported to the user
            // as a parse failure and the action fails without showing the list.
            List<SyncErrorMessage> messages;
            string title = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_WORKSHEET_TITLE");
            string prompt;
            try
            {
                messages = this.m_cache.WorksheetErrorDetails;
            }
            catch (Exception e)
            {
                Logger.CommonLogger.LogVerbose(e, "failed to retrieve errors for this worksheet");
                prompt = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_PARSE_FAILURE");
                MsgUtils.Alert(prompt, title, MessageBoxIcon.Error);
                return RTAction.ActionResult.Failed;
            }
            // A label given through SetErrors wins; otherwise the default prompt resource is used.
            prompt = this.WorksheetErrorLabel;
            if (string.IsNullOrEmpty(prompt))
            {
                prompt = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_WORKSHEET_PROMPT");
            }

            // PreDialog and PostDialog wrap the modal list so the action set can prepare for the
            // dialog and resume after it.
            rtAction.ActionSet.PreDialog();
            ErrorsListPresenter.DisplayErrorsList(title, prompt, messages);
            rtAction.ActionSet.PostDialog(RTAction.ActionResult.Succeeded);
            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Collects dirty state from the sheet components and from the cached attribute data; only
        /// when something changed does the action set get asked to sync the model and the change
        /// indicator get set.
        /// </summary>
        public RTAction.ActionResult TransferSheetDataToModel(RTWorksheetMethod wsMethod)
        {
            Logger.CommonLogger.LogVerbose("DIWorksheet.Invoke: " + wsMethod.ToString());

            var actionSet = wsMethod.ActionSet;
            var isDirty = false;

            // Get the runtime worksheet's sheet data and set it into the binding objects 
            // (in our case just the Attribute objects)
            isDirty |= this.SheetComponents.TransferSheetDataToModel(true);

            // Handle cached attributes
            DIWorksheetCache dataCache = this.WorksheetCache;
            if (null != dataCache && dataCache.HasCachedAttributeData)
            {
                // Cached attribute values are written after the component data, so they override
                // what the components set.
                isDirty |= dataCache.TransferCachedAttributeDataToModel(this);
            }

            if (isDirty)
            {
                actionSet.NeedsSyncModel = true;

                /*
                 * Set the change indicator value if this sheet has one.
                 * This must be done post handling the cached attribute values so that
                 * they don't overwrite this
                 */
                if (null != dataCache && null != m_changeIndicator)
                {
                    // The stored indicator value is applied only when non-empty, so a sheet with
                    // no stored value leaves the binding unchanged.
                    String id = dataCache.GetChangeIndicatorValue(m_changeIndicator.Id);
                    if (!string.IsNullOrEmpty(id))
                    {
                        m_changeIndicator.SetChangeIndicator(id);
                    }
                }
            }
            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Components draw model data first; then the current cached attribute values and change
        /// indicator are saved into the worksheet cache, so a later upload can write them back into
        /// the model.
        /// </summary>
        public RTAction.ActionResult TransferModelDataToSheet(RTWorksheetMethod wsMethod)
        {
            Logger.CommonLogger.LogVerbose("DIWorksheet.Invoke: " + wsMethod.ToString());
            var actionSet = wsMethod.ActionSet;

            //Get the data from the model (via the binding objects)
            //and set it into the corresponding widgets
            this.SheetComponents.TransferModelDataToSheet();

            // Handle cached attributes
            DIWorksheetCache worksheetCache = this.WorksheetCache;
            if (null != worksheetCache)
            {
                worksheetCache.SetCachedAttributeData(m_cachedAttrs);
                worksheetCache.SetChangeIndicatorValue(m_changeIndicator);
            }
            return RTAction.ActionResult.Succeeded;
        }
        #endregion

        #region Worksheet handling

        private int LastRowInSheet
        {
            // Read through Excel on every access; UpdateSheetSize stores a snapshot so change
            // handling can compare against it.
            get { return Worksheet.GetUsedRange().SheetExtentRow; }
        }

        internal void UpdateSheetSize()
        {
            // The stored value becomes the previous extent passed to the next change handling;
            // data entry grids also recompute their size.
            m_lastRowInSheet = LastRowInSheet;
            foreach (RTTableComponent tableComponent in m_components.Tables)
            {
                RTDataEntryGrid grid = tableComponent as RTDataEntryGrid;
                if (grid != null)
                {
                    grid.UpdateTableSize();
                }
            }
        }


        #region worksheet protection

        //
        // Excel has many options for when and how to protect worksheets.  Currently we've
        // extended the existing "Protect: External/Internal" options with a third choice, "None".
        // We key off that value to prevent (in the "None" case) any protection of the worksheet
        // and the ranges belonging to it.  For the other cases we'll protect, and then lock the
        // component ranges as appropriate.
        //
        internal bool ApplyRangeLocking
        {
            // Fixed at construction from the protection mode, so later metadata changes do not
            // affect it.
            get { return this.m_applyRangeLocking; }
        }

        private void Unprotect()
        {
            try
            {
                // A deleted sheet is skipped because its wrapper can no longer be protected or
                // unprotected.
                Logger.CommonLogger.LogVerbose("Unprotecting worksheet: {0}", this.m_codeName);
                if (IsDeleted)
                {
                    Logger.CommonLogger.LogVerbose("worksheet deleted. skipping unprotect");
                    return;
                }

                // NOTE: we really should enable unsetting the protection password
                // This is only enabling the case when we want to remove protection
                // but we don't have a password set for the worksheet (and hence used NULL as the password)
                bool usePassword = ProtectionMode != ProtectionMode.Off;
                string protectPassword = usePassword ? ProtectionPassword : null;
                this.Worksheet.Unprotect(protectPassword);

                // If the password format is wrong (eg > 255 characters) the Unprotect above will NOT throw an exception.
                // Solution: If no password is supplied, the exception will the thrown above. But when the password is
                // incorrect an exception will be thrown when trying to protect.
                if (!usePassword && this.Worksheet.IsProtected())
                {
                    throw new RTErrors.UnprotectWorksheetFailureException();
                }
            }
            catch (RTErrors.UnprotectWorksheetFailureException)
            {
                // The method's own failure exception passes through unchanged; any other exception
                // is wrapped in it, so callers handle a single type.
                throw;
            }
            catch (Exception ex)
            {
                throw new RTErrors.UnprotectWorksheetFailureException(ex);
            }
        }

        private void Protect()
        {
            // A deleted sheet is skipped, the same as in Unprotect.
            if (IsDeleted)
            {
                Logger.CommonLogger.LogVerbose("worksheet deleted. skipping protect");
                return;
            }
            // Off never protects, Automatic protects with the configured password, and any other
            // mode throws NotSupportedException.
            switch (this.ProtectionMode)
            {
                case ProtectionMode.Off:
                    return; // no need to protect in this case
                default:
                    throw new NotSupportedException("Unexpected protection mode: " + this.ProtectionMode);
                case ProtectionMode.Automatic:
                    Logger.CommonLogger.LogVerbose("Protecting worksheet: {0}", this.m_codeName);
                    this.Worksheet.Protect(this.ProtectionPassword);
                    break;
            }
        }

        private string ProtectionPassword
        {
            get
            {
                // Excel accepts at most 255 characters, so a longer password is cut to its first
                // 255 characters; for example a 300-character password is used as its first 255.
                // Null or empty passwords are returned as they are.
                String password = m_sheetMetadata.Worksheet.Protection.Password;

                // Trim the password if the excel raw password exceeds 255 characters. This is a limitation of excel.
                if (!string.IsNullOrEmpty(password) && (password.Length > 255))
                {
                    Logger.CommonLogger.LogVerbose(
                        "Trimming worksheet protection password for: {0}, was: {1}",
                        WorksheetName,
                        password.Length);
                    password = password.Substring(0, 255);
                }

                return password;
            }
        }

        private ProtectionMode ProtectionMode
        { get { return this.m_sheetMetadata.Worksheet.Protection.Mode; } }

        /// <summary>
        /// Protection is lifted only if the sheet was protected, and the finally block protects it
        /// again even if the action throws. A nested call sees an unprotected sheet, leaves
        /// protection alone, and the outermost call restores it.
        /// </summary>
        internal void InvokeUnprotected(System.Action action)
        {
            bool wasProtected = false;

            try
            {
                wasProtected = this.Worksheet.IsProtected();
                if (wasProtected)
                {
                    Unprotect();
                }

                action.Invoke();
            }
            catch (RTErrors.UnprotectWorksheetFailureException)
            {
                // After a failed unprotect, clearing the flag stops the finally block from trying
                // to protect again, and the failure reaches the caller.
                wasProtected = false;
                throw;
            }
            finally
            {
                if (wasProtected)
                {
                    Protect();
                }
            }
        }

        #endregion

        #region worksheet change management

        /**
         * Handle worksheet change event
         */

        private bool ShouldUndoWorksheetChange(ExcelRange target, Dictionary<string, ExcelRangeArea> tableAreas,
            int prevLastRowInSheet, int currLastRowInSheet)
        {
            // A null map means no table on the sheet has a named range, so there is no key column
            // to check.
            if (tableAreas == null)
            {
                return false;
            }

            bool hasKeyChange = false;

            // Only data entry grids with a named range area are asked; the first grid that reports
            // a key column change ends the loop.
            foreach (RTTableComponent tableComponent in m_components.Tables)
            {
                RTDataEntryGrid grid = tableComponent as RTDataEntryGrid;

                if (grid != null)
                {
                    ExcelRangeArea area;
                    if (tableAreas.TryGetValue(tableComponent.Id, out area) && area != null)
                    {
                        hasKeyChange |= grid.HasKeyColumnChanged(target, area, prevLastRowInSheet, currLastRowInSheet);
                        if (hasKeyChange)
                        {
                            break;
                        }
                    }
                }
            }

            if (!hasKeyChange)
            {
                return false;
            }

            // The warning is shown before returning true, so the caller only has to undo.
            MsgUtils.ReportWarning(RTErrors.KeyColumnModifiedWarning.Message);
            return true;

        }

        private void HandleTableChange(
            ExcelRange target,
            Dictionary<string, ExcelRangeArea> tableAreas,
            int prevLastRowInSheet,
            int currLastRowInSheet)
        {
            // Null areas mean no table covers any range, so there is nothing to pass on.
            if (tableAreas == null)
            {
                return;
            }

            bool screenUpdating = false;
            bool enableCalculation = false;

            ExcelApplication xlApp = ExcelApplication.Instance;

            LovCache lovCache = this.UIController.LovCache;
            // True only if lookup optimization was off, so the finally block turns off only what
            // this method turned on and leaves a caller's setting alone.
            bool startedOptimizeLookups = !lovCache.OptimizeLookup;

            try
            {
                // Screen updating and calculation are turned off only if they were on, and only
                // those are restored. Example: if screen updating was already off it stays off
                // afterwards.
                if (screenUpdating = xlApp.ScreenUpdating)
                {
                    xlApp.ScreenUpdating = false;
                }

                if (enableCalculation = Worksheet.EnableCalculation)
                {
                    Worksheet.EnableCalculation = false;
                }

                if (startedOptimizeLookups)
                {
                    lovCache.OptimizeLookup = true;
                }

                // Each table with a named range area gets the changed range plus the previous and
                // current last row of the sheet.
                foreach (RTTableComponent tableComponent in m_components.Tables)
                {
                    ExcelRangeArea area;
                    if (tableAreas.TryGetValue(tableComponent.Id, out area) && area != null)
                    {
                        tableComponent.ChangeTrackingHelper.Worksheet_Change(target, area, prevLastRowInSheet, currLastRowInSheet);
                    }
                }
            }
            finally
            {
                if (startedOptimizeLookups)
                {
                    lovCache.OptimizeLookup = false;
                }

                if (enableCalculation)
                {
                    Worksheet.EnableCalculation = true;
                }

                if (screenUpdating)
                {
                    xlApp.ScreenUpdating = true;
                }
            }
        }

        #endregion

        #region store worksheet and file references common to each uicomponent

        /**
        * Get a hash of the table names on the sheet and their corresponding range areas
        */
        private Dictionary<string, ExcelRangeArea> GetTableNamedRangeAreas()
        {
            // Returns null rather than an empty map when no table has an area; both callers treat
            // null as nothing to do. Add throws ArgumentException if two tables share an id.
            Dictionary<string, ExcelRangeArea> tableAreas = null;
            foreach (RTTableComponent tableComponent in m_components.Tables)
            {
                ExcelRangeArea area = tableComponent.GetNamedRangeArea();
                if (area != null)
                {
                    if (tableAreas == null)
                    {
                        tableAreas = new Dictionary<string, ExcelRangeArea>();
                    }
                    tableAreas.Add(tableComponent.Id, area);
                }
            }
            return tableAreas;
        }


        #endregion

        #region component handling

        private void InitializeComponents(bool isFirstLoad)
        {
            // Runs once per instance; a throw before the flag at the end leaves it false, so the
            // next Initialize starts over.
            if (this.AreComponentsInitialized)
            {
                return;
            }

            // Parameters are built and bound on first load, or on every initialization when they
            // are sent with each request.
            if (isFirstLoad || this.m_sendSessionParameters)
            {
                InitializeBCParameters();
            }
            // Calling populate after registering 'before' listeners in order to
            // insure they get a chance to add bindings on population.

            InitializeBCListeners();

            // A first load has no cached cell data yet, so reading the cache is skipped.
            if (!isFirstLoad)
            {
                this.ReadCacheData();
            }
            else
            {
                Logger.CommonLogger.LogVerbose("first load for worksheet, no cached data");
            }

            // Check the cache for the metadata
            if (!this.m_bindingContainer.HasMetadata)
            {
                // On a first load the metadata cache is not consulted and metadata comes from the
                // server.
                if (!isFirstLoad)
                {
                    // ensure bc has as much metadata as is currently cached
                    this.m_controller.BindingContainerMetadataCache.ReadBindingContainerMetadataFromCache(this.m_bindingContainer);
                }
                if (!this.BindingContainer.HasMetadata)
                {
                    // Without the before-request listeners, which exist only when parameters are
                    // sent per session, the parameters are set once directly before the server
                    // metadata load.
                    if (isFirstLoad && !this.m_sendSessionParameters)
                    {
                        this.SetBCParameters(this.BindingContainer);
                    }
                    this.BindingContainer.LoadMetadata();
                    // Reaching this point means a server request was made during initialization.
                    this.SessionEstablishedInInit = true;
                    if (!this.BindingContainer.HasMetadata)
                    {
                        // Metadata still missing after the server load stops initialization;
                        // Initialize reports it and terminates the sheet.
                        throw new RTErrors.WorksheetMdLoadFailedException();
                    }
                    // Saving the metadata lets later loads and time zone checks find it in the
                    // cache without the server.
                    this.m_controller.BindingContainerMetadataCache.CacheBindingContainerMetdata(this.BindingContainer);
                }
            }

            // Metadata must be present before validation and binding; validation never throws and
            // only logs.
            this.ValidateWorksheetMetadata();

            // Bind events
            this.m_events.Bind();
            // Bind menu items
            this.m_menuItems.Bind();

            // Bind RTComponents to UI bindings
            this.m_components.Bind();

            // Bind cache data contexts
            if (this.m_cacheDataContexts != null)
            {
                this.m_cacheDataContexts.Bind();
            }

            //
            // Initialize Row Caching
            // 
            var changeIndicatorAttrBindingId = this.m_sheetMetadata.Worksheet.RowData.ChangeIndicatorAttributeID;
            if (changeIndicatorAttrBindingId != null && !string.IsNullOrEmpty(changeIndicatorAttrBindingId.ID))
            {
                // The change indicator id must resolve to an attributes binding; a missing or
                // differently typed binding stops initialization.
                m_changeIndicator =
                    this.BindingContainer.FindControlBinding(changeIndicatorAttrBindingId.ID) as CtrlAttrsBinding;
                if (m_changeIndicator == null)
                {
                    throw new RTErrors.ComponentsAttributeNotFoundException(changeIndicatorAttrBindingId.ID);
                }
            }

            // Setup Cached Attributes
            CachedAttribute[] cachedAttrs = this.m_sheetMetadata.Worksheet.RowData.CachedAttributes;
            if (cachedAttrs != null && cachedAttrs.Length > 0)
            {
                // Cleared before filling so a repeated initialization starts from an empty map; a
                // cached attribute id that appears twice in the metadata makes Add throw.
                m_cachedAttrs.Clear();

                foreach (CachedAttribute cachedAttr in cachedAttrs)
                {
                    CtrlAttrsBinding attrBinding =
                        this.BindingContainer.FindControlBinding(cachedAttr.AttributeID.ID) as CtrlAttrsBinding;
                    if (attrBinding == null)
                    {
                        throw new RTErrors.ComponentsAttributeNotFoundException((cachedAttr.AttributeID.ID));
                    }
                    this.m_cachedAttrs.Add(attrBinding.Id, attrBinding);
                }
            }

            // Error components are collected only after binding, so each component's errors
            // expression is known.
            InitializeErrorComponents(this.m_components);

            this.AreComponentsInitialized = true;
        }

        private void InitializeListCache(LovCacheItem lovCacheItem)
        {
            // EnsureNamedRange runs whatever the log level, because it is the left operand; the
            // warning details are gathered only when it returns null and warnings are logged.
            if ((lovCacheItem.EnsureNamedRange() == null) && (Logger.CommonLogger.IsWarning))
            {
                RTList rtList = lovCacheItem.ListComponent;
                string msg = String.Empty;
                string bindingId = (rtList.ListBinding != null) ? rtList.ListBinding.Id : String.Empty;
                string componentId = String.Empty;
                string componentType = String.Empty;
                string tableId = String.Empty;

                // Looking up the owner only feeds the message, so a failure here leaves the ids
                // empty and the warning is still logged.
                try
                {
                    ICellComponent tableOwner = rtList.Owner;
                    if (tableOwner is RTColumn)
                    {
                        componentId = (tableOwner as RTColumn).Id;
                        tableId = (tableOwner as RTColumn).Table.Id;
                    }
                    else if (tableOwner is RTWorksheetComponent)
                    {
                        componentId = (tableOwner as RTWorksheetComponent).Id;
                    }
                    componentType = tableOwner.GetType().Name;
                }
                catch (Exception)
                {
                    // do nothing
                }

                msg = RTErrors.WarningListCacheInitFailed.GetMessage(bindingId, componentId, componentType, tableId);
                Logger.CommonLogger.LogWarning(msg);
            }
        }

        private void InitializeUIWithEvents(bool isFirstLoad)
        {
            // Runs once per instance; Initialize(false) never reaches here, so a sheet built for a
            // time zone check still gets its buttons and events on first activation.
            if (this.IsUiInitialized)
            {
                return;
            }

            // Buttons exist before the startup and activate events fire, so handlers of those
            // events can rely on them.
            CreateButtons();
            RaiseStartupEvent();
            RaiseActivateEvent();

            // Only a first load draws the component UI and clears the first-load flag; later loads
            // take their cell state from the cache.
            if (isFirstLoad)
            {
                /*
                 * Now that components are initialized and we're shown we can defer the drawing.
                 * this places us back at the point we were pre-metadata parallelism
                 */
                this.SheetComponents.InitializeUI();
                /*
                 * Here we reach the end of the first load. On the next cache read we know that
                 * we don't need to have the overhead of checking for the cell data
                 */
                this.WorksheetCache.IsFirstLoad = false;
            }
            this.IsUiInitialized = true;
        }

        #endregion

        #region worksheet event handling

        private void HandleWorksheetActivation(object sender, WorksheetEventArgs e)
        {
            // All activation logic, including first-time initialization, lives in
            // ActivateWorksheet.
            this.ActivateWorksheet();
        }

        private void HandleWorksheetDeactivation(object sender, WorksheetEventArgs e)
        {
            // A sheet that never finished initializing raised no activate event, so there is
            // nothing to pair with a deactivate.
            if (!this.IsInitialized)
            {
                return;
            }

            UIController.TaskPaneManager.HandleWorksheetDeactivate(this);
            this.RaiseDeactivateEvent();
            // Selection handling is dropped while the sheet is inactive; ActivateWorksheet adds it
            // again.
            UnhookSelectionChangeEvent();
        }

        private void HandleWorksheetChange(object sender, RangeEventArgs e)
        {
            // The raw flag is read so that edits made while DoHandleWorksheetChange runs, when the
            // flag is false, return here at once.
            if (!m_trackUserChanges)
            {
                return;
            }

            // Handlers and the undo write to cells, so the work runs with protection lifted.
            InvokeUnprotected(() => DoHandleWorksheetChange(e.Target));
        }

        private void DoHandleWorksheetChange(ExcelRange target)
        {
            try
            {
                // Clearing the flag stops the handlers' own cell writes, and the undo, from
                // re-entering this method; the finally block always sets it again.
                m_trackUserChanges = false;

                // The snapshot from the last change and the current extent go to the handlers
                // together. Example: if the used range ended at row 20 after the last change and
                // ends at row 22 now, handlers receive 20 and 22.
                int prevLastRowInSheet = m_lastRowInSheet;
                int currLastRowInSheet = LastRowInSheet;
                Dictionary<string, ExcelRangeArea> tableAreas = GetTableNamedRangeAreas();
                // Either the whole edit is undone, when it touched a key column, or it is passed
                // to the tables, never both.
                if (ShouldUndoWorksheetChange(target, tableAreas, prevLastRowInSheet, currLastRowInSheet))
                {
                    try
                    {
                        // Undo changes to key column and warn.
                        ExcelApplication.Instance.Undo();
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        // A COM failure of the undo is turned into a specific exception, which the
                        // catch below reports.
                        throw new RTErrors.KeyColumnUndoFailedException(e);
                    }
                }
                else
                {
                    HandleTableChange(target, tableAreas, prevLastRowInSheet, currLastRowInSheet);
                }
            }
            catch (Exception e)
            {
                // Errors are reported to the user and not thrown, so none of them reaches the
                // Excel event that raised the change.
                MsgUtils.ReportError(e);
            }
            finally
            {
                try
                {
                    // The new extent is stored even after an error, so the next change compares
                    // against the sheet as it is now.
                    UpdateSheetSize();
                }
                finally
                {
                    m_trackUserChanges = true;
                }
            }
        }
        #endregion

        #region time zone sensitivity handling

        internal TzSensitivity CheckTzSensitivity()
        {
            TzSensitivity tzs = TzSensitivity.No;
            // A deleted sheet has nothing to check; a terminated one throws, because its
            // components are gone.
            if (IsDeleted)
            {
                Logger.CommonLogger.LogVerbose("Deleted worksheet has no time zone sensitive data");
                return tzs;
            }
            if (IsTerminated)
            {
                throw new AdfdiException("cannot call method on terminated worksheet");
            }
            return CheckForTzsd();
        }

        internal void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            // Converting rewrites cell values, so it runs with protection lifted.
            InvokeUnprotected(() => DoConvertTimeZoneSensitiveData(previous, current));
        }

        private void DoConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            if (previous == null)
            {
                throw new ArgumentNullException("previous");
            }
            if (current == null)
            {
                throw new ArgumentNullException("current");
            }
            if (IsDeleted)
            {
                Logger.CommonLogger.LogVerbose("Deleted worksheet has no time zone sensitive data");
                return;
            }
            if (IsTerminated)
            {
                throw new AdfdiException("cannot call method on terminated worksheet");
            }
            if (!this.AreComponentsInitialized)
            {
                // A never-loaded sheet has no data to convert; any other uninitialized sheet is
                // built without UI so its components can convert.
                if (this.WorksheetCache.IsFirstLoad)
                {
                    // never loaded, nothing to convert
                    return;
                }
                Initialize(false);
            }
            this.SheetComponents.ConvertTimeZoneSensitiveData(previous, current);
        }

        internal TzSensitivity LoadTzsdCacheState()
        {
            // Unknown when no time zone entry exists for this sheet.
            if (this.TzCacheItem != null)
            {
                return this.TzCacheItem.TzSensitivity;
            }
            return TzSensitivity.Unknown;
        }

        internal TzSensitivity SaveTzsdCacheState()
        {
            TzSensitivity tzs;
            // An initialized sheet computes and stores a fresh value; otherwise the cached value
            // is used, and a never-loaded sheet with no cached value is stored as not present. Any
            // other Unknown is returned without storing.
            if (this.AreComponentsInitialized)
            {
                tzs = CheckTzSensitivity();
                CacheTzValue(tzs);
            }
            else
            {
                tzs = LoadTzsdCacheState();
                if (tzs == TzSensitivity.Unknown && this.WorksheetCache.IsFirstLoad)
                {
                    // a worksheet that was never loaded has no time zone sensitive data
                    tzs = TzSensitivity.No;
                    CacheTzValue(tzs);
                }
            }
            return tzs;
        }

        #endregion

        #region communication handling 

        /**
         * Initialize the list of values caches for the given lists. Dependent lists are skipped.
         */
        internal void InitializeLists(List<RTList> rtLists)
        {
            // Lists are split three ways: lists that depend on another list are skipped, lists
            // with dependents are set up one at a time without UI list bindings, and the rest are
            // set up together with their bindings. Example: A plain, B with dependent C, C
            // depending on B gives A in the batch, B alone, C skipped.
            List<LovCacheItem> independentLists = new List<LovCacheItem>();
            List<CtrlListBinding> lovBindings = new List<CtrlListBinding>();
            List<LovCacheItem> dependentOrCardLists = new List<LovCacheItem>();

            // for each list, check if already initialized
            foreach (RTList rtList in rtLists)
            {
                if (rtList.DependsOnLov != null)
                {
                    // Do not set bindings on dependent lists.
                    // Setting bindings on a dependent list overwrites (frees) values needed by the top level list
                    continue;
                }

                LovCacheItem lovCacheItem = this.UIController.LovCache.GetLovCacheItem(rtList, false);
                // Lists already cached are skipped, so calling this again for the same lists does
                // no extra work.
                if (lovCacheItem.IsCached)
                {
                    Logger.CommonLogger.LogVerbose("skipping list {0} - already cached", rtList.ListBinding.Id);
                    continue;
                }
                if (rtList.DependentLOVs != null && rtList.DependentLOVs.Count > 0)
                {
                    dependentOrCardLists.Add(lovCacheItem);
                }
                else
                {
                    independentLists.Add(lovCacheItem);
                    lovBindings.Add(rtList.ListBinding);
                }
            }

            // The batch bindings are set once on the container, then each list's hidden range is
            // created against them.
            if (independentLists.Count > 0)
            {
                // add UI list bindings to binding container
                this.BindingContainer.SetUIListBindings(lovBindings);

                // create hidden range for list range - this will also cause the bindingcontainer to get a populate call
                // if listbindings are empty.
                foreach (LovCacheItem lovCacheItem in independentLists)
                {
                    this.InitializeListCache(lovCacheItem);
                }
            }

            if (dependentOrCardLists.Count > 0)
            {
                // initialize each of these lists individually, without UI list bindings
                foreach (LovCacheItem lovCacheItem in dependentOrCardLists)
                {
                    // Bindings are cleared before each of these lists so none of the batch
                    // bindings stays in place while it initializes.
                    this.BindingContainer.SetUIListBindings(null);
                    this.InitializeListCache(lovCacheItem);
                }
            }

            // remove the list bindings we added to the BC
            this.BindingContainer.SetUIListBindings(null);
        }

        #endregion

        #region worksheet event, source

        private void RaiseStartupEvent()
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call does not cause a NullReferenceException.
            var handler = StartupEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseActivateEvent()
        {
            var handler = ActivateEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseDeactivateEvent()
        {
            var handler = DeactivateEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseShutdownEvent()
        {
            var handler = ShutdownEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Startup and Activate are raised from InitializeUIWithEvents and ActivateWorksheet;
        /// Deactivate and Shutdown from deactivation and WorksheetShutdown.
        /// </summary>
        internal event EventHandler StartupEvent;

        internal event EventHandler ActivateEvent;

        internal event EventHandler DeactivateEvent;

        internal event EventHandler ShutdownEvent;


        #endregion

        #region worksheet filter handling

        /**
         * Check if there is a worksheet filter active on any of the tables and clear it if present
         */
        internal void ClearWorksheetFilters(string operation)
        {
            // optimization as Excel COM calls on a non filtered sheet are pretty expensive
            if (Worksheet.IsFilterActive())
            {
                // Only active filters cost a COM round trip here; the operation name appears only
                // in the log.
                Logger.CommonLogger.LogInfo(RTResources.ClearWorksheetFilters, this.m_codeName, operation);
                // Showing filtered rows writes to the sheet, so it runs with protection lifted.
                InvokeUnprotected(Worksheet.ShowHiddenFilteredRows);
            }
        }

        #endregion

        #endregion
        /// <summary>
        /// Kept apart from IsUiInitialized: Initialize(false) sets only this flag, and
        /// IsInitialized needs both.
        /// </summary>
        private bool AreComponentsInitialized { get; set; }

        private bool IsUiInitialized { get; set; }

        // LIFECYCLE
        private void Initialize()
        {
            // Full initialization including the UI; this parameterless form matches Action, so
            // ActivateWorksheet can pass it to InvokeUnprotected.
            this.Initialize(true);
        }

        /// <summary>
        /// The sole responsiobility of this method is to construct the in memory object model that represents the data
        /// and UI for this worksheet.
        /// 
        /// not the appearance the appearance being defined as font color etc. It is integral to this method that it
        /// terminate without exception or the next reinitialize will not occur.
        /// </summary>

        /// <summary>
        /// It is integral to this method that it terminate without exception or the next reinitialize will not occur
        /// </summary>
        private void Initialize(bool initializeUI)
        {
            // No exception leaves this method. A missing user session is reported and the sheet
            // stays uninitialized, so a later activation can try again; any other failure
            // terminates the sheet and is reported.
            Logger.CommonLogger.LogVerbose("Initializing {0} (IsInitialized: {1})", m_worksheet.Name, this.IsInitialized);

            bool screenUpdaing = false;
            try
            {
                // We can't use Populate/cache in this method - populate will fail since the worksheet
                // will be active the first time we reach here. Instead we have to check cache outside of
                // this method

                // Can throw MdLoadFailed if md load fails.

                bool isFirstLoad = this.WorksheetCache.IsFirstLoad;
                // The first-load flag is read once and used for both stages, because
                // InitializeUIWithEvents clears it at the end.
                this.InitializeComponents(isFirstLoad);

                // Without UI, only the object model is built, which is what time zone checks and
                // conversion need.
                if (!initializeUI)
                {
                    return;
                }

                // turn off screen updating - this is a possibly necessary optimization.
                screenUpdaing = ExcelApplication.Instance.ScreenUpdating;
                // Screen updating is turned off only on the UI path and only if it was on; the
                // finally block restores it.
                if (screenUpdaing)
                {
                    ExcelApplication.Instance.ScreenUpdating = false;
                }

                // ensure components are bound to ui bindings.
                this.InitializeUIWithEvents(isFirstLoad);
            }
            catch (DataManagerErrors.UserSessionRequiredException us)
            {
                this.ReportWorksheetSheetInitFailedError(us);
                this.SessionEstablishedInInit = false;
                return;
            }
            catch (Exception e)
            {
                if (!IsTerminated)
                {
                    Terminate();
                }

                this.ReportWorksheetSheetInitFailedError(e);
                return;
            }
            finally
            {
                // now we initialize and update the original sheet cell extents from the start
                if (screenUpdaing)
                {
                    ExcelApplication.Instance.ScreenUpdating = true;
                }

                // -1 means the extent was never measured; the first initialization records it, so
                // the first change event has a baseline to compare with.
                if (m_lastRowInSheet == -1)
                {
                    this.UpdateSheetSize();
                }
            }
        }

        private void ReportWorksheetSheetInitFailedError(Exception ex)
        {
            // The user sees a message naming the sheet, with the exception attached.
            string msg = RTErrors.ErrorWorksheetSheetInitFailed.GetMessage(this.m_worksheet.Name);
            MsgUtils.ReportError(msg, ex);
        }

        internal void WorksheetShutdown()
        {
            // A deleted sheet gets neither event; otherwise deactivate fires before shutdown.
            if (!IsDeleted)
            {
                RaiseDeactivateEvent();
                RaiseShutdownEvent();
            }
        }

        internal void Terminate()
        {
            // Tracking stops and handlers are removed first, so the cleanup edits below do not
            // trigger change or selection handling.
            TrackUserChanges = false;
            UnhookEvents();

            // Protection is lifted and not restored, so buttons, filters and the sheet name can be
            // changed below.
            Unprotect();

            // Buttons and filters are touched only on a sheet that still exists; the collections
            // are terminated either way.
            if (!IsDeleted)
            {
                DestroyButtons();

                ClearWorksheetFilters("Terminate");
            }

            m_components.Terminate();
            m_events.Terminate();
            m_menuItems.Terminate();
            if (m_cacheDataContexts != null)
            {
                m_cacheDataContexts.Terminate();
                m_cacheDataContexts = null;
            }
            // Puts back the name captured at construction, undoing any rename done by
            // UpdateWorksheetTitle.
            if (!IsDeleted && m_oldSheetName != m_worksheet.Name)
            {
                // set back the name user gave to its worksheet so It is not changed through out ADE-S
                m_worksheet.SetName(m_oldSheetName);
            }

            TerminateCheckDynamicColumnsBC();
            TerminateBCListeners();

            // Set last, so an exception earlier in this method leaves the sheet not marked
            // terminated.
            IsTerminated = true;
        }

        internal void TerminateCheckDynamicColumnsBC()
        {
            // The listener is removed before the container is dropped; the next read of
            // CheckDynamicColumnsBindingContainer builds a new one.
            if (null != m_bcCheckDynamicColumns)
            {
                if (m_specialBClistenerHooked)
                {
                    this.m_bcCheckDynamicColumns.BeforeGetMetadataFromServer -= BeforeGetMetadataFromServerListener;
                    m_specialBClistenerHooked = false;
                }
                m_bcCheckDynamicColumns = null;
            }
        }

        internal void RefreshButtons()
        {
            this.Worksheet.Buttons.Refresh();
        }

        internal void SetErrors(string label, List<SyncErrorMessage> details)
        {
            // The label is kept in memory and the details in the worksheet cache, then the error
            // components redraw with them.
            m_worksheetErrorLabel = label;
            m_cache.WorksheetErrorDetails = details;
            UpdateErrorComponents();
        }

        internal bool RegisterAndShowTaskPane(string id, string title, string url)
        {
            // No task pane is registered when the controller refuses to try a connection, and
            // false is returned.
            if (!this.UIController.ConfirmCanAttemptConnection())
            {
                return false;
            }
            this.UIController.TaskPaneManager.RegisterAndShowTaskPane(this, id, title, url);
            return true;
        }

        internal RTClickableComponent GetClickableComponent(ExcelRange range)
        {
            // Components are asked in collection order and the first one that claims the range
            // wins.
            foreach (RTComponent comp in this.m_components.Items)
            {
                RTClickableComponent clickable = comp.GetClickableComponent(range);
                if (clickable != null)
                {
                    return clickable;
                }
            }
            return null;
        }

        #region Button Handling

        private void CreateButtons()
        {
            // The map is rebuilt from the current components; layout is suspended while buttons
            // are added and resumed afterwards.
            m_buttons.Clear();

            Worksheet.Buttons.SuspendLayout();
            for (int i = 0; i < this.m_components.Items.Count; i++)
            {
                RTWorksheetComponent component = (RTWorksheetComponent)this.m_components.Items[i];
                // Only button-type components that really are RTButton get an Excel button.
                if (component.Type != RTWorksheetComponent.SheetComponentType.Button)
                {
                    continue;
                }

                RTButton button = component as RTButton;
                if (button == null)
                {
                    continue;
                }

                // Buttons are keyed by component id, so recreating them replaces existing buttons
                // rather than adding copies.
                ExcelButton wrapper =
                    Worksheet.Buttons.AddOrReplaceButton(button.Range, button.Id, button.Label, button.ButtonClick);
                m_buttons[wrapper] = button;
            }
            Worksheet.Buttons.ResumeLayout();

        }

        private void DestroyButtons()
        {
            // Click handlers are detached before the buttons are removed in one call, then the map
            // is cleared.
            List<ExcelButton> buttons = new List<ExcelButton>();
            foreach (KeyValuePair<ExcelButton, RTButton> kvp in m_buttons)
            {
                kvp.Key.Clicked -= kvp.Value.ButtonClick;
                buttons.Add(kvp.Key);
            }
            Worksheet.Buttons.Remove(buttons);
            m_buttons.Clear();
        }

        private void DisableButtons()
        {
            // Only the click handlers are detached; the buttons stay on the sheet and in the map.
            foreach (KeyValuePair<ExcelButton, RTButton> kvp in m_buttons)
            {
                kvp.Key.Clicked -= kvp.Value.ButtonClick;
            }
        }



        #endregion

        #region Command handling

        private bool EventsHooked { get; set; }

        public void HookEvents()
        {
            // Hooks only activation and deactivation, once per instance thanks to EventsHooked.
            if (EventsHooked)
            {
                return;
            }

            this.Worksheet.Activated += this.HandleWorksheetActivation;
            this.Worksheet.Deactivated += this.HandleWorksheetDeactivation;
            EventsHooked = true;
        }

        public void UnhookEvents()
        {
            // Change, selection and component hooks are removed on every call, even when
            // activation hooks are already off; each has its own guard.
            UnhookChangeEvent();
            UnhookSelectionChangeEvent();
            m_components.UnhookEvents();

            if (!EventsHooked)
            {
                return;
            }
            this.Worksheet.Activated -= this.HandleWorksheetActivation;
            this.Worksheet.Deactivated -= this.HandleWorksheetDeactivation;
            EventsHooked = false;
        }

        internal void ActivateWorksheet()
        {
            Logger.CommonLogger.LogVerbose("Activating {0}", Worksheet.Name);

            

            // An initialized sheet only raises its activate event; otherwise it is initialized
            // with protection lifted.
            if (this.IsInitialized)
            {
                this.RaiseActivateEvent();
            }
            else
            {
                this.InvokeUnprotected(this.Initialize);
                // Protect runs after initialization whether or not the sheet was protected before,
                // so an Internal-mode sheet is always protected after its first activation.
                this.Protect();
                // Initialization may have shut down the controller; in that case buttons, the task
                // pane and selection handling are left alone.
                if (m_controller.IsTerminated)
                {
                    return;
                }

            }

            // refresh buttons since this may change after initial init
            // for example, the autofit trigger buttons. Only do this if the controller
            // is still alive...
            Worksheet.Buttons.Refresh();
            // Task pane handling and the selection hook run on every activation, the first one
            // included.
            this.UIController.TaskPaneManager.ProcessWorksheetActivation(this);
            HookSelectionChangeEvent();
        }

        internal void UpdateWorksheetTitle()
        {
            if (m_titleExpression == null)
            {
                return;
            }

            // The expression is bound again before every evaluation; an empty result leaves the
            // sheet name unchanged.
            m_titleExpression.Bind();
            string title = m_titleExpression.Value;
            if (string.IsNullOrEmpty(title))
            {
                Logger.CommonLogger.LogVerbose("The title expression evaluated to empty/null. Title not changed.");
                return;
            }
            m_worksheet.SetName(title);
            // The name is read back from the sheet rather than taken from the title, so the
            // expression holds the name Excel actually set.
            m_titleExpression.WorksheetName = m_worksheet.Name;
        }

        private void InitializeCheckDynamicColumnsBC()
        {
            if (null == m_bcCheckDynamicColumns)
            {
                // Uses the main container's binding context and id but is a separate object. When
                // parameters are sent per session, only its metadata request gets the parameter
                // listener.
                m_bcCheckDynamicColumns = new BindingContainer(BindingContainer.BindingContext, BindingContainer.Id);
                if (this.m_sendSessionParameters && !m_specialBClistenerHooked &&
                    m_bcParameters != null && m_bcParameters.Count > 0)
                {
                    m_bcCheckDynamicColumns.BeforeGetMetadataFromServer += BeforeGetMetadataFromServerListener;
                    m_specialBClistenerHooked = true;
                }
            }
        }

        private void HookSelectionChangeEvent()
        {
            if (!m_selectionChangeIsHooked)
            {
                // The flag keeps a repeated activation from attaching the handler twice.
                Worksheet.SelectionChange += HandleWorksheetSelectionChange;
                m_selectionChangeIsHooked = true;
            }
        }

        private void UnhookSelectionChangeEvent()
        {
            if (m_selectionChangeIsHooked)
            {
                Worksheet.SelectionChange -= HandleWorksheetSelectionChange;
                m_selectionChangeIsHooked = false;
            }
        }

        private void HookChangeEvent()
        {
            if (!m_changeEventIsHooked)
            {
                // Only TrackUserChanges and UnhookEvents change this hook, through these guarded
                // methods.
                Worksheet.Change += HandleWorksheetChange;
                m_changeEventIsHooked = true;
            }
        }

        private void UnhookChangeEvent()
        {
            if (m_changeEventIsHooked)
            {
                Worksheet.Change -= HandleWorksheetChange;
                m_changeEventIsHooked = false;
            }
        }

        /**
         * Handle worksheet selection change event. When the selected cell is the origin cell of a button,
         * that button gets the focus.
         */

        private void HandleWorksheetSelectionChange(object sender, RangeEventArgs e)
        {
            // Row and column of the selected target are compared with each button's origin cell;
            // the first button whose cell matches gets focus and the search stops.
            int row = e.Target.SheetRow;
            int column = e.Target.SheetColumn;

            foreach (var rt in this.m_components.Items)
            {
                if (!(rt is RTButton))
                {
                    // let's skip everything but the buttons.
                    continue;
                }

                //OK, what we've done is ensure that the Excel.Range created for faking the hyperlink click is the same as the sheet origin cell...
                RTButton btn = rt as RTButton;
                ExcelRange originCell = btn.SheetOriginCell;
                if (originCell != null && originCell.SheetRow == row && originCell.SheetColumn == column)
                {
                    // match
                    var excelButton = Worksheet.Buttons.FindButtonById(btn.Id);
                    // A runtime button with no Excel button of the same id ends the search without
                    // focusing anything.
                    if (excelButton == null)
                    {
                        // this is bad
                        break;
                    }
                    // focus sends a selectionchange event to this callback which should find no match
                    // assuming that you don't arrive here via an excel selection change to a matching
                    // cell
                    excelButton.Focus();
                    break;
                }
            }
        }

        #endregion

        #region UI Component Programatic Dispatch

        private RTAction.ActionResult DownSync(RTWorksheetMethod method)
        {
            // Refresh only draws model data onto the sheet; it does not populate or sync the
            // binding container first.
            return TransferModelDataToSheet(method);
        }

        private RTAction.ActionResult UpSync(RTWorksheetMethod method)
        {
            // An unpopulated container is populated before the form lists are set up; a populated
            // one has its lists set up first and is then synced. Either way the sheet data is
            // written to the model afterwards.
            if (!this.BindingContainer.IsPopulated)
            {
                // need init ListBindings so lists are bound/populated property
                this.BindingContainer.Populate();
                this.m_components.InitializeFormLists();
            }
            else
            {
                this.m_components.InitializeFormLists();
                this.BindingContainer.SyncModel(true);
            }
            return TransferSheetDataToModel(method);
        }

        #endregion

        #region BC parameters

        private void BindBCParameters()
        {
            // Each non-null expression is bound to this sheet; null entries and an empty map are
            // skipped.
            if (null == m_bcParameters || 0 == m_bcParameters.Count)
                return;

            RTStringExpression rtExp;
            foreach (KeyValuePair<String, RTStringExpression> pair in m_bcParameters)
            {
                rtExp = pair.Value;
                if (null != rtExp)
                    rtExp.Bind();
            }
        }

        private void CreateBCParameters()
        {
            // A null parameter array returns before the map is touched, leaving any earlier
            // parameters in place; otherwise the map is rebuilt.
            WorksheetParameter[] dqPrams = this.m_sheetMetadata.Worksheet.Parameters;
            if (null == dqPrams)
                return;
            if (null == m_bcParameters)
                m_bcParameters = new Dictionary<string, RTStringExpression>();
            else
                m_bcParameters.Clear();

            for (int i = 0, size = dqPrams.Length; i < size; ++i)
            {
                WorksheetParameter paramDQ = dqPrams[i];

                String pramName = paramDQ.Parameter.Name;
                // Parameters with an empty name are logged and skipped; two parameters with the
                // same name make Add throw.
                if (!string.IsNullOrEmpty(pramName))
                {
                    RTStringExpression paramRT =
                        new RTStringExpression(this, this, paramDQ.Value);
                    this.m_bcParameters.Add(pramName, paramRT);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("Omitting worksheet parameter[{0}] with empty Name. Value='{1}'", i, paramDQ.Value.Value);
                }
            }
        }

        private void SetBCParameters(BindingContainer bc)
        {
            // Each parameter is evaluated when it is sent, so the server gets current values.
            if (null == m_bcParameters || 0 == m_bcParameters.Count)
                return;

            String name;
            RTStringExpression expression;
            foreach (KeyValuePair<String, RTStringExpression> pair in m_bcParameters)
            {
                name = pair.Key;
                expression = pair.Value;

                if (null != expression && null != expression.ExpressionParts)
                {
                    // Check validity of workbook parameters.  
                    // if invalid, skip this parameter.
                    bool doParamReset = true;
                    foreach (ExpressionPart exPart in expression.ExpressionParts)
                    {
                        if (exPart is RTExpressionPartWorkbook)
                        {
                            RTExpressionPartWorkbook wbPart = exPart as RTExpressionPartWorkbook;
                            if (!wbPart.IsValid)
                            {
                                doParamReset = false;
                                break;
                            }
                        }
                    }
                    if (doParamReset)
                    {
                        string val = expression.Value;

                        bc.SetParameter(name, val);
                    }
                }
            }
        }

        private void InitializeBCParameters()
        {
            // Expressions must exist before they can be bound.
            CreateBCParameters();
            BindBCParameters();
        }

        private void InitializeBCListeners()
        {
            // Hooked at most once, and only when parameters are sent per session and at least one
            // exists; both metadata and data requests then get the parameters first.
            if (!m_BClistenersHooked && m_sendSessionParameters &&
                    this.m_bcParameters != null && this.m_bcParameters.Count > 0)
            {
                this.BindingContainer.BeforeGetMetadataFromServer += BeforeGetMetadataFromServerListener;
                this.BindingContainer.BeforeGetDataFromServer += BeforeGetDataFromServerListener;
                m_BClistenersHooked = true;
            }
        }

        private void TerminateBCListeners()
        {
            // Removes both listeners, so this container no longer gets parameters after
            // termination.
            if (m_BClistenersHooked)
            {
                this.BindingContainer.BeforeGetMetadataFromServer -= BeforeGetMetadataFromServerListener;
                this.BindingContainer.BeforeGetDataFromServer -= BeforeGetDataFromServerListener;
                m_BClistenersHooked = false;
            }
        }

        private void BeforeGetMetadataFromServerListener(object sender, EventArgs e)
        {
            // The sending container is the one that receives the parameters, which lets one
            // listener serve both the main and the dynamic columns containers.
            DoSetParameters(sender as BindingContainer);
        }

        private void BeforeGetDataFromServerListener(object sender, EventArgs e)
        {
            DoSetParameters(sender as BindingContainer);
        }

        private void DoSetParameters(BindingContainer bc)
        {
            // Guards against re-entry: if setting parameters leads to another Before...
            // notification, the nested call returns and the outer call finishes the work.
            if (m_inBeforeListener)
            {
                /* Do not execute this method if the last execution did not end */
                return;
            }
            m_inBeforeListener = true;
            try
            {
                this.SetBCParameters(bc);
            }
            finally
            {
                m_inBeforeListener = false;
            }
        }



        #endregion



        #region generic fields

        internal bool IsInitialized
        {
            // True only after both the component and the UI stage have finished.
            get { return AreComponentsInitialized && IsUiInitialized; }
        }

        /// <summary>
        /// Controller-specific cached time zone data for this worksheet.
        /// </summary>
        private WorksheetTzCacheItem TzCacheItem { get; set; }

        #endregion



        #region transaction data validation

        private void ValidateWorksheetMetadata()
        {
            // Validation is skipped when the controller has configuration validation turned off.
            if (!this.UIController.IsConfigValidationEnabled)
            {
                // No validation if ValidateConfig is set to "false".
                return;
            }
            ValidationObject validationObject = null;
            object validationLock = ExcelValidationRules.Lock;
            // This is a huge hack....
            lock (validationLock)
            {
                try
                {
                    ExcelValidationRules.Instance = new RuntimeValidationRules(this.UIController);
                    validationObject = new ValidationObject(this.m_sheetMetadata);
                    validationObject.ExecuteValidationRules();
                }
                catch (Exception e)
                {
                    // Validation errors are only logged, so they never stop InitializeComponents.
                    Logger.CommonLogger.LogVerbose(e, "Unexpected worksheet validation exception");
                }
                finally
                {
                    ExcelValidationRules.Instance = null;
                }
            }
        }

        #endregion


    }
}
