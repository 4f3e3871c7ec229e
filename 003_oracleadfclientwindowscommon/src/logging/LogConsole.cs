/*
 * Collects formatted trace events into a bounded text buffer and mirrors it into a read-only text
 * box scrolled to the newest entry. WriteEvent formats an event, and AppendLog trims the oldest
 * entries to keep the buffer near MaxLogSize characters before appending it. UpdateConsole then
 * copies the whole buffer into the box. Calls made off the text box's thread only buffer the text,
 * which shows at the next UI-thread update. Clear empties the buffer; Set Level edits the level of
 * the logger passed in.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;

using oracle.adf.client.windows.common.res;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.common.logging
{
  /// <summary>
  /// A visible trace listener that shows a debugging console with
  /// cut and paste capability.
  /// </summary>
  internal sealed class LogConsole : Form
  {
    // =======================================================================
    // Constants    
    // =======================================================================
    private const int MaxLogSize = 64000;


    // =======================================================================
    // Data members          
    // =======================================================================
    private StringBuilder m_logText;
    private Logger        m_logger;

    // =======================================================================
    // Controls
    // =======================================================================
    private IContainer components;
    private TextBox    m_consoleTextBox;
    private Button     m_closeButton;
    private Button     m_buttonClear;
    private Button     m_buttonLevel;

    // ---------------------------------------------------------------------
    // Constructor    
    // ---------------------------------------------------------------------
    internal LogConsole(
      Logger logger)
    {
      m_logger = logger;

      InitializeComponent();
      Localize();

      m_logText = new StringBuilder(MaxLogSize);
      Text      = StringHelper.SafeFormat(CommonResources.LogconsoleTitle,logger.Name);
      Icon icon = ClientInfo.Instance.GetIcon();
      if (icon == null)
      {
        this.ShowIcon = false;
      }
      else
      {
        this.Icon = icon;
      }
    }
    private void Localize()
    {
      MsgUtils.ConfigureCulture(this);
      m_closeButton.Text = CommonResources.LogconsoleClose;
      m_buttonClear.Text = CommonResources.LogconsoleClear;
      m_buttonLevel.Text = CommonResources.LogconsoleLevel;
    }


    // ---------------------------------------------------------------------
    // Internal methods
    // ---------------------------------------------------------------------
    internal void WriteEvent(TraceEventType eventType, int eventId, string message)
    {
      // format the event text
      String eventText = GetEventText(eventType, eventId, message);

      // log this new event
      AppendLog(eventText);
    }


    // ---------------------------------------------------------------------
    // Private log methods
    // ---------------------------------------------------------------------
    private void AppendLog(
      String eventText)
    {
      AdjustBufferIfNeeded(eventText.Length);
      // Every entry, even the first, is preceded by a line break, so the buffer begins with one
      // and entries are separated by them.
      m_logText.AppendLine().Append(eventText);

      if ( m_consoleTextBox.InvokeRequired )
      {
        // Windows Forms controls may only be changed on their own thread, so here the event stays
        // buffered for a later update.
        return;
      }

      UpdateConsole();
    }

    private void UpdateConsole()
    {
      m_consoleTextBox.Text = m_logText.ToString();

      // scroll textbox to bottom
      int pos = m_consoleTextBox.Text.LastIndexOf(Convert.ToChar(10));
      if ( pos != -1 )
      {
        // Puts the caret just after the last line feed, at the start of the newest entry; for text
        // "\r\nA\r\nB" the last line feed is at 4 and the caret goes to 5, before B.
        m_consoleTextBox.Select(pos + 1, 0);
        m_consoleTextBox.ScrollToCaret();
      }
    }

    private void AdjustBufferIfNeeded(int countCharToBeAdded)
    {
      // An entry at least as long as the cap empties the whole buffer before it is appended.
      if ( countCharToBeAdded >= MaxLogSize )
      {
        m_logText.Length = 0;
      }
      else if ( m_logText.Length + countCharToBeAdded > MaxLogSize )
      {
        // we will remove older entries 
        int number = Math.Min(countCharToBeAdded, m_logText.Length - 1);

        // but what we would like to remove is an entire entry, ie upto the next carriage return
        int index = m_logText.ToString().IndexOf((char) 10, number);
        // The cut runs from the new entry's length to the next line feed so whole entries go: with
        // 63,990 characters held and 20 to add, a line feed at 57 removes 57 characters, leaving
        // that line feed first. Length is at least 1 here since the entry is shorter than the cap.
        if ( index != -1 )
        {
          number = index;
        }

        m_logText.Remove(0, number);
      }
    }

    private static String GetEventText(
      TraceEventType  eventType,
      int             eventId,
      string          message)
    {
      // format the string
      StringBuilder eventText = new StringBuilder();
      // For example a Warning event with message Disk low becomes "Warning: Disk low", the type
      // name coming from the enum's ToString.
      eventText.Append(eventType.ToString()).Append(": ").Append(message);
      return eventText.ToString();
    }

    // ---------------------------------------------------------------------
    // Private event handlers
    // ---------------------------------------------------------------------
    private void HandleCloseButtonClick(
      Object  sender, 
      EventArgs e)
    {
      SafeEventHandler.Invoke(() => Close());
    }
    private void HandleClearButtonClick(
      Object  sender, 
      EventArgs e)
    {
      SafeEventHandler.Invoke(() =>
      {
        // A fresh builder drops all buffered text; UpdateConsole then shows an empty box and,
        // finding no line feed, skips scrolling.
        m_logText = new StringBuilder(MaxLogSize);
        UpdateConsole();
      });
    }
    private void HandleLevelButtonClick(
      Object  sender, 
      EventArgs e)
    {
      SafeEventHandler.Invoke(() => LogHelper.SetLoggingLevel(m_logger));
    }
    /// <summary>
    /// To avoid the exception "Cannot access a disposed object.  Objectname:'TableLayoutPanel'"
    /// when closing the dialog.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) 
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    // ---------------------------------------------------------------------
    // Layout
    // ---------------------------------------------------------------------
    private void InitializeComponent()
    {
      m_consoleTextBox = new TextBox();
      m_closeButton = new Button();
      m_buttonClear = new Button();
      m_buttonLevel = new Button();
      SuspendLayout();
      // 
      // m_consoleTextBox
      // 
      m_consoleTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      m_consoleTextBox.BackColor = SystemColors.Window;
      m_consoleTextBox.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      m_consoleTextBox.Location = new Point(0, 0);
      m_consoleTextBox.Multiline = true;
      m_consoleTextBox.Name = "m_consoleTextBox";
      m_consoleTextBox.ReadOnly = true;
      m_consoleTextBox.ScrollBars = ScrollBars.Both;
      m_consoleTextBox.Size = new Size(887, 270);
      m_consoleTextBox.TabIndex = 3;
      m_consoleTextBox.WordWrap = false;
      // 
      // m_closeButton
      // 
      m_closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      m_closeButton.DialogResult = DialogResult.Cancel;
      m_closeButton.Location = new Point(800, 284);
      m_closeButton.Name = "m_closeButton";
      m_closeButton.Size = new Size(75, 23);
      m_closeButton.TabIndex = 2;
      m_closeButton.Text = "Close";
      m_closeButton.UseVisualStyleBackColor = true;
      m_closeButton.Click += new EventHandler(HandleCloseButtonClick);
      // 
      // m_buttonClear
      // 
      m_buttonClear.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      m_buttonClear.Location = new Point(116, 284);
      m_buttonClear.MinimumSize = new Size(75, 23);
      m_buttonClear.Name = "m_buttonClear";
      m_buttonClear.Size = new Size(75, 23);
      m_buttonClear.TabIndex = 1;
      m_buttonClear.Text = "Clear";
      m_buttonClear.UseVisualStyleBackColor = true;
      m_buttonClear.Click += new EventHandler(HandleClearButtonClick);
      // 
      // m_buttonLevel
      // 
      m_buttonLevel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      m_buttonLevel.Location = new Point(12, 284);
      m_buttonLevel.MinimumSize = new Size(75, 23);
      m_buttonLevel.Name = "m_buttonLevel";
      m_buttonLevel.Size = new Size(75, 23);
      m_buttonLevel.TabIndex = 0;
      m_buttonLevel.Text = "Set Level...";
      m_buttonLevel.UseVisualStyleBackColor = true;
      m_buttonLevel.Click += new EventHandler(HandleLevelButtonClick);
      // 
      // LogConsole
      // 
      AcceptButton = m_closeButton;
      AccessibleRole = AccessibleRole.Dialog;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = m_closeButton;
      ClientSize = new Size(887, 319);
      Controls.Add(m_buttonLevel);
      Controls.Add(m_buttonClear);
      Controls.Add(m_closeButton);
      Controls.Add(m_consoleTextBox);
      MinimumSize = new Size(300, 150);
      Name = "LogConsole";
      SizeGripStyle = SizeGripStyle.Show;
      Text = "ADFdi Logging";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
