/*
 * Wraps a list-of-values cell as a worksheet component: an RTList built from the metadata's
 * ListOfValues holds the data, and an RTStringExpression supplies the style name. Bind, ClearData,
 * Terminate and both transfer directions are passed on to the list. After each model-to-sheet
 * transfer, and when the UI is initialized, the evaluated style and the list's read-only flag are
 * applied back to the cell. Read-only state comes only from the list, so a list marked read-only
 * by SetupDependentLOV also stops sheet values from reaching the model. A time-zone change
 * rewrites the cell only when the list reports itself exactly Yes.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    using oracle.adf.client.windows.excel.common;
    using oracle.adf.client.windows.excel.common.compdef;
    using oracle.adf.client.windows.excel.common.uimetadata;
    using oracle.adf.client.windows.excel.om.api;
    using oracle.adf.client.windows.excel.runtime.expression;
    using System;

    internal sealed class RTCellList : RTWorksheetComponent, ICellComponent, ITimeZoneSensitive
    {
        /// <summary>
        /// Owns the cell's value, read-only state and time-zone sensitivity; it is created once in
        /// the constructor and never replaced.
        /// </summary>
        private RTList m_list = null;
        /// <summary>
        /// Gives the style name; its Value is read again on every UpdateUI.
        /// </summary>
        private RTStringExpression m_styleExpression = null;

        public RTCellList(DIWorksheet diSheet, RTComponentCollection parent, CellListMetadata mdCellList) 
            : base(diSheet, parent, mdCellList)
        {
            m_list = new RTList(diSheet, this, mdCellList.CellList.ListOfValues);
            m_styleExpression = new RTStringExpression(diSheet, this, mdCellList.CellList.StyleName);
            // Id reads ComponentID through the CellListMetadata cast below, so the expression is
            // tagged with the same id this component reports.
            m_styleExpression.ComponentId = this.Id;
            m_styleExpression.PropertyName = "StyleName";
        }

        public override void Bind()
        {
            // Only the list and the style expression are bound; this component holds no binding of
            // its own.
            m_list.Bind();
            m_styleExpression.Bind();
        }

        public override void ClearData()
        {
            m_list.ClearData();
        }

        public override void Terminate()
        {
            m_list.Terminate();
        }

        public override bool TransferSheetDataToModel(bool changesOnly)
        {
            // A read-only list returns false here without the list being called, so no sheet value
            // reaches the model.
            if (this.ReadOnly)
            {
                return false;
            }

            return m_list.TransferSheetDataToModel(changesOnly);
        }

        public override void TransferModelDataToSheet()
        {                      
            m_list.TransferModelDataToSheet();
               
            // Style and lock are applied again after every model-to-sheet transfer, so the cell
            // follows the current style value and read-only state.
            UpdateUI();                     
        }

        public override void InitializeUI()
        {
            // Apply the style and the locked property
            UpdateUI();

            // for list we need to make sure it contain only list value on initialization
            m_list.ConstrainCellToList(false, true);
        }

        private void UpdateUI()
        {
            // The lock flag is the list's ReadOnly, which is the same value this component exposes
            // as ReadOnly.
            m_list.ApplyStyleAndLocked(m_styleExpression.Value, m_list.ReadOnly);
        }

        public override string Id
        {
            get 
            { 
                return this.CellListMetadata.CellList.ComponentID; 
            }
        }

        public override SheetComponentType Type
        {
            get 
            { 
                return SheetComponentType.CellList; 
            }
        }

        /// <summary>
        /// Read-only state is held only by the list, so a change made by SetupDependentLOV shows
        /// here and in TransferSheetDataToModel.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_list.ReadOnly;
            }
        }

        #region ICellComponent Members

        public ExcelRange CellOrigin
        {
            get
            { 
                return SheetOriginCell;    
            }
        }

        /// <summary>
        /// Always false, so this cell never accepts an action invocation.
        /// </summary>
        public bool CanInvokeAction(RTCellComponent subComponent, ExcelRange target)
        {
            return false;
        }

        /// <summary>
        /// Check if the current component is Time Zone sensitive or not
        /// </summary>
        public TzSensitivity CheckTzSensitivity()
        {
            // Sensitivity is decided entirely by the list; this component adds no rule of its own.
            return m_list.CheckTzSensitivity();
        }

        /// <summary>
        /// Run the Timezone conversion logic on the TZ sensitive component which is not modified manually
        /// </summary>
        /// <param name="previous">TZ value which needs to be converted</param>
        /// <param name="current">Desired timezone to convert to</param>
        public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            // Only an exact Yes result converts; any other result, such as
            // No, leaves the cell unchanged.
            if (this.CheckTzSensitivity() != TzSensitivity.Yes) 
            {
                return;
            }
            // The conversion targets the list's CellOrigin range, not this component's
            // SheetOriginCell.
            TimeZoneComponentHelper.ConvertCellValue(previous, current, m_list.CellOrigin);
        }
        #endregion

        #region Private methods / properties

        internal RTList List
        {
            get 
            { 
                return m_list; 
            }
        }

        CellListMetadata CellListMetadata
        {
            get
            {
                // The as-cast gives null when the row metadata is of another type, and Id then
                // fails on the null.
                return m_mdRow as CellListMetadata;
            }
        }

        /// <summary>
        /// Any LOV containing a dependent LOV , then as per business logic 
        /// the parent LOV becomes readonly. This function will find 
        /// if there exist dependent LOV for this parent LOV then on sheet start, 
        /// it will set the readOnly property of the parent LOV to true
        /// </summary>
        internal void SetupDependentLOV()
        {
            m_list.SetupDependentLOV();
        }
        #endregion
    }
}
