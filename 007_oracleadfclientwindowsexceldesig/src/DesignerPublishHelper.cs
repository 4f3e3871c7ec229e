/*
 * Publishes from the designer's Publish button. It reuses the designer's live workbook settings
 * rather than reloading them, asks for the target file in a Save As dialog that starts in the
 * source workbook's folder with its extension, and reports success in a message box.
 */
using System.IO;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime {
  // publish helper for us by the Publish button
  class DesignerPublishHelper : PublishHelper {
    internal DesignerPublishHelper(ExcelWorkbook sourceWorkbook, WorkbookDesigner designer) {
      m_sourceWorkbook = sourceWorkbook;
      m_designer = designer;
      m_workbookSettings = m_designer.WorkbookSettings;
    }

    protected override bool TryGetTargetFilepath(out string filepath) {
      string workbookFilepath  = m_sourceWorkbook.FullName;
      string workbookDir       = Path.GetDirectoryName(workbookFilepath);
      string workbookExtension = Path.GetExtension(workbookFilepath);

      filepath = DialogUtils.ShowWorkbookSaveAsDialog(DTResources.DesignerPublishSaveTitle,
        workbookDir, workbookExtension);

      // A null path means the dialog was cancelled, which makes Publish stop without writing
      // anything.
      return (filepath != null);
    }

    protected override void CheckPrerequisites() {
      // When folders are missing, warns and opens the workbook properties dialog so the user can
      // set them; Publish then tests again and throws if they are still missing.
      if (!IsPublishable) {
        string text = StringHelper.SafeFormat(DTErrors.WorkbookSettingsMissingException.Text,
          m_sourceWorkbook.FullName);
        MsgUtils.ReportWarning(text);
        m_designer.CommandHandler.EditWorkbookProperties();
      }
    }

    protected override void ReportSuccess() {
      MsgUtils.ReportInfo(DTResources.DesignerPublishStatusTitle,
        DTResources.DesignerPublishStatusOk, (System.Exception)null);
    }

    private WorkbookDesigner m_designer;
  } // class
} // namespace
