/*
 * Modal dialog that shows one object in a property grid, under a caller-supplied title and prompt,
 * with OK and Cancel buttons that close it with the matching result. Setting the object also
 * subscribes to the change service reached through the object's site, when there is one. After
 * that, a ComponentChanged event for that same object makes the grid refresh, so it shows values
 * that were changed elsewhere, for example by a verb.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  sealed class BasePropertyEditorDialog : Form
  {
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      if (disposing && (m_comSvc != null))
      {
        m_comSvc.ComponentChanged -= new System.ComponentModel.Design.ComponentChangedEventHandler(HandleComponentChanged);
        m_comSvc = null;
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.m_btnOK = new System.Windows.Forms.Button();
      this.m_lblPrompt = new System.Windows.Forms.Label();
      this.m_btnCancel = new System.Windows.Forms.Button();
      this.m_propertyGrid = new System.Windows.Forms.PropertyGrid();
      this.SuspendLayout();
      // 
      // m_btnOK
      // 
      this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.m_btnOK.Location = new System.Drawing.Point(490, 431);
      this.m_btnOK.Name = "m_btnOK";
      this.m_btnOK.Size = new System.Drawing.Size(75, 23);
      this.m_btnOK.TabIndex = 0;
      this.m_btnOK.UseVisualStyleBackColor = true;
      // 
      // m_lblPrompt
      // 
      this.m_lblPrompt.AutoSize = true;
      this.m_lblPrompt.Location = new System.Drawing.Point(12, 9);
      this.m_lblPrompt.Name = "m_lblPrompt";
      this.m_lblPrompt.Size = new System.Drawing.Size(0, 13);
      this.m_lblPrompt.TabIndex = 2;
      // 
      // m_btnCancel
      // 
      this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_btnCancel.Location = new System.Drawing.Point(571, 431);
      this.m_btnCancel.Name = "m_btnCancel";
      this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
      this.m_btnCancel.TabIndex = 17;
      this.m_btnCancel.UseVisualStyleBackColor = true;
      // 
      // m_propertyGrid
      // 
      this.m_propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_propertyGrid.Location = new System.Drawing.Point(13, 26);
      this.m_propertyGrid.Name = "m_propertyGrid";
      this.m_propertyGrid.Size = new System.Drawing.Size(633, 399);
      this.m_propertyGrid.TabIndex = 18;
      // 
      // BasePropertyEditorDialog
      // 
      this.AcceptButton = this.m_btnOK;
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.m_btnCancel;
      this.ClientSize = new System.Drawing.Size(658, 466);
      this.Controls.Add(this.m_propertyGrid);
      this.Controls.Add(this.m_btnCancel);
      this.Controls.Add(this.m_lblPrompt);
      this.Controls.Add(this.m_btnOK);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(300, 300);
      this.Name = "BasePropertyEditorDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    internal BasePropertyEditorDialog(string title, string prompt, Object selectedObject)
    {
      InitializeComponent();
      MsgUtils.ConfigureCulture(this);
      MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
      Text = title;
      m_lblPrompt.Text = prompt;

      // Set last because the setter writes to the grid, which must already exist after
      // InitializeComponent.
      SelectedObject = selectedObject;
    }

    internal Object SelectedObject
    {
      get { return m_selectedObject; }
      private set
      {
        m_selectedObject = value;
        m_propertyGrid.SelectedObject = m_selectedObject;
        HookComponentChangedEvent();
      }
    }

    /// <summary>
    /// If any link is missing (not a component, no site, or no change service), the method returns
    /// quietly and the grid never refreshes on its own.
    /// </summary>
    private void HookComponentChangedEvent()
    {
      var comp = SelectedObject as System.ComponentModel.IComponent;
      if (comp == null)
      {
        return;
      }
      var site = comp.Site;
      if (site == null)
      {
        return;
      }
      var comSvc = (System.ComponentModel.Design.IComponentChangeService)
        site.GetService(typeof(System.ComponentModel.Design.IComponentChangeService));
      if (comSvc == null)
      {
        return;
      }
      comSvc.ComponentChanged += new System.ComponentModel.Design.ComponentChangedEventHandler(HandleComponentChanged);
      m_comSvc = comSvc;
    }

    void HandleComponentChanged(object sender,
      System.ComponentModel.Design.ComponentChangedEventArgs e)
    {
      if (e == null)
      {
        return;
      }

      SafeEventHandler.Invoke(() =>
                               {
                                 // The service can report changes to other objects; those are
                                 // ignored, and only an Equals match with the shown object
                                 // triggers a refresh.
                                 if ((e.Component != null) && e.Component.Equals(SelectedObject))
                                 {
                                   m_propertyGrid.Refresh();
                                 }
                               });
    }

    #region Private Fields

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button m_btnOK;
    private System.Windows.Forms.Label m_lblPrompt;
    private System.Windows.Forms.PropertyGrid m_propertyGrid;
    private System.Windows.Forms.Button m_btnCancel;

    private Object m_selectedObject;
    private System.ComponentModel.Design.IComponentChangeService m_comSvc;
    #endregion
  }
}
