/*
 * Shows a prompt and a list of UI palette items drawn with icons, and after the caller shows it
 * modally, returns the chosen item through SelectedItem. OK is enabled only while a list entry is
 * selected, and double-clicking a selected entry closes the dialog with OK. For headless runs,
 * HeadlessAutoSelect is registered as the base form's PreAutoCloseAction and picks an index from a
 * configured property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  /// <summary>
  /// Dialog for selecting a UIComponent from a list of items.
  /// </summary>
  internal sealed class SelectUIComponentDialog
    : AdfdiForm
  {
    private System.ComponentModel.IContainer components;
    private UIComponentListBox m_lbItems;
    private System.Windows.Forms.Label m_lblPrompt;
    private System.Windows.Forms.Button m_btnOK;
    private System.Windows.Forms.Button m_btnCancel;

    /// <summary>
    /// Dispose the member components of this form.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if(disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.m_lbItems = new UIComponentListBox();
      this.m_lblPrompt = new System.Windows.Forms.Label();
      this.m_btnOK = new System.Windows.Forms.Button();
      this.m_btnCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // m_lbItems
      // 
      this.m_lbItems.FormattingEnabled = true;
      this.m_lbItems.Location = new System.Drawing.Point(13, 36);
      this.m_lbItems.Name = "m_lbItems";
      this.m_lbItems.Size = new System.Drawing.Size(267, 186);
      this.m_lbItems.TabIndex = 1;
      this.m_lbItems.SelectedIndexChanged += new System.EventHandler(this.HandleSelectedIndexChanged);
      this.m_lbItems.DoubleClick += new System.EventHandler(this.HandleDoubleClick);
      // 
      // m_lblPrompt
      // 
      this.m_lblPrompt.AutoSize = true;
      this.m_lblPrompt.Location = new System.Drawing.Point(13, 13);
      this.m_lblPrompt.Name = "m_lblPrompt";
      this.m_lblPrompt.Size = new System.Drawing.Size(0, 13);
      this.m_lblPrompt.TabIndex = 0;
      // 
      // m_btnOK
      // 
      this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.m_btnOK.Location = new System.Drawing.Point(124, 231);
      this.m_btnOK.Name = "m_btnOK";
      this.m_btnOK.Size = new System.Drawing.Size(75, 23);
      this.m_btnOK.TabIndex = 2;
      this.m_btnOK.UseVisualStyleBackColor = true;
      // 
      // m_btnCancel
      // 
      this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_btnCancel.Location = new System.Drawing.Point(205, 231);
      this.m_btnCancel.Name = "m_btnCancel";
      this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
      this.m_btnCancel.TabIndex = 3;
      this.m_btnCancel.UseVisualStyleBackColor = true;
      // 
      // SelectUIComponentDialog
      // 
      this.AcceptButton = this.m_btnOK;
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.m_btnCancel;
      this.ClientSize = new System.Drawing.Size(292, 266);
      this.Controls.Add(this.m_btnCancel);
      this.Controls.Add(this.m_btnOK);
      this.Controls.Add(this.m_lblPrompt);
      this.Controls.Add(this.m_lbItems);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SelectUIComponentDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    /// <summary>
    /// Leaves the captions, prompt and list empty; the other constructor is the one that fills the
    /// dialog.
    /// </summary>
    internal SelectUIComponentDialog()
    {
      this.InitializeComponent();
    }

    internal SelectUIComponentDialog(List<UIComponentPaletteItem> items, string prompt)
    {
      this.InitializeComponent();

      MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
      MsgUtils.ConfigureCulture(this);
      this.Text = DTResources.DialogsChooseComponentTitle;

      m_lblPrompt.Text = prompt;
      // Populate replaces the items, so UpdateButtons after it sees no selection and disables OK.
      m_lbItems.Populate(items);
      this.UpdateButtons();
      this.PreAutoCloseAction = this.HeadlessAutoSelect;
    }

    internal UIComponentPaletteItem SelectedItem
    {
      // Null when nothing is selected.
      get { return m_lbItems.SelectedItem as UIComponentPaletteItem; }
    }

    private void HandleDoubleClick(object sender, EventArgs e)
    {
      SafeEventHandler.Invoke(() =>
        {
          if(m_lbItems.SelectedIndex == -1)
            return;
          
          this.DialogResult = System.Windows.Forms.DialogResult.OK;
          this.Close();
        });
    }

    private void HandleSelectedIndexChanged(object sender, EventArgs e)
    {
      SafeEventHandler.Invoke(() => this.UpdateButtons());
    }

    private void UpdateButtons()
    {
      m_btnOK.Enabled = m_lbItems.SelectedIndex != -1;
    }
    
    [ExcludeFromCodeCoverage]
    private void HeadlessAutoSelect()
    {
      // force a change 
      m_lbItems.SelectedIndex = -1;
      // Passing through index 0 makes each assignment a real change, so SelectedIndexChanged fires
      // and UpdateButtons recomputes OK, ending with nothing selected.
      if(m_lbItems.Items.Count > 0)
      {
        m_lbItems.SelectedIndex = 0;
        m_lbItems.SelectedIndex = -1;
      }
      int index;
      // When the headless property is absent, the list stays unselected and OK stays disabled.
      if(ClientInfo.Instance.Headless.Properties.TryGetInt("SelectUIComponentDialog.HeadlessChoiceIndex", out index))
      {
        m_lbItems.SelectedIndex = index;
        Logger.CommonLogger.LogVerbose("Selected an item in headless mode. index: {0}", index);
      }
    }
  }
}
