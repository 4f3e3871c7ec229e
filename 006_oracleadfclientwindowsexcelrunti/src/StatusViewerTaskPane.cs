/*
 * Fills a browser task pane with the error messages relevant to the selected cell on one runtime
 * worksheet. Selection changes and action set invocations on that worksheet both lead to
 * ShowErrorsAt. It builds page-level errors first, then, depending on where the cell lies, hands
 * them to a row or table errors presenter or shows them alone. The resulting HTML goes to
 * SetContents, which a derived pane must supply. RuntimeWorksheet has to be set before HookEvents
 * or UpdateErrors is called.
 */
using System;

using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.common.util;

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Status Viewer task pane 
  /// </summary>
  public class StatusViewerTaskPane: BrowserTaskPane
  {
    #region statics

    // task pane id
    internal new static string Id = "errors";

    internal new static string Title = RTResources.StatusViewerTitle;

    /// <summary>
    /// These remember the last table row shown, so selection moves within the same table row skip
    /// re-rendering.
    /// </summary>
    private int m_previousSheetRowIndex;
    private bool m_wasInTable;
    private RTTable m_previousTable;

    /// <summary>
    /// gets/sets the runtime worksheet
    /// </summary>
    private protected RuntimeWorksheet RuntimeWorksheet { get; set; }

    private protected StatusViewerTaskPane()
    :base()
    { }

    // shows the errors in the current cell
    internal void UpdateErrors()
    {
      // Ignores an active cell on another worksheet, and always refreshes, unlike selection
      // changes.
      ExcelRange cell = ExcelApplication.Instance.GetActiveCell();
      if (cell != null && cell.Worksheet == RuntimeWorksheet.Worksheet)
      {
        ShowErrorsAt(cell, false);
      }
    }

    /// <summary>
    /// The base pane cannot display anything; a derived pane overrides this to put the HTML into
    /// its browser.
    /// </summary>
    private protected virtual void SetContents(string doc)
    {
      throw new NotSupportedException();
    }

    private void ShowErrorsAt(ExcelRange range, bool checkSameRow)
    {
      // A multi-cell selection is reduced to its top-left cell, so errors are shown for that cell
      // only.
      range = range.GetUpperLeftCorner();
      string htmlContent = String.Empty;

      // Always include page-level messages for now
      WorksheetErrors wsErrors = RuntimeWorksheet.ErrorsComponents; 

      // used by the callers below...
      WorksheetErrorsListPresenter wsErrorsListPresenter = null;
      if (null != wsErrors)
      {
        wsErrorsListPresenter = wsErrors.CreateWorksheetErrorsListPresenter();
        wsErrorsListPresenter.CreateErrorsContent(null);
      }

      // If inside a table
      RTTable rtTable = RuntimeWorksheet.ComponentManager.FindRTTableAt(range);
      if (rtTable != null)
      {
        int sheetRow = range.SheetRow;
        // Skipped only for selection events that stay on the same sheet row of a table, including
        // rows outside the data area. A selection outside any table resets m_wasInTable, so
        // returning to that row refreshes.
        if (sheetRow == m_previousSheetRowIndex && rtTable == m_previousTable && checkSameRow && m_wasInTable)
        {
          // No need to refresh in this case
          return;
        }
        m_previousSheetRowIndex = sheetRow;
        m_previousTable = rtTable;
        m_wasInTable = true;

        // Note, this is going to be wrong pre-process-columns since the expressions will not be valid
        // if the table is in a view mode, since the specified row is not the actual offset row
        if (rtTable.IsSheetRowInDataRows(sheetRow))
        {
          // Row level errors
          int rowOffset = rtTable.GetRowOffsetFromSheetRow(sheetRow);
          // The table is moved to the selected row before the row errors presenter is created from
          // its action helper.
          rtTable.RowOffset = rowOffset;
          RowErrorsListPresenter rowErrorsListPresenter = rtTable.ActionHelper.CreateRowErrorsListPresenter();
          // The page-level presenter, possibly null, is passed in alongside the row's errors.
          rowErrorsListPresenter.CreateErrorsContent(wsErrorsListPresenter);
          htmlContent = rowErrorsListPresenter.HtmlPage;

          SetContents(htmlContent);
          return;
        }
        else
        {
          // Always include page-level messages for now
          if (null != wsErrorsListPresenter)
          {
            htmlContent = wsErrorsListPresenter.HtmlPage;
            SetContents(htmlContent);
          }
        }
      }
      else
      {
        m_wasInTable = false;

        RTCellOutputText tableErrors = RuntimeWorksheet.ComponentManager.FindTableErrorsComponentAt(range);
        if (tableErrors != null)
        {
          string tableId = tableErrors.ErrorsExpressionTableId;

          // The table named by the errors component supplies the table-level presenter.
          RTTable rtTable2 = RuntimeWorksheet.ComponentManager.FindRTComponent(tableId) as RTTable;
          TableErrorsListPresenter tableErrorsListPresenter = rtTable2.ActionHelper.CreateTableErrorsListPresenter();
          tableErrorsListPresenter.CreateErrorsContent(wsErrorsListPresenter);
          htmlContent = tableErrorsListPresenter.HtmlPage;

          SetContents(htmlContent);
          return;
        }
        else
        {
          // Always include page-level messages for now

          if (null != wsErrorsListPresenter)
          {
            // With no page errors component nothing is set, and the pane keeps its previous
            // content.
            htmlContent = wsErrorsListPresenter.HtmlPage;
            SetContents(htmlContent);
          }
        }
      }
    }
    #endregion

    #region Task pane to subtask panes controlling interfaces
    /// <summary>
    /// Hook up events from table designer components in task pane.
    /// </summary>
    private protected void HookEvents()
    {
      RuntimeWorksheet.Worksheet.SelectionChange += new System.EventHandler<RangeEventArgs>(this.HandleSelectionChangeEvent);
      RuntimeWorksheet.ActionSetInvokedEvent += new System.EventHandler(this.HandleActionSetInvokedEvent);
    }

    /// <summary>
    /// Unhook events from table designer components in task pane.
    /// </summary>
    internal override void UnhookEvents()
    {
      // Removing a newly created delegate works because delegates compare equal by target and
      // method, matching those added in HookEvents.
      this.RuntimeWorksheet.Worksheet.SelectionChange -= new System.EventHandler<RangeEventArgs>(this.HandleSelectionChangeEvent);
      this.RuntimeWorksheet.ActionSetInvokedEvent -= new System.EventHandler(this.HandleActionSetInvokedEvent);
    }

    #endregion

    #region Event handlers

    private void HandleSelectionChangeEvent(object sender, RangeEventArgs e)
    {
      if (e.Target.Worksheet != RuntimeWorksheet.Worksheet)
      {
        return;
      }
      ShowErrorsAt(e.Target, true);
    }

    // do complete refresh of errors upon ActionSet invokation.
    private void HandleActionSetInvokedEvent(object sender, EventArgs e)
    {
      UpdateErrors();
    }
    #endregion
  }
}
