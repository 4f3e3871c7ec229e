using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;
using CommonInternal = oracle.adf.client.windows.common_internal;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// Represents a collection of runtime columns in an Excel list.
    /// </summary>
    internal sealed class RTColumnCollection :
        IBindable,
        ITimeZoneSensitive,
        CommonInternal.IEventListener
    {
        #region Fields

        private readonly RuntimeWorksheet m_runtimeWorksheet;
        private RTBaseTable m_baseTable;
        private bool m_hasDynamicColumns;
        private bool m_dynamicColumnsExpanded;
        private List<RTColumn> m_unexpandedColumns;

        private List<RTColumn> m_columns = new List<RTColumn>();
        private int m_sheetOriginRow = -1;
        private RTBaseTable.RowMode m_rowMode = RTBaseTable.RowMode.All;
        private bool m_cacheSheetOriginCells;

        #endregion

        #region Constructors

        public RTColumnCollection(
            RTBaseTable                         baseTable,
            RuntimeWorksheet                 runtimeWorksheet,
            List<ColumnDefCache>                columnDefCaches)
        {
            m_baseTable = baseTable;
            m_runtimeWorksheet = runtimeWorksheet;

            RTColumn rtColumn = null;
            if (columnDefCaches == null)
                return;

            foreach (ColumnDefCache columnDefCache in columnDefCaches)
            {
                rtColumn = new RTColumn(this, runtimeWorksheet, columnDefCache);

                m_hasDynamicColumns |= rtColumn.IsDynamicColumn;
                HasDynamicColumnVisibility |= (rtColumn.Visibility != ColumnDefVisibility.Always);

                m_columns.Add(rtColumn);
            }
        }
        #endregion

        #region IBindable implementation

        public void Bind()
        {
            foreach (RTColumn column in m_columns)
                column.Bind();
        }

        #endregion

        /// <summary>
        /// Terminate all RTColumn objects in this collection.
        /// </summary>
        public void Terminate()
        {
            // always restore all hidden columns before save or cleanup at termination
            CheckAndAdjustColumnVisibility(forceUpdate:false, forceShow:true);

            // in case of dynamic columns, set it back to generic
            CollapseDynamicColumns();

            foreach (RTColumn column in m_columns)
                column.Terminate();
        }

        #region Methods to provide expand or undo expand of dynamic columns on a downloaded worksheet

        private void ResetDynamicColumns()
        {
            // release current resources related to expanded dynamic columns
            foreach (RTColumn rtColumn in m_columns)
            {
                if (rtColumn.IsExpandedDynamicColumn)
                    rtColumn.Terminate();
            }

            // re-establish columns from unexpanded before
            m_columns = new List<RTColumn>(m_unexpandedColumns);
            m_unexpandedColumns = null;
            m_dynamicColumnsExpanded = false;
        }

        /// <summary>
        /// Collapse the worksheet's currently expanded dynamic columns.
        /// </summary>
        private void CollapseDynamicColumns()
        {
            if (!m_hasDynamicColumns || !m_dynamicColumnsExpanded)
                return;

            // when collapse the dynamic column, remove auto filter if existing, and then reset to expand it back,
            // otherwise, auto filter button would be lost in columns of new dynamic columns' positions.
            bool bRemoveAutoFilter = BaseTable.HasAutoFilterApplied();
            if (bRemoveAutoFilter)
                BaseTable.RemoveAutoFilter();

            ResetDynamicColumns();

            // now that the dynamic columns in the sheet have undone their expanded components,
            // make them restore their original subcomponents especially to keep the layout list
            foreach (RTColumn rtColumn in m_columns)
            {
                if (rtColumn.IsDynamicColumn)
                    rtColumn.CollapseDynamicColumn();
            }

            if (bRemoveAutoFilter)
                BaseTable.EnableAutoFilter();
        }

        /// <summary>
        /// Provide the ability to collapse dynamic columns back then expand them again on a downloaded worksheet.
        /// For instance, add new dynamic attributes or remove attributes after a successful resource refresh.
        /// </summary>
        public void ReExpandDynamicColumns()
        {
            if (!m_hasDynamicColumns || !m_dynamicColumnsExpanded)
                return;

            // undo step 1: revert dynamic columns back to their original states
            ResetDynamicColumns();

            // then do an expansion
            ExpandDynamicColumns();

            // do the standard binding as needed
            Bind();

            // the LOVs need to be set up as well
            m_runtimeWorksheet.ListManager.SetupDependentLOVs();
        }

        /// <summary>
        /// Expand all the worksheet's dynamic columns client side.
        /// </summary>
        /// <remarks>
        /// This should be called after initial data has been transferred to the runtime model, so that
        ///  the worksheet has "settled down" to it's initial size. At this point, the sheet reflects what
        ///  the user saw when they downloaded.
        /// </remarks>
        internal void ExpandDynamicColumns()
        {
            if (!m_hasDynamicColumns || m_dynamicColumnsExpanded)
                return;

            // when expanding the dynamic column, we must try to avoid modifying auto-filter,
            // so clear off auto filter here, and enable it back after finishing the expand
            bool bAutoFilterRemoved = BaseTable.HasAutoFilterApplied();
            if (bAutoFilterRemoved)
                BaseTable.RemoveAutoFilter();

            // record the current origin cells caching indicator
            bool bWasBindingCaseSensitive = false;
            ExcelWorksheet worksheet = m_runtimeWorksheet.Worksheet;

            // turn off recalculation during dynamic expansion
            // and ScreenUpdating since we create a table of dates here
            ExcelApplication app = ExcelApplication.Instance;
            bool prevEnableCalc = false;
            bool prevScreenUpdate = false;
            bool containedListComponent = false;

            try
            {
                if ((prevEnableCalc = worksheet.EnableCalculation) != false)
                    worksheet.EnableCalculation = false;
                if ((prevScreenUpdate = app.ScreenUpdating) != false)
                    app.ScreenUpdating = false;

                // also turn off the origin cells caching while the columns are expanded
                if ((bWasBindingCaseSensitive = CacheSheetOriginCells) != false)
                    CacheSheetOriginCells = false;

                // first store off the current columns
                m_unexpandedColumns = new List<RTColumn>(m_columns);
                m_dynamicColumnsExpanded = true;

                // iterate through and break out the dynamic columns
                for (int i = 0; i < m_columns.Count; )
                {
                    RTColumn rtColumn = m_columns[i];
                    if (rtColumn.IsDynamicColumn)
                    {
                        // we need to clear the LOV cache with the expanded and unexpanded dynamic columns
                        if (!containedListComponent)
                        {
                            if (rtColumn.HasModelDrivenSubcomponent || rtColumn.HasListSubcomponent)
                                containedListComponent = true;
                        }
                        m_columns.RemoveAt(i);
                        // now there is a need to call ExpandDynamicColumn (it can return an empty list of columns if the attribute ids are missing)
                        List<RTColumn> expandedColumns = rtColumn.ExpandDynamicColumn();
                        m_columns.InsertRange(i, expandedColumns);

                        // bump past the new columns; keep in mind that ExpandDynamicColumn can return 0 or more RTColumns.
                        i += expandedColumns.Count;
                        continue;
                    }

                    i++;
                }
            }
            finally
            {
                if (containedListComponent)
                {
                    ((RTTable) BaseTable).ResetListCaches();
                }
                // restore the origin cells caching indicator as needed
                if (bWasBindingCaseSensitive)
                    CacheSheetOriginCells = true;

                // restore the previous application states as needed
                if (prevEnableCalc)
                    worksheet.EnableCalculation = true;
                if (prevScreenUpdate)
                    app.ScreenUpdating = true;

                // in case auto filter removed for dynamic columns' expand, enable auto filter back here.
                if (bAutoFilterRemoved)
                    BaseTable.EnableAutoFilter();
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Return a collection of all RTColumns that make up this collection.
        /// </summary>
        public List<RTColumn> Columns
        {
            get { return m_columns; }
        }

        internal RTBaseTable BaseTable
        {
            get { return m_baseTable; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Transfer all data related to the current item being displayed from the runtime to the model.
        /// </summary>
        /// <param name="changesOnly">Whether or not to just transfer the changed cells.</param>
        /// <returns>True if any data has actually been transferred.</returns>
        public bool TransferSheetDataToModel(bool changesOnly)
        {
            if (m_baseTable.ReadOnly)// readonly means nodata
                return false;

            List<RTList> dependent = new List<RTList>();

            bool dataChanged = false;
            foreach (RTColumn runtimeColumn in Columns)
            {
                RTList list = runtimeColumn.Subcomponent as RTList;
                //delay transfer data for lov which depends on another lov for attribute's enabling
                if (list != null && list.DependsOnLov != null && list.DependsOnLov.Owner is RTColumn)
                {
                    // ensure order, if two lovs depend on each other, throw unsupport exception
                    RTList.AddOrderedDependency(dependent, list);
                    continue;
                }
                dataChanged |= runtimeColumn.TransferSheetDataToModel(changesOnly);
            }
            foreach (RTList list in dependent)
            {
                RTColumn runtimeColumn = list.Owner as RTColumn;
                dataChanged |= runtimeColumn.TransferSheetDataToModel(changesOnly);
            }

            return dataChanged;
        }

        /// <summary>
        /// Checks if the data of this ColumnCollection is time zone sensitive.
        /// </summary>
        /// <returns>Whether or not the data this ColumnCollection has is time zone sensitive</returns>
        public TzSensitivity CheckTzSensitivity()
        {
            foreach (RTColumn column in m_columns)
            {
                if (column.CheckTzSensitivity() == TzSensitivity.True)
                {
                    Logger.CommonLogger.LogVerbose("table: {0} column: {1} is time-zone sensitive", column.BaseTable.Id, column.Id);
                    return TzSensitivity.True;
                }
            }
            return TzSensitivity.False;
        }

        public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            throw new NotSupportedException();
        }

        internal List<RTColumn> FindTzSensitiveColumns()
        {
            List<RTColumn> columns = new List<RTColumn>();
            foreach (RTColumn column in Columns)
            {
                if (column.CheckTzSensitivity() == TzSensitivity.True)
                {
                    Logger.CommonLogger.LogVerbose("found time zone sensitive column: {0}", column.Id);
                    columns.Add(column);
                }
            }
            return columns;
        }

        /// <summary>
        /// Transfer data in the runtime model to the sheet cells.
        /// </summary>
        internal void TransferModelDataToSheet(bool skipReservedColumns)
        {
            // transfer model data to sheet.
            ExcelApplication.Instance.InvokeWithNoScreenUpdating(() =>
            {
                foreach (RTColumn column in Columns)
                {
                    if (skipReservedColumns && TableColumn.IsColumnReserved(column.Id))
                        continue;

                    if (column.IsVisible)
                    {
                        try
                        {
                            column.TransferModelDataToSheet();
                        }
                        catch (Exception e)
                        {
                            throw new RTErrors.ComponentWriteDataToSheetErrorException(e, column.Id);
                        }
                    }
                }
            });

        }

        internal RTBaseTable.RowMode RowMode
        {
            get { return m_rowMode; }
            set { m_rowMode = value; }
        }

        internal bool CacheSheetOriginCells
        {
            get { return m_cacheSheetOriginCells; }
            set
            {
                if (m_cacheSheetOriginCells == value)
                    return;

                m_cacheSheetOriginCells = value;
                if (!m_cacheSheetOriginCells)
                {
                    // reset origin row to trigger re-generation
                    m_sheetOriginRow = -1;
                    foreach (RTColumn column in Columns)
                        column.CacheSheetOriginCell = false;
                }
            }
        }
        #endregion

        #region Report missing dynamic attribute table definitions applies

        internal List<string> FindMissingDynamicAttributeIDs()
        {
            if (!m_hasDynamicColumns)
                return new List<string>();

            List<string> mergeMissingAttributeIDs = new List<string>();

            // check for mising dynamic column TableDef attributes
            if (m_dynamicColumnsExpanded)
            {
                foreach (RTColumn unexpandedColumn in m_unexpandedColumns)
                {
                    List<string> listAttributeIDs = unexpandedColumn.FindMissingDynamicTableAttributeIDs();
                    if (listAttributeIDs.Count > 0)
                        mergeMissingAttributeIDs.AddRange(listAttributeIDs);
                }
            }
            else
            {
                foreach (RTColumn column in m_columns)
                {
                    List<string> listAttributeIDs = column.FindMissingDynamicTableAttributeIDs();
                    if (listAttributeIDs.Count > 0)
                        mergeMissingAttributeIDs.AddRange(listAttributeIDs);
                }
            }
            if (mergeMissingAttributeIDs.Count > 0)
                mergeMissingAttributeIDs.Sort();
            return mergeMissingAttributeIDs;
        }

        internal void UnbindMissingDynamicAttributes(List<string> listMissingAttributeIDs)
        {
            if (!m_hasDynamicColumns || !m_dynamicColumnsExpanded)
                return;

            // 2. unbind the missing cells of dynamic columns
            if (listMissingAttributeIDs == null || listMissingAttributeIDs.Count == 0)
                return;

            foreach (RTColumn column in m_columns)
            {
                if (column.IsExpandedDynamicColumn)
                    column.UnbindMissingDynamicAttributes(listMissingAttributeIDs);
            }
        }

        internal bool HaveAnyDynamicColumnsChanged
        {
            get
            {
                if (!m_hasDynamicColumns)
                    return false;

                // unhook the dynamic column updating callback for the database
                m_runtimeWorksheet.UnhookCheckDynamicColumnsBCEvents();

                // prepare bindingContainerCheckDynamicColumns to analyze for possible changes to dynamic columns
                m_runtimeWorksheet.CheckDynamicColumnsBindingContainer.ReloadMetadata();

                // call equivalent of collection.CheckColumnsHaveChanged(true)
                //  and drilldown into each column's subcomponent dynamic table attribute (if any)
                bool metadataChanged = false;
                if (m_dynamicColumnsExpanded)
                {
                    foreach (RTColumn unexpandedColumn in m_unexpandedColumns)
                    {
                        if (unexpandedColumn.HasDynamicTableAttributeChanged)
                        {
                            metadataChanged = true;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (RTColumn column in m_columns)
                    {
                        if (column.HasDynamicTableAttributeChanged)
                        {
                            metadataChanged = true;
                            break;
                        }
                    }
                }

                Logger.CommonLogger.LogVerbose("exit: {0}", metadataChanged);
                return metadataChanged;
            }
        }

        internal void UpdateDynamicAttributesMetadata()
        {
            // Step 1. convert the binding container's new metadata to xml
            // first serialize the binding conatiner's current metadata to xml
            StringBuilder metadataXml = new StringBuilder();
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.OmitXmlDeclaration = true;
            XmlWriter writer = XmlWriter.Create(metadataXml, writerSettings);
            // write the data control's metadata first so that it spits out the datacontrolId="someid" attribute
            CtrlHierBinding runtimeCtrl = (CtrlHierBinding)m_runtimeWorksheet.CheckDynamicColumnsBindingContainer
                .FindControlBinding(((ControlBinding)m_baseTable.TreeBinding).Id);
            if (runtimeCtrl != null)
            {
                runtimeCtrl.WriteMetadataXml(writer);
            }
            else
            {
                throw new RTErrors.UnexpectedTableFailureException(m_baseTable.Id);
            }
            writer.Close();

            // Step 2. Convert xml to an xml reader, and then read it's state
            // convert our serialized string into an xml reader
            XmlReader reader = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;
                settings.IgnoreProcessingInstructions = true;
                settings.XmlResolver = null;
                reader = XmlReader.Create(new StringReader(metadataXml.ToString()), settings);

                // do the necessary reads on the normal, unexpanded binding container
                runtimeCtrl = (CtrlHierBinding)m_runtimeWorksheet.BindingContainer.FindControlBinding(((ControlBinding)m_baseTable.TreeBinding).Id);
                if (runtimeCtrl != null)
                {
                    runtimeCtrl.ReadMetadataXml(reader);
                }
                else
                {
                    throw new RTErrors.UnexpectedTableFailureException(m_baseTable.Id);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // and need to update it into CacheManager cache
            m_runtimeWorksheet.Controller.CacheManager.BindingContainerMetadataCache.CacheBindingContainerMetadata(m_runtimeWorksheet.BindingContainer);
            return;
        }

        internal void SetupDependentLOVs()
        {
            foreach (RTColumn column in Columns)
            {
                if (column.UpdateSubcomponent is RTList)
                    (column.UpdateSubcomponent as RTList).SetupDependentLOV();
                if (column.UpdateSubcomponent != column.InsertSubcomponent && column.InsertSubcomponent is RTList)
                    (column.InsertSubcomponent as RTList).SetupDependentLOV();
            }
        }
        #endregion

        #region Dynamic columns visibility

        internal bool HasDynamicColumnVisibility { get; private set; }

        /// <summary>
        /// Map for key as column ID and value as visible being true or false
        /// </summary>
        private Dictionary<string, string> MapDynamicColumnVisibility { get; set; }

        /// <summary>
        /// Checks all columns and restore hidden columns when force show is requested or column should become visible
        /// </summary>
        /// <param name="forceUpdate">refresh columns based on application state even if column visiblity didn't change</param>
        /// <param name="forceShow">force all columns be visible</param>
        /// <returns>True if any columns toggled visiblity showing/hiding</returns>
        internal bool CheckAndAdjustColumnVisibility(bool forceUpdate, bool forceShow)
        {
            // quick test before proceeding
            if (!HasDynamicColumnVisibility)
                return false;

            List<RTColumn> listInserts;
            SortedList<int, byte> sortedDeletes;

            if (!CheckColumnVisibility(forceUpdate, forceShow, out listInserts, out sortedDeletes))
                return false;

            AdjustColumnVisibility(listInserts, sortedDeletes);

            return true;
        }

        /// <summary>
        /// Determines which columns should be shown/hidden based on column visibility
        /// </summary>
        /// <param name="forceUpdate">refresh columns based on application state even if column visiblity didn't change</param>
        /// <param name="forceShow">check for columns to be visible(true) or hidden(false)</param>
        /// <param name="listInserts">columns to be shown</param>
        /// <param name="sortedDeletes">deleted sorted list of columns sheet origin index</param>
        /// <returns>True if any columns should be shown/hidden</returns>
        internal bool CheckColumnVisibility(
            bool forceUpdate,
            bool forceShow,
            out List<RTColumn> listInserts,
            out SortedList<int, byte> sortedDeletes)
        {
            sortedDeletes = new SortedList<int, byte>();
            listInserts = new List<RTColumn>();

            // quick test before proceeding
            if (!HasDynamicColumnVisibility)
                return false;

            bool hasColumnVisibilityChanged = false;
            foreach (RTColumn rtColumn in m_columns)
            {
                // check this column for potential visibility change
                bool visible;
                if (rtColumn.CheckColumnVisibility(forceUpdate, forceShow, out visible))
                {
                    hasColumnVisibilityChanged = true;
                    if (!visible)
                    {
                        // physical column is not yet deleted, so must use origin column for sheet manipulation
                        int originalSheetColumn = rtColumn.SheetOriginColumn;
                        if (!sortedDeletes.ContainsKey(originalSheetColumn))
                            sortedDeletes.Add(originalSheetColumn, 0);
                    }
                    else
                        listInserts.Add(rtColumn);
                }
            }
            return hasColumnVisibilityChanged;
        }

        /// <summary>
        /// Adjusts columns based on visiblity
        /// </summary>
        /// <param name="listInserts">columns to be shown</param>
        /// <param name="sortedDeletes">deleted sorted list of columns sheet origin index</param>
        internal void AdjustColumnVisibility(List<RTColumn> listInserts, SortedList<int, byte> sortedDeletes)
        {
            bool bAutoFilterRemoved = BaseTable.HasAutoFilterApplied();
            if (bAutoFilterRemoved)
                 BaseTable.RemoveAutoFilter();

            // note that Delete before Insert is required, since column hide/show may make columns overlapped
            HideColumns(sortedDeletes);
            ShowColumns(listInserts);

            if (bAutoFilterRemoved)
                BaseTable.EnableAutoFilter();
        }

        /// <summary>
        /// Searches the collection to find any columns that have the specified formula which means
        ///  that the columns are formulaic multi-attribute, sharing the same cells, so the values
        ///  in the cells have just been modified, it will be necessary to re-transfer the model data 
        ///  for those columns that also have the same formula.
        /// </summary>
        internal List<int> GetIndexesOfAffectedItems(RTColumn rtColumn, out string formula)
        {
            formula = rtColumn.OriginAddress;
            List<int> columnIndexes = new List<int>();
            if (string.IsNullOrEmpty(formula))
                return columnIndexes; // can't search if no formula [bug 10259558]

            // add itself to the list of columns
            columnIndexes.Add(rtColumn.ColumnDefCache.Index);

            // clear cached origin info that may be out of date
            rtColumn.CacheSheetOriginCell = false;

            // search all unexpanded columns looking for those sharing the same formula, which means
            //  it is a formulaic multi-attribute column that shares the same origin cells, and that
            //  originally added by binding the same attribute to different reference indexes,
            //  all of which require model values to re-transfer cell
            foreach (RTColumn column in m_dynamicColumnsExpanded ? m_unexpandedColumns : m_columns)
            {
                if (ReferenceEquals(column, rtColumn))
                    continue;

                string otherFormula = column.OriginAddress;
                if (otherFormula != null && formula.Equals(otherFormula))
                {
                    // clear cached origin info that may be out of date
                    column.CacheSheetOriginCell = false;

                    columnIndexes.Add(column.ColumnDefCache.Index);
                }
            }

            return columnIndexes;
        }

        /// <summary>
        /// This method returns the columns that are writable for the given row mode.
        /// Note that it returns an array copy of the columns that should be enabled/disabled
        /// not the actual columns collection. This is a convenience method for disable/enable
        /// api as well as editableCellList action handling.
        /// </summary>
        internal RTColumn[] GetEditableColumns(RTBaseTable.RowMode rowMode)
        {
            if (rowMode == RTBaseTable.RowMode.Unknown)
                return null;

            if (m_baseTable.ReadOnly) // readonly means nodata
                return null;

            List<RTColumn> listVisibleColumns = new List<RTColumn>();
            List<RTList> dependentLOVs = new List<RTList>();

            foreach (RTColumn rtColumn in Columns)
            {
                if (!rtColumn.IsVisible)
                    continue;

                RTSubcomponent subcomponent = rtColumn.GetSubcomponentForMode(rowMode);
                if (subcomponent != null)
                {
                    RTList rtList = subcomponent as RTList;
                    if (rtList != null)
                    {
                        // the lov may depend on a previous attribute
                        if (rtList.DependsOnLov != null && rtList.DependsOnLov.Owner is RTColumn)
                        {
                            RTList.AddOrderedDependency(dependentLOVs, rtList);
                            continue;
                        }
                        listVisibleColumns.Add(rtColumn);
                    }
                    else if (!(subcomponent is RTOutputText))
                        listVisibleColumns.Add(rtColumn);
                }
            }
            foreach (RTList list in dependentLOVs)
            {
                RTColumn rtColumn = list.Owner as RTColumn;
                if (rtColumn.GetSubcomponentForMode(rowMode) != null)
                    listVisibleColumns.Add(rtColumn);
            }

            return (listVisibleColumns.Count > 0) ? listVisibleColumns.ToArray() : null;
        }

        /// <summary>
        /// Returns an ordered list of currently visible columns, by sheet index.
        /// </summary>
        internal List<int> GetWorksheetColumns()
        {
            List<int> sheetCols = new List<int>();
            foreach (RTColumn rtColumn in Columns)
            {
                // only check those currently VISIBLE (or else this will be incorrect) [bug 12650406]
                if (rtColumn.IsVisible)
                {
                    sheetCols.Add(rtColumn.SheetOriginColumn);
                }
            }

            // ensure that the native index order is consistent [bug 12671907]
            if (sheetCols.Count > 1)
                sheetCols.Sort();

            return sheetCols;
        }

        /// <summary>
        /// Returns the actionable subcomponent at the target cell, or null if there is none.
        /// </summary>
        /// <param name="target">the target range</param>
        internal RTActionableSubcomponent GetActionableSubcomponent(ExcelRange target)
        {
            // iterate through the columns and checking if its sheet index matches 
            int sheetColumnIndex = target.SheetColumn;
            RTColumn rtColumn = GetColumnAtSheetIndex(sheetColumnIndex);
            if (rtColumn != null)
            {
                int sheetRow = target.SheetRow;
                RTSubcomponent subcomponent = rtColumn.GetSubcomponent(sheetRow);
                if (subcomponent != null)
                {
                    return subcomponent as RTActionableSubcomponent;
                }
            }
            return null;
        }

        /// <summary>
        /// iterate through the columns and finds one which matches the specified sheet index.
        /// </summary>
        private RTColumn GetColumnAtSheetIndex(int sheetColumnIndex)
        {
            foreach (RTColumn rtColumn in Columns)
            {
                if (rtColumn.IsVisible && rtColumn.SheetOriginColumn == sheetColumnIndex)
                    return rtColumn;
            }
            return null;
        }

        /// <summary>
        /// Returns the sheet row that the columns of this ADF list start at.
        /// </summary>
        public int SheetOriginRow
        {
            get
            {
                // return cached value if already determined once [bug 12475806]
                if (m_sheetOriginRow != -1)
                    return m_sheetOriginRow;

                if (m_columns.Count == 0)
                    return 0;

                // find first leading non-hidden column to retrieve its Excel origin cell
                ExcelRange range = null;
                RTColumn rtColumn = GetLeadingValidColumn();
                if (rtColumn != null)
                    range = rtColumn.SheetOriginCell;

                int originRow = (range == null) ? 0 : range.SheetRow;

                // ADF list may not have multiple Excel origin rows
                if (this.CacheSheetOriginCells)
                    m_sheetOriginRow = originRow;

                return originRow;
            }
        }

        private RTColumn GetLeadingValidColumn()
        {
            for (int iLoop = 0; iLoop < m_columns.Count; iLoop++)
            {
                RTColumn rtColumn = m_columns[iLoop];
                if (rtColumn.SheetOriginCell != null)
                    return rtColumn;
            }
            return null;
        }

        #endregion

        #region Private helper methods

        #region Refresh cached origins and reconcile to prevent on sync at change

        /// <summary>
        /// Refreshes the origin row/column cell addresses for using and saving purpose.
        /// This is essential since origin row/column changes are not caught by the
        ///  change thread. [bug 11884426]
        /// </summary>
        internal void RefreshCachedOrigins()
        {
            // don't keep stale cache value [bug 11877564]; applies to hide/show columns
            if (CacheSheetOriginCells)
            {
                CacheSheetOriginCells = false;
                CacheSheetOriginCells = true;
            }
        }

        #endregion Refresh cached origins

        #region Dynamic column display adjustment implementation methods

        private void HideColumns(SortedList<int, byte> sortedDeletes)
        {
            if (sortedDeletes.Count == 0)
            {
                return;
            }

            // originally added, prior to deletion, or else ignore
            List<RTColumn> orderedColumns = new List<RTColumn>();
            List<int> sheetCols = new List<int>();

            List<RTColumn> columns = m_dynamicColumnsExpanded ? m_unexpandedColumns : m_columns;
            int columnsCount = columns.Count;
            for (int iLoop = 0; iLoop < columnsCount; iLoop++)
            {
                RTColumn column = columns[iLoop];
                int originalSheetColumn = column.SheetOriginColumn;
                int index = sortedDeletes.IndexOfKey(originalSheetColumn);
                if (index != -1)
                {
                    orderedColumns.Add(column);

                    // each preceding deleted column shifts this column one position to the left
                    int sheetColTrueIndex = originalSheetColumn - index;
                    sheetCols.Add(sheetColTrueIndex);
                }
            }
            // here we have the processed index collection to delete
            List<int> deletes = new List<int>(sortedDeletes.Keys);

            // delete must come first
            ((RTTable) BaseTable).DeleteTableColumns(deletes);

            UpdateColumnOriginCells(orderedColumns, sheetCols);

            // refresh cached origins after hide/show columns [bug 11877564]
            RefreshCachedOrigins();
        }

        private void ShowColumns(List<RTColumn> unorderedColumns)
        {
            if (unorderedColumns.Count == 0)
            {
                return;
            }

            // sort it out so it's ordered by needed index, then by list order
            SortedList<int, List<RTColumn>> sortedInserts = new SortedList<int, List<RTColumn>>();
            foreach (RTColumn column in unorderedColumns)
            {
                int index = column.SheetOriginColumn;
                List<RTColumn> columnsAtIndex;

                // get existing list or create and add new list
                if (!sortedInserts.TryGetValue(index, out columnsAtIndex))
                {
                    columnsAtIndex = new List<RTColumn>(1);
                    sortedInserts.Add(index, columnsAtIndex);
                }

                // add to the list
                columnsAtIndex.Add(column);
            }

            // now that we have columns sorted, ready to process
            List<RTColumn> orderedColumns = new List<RTColumn>();
            List<int> sheetCols = new List<int>();
            int insertCount = 0;

            RTTable rtTable = BaseTable as RTTable;
            foreach (KeyValuePair<int, List<RTColumn>> pair in sortedInserts)
            {
                int startColumn = pair.Key;
                List<RTColumn> columns = pair.Value;

                List<int> inserts = new List<int>(columns.Count);

                // process all the columns in this batch
                foreach (RTColumn column in columns)
                {
                    // calculate the free column by starting at the index specified + the number
                    //  of columns already inserted; this is required since the list can have
                    //  contiguous columns
                    int sheetColumn = startColumn + insertCount;

                    orderedColumns.Add(column);
                    sheetCols.Add(sheetColumn);
                    inserts.Add(sheetColumn);

                    insertCount++;
                }

                // perform insert action for this batch of columns
                rtTable.InsertTableColumns(inserts);
            }

            // add must be last
            UpdateColumnOriginCells(orderedColumns, sheetCols);

            // refresh cached origins after hide/show columns [bug 11877564]
            RefreshCachedOrigins();
        }

        /// <summary>
        /// Replaces the cells for the specified columns after these columns have performed column ops.
        ///  Note that listCols (columns object) and sheetCols (actual sheet index at index) must be
        ///  "tied" to be in the same order.
        /// </summary>
        private void UpdateColumnOriginCells(List<RTColumn> listCols, List<int> sheetCols)
        {
            // get base origin row Excel index, any verified accessible column should have it
            int baseOriginRow = SheetOriginRow;

            RTTable rtTable = BaseTable as RTTable;
            string sheetName = rtTable.RuntimeWorksheet.Worksheet.Name;

            int colCount = listCols.Count;
            for (int iLoop = 0; iLoop < colCount; iLoop++)
            {
                // get its original physical sheet index
                int baseOriginColumn = sheetCols[iLoop];

                // by using sheet index, we have proper cells to restore from metadata
                string originAddress = ExcelRangeStringUtils.CreateCellRefFormula(sheetName, baseOriginRow, baseOriginColumn);

                // get correct METADATA index to plugin origin cells
                RTColumn rtColumn = listCols[iLoop];
                rtTable.TableComponentMetadata.SetColumnOriginAddress(rtColumn.ColumnDefCache.Index, originAddress);
            }
        }

        /// <summary>
        /// Provide a mechanism to set the cached visible property stored in the session block (if any)
        /// </summary>
        internal void CacheDynamicColumnVisibility(string columnId, bool value)
        {
            if (String.IsNullOrEmpty(columnId))
                return;

            if (MapDynamicColumnVisibility == null)
                MapDynamicColumnVisibility = new Dictionary<string, string>();

            MapDynamicColumnVisibility[columnId] = value.ToString();
        }

        /// <summary>
        /// Returns extended visibility value (True if undefined)
        /// </summary>
        internal bool GetCachedDynamicColumnVisibility(string columnId, out bool visible)
        {
            if (!String.IsNullOrEmpty(columnId) && 
                MapDynamicColumnVisibility != null && 
                MapDynamicColumnVisibility.ContainsKey(columnId)&&
                Boolean.TryParse(MapDynamicColumnVisibility[columnId],out visible))
            {
                return true;
            }

            visible = true;// default to true if unable to determine from cached data
            return false;
        }
        #endregion

        #endregion private helper methods

        #region Caching related implementation

        internal void WriteCacheData(StringBuilder sbCache)
        {
            // nothing to write unless dynamic visibility is enabled
            if (!HasDynamicColumnVisibility || MapDynamicColumnVisibility==null)
                return;

            // create simple structure for storage (preserves order)
            NameValuePairsXml serialize = new NameValuePairsXml();
            serialize.Ids = new string[MapDynamicColumnVisibility.Count];
            serialize.Values = new string[MapDynamicColumnVisibility.Count];
            MapDynamicColumnVisibility.Keys.CopyTo(serialize.Ids, 0);
            MapDynamicColumnVisibility.Values.CopyTo(serialize.Values, 0);

            sbCache.Append(XmlHelper.SerializeXmlFragment(serialize));
        }

        internal void ReadCacheData(string cacheData)
        {
            MapDynamicColumnVisibility = null;// clear out the current one, if any

            if (String.IsNullOrEmpty(cacheData) || !HasDynamicColumnVisibility)
                return;

            // reconstitute original structure
            NameValuePairsXml serialize =
                XmlHelper.DeserializeXmlFragment(cacheData, typeof(NameValuePairsXml)) as NameValuePairsXml;

            if (serialize == null || serialize.Ids.Length != serialize.Values.Length)
                return; // nothing usable in returned data

            MapDynamicColumnVisibility = new Dictionary<string, string>();
            for (int i = 0; i < serialize.Ids.Length; i++)
                MapDynamicColumnVisibility[serialize.Ids[i]] = serialize.Values[i];

            // go through the columns and set IsVisible based on cached settings (if any)
            foreach (RTColumn column in Columns)
            {
                bool visible;
                if (GetCachedDynamicColumnVisibility(column.Id, out visible))
                {
                    column.IsVisible = visible;
                }
            }
        }
        #endregion caching related
        #region Events
        public void HookEvents()
        {
            foreach (RTColumn rtColumn in m_columns)
            {
                rtColumn.HookEvents();
            }
        }

        public void UnhookEvents()
        {
            foreach (RTColumn rtColumn in m_columns)
            {
                rtColumn.UnhookEvents();
            }
        }
        #endregion
    }
}
