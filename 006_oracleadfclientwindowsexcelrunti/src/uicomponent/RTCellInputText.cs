/*
 * Presents one cell as a text input. It hands data transfer, clearing, termination and clicks to
 * an inner RTInputText, and adds a style expression and cell locking on top. After each
 * model-to-sheet transfer, and when the UI is initialised, it reapplies the style and the inner
 * input's read-only state to the cell. It also reports whether its value depends on the time zone,
 * and converts the cell value when the zone changes.
 */
using System;
using System.Diagnostics;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// just delegate CellInputText to InputText, but in the future
    /// we may wish to have CellInputText handle the cell locking itself.
    /// </summary>
    [DebuggerDisplay("Type = {Type}, {Id}")]
    internal sealed class RTCellInputText : RTWorksheetComponent, ICellComponent, ITimeZoneSensitive, IEventListener
    {
        private RTInputText m_inputText;
        private RTStringExpression m_styleExpression;

        public RTCellInputText(DIWorksheet diSheet, RTComponentCollection parent, CellInputTextMetadata mdCellInputText)
            : base(diSheet, parent, mdCellInputText)
        {
            // The inner input shares this component's parent and does the actual data work.
            m_inputText = new RTInputText(diSheet, this, parent, mdCellInputText.CellInputText.InputText);
            
            m_styleExpression = new RTStringExpression(
                diSheet, 
                this, 
                mdCellInputText.CellInputText.StyleName);

            m_styleExpression.ComponentId = Id;
            m_styleExpression.PropertyName = "StyleName";
        }

        public override void Bind()
        {
            // The inner input binds first, and the style expression binds after it.
            m_inputText.Bind();

            m_styleExpression.Bind();
        }

        public override void ClearData()
        {
            m_inputText.ClearData();
        }

        public override void Terminate()
        {
            m_inputText.Terminate();
        }

        public override bool TransferSheetDataToModel(bool changesOnly)
        {
            // A read-only cell never pushes its value to the model and reports that no transfer
            // took place.
            if (ReadOnly)
            {
                return false;
            }

            return m_inputText.TransferSheetDataToModel(changesOnly);
        }

        public override void TransferModelDataToSheet()
        {
            m_inputText.TransferModelDataToSheet();

            // actions in the inputText, particularly ones that run locally may have changed the readonly status
            // of that inputText (several sample spreadsheets do this).  In addition, we want the cell
            // to be readonly in the case that value binding is missing.  Since transfer may only be called
            // when the controlling attribute value is changed (UpdatedDataContainer), or once on first xmlmap, the late
            // cell locking case won't get handled, so we'll handle here.
            UpdateUI();
        }

        public override void InitializeUI()
        {
            UpdateUI();
        }

        private void UpdateUI()
        {
            // The lock state follows the inner input's read-only flag, so a change to that flag
            // shows on the next transfer or initialisation.
            m_inputText.ApplyStyleAndLocked(m_styleExpression.Value, m_inputText.ReadOnly);
        }

        #region Overrides

        public override string Id
        {
            get { return CellInputTextMetadata.CellInputText.ComponentID; }
        }

        public override SheetComponentType Type
        {
            get { return SheetComponentType.CellInputText; }
        }
        #endregion

        public bool ReadOnly
        {
            get { return m_inputText.ReadOnly; }
        }

        public string Value
        {
            get { return m_inputText.Value; }
        }

        private CellInputTextMetadata CellInputTextMetadata
        {
            get { return m_mdRow as CellInputTextMetadata; }
        }

        public ExcelRange CellOrigin
        {
            get { return SheetOriginCell; }
        }

        public bool CanInvokeAction(RTCellComponent subComponent, ExcelRange target)
        {
            return true;
        }

		public TzSensitivity CheckTzSensitivity()
		{
			TzSensitivity sensitivity = m_inputText.CheckTzSensitivity();
			// An empty cell has nothing to convert, so it defers even when the inner input is
			// sensitive; an input that already defers stays that way.
			if (sensitivity != TzSensitivity.No && string.IsNullOrEmpty(Value))
			{
				sensitivity = TzSensitivity.No;
			}

			return sensitivity;
		}

        public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
			// Only Yes leads to a conversion; every other result leaves the cell unchanged.
			if (CheckTzSensitivity() != TzSensitivity.Yes)
			{
				return;
			}

			TimeZoneComponentHelper.ConvertCellValue(previous, current, m_inputText.CellOrigin);
        }

        internal override RTClickableComponent GetClickableComponent(ExcelRange range)
        {
            ExcelRange origin = CellOrigin;

            // Only a range whose sheet row and column equal the origin cell's gets the inner
            // input; any other cell, or a missing origin, gives null.
            if ((origin != null) && (origin.SheetColumn == range.SheetColumn) && (origin.SheetRow == range.SheetRow))
            {
                return m_inputText;
            }

            return null;
        }

        /// If the RTCell gets "HookEvents" (RTCell can since it's an IEventListener), RTInputText needs to hook too.
        public void HookEvents()
        {
            // Always throws, so this component can be unhooked through IEventListener but never
            // hooked.
            throw new NotSupportedException();
        }

        /// If the RTCell gets "UnHookEvents" (RTCell can since it's an IEventListener), RTInputText needs to unhook too
        public void UnhookEvents()
        {
            // Unhooking is passed straight through to the inner input.
            m_inputText.UnhookEvents();
        }        
    }
}
