/*
 * Holds the runtime columns of one table component and keeps them in step with the sheet and the
 * model. The constructor builds one RTColumn per metadata entry and records whether any column is
 * dynamic or has a visibility other than Always, and those two flags gate most later work. Dynamic
 * columns are expanded in place into several columns, and the pre-expansion list is kept in
 * m_unexpandedColumns so that collapse, re-expansion and metadata checks can start from the
 * original set. Visibility changes are gathered as sheet columns to delete and columns to insert,
 * applied through the parent RTDataEntryGrid, and each moved column's origin address is then
 * rewritten and cached origins rebuilt. Terminate restores full visibility and collapses dynamic
 * columns before it terminates each column.
 */
using System;

namespace oracle.adf.client.windows.excel.runtime.uicomponent {
    /// <summary>
    /// Represents a list of columns.
    /// </summary>
    internal sealed class RTColumnCollection :
        IBindable,
        IUpdateModel,
        oracle.adf.client.windows.excel.common.ITimeZoneSensitive,
        oracle.adf.client.windows.common_internal.IEventListener {
        #region Ctors
        //-------------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="diSheet"></param>
        /// <param name="mdColumns"></param>
        //-------------------------------------------------------------------------
        public RTColumnCollection(RTTableComponent parent, DIWorksheet diSheet,
            System.Collections.Generic.List<oracle.adf.client.windows.excel.common.uimetadata.ColumnMetadata> mdColumns) {
            this.m_parent = parent;
            this.m_diSheet = diSheet;
            RTColumn column = null;

            // A null metadata list leaves an empty collection with both flags false, so the
            // dynamic-column and visibility operations all return early.
            if (mdColumns == null) { return; }

            foreach (var mdColumn in mdColumns) {
                column = new RTColumn(this, diSheet, mdColumn);
                // The flags are OR-accumulated, so one dynamic column, or one column whose
                // visibility is not Always, turns on the related behavior for the whole
                // collection.
                m_hasDynamicColumns |= column.IsDynamicColumn;
                m_hasDynamicColumnVisibility |= (column.Visibility != RTColumn.VisibilityType.Always);
                this.m_columns.Add(column);
            }
        }
        #endregion

        #region IBindable Members
        //-------------------------------------------------------------------------
        // IBindable.Bind implementation.
        //-------------------------------------------------------------------------
        public void Bind() {
            // Binds the current list; after expansion that means the expanded columns, since the
            // dynamic originals have been removed from m_columns.
            foreach (RTColumn column in this.m_columns) {
                column.Bind();
            }
        }
        //-------------------------------------------------------------------------
        /// <summary>
        /// Terminate.
        /// </summary>
        //-------------------------------------------------------------------------
        public void Terminate() {
            // Runs with forceShow set and collapses dynamic columns before any column is
            // terminated, so the sheet goes back to its unexpanded, fully shown layout while the
            // columns can still act on it.
            this.CheckAndAdjustColumnVisibility(false, true);
            this.CollapseDynamicColumns();

            foreach (RTColumn column in this.m_columns) {
                column.Terminate();
            }
        }
        #endregion

        #region Dynamic Columns
        /// <summary>
        /// Terminates only the columns produced by expansion and then restores the saved
        /// pre-expansion list. Callers check m_dynamicColumnsExpanded first, because
        /// m_unexpandedColumns is null when nothing is expanded and the List constructor throws on
        /// a null source.
        /// </summary>
        private void ResetDynamicColumns() {
            foreach (RTColumn column in this.m_columns) {
                if (column.IsExpandedDynamicColumn) {
                    column.Terminate();
                }
            }

            this.m_columns = new System.Collections.Generic.List<RTColumn>(m_unexpandedColumns);
            this.m_unexpandedColumns = null;
            this.m_dynamicColumnsExpanded = false;
        }

        /// <summary>
        /// Restores the original list and then lets each dynamic column undo its own expansion. It
        /// does nothing unless the collection has dynamic columns and is currently expanded.
        /// </summary>
        private void CollapseDynamicColumns() {
            if (!this.m_hasDynamicColumns || !this.m_dynamicColumnsExpanded) { return; }

            ResetDynamicColumns();

            foreach (RTColumn column in this.m_columns) {
                if (column.IsDynamicColumn) {
                    column.CollapseDynamicColumn();
                }
            }
        }

        /// <summary>
        /// Rebuilds the expansion from scratch and rebinds every column. It only acts when the
        /// collection is already expanded, so it never expands a collapsed table.
        /// </summary>
        public void ReExpandDynamicColumns() {
            if (!this.m_hasDynamicColumns || !this.m_dynamicColumnsExpanded) { return; }
            ResetDynamicColumns();
            ExpandDynamicColumns();
            Bind();
        }

        /// <summary>
        /// Replaces each dynamic column with the columns it expands into, at the same position.
        /// Sheet calculation, screen updating, origin caching and change tracking are switched off
        /// for the duration, and the finally block switches each back on only if it was on before,
        /// even when expansion throws.
        /// </summary>
        public void ExpandDynamicColumns() {
            if (!this.m_hasDynamicColumns || this.m_dynamicColumnsExpanded) { return; }

            System.Boolean cacheSheetOriginCells = false;
            System.Boolean trackUserChanges = false;
            oracle.adf.client.windows.excel.om.api.ExcelWorksheet wks = this.m_diSheet.Worksheet;
            oracle.adf.client.windows.excel.om.api.ExcelApplication app =
                oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance;
            System.Boolean restoreCalculation = false;
            System.Boolean restoreUpdating = false;

            try {
                // disable calculation & updating
                if (restoreCalculation = wks.EnableCalculation) {
                    wks.EnableCalculation = false;
                }

                if (restoreUpdating = app.ScreenUpdating) {
                    app.ScreenUpdating = false;
                }

                // turn off caching
                if (cacheSheetOriginCells = CacheSheetOriginCells) {
                    // Turning caching off also clears the cached origin row and every column's
                    // cached origin cell, so no stale origins survive the column shuffle.
                    CacheSheetOriginCells = false;
                }

                // turn off change tracking
                if (trackUserChanges = this.m_diSheet.TrackUserChanges) {
                    this.m_diSheet.TrackUserChanges = false;
                }

                // save the original columns
                this.m_unexpandedColumns = new System.Collections.Generic.List<RTColumn>(m_columns);

                // mark this as expanded
                this.m_dynamicColumnsExpanded = true;

                // do the expansion
                Int32 i = 0;
                // Walking by index lets the list be edited in place: a dynamic column at i is
                // removed, its expansion is inserted at i, and i jumps past the inserted columns
                // so they are not examined again. Example: [A, D, B] with D expanding to [D1, D2]
                // becomes [A, D1, D2, B] and i moves from 1 to 3.
                while (i < m_columns.Count) {
                    RTColumn column = m_columns[i];

                    if (column.IsDynamicColumn) {
                        m_columns.RemoveAt(i);
                        System.Collections.Generic.List<RTColumn> expandedColumns =
                            column.ExpandDynamicColumn();
                        m_columns.InsertRange(i, expandedColumns);
                        // If the expansion is empty the dynamic column simply drops out and i
                        // stays put, so the column that slid into position i is examined next.
                        i += expandedColumns.Count;
                    } else {
                        i++;
                    }
                }

                // mark this as expanded
                this.m_dynamicColumnsExpanded = true;
                System.Diagnostics.Debug.Assert(this.m_unexpandedColumns != null);
            } finally {
                if (cacheSheetOriginCells) {
                    CacheSheetOriginCells = true;
                }

                // re-enable change tracking
                if (trackUserChanges) {
                    this.m_diSheet.TrackUserChanges = true;
                }

                if (restoreCalculation) {
                    wks.EnableCalculation = true;
                }

                if (restoreUpdating) {
                    app.ScreenUpdating = true;
                }
            }
        }
        #endregion

        #region Properties
        //-------------------------------------------------------------------------
        public System.Collections.Generic.List<RTColumn> Columns {
            // Returns the live list, not a copy. The field is replaced by a new list on expansion
            // and reset, so a reference held across those calls goes stale.
            get {
                return this.m_columns;
            }
        }
        #endregion

        #region Properties
        //-------------------------------------------------------------------------
        internal RTTableComponent Parent {
            get {
                return this.m_parent;
            }
        }
        #endregion

        #region Methods (Model Sync)

        //-------------------------------------------------------------------------
        // IUpdateModel.TransferSheetDataToModel implementation.
        /// <summary>
        /// Transfers the data in the worksheet to the Datamanager model.
        /// It iterates through each column and transfer the data through
        /// the column.
        /// <p>
        /// <code>
        /// foreach (RTColumn in Columns) {
        ///   Column.TransferSheetDataToModel();
        /// }
        /// </code>
        /// </p>
        /// </summary>
        //-------------------------------------------------------------------------
        public System.Boolean TransferSheetDataToModel(System.Boolean changesOnly) {
            // A read-only parent transfers nothing and reports no change.
            if (this.m_parent.ReadOnly) { return false; }
            System.Collections.Generic.List<RTList> listDependentRTLists =
                new System.Collections.Generic.List<RTList>();
            System.Boolean someChanged = false;

            // Columns whose list of values depends on another column's list are held back and sent
            // after all the others, so the values they depend on are already in the model.
            // AddOrderedDependency builds that deferred list.
            foreach (RTColumn columnRT in Columns) {
                RTList listRT = columnRT.CellComponent as RTList;
                if (listRT != null &&
                    listRT.DependsOnLov != null &&
                    listRT.DependsOnLov.Owner is RTColumn) {
                    RTList.AddOrderedDependency(listDependentRTLists, listRT);
                } else {
                    // The result ORs every column's flag, so it is true if any single column
                    // transferred a change.
                    someChanged |= columnRT.TransferSheetDataToModel(changesOnly);
                }
            }

            // now transfer the cells with dependent list of values on 
            // entities that are updated in the model
            foreach (RTList listRT in listDependentRTLists) {
                RTColumn columnRT = listRT.Owner as RTColumn;
                someChanged |= columnRT.TransferSheetDataToModel(changesOnly);
            }

            return someChanged;
        }
        #endregion

        #region Datamanager Listeners

        //-------------------------------------------------------------------------
        /// <summary>
        /// Returns the cumulaive TzSensitivity of all columns
        /// Returns Yes, if one of the columns is time-zone sensitive
        /// Returns No, otherwise
        /// </summary>
        /// <returns>a tristate</returns>
        //-------------------------------------------------------------------------
        public oracle.adf.client.windows.excel.common.TzSensitivity CheckTzSensitivity() {
            // Stops at the first column that reports Yes. Any other value from a column counts as
            // No, so an empty collection returns No.
            foreach (RTColumn column in this.m_columns) {
                var tzs = column.CheckTzSensitivity();
                if (tzs == oracle.adf.client.windows.excel.common.TzSensitivity.Yes) {
                    oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(
                        "table: {0} column: {1} is time-zone sensitive", column.Table.Id, column.Id);
                    return oracle.adf.client.windows.excel.common.TzSensitivity.Yes;
                }
            }

            return oracle.adf.client.windows.excel.common.TzSensitivity.No;
        }

        //-------------------------------------------------------------------------
        public void ConvertTimeZoneSensitiveData(System.TimeZoneInfo previous, System.TimeZoneInfo current) {
            throw new System.NotSupportedException();
        }

        //-------------------------------------------------------------------------
        internal System.Collections.Generic.List<RTColumn>
            FindTzSensitiveColumns() {
            // Unlike CheckTzSensitivity, visits every column and collects and logs each one that
            // reports Yes. It returns an empty list, never null, when none do.
            System.Collections.Generic.List<RTColumn> colsWithSensitivities =
                new System.Collections.Generic.List<RTColumn>();

            oracle.adf.client.windows.excel.common.TzSensitivity tzs;
            foreach (RTColumn column in this.Columns) {
                tzs = column.CheckTzSensitivity();
                if (tzs == oracle.adf.client.windows.excel.common.TzSensitivity.Yes) {
                    oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(
                        "found time zone sensitive column: {0}", column.Id);
                    colsWithSensitivities.Add(column);
                }
            }

            return colsWithSensitivities;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes every visible column, reserved ones included.
        /// </summary>
        public void TransferModelDataToSheet() {
            this.TransferModelDataToSheet(false);
        }

        /// <summary>
        /// Hidden columns are always skipped. With skipReservedColumns set, columns whose Id
        /// TableMetadata.IsColumnReserved accepts are skipped too.
        /// </summary>
        internal void TransferModelDataToSheet(System.Boolean skipReservedColumns) {
            foreach (RTColumn column in this.Columns) {
                // see BUG: 7226368 - CREATEWITHPARAMS NOT WORKING ON TABLE BUTTON ROW BUT ON COLUMN BUTTONS
                if (skipReservedColumns &&
                    oracle.adf.client.windows.excel.common.uimetadata.TableMetadata.IsColumnReserved(column.Id)) {
                    continue; // skip this one
                }

                if (column.IsVisible) {
                    try {
                        // A failure stops the loop and is rethrown wrapped with that column's Id.
                        // Columns written earlier stay written, and later columns are not written.
                        column.TransferModelDataToSheet();
                    } catch (System.Exception e) {
                        // wrap the exception
                        throw new oracle.adf.client.windows.excel.runtime.res.RTErrors.
                            ComponentWriteDataToSheetErrorException(e, column.Id);
                    }
                }
            }
        }
        #endregion

        #region Row mode

        internal RTTableComponent.RowMode RowMode {
            get {
                return this.m_rowMode;
            }
            set {
                this.m_rowMode = value;
            }
        }

        #endregion

        #region Caching

        /// <summary>
        /// Setting the current value does nothing. Turning caching off clears the cached origin row
        /// and each column's cached origin cell. Turning it on clears nothing; values are cached on
        /// the next read, as in SheetOriginRow.
        /// </summary>
        internal System.Boolean CacheSheetOriginCells {
            get {
                return this.m_cacheSheetOriginCells;
            }
            set {
                if (this.m_cacheSheetOriginCells == value) { return; }

                this.m_cacheSheetOriginCells = value;

                // reset the origin row since it was based on column origins
                if (!this.m_cacheSheetOriginCells) {
                    // -1 marks the origin row as not cached.
                    this.m_sheetOriginRow = -1;

                    foreach (RTColumn column in this.Columns) {
                        column.CacheSheetOriginCell = false;
                    }
                }
            }
        }
        #endregion

        #region Refresh Traffic Control

        /// <summary>
        /// Asks the original columns which dynamic attribute IDs they can no longer find, using the
        /// saved list when expanded because the dynamic definitions live there. It returns the IDs
        /// merged across columns with duplicates kept, or an empty list, never null, when there are
        /// no dynamic columns or nothing is missing.
        /// </summary>
        internal System.Collections.Generic.List<string>
            FindMissingDynamicAttributeIDs() {
            if (!this.m_hasDynamicColumns) {
                return new System.Collections.Generic.List<string>();
            }

            System.Collections.Generic.List<string> listMissingAttributes =
                new System.Collections.Generic.List<string>();

            if (this.m_dynamicColumnsExpanded) {
                foreach (RTColumn column in this.m_unexpandedColumns) {
                    System.Collections.Generic.List<string> colMissingAttrIDs =
                              column.FindMissingDynamicTableAttributeIDs();
                    if (colMissingAttrIDs.Count > 0) {
                        listMissingAttributes.AddRange(colMissingAttrIDs);
                    }
                }
            } else {
                foreach (RTColumn column in this.m_columns) {
                    System.Collections.Generic.List<string> colMissingAttrIDs =
                              column.FindMissingDynamicTableAttributeIDs();
                    if (colMissingAttrIDs.Count > 0) {
                        listMissingAttributes.AddRange(colMissingAttrIDs);
                    }
                }
            }
            if (listMissingAttributes.Count > 0) {
                // Sorted with the default string comparer.
                listMissingAttributes.Sort();
            }
            return listMissingAttributes;
        }

        /// <summary>
        /// Only columns produced by expansion are asked to unbind. Nothing happens when the
        /// collection is not expanded or when the ID list is null or empty.
        /// </summary>
        internal void UnbindMissingDynamicAttributes(
            System.Collections.Generic.List<string> listMissingAttributeIDs) {
            if (!this.m_hasDynamicColumns || !this.m_dynamicColumnsExpanded) {
                return;
            }

            if (listMissingAttributeIDs == null ||
                listMissingAttributeIDs.Count == 0) {
                return;
            }

            foreach (RTColumn column in this.m_columns) {
                if (column.IsExpandedDynamicColumn) {
                    column.UnbindMissingDynamicAttributes(listMissingAttributeIDs);
                }
            }
        }

        /// <summary>
        /// Reading this property has side effects: it terminates the sheet's check binding
        /// container and reloads its metadata before comparing. Only the original dynamic-defining
        /// columns are compared, and the first change found ends the search. A table with no
        /// dynamic columns returns false without touching the container.
        /// </summary>
        internal System.Boolean HaveAnyDynamicColumnsChanged {
            get {
                if (!this.m_hasDynamicColumns) { return false; }

                // bust-a-premature-seal.
                this.m_diSheet.TerminateCheckDynamicColumnsBC();

                //  Have the CDC binding re-fetch the latest from the server.
                this.m_diSheet.CheckDynamicColumnsBindingContainer.LoadMetadata();

                System.Boolean hasChanged = false;
                if (this.m_dynamicColumnsExpanded) {
                    foreach (RTColumn column in this.m_unexpandedColumns) {
                        if (column.HasDynamicTableAttributeChanged) {
                            hasChanged = true;
                            break;
                        }
                    }
                } else {
                    foreach (RTColumn column in this.m_columns) {
                        if (column.HasDynamicTableAttributeChanged) {
                            hasChanged = true;
                            break;
                        }
                    }
                }

                return hasChanged;
            }
        }

        /// <summary>
        /// Copies the table binding's metadata from the check binding container into the sheet's
        /// own binding container. It writes the metadata as XML into a string and reads that string
        /// back, then caches the sheet container's metadata. The table binding must exist in both
        /// containers under the parent's table binding Id, or UnexpectedTableFailureException is
        /// thrown.
        /// </summary>
        internal void UpdateDynamicAttributesMetadata() {
            // capture the latest metadata from the rt-created CDC
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Xml.XmlWriterSettings writerSettings = new System.Xml.XmlWriterSettings();
            writerSettings.OmitXmlDeclaration = true;
            System.Xml.XmlWriter xtw = System.Xml.XmlWriter.Create(sb, writerSettings);

            oracle.adf.client.windows.datamanager.CtrlHierBinding table =
                (oracle.adf.client.windows.datamanager.CtrlHierBinding)
                this.m_diSheet.CheckDynamicColumnsBindingContainer.FindControlBinding(Parent.TableBinding.Id);
            if (table != null) {
                table.WriteMetadataXml(xtw);
            } else {
                throw new oracle.adf.client.windows.excel.runtime.res.RTErrors.
                              UnexpectedTableFailureException(this.Parent.Id);
            }
            // Closing the writer flushes it, so the builder holds the complete XML before it is
            // read back.
            xtw.Close();

            // apply the capture to the runtime doc's CDC
            System.IO.StringReader sr = new System.IO.StringReader(sb.ToString());
            System.Xml.XmlReader xr = null;
            try {
                System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
                readerSettings.IgnoreComments = true;
                readerSettings.IgnoreWhitespace = true;
                readerSettings.IgnoreProcessingInstructions = true;
                readerSettings.XmlResolver = null; // suppress XXE NOTE: NEVER remove this line!
                xr = System.Xml.XmlReader.Create(sr, readerSettings);

                oracle.adf.client.windows.datamanager.CtrlHierBinding diTable =
                    (oracle.adf.client.windows.datamanager.CtrlHierBinding)
                    this.m_diSheet.BindingContainer.FindControlBinding(Parent.TableBinding.Id);
                if (diTable != null) {
                    diTable.ReadMetadataXml(xr);
                } else {
                    throw new oracle.adf.client.windows.excel.runtime.res.RTErrors.
                              UnexpectedTableFailureException(this.Parent.Id);
                }

                xr.Close();
            } finally {
                if (xr != null) { xr.Close(); }
                sr.Dispose();
            }

            // and now cache the di-sheet container metadata to help accelerate
            // future users opening this doc.
            this.m_diSheet.UIController.BindingContainerMetadataCache.
                CacheBindingContainerMetdata(this.m_diSheet.BindingContainer);
        }

        //  Note: advanced dependency setup must occur after dynamic column related
        //  updates have been completed; otherwise, it may not detect broken RTLists.
        internal void SetupDependentLOVs() {
            // Sets up the update component and, when it is a different object, the insert
            // component, so a list shared by both modes is set up only once.
            foreach (RTColumn c in this.Columns) {
                if (c.UpdateComponent is RTList) {
                    (c.UpdateComponent as RTList).SetupDependentLOV();
                }
                if (c.UpdateComponent != c.InsertComponent && c.InsertComponent is RTList) {
                    (c.InsertComponent as RTList).SetupDependentLOV();
                }
            }
        }

        /// <summary>
        /// A setter only. It pushes the flag to every list component for update and insert. It does
        /// not skip a component shared by both modes, so such a list receives the value twice.
        /// </summary>
        internal System.Boolean TrackUserChanges {
            set {
                foreach (RTColumn c in this.Columns) {
                    if (c.UpdateComponent is RTList) {
                        (c.UpdateComponent as RTList).TrackUserChanges = value;
                    }
                    if (c.InsertComponent is RTList) {
                        (c.InsertComponent as RTList).TrackUserChanges = value;
                    }
                }
            }
        }
        #endregion

        #region Dynamic Visibility Support

        /// <summary>
        /// Fixed at construction.
        /// </summary>
        internal System.Boolean HasDynamicColumnVisibility {
            get {
                return this.m_hasDynamicColumnVisibility;
            }
        }

        /// <summary>
        /// Works out which columns changed visibility and applies those changes to the sheet. It
        /// returns true only if some column changed, and false without any work when no column has
        /// dynamic visibility.
        /// </summary>
        internal System.Boolean
            CheckAndAdjustColumnVisibility(System.Boolean forceUpdate, System.Boolean forceShow) {
            if (!this.m_hasDynamicColumnVisibility) { return false; }

            System.Collections.Generic.List<RTColumn> listInserts;
            System.Collections.Generic.SortedList<System.Int32, System.Byte> sortedDeletes;

            if (!this.CheckColumnVisibility(forceUpdate, forceShow, out listInserts, out sortedDeletes)) {
                return false;
            }

            AdjustColumnVisibility(listInserts, sortedDeletes);
            return true;
        }

        /// <summary>
        /// Asks each current column whether its visibility changed. A column that became hidden
        /// adds its sheet origin column as a key in sortedDeletes; only the keys matter. A column
        /// that became visible is added to listInserts. The return value is true if any column
        /// changed.
        /// </summary>
        internal System.Boolean CheckColumnVisibility(
            System.Boolean forceUpdate, System.Boolean forceShow,
            out System.Collections.Generic.List<RTColumn> listInserts,
            out System.Collections.Generic.SortedList<System.Int32, System.Byte> sortedDeletes) {
            // Both outputs are created before the early return, so callers always receive non-null
            // collections.
            sortedDeletes = new System.Collections.Generic.SortedList<Int32, Byte>();
            listInserts = new System.Collections.Generic.List<RTColumn>();

            if (!this.m_hasDynamicColumnVisibility) { return false; }

            System.Boolean visibilityChanged = false;

            foreach (RTColumn column in this.m_columns) {
                System.Boolean columnVisible;
                System.Boolean columnVisibilityChanged =
                    column.CheckColumnVisibility(forceUpdate, forceShow, out columnVisible);
                if (columnVisibilityChanged) {
                    visibilityChanged = true;
                    if (!columnVisible) {
                        // Keyed by sheet column so that HideColumns receives the deletions in
                        // ascending order and can use each key's index as a shift count.
                        Int32 origin = column.SheetOriginColumn;
                        if (!sortedDeletes.ContainsKey(origin)) {
                            sortedDeletes.Add(origin, 0);
                        } else {
                            System.Diagnostics.Debug.Assert(false, "unexpected condition");
                        }
                    } else {
                        listInserts.Add(column);
                    }
                }
            }
            return visibilityChanged;
        }

        /// <summary>
        /// Deletions are applied before insertions. Both go through the parent cast to
        /// RTDataEntryGrid, so this path requires the parent to be one.
        /// </summary>
        internal void AdjustColumnVisibility(
            System.Collections.Generic.List<RTColumn> listInserts,
            System.Collections.Generic.SortedList<System.Int32, System.Byte> sortedDeletes) {
            HideColumns(sortedDeletes);
            ShowColumns(listInserts);
        }
        #endregion

        #region Apply value constraints

        /// <summary>
        /// Returns the metadata Ids of the given column and of every other original column whose
        /// origin address is exactly the same text, and passes that address out as formula. The
        /// given column and every matched column have origin cell caching turned off. When the
        /// given column has no origin address, the list is empty and nothing else changes.
        /// </summary>
        internal System.Collections.Generic.List<System.Int32>
            GetIndexesOfAffectedItems(RTColumn rtColumn, out System.String formula) {
            formula = rtColumn.OriginAddress;
            System.Collections.Generic.List<Int32> indices = new System.Collections.Generic.List<Int32>();
            if (System.String.IsNullOrEmpty(formula)) { return indices; }
            indices.Add(rtColumn.ColumnMetadata.Id);
            rtColumn.CacheSheetOriginCell = false;
            // When the collection is expanded, the saved original columns are searched rather than
            // the expanded ones.
            System.Collections.Generic.List<RTColumn> columns = (this.m_dynamicColumnsExpanded ?
                this.m_unexpandedColumns : this.m_columns);
            foreach (RTColumn column in columns) {
                if (object.ReferenceEquals(column, rtColumn)) { continue; }
                System.String otherFormula = column.OriginAddress;
                if (otherFormula != null && formula.Equals(otherFormula)) {
                    column.CacheSheetOriginCell = false;
                    indices.Add(column.ColumnMetadata.Id);
                }
            }
            return indices;
        }
        #endregion

        #region Component support

        /// <summary>
        /// Returns the visible columns that accept input in the given row mode. It returns null for
        /// Unknown mode, for a read-only table, or when no column qualifies, and never an empty
        /// array.
        /// </summary>
        internal RTColumn[] GetEditableColumns(RTTableComponent.RowMode rowMode) {
            switch (rowMode) {
                case RTTableComponent.RowMode.Unknown:
                    return null;

                default:
                    // keep going
                    break;
            }

            if (this.m_parent.ReadOnly) {
                // this can only happen if the rtTable is a standalone table and its read-only property has been set.
                return null;
            }

            System.Collections.Generic.List<RTColumn> columns =
                    new System.Collections.Generic.List<RTColumn>();
            System.Collections.Generic.List<RTList> dependentLists =
                    new System.Collections.Generic.List<RTList>(); // ordered + consistent

            foreach (RTColumn column in this.Columns) {
                if (column.IsVisible == false) { continue; }

                RTCellComponent cellComponent = column.GetComponentForMode(rowMode);
                if (cellComponent == null) { continue; }

                RTList rtList = cellComponent as RTList;
                if (rtList != null) {
                    // Only list components whose LOV depends on a list owned by another column are
                    // deferred. Lists without such a dependency are added in their normal place.
                    if ((rtList.DependsOnLov != null) && (rtList.DependsOnLov.Owner is RTColumn)) {
                        //  This component's LOV depends on the value of another component.
                        //  Make sure Excel can calculate the dependency correctly by modifying
                        //  a cell value in another column before modifying the contents of
                        //  this LOV's cell.
                        RTList.AddOrderedDependency(dependentLists, rtList);
                    } else {
                        columns.Add(column);
                    }
                    continue;
                }

                // Output-text components are left out, and every other non-null component counts
                // as input.
                if (cellComponent is RTOutputText == false) {
                    // only include input components, not output components.
                    columns.Add(column);
                }
            }

            // now add the cells with dependent list of values at the end
            // so that Excel does not change the value of a dependent list
            // because of the LOV refresh
            RTColumn dependentListColumn;
            RTCellComponent dependentListComponent;

            // The deferred lists are appended in the order AddOrderedDependency left them, after
            // all other columns.
            foreach (RTList dependentList in dependentLists) {
                dependentListColumn = dependentList.Owner as RTColumn;
                dependentListComponent = dependentListColumn.GetComponentForMode(rowMode);
                if (dependentListComponent != null) {
                    columns.Add(dependentListColumn);
                }
            }

            return ((columns.Count == 0) ? null : columns.ToArray());
        }
        #endregion

        #region Methods (Columns)

        /// <summary>
        /// Returns the sheet origin column numbers of the visible columns in ascending order, with
        /// duplicates kept.
        /// </summary>
        internal System.Collections.Generic.List<System.Int32> GetWorksheetColumns() {
            System.Collections.Generic.List<Int32> columns = new System.Collections.Generic.List<Int32>();
            foreach (RTColumn c in this.Columns) {
                if (!c.IsVisible) { continue; }
                columns.Add(c.SheetOriginColumn);
            }
            if (columns.Count > 1) {
                columns.Sort();
            }
            return columns;
        }

        /// <summary>
        /// Finds the column whose origin column equals the range's column and then the cell
        /// component for the range's row. It returns null if either is missing or if the component
        /// is not an RTClickableComponent.
        /// </summary>
        internal RTClickableComponent
            GetClickableComponent(oracle.adf.client.windows.excel.om.api.ExcelRange range) {
            System.Int32 sheetColumn = range.SheetColumn;
            System.Int32 sheetRow = range.SheetRow;

            RTColumn column = this.GetColumnAtSheetIndex(sheetColumn);
            if (column != null) {
                RTCellComponent cell = column.GetCellComponent(sheetRow);
                if (cell != null) {
                    return (cell as RTClickableComponent);
                }
            }
            return null;
        }

        /// <summary>
        /// A linear scan of the current columns in which the first match wins.
        /// </summary>
        private RTColumn GetColumnAtSheetIndex(System.Int32 sheetColumnIndex) {
            foreach (RTColumn c in this.Columns) {
                if (c.SheetOriginColumn == sheetColumnIndex) {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the row of the first column that has an origin cell, or 0 when no column has one
        /// or there are no columns. The result is stored only while origin caching is on. Example:
        /// if the first column has no origin cell and the second's is in row 5, 5 is returned and,
        /// with caching on, kept until caching is turned off.
        /// </summary>
        public System.Int32 SheetOriginRow {
            get {
                if (this.m_sheetOriginRow != -1) {
                    return this.m_sheetOriginRow;
                }

                if (this.m_columns.Count == 0) {
                    // should never happen
                    return 0;
                }

                oracle.adf.client.windows.excel.om.api.ExcelRange originCell = null;
                RTColumn firstValidColumn = GetLeadingValidColumn();
                if (firstValidColumn != null) {
                    originCell = firstValidColumn.SheetOriginCell;
                }
                System.Int32 result = (originCell == null) ? 0 : originCell.SheetRow;

                if (this.CacheSheetOriginCells) {
                    this.m_sheetOriginRow = result;
                }
                return result;
            }
        }

        // returns first column which contains a non-null origin
        private RTColumn GetLeadingValidColumn() {
            for (System.Int32 i = 0; i < this.m_columns.Count; i++) {
                RTColumn c = this.m_columns[i];
                // a valid column must have non-null origin
                if (c.SheetOriginCell != null) {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Turning caching off and on again clears the cached origin row and every column's cached
        /// origin cell, so they are read again on next use. When caching is off nothing is cached,
        /// so there is nothing to clear.
        /// </summary>
        internal void RefreshCachedOrigins() {
            // use recaching to refresh columns that have joined
            if (this.CacheSheetOriginCells) {
                this.CacheSheetOriginCells = false;
                this.CacheSheetOriginCells = true;
            }
        }

        /// <summary>
        /// Deletes the listed sheet columns through the parent RTDataEntryGrid and rewrites the
        /// origin address of each original column that sat on a deleted sheet column. When the
        /// collection is expanded, the saved original columns are matched rather than the expanded
        /// ones.
        /// </summary>
        private void HideColumns(System.Collections.Generic.SortedList<System.Int32, System.Byte> sortedDeletes) {
            if (sortedDeletes.Count == 0) { return; }

            System.Collections.Generic.List<RTColumn> listCols
                = new System.Collections.Generic.List<RTColumn>();
            System.Collections.Generic.List<System.Int32> listSheetCols
                = new System.Collections.Generic.List<Int32>();

            System.Collections.Generic.List<RTColumn> columns = (this.m_dynamicColumnsExpanded ?
                this.m_unexpandedColumns : this.m_columns);
            System.Int32 count = columns.Count;
            for (System.Int32 i = 0; i < count; i++) {
                RTColumn c = columns[i];
                System.Int32 sheetOriginCol = c.SheetOriginColumn;
                // The key's index equals the number of deleted columns to its left. Example: with
                // deletions at columns 3 and 7, the columns get new origins 3 - 0 = 3 and 7 - 1 =
                // 6, because deleting column 3 shifts column 7 to 6.
                Int32 idx = sortedDeletes.IndexOfKey(sheetOriginCol);
                if (idx != -1) {
                    // each removed column moves the origins of subsequent columns to the left
                    listCols.Add(c);
                    System.Int32 adjustedSheetCol = sheetOriginCol - idx;
                    listSheetCols.Add(adjustedSheetCol);
                }
            }

            System.Collections.Generic.List<System.Int32> listDeleteIndexes
                = new System.Collections.Generic.List<Int32>(sortedDeletes.Keys);
            RTDataEntryGrid dataEntryGrid = (this.Parent as RTDataEntryGrid);
            dataEntryGrid.DeleteTableColumns(listDeleteIndexes);

            UpdateColumnOriginCells(listCols, listSheetCols);

            RefreshCachedOrigins();
        }

        /// <summary>
        /// Groups the columns to show by their recorded origin column, in ascending order, and
        /// inserts sheet columns one group at a time. Each inserted column shifts everything after
        /// it to the right, so a running indexAdjustment is added to every later position. Example:
        /// two columns with origin 4 and one with origin 9 are inserted at 4, 5 and 11.
        /// </summary>
        private void ShowColumns(System.Collections.Generic.List<RTColumn> unorderedColumns) {
            if (unorderedColumns.Count == 0) { return; }

            // step 1: order the columns by their origin
            System.Collections.Generic.SortedList<System.Int32,
                System.Collections.Generic.List<RTColumn>> sortedColumns =
                    new System.Collections.Generic.SortedList<System.Int32,
                        System.Collections.Generic.List<RTColumn>>();

            foreach (RTColumn c in unorderedColumns) {
                System.Int32 columnOrigin = c.SheetOriginColumn;
                System.Collections.Generic.List<RTColumn> cols = null;
                if (!sortedColumns.TryGetValue(columnOrigin, out cols)) {
                    cols = new System.Collections.Generic.List<RTColumn>(1);
                    sortedColumns.Add(columnOrigin, cols);
                }
                cols.Add(c);
            }

            // step 2: expand each column in order and calculate adjusted origin
            System.Collections.Generic.List<RTColumn> insertedCols
                = new System.Collections.Generic.List<RTColumn>();
            System.Collections.Generic.List<System.Int32> adjustedCols
                = new System.Collections.Generic.List<Int32>();

            // first index adjustment is user provided 1 based sheet value
            // thus 0 adjustment for ui table regions
                Int32 indexAdjustment = 0;
                RTDataEntryGrid dataEntryGrid = (this.Parent as RTDataEntryGrid);

            foreach (System.Collections.Generic.KeyValuePair<System.Int32,
                System.Collections.Generic.List<RTColumn>> kpv in sortedColumns) {
                System.Int32 sheetOriginCol = kpv.Key;
                System.Collections.Generic.List<RTColumn> cols = kpv.Value;
                System.Int32 numCols = cols.Count;

                System.Collections.Generic.List<Int32> insertedColIndices =
                            new System.Collections.Generic.List<Int32>(numCols);
                foreach (RTColumn c in cols) {
                    System.Int32 col = sheetOriginCol + indexAdjustment;
                    insertedCols.Add(c);
                    adjustedCols.Add(col);
                    insertedColIndices.Add(col);
                    indexAdjustment++;
                }
                // Each origin group is inserted by its own call, at positions already adjusted for
                // earlier groups.
                dataEntryGrid.InsertTableColumns(insertedColIndices);
            }

            // New origin addresses are written only after every group is inserted; the cached
            // origins are then rebuilt.
            UpdateColumnOriginCells(insertedCols, adjustedCols);
            RefreshCachedOrigins();
        }

        /// <summary>
        /// Builds a single-cell reference on the table's origin row for each column, using the
        /// sheet column at the same index, and stores it as that column's origin address in the
        /// component metadata. The two lists must be the same length and in step.
        /// </summary>
        private void UpdateColumnOriginCells(System.Collections.Generic.List<RTColumn> listCols,
            System.Collections.Generic.List<System.Int32> sheetCols) {
            // The row is read once, possibly from the cache, before the caller refreshes cached
            // origins.
            System.Int32 row = this.SheetOriginRow;

            RTDataEntryGrid dataEntryGrid = (this.Parent as RTDataEntryGrid);
            System.String sheetName = dataEntryGrid.m_diSheet.Worksheet.Name;

            for (System.Int32 i = 0, count = listCols.Count; i < count; i++) {
                System.Int32 sheetCol = sheetCols[i];
                System.String formula =
                    oracle.adf.client.windows.excel.om.api.ExcelRangeStringUtils.CreateCellRefFormula(sheetName, row, sheetCol);
                RTColumn column = listCols[i];
                dataEntryGrid.TableComponentMetadata.SetColumnOriginAddress(column.ColumnMetadata.Id,
                    formula);
            }
        }
        #endregion

        #region HookEvents/UnhookEvents
        public void HookEvents() {
            throw new System.NotSupportedException();
        }

        public void UnhookEvents() {
            foreach (RTColumn column in this.m_columns) {
                column.UnhookEvents();
            }
        }
        #endregion

        //-------------------------------------------------------------------------
        // member variables
        //-------------------------------------------------------------------------
        private DIWorksheet m_diSheet;
        private RTTableComponent m_parent;
        /// <summary>
        /// Holds the current columns in sheet order. After expansion it holds the expanded columns
        /// in place of the dynamic ones.
        /// </summary>
        private System.Collections.Generic.List<RTColumn> m_columns =
            new System.Collections.Generic.List<RTColumn>();

        /// <summary>
        /// Set in the constructor if any column is dynamic and never changed afterwards.
        /// </summary>
        private System.Boolean m_hasDynamicColumns;
        /// <summary>
        /// True from ExpandDynamicColumns until ResetDynamicColumns. While it is true,
        /// m_unexpandedColumns holds the original list.
        /// </summary>
        private System.Boolean m_dynamicColumnsExpanded;
        /// <summary>
        /// Set in the constructor if any column's visibility is not Always.
        /// </summary>
        private System.Boolean m_hasDynamicColumnVisibility;

        // dynamic columns support for TC ...
        private System.Collections.Generic.List<RTColumn> m_unexpandedColumns;

        /// <summary>
        /// -1 means the origin row is not cached.
        /// </summary>
        private System.Int32 m_sheetOriginRow = -1;
        private RTTableComponent.RowMode m_rowMode = RTTableComponent.RowMode.All;
        /// <summary>
        /// Off by default; see CacheSheetOriginCells.
        /// </summary>
        private System.Boolean m_cacheSheetOriginCells = false;
    }
}
