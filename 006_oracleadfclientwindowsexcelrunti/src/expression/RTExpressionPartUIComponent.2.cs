using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.worksheet;
using System;
using System.Linq;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    /// <summary>
    /// Represents an expression part which is of type UIComponent.
    /// </summary>
    internal sealed class RTExpressionPartUIComponent : RTExpressionPart
    {
        /// <summary>
        /// provides a instance of expresion part which is held 
        /// by this base UI Component
        /// as passed in copy
        /// </summary>
        /// <param name="copy"></param>
        public RTExpressionPartUIComponent (ExpressionPart copy) :
            base (copy)
        {
        }
        /// <summary>
        /// finds the table columns in the list of tableColumns 
        /// held by the RTBaseTable.
        /// </summary>
        /// <param name="baseTable"></param>
        /// <param name="columnId"></param>
        /// <returns></returns>
        private static RTColumn FindTableColumn (RTBaseTable baseTable, string columnId)
        {
            foreach (RTColumn  column in baseTable.ColumnCollection.Columns) 
            {
                if (column.Id.Equals (columnId))
                {
                    return column;
                }
            }
            return null;
        }

        /// <summary>
        /// checks if this RTExpression is the owner of this expression part.
        /// If it implements RTColumn and if it is, it returns as the 
        /// instance of RTColumn.
        /// </summary>
        /// <returns></returns>
        private RTColumn GetThisRTColumn()
        {
            if (this.Type != ExpressionPart.PartType.UIComponent)
            {
                return null;
            }
            RTExpression rtExpression = Parent as RTExpression;
            if (rtExpression.Owner == null)
            {
                return null;
            }
            if (rtExpression.Owner is RTColumn)
            {
                return rtExpression.Owner as RTColumn;
            }
            if (rtExpression.Owner is RTSubcomponent)
            {
                RTSubcomponent sub = rtExpression.Owner as RTSubcomponent;
                if (sub.Owner != null && sub.Owner is RTColumn)
                {
                    return sub.Owner as RTColumn;
                }
            }
            return null;
        }
        /// <summary>
        /// returns an instance of RTBaseTable from this RTColumn...
        /// 
        /// </summary>
        /// <returns></returns>
        private RTBaseTable GetBaseTableFromThisRTColumn()
        {
            RTColumn thisColumn = GetThisRTColumn();
            if (thisColumn == null)
            {
                return null;
            }
            return thisColumn.BaseTable;
        }
        /// <summary>
        /// returns an instance of RTComponent
        /// </summary>
        /// <returns></returns>
        private RTComponent GetRTComponent()
        {
            RTComponent component = null;
            RTExpression rtExpression = Parent as RTExpression;
            if (this.Type == ExpressionPart.PartType.RuntimeComponent)
            {
                component = rtExpression.RuntimeWorksheet.ComponentManager.FindRTComponent(Particles[0]);
            }
            else
            {
                if (rtExpression.Owner == null || !(rtExpression.Owner is RTComponent))
                {
                    return null;
                }
                component = rtExpression.Owner as RTComponent;
            }
            return component;
        }

        /// <summary>
        /// provides an evaluated expression for the column readonly 
        /// this is returning the value as a object.
        /// </summary>
        /// <param name="retVal"></param>
        /// <returns></returns>
        private bool EvaluateTableColumnReadOnly(out object retVal)
        {
            retVal = null;
            RTExpression rtExpression = Parent as RTExpression;
            RTColumn  column = null;
            if (this.Type == ExpressionPart.PartType.UIComponent && base.Particles.Length == 1)
            {
                if (rtExpression.Owner == null || !(rtExpression.Owner is RTColumn))
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableColumnExpressionPart, Value);
                    return false;
                }
                column = rtExpression.Owner as RTColumn;
                if (!(column.BaseTable is RTTable))
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableColumnExpressionPart, Value);
                    return false;
                }
                retVal = column.IsCurrentRowReadOnly;
                return true;
            }

            RTComponent component = GetRTComponent ();
            if (component == null || !(component is RTTable))
            {
                return false;
            }
            column = FindTableColumn(component as RTTable, Particles[1]);
            if (column == null)
            {
                return false;
            }
            retVal = column.IsCurrentRowReadOnly;
            return true;
        }
        /// <summary>
        /// provides an evaluated expression for the tables current row mode.
        /// this is returning the value as a object.
        /// </summary>
        /// <param name="retVal">        
        /// In case of success this argument will be set to confirm match
        /// In case of failure this argument will be set to the error 
        /// string that explains what step in expression parsing failed
        /// </param>
        /// <returns></returns>
        private bool EvaluateTableCurrentRowMode(out object retVal)
        {
            retVal = null;

            // Try component explicitly referenced in expression, eg @{unbound1.currentRowMode}
            RTComponent component = GetRTComponent ();
            if (component == null)
            {
                // If no component explicit referenced, check for the expression being just a long-form conditional expression in which case
                // the IBC property (@{<columnId>.currentRowMode}) will be @{currentRowMode} exclusively.  So we fall back to looking for a base
                // table (the grandparent from this InnerRTExpression) and whereas such a grandparent cannot exist for IBC, it will for:
                //
                // unbound1.currentRowIndex     <-- UIComponent
                //  - currentRowIndex           <-- InnerExpression
                //      - currentRowIndex       <-- ExpressionPart
                //
                // Note the "BaseTable" (RTTable) is note explicitly referenced in the expression.  Using "@{BOB}" where BOB is a table defined
                // as binding container, this check will fail.
                component = GetBaseTableFromThisRTColumn();
                if (component == null)
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableColumnExpressionPart, Value);
                    return false;
                }
            }
            if (!(component is RTTable))
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableColumnExpressionPart, Value);
                return false;
            }
            RTBaseTable.RowMode mode = (component as RTTable).ColumnCollection.RowMode;
            if (mode == RTBaseTable.RowMode.InsertOnly)
            {
                retVal = "insert";
            }
            else if (mode == RTBaseTable.RowMode.Unknown)
            {
                retVal = "unknown";
            }
            else
            {
                retVal = "update";
            }
            return true;
        }
        /// <summary>
        /// provides an evaluated expression for the base table current row index.
        /// this is returning the value as a object.
        /// </summary>
        /// <param name="retVal">        
        /// In case of success this argument will be set to confirm match
        /// In case of failure this argument will be set to the error 
        /// string that explains what step in expression parsing failed
        /// </param>
        /// <returns></returns>
        private bool EvaluateBaseTableCurrentRowIndex(out object retVal)
        {
            retVal = null;
            RTComponent component = GetRTComponent ();
            if (component == null)
            {
                component = GetBaseTableFromThisRTColumn();
                if (component == null)
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                    return false;
                }
            }
            else if (!(component is RTBaseTable))
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                return false;
            }
            retVal = (component as RTBaseTable).RowOffset;
            return true;
        }
        /// <summary>
        /// provides an evaluated expression for the base table row count.
        /// this is returning the value as a object.
        /// </summary>
        /// <param name="retVal">        
        /// In case of success this argument will be set to confirm match
        /// In case of failure this argument will be set to the error 
        /// string that explains what step in expression parsing failed
        /// </param>
        /// <returns></returns>
        private bool EvaluateBaseTableRowCount(out object retVal)
        {
            retVal = null;
            RTComponent component = GetRTComponent ();
            if (component == null)
            {
                component = GetBaseTableFromThisRTColumn();
                if (component == null)
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                    return false;
                }
            }
            else if (!(component is RTBaseTable))
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                return false;
            }
            retVal = (component as RTBaseTable).RowCount;
            return true;
        }
        /// <summary>
        /// provides an evaluated expression for the base table load error.
        /// this is returning the value as a object.
        /// </summary>
        /// <param name="retVal">        
        /// In case of success this argument will be set to confirm match
        /// In case of failure this argument will be set to the error 
        /// string that explains what step in expression parsing failed
        /// </param>
        /// <returns></returns>
        private bool EvaluateBaseTableErrors(out object retVal)
        {
            retVal = null;
            RTComponent component = GetRTComponent ();
            if (component == null)
            {
                component = GetBaseTableFromThisRTColumn();
                if (component == null)
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                    return false;
                }
            }
            RTBaseTable baseTable = component as RTBaseTable;
            if (baseTable == null)
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableComponentExpressionPart, Value);
                return false;
            }
            retVal = baseTable.TableErrorLabel;
            return true;
        }
        /// <summary>
        /// provides an evaluated expression for the read only state of the
        /// referenced component.
        /// this is returning the value as a object.
        /// </summary>
        /// <param name="retVal">       
        /// The read only state of the component
        /// </param>
        /// <returns></returns>
        private bool EvaluateReadOnly(out object retVal)
        {
            retVal = null;
            RTComponent rtComponent = GetRTComponent();
            if (rtComponent == null)
            {
                return false;
            }
            RTCellInputText cellInputText = rtComponent as RTCellInputText;
            if (cellInputText != null)
            {
                retVal = cellInputText.ReadOnly;
                return true;
            }
            RTCellInputDate cellInputDate = rtComponent as RTCellInputDate;
            if (cellInputDate != null)
            {
                retVal = cellInputDate.ReadOnly;
                return true;
            }
            RTTable rtTable = rtComponent as RTTable;
            if (rtTable != null)
            {
                retVal = rtTable.ReadOnly;
                return true;
            }
            RTCellList cellList = rtComponent as RTCellList;
            if (cellList != null)
            {
                retVal = cellList.ReadOnly;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Evaluates this expression part according to its syntax.
        /// </summary>
        /// <param name="retVal"></param>
        /// <returns></returns>
        public override bool EvaluateValue(out object retVal)
        {
            retVal = null;
            if (this.Type != ExpressionPart.PartType.RuntimeComponent && this.Type != ExpressionPart.PartType.UIComponent)
            {
                return false;
            }
            switch (this.Syntax)
            {
                case SyntaxType.TableCurrentRowMode:
                    return EvaluateTableCurrentRowMode(out retVal);
                case SyntaxType.TableColumnReadOnly:
                    return EvaluateTableColumnReadOnly(out retVal);
                case SyntaxType.BaseTableCurrentRowIndex:
                    return EvaluateBaseTableCurrentRowIndex(out retVal);
                case SyntaxType.BaseTableRowCount:
                    return EvaluateBaseTableRowCount(out retVal);
                case SyntaxType.BaseTableErrors:
                    return EvaluateBaseTableErrors(out retVal);
                case SyntaxType.ReadOnly:
                    return EvaluateReadOnly(out retVal);
                default:
                    return false;
            }
        }
    }
}
