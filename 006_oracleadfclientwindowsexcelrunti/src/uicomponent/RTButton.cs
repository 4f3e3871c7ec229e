/*
 * Turns a worksheet button into a trigger for its click action set. The constructor builds the
 * action collection and the label expression from the button metadata. Bind resolves both, and a
 * click from Excel then runs the actions with the evaluated label. Terminate only sets a flag, so
 * any later callbacks from Excel are ignored instead of running against an unbound component. The
 * button carries no data, so both transfer methods do nothing.
 */
using System.Diagnostics;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    [DebuggerDisplay("Type = {Type}, {Id}")]
    internal sealed class RTButton : RTWorksheetComponent
    {
        /// <summary>
        /// Built once from the click action set, with this button as its owner; Bind must run
        /// before a click invokes it.
        /// </summary>
        private RTActionCollection m_actions;
        private RTLabelExpression m_labelExpression;

        private bool m_isTerminated;

        internal RTButton(DIWorksheet diSheet, RTComponentCollection parent, ButtonMetadata mdButton)
            : base(diSheet, parent, mdButton)
        {
            m_actions = new RTActionCollection(
                diSheet,
                mdButton.Button.ClickActionSet,
                this);

            m_labelExpression = new RTLabelExpression(
                diSheet,
                this,
                mdButton.Button.Label);

            // Tags the expression with this button's ID and with the name of the property it
            // evaluates.
            m_labelExpression.ComponentId = Id;
            m_labelExpression.PropertyName = "Label";
        }

        internal void ButtonClick(object sender, ExcelButtonEventArgs e)
        {
            // Handler with the signature Excel expects; the sender and the event arguments are not
            // used.
            InvokeButtonActions();
        }

        internal void InvokeButtonActions()
        {
            if (m_isTerminated)
            {
                // Guard against being unhooked (e.g.,error on bind) but still being called back from excel
                // No need to log anything in the user log for this. [has been seen in automation]
                return;
            }

            // make sure the active cell is set to the button
            ExcelRange activeCell = ExcelApplication.Instance.GetActiveCell();
            if (activeCell != null)
            {
                // Skipped when Excel reports no active cell; the actions still run in that case.
                activeCell.Activate();
            }

            // The evaluated label is passed along with the invocation of the whole action
            // collection.
            m_actions.Invoke(Label);
        }

        public override void Bind()
        {
            m_actions.Bind();
            m_labelExpression.Bind();
        }

        public override void Terminate()
        {
            // Nothing is unhooked here; the flag alone makes InvokeButtonActions return early.
            m_isTerminated = true;
        }

        public override bool TransferSheetDataToModel(bool changesOnly)
        {
            // Transferring sheet data to model is a noop for RTButton as it doesn't represent a piece of data.
            return false;
        }

        public override void TransferModelDataToSheet()
        {
            // Transferring model data to sheet is a noop for RTButton as it doesn't represent a piece of data.
        }

        #region Overrides

        public override string Id
        {
            get { return ButtonMetadata.Button.ComponentID; }
        }

        public override SheetComponentType Type
        {
            get { return SheetComponentType.Button; }
        }

        #endregion

        public string Label
        {
            get { return m_labelExpression.Value; }
        }

        public ExcelRange Range
        {
            get
            {
                // If either corner is unavailable, the property returns null instead of a partial
                // range.
                ExcelRange upperLeft = SheetOriginCell;
                if (upperLeft == null)
                {
                    return null;
                }

                ExcelRange lowerRight = SheetExtentCell;
                if (lowerRight == null)
                {
                    return null;
                }

                // GetRange instead of DIWorksheet.GetRange as we we already have the corners from which the 
                // range is calculated and don't want to take the cost of converting back to A1 notation
                return m_diSheet.Worksheet.GetRange(upperLeft, lowerRight);
            }
        }        

        private ButtonMetadata ButtonMetadata
        {
            get
            {
                return m_mdRow as ButtonMetadata;
            }
        }
    }
}
