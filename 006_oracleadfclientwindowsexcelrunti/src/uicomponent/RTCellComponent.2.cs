/*
 * Base class for runtime components anchored to a worksheet cell. It keeps a cell definition
 * cache, and the component counts as deleted once that cache has no sheet origin cell. Subclasses
 * move data between the sheet and the model in both directions. The wrapper turns any failure
 * while writing to the sheet into a component write error that carries the component Id. Tooltip
 * styling is applied only when a tooltip expression exists and the origin cell is still present.
 * The error-expression properties report none unless a subclass overrides them.
 */
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.excel.om.api;
using System;


namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal abstract class RTCellComponent : RTComponent
  {
    #region fields
    /// <summary>
    /// The component def cache.
    /// </summary>
    protected CellComponentDefCache m_cellComponentDefCache;
    #endregion fields
    #region constructors

    protected RTCellComponent(RuntimeWorksheet runtimeWorksheet, CellComponentDefCache cellDefCache)
      : base(runtimeWorksheet)
    {
      m_cellComponentDefCache = cellDefCache;
    }
    #endregion

    #region accessors

    /// <summary>
    /// Deletion is read from the origin cell being null. No separate flag is kept, so it follows
    /// the cache's state.
    /// </summary>
    internal bool IsDeleted
    {
      get
      {
        return m_cellComponentDefCache.SheetOriginCell == null;
      }
    }

    public RTTooltip Tooltip { get; protected set; }

    public virtual Boolean HasWorksheetErrorsExpression
    {
      get
      {
        return false;
      }
    }

    public virtual Boolean HasTableErrorsExpression
    {
      get
      {
        return false;
      }
    }

    public virtual String ErrorsExpressionTableId
    {
      get
      {
        return null;
      }
    }
    #endregion

    #region methods
    public virtual void InitializeUI()
    {
    }
    internal abstract Boolean TransferSheetDataToModel(Boolean changesOnly);

    internal abstract void TransferModelDataToSheet();

    internal void TransferModelDataToSheetWrapEx()
    {
      try
      {
        TransferModelDataToSheet();
      }
      catch (Exception e)
      {
        // Passes both the caught exception and this component's Id, so callers see which component
        // failed to write.
        throw new RTErrors.ComponentWriteDataToSheetErrorException(e, Id);
      }
    }

    /// <summary>
    /// Handles the excel commenting/tooltip methods.
    /// </summary>
    internal void FixTooltip()
    {
      if (Tooltip == null || Tooltip.TooltipExpr == null)
      {
        return;
      }

      var originCell = m_cellComponentDefCache.SheetOriginCell;

      // Same condition as IsDeleted: a deleted component gets no comment styling.
      if (originCell == null)
      {
        return;
      }

      // For a merged cell the style is applied to the whole merged block rather than to a single
      // cell.
      originCell = originCell.IsInMergedArea ? originCell.GetMergedArea() : originCell;
      originCell.ApplyCommentStyle(RTTooltip.TooltipStyle);
    }

    #endregion

  }
}
