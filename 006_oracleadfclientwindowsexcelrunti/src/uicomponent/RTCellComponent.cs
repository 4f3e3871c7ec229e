/*
 * Base for components that live inside another cell component and read from and write to one cell.
 * The cell is never stored: CellOrigin asks the owner each time, and every cell operation returns
 * early when the owner reports no cell. Reading from the sheet goes through
 * TransferSheetDataToModel(bool). It takes the cell's Value2 and passes it, with the changesOnly
 * flag, to the subclass overload. Subclasses also supply binding, the model value, the read-only
 * state and time-zone handling.
 */
using System;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal abstract class RTCellComponent : IBindable, IUpdateModel, ICellComponent, ITimeZoneSensitive
  {
    #region public
    public abstract void Bind();

    public abstract bool TransferSheetDataToModel(object cellValue, bool changesOnly);

    public abstract void TransferModelDataToSheet();

    abstract internal object ModelData { get; }

    public abstract bool ReadOnly { get; }

    abstract internal bool UseOfflineExpressionEvaluation { set; }

    #endregion

    #region protected
    protected RTCellComponent(DIWorksheet diSheet, ICellComponent owner)
    {
      m_diSheet = diSheet;
      m_owner = owner;
    }

    public void ApplyStyleAndLocked(string styleName, bool locked)
    {
      var cell = this.CellOrigin;
      if (cell == null) return; // coming from a dynamic table or tree that's out of scope.
      // When the origin cell is merged, the style goes on the whole merged area.
      ExcelRange targetCell = cell.IsInMergedArea ? cell.GetMergedArea() : cell;
      targetCell.ApplyStyle(styleName);
      // The locked argument is applied only when the sheet applies range locking; otherwise it is
      // ignored.
      if (m_diSheet.ApplyRangeLocking)
      {
        targetCell.Locked = locked;
      }
    }
    #endregion

    #region internal
    /// <summary>
    /// This method pulls the cell value off the cell for the component
    /// and sends this value - along with changesOnly flag - to the
    /// overload taking the cell value, defined in the derived classes.
    /// </summary>
    public virtual bool TransferSheetDataToModel(bool changesOnly) 
    {
      ExcelRange cell = this.CellOrigin;
      // With no cell, nothing is transferred and the method returns false.
      if (cell == null) return false; // coming from a dynamic table or tree that's out of scope.
      return TransferSheetDataToModel(cell.Value2, changesOnly);
    }

    /// <summary>
    /// Sets the cell value to null.
    /// </summary>
    public virtual void ClearData()
    {
      ExcelRange cell = this.CellOrigin;
      if (cell == null) return; // coming from a dynamic table or tree that's out of scope.
      cell.Value2 = null;
    }

    public virtual void Terminate()
    {
    }

    public ExcelRange CellOrigin
    {
      get { return m_owner.CellOrigin; }
    }

    /// <summary>
    /// Owners are asked whether a sub-component may run its action on a target cell. By default any
    /// target is allowed, whereas RTCellLabel refuses them all.
    /// </summary>
    public virtual bool CanInvokeAction(RTCellComponent subComponent, ExcelRange target)
    {
      return true;
    }

    public ICellComponent Owner { get { return m_owner; } }

    public virtual bool IsDynamic { get { return false; } }

    public virtual string DynamicTableId { get { return null; } }

    public virtual string DynamicPrefix { get { return null; } }

    public virtual string DynamicTreeNodeId { get { return null; } }

    public virtual bool IsBoundToControl(string ctrlId) { return false; }

    public virtual bool HasWorksheetErrorsExpression { get { return false; } }

    public virtual bool HasTableErrorsExpression { get { return false; } }

    public virtual string ErrorsExpressionTableId { get { return null; } }

    #endregion

    public abstract TzSensitivity CheckTzSensitivity();

    public abstract void ConvertTimeZoneSensitiveData
      (TimeZoneInfo previous, TimeZoneInfo current);

    #region data members

    /// <summary>
    /// The worksheet that holds the component
    /// </summary>
    internal DIWorksheet m_diSheet;
    /// <summary>
    /// The immediate owner of the component
    /// </summary>
    internal ICellComponent m_owner;

    #endregion
  }
}
