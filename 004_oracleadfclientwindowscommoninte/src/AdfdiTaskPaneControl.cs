/*
 * Base class for task panes that handles Tab and Shift+Tab itself. It moves focus forward or back
 * through nested tab stops and wraps around at the ends.
 */
namespace oracle.adf.client.windows.common_internal
{
  using System.Windows.Forms;

  public class AdfdiTaskPaneControl : UserControl
  {
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      switch (keyData)
      {
      case Keys.Tab:
        if (ActiveControl != null)
        {
          SelectNextControl(ActiveControl, true, true, true, true);
          return true;
        }
        // With no active control, the key goes to default processing.
        break;
      case Keys.Tab | Keys.Shift:
        if (ActiveControl != null)
        {
          SelectNextControl(ActiveControl, false, true, true, true);
          return true;
        }
        break;
      }

      return base.ProcessCmdKey(ref msg, keyData);
    }
  }

}
