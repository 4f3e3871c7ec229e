/*
 * Lets the user pick one action to run on a table component of the current worksheet.
 * InitializeMethodList fills a two-level tree: each component whose loaded definition is a
 * BaseTableDef becomes a root node tagged with its definition cache, and each action name from
 * TableAction.GetActions becomes a child node tagged with that string. A string tag is what marks
 * a selectable method, so it drives the OK button, closing on double-click and the ComponentAction
 * getter, which pairs the method with its parent's ComponentId. PickComponentAction preselects an
 * existing action, shows the dialog modally and returns the new choice, or null on cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  /// <summary>
  /// Custom Dialog for choosing a component method to execute.
  /// </summary>
  internal sealed class SelectComponentMethodDialog
    : System.Windows.Forms.Form
  {
    /// <summary>
    /// Maps the runtime type behind a node to its image key. Every definition cache type that
    /// reaches SetNodeImages needs an entry, because the dictionary indexer throws
    /// KeyNotFoundException for an absent key.
    /// </summary>
    static readonly Dictionary<Type, string> s_mapType2ImageKey = new Dictionary<Type, string>
      {
        { typeof(TableDefCache), "table.png" },
        { typeof(ReadOnlyTableDefCache), "table.png" },
        { typeof(string), "method.png" },
      };

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button m_btnOK;
    private System.Windows.Forms.Label m_lblChooseMethod;
    private System.Windows.Forms.Button m_btnCancel;
    private System.Windows.Forms.TreeView m_treeComponentMethods;

    /// <summary>
    /// Dispose the member components of this form.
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


    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.m_btnOK = new System.Windows.Forms.Button();
      this.m_lblChooseMethod = new System.Windows.Forms.Label();
      this.m_btnCancel = new System.Windows.Forms.Button();
      this.m_treeComponentMethods = new System.Windows.Forms.TreeView();
      this.SuspendLayout();
      //
      // m_btnOK
      //
      this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.m_btnOK.Location = new System.Drawing.Point(217, 333);
      this.m_btnOK.Name = "m_btnOK";
      this.m_btnOK.Size = new System.Drawing.Size(75, 23);
      this.m_btnOK.TabIndex = 2;
      this.m_btnOK.UseVisualStyleBackColor = true;
      //
      // m_lblChooseMethod
      //
      this.m_lblChooseMethod.AutoEllipsis = true;
      this.m_lblChooseMethod.AutoSize = true;
      this.m_lblChooseMethod.Location = new System.Drawing.Point(12, 9);
      this.m_lblChooseMethod.Name = "m_lblChooseMethod";
      this.m_lblChooseMethod.Size = new System.Drawing.Size(0, 13);
      this.m_lblChooseMethod.TabIndex = 0;
      //
      // m_btnCancel
      //
      this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_btnCancel.Location = new System.Drawing.Point(298, 333);
      this.m_btnCancel.Name = "m_btnCancel";
      this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
      this.m_btnCancel.TabIndex = 3;
      this.m_btnCancel.UseVisualStyleBackColor = true;
      //
      // m_treeComponentMethods
      //
      this.m_treeComponentMethods.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_treeComponentMethods.HideSelection = false;
      this.m_treeComponentMethods.Location = new System.Drawing.Point(12, 25);
      this.m_treeComponentMethods.Name = "m_treeComponentMethods";
      this.m_treeComponentMethods.Size = new System.Drawing.Size(361, 302);
      this.m_treeComponentMethods.TabIndex = 1;
      this.m_treeComponentMethods.DoubleClick += new System.EventHandler(this.HandleDoubleClick);
      this.m_treeComponentMethods.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.HandleAfterSelect);
      //
      // SelectComponentMethodDialog
      //
      this.AcceptButton = this.m_btnOK;
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.m_btnCancel;
      this.ClientSize = new System.Drawing.Size(385, 368);
      this.Controls.Add(this.m_treeComponentMethods);
      this.Controls.Add(this.m_btnCancel);
      this.Controls.Add(this.m_lblChooseMethod);
      this.Controls.Add(this.m_btnOK);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(391, 200);
      this.Name = "SelectComponentMethodDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    internal SelectComponentMethodDialog(WorkbookDesigner designer)
    {
      this.InitializeComponent();

      MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
      m_lblChooseMethod.Text = DTResources.DialogsChooseComponentMethod;
      this.Text = DTResources.DialogsChooseComponentMethodTitle;

      // The tree is filled before UpdateButtons runs, so OK starts disabled because no node is
      // selected yet.
      this.InitializeMethodList(designer);
      this.UpdateButtons();
      this.m_treeComponentMethods.Focus();

      // Use the right UI resources for the language.
      MsgUtils.ConfigureCulture(this);
      m_treeComponentMethods.RightToLeftLayout = CultureUtil.IsRightToLeft();
      MsgUtils.AdjustMaxWidthToScreen(m_lblChooseMethod);
    }

    internal ComponentAction ComponentAction
    {
      get
      {
        if(!this.IsCurrentComponentMethod)
          return null;

        var action = new ComponentAction();
        var currentNode = m_treeComponentMethods.SelectedNode;
        // This works because a string-tagged node is only ever created as a child of a component
        // node whose Tag is the definition cache.
        action.ComponentID = (currentNode.Parent.Tag as CellComponentDefCache).ComponentId;
        action.Method = currentNode.Tag as string;
        return action;
      }
      set
      {
        // Matches the component id and method name ignoring case. Selecting the node raises
        // AfterSelect, which enables OK; with no match the selection stays as it was.
        foreach(TreeNode componentNode in m_treeComponentMethods.Nodes)
        {
          if((componentNode.Tag as CellComponentDefCache).ComponentId.Equals(value.ComponentID, StringComparison.OrdinalIgnoreCase))
          {
            foreach(TreeNode methodNode in componentNode.Nodes)
            {
              if((methodNode.Tag as string).Equals(value.Method, StringComparison.OrdinalIgnoreCase))
              {
                m_treeComponentMethods.SelectedNode = methodNode;
                break;
              }
            }
          }
        }
      }
    }

    internal static ComponentAction PickComponentAction(ComponentAction componentAction)
    {
      using(var dialog = new SelectComponentMethodDialog(PropertySheetUtils.DesignerInstanceForEditors))
      {
        // Preselection needs both an id and a method; otherwise the dialog opens with nothing
        // selected.
        if(!string.IsNullOrEmpty(componentAction.ComponentID)
            && !string.IsNullOrEmpty(componentAction.Method))
        {
          dialog.ComponentAction = componentAction;
        }

        var result = dialog.ShowDialog(ParentWindow.GetInstance);
        // The result is read before the using block disposes the form, while the tree still holds
        // the selection.
        if(result == System.Windows.Forms.DialogResult.OK)
          return dialog.ComponentAction;
      }
      return null;
    }

    private void InitializeMethodList(WorkbookDesigner designer)
    {
      this.InitializeImages();

      m_treeComponentMethods.BeginUpdate();
      m_treeComponentMethods.Nodes.Clear();
      foreach(var compDefCache in designer.WorksheetManager.CurrentWorksheet.DefCache.ValidComponents)
      {
        var compDef = compDefCache.GetLoadedCompDef() as BaseTableDef;
        if (compDef == null)
          continue;

        var annotation = compDef.Annotation;
        var componentNode = new TreeNode();
        componentNode.Tag = compDefCache;
        // The label is the id plus the annotation in parentheses, e.g. id T1 with annotation Sales
        // shows as "T1 (Sales)", and without an annotation only "T1".
        componentNode.Text = string.Format("{0}{1}", compDefCache.ComponentId, (annotation == null ? string.Empty : string.Format(" ({0})", annotation)));
        SetNodeImages(componentNode, compDefCache.GetType());
        m_treeComponentMethods.Nodes.Add(componentNode);
        foreach(var actionName in TableAction.GetActions(compDef.GetType()))
        {
          var methodNode = new TreeNode();
          methodNode.Tag = actionName;
          methodNode.Text = actionName;
          SetNodeImages(methodNode, typeof(string));
          componentNode.Nodes.Add(methodNode);
        }
      }
      // With several components the tree starts collapsed, so the user scans the list of tables;
      // with one component or none it is expanded, so the actions show at once.
      if(m_treeComponentMethods.Nodes.Count > 1)
      {
        m_treeComponentMethods.CollapseAll();
      }
      else
      {
        m_treeComponentMethods.ExpandAll();
      }
      m_treeComponentMethods.EndUpdate();
    }

    private void InitializeImages()
    {
      this.m_treeComponentMethods.ImageList = DesignerImages.ImageList;
    }

    private static void SetNodeImages(TreeNode node, Type type)
    {
      string imageKey;
      s_mapType2ImageKey.TryGetValue(type, out imageKey);
      if (imageKey != null)
      {
        node.ImageKey = imageKey;
        node.SelectedImageKey = imageKey;
      }
    }

    private void UpdateButtons()
    {
      m_btnOK.Enabled = this.IsCurrentComponentMethod;
    }

    private bool IsCurrentComponentMethod
    {
      // Only method nodes carry a string Tag and component nodes carry their definition cache, so
      // selecting a component never counts as a choice.
      get { return (m_treeComponentMethods.SelectedNode != null) && (m_treeComponentMethods.SelectedNode.Tag is String); }
    }
    private void HandleAfterSelect(object sender, TreeViewEventArgs e)
    {
      SafeEventHandler.Invoke(() => this.UpdateButtons());
    }

    private void HandleDoubleClick(object sender, EventArgs e)
    {
      SafeEventHandler.Invoke(() =>
      {
        // Double-clicking a component node is ignored here, which leaves the tree's own expand or
        // collapse behavior in place.
        if(!this.IsCurrentComponentMethod)
          return;

        this.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.Close();
      });
    }
  }
}
