/*
 * Shows a modal dialog with a drop-down of the trace levels from LogHelper.LevelList, preselected
 * to the level passed in, and exposes the user's pick through Level. Constructor order matters:
 * controls are created, captions localized, and only then is the list bound.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using oracle.adf.client.windows.common.res;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.common.logging
{
  /// <summary>
  /// A UI control to support modal dialog that lets the user set the
  /// trace level for a tracing instance.
  /// </summary>
  internal sealed class SetLoggingLevel : Form
  {
    // =======================================================================
    // Controls
    // =======================================================================
    private IContainer components;
    private Label      m_lblPrompt;
    private Button     m_btnOK;
    private Button     m_btnCancel;
    /// <summary>
    /// Bound to LevelList, so its items are key-value pairs rather than strings.
    /// </summary>
    private ComboBox   m_levelComboBox;

    // ---------------------------------------------------------------------
    // Constructor 
    // ---------------------------------------------------------------------
    internal SetLoggingLevel(
      SourceLevels  sourceLevel)
    {
      InitializeComponent();
      Localize();
      InitializeChoiceList(sourceLevel);
    }

    /// <summary>
    /// Localize the elements in this control based on configured culture.
    /// </summary>
    private void Localize()
    {
      MsgUtils.ConfigureCulture(this);
      MsgUtils.AdjustMaxWidthToScreen(m_lblPrompt);
      MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
      m_lblPrompt.Text = CommonResources.LoglevelPrompt;
      Text             = CommonResources.LoglevelTitle;
    }

    private void InitializeChoiceList(
      SourceLevels sourceLevel)
    {
      // Binding the shared array shows the levels in the array's order, Critical through Verbose
      // with Off last.
      m_levelComboBox.DataSource    = LogHelper.LevelList;
      m_levelComboBox.DisplayMember = "Value";
      // DisplayMember shows each pair's name while ValueMember makes SelectedValue the
      // SourceLevels key.
      m_levelComboBox.ValueMember   = "Key";
      // Selects the entry whose key equals the current level; SourceLevels.Warning, for example,
      // selects the "Warning" row.
      m_levelComboBox.SelectedValue = sourceLevel;
    }

    // ---------------------------------------------------------------------
    // Public methods
    // ---------------------------------------------------------------------
    internal SourceLevels Level
    {
      get
      {
        // Unboxes the Key of the selected pair, so after OK the caller gets a SourceLevels value
        // straight from LevelList.
        return (SourceLevels)m_levelComboBox.SelectedValue;
      }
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
      m_lblPrompt = new Label();
      m_btnOK = new Button();
      m_btnCancel = new Button();
      m_levelComboBox = new ComboBox();
      SuspendLayout();
      // 
      // m_lblPrompt
      // 
      m_lblPrompt.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      m_lblPrompt.AutoEllipsis = true;
      m_lblPrompt.AutoSize = true;
      m_lblPrompt.Location = new Point(12, 12);
      m_lblPrompt.Margin = new Padding(3, 3, 10, 3);
      m_lblPrompt.MaximumSize = new Size(500, 0);
      m_lblPrompt.MinimumSize = new Size(200, 0);
      m_lblPrompt.Name = "m_lblPrompt";
      m_lblPrompt.Size = new Size(223, 13);
      m_lblPrompt.TabIndex = 0;
      m_lblPrompt.Text = "Set Temporary Logging Output Level:";
      // 
      // m_btnOK
      // 
      m_btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      m_btnOK.DialogResult = DialogResult.OK;
      m_btnOK.Location = new Point(156, 66);
      m_btnOK.Name = "m_btnOK";
      m_btnOK.Size = new Size(75, 23);
      m_btnOK.TabIndex = 2;
      m_btnOK.Text = "OK";
      m_btnOK.UseVisualStyleBackColor = true;
      // 
      // m_btnCancel
      // 
      m_btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      m_btnCancel.DialogResult = DialogResult.Cancel;
      m_btnCancel.Location = new Point(237, 66);
      m_btnCancel.Name = "m_btnCancel";
      m_btnCancel.Size = new Size(75, 23);
      m_btnCancel.TabIndex = 3;
      m_btnCancel.Text = "Cancel";
      m_btnCancel.UseVisualStyleBackColor = true;
      // 
      // m_levelComboBox
      // 
      m_levelComboBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      m_levelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      m_levelComboBox.FormattingEnabled = true;
      m_levelComboBox.Location = new Point(31, 31);
      m_levelComboBox.Name = "m_levelComboBox";
      m_levelComboBox.Size = new Size(121, 21);
      m_levelComboBox.TabIndex = 1;
      // 
      // SetLoggingLevel
      // 
      AcceptButton = m_btnOK;
      AccessibleRole = AccessibleRole.Dialog;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      AutoSize = true;
      CancelButton = m_btnCancel;
      ClientSize = new Size(324, 101);
      Controls.Add(m_levelComboBox);
      Controls.Add(m_btnOK);
      Controls.Add(m_btnCancel);
      Controls.Add(m_lblPrompt);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      MinimumSize = new Size(300, 133);
      Name = "SetLoggingLevel";
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Logging Output Level";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
