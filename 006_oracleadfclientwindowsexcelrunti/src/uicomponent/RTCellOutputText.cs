/*
 * Presents a read-only text cell: an RTOutputText holds the value, the errors-expression settings
 * and click handling, and an RTStringExpression supplies the style name. Data moves only from
 * model to sheet, because TransferSheetDataToModel always returns false. Style and lock are
 * applied again at initialization and after each model-to-sheet transfer. A click on exactly the
 * origin cell is routed to the output text as its clickable component. Time-zone conversion also
 * skips a cell whose text is null or empty, even when the output text reports it as sensitive.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    using oracle.adf.client.windows.common_internal;
    using oracle.adf.client.windows.excel.common;
    using oracle.adf.client.windows.excel.common.compdef;
    using oracle.adf.client.windows.excel.common.uimetadata;
    using oracle.adf.client.windows.excel.om.api;
    using oracle.adf.client.windows.excel.runtime.expression;
    using System;

    internal sealed class RTCellOutputText : RTWorksheetComponent, ICellComponent, ITimeZoneSensitive, IEventListener
    {
        /// <summary>
        /// Holds the value, error-expression flags, click behaviour and event hooks; it is created
        /// once and also receives the parent collection.
        /// </summary>
        private RTOutputText m_outputText = null;
        /// <summary>
        /// Gives the style name; its Value is read again on every UpdateUI.
        /// </summary>
        private RTStringExpression m_styleExpression = null;

        public RTCellOutputText(DIWorksheet diSheet, RTComponentCollection parent, CellOutputTextMetadata mdCellOutputText) 
            : base(diSheet, parent, mdCellOutputText)
        {
            m_outputText = new RTOutputText(diSheet, this, parent, mdCellOutputText.CellOutputText.OutputText);
            m_styleExpression = new RTStringExpression(diSheet, this, mdCellOutputText.CellOutputText.StyleName);
            m_styleExpression.ComponentId = this.Id;
            // The expression is tagged with this component's Id, which comes from the
            // CellOutputTextMetadata cast below.
            m_styleExpression.PropertyName = "StyleName";
        }

        public override void Bind()
        {
            m_outputText.Bind();
            m_styleExpression.Bind();
        }

        public override void ClearData()
        {
            m_outputText.ClearData();
        }

        public override void Terminate()
        {
            m_outputText.Terminate();
        }

        public override bool TransferSheetDataToModel(bool changesOnly)
        {
            // Always false: this cell never writes a sheet value to the model, whatever
            // changesOnly is.
            return false;
        }

        public override void TransferModelDataToSheet()
        {                      
            m_outputText.TransferModelDataToSheet();
               
            // Applying style and lock after the transfer keeps the cell's look matched to the
            // current style value.
            UpdateUI();                     
        }

        public override void InitializeUI()
        {
            // Apply the style and the locked property
            UpdateUI();
        }

        private void UpdateUI()
        {
            // The lock flag is the output text's own ReadOnly value.
            m_outputText.ApplyStyleAndLocked(m_styleExpression.Value,  m_outputText.ReadOnly);
        }

        public override bool HasWorksheetErrorsExpression
        {
            get 
            {  
                // The three error-expression members below are all answered by the output text.
                return m_outputText.HasWorksheetErrorsExpression;
            }
        }

        public override bool HasTableErrorsExpression
        {
            get 
            {  
                return m_outputText.HasTableErrorsExpression;
            }
        }

        public override string ErrorsExpressionTableId
        {
            get { return m_outputText.ErrorsExpressionTableId; }
        }

        public override string Id
        {
            get 
            {
                return CellOutputTextMetadata.CellOutputText.ComponentID; 
            }
        }

        public override SheetComponentType Type
        {
            get 
            { 
                return SheetComponentType.CellOutputText; 
            }
        }

        /// <summary>
        /// The current text, which CheckTzSensitivity uses to decide if there is anything to
        /// convert.
        /// </summary>
        public string Value
        {
            get
            {
                return m_outputText.Value;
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

        public bool CanInvokeAction(RTCellComponent subComponent, ExcelRange target)
        {
            // Always true, unlike the list cell, so actions may be invoked from this cell.
            return true;
        }

        /// <summary>
        /// Check if the current component is Time Zone sensitive or not
        /// </summary>
        public TzSensitivity CheckTzSensitivity()
        {
            TzSensitivity value = m_outputText.CheckTzSensitivity();
            // Example: if the output text reports Yes but Value is null or "", the result
            // becomes No and ConvertTimeZoneSensitiveData then returns without
            // changing the cell.
            if ((value!= TzSensitivity.No) && String.IsNullOrEmpty(this.Value)) 
            {
                value = TzSensitivity.No;
            }
            return value;
        }

        /// <summary>
        /// Run the Timezone conversion logic on the TZ sensitive component which is not modified manually
        /// </summary>
        /// <param name="previous">TZ value which needs to be converted</param>
        /// <param name="current">Desired timezone to convert to</param>
        public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            // Only an exact Yes result, which needs non-empty text, leads to conversion.
            if (this.CheckTzSensitivity() != TzSensitivity.Yes) 
            {
                return;
            }
            // The conversion targets the output text's CellOrigin range.
            TimeZoneComponentHelper.ConvertCellValue(previous, current, m_outputText.CellOrigin);
        }
        #endregion

        #region Private methods / properties

        CellOutputTextMetadata CellOutputTextMetadata
        {
            get
            {
                // The as-cast gives null for metadata of another type, and Id then fails on the
                // null.
                return m_mdRow as CellOutputTextMetadata;
            }
        }

        internal override RTClickableComponent GetClickableComponent(ExcelRange range)
        {
            ExcelRange sheetRange = this.CellOrigin;
            // Both row and column must match the origin cell; a null origin or any other cell
            // yields no clickable component.
            if ( (sheetRange != null) && 
                 (sheetRange.SheetColumn == range.SheetColumn) && 
                 (sheetRange.SheetRow == range.SheetRow))

            {
                // The output text itself handles the click.
                return m_outputText;
            }

            return null;
        }

        public void HookEvents()
        {
            throw new NotSupportedException();
        }

        public void UnhookEvents()
        {
            // Event unhooking is passed on to the output text.
            m_outputText.UnhookEvents();
        }
        #endregion
    }
}
