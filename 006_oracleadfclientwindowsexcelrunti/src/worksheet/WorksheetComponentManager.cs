/*
 * Owns the worksheet's runtime collections of cell components, ribbon commands and events, and
 * creates each one lazily from the shared RuntimeWorksheet the first time it is read. Lookup
 * methods scan the cell components, and for ids the ribbon commands too, to find what sits at a
 * range or carries an id. Bind, Enable, Disable and Terminate pass the call on to the collections.
 * Steps that change ribbon commands are followed by a ribbon invalidation and a refresh request.
 * ClearData runs through the worksheet protector so that cell components can write while the sheet
 * is unprotected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.worksheet
{
    /// <summary>
    /// Class will manage creating and deleting components for this worksheet
    /// </summary>
    internal sealed class WorksheetComponentManager
    {
        #region Member variables

        /// <summary>
        /// Stays null until CellComponents is first read, and AreComponentsInitialized relies on
        /// that.
        /// </summary>
        RTComponentCollection m_cellComponents;
        RTMenuItemCollection m_ribbonCommands;
        RTEventCollection m_events;
        RuntimeWorksheet m_runtimeWorksheet;

        #endregion

        #region Construction/Initialization/Termination

        /// <summary>
        /// The worksheet is required because every collection and every ribbon refresh goes through
        /// it, so a null argument throws ArgumentNullException.
        /// </summary>
        internal WorksheetComponentManager(RuntimeWorksheet runtimeWorksheet)
        {
            if (runtimeWorksheet == null)
            {
                throw new ArgumentNullException("runtimeWorksheet");
            }

            m_runtimeWorksheet = runtimeWorksheet;
        }

        #endregion
        #region Public methods

        /// <summary>
        /// The collection is created on the first read, so merely reading this property makes
        /// AreComponentsInitialized return true.
        /// </summary>
        internal RTComponentCollection CellComponents
        {
            get
            {
                if (m_cellComponents == null)
                {
                    m_cellComponents = new RTComponentCollection(m_runtimeWorksheet);

                }
                return m_cellComponents;
            }
        }

        /// <summary>
        /// True only after CellComponents has been read at least once; checking this never creates
        /// the collection.
        /// </summary>
        internal bool AreComponentsInitialized
        {
            get { return m_cellComponents != null; }
        }

        /// <summary>
        /// Searches the cell components first and then the ribbon commands, and returns the first
        /// exact id match or null. Reading both collection properties here creates either
        /// collection if it is absent.
        /// </summary>
        internal RTComponent FindRTComponent(string id)
        {
            foreach (RTCellComponent cellComponent in CellComponents.Items)
            {
                if (cellComponent.Id.Equals(id))
                {
                    return cellComponent;
                }
            }

            foreach (RTRibbonCommand cellComponent in RibbonCommandCollection.Items)
            {
                if (cellComponent.Id.Equals(id))
                {
                    return cellComponent;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first RTTable whose named range area contains the range's sheet row and
        /// column, with both bounds inclusive. Other table kinds and tables with no area are
        /// skipped. For example, an area covering rows 5–10 and columns 2–4 matches a range at row
        /// 10, column 2.
        /// </summary>
        internal RTTable FindRTTableAt(ExcelRange selectedRange)
        {
            foreach (RTBaseTable rtTable in CellComponents.Tables)
            {
                if (rtTable is RTTable)
                {
                    ExcelRangeArea tableArea = rtTable.GetNamedRangeArea();
                    if (tableArea != null &&
                        selectedRange.SheetRow >= tableArea.SheetOriginRow &&
                        selectedRange.SheetRow <= tableArea.SheetExtentRow &&
                        selectedRange.SheetColumn >= tableArea.SheetOriginColumn &&
                        selectedRange.SheetColumn <= tableArea.SheetExtentColumn)
                    {
                        return ((RTTable)rtTable);
                    }
                }
            }

            return null;
        }

        // name to denote errors display, previously was named as tablestatus
        internal RTCellOutputText FindTableErrorsComponentAt(ExcelRange selectedRange)
        {
            foreach (RTCellComponent cellComponent in CellComponents.Items)
            {
                if (cellComponent is RTCellOutputText)
                {
                    RTCellOutputText tableStatusText = (RTCellOutputText)cellComponent;
                    if (tableStatusText.HasTableErrorsExpression)
                    {
                        ExcelRange statusTextRange = tableStatusText.CellOrigin;
                        if ((statusTextRange.SheetRow == selectedRange.SheetRow) &&
                            (statusTextRange.SheetColumn == selectedRange.SheetColumn))
                        {
                            return tableStatusText;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every input component whose origin cell intersects the range, after widening
        /// the origin to its merged area when it is merged. Returns null rather than an empty list
        /// when nothing matches, so callers must check for null.
        /// </summary>
        internal IList<RTCellInputComponent> FindInputFormComponents(ExcelRange selectedRange)
        {
            IList<RTCellInputComponent> inputs = new List<RTCellInputComponent>();

            foreach (RTCellComponent cellComponent in CellComponents.Items)
            {
                if (cellComponent is RTCellInputComponent)
                {
                    RTCellInputComponent inputComponent = (RTCellInputComponent)cellComponent;

                    ExcelRange actionRange = inputComponent.CellOrigin;
                    if (actionRange != null)
                    {
                        actionRange = actionRange.IsInMergedArea ? actionRange.GetMergedArea() : actionRange;
                        if (selectedRange.Intersects(actionRange))
                        {
                            inputs.Add(inputComponent);
                        }
                    }
                }
            }

            if (inputs.Count == 0)
                return null;

            return inputs;
        }

        /// <summary>
        /// Terminates cells, events and ribbon commands, then invalidates the ribbon so removed
        /// commands stop showing. Each getter creates its collection if it did not exist yet.
        /// </summary>
        internal void Terminate()
        {
            CellComponents.Terminate();
            EventCollection.Terminate();
            RibbonCommandCollection.Terminate();
            RefreshRibbonAfterMenuItemChanges();
        }

        /// <summary>
        /// Asks each cell component in turn for a subcomponent at the target and returns the first
        /// non-null answer, or null if none answers.
        /// </summary>
        internal RTActionableSubcomponent GetActionableSubcomponent(ExcelRange target)
        {
            foreach (RTCellComponent cellComponent in CellComponents.Items)
            {
                RTActionableSubcomponent actionableSubcomponent = cellComponent.GetActionableSubcomponent(target);
                if (actionableSubcomponent != null)
                {
                    return actionableSubcomponent;
                }
            }

            return null;
        }

        /// <summary>
        /// Binds events and ribbon commands before cell components.
        /// </summary>
        internal void Bind()
        {
            EventCollection.Bind();
            RibbonCommandCollection.Bind();
            CellComponents.Bind();
        }

        #endregion

        #region Properties
        internal IEnumerable<RTRibbonCommand> RibbonCommands
        {
            get { return RibbonCommandCollection.Items; }
        }

        /// <summary>
        /// Returns early when no cell components exist, so unhooking never creates the collection.
        /// </summary>
        internal void UnhookCellComponentEvents()
        {
            if (!AreComponentsInitialized)
                return;

            CellComponents.UnhookEvents();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Created lazily like CellComponents; it stays private, and RibbonCommands exposes only
        /// its items.
        /// </summary>
        private RTMenuItemCollection RibbonCommandCollection
        {
            get
            {
                if (m_ribbonCommands == null)
                {
                    m_ribbonCommands = new RTMenuItemCollection(m_runtimeWorksheet);
                }
                return m_ribbonCommands;
            }
        }

        internal RTEventCollection EventCollection
        {
            get
            {
                if (m_events == null)
                {
                    m_events = new RTEventCollection(m_runtimeWorksheet);
                }
                return m_events;
            }
        }

        /// <summary>
        /// Clearing writes to cells, so it runs through the protector, which unprotects the sheet
        /// for the duration if needed and protects it again afterwards.
        /// </summary>
        internal void ClearData()
        {
            m_runtimeWorksheet.Protector.InvokeUnprotected(DoClearData);
        }

        private void DoClearData()
        {
            // Worksheet filters are cleared first, then each cell component clears its own data.
            m_runtimeWorksheet.ClearWorksheetFilters("ClearData");

            foreach (RTCellComponent component in CellComponents.Items)
            {
                component.ClearData();
            }
        }

        internal void Enable()
        {
            EventCollection.Enable();
            RibbonCommandCollection.Enable();
            RefreshRibbonAfterMenuItemChanges();
        }

        /// <summary>
        /// Ribbon commands are disabled and the ribbon refreshed before events are disabled, the
        /// reverse of the event-first order used by Enable.
        /// </summary>
        internal void Disable(DisablementMode disableMode)
        {
            RibbonCommandCollection.Disable(disableMode);
            RefreshRibbonAfterMenuItemChanges();
            EventCollection.Disable(disableMode);
        }
        /// <summary>
        /// Invalidates this worksheet's ribbon commands and asks the controller to raise a ribbon
        /// refresh request, so the changed command state is shown.
        /// </summary>
        private void RefreshRibbonAfterMenuItemChanges()
        {
            m_runtimeWorksheet.Controller.RibbonHelper.InvalidateWorksheetCommands(m_runtimeWorksheet);
            m_runtimeWorksheet.Controller.RaiseRibbonRefreshRequestEvent();
        }

        #endregion
    }
}
