/*
 * Hosts a browser control that fills a task pane and navigates it to URLs the caller has already
 * validated. It also watches child-window notifications so that a left click anywhere inside the
 * pane moves keyboard focus to the browser before the message is handled normally.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal.browser;

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// The task pane used to render a webbrowser in Excel.
  /// </summary>
  /// @exclude
  [ToolboxItem(false)]
  public partial class WebBrowserTaskPane : UserControl
  {
    /// <summary>
    /// The message a parent receives when one of its child windows is clicked or created.
    /// </summary>
    private const int WM_PARENTNOTIFY = 0x0210;

    /// <summary>
    /// Compared with the WParam of WM_PARENTNOTIFY to pick out left-button clicks.
    /// </summary>
    private static readonly IntPtr LeftMouseButtonClicked = new IntPtr(513);

    /// <summary>
    /// The constructor for this task pane.
    /// </summary>
    public WebBrowserTaskPane()
    {
      InitializeComponent();
      MsgUtils.ConfigureCulture(this);
    }

    /// <summary>
    /// Navigate to a URL in the task pane.
    /// Assumes the URL has been validated by the caller.
    /// </summary>
    /// <param name="url"></param>
    public void NavigateToUrl(String url)
    {
      m_webBrowser.NavigateCompatibly(url);
    }

    /// <summary>
    /// Listen to see if there is any mouse click inside the WebBrowserTaskPane. If yes, we set the focus on the browser control.
    /// This is required when user clicks on any of the button in the browser for the first time after Excel application starts.
    /// </summary>
    protected override void WndProc(ref Message message)
    {
      if (message.Msg == WM_PARENTNOTIFY)
      {
        if (message.WParam.Equals(LeftMouseButtonClicked))
        {
          // Focus is set first; base.WndProc below still runs, so the click is processed as usual.
          m_webBrowser.Focus();
        }
      }
      base.WndProc(ref message);
    }
  }
}
