using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.common;
using res = oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Implements the gui control for the task pane used to host external applications in the context of an excel
  /// workbook.
  /// </summary>
  public class BrowserTaskPane : UserControl
  {
    public BrowserTaskPane()
    {
    }

    internal string TaskPaneId { get; set; }

    internal virtual void UnhookEvents()
    {
    }

    internal virtual bool SupportsNavigation
    {
      get
      {
        return false;
      }
    }

    internal virtual void NavigateToUrl( string url )
    {
    }
  }
}
