/*
 * Evaluates the dot-prefixed UI component functions of an expression: row mode, current row index,
 * row count, errors and read-only state of a table or input component. EvaluateValue accepts only
 * component-reference or cold-function-call parts and dispatches on Syntax to one Evaluate method.
 * Each method finds its target in one of three ways: by looking up Particles[0] on the parent
 * expression's worksheet, from the parent expression's Owner, or, for cold calls, by climbing from
 * the owning column to its table. Each method returns true with the value in retVal, or false with
 * retVal either null or a formatted warning that names the part's Value.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    /// <summary>
    /// RT representation of the static ui component expression part
    /// </summary>
    internal sealed class RTExpressionPartUIComponent : RTExpressionPart
    {

        /// <summary>
        /// Constructor when construction from a cached expression part
        /// </summary>
        public RTExpressionPartUIComponent(ExpressionPart copy) : 
                base(copy)
        {
        }

        /// <summary>
        /// Find the table column with the matching id
        /// </summary>
        private static RTColumn FindTableColumn(RTTableComponent table, string columnId)
        {
            // Linear scan using ordinal, case-sensitive string Equals; the first match wins, so a
            // duplicate id resolves to the earliest column in the collection.
            foreach (RTColumn column in table.ColumnCollection.Columns)
            {
                if (column.Id.Equals(columnId))
                    return column;
            }
            return null;
        }

        /// <summary>
        /// Get this RTColumn
        /// </summary>
        private RTColumn GetThisRTColumn()
        {
            // Only cold function calls resolve through an owning column; a component reference
            // names its target explicitly and gets null here.
            if (Type != ExpressionPart.PartType.ThisComponent)
                return null;
            RTExpression rtParent = Parent as RTExpression;
            if (rtParent.Owner == null)    // only supported at runtime
                return null;
            // Two owner chains are accepted: the expression is owned directly by a column, or it
            // is owned by a cell component whose own Owner is a column; any other owner yields
            // null.
            if (rtParent.Owner is RTColumn)
                return rtParent.Owner as RTColumn;
            if (!(rtParent.Owner is RTCellComponent))
                return (null);
            RTCellComponent cellOwner = rtParent.Owner as RTCellComponent;
            if (cellOwner.Owner == null || !(cellOwner.Owner is RTColumn))
                return null;
            return (cellOwner.Owner as RTColumn);
        }

        /// <summary>
        /// Get this RTTable
        /// </summary>
        private RTTableComponent GetRTTableFromThisRTColumn()
        {
            RTColumn column = GetThisRTColumn();
            // A column's Parent.Parent is its table component, so an expression inside a column
            // resolves to that column's table; a null column short-circuits to null.
            return (column == null ? null : column.Parent.Parent);
        }

        /// <summary>
        /// Get the RTComponent for the expression in which this expression part is found.
        /// </summary>
        private RTComponent GetRTComponent()
        {
            RTComponent comp = null;
            RTExpression rtParent = Parent as RTExpression;
            // A component reference carries the component id in Particles[0] and is looked up on
            // the expression's worksheet; every other part type uses the expression's owner
            // instead.
            if (Type == ExpressionPart.PartType.Component)
            {
                comp = rtParent.DIWorksheet.FindRTComponent(Particles[0]);
            }
            else
            {
                if (rtParent.Owner == null || !(rtParent.Owner is RTComponent))   // only supported at runtime
                    return null;
                comp = rtParent.Owner as RTComponent;
            }
            return comp;
        }

        /// <summary>
        /// Evaluate if the DEG Column ReadOnly 
        /// </summary>
        private bool EvaluateDEGColumnReadOnly(out object retVal)
        {
            retVal = null;

            RTExpression rtParent = Parent as RTExpression;
            RTColumn column = null;
            // Single-particle cold-call form: the expression must be owned by a column of a data
            // entry grid, and the answer is that column's current-row read-only flag; any other
            // owner gives a warning text.
            if (Type == ExpressionPart.PartType.ThisComponent && Particles.Length == 1)
            {
                if (rtParent.Owner == null || !(rtParent.Owner is RTColumn))
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableColumnExpressionPart, Value);
                    return false; // only supported at runtime
                }
                column = rtParent.Owner as RTColumn;
                if (!(column.Parent.Parent is RTDataEntryGrid))
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableColumnExpressionPart, Value);
                    return false; // Must be in a DataEntryGrid
                }
                retVal = column.IsCurrentRowReadOnly;
                return true;
            }

            // Two-particle form: Particles[1] names a column inside the grid found by
            // GetRTComponent. Failures in this branch return false with retVal left null, unlike
            // the single-particle branch, which returns a warning message.
            RTComponent comp = GetRTComponent();
            if (comp == null || !(comp is RTDataEntryGrid))
                return false;
            RTDataEntryGrid table = comp as RTDataEntryGrid;
            column = FindTableColumn(table, Particles[1]);
            if (column == null)
                return false;
            retVal = column.IsCurrentRowReadOnly;
            return true;
        }

        /// <summary>
        /// Evaluate if the DEG Current Row mode
        /// </summary>
        private bool EvaluateDEGCurrentRowMode(out object retVal)
        {
            retVal = null;
            // Falls back to the table of this expression's column when no component is found
            // directly; if both lookups fail, or the target is not a data entry grid, retVal holds
            // a warning text.
            RTComponent comp = GetRTComponent();
            if (comp == null)
            {
                comp = GetRTTableFromThisRTColumn();
                if (comp == null)
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableColumnExpressionPart, Value);
                    return false;
                }
            }

            if (!(comp is RTDataEntryGrid))
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableColumnExpressionPart, Value);
                return false;
            }
            RTDataEntryGrid table = comp as RTDataEntryGrid;
            // InsertOnly maps to "insert" and Unknown maps to "unknown"; every other row mode maps
            // to "update".
            RTTableComponent.RowMode mode = table.ColumnCollection.RowMode;
            if (mode == RTTableComponent.RowMode.InsertOnly)
                retVal = "insert";
            else if (mode == RTTableComponent.RowMode.Unknown)
                retVal = "unknown";
            else
                retVal = "update";
            return true;
        }

        /// <summary>
        /// Evaluate the Table Current Row index
        /// </summary>
        private bool EvaluateTableCurrentRowIndex(out object retVal)
        {
            retVal = null;
            // The type check below applies only to a directly found component; a table reached
            // through the column fallback is already an RTTableComponent.
            RTComponent comp = GetRTComponent();
            if (comp == null)
            {
                comp = GetRTTableFromThisRTColumn();
                if (comp == null)
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                    return false;
                }
            }
            else if (!(comp is RTTableComponent))
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                return false;
            }
            RTTableComponent table = comp as RTTableComponent;
            // The table's RowOffset is returned as the current row index, boxed as object.
            retVal = table.RowOffset;
            return true;
        }

        /// <summary>
        /// Evaluate the Table Row count
        /// </summary>
        private bool EvaluateTableRowCount(out object retVal)
        {
            retVal = null;
            // Same lookup and warnings as EvaluateTableCurrentRowIndex, but the result is the
            // table's RowCount.
            RTComponent comp = GetRTComponent();
            if (comp == null)
            {
                comp = GetRTTableFromThisRTColumn();
                if (comp == null)
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                    return false;
                }
            }
            else if (!(comp is RTTableComponent))
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                return false;
            }
            RTTableComponent table = comp as RTTableComponent;
            retVal = table.RowCount;
            return true;
        }

        /// <summary>
        /// Evaluate the Table errors
        /// </summary>
        private bool EvaluateTableErrors(out object retVal)
        {
            retVal = null;
            RTComponent comp = this.GetRTComponent();
            if (comp == null)
            {
                comp = this.GetRTTableFromThisRTColumn();
                if (comp == null)
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                    return false;
                }
            }
            // Here a single as-cast is done after the fallback, so a non-table component gives the
            // warning either way.
            RTTableComponent table = comp as RTTableComponent;
            if (table == null)
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                return false;
            }
            retVal = table.TableErrorLabel;
            return true;
        }

        /// <summary>
        /// Read-only state for a cell input text, a data entry grid or a cell list, tried in that
        /// order; any other component type, or no component at all, returns false with retVal null
        /// and no warning.
        /// </summary>
        private bool EvaluateReadOnly(out object retVal)
        {
            retVal = null;
            RTComponent comp = GetRTComponent();
            if (comp == null)
            {
                return false;
            }

            RTCellInputText rtCellInputText = comp as RTCellInputText;
            if (rtCellInputText != null)
            {
                retVal = rtCellInputText.ReadOnly;
                return true;
            }

            RTDataEntryGrid rtDataEntryGrid = comp as RTDataEntryGrid;
            if (rtDataEntryGrid != null)
            {
                retVal = rtDataEntryGrid.ReadOnly;
                return true;
            }

            RTCellList rtCellList = comp as RTCellList;
            if (rtCellList != null)
            {
                retVal = rtCellList.ReadOnly;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Evaluate the a ui component function call that starts with ".", eg. ".tableCurrentRowIndex(Table1)".
        /// </summary>
        public override bool EvaluateValue(out object retVal)
        {
            retVal = null;
            // Parts of any other type are rejected before Syntax is consulted, and an unrecognized
            // Syntax also returns false with retVal null.
            if (Type != ExpressionPart.PartType.Component && Type != ExpressionPart.PartType.ThisComponent)
                return false;
            switch (Syntax)
            {
                case ExpressionPart.SyntaxType.ComponentDegCurrentRowMode:
                    return EvaluateDEGCurrentRowMode(out retVal);
                case ExpressionPart.SyntaxType.ComponentDegColumnReadOnly:
                    return EvaluateDEGColumnReadOnly(out retVal);
                case ExpressionPart.SyntaxType.ComponentTableCurrentRowIndex:
                    return EvaluateTableCurrentRowIndex(out retVal);
                case ExpressionPart.SyntaxType.ComponentTableRowCount:
                    return EvaluateTableRowCount(out retVal);
                case ExpressionPart.SyntaxType.ComponentTableErrors:
                    return EvaluateTableErrors(out retVal);
                case ExpressionPart.SyntaxType.ComponentReadOnly:
                    return EvaluateReadOnly(out retVal);
                default:
                    return false;
            }
        }
    }
}
