/*
 * Base class for a single worksheet modification that is either applied at once or queued. Invoke
 * checks whether the target sheet is the one the worksheet thread helper is working on. If so, the
 * change is added to the helper's change list; when it cannot wait or the list has grown past the
 * memory limit, the whole list is also flushed. Changes to other sheets apply immediately. Off the
 * main thread they are marshalled with the UI locked, or, when LockUI is false, only retried while
 * Excel is busy.
 */
using Excel = Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal abstract class WorksheetChange
  {
    private const long MemoryLimit = 5242880; // 5MB

    internal abstract void ApplyChange();

    protected WorksheetChange(ExcelWorksheet sheet)
    {
      Worksheet = sheet;
    }

    protected ExcelApplication Application
    {
      get { return Worksheet.Application; }
    }

    protected ExcelWorkbook Workbook
    {
      get { return Worksheet.Workbook; }
    }

    protected ExcelWorksheet Worksheet { get; private set; }

    protected Excel.Worksheet InteropWorksheet
    {
      get { return Worksheet.InteropWorksheet; }
    }

    internal void Invoke()
    {
      WorksheetThreadHelper helper = Application.WorksheetThreadHelper;
      if (helper != null && Worksheet == helper.Worksheet)
      {
        InvokeForThreadWorksheet(helper);
      }
      else
      {
        InvokeNow();
      }
    }

    protected virtual bool CanDefer
    {
      get { return true; }
    }

    protected virtual bool LockUI { get { return true; } }

    protected virtual void PrepareToDefer()
    {
    }

    private void InvokeForThreadWorksheet(WorksheetThreadHelper threadHelper)
    {
      long memory = threadHelper.ChangeHelper.Memory;
      // For example, with 6,000,000 bytes pending, the limit of 5,242,880 is exceeded. Everything
      // is then flushed and memory compacted, even if this change could have waited.
      bool needsFlush = memory > MemoryLimit;

      if (!needsFlush && CanDefer)
      {
        PrepareToDefer();
        threadHelper.ChangeHelper.AppendDeferredChange(this);
        return;
      }

      if (needsFlush)
      {
        Logger.CommonLogger.LogVerbose("memory limit reached ({0}), applying deferred changes", memory);
      }

      // Appending before applying keeps this change in order after the changes queued earlier.
      threadHelper.ChangeHelper.AppendDeferredChange(this);
      threadHelper.ChangeHelper.ApplyDeferredChanges();

      if (needsFlush)
      {
        Application.CompactMemory(true);
      }
    }

    private void InvokeNow()
    {
      if (MainThreadHelper.IsInMainThread)
      {
        ApplyChange();
        return;
      }

      if (LockUI)
      {
        SafeRCWHandler.InvokeWithUILocked(ApplyChange);
      }
      else
      {
        SafeRCWHandler.InvokeWhileBusy(ApplyChange);
      }
    }
  }
}
