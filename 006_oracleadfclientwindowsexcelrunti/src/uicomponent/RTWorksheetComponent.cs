/*
 * Base for components that occupy worksheet cells. It adds a component type, the two directions of
 * data transfer between sheet and model, the origin and extent cells read from the component's
 * metadata, and the owning component collection. TransferModelDataToSheetWrapEx runs the
 * subclass's write to the sheet and rethrows any failure wrapped with the component's Id.
 */
using System;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Base class of runtime components that are placed on a worksheet.
  /// </summary>
  internal abstract class RTWorksheetComponent : RTComponent, IUpdateModel
  {
    #region public
    /// <summary>
    /// Each member has an explicit number, so reordering or inserting members does not change the
    /// existing values.
    /// </summary>
    public enum SheetComponentType
    {
      CellInputText = 0,
      CellOutputText = 1,
      CellLabel = 2,
      CellList = 3,
      Button = 4,
      ReadOnlyTable = 5,
      DataEntryGrid = 6,
      ReadOnlyTreeTable = 7,
      Table = 8
    }

    abstract public SheetComponentType Type { get;}

    abstract public bool TransferSheetDataToModel(bool changesOnly);

    abstract public void TransferModelDataToSheet();
    #endregion

    #region methods
    protected RTWorksheetComponent(DIWorksheet diSheet, RTComponentCollection parent, 
        WorksheetComponentMetadata mdRow)
      : base(diSheet, mdRow)
    {
      m_parent = parent;
    }

    public ExcelRange SheetOriginCell
    {
      get
      {
        // The constructor accepts only WorksheetComponentMetadata, which is what makes this cast
        // hold.
        return ((WorksheetComponentMetadata)m_mdRow).SheetOriginCell;
      }
    }

    public ExcelRange SheetExtentCell
    {
      get
      {
        return ((WorksheetComponentMetadata)m_mdRow).SheetExtentCell;
      }
    }

    public RTComponentCollection Parent { get { return m_parent; } }

    public virtual bool HasWorksheetErrorsExpression { get { return false; } }

    public virtual bool HasTableErrorsExpression { get { return false; } }

    public virtual string ErrorsExpressionTableId { get { return null; } }
    
    public virtual void InitializeUI()
    {
    }

    #endregion

    #region internal
    internal DIWorksheet DIWorksheet
    {
      get { return m_diSheet; }
    }

    /// <summary>
    /// Wrapper around TransferModelDataToSheet, to rethrow exceptions with proper
    /// wrapping inside.
    /// </summary>
    internal void TransferModelDataToSheetWrapEx()
    {
      try
      {
        TransferModelDataToSheet();
      }
      catch (Exception ex)
      {
        // The original exception is handed to the wrapper together with Id, so callers can see
        // which component failed to write.
        throw new RTErrors.ComponentWriteDataToSheetErrorException(ex, Id);
      }
    }

    #endregion

    #region data members
    private RTComponentCollection m_parent;

    #endregion
  }
}
