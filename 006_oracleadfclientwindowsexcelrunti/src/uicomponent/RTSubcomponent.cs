/*
 * Abstract base for a component that fills one cell owned by an ISubcomponentOwner, with the cell
 * itself always taken from the owner. Subclasses supply binding, transfers in both directions,
 * model data, read-only state and time zone handling. Defaults report no dynamic column, no
 * control binding, no error expressions and no tree attribute. Every cell operation here quietly
 * does nothing when the owner has no origin cell.
 */
using System;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent;

internal abstract class RTSubcomponent : IBindable, ISubcomponentOwner, ITimeZoneSensitive
{
    #region IBindable Members

    public abstract void Bind();

    #endregion

    internal abstract bool TransferSheetDataToModel(object cellValue, bool changesOnly);
    internal abstract void TransferModelDataToSheet();
    internal abstract object ModelData { get; }

    internal abstract bool ReadOnly { get; }

    internal abstract bool UseOfflineExpressionEvaluation { set; }

    public abstract TzSensitivity CheckTzSensitivity();

    public abstract void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current);

    protected RTSubcomponent(RuntimeWorksheet runtimeWorksheet, ISubcomponentOwner owner)
    {
        RuntimeWorksheet = runtimeWorksheet;
        Owner = owner;
    }

    internal void ApplyStyleAndLocked(string styleName, bool locked)
    {
        ExcelRange or = CellOrigin;
        if (or == null)
        {
            return;
        }
        // A merged origin is styled over its whole merged area, so the visible cell looks
        // consistent.
        ExcelRange range = (or.IsInMergedArea ? or.GetMergedArea() : or);
        range.ApplyStyle(styleName);
        // Locking is applied only when the worksheet enables range locking; the style is applied
        // regardless.
        if (RuntimeWorksheet.ApplyRangeLocking)
        {
            range.Locked = locked;
        }
    }

    /// <summary>
    /// Default transfer reads the origin cell's Value2 and passes it to the abstract overload;
    /// without an origin it reports false.
    /// </summary>
    internal virtual bool TransferSheetDataToModel(bool changesOnly)
    {
        ExcelRange or = CellOrigin;
        if (or == null)
        {
            return false;
        }
        return TransferSheetDataToModel(or.Value2, changesOnly);
    }

    internal virtual void ClearData()
    {
        ExcelRange or = CellOrigin;
        if (or == null)
        {
            return;
        }
        or.Value2 = null;
    }

    internal virtual void Terminate()
    {
    }

    internal virtual RTBooleanExpression ReadOnlyExpression
    {
        get { return null; }
    }

    /// <summary>
    /// A subcomponent has no cell of its own; it uses its owner's origin, which may be null.
    /// </summary>
    public ExcelRange CellOrigin
    {
        get { return Owner.CellOrigin; }
    }

    internal RuntimeWorksheet RuntimeWorksheet { get; private set; }

    internal ISubcomponentOwner Owner { get; private set; }

    internal virtual bool IsDynamic => false;
    internal virtual string DynamicTableId => null;
    internal virtual string DynamicPrefix => null;
    internal virtual string DynamicTreeNodeId => null;

    internal virtual bool IsBoundToControl(string ctrlId)
    {
        return false;
    }

    internal virtual bool HasWorksheetErrorsExpression => false;
    internal virtual bool HasTableErrorsExpression => false;
    internal virtual string ErrorsExpressionTableId => null;
    #region Table Support

    internal virtual string TreeAttributeId => null;

    #endregion
}
