/*
 * Presents a string expression's value as a read-only cell that can still run double-click
 * actions. Bind binds the expression before the base class. TransferModelDataToSheet writes the
 * evaluated value into the owner's origin cell, while both sheet-to-model transfers return false.
 * Dynamic-column data, error-expression flags and the tree attribute id are read from that one
 * expression, which also decides time zone sensitivity.
 */
using System;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent;

internal sealed class RTOutputText : RTActionableSubcomponent
{
    public RTOutputText(RuntimeWorksheet runtimeWorksheet, ISubcomponentOwner owner, OutputText mdOutputText) : base(runtimeWorksheet, owner)
    {
        m_expression = new(runtimeWorksheet, this, mdOutputText.Value)
        {
            PropertyName = "Value"
        };
        // Double-click actions from the definition are handed to the actionable base class, which
        // binds them in base.Bind.
        InitializeActions(mdOutputText.DoubleClickActionSet);
    }

    public override void Bind()
    {
        // The expression is bound before the base class so it is ready before the actions are
        // bound.
        m_expression.Bind();
        base.Bind();
    }

    internal override bool TransferSheetDataToModel(object cellValue, bool changesOnly)
    {
        return false;
    }

    internal override bool TransferSheetDataToModel(bool changesOnly)
    {
        return false;
    }

    internal RTStringExpression ValueExpression
    {
        get { return m_expression; }
    }

    /// <summary>
    /// Unlike the model-driven column, this returns the evaluated expression value, not the
    /// expression text.
    /// </summary>
    internal override object ModelData => m_expression.Value;

    internal override void TransferModelDataToSheet()
    {
        ExcelRange or = CellOrigin;
        if (or == null)
        {
            return;
        }
        or.Value2 = ModelData;
    }

    internal override bool ReadOnly
    {
        get { return true; }
    }

    internal override bool IsBoundToControl(string ctrlId)
    {
        return m_expression.IsBoundToControl(ctrlId);
    }

    internal override void Terminate()
    {
        base.Terminate();
    }

    /// <summary>
    /// Reads back what the cell currently holds rather than the expression. It returns an empty
    /// string when there is no origin cell or the cell is empty; for example, a cell holding 42
    /// gives "42".
    /// </summary>
    public string Value
    {
        get
        {
            ExcelRange or = CellOrigin;
            if (or == null)
            {
                return string.Empty;
            }
            object value = or.Value2;
            if (value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }
    }

    internal override bool IsDynamic => m_expression.IsDynamicColumnExpression;
    internal override string DynamicTableId => m_expression.DynamicColumnTableId;
    internal override string DynamicPrefix => m_expression.DynamicColumnPrefix;
    internal override string DynamicTreeNodeId => m_expression.DynamicColumnTreeNodeId;

    internal override bool HasWorksheetErrorsExpression => m_expression.IsWorksheetErrorsExpression;
    internal override bool HasTableErrorsExpression => m_expression.IsTableErrorsExpression;
    internal override string ErrorsExpressionTableId => m_expression.ErrorsExpressionTableId;

    internal override bool UseOfflineExpressionEvaluation { set { } }

    internal override string TreeAttributeId => m_expression.TableAttributeId;

    /// <summary>
    /// The cell is time zone enabled only when TimeZoneComponentHelper.ExpressionHasTzsd reports
    /// true for the value expression.
    /// </summary>
    public override TzSensitivity CheckTzSensitivity()
    {
        if (TimeZoneComponentHelper.ExpressionHasTzsd(ValueExpression))
        {
            return TzSensitivity.TimeZoneEnabled;
        }
        else
        {
            return TzSensitivity.TimeZoneDisabled;
        }
    }

    /// <summary>
    /// Conversion is not available for this component and always throws.
    /// </summary>
    public override void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
    {
        throw new NotImplementedException();
    }

    private readonly RTStringExpression m_expression;
}
