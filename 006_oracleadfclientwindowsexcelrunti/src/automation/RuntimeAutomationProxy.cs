/*
 * Exposes calls that drive and inspect the runtime through the ExcelController given at
 * construction, mostly against the active worksheet. Each worksheet-bound call first looks up the
 * active runtime worksheet and throws UnexpectedAutomationErrorException when there is none. It
 * then reaches a component through that worksheet's ComponentManager. Action sets and ribbon
 * commands are found and invoked. Status queries build a presenter for the worksheet or for the
 * current table row and return its summary, messages or HTML body, or null when no such presenter
 * can be built.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.automation
{
  /**
   * Runtime internals test automation proxy object.
   */
  [ExcludeFromCodeCoverage]
  public sealed class RuntimeAutomationProxy
  {
    /// <summary>
    /// Shared by every call; all worksheet, task pane, web app root and server lookups go through
    /// this controller.
    /// </summary>
    private ExcelController m_controller;

    internal RuntimeAutomationProxy(ExcelController controller)
    {
      m_controller = controller;
      Logger.CommonLogger.LogVerbose("RuntimeAutomationProxy created");
    }

    /**
     * For invoking certain UI action buttons directly from tests.
     */
    public void InvokeDoubleClickActionSet(String cellAddress)
    {
      Logger.CommonLogger.LogInfo("Invoking double-click action set at cellAddress: {0}", cellAddress);
      RuntimeWorksheet runtimeWorksheet = m_controller.RuntimeWorksheets.GetActiveWorksheet();
      if (runtimeWorksheet == null)
      {
        throw new RTErrors.UnexpectedAutomationErrorException("The current worksheet is not ADFdi-enabled.");
      }
      // The address is resolved on the active worksheet only, so a cell on another sheet cannot be
      // targeted.
      ExcelRange cell = runtimeWorksheet.Worksheet.GetRange(cellAddress);
      RTActionableSubcomponent rtActionableSubcomponent = runtimeWorksheet.ComponentManager.GetActionableSubcomponent(cell);
      // One exception covers both a cell with no actionable subcomponent and a subcomponent whose
      // action set is disabled at that cell.
      if (rtActionableSubcomponent == null || !rtActionableSubcomponent.IsActionSetEnabled(cell))
      {
        throw new RTErrors.UnexpectedAutomationErrorException("No enabled action set found at " + cell);
      }
      Logger.CommonLogger.LogVerbose("Invoking action set at {0}...", cell);
      rtActionableSubcomponent.InvokeActionSet(cell);
      Logger.CommonLogger.LogVerbose("exit");
    }

    public bool IsStatusViewerOpen()
    {
      Logger.CommonLogger.LogVerbose("Checking if Status Viewer is open");
      return m_controller.TaskPaneManager.IsStatusViewerTaskPaneOpen();
    }
    
    public void SetWebAppRoot(String webAppRoot)
    {
      Logger.CommonLogger.LogInfo("Updating web app root to {0}", webAppRoot);
      m_controller.SetWebAppRoot(webAppRoot);
    }
    
    public String GetServerVersion()
    {
      var serverInfo = m_controller.ServerInfo;
      // Gives an empty string, not null, when the controller has no server info, so callers can
      // compare without a null check.
      return (serverInfo == null) ? String.Empty : serverInfo.AdfdiVersion;
    }

    public String GetWorksheetStatusSummary()
    {
      Logger.CommonLogger.LogVerbose("Attempting to get the current worksheet status summary...");
      WorksheetErrorsListPresenter piPresenter = GetWorksheetErrorsPresenter();
      // A null result means the active worksheet has no errors component, while a worksheet that
      // is not ADFdi-enabled throws from the helper instead.
      return (piPresenter != null) ? piPresenter.GetSummaryForTestAPI() : null;
    }

    public String[] GetWorksheetStatusMessages()
    {
      Logger.CommonLogger.LogVerbose("Attempting to get the current worksheet status messages...");
      WorksheetErrorsListPresenter piPresenter = GetWorksheetErrorsPresenter();
      return (piPresenter != null) ? piPresenter.GetMessagesForTestAPI() : null;
    }

    private WorksheetErrorsListPresenter GetWorksheetErrorsPresenter()
    {
      RuntimeWorksheet runtimeWorksheet = m_controller.RuntimeWorksheets.GetActiveWorksheet();
      if (runtimeWorksheet == null)
      {
        throw new RTErrors.UnexpectedAutomationErrorException("The current worksheet is not ADFdi-enabled.");
      }
      // A missing errors component is not treated as an error. The null presenter passes up to the
      // public callers, which return null.
      WorksheetErrors worksheetErrors = runtimeWorksheet.ErrorsComponents;
      if (worksheetErrors == null)
      {
        return null;
      }
      return worksheetErrors.CreateWorksheetErrorsListPresenter();
    }

    public String[] GetCurrentRowStatusMessages()
    {
      RowErrorsListPresenter rowErrorsListPresenter = GetRowErrorsListPresenter();
      return (rowErrorsListPresenter != null) ? rowErrorsListPresenter.GetMessagesForTestAPI() : null;
    }

    /// <summary>
    /// Yields a presenter only when the active cell lies in a table's data rows. Any other active
    /// cell, or no active cell, gives null.
    /// </summary>
    private RowErrorsListPresenter GetRowErrorsListPresenter()
    {
      RuntimeWorksheet runtimeWorksheet = m_controller.RuntimeWorksheets.GetActiveWorksheet();
      if (runtimeWorksheet == null)
      {
        throw new RTErrors.UnexpectedAutomationErrorException("The current worksheet is not ADFdi-enabled.");
      }

      // See if currently in table and, if so, create and return an instance of RowErrorsListPresenter using the table row given

      ExcelRange activeCell = ExcelApplication.Instance.GetActiveCell();    // sometimes this is null
      if (activeCell == null)
      {
        return null;
      }

      // A null table means the active cell is outside every table on the sheet.
      RTTable ti = runtimeWorksheet.ComponentManager.FindRTTableAt(activeCell);
      if (ti != null)
      {
        int row = activeCell.SheetRow;
        // Header or other non-data rows of the table fall through to the final null.
        if (ti.IsSheetRowInDataRows(row))
        {
          int rowOffset = ti.GetRowOffsetFromSheetRow(row);
          // This moves the table's current row to the active cell's row before the presenter is
          // created, so the presenter reports that row's errors. This changes table state as a
          // side effect of a read-only query.
          ti.RowOffset = rowOffset;
          return ti.ActionHelper.CreateRowErrorsListPresenter();
        }
      }

      return null;
    }

    public String GetRowErrorsListPresenterHtmlBody()
    {
      RowErrorsListPresenter rowErrorsListPresenter = GetRowErrorsListPresenter();
      return (rowErrorsListPresenter != null) ? rowErrorsListPresenter.GetHtmlBodyForTestAPI() : null;
    }

    public void InvokeWorksheetCommand(String commandID)
    {
      Logger.CommonLogger.LogInfo("Invoking worksheet command. ID: {0}", commandID);
      RuntimeWorksheet runtimeWorksheet = m_controller.RuntimeWorksheets.GetActiveWorksheet();
      if (runtimeWorksheet == null)
      {
        throw new RTErrors.UnexpectedAutomationErrorException("The current worksheet is not ADFdi-enabled.");
      }
      // The as-cast gives null both for an unknown ID and for a component that is not an
      // RTRibbonCommand, so both cases reach the same exception.
      RTRibbonCommand wc = runtimeWorksheet.ComponentManager.FindRTComponent(commandID) as RTRibbonCommand;
      if (wc == null)
      {
        throw new RTErrors.UnexpectedAutomationErrorException("The ADF worksheet command with ID = " + commandID + " could not be found.");
      }

      wc.Invoke();
      // Caption is read after Invoke, so the log shows the label as it stands once the command has
      // run.
      Logger.CommonLogger.LogVerbose("Invocation complete. Worksheet Command ID: {0}, Label: {1}", commandID, wc.Caption);
    }
  }
}
