/*
 * Modal tree picker over page definition bindings. Its OK button, double-click and SelectedNode
 * all defer to a caller-supplied predicate that decides which nodes may be chosen. The constructor
 * fills the tree from the bindings, selects and expands the first root, and enables OK from the
 * predicate. The caller reads SelectedNode after ShowDialog returns OK.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    //
    // Common machinery for dialogs used to select tree and list nodes and attributes.
    // Basically, though, it allows nodes to be selected.
    //
    internal sealed partial class SelectBindingDialog : AdfdiForm
    {
        internal SelectBindingDialog(List<PageDefBinding> bindings, string title,
                                     IsInsertableNodeDelegate isInsertableNodeMethod)
        {
            // Stored before InitializeComponent and the first selection, because selecting a node
            // raises AfterSelect, which calls the predicate through UpdateButtons.
            m_isInsertableNodeMethod = isInsertableNodeMethod;
            InitializeComponent();
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);

            this.Text = title;
            m_treeView.Initialize();
            m_treeView.PopulateWithBindings(bindings, false);
            if (m_treeView.Nodes.Count > 0)
            {
                m_treeView.SelectedNode = m_treeView.Nodes[0];
                m_treeView.SelectedNode.ExpandAll();
            }
            // Also covers an empty binding list: with no selected node IsInsertableNode returns
            // false and OK stays disabled.
            UpdateButtons();
            MsgUtils.ConfigureCulture(this);
            m_treeView.RightToLeftLayout = CultureUtil.IsRightToLeft();
            PreAutoCloseAction = TestPickNode;
        }

        internal TreeNode SelectedNode
        {
            get
            {
                TreeNode node = m_treeView.SelectedNode;
                // Null for a rejected selection, so callers never receive a node the predicate
                // refused.
                if (node == null || !IsInsertableNode(node))
                    return null;
                return node;
            }
        }

        private void UpdateButtons()
        {
            m_btnOK.Enabled = IsInsertableNode(m_treeView.SelectedNode);
        }

        private bool IsInsertableNode(TreeNode node)
        {
            if (node == null)
            {
                return false;
            }
            return m_isInsertableNodeMethod(node);
        }

        private void HandleNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                // Double-clicking a node the predicate rejects leaves the dialog open.
                if (IsInsertableNode(m_treeView.SelectedNode))
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            });
        }

        private void HandleAfterSelect(object sender, TreeViewEventArgs e)
        {
            SafeEventHandler.Invoke(UpdateButtons);
        }

        // this won't be covered by testing since it only executes in test mode
        [ExcludeFromCodeCoverage]
        private void TestPickNode()
        {
            string nodeName;
            if (ClientInfo.Instance.Headless.Properties.TryGetValue("SelectBindingDialog.SelectNode", out nodeName))
            {
                // Find searches all levels by node Name and the first match is selected. This runs
                // only from the headless auto-close hook.
                m_treeView.SelectedNode = m_treeView.Nodes.Find(nodeName, true)[0];
                Logger.CommonLogger.LogInfo("Selected {0}", m_treeView.SelectedNode.Name);
            }
        }

        /// <summary>
        /// Returns true when the node may be chosen. Within this dialog it is never called with
        /// null.
        /// </summary>
        internal delegate bool IsInsertableNodeDelegate(TreeNode node);

    }
}
