/*
 * Caches how a table column's cell expressions evaluate, so rows can be rendered without
 * re-evaluating anything that does not change from row to row. Each property works the same way.
 * On first read it asks the relevant expression whether it IsRowSpecific and, if not, stores the
 * constant result. After that it returns the stored result, or evaluates again on every call for
 * row-specific expressions. The ...Checked flags record which checks have run. Assigning
 * CellComponent clears the value, list and read-only flags so they are recomputed, while the style
 * check stays because it reads the column's own style expression.
 */
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// A class to encapsulate optimization related operations on column components
    /// </summary>
    internal sealed class ColumnOptimization
    {
        private bool m_valueChecked = false;
        private string m_value = null;

        private bool m_styleChecked = false;
        private bool m_isStyleRowSpecific = false;
        private string m_style = null;

        private bool m_readOnlyChecked = false;
        private bool m_isReadOnlyRowSpecific = false;
        private bool m_readOnly = false;

        private bool m_listChecked = false;
        private bool m_isList = false;
        private bool m_isListConstraintRowSpecific = false;

        private RTCellComponent m_rtCellComponent = null;
        private RTColumn m_rtColumn;

        /// <summary>
        /// Starts true, so a list cell or a component with no value expression counts as
        /// row-specific and Value returns null for it.
        /// </summary>
        private bool m_isValueRowSpecific = true;
        /// <summary>
        /// -1 marks the sheet column as not yet read from the column.
        /// </summary>
        private int m_sheetColumn = -1;

        public ColumnOptimization(RTColumn rtColumn)
        {
            m_rtColumn = rtColumn;
        }

        public RTCellComponent CellComponent
        {
            get
            {
                // Falls back lazily to the column's own cell component; a component assigned
                // through the setter is used instead as long as it is not null.
                if (m_rtCellComponent == null)
                {
                    m_rtCellComponent = m_rtColumn.CellComponent;
                }
                return m_rtCellComponent;
            }
            set
            {
                // The style check is deliberately not cleared, since style comes from the column
                // and not the component.
                m_rtCellComponent = value;
                m_valueChecked = false;
                m_listChecked = false;
                m_readOnlyChecked = false;
            }
        }

        public bool IsList
        {
            get
            {
                // Computed once per component; the constraint flag is set in the same pass.
                if (!m_listChecked)
                {
                    m_listChecked = true;
                    RTList rtList = CellComponent as RTList;
                    m_isList = rtList != null;

                    if (m_isList)
                    {
                        // Row-specific only when the list has a DependsOnLov and that list's owner
                        // is an RTColumn.
                        m_isListConstraintRowSpecific = rtList.DependsOnLov != null && rtList.DependsOnLov.Owner is RTColumn;
                    }
                }
                return m_isList;
            }
        }

        public bool IsListConstraintRowSpecific
        {
            get
            {
                // Reading IsList here also runs the list check if it has not run yet.
                if (!IsList)
                {
                    return false;
                }
                return m_isListConstraintRowSpecific;
            }
        }

        public bool IsStyleRowSpecific
        {
            get
            {
                if (!m_styleChecked)
                {
                    m_styleChecked = true;
                    RTStringExpression expr = m_rtColumn.CellStyleExpression;
                    m_isStyleRowSpecific = expr.IsRowSpecific();
                    // A constant style is evaluated once here and served from m_style afterwards.
                    if (!m_isStyleRowSpecific)
                    {
                        m_style = expr.Value;
                    }
                }
                return m_isStyleRowSpecific;
            }
        }

        public bool IsValueRowSpecific
        {
            get
            {
                if (!m_valueChecked)
                {
                    m_valueChecked = true;
                    m_isValueRowSpecific = true;
                    // List cells skip the value check, so their flag stays at its default of true.
                    if (!IsList)
                    {
                        RTStringExpression expr = null;
                        RTOutputText rtOutputText = CellComponent as RTOutputText;
                        if (rtOutputText != null)
                        {
                            expr = rtOutputText.ValueExpression;
                        }
                        else
                        {
                            RTInputText rtInputText = CellComponent as RTInputText;
                            if (rtInputText != null)
                            {
                                expr = rtInputText.ValueExpression;
                            }
                        }

                        // A component that is neither output nor input text has no expression, so
                        // the flag stays true.
                        if (expr != null)
                        {
                            m_isValueRowSpecific = expr.IsRowSpecific();
                            if (!m_isValueRowSpecific)
                            {
                                m_value = expr.Value;
                            }
                        }
                    }
                }
                return m_isValueRowSpecific;
            }
        }

        /// <summary>
        /// Without a component, or with one that is neither input text nor a list, the cell counts
        /// as read-only and not row-specific; otherwise both outputs come from the component's
        /// read-only expression.
        /// </summary>
        public void EvaluateReadOnly(RTCellComponent rtCellComponent, out bool readOnly, out bool rowSpecific)
        {
            rowSpecific = false;
            readOnly = true;

            if (rtCellComponent == null)
            {
                return;
            }

            RTBooleanExpression expr = null;
            RTInputText rtInputText = rtCellComponent as RTInputText;
            if (rtInputText != null)
            {
                expr = rtInputText.ReadOnlyExpression;
            }
            else
            {
                RTList rtList = rtCellComponent as RTList;
                if (rtList != null)
                {
                    expr = rtList.ReadOnlyExpression;
                }
            }

            if (expr != null)
            {
                rowSpecific = expr.IsRowSpecific();
                readOnly = expr.Value;
            }
        }

        public bool IsReadOnlyRowSpecific
        {
            get
            {
                if (!m_readOnlyChecked)
                {
                    // Both cached outputs are reset before recomputing so no result from an
                    // earlier component survives.
                    m_readOnly = false;
                    m_isReadOnlyRowSpecific = false;
                    m_readOnlyChecked = true;

                    // Only an RTDataEntryGrid two levels up can disable the column by row mode.
                    // Example: if the grid does not enable the column's RowMode, m_readOnly
                    // becomes true, the expression is never evaluated and every row is read-only
                    // with no per-row work.
                    var table = m_rtColumn.Parent.Parent as RTDataEntryGrid;
                    if (table != null)
                    {
                        m_readOnly = !table.RowModeEnabled(m_rtColumn.RowMode);
                    }
                    if(!m_readOnly)
                    {
                        EvaluateReadOnly(CellComponent, out m_readOnly, out m_isReadOnlyRowSpecific);
                    }
                }
                return m_isReadOnlyRowSpecific;
            }
        }

        public bool ReadOnly
        {
            get
            {
                // A row-specific expression is evaluated again on each read, presumably against
                // the current row, and its row-specific output is discarded.
                if (IsReadOnlyRowSpecific)
                {
                    bool readOnly, rowSpec;
                    EvaluateReadOnly(CellComponent, out readOnly, out rowSpec);
                    return readOnly;
                }
                else
                {
                    return m_readOnly;
                }
            }
        }

        public RTColumn Column
        {
            get { return m_rtColumn; }
        }

        public int SheetColumn
        {
            get
            {
                if (m_sheetColumn == -1)
                {
                    // Read once from the column; a column whose origin is -1 would be looked up
                    // again on every read.
                    m_sheetColumn = m_rtColumn.SheetOriginColumn;
                }
                return m_sheetColumn;
            }
        }

        public string Style
        {
            get
            {
                if (IsStyleRowSpecific)
                {
                    RTStringExpression expr = m_rtColumn.CellStyleExpression;
                    return expr.Value;
                }
                else
                {
                    return m_style;
                }
            }
        }

        public string Value
        {
            get
            {
                // Null whenever the value is row-specific, including list cells and components
                // without a value expression, so callers must evaluate those per row.
                return IsValueRowSpecific ? null : m_value;
            }
        }

        public bool UseOfflineExpressionEvaluation
        {
            set
            {
                // The style expression is always switched; the update and insert components only
                // when present, and a component that serves both modes is set only once.
                m_rtColumn.CellStyleExpression.UseOfflineEvaluation = value;
                if (m_rtColumn.UpdateComponent != null)
                {
                    m_rtColumn.UpdateComponent.UseOfflineExpressionEvaluation = value;
                }

                if (m_rtColumn.InsertComponent != null && m_rtColumn.InsertComponent != m_rtColumn.UpdateComponent)
                {
                    m_rtColumn.InsertComponent.UseOfflineExpressionEvaluation = value;
                }
            }
        }

        public bool IsLockedRowSpecific
        {
            get
            {
                // AlwaysUnlocked columns are never locked and never row-specific for locking;
                // otherwise locking follows the read-only result.
                return !m_rtColumn.AlwaysUnlocked && IsReadOnlyRowSpecific;
            }
        }

        public bool Locked
        {
            get
            {
                return !m_rtColumn.AlwaysUnlocked && ReadOnly;
            }
        }
    }
}
