/*
 * Lets the designer pick a method of a worksheet component, shown as a two-level tree. Each root
 * node is tagged with a component's MetadataSheetRow, and each child node is tagged with one of
 * its method names as a string. The constructor fills the tree from the metadata manager. From
 * then on the tag type drives everything: only a string tag counts as a selectable method, which
 * enables OK and lets a double-click accept. Reading ComponentAction combines the parent row's id
 * with the selected method name. Setting it preselects the node that matches.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// Worksheet method selection dialog, allows the user to select a component to invoke as a method from a list.
    /// </summary>
    sealed partial class SelectComponentMethodDialog : System.Windows.Forms.Form
    {
        #region Static Members

        /// <summary>
        /// A read-only & one-to-one mapping from a ComponentMetadata type to an image key.
        /// </summary>
        private static readonly Dictionary<Type, string> s_mapType2ImageKey = new Dictionary<Type, string>();

        /// <summary>
        /// A pair of ComponentMetadata type and image key: ComponentMetadata type is immediately followed by its image key.
        /// </summary>
        private static readonly object[] s_typeImageKeyPairs = new object[]
        {
            typeof (TableMetadata),                 "table.png",
            typeof (ReadOnlyTreeTableMetadata),     "table.png",
            typeof (string),                        "method.png",
        };

        /// <summary>
        /// Builds the mapping from ComponentMetadata type to image key out of the type and image key pairs.
        /// </summary>
        static SelectComponentMethodDialog()
        {
            // Walks the array two at a time: index i holds the type and i+1 its image key, so i=0
            // maps TableMetadata to "table.png" and i=4 maps string to "method.png"; a repeated
            // type would make Add throw.
            for (int i = 0; i < s_typeImageKeyPairs.Length; i += 2)
                s_mapType2ImageKey.Add(s_typeImageKeyPairs[i] as Type, s_typeImageKeyPairs[i + 1] as string);
        }

        #endregion Static Members

        #region Construction

        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        internal SelectComponentMethodDialog(ExcelWorksheet worksheet, DTMetadataMgr metadataMgr, string title, ImageList images)
        {
            // Controls must exist before their texts, items and layout are set below.
            this.InitializeComponent();
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
            this.m_lblChooseMethod.Text = DTResources.DialogsChooseComponentMethod;
            // A null title keeps the caption set by the form designer.
            if (title != null)
                this.Text = title;
            this.InitializeMethodList(worksheet, metadataMgr, images);
            // Runs after the tree is filled, so OK starts disabled unless a method node is already
            // selected.
            this.UpdateButtons();
            this.m_treeComponentMethods.Focus();

            MsgUtils.ConfigureCulture(this);
            // Right-to-left tree layout follows the current culture, applied after the form's
            // culture setup.
            m_treeComponentMethods.RightToLeftLayout = CultureUtil.IsRightToLeft();

            MsgUtils.AdjustMaxWidthToScreen(m_lblChooseMethod);
        }

        #endregion Construction

        /// <summary>
        /// The action picked when OK closed the dialog; Mono clears the tree's selection once the
        /// modal form has closed.
        /// </summary>
        private ComponentAction m_pickedAction;

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
                m_pickedAction = this.ComponentAction;
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Get the selected component method as a candidate(valid or invalid) component action.
        /// </summary>
        internal ComponentAction ComponentAction
        {
            get
            {
                if (m_pickedAction != null)
                    return m_pickedAction;
                // Returns null whenever the selection is a component node or nothing is selected.
                if (!this.IsCurrentComponentMethod)
                    return null;
                ComponentAction componentAction = new ComponentAction();
                TreeNode treeNode = m_treeComponentMethods.SelectedNode;
                // Method nodes are always children of a root tagged with a MetadataSheetRow, so
                // Parent is set here.
                componentAction.ComponentID = (treeNode.Parent.Tag as MetadataSheetRow).Id;
                componentAction.Method = (treeNode.Tag as string);
                return componentAction;
            }
            set
            {
                // Ids and method names are compared case-insensitively; break leaves only the
                // inner loop, so if several roots share the id, the last match is selected, and
                // with no match the selection is unchanged.
                foreach (TreeNode rootNode in m_treeComponentMethods.Nodes)
                {
                    MetadataSheetRow row = (rootNode.Tag as MetadataSheetRow);
                    if (row.Id.Equals(value.ComponentID, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (TreeNode leafNode in rootNode.Nodes)
                        {
                            if ((leafNode.Tag as string).Equals(value.Method, StringComparison.OrdinalIgnoreCase))
                            {
                                m_treeComponentMethods.SelectedNode = leafNode;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the component method list.
        /// </summary>
        private void InitializeMethodList(ExcelWorksheet worksheet, DTMetadataMgr metadataMgr, ImageList images)
        {
            // A null result leaves the tree empty and without images, so OK stays disabled.
            MetadataSheetRow[] metadataItems = metadataMgr.FindMethodMetadataItems(worksheet);

            if (metadataItems == null)
                return;

            // The image list is attached before nodes that refer to its keys are added.
            this.InitializeImages(images);

            // Redraw is suspended while the tree is cleared and rebuilt, and resumes at EndUpdate.
            this.m_treeComponentMethods.BeginUpdate();
            this.m_treeComponentMethods.Nodes.Clear();
            string annotation;
            foreach (MetadataSheetRow item in metadataItems)
            {
                // Rows with no methods get no node at all.
                if (item == null || item.ComponentMethods == null || item.ComponentMethods.Count == 0)
                    continue;

                // Only the two table row types carry an annotation; other rows are labelled by id
                // alone.
                if (item is TableMetadata)
                {
                    TableMetadata table = item as TableMetadata;
                    annotation = table.Table.Annotation;
                }
                else if (item is ReadOnlyTreeTableMetadata)
                {
                    ReadOnlyTreeTableMetadata table = item as ReadOnlyTreeTableMetadata;
                    annotation = table.Table.Annotation;
                }
                else
                    annotation = null;

                TreeNode node = new TreeNode();
                node.Tag = item;
                // Id "T1" with annotation "Orders" gives "T1 (Orders)"; with no annotation it
                // gives "T1".
                node.Text = string.Format("{0}{1}", item.Id, annotation == null ? string.Empty :
                    string.Format(" ({0})", annotation));
                // The image is chosen by the row's exact runtime type.
                SetNodeImages(node, item.GetType());
                this.m_treeComponentMethods.Nodes.Add(node);
                foreach (string method in item.ComponentMethods)
                {
                    // Null method names are skipped and get no node.
                    if (method == null)
                        continue;

                    TreeNode methodNode = new TreeNode();
                    methodNode.Tag = method;
                    methodNode.Text = method;
                    SetNodeImages(methodNode, typeof (string));
                    node.Nodes.Add(methodNode);
                }
            }
            // Expanded so every method is visible without opening its component.
            this.m_treeComponentMethods.ExpandAll();
            this.m_treeComponentMethods.EndUpdate();
        }

        /// <summary>
        /// Initializes the node images.
        /// </summary>
        private void InitializeImages(ImageList images)
        {
            this.m_treeComponentMethods.ImageList = images;
        }

        /// <summary>
        /// Set up the node image for the specified node and its ComponentMetadata type.
        /// </summary>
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

        /// <summary>
        /// Update the state of the OK button
        /// </summary>
        private void UpdateButtons()
        {
            // OK is allowed only while a method node is selected.
            m_btnOK.Enabled = this.IsCurrentComponentMethod;
        }

        /// <summary>
        /// Get a flag indicating whether the current selected node is appended with a method.
        /// </summary>
        private bool IsCurrentComponentMethod
        {
            // The tag type alone tells method nodes (string) from component nodes
            // (MetadataSheetRow).
            get { return this.m_treeComponentMethods.SelectedNode != null && this.m_treeComponentMethods.SelectedNode.Tag is string; }
        }

        private void HandleAfterSelect(object sender, TreeViewEventArgs e)
        {
            // Re-evaluates OK after every selection change.
            SafeEventHandler.Invoke(delegate { this.UpdateButtons(); });
        }

        private void HandleDoubleClick(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(delegate
            {
                // Double-clicking a component node does nothing, while a method node closes the
                // dialog as if OK were pressed.
                if (this.IsCurrentComponentMethod)
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            });
        }
    }
}
