/*
 * Shows a modal dialog where the user picks a log output format, Text or XML, and a file path,
 * then exposes both choices as read-only properties for the caller to read after the dialog closes
 * with OK. The constructor builds the controls, applies localized captions and fills the format
 * list. The Browse button opens a save-file dialog whose filter follows the chosen format, and
 * whatever path the user picks there is written back into the path box. Nothing is validated or
 * created here; the caller decides what to do with the two strings.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using oracle.adf.client.windows.common.res;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.common.logging
{
  /// <summary>
  /// A UI control to support modal dialog that lets user enter
  /// parameters for a new temporary listener.
  /// </summary>
  internal class AddLogListener : Form
  {
    // =======================================================================
    // Controls
    // =======================================================================
    private IContainer       components;
    /// <summary>
    /// Both buttons carry a DialogResult set in InitializeComponent, so a click closes the modal
    /// dialog with OK or Cancel without any handler, and Enter and Esc reach them through
    /// AcceptButton and CancelButton.
    /// </summary>
    private Button           m_btnOK;
    private Button           m_btnCancel;
    private Label            m_labelType;
    private Label            m_labelPath;
    /// <summary>
    /// Drop-down list style limits the choice to the items added in the constructor, which must
    /// match the literals tested in GetFilterForType.
    /// </summary>
    private ComboBox         m_comboBoxOutputTypes;
    /// <summary>
    /// Starts with a bare file name with no directory part, and the user may type any text into it.
    /// </summary>
    private TextBox          m_textBoxPath;
    private Button           m_buttonBrowse;
    private TableLayoutPanel m_tableLayoutPanel;
    private FlowLayoutPanel  m_flowLayoutPanelLogPath;

    // <summary>
    // Constructor.  Default type.
    // </summary>
    internal AddLogListener(Logger logger)
    {
      // Controls must exist before the localization and list setup below touch them.
      InitializeComponent();

      // ensure the dialog is displayed in the correct culture
      MsgUtils.ConfigureCulture(this);
      MsgUtils.AdjustMaxWidthToScreen(m_tableLayoutPanel);

      Localize();

      // Selecting index 0 means LogFileType is "Text" when the dialog opens, never null.
      m_comboBoxOutputTypes.Items.AddRange(new object[] { "Text", "XML" });
      m_comboBoxOutputTypes.SelectedIndex = 0;
    }


    // ---------------------------------------------------------------------
    // Localization
    // ---------------------------------------------------------------------
    /// <summary>
    /// Localize the elements in this control based on configured culture.
    /// </summary>
    private void Localize()
    {
      MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
      m_labelType.Text = CommonResources.LoglistenerType;
      m_labelPath.Text = CommonResources.LoglistenerPath;
      m_buttonBrowse.Text = CommonResources.LoglistenerBrowse;
      Text  = CommonResources.LoglistenerTitle;
    }

    // ---------------------------------------------------------------------
    // Public methods
    // ---------------------------------------------------------------------
    /// <summary>
    /// The log file output type.
    /// </summary>
    internal String LogFileType
    {
      get
      {
        return (String)m_comboBoxOutputTypes.SelectedItem;
      }
    }

    /// <summary>
    /// The log file path.
    /// </summary>
    internal String LogFilePath
    {
      get
      {
        return m_textBoxPath.Text;
      }
    }



    // ---------------------------------------------------------------------
    // Private event handlers
    // ---------------------------------------------------------------------
    /// <summary>
    /// Handle the 'Browse' button click event.
    /// </summary>
    private void HandleBrowseButtonClick(
      Object   sender, 
      EventArgs  e)
    {
      SafeEventHandler.Invoke(() => BrowseForFile());
    }
    private void BrowseForFile()
    {
      String curPath = LogFilePath;

      using (SaveFileDialog sfd = new SaveFileDialog())
      {
        // bug 7036573 - restore current platform-specific directory when closed
        sfd.RestoreDirectory = true;

        // A bare name such as the default has no directory part, so only the file name carries
        // into the save dialog.
        sfd.InitialDirectory = String.IsNullOrEmpty(curPath) ? String.Empty : Path.GetDirectoryName(curPath);
        sfd.FileName         = Path.GetFileName(curPath);
        sfd.Title            = CommonResources.LoglistenerSavetitle;
        sfd.Filter           = GetFilterForType(LogFileType);
        // Filter indices are 1-based, so this preselects the format-specific pair rather than All
        // files.
        sfd.FilterIndex      = 1;

        // only update this field if the user doesn't cancel the dialog
        if ( sfd.ShowDialog(ParentWindow.GetInstance) == DialogResult.OK )
        {
          // Keeps the full path the user chose; the format in the combo box is not changed even if
          // the chosen extension differs.
          m_textBoxPath.Text = sfd.FileName;
        }
      }
    }


    // ---------------------------------------------------------------------
    // Private utilities          
    // ---------------------------------------------------------------------
    /// <summary>
    /// Create a 'Save As' filter string based on the selected 
    /// log file type.
    /// </summary>
    private static String GetFilterForType(
      String type)
    {
      // Exact, case-sensitive match against the combo items; any other value, such as a renamed
      // item, throws ArgumentException.
      if ( type.Equals("Text") )
      {
        return FileFilter.BuildString(FileFilterType.Text, FileFilterType.All);
      }
      else if ( type.Equals("XML") )
      {
        return FileFilter.BuildString(FileFilterType.Xml, FileFilterType.All);
      }

      throw new System.ArgumentException("Unexpected type: " + type);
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
      m_btnOK = new Button();
      m_btnCancel = new Button();
      m_labelType = new Label();
      m_labelPath = new Label();
      m_comboBoxOutputTypes = new ComboBox();
      m_textBoxPath = new TextBox();
      m_buttonBrowse = new Button();
      m_tableLayoutPanel = new TableLayoutPanel();
      m_flowLayoutPanelLogPath = new FlowLayoutPanel();
      m_tableLayoutPanel.SuspendLayout();
      m_flowLayoutPanelLogPath.SuspendLayout();
      SuspendLayout();
      // 
      // m_btnOK
      // 
      m_btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      m_btnOK.DialogResult = DialogResult.OK;
      m_btnOK.Location = new Point(216, 81);
      m_btnOK.MinimumSize = new Size(75, 23);
      m_btnOK.Name = "m_btnOK";
      m_btnOK.Size = new Size(75, 23);
      m_btnOK.TabIndex = 1;
      m_btnOK.Text = "OK";
      m_btnOK.UseVisualStyleBackColor = true;
      // 
      // m_btnCancel
      // 
      m_btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      m_btnCancel.DialogResult = DialogResult.Cancel;
      m_btnCancel.Location = new Point(297, 81);
      m_btnCancel.MinimumSize = new Size(75, 23);
      m_btnCancel.Name = "m_btnCancel";
      m_btnCancel.Size = new Size(75, 23);
      m_btnCancel.TabIndex = 2;
      m_btnCancel.Text = "Cancel";
      m_btnCancel.UseVisualStyleBackColor = true;
      // 
      // m_labelType
      // 
      m_labelType.Anchor = AnchorStyles.Left;
      m_labelType.AutoSize = true;
      m_labelType.Location = new Point(0, 8);
      m_labelType.Margin = new Padding(0, 0, 3, 0);
      m_labelType.Name = "m_labelType";
      m_labelType.Size = new Size(69, 13);
      m_labelType.TabIndex = 0;
      m_labelType.Text = "Output Type:";
      m_labelType.TextAlign = ContentAlignment.MiddleLeft;
      // 
      // m_labelPath
      // 
      m_labelPath.Anchor = AnchorStyles.Left;
      m_labelPath.AutoSize = true;
      m_labelPath.Location = new Point(0, 38);
      m_labelPath.Margin = new Padding(0, 0, 3, 0);
      m_labelPath.Name = "m_labelPath";
      m_labelPath.Size = new Size(72, 13);
      m_labelPath.TabIndex = 2;
      m_labelPath.Text = "Log File Path:";
      m_labelPath.TextAlign = ContentAlignment.MiddleLeft;
      // 
      // m_comboBoxOutputTypes
      // 
      m_comboBoxOutputTypes.Anchor = AnchorStyles.Left;
      m_comboBoxOutputTypes.DropDownStyle = ComboBoxStyle.DropDownList;
      m_comboBoxOutputTypes.FormattingEnabled = true;
      m_comboBoxOutputTypes.Location = new Point(78, 4);
      m_comboBoxOutputTypes.Name = "m_comboBoxOutputTypes";
      m_comboBoxOutputTypes.Size = new Size(121, 21);
      m_comboBoxOutputTypes.TabIndex = 1;
      // 
      // m_textBoxPath
      // 
      m_textBoxPath.Anchor = AnchorStyles.Left;
      m_textBoxPath.Location = new Point(3, 4);
      m_textBoxPath.Name = "m_textBoxPath";
      m_textBoxPath.Size = new Size(200, 20);
      m_textBoxPath.TabIndex = 0;
      m_textBoxPath.Text = "adfdi-log.txt";
      // 
      // m_buttonBrowse
      // 
      m_buttonBrowse.Anchor = AnchorStyles.None;
      m_buttonBrowse.AutoSize = true;
      m_buttonBrowse.Location = new Point(211, 3);
      m_buttonBrowse.Margin = new Padding(5, 3, 11, 3);
      m_buttonBrowse.MinimumSize = new Size(75, 23);
      m_buttonBrowse.Name = "m_buttonBrowse";
      m_buttonBrowse.Size = new Size(75, 23);
      m_buttonBrowse.TabIndex = 1;
      m_buttonBrowse.Text = "Browse...";
      m_buttonBrowse.UseVisualStyleBackColor = true;
      m_buttonBrowse.Click += new EventHandler(HandleBrowseButtonClick);
      // 
      // m_tableLayoutPanel
      // 
      m_tableLayoutPanel.AutoSize = true;
      m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_tableLayoutPanel.ColumnCount = 2;
      m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
      m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
      m_tableLayoutPanel.Controls.Add(m_labelType, 0, 0);
      m_tableLayoutPanel.Controls.Add(m_labelPath, 0, 1);
      m_tableLayoutPanel.Controls.Add(m_comboBoxOutputTypes, 1, 0);
      m_tableLayoutPanel.Controls.Add(m_flowLayoutPanelLogPath, 1, 1);
      m_tableLayoutPanel.Location = new Point(12, 12);
      m_tableLayoutPanel.Name = "m_tableLayoutPanel";
      m_tableLayoutPanel.RowCount = 2;
      m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
      m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
      m_tableLayoutPanel.Size = new Size(372, 60);
      m_tableLayoutPanel.TabIndex = 0;
      // 
      // m_flowLayoutPanelLogPath
      // 
      m_flowLayoutPanelLogPath.Anchor = AnchorStyles.Left;
      m_flowLayoutPanelLogPath.AutoSize = true;
      m_flowLayoutPanelLogPath.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_flowLayoutPanelLogPath.Controls.Add(m_textBoxPath);
      m_flowLayoutPanelLogPath.Controls.Add(m_buttonBrowse);
      m_flowLayoutPanelLogPath.Location = new Point(75, 30);
      m_flowLayoutPanelLogPath.Margin = new Padding(0);
      m_flowLayoutPanelLogPath.Name = "m_flowLayoutPanelLogPath";
      m_flowLayoutPanelLogPath.Size = new Size(297, 29);
      m_flowLayoutPanelLogPath.TabIndex = 3;
      // 
      // AddLogListener
      // 
      AcceptButton = m_btnOK;
      AccessibleRole = AccessibleRole.Dialog;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      AutoSize = true;
      CancelButton = m_btnCancel;
      ClientSize = new Size(384, 116);
      Controls.Add(m_tableLayoutPanel);
      Controls.Add(m_btnOK);
      Controls.Add(m_btnCancel);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "AddLogListener";
      ShowIcon = false;
      ShowInTaskbar = false;
      Text = "Add New Temporary Logging Output File";
      m_tableLayoutPanel.ResumeLayout(false);
      m_tableLayoutPanel.PerformLayout();
      m_flowLayoutPanelLogPath.ResumeLayout(false);
      m_flowLayoutPanelLogPath.PerformLayout();
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
