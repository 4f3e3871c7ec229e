/*
 * Runtime read-only text component for either a table column or a single cell, filled from a bound
 * string expression and able to run a double-click action set. The constructor keys the expression
 * to the table and column when the owner is an RTColumn, and otherwise to the owning
 * RTCellOutputText's ID. Data flows only from the model to the sheet: TransferModelDataToSheet
 * writes the evaluated expression into the origin cell, and both sheet-to-model overloads return
 * false.
 */
using System;

using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTOutputText : RTClickableComponent
    {
        public RTOutputText(DIWorksheet diSheet, ICellComponent owner, IUpdateModel parent, OutputText mdOutputText)
            : base(diSheet, owner, parent)
        {
            m_mdOutputText = mdOutputText;

            m_expression = new RTStringExpression(diSheet, this, mdOutputText.Value);

            if (owner is RTColumn)
            {
                m_expression.ComponentId = ((RTColumn)owner).Parent.Parent.Id;
                m_expression.ColumnName = ((RTColumn)owner).Id;
            }
            else
            {
                // Any owner that is not an RTColumn is cast to RTCellOutputText, so any other
                // owner type throws InvalidCastException here.
                m_expression.ComponentId = ((RTCellOutputText)owner).Id;
            }
            m_expression.PropertyName = "Value";

            // Double-click actions come from the metadata's action set and are handed to the base
            // class.
            InitializeActions(mdOutputText.DoubleClickActionSet);
        }

        public override void Bind()
        {
            // The expression is bound before the base class binding runs.
            m_expression.Bind();

            base.Bind();
        }

        public override Boolean TransferSheetDataToModel(Object cellValue, Boolean changesOnly)
        {
            // The cell is read-only, so sheet edits are never transferred and both overloads
            // report false.
            return false;
        }

        public override Boolean TransferSheetDataToModel(Boolean changesOnly)
        {
            return false;
        }

        public override Boolean ReadOnly
        {
            get { return true; }
        }

        public override Boolean IsBoundToControl(String ctrlId)
        {
            return m_expression.IsBoundToControl(ctrlId);
        }

        public override void Terminate()
        {
            base.Terminate();
        }

        public String Value
        {
            // Returns what the cell currently holds, not the model value: a missing or empty cell
            // gives an empty string, and a numeric cell value of 3 comes back as "3".
            get
            {
                ExcelRange cellOrigin = CellOrigin;
                if (cellOrigin == null)
                    return String.Empty;

                Object rxValue2 = cellOrigin.Value2;
                if (rxValue2 == null)
                    return String.Empty;

                return rxValue2.ToString();
            }
        }

        internal RTStringExpression ValueExpression
        {
            get { return m_expression; }
        }

        internal override Object ModelData
        {
            get
            {
                // Unlike Value, this is the evaluated expression rather than the cell contents,
                // and it is what TransferModelDataToSheet writes.
                return m_expression.Value;
            }
        }

        public override void TransferModelDataToSheet()
        {
            ExcelRange cellOrigin = CellOrigin;

            if (cellOrigin == null)
                return;

            cellOrigin.Value2 = ModelData;
        }

        /// <summary>
        /// Returns if this component contains a dynamic list component.
        /// </summary>
        /// <value>true / false.</value>
        public override Boolean IsDynamic
        {
            get { return m_expression.IsDynamicColumnExpression; }
        }


        public override String DynamicTableId
        {
            get { return m_expression.DynamicColumnTableId; }
        }


        public override String DynamicPrefix
        {
            get { return m_expression.DynamicColumnPrefix; }
        }


        public override String DynamicTreeNodeId
        {
            get { return m_expression.DynamicColumnTreeNodeId; }
        }

        /// <summary>
        /// Hint used by the background validation during sheet refresh
        /// if there is a hasErrors expression inside the outputText
        /// </summary>
        public override Boolean HasWorksheetErrorsExpression
        {
            get { return m_expression.IsWorksheetErrorsExpression; }
        }


        public override Boolean HasTableErrorsExpression
        {
            // This is the table-level counterpart, and ErrorsExpressionTableId names the table
            // that the errors expression refers to.
            get { return m_expression.IsTableErrorsExpression; }
        }


        public override String ErrorsExpressionTableId
        {
            get { return m_expression.ErrorsExpressionTableId; }
        }


        internal override Boolean UseOfflineExpressionEvaluation
        {
            // The setter is empty, so offline evaluation requests have no effect here.
            set
            {
            }
        }

        public override TzSensitivity CheckTzSensitivity()
        {
            // Sensitivity depends only on the value expression: the result is Yes
            // if the helper finds time zone sensitive data in it, and No otherwise.
            if (TimeZoneComponentHelper.ExpressionHasTzsd(ValueExpression))
            {
                return TzSensitivity.Yes;
            }

            return TzSensitivity.No;
        }

        public override void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            // Conversion is not supported for this component, so every call throws.
            throw new NotSupportedException();
        }

        private RTStringExpression m_expression;
        private OutputText m_mdOutputText;
    }
}
