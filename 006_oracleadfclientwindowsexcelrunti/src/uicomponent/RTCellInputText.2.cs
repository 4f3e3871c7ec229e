/*
 * A single-cell input text component whose data work is done by an RTInputText subcomponent. The
 * subcomponent is built from the cell definition and exposed through Subcomponent for the base
 * class. It is returned as actionable only for the component's origin cell.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  #region Using Directives

  using oracle.adf.client.windows.common;
  using oracle.adf.client.windows.datamanager;
  using oracle.adf.client.windows.excel.om.api;
  using oracle.adf.client.windows.excel.runtime.worksheet;
  using Common = oracle.adf.client.windows.excel.common;
  using Common_compdef = oracle.adf.client.windows.excel.common.compdef;
  using Common_cache = oracle.adf.client.windows.excel.common.compdef.cache;
  using oracle.adf.client.windows.excel.runtime.res;
  using Common_logging = oracle.adf.client.windows.common.logging.Logger;
  using oracle.adf.client.windows.excel.runtime.expression;
  using UI = oracle.adf.client.windows.ui;
  using UIO = oracle.adf.client.windows.ui.ocontrols;
  using System.Windows.Forms;
  using System.Drawing.Imaging;

  #endregion


  internal sealed class RTCellInputText : RTCellInputComponent
  {
    #region Member Variables

    /// <summary>
    /// Created in the constructor; it is the one subcomponent reported by Subcomponent and
    /// GetActionableSubcomponent.
    /// </summary>
    private RTInputText m_inputText;

    #endregion

    #region Constructor

    // Constructs and uses the def cache.
    internal RTCellInputText(RuntimeWorksheet runtimeWorksheet, Common_cache.CellInputTextDefCache defCache)
      : base(runtimeWorksheet, defCache, defCache.CellInputTextDef)
    {
      // create the subcomponent
      m_inputText = new RTInputText(runtimeWorksheet, this, defCache.CellInputTextDef.InputText);
    }


    #endregion

    #region Overrides

    protected override RTInputSubcomponent Subcomponent
    {
      get { return m_inputText; }
    }


    /// <summary>
    /// Matches on sheet row and column only. It returns null when the origin is null or the target
    /// is any other cell.
    /// </summary>
    internal override RTActionableSubcomponent GetActionableSubcomponent(ExcelRange target)
    {
      ExcelRange cellOrigin = CellOrigin;
      if (cellOrigin != null)
      {
        if (cellOrigin.SheetRow == target.SheetRow && cellOrigin.SheetColumn == target.SheetColumn)
        {
          return m_inputText;
        }
      }
      return null;
    }
    #endregion
  }
}
