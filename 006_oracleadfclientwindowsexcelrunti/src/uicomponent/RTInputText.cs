/*
 * Runtime logic for a text input bound to a model value, placed either in a single input cell or
 * in a table column. The constructor builds a value expression and a read-only expression, tags
 * both with the owning component id, column name and property name, then sets up double-click
 * actions. Sheet-to-model transfer converts the cell value to a canonical string for the value's
 * data type, and model-to-sheet transfer writes the model value into the origin cell.
 */
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTInputText : RTClickableComponent
    {
        private RTStringExpression m_valueExpression = null;
        private RTBooleanExpression m_readOnlyExpr = null;
        private InputText m_mdInputText;

        public RTInputText(DIWorksheet diSheet, ICellComponent owner,
                           IUpdateModel parent,
                           InputText mdInputText) : base(diSheet, owner, parent)
        {
            m_mdInputText = mdInputText;

            m_valueExpression = new RTStringExpression(
                    diSheet, this,
                    mdInputText.Value);
            // For a column owner, the component id is the id of the column's grandparent and the
            // column id becomes the column name; any other owner must be an RTCellInputText, or
            // the cast throws.
            if (owner is RTColumn)
            {
                m_valueExpression.ComponentId = ((RTColumn)owner).Parent.Parent.Id;
                m_valueExpression.ColumnName = ((RTColumn)owner).Id;
            }
            else
            {
                m_valueExpression.ComponentId = ((RTCellInputText)owner).Id;
            }
            m_valueExpression.PropertyName = "Value";

            m_readOnlyExpr = new RTBooleanExpression(
                    diSheet,
                    this,
                    mdInputText.ReadOnly, /* mutable */ false);
            if (owner is RTColumn)
            {
                m_readOnlyExpr.ComponentId = ((RTColumn)owner).Parent.Parent.Id;
                m_readOnlyExpr.ColumnName = ((RTColumn)owner).Id;
            }
            else
            {
                m_readOnlyExpr.ComponentId = ((RTCellInputText)owner).Id;
            }
            m_readOnlyExpr.PropertyName = "ReadOnly";

            InitializeActions(mdInputText.DoubleClickActionSet);
        }

        /// <summary>
        /// Both expressions are bound before the base class binding runs.
        /// </summary>
        public override void Bind()
        {
            m_valueExpression.Bind();
            m_readOnlyExpr.Bind();
            base.Bind();
        }

        /// <summary>
        /// Returns false without writing when the value expression is read-only or the read-only
        /// expression is the literal true; a non-literal read-only expression does not block the
        /// gather. Otherwise it returns whatever SetValue reports, with changesOnly passed through.
        /// </summary>
        public override bool TransferSheetDataToModel(object cellValue,
                                                      bool changesOnly)
        {
            if (m_valueExpression.ReadOnly)
                return false;

            // if readOnly expression is a literal value of true, we should not perform a gather.
            if (m_readOnlyExpr.IsLiteralExpression && m_readOnlyExpr.Value)
                return false;

            string normalizedValue = CellValueHelper.GetCanonicalStringFromCellValue(cellValue,
                m_valueExpression.DataType);

            return m_valueExpression.SetValue(normalizedValue, changesOnly);
        }

        internal RTStringExpression ValueExpression
        {
            get { return m_valueExpression; }
        }

        internal override object ModelData
        {
            get { return m_valueExpression.Value; }
        }

        public override void TransferModelDataToSheet()
        {
            ExcelRange excelCell = CellOrigin;
            // Nothing is written when there is no origin cell.
            if (excelCell == null)
                return;

            excelCell.Value2 = this.ModelData;
        }

        public override bool IsBoundToControl(string ctrlId)
        {
            return m_valueExpression.IsBoundToControl(ctrlId);
        }

        public override void Terminate()
        {
            base.Terminate();
        }

        /// <summary>
        /// Read-only when either the value expression cannot be written or the read-only expression
        /// evaluates to true.
        /// </summary>
        public override bool ReadOnly
        {
            get { return (m_valueExpression.ReadOnly || m_readOnlyExpr.Value); }
        }

        /// <summary>
        /// Returns the value in the cell associated with this UI component
        /// </summary>
        public string Value
        {
            get
            {
                ExcelRange excelCell = CellOrigin;
                // A missing origin cell or an empty cell yields an empty string.
                if (excelCell == (ExcelRange)null) return string.Empty;
                object data = excelCell.Value2;
                if (data == null)
                    return string.Empty;

                //The result of CanonicalDataHelper.GetCanonicalStringFromCellValue() is typically
                //in the normalized format. In this case, we need to honor the original value string.
                return data.ToString();
            }
        }


        /// <summary>
        /// for dynamic column, all these methods need to be used in UR code as the extension to WSD.
        /// </summary>
        public override bool IsDynamic
        {
            // All dynamic column details come from the value expression.
            get { return m_valueExpression.IsDynamicColumnExpression; }
        }

        public override string DynamicTableId
        {
            get { return m_valueExpression.DynamicColumnTableId; }
        }

        public override string DynamicPrefix
        {
            get { return m_valueExpression.DynamicColumnPrefix; }
        }

        public override string DynamicTreeNodeId
        {
            get { return m_valueExpression.DynamicColumnTreeNodeId; }
        }

        internal RTBooleanExpression ReadOnlyExpression
        {
            get { return m_readOnlyExpr; }
        }

        internal override bool UseOfflineExpressionEvaluation
        {
            // Only the read-only expression switches to offline evaluation; the value expression
            // is left as it is.
            set { m_readOnlyExpr.UseOfflineEvaluation = value; }
        }

        public override TzSensitivity CheckTzSensitivity()
        {
            // Time zone sensitivity depends only on the value expression.
            if (TimeZoneComponentHelper.ExpressionHasTzsd(ValueExpression))
                return TzSensitivity.Yes;
            return TzSensitivity.No;
        }

        public override void ConvertTimeZoneSensitiveData(System.TimeZoneInfo previous, System.TimeZoneInfo current)
        {
            // The owning cell component converts the cell at this input's CellOrigin.
            throw new System.NotSupportedException();
        }
    }
}
