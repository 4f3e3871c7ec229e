/*
 * Modal form that displays the handler's title and message, localized and limited in width to the
 * screen. Its OnShown signal tells the waiting handler that the dialog is visible, so the minimum
 * display time can start.
 */
using System;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.common
{
  /// <summary>
  /// BusyMessageDialog class.
  /// </summary>
  /// <threadsafety static="true" instance="false"/>
  internal sealed partial class BusyMessageDialog : System.Windows.Forms.Form
  {
    private BusyMessageHandler m_handler;

    /// <summary>
    /// Constructor.
    /// </summary>
    internal BusyMessageDialog(BusyMessageHandler handler)
    {
      m_handler = handler;
      InitializeComponent();
      MsgUtils.ConfigureCulture(this);
      MsgUtils.AdjustMaxWidthToScreen(m_statusMessage);
      this.Text = m_handler.Title;
      m_statusMessage.Text = m_handler.Message;
    }

    protected override void OnShown(EventArgs e)
    {
      m_handler.DialogDisplayed.Set();
      base.OnShown(e);
    }
  }
}
