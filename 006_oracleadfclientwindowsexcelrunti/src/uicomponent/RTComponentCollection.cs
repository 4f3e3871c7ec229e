/*
 * Turns a sheet's stored component metadata into runtime components and drives them as a group.
 * The constructor picks one runtime type per metadata type and keeps every component in Items in
 * metadata order. Tables are also kept in Tables, and cell lists in FormLists. Bind, both transfer
 * directions, UI initialization, time zone handling, unhooking and termination each walk Items in
 * that order. Model-to-sheet transfer and UI initialization share UpdateComponents, which silences
 * the sheet while components write to it. Sheet-to-model transfer holds back dependent cell lists
 * until the lists they depend on have been handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTComponentCollection : IBindable, IUpdateModel, ITimeZoneSensitive, IEventListener
    {
        private DIWorksheet m_diSheet;
        /// <summary>
        /// Every runtime component in metadata order; all group operations visit components in this
        /// order.
        /// </summary>
        private ArrayList m_components = new ArrayList();
        /// <summary>
        /// Subset of m_components holding only the table components, exposed through Tables.
        /// </summary>
        private List<RTTableComponent> m_tableComponents = new List<RTTableComponent>();

        /// <summary>
        /// Set on the first InitializeFormLists call, so the sheet's lists are initialized at most
        /// once per collection.
        /// </summary>
        private bool HaveInitializedFormLists { get; set; }
        /// <summary>
        /// Cell list components found in the metadata, handed to the sheet as one batch by
        /// InitializeFormLists.
        /// </summary>
        private List<RTCellList> FormLists { get; set; }

        public RTComponentCollection(DIWorksheet diSheet,
                                     WorksheetComponentMetadata[] mdComponents)
        {
            m_diSheet = diSheet;
            FormLists = new List<RTCellList>();

            foreach (WorksheetComponentMetadata mdComponent in mdComponents)
            {
                RTWorksheetComponent comp;
                // Type tests run in order and the first match wins, so read-only tree table
                // metadata is taken before the general TableMetadata test. Metadata of any other
                // type throws, so one unknown entry fails the whole collection.
                if (mdComponent is CellInputTextMetadata)
                {
                    comp = new RTCellInputText(diSheet, this, mdComponent as CellInputTextMetadata);
                }
                else if (mdComponent is CellListMetadata)
                {
                    comp = new RTCellList(diSheet, this, mdComponent as CellListMetadata);
                    FormLists.Add(comp as RTCellList);
                }
                else if (mdComponent is CellLabelMetadata)
                {
                    comp = new RTCellLabel(diSheet, this, mdComponent as CellLabelMetadata);
                }
                else if (mdComponent is CellOutputTextMetadata)
                {
                    comp = new RTCellOutputText(diSheet, this, mdComponent as CellOutputTextMetadata);
                }
                else if (mdComponent is ButtonMetadata)
                {
                    comp = new RTButton(diSheet, this, mdComponent as ButtonMetadata);
                }
                else if (mdComponent is ReadOnlyTreeTableMetadata)
                {
                    comp = new RTReadOnlyTable(diSheet, this, mdComponent as ReadOnlyTreeTableMetadata);
                    m_tableComponents.Add(comp as RTTableComponent);
                }
                else if (mdComponent is TableMetadata)
                {
                    comp = new RTDataEntryGrid(diSheet, this, mdComponent as TableMetadata);
                    m_tableComponents.Add(comp as RTTableComponent);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("mdComponent.GetType ()",
                                                          mdComponent.GetType(),
                                                          String.Empty);
                }
                m_components.Add(comp);
            }
        }

        public List<RTTableComponent> Tables
        {
            get { return m_tableComponents; }
        }
        public ArrayList Items
        {
            get { return m_components; }
        }

        public void Bind()
        {
            // Bind all components
            foreach (RTWorksheetComponent comp in Items)
            {
                comp.Bind();
            }

            // Set up LOVs after RT list components are created
            foreach (RTWorksheetComponent comp in Items)
            {
                if (comp is RTCellList)
                {
                    (comp as RTCellList).SetupDependentLOV();
                }
                else if (comp is RTTableComponent)
                {
                    (comp as RTTableComponent).SetupDependentLOVs();
                }
            }
        }

        /// <summary>
        /// Gathers sheet values into the model and returns true if any component reports that a
        /// sync is needed; the results are OR-combined, so one true is enough. Cell lists that
        /// depend on another list are held back and transferred after all other components, in
        /// dependency order, so a parent list's value reaches the model before its dependents are
        /// gathered.
        /// </summary>
        public bool TransferSheetDataToModel(bool changesOnly)
        {
            List<RTList> dependentLists = new List<RTList>();

            bool syncNeeded = false;

            foreach (RTWorksheetComponent comp in Items)
            {
                RTCellList cell = comp as RTCellList;
                // A cell list without DependsOnLov is transferred in the first pass like any other
                // component.
                if (cell != null && cell.List.DependsOnLov != null)
                {
                    RTList.AddOrderedDependency(dependentLists, cell.List);
                }
                else
                {
                    syncNeeded |= comp.TransferSheetDataToModel(changesOnly);
                }
            }

            //at this point dependentLists is a list that is ordered by dependency 
            //hierarchy.
            //load this into the corresponding cell list which will then 
            //maintain the view model data
            foreach(RTList list in  dependentLists)
            {
                RTCellList cellList = list.Owner as RTCellList;
                syncNeeded |= cellList.TransferSheetDataToModel(changesOnly);
            }

            return syncNeeded;
        }

        public void TransferModelDataToSheet()
        {
            UpdateComponents(true);
        }

        public void InitializeUI()
        {
            UpdateComponents(false);
        }

        internal void InitializeFormLists()
        {
            if (HaveInitializedFormLists)
                return;
            // The flag is set before the empty check, so a sheet with no cell lists also returns
            // early on later calls.
            HaveInitializedFormLists = true;

            if (FormLists.Count == 0)
            {
                return;
            }

            List<RTList> lists = new List<RTList>();
            foreach (RTCellList ff in FormLists)
            {
                RTList list = ff.List;
                lists.Add(list);
            }
            // All form lists go to the sheet in one call rather than one by one.
            m_diSheet.InitializeLists(lists);
        }

        internal void Terminate()
        {
            foreach (RTWorksheetComponent comp in this.Items)
            {
                comp.Terminate();
            }
        }

        #region ITimeZoneSensitive Members
        /// <summary>
        /// Stops at the first time zone sensitive component and logs its id. Components that don't
        /// implement ITimeZoneSensitive are skipped, and an empty collection counts as not
        /// sensitive.
        /// </summary>
        public TzSensitivity CheckTzSensitivity()
        {
            TzSensitivity tzSensitivity;

            foreach (RTWorksheetComponent comp in Items)
            {
                if (comp is ITimeZoneSensitive)
                {
                    tzSensitivity = (comp as ITimeZoneSensitive).CheckTzSensitivity();
                    if (tzSensitivity == TzSensitivity.Yes)
                    {
                        Logger.CommonLogger.LogVerbose("component: {0} is time zone sensitive",comp.Id);
                        return TzSensitivity.Yes;
                    }
                }
            }
            return TzSensitivity.No;
        }

        public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            foreach (RTWorksheetComponent comp in Items)
            {
                if (comp is ITimeZoneSensitive)
                {
                    (comp as ITimeZoneSensitive).ConvertTimeZoneSensitiveData(previous, current);
                }
            }
        }


        #endregion

        /// <summary>
        /// Runs each component's model-to-sheet transfer (true) or UI initialization (false) with
        /// screen updating, user change tracking and worksheet calculation off. This keeps the
        /// writes from being drawn one by one, recorded as user edits or triggering recalculation.
        /// Each setting is switched off only if it was on, and the finally block turns back on only
        /// those it switched off, even when a component throws. Example: if calculation was already
        /// off, rollback stays false and calculation stays off afterwards.
        /// </summary>
        private void UpdateComponents(bool transferModelData)
        {
            bool rollback = false;
            bool needsRestoreTrackUserChanges = false;
            bool restoreScreenUpdating = false;
            try
            {
                restoreScreenUpdating = ExcelApplication.Instance.ScreenUpdating;
                if (restoreScreenUpdating)
                    ExcelApplication.Instance.ScreenUpdating = false;

                // The assignment inside the test records whether tracking was on, so the finally
                // block knows to turn it back on.
                if (needsRestoreTrackUserChanges = m_diSheet.TrackUserChanges)
                    m_diSheet.TrackUserChanges = false; // don't capture the changes made during model transfer

                rollback = m_diSheet.Worksheet.EnableCalculation;
                if (rollback)
                    m_diSheet.Worksheet.EnableCalculation = false;

                // Form lists are initialized before any component writes to the sheet; the guard
                // makes later calls no-ops.
                InitializeFormLists();

                foreach (RTWorksheetComponent comp in Items)
                {
                    if (transferModelData)
                        comp.TransferModelDataToSheetWrapEx();
                    else
                        comp.InitializeUI();
                }

            }
            finally
            {
                if (restoreScreenUpdating)
                    ExcelApplication.Instance.ScreenUpdating = true;

                if (rollback)
                    m_diSheet.Worksheet.EnableCalculation = true;

                // restore TrackUserChanges
                if (needsRestoreTrackUserChanges)
                    m_diSheet.TrackUserChanges = true;

                // The sheet size is updated even when a component throws.
                m_diSheet.UpdateSheetSize();
            }

        }

        #region IEventListener Members

        public void HookEvents()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Only components that implement IEventListener are unhooked; the others are passed over.
        /// </summary>
        public void UnhookEvents()
        {
            foreach (RTWorksheetComponent comp in Items)
            {
                IEventListener el = comp as IEventListener;
                if (el != null)
                {
                    el.UnhookEvents();
                }
            }
        }

        #endregion
    }
}
