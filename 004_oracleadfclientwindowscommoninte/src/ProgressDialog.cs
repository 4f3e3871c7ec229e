/*
 * Progress form with a main message and optional main bar, an optional detail message and bar, and
 * an optional Cancel button. Its layout comes from the display mode and starting values read from
 * a ProgressDisplayManager at construction. After that, callers push changes through the Set
 * methods, which marshal onto the thread that owns each control. A negative starting value shows a
 * bar as a marquee, and setting any value turns it back into a continuous bar. Cancel marks the
 * manager as canceled and swaps in a canceling message.
 */
namespace oracle.adf.client.windows.common_internal
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Windows.Threading;
  using oracle.adf.client.windows.common;
  using oracle.adf.client.windows.common.resources;
  using oracle.adf.client.windows.common.ui;
  using oracle.adf.client.windows.common_internal.res;
  using oracle.adf.client.windows.common.logging;

  internal class ProgressDialog : Form
  {
    private ProgressDisplayManager m_manager;
    private ProgressDisplayMode m_mode;
    private IContainer components;
    private Label m_mainMessageLabel;
    private ProgressBar m_mainProgressBar;
    private Label m_detailMessageLabel;
    private ProgressBar m_detailProgressBar;
    private Button m_cancelButton;

    internal ProgressDialog(ProgressDisplayManager manager)
    {
      m_manager = manager;

      InitializeComponent();

      MsgUtils.ConfigureCulture(this);

      // Mirrors the bars so they fill from the right when CultureUtil.IsRightToLeft() is true.
      m_mainProgressBar.RightToLeftLayout = CultureUtil.IsRightToLeft();

      m_detailProgressBar.RightToLeftLayout = CultureUtil.IsRightToLeft();

      Icon = ClientInfo.Instance.GetIcon();
      Text = m_manager.Title;
      m_mainMessageLabel.Text = m_manager.MainMessage;
      m_detailMessageLabel.Text = m_manager.DetailMessage;
      m_mode = m_manager.Mode;

      // Layout runs before the updated look is applied and uses the designer sizes.
      ConfigureControls();
      if (ClientInfo.Instance.UseUpdatedLook)
      {
        AdfdiForm.ApplyUpdatedLook(this);
      }
    }

    internal void SetMainProgressValue(int value)
    {
      SetProgressValue(m_mainProgressBar, value);
    }

    internal void SetDetailProgressValue(int value)
    {
      SetProgressValue(m_detailProgressBar, value);
    }

    internal void SetTitle(string title)
    {
      if (InvokeRequired)
      {
        Invoke(new MethodInvoker(() => Text = title));
      }
      else
      {
        Text = title;
      }
    }

    internal void SetMainMessage(string message)
    {
      SetLabel(m_mainMessageLabel, message);
    }

    internal void SetDetailMessage(string message)
    {
      SetLabel(m_detailMessageLabel, message);
    }

    internal void SetDetailProgressUnknownMode(bool unknownMode)
    {
      SetUnknownMode(m_detailProgressBar, unknownMode);
    }

    internal void SetMainProgressUnknownMode(bool unknownMode)
    {
      SetUnknownMode(m_mainProgressBar, unknownMode);
    }

    private void ConfigureControls()
    {
      const int margin = 15;
      int clientHeight = ClientSize.Height;
      // Gap under the detail bar, at least 15; with the designer sizes it is 132 - 117 = 15.
      int spacer = Math.Max(clientHeight - m_detailProgressBar.Bottom, margin);
      // Keeps equal side margins: 432 + 12 = 444, which matches the designer client width.
      int progressBarWidth = Math.Max(ClientSize.Width, m_detailProgressBar.Right + m_detailProgressBar.Left);
      Control positionControl;

      switch (m_mode)
      {
      case ProgressDisplayMode.MessageOnly:
        m_mainProgressBar.Visible = false;
        m_detailMessageLabel.Visible = false;
        m_detailProgressBar.Visible = false;
        positionControl = m_mainMessageLabel;
        break;
      case ProgressDisplayMode.MainOnly:
      // Both modes show the main bar and the detail message but not the detail bar.
      case ProgressDisplayMode.DetailOnly:
        m_mainProgressBar.Visible = true;
        InitProgressValue(m_mainProgressBar, m_manager.MainProgressValue);
        m_detailMessageLabel.Visible = true;
        m_detailProgressBar.Visible = false;
        positionControl = m_detailMessageLabel;
        break;
      case ProgressDisplayMode.TwoBars:
        m_mainProgressBar.Visible = true;
        InitProgressValue(m_mainProgressBar, m_manager.MainProgressValue);
        m_detailMessageLabel.Visible = true;
        m_detailProgressBar.Visible = true;
        InitProgressValue(m_detailProgressBar, m_manager.DetailProgressValue);
        positionControl = m_detailProgressBar;
        break;
      default:
        throw new InvalidOperationException("Unexpected value for ProgressDisplayMode: " + m_mode);
      }

      // The form ends one spacer below the last visible control; for example, MessageOnly gives 27
      // + 15 = 42.
      clientHeight = positionControl.Bottom + spacer;

      int cancelButtonTop = 0;
      if (m_manager.AllowCancel)
      {
        cancelButtonTop = clientHeight;
        // The button goes where the form would have ended, with another spacer below it: 42 + 15 +
        // 23 = 80 in MessageOnly.
        clientHeight += spacer + m_cancelButton.Height;
      }

      ClientSize = new Size(progressBarWidth, clientHeight);

      InitializeCancelButton(cancelButtonTop);
    }

    private static void SetLabel(Label label, string text)
    {
      if (label.InvokeRequired)
      {
        label.Invoke((MethodInvoker)(() => label.Text = text));
      }
      else
      {
        label.Text = text;
      }
    }

    private static void SetProgressValue(ProgressBar bar, int value)
    {
      if (bar.InvokeRequired)
      {
        bar.Invoke((MethodInvoker)(() => UpdateBar(bar, value)));
      }
      else
      {
        UpdateBar(bar, value);
      }
    }

    private static void UpdateBar(ProgressBar bar, int value)
    {
      // A marquee bar shows no value, so it is switched to continuous before it gets a number.
      if (bar.Style == ProgressBarStyle.Marquee)
      {
        bar.Style = ProgressBarStyle.Continuous;
      }

      // ProgressBar throws for values outside its Minimum to Maximum range, which is 0 to 100 by
      // default.
      bar.Value = value;
    }

    private static void SetUnknownMode(ProgressBar bar, bool unknownMode)
    {
      if (bar.InvokeRequired)
      {
        bar.Invoke((MethodInvoker)(() => bar.Style = unknownMode ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous));
      }
      else
      {
        bar.Style = unknownMode ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
      }
    }

    private static void InitProgressValue(ProgressBar bar, int value)
    {
      // A negative value means progress is unknown, so the bar starts as a marquee.
      if (value >= 0)
      {
        SetProgressValue(bar, value);
      }
      else
      {
        SetUnknownMode(bar, true);
      }
    }

    private void InitializeCancelButton(int top)
    {
      if (!m_manager.AllowCancel)
      {
        Logger.CommonLogger.LogVerbose("cancelation not enabled for progress dialog");

        return;
      }

      Logger.CommonLogger.LogVerbose("enabling Cancel button for progress dialog");

      m_cancelButton.Text = CommonInternalUtilResources.ProgressCancelLabel;
      m_cancelButton.Top = top;
      m_cancelButton.Enabled = true;
      m_cancelButton.Visible = true;
      m_cancelButton.Focus();
      m_cancelButton.Click += HandleCancelButtonClick;
    }

    private void HandleCancelButtonClick(object sender, EventArgs e)
    {
      // Unsubscribed first, so later clicks do nothing and the cancel is recorded only once.
      m_cancelButton.Click -= HandleCancelButtonClick;

      SafeEventHandler.Invoke(() =>
      {
        Logger.CommonLogger.LogVerbose("handling Cancel request for progress dialog");

        ShowCancelingPrompt();

        // The canceling prompt is set before the flag, so it is already showing when WasCanceled
        // becomes true.
        m_manager.WasCanceled = true;
      });
    }

    private void ShowCancelingPrompt()
    {
      string label = CommonInternalUtilResources.ProgressCancelingLabel;

      // MessageOnly hides the detail label, so in that mode the prompt goes to the main message.
      if (m_mode == ProgressDisplayMode.MessageOnly)
      {
        SetMainMessage(label);
      }
      else
      {
        SetDetailMessage(label);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Stacks the labels and bars 12 pixels from the left edge. The Cancel button starts hidden and
    /// disabled until InitializeCancelButton places it below the last visible control.
    /// </summary>
    private void InitializeComponent()
    {
      m_mainMessageLabel = new System.Windows.Forms.Label();
      m_mainProgressBar = new System.Windows.Forms.ProgressBar();
      m_detailMessageLabel = new System.Windows.Forms.Label();
      m_detailProgressBar = new System.Windows.Forms.ProgressBar();
      m_cancelButton = new System.Windows.Forms.Button();
      SuspendLayout();
      // 
      // m_mainMessageLabel
      // 
      m_mainMessageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      m_mainMessageLabel.AutoEllipsis = true;
      m_mainMessageLabel.Location = new Point(12, 11);
      m_mainMessageLabel.Name = "m_mainMessageLabel";
      m_mainMessageLabel.Size = new Size(418, 16);
      m_mainMessageLabel.TabIndex = 0;
      m_mainMessageLabel.Text = "Main Message";
      // 
      // m_mainProgressBar
      // 
      m_mainProgressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      m_mainProgressBar.Location = new Point(12, 35);
      m_mainProgressBar.Name = "m_mainProgressBar";
      m_mainProgressBar.Size = new Size(420, 23);
      m_mainProgressBar.Step = 1;
      m_mainProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
      m_mainProgressBar.TabIndex = 1;
      // 
      // m_detailMessageLabel
      // 
      m_detailMessageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      m_detailMessageLabel.AutoEllipsis = true;
      m_detailMessageLabel.Location = new Point(12, 69);
      m_detailMessageLabel.Name = "m_detailMessageLabel";
      m_detailMessageLabel.Size = new Size(420, 16);
      m_detailMessageLabel.TabIndex = 2;
      m_detailMessageLabel.Text = "Detail Message";
      // 
      // m_detailProgressBar
      // 
      m_detailProgressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      m_detailProgressBar.Location = new Point(12, 94);
      m_detailProgressBar.Name = "m_detailProgressBar";
      m_detailProgressBar.Size = new Size(420, 23);
      m_detailProgressBar.Step = 1;
      m_detailProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
      m_detailProgressBar.TabIndex = 3;
      // 
      // m_cancelButton
      // 
      m_cancelButton.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      m_cancelButton.Enabled = false;
      m_cancelButton.Location = new Point(185, 11);
      m_cancelButton.Name = "m_cancelButton";
      m_cancelButton.Size = new Size(75, 23);
      m_cancelButton.TabIndex = 4;
      m_cancelButton.UseVisualStyleBackColor = true;
      m_cancelButton.Visible = false;
      // 
      // ProgressDialog
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      AutoSize = true;
      ClientSize = new Size(444, 132);
      ControlBox = false;
      Controls.Add(m_cancelButton);
      Controls.Add(m_detailProgressBar);
      Controls.Add(m_detailMessageLabel);
      Controls.Add(m_mainProgressBar);
      Controls.Add(m_mainMessageLabel);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "ProgressDialog";
      SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      Text = "Progress Title";
      ResumeLayout(false);
    }
  }
}
