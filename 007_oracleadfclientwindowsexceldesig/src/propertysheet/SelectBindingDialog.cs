/*
 * Shows a modal dialog in which the user picks one node from a tree of page-definition bindings,
 * and supplies the tree view that the expression builder also fills with components, resource
 * bundles, styles, workbook parameters, worksheet properties and spreadsheet function templates.
 * Every node is built through CreateTreeNode, which tags it with an EBTreeNode holding its kind
 * and, for binding nodes, the binding itself. The dialog never decides on its own what may be
 * chosen: a caller-supplied predicate is consulted on every selection change and double-click.
 * Images must be set up through Initialize before any Populate call so that binding types can be
 * mapped to icons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.common.ui;
using Button = System.Windows.Forms.Button;
using Action = System.Action;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// Modal picker over a bindings-only tree; OK stays disabled unless the current node passes the
    /// caller's predicate, and SelectedNode reports null for any node that does not.
    /// </summary>
    sealed internal class SelectBindingDialog : Form
    {
        /// <summary>
        /// Predicate supplied by the caller that decides whether a tree node can be chosen; it is
        /// never passed null because IsInsertableNode screens that case first.
        /// </summary>
        internal delegate bool IsInsertableNodeDelegate(TreeNode node);
        /// <summary>
        /// Invoked without a null check, so the constructor must receive a non-null delegate or the
        /// first selection change throws.
        /// </summary>
        private IsInsertableNodeDelegate m_isInsertableNodeMethod;

        private System.ComponentModel.IContainer components;
        private ExpressionBuilderTreeView m_treeView;
        private Button m_btnOK;
        private Button m_btnCancel;

        /// <summary>
        /// The delegate is stored before the tree is filled because selecting the first node raises
        /// AfterSelect, which runs UpdateButtons and so calls the predicate.
        /// </summary>
        internal SelectBindingDialog(
            System.Collections.Generic.List<PageDefBinding> bindings,
            Hashtable imageMap,
            string title,
            IsInsertableNodeDelegate isInsertableNodeMethod)
        {
            m_isInsertableNodeMethod = isInsertableNodeMethod;

            InitializeComponent();
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
            this.Text = title;
            // Images are built first so that PopulateWithBindings can resolve each binding type to
            // an icon index.
            m_treeView.Initialize(imageMap);
            // Passing false leaves out the hints subtrees, so only bindings and tree-binding node
            // definitions with their attributes appear.
            m_treeView.PopulateWithBindings(bindings, false);
            if (m_treeView.Nodes.Count > 0)
            {
                // Setting the selection raises AfterSelect, and ExpandAll then opens the whole
                // first binding subtree.
                m_treeView.SelectedNode = m_treeView.Nodes[0];
                m_treeView.SelectedNode.ExpandAll();
            }

            // Still needed when the tree is empty: no AfterSelect fires then, and this call
            // disables OK because the selection is null.
            UpdateButtons();
            MsgUtils.ConfigureCulture(this);
            m_treeView.RightToLeftLayout = CultureUtil.IsRightToLeft();
        }

        /// <summary>
        /// Filters the selection through the same predicate as the OK button, so callers get either
        /// a choosable node or null.
        /// </summary>
        internal TreeNode SelectedNode
        {
            get
            {
                if (m_pickedNode != null)
                    return m_pickedNode;
                TreeNode selectedNode = m_treeView.SelectedNode;

                if (null == selectedNode || !IsInsertableNode(selectedNode))
                {
                    return null;
                }

                return selectedNode;
            }
        }

        /// <summary>
        /// The node picked when OK closed the dialog; Mono clears the tree's selection once the
        /// modal form has closed.
        /// </summary>
        private TreeNode m_pickedNode;

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
                m_pickedNode = SelectedNode;
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Runs on every AfterSelect and once at construction, keeping OK in step with the current
        /// selection.
        /// </summary>
        private void UpdateButtons()
        {
            //for enabling and disabling expression builder OK button on attributes
            m_btnOK.Enabled = IsInsertableNode(m_treeView.SelectedNode);
        }

        /// <summary>
        /// Null guard so the caller's predicate only ever sees a real node; a null selection means
        /// "not insertable".
        /// </summary>
        private bool IsInsertableNode(TreeNode node)
        {
            if (null == node)
            {
                return false;
            }

            return m_isInsertableNodeMethod.Invoke(node);
        }

        /// <summary>
        /// Double-clicking a choosable node acts like OK; on any other node the dialog stays open.
        /// The check uses the tree's current selection rather than e.Node.
        /// </summary>
        private void HandleNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            SafeEventHandler.Invoke(new Action(delegate
            {
                if (IsInsertableNode(m_treeView.SelectedNode))
                {
                DialogResult = DialogResult.OK;
                Close();
            }
            })
            );

        }

        /// <summary>
        /// Re-evaluates the OK button after each selection change.
        /// </summary>
        private void HandleAfterSelect(object sender, TreeViewEventArgs e)
        {
            SafeEventHandler.Invoke(
                new Action(UpdateButtons)
                );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_btnOK = new System.Windows.Forms.Button();
            m_btnCancel = new System.Windows.Forms.Button();
            m_treeView = new oracle.adf.client.windows.excel.designtime.propertysheet.ExpressionBuilderTreeView();
            this.SuspendLayout();
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(215, 246);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 20;
            this.m_btnOK.UseVisualStyleBackColor = true;
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(296, 246);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 30;
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // m_treeView
            // 
            this.m_treeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_treeView.Location = new System.Drawing.Point(16, 42);
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.Size = new System.Drawing.Size(355, 186);
            this.m_treeView.TabIndex = 10;
            this.m_treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.HandleNodeMouseDoubleClick);
            this.m_treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.HandleAfterSelect);
            // 
            // SelectBindingDialog
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(385, 281);
            this.Controls.Add(this.m_treeView);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectTreeNodeAttributeDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }
        #endregion
    }

    /// <summary>
    /// Immutable payload stored in TreeNode.Tag; Binding is non-null only for nodes created from a
    /// PageDefBinding and null for every group, property, hint and function node.
    /// </summary>
    sealed internal class EBTreeNode
    {
        private EBTreeNodeType m_type;
        private PageDefBinding m_binding;

        public EBTreeNode(EBTreeNodeType type, PageDefBinding binding)
        {
            m_type = type;
            m_binding = binding;
        }

        public EBTreeNodeType Type
        {
            get { return m_type; }
        }

        public PageDefBinding Binding
        {
            get { return m_binding; }
        }
    }

    /// <summary>
    /// Tree view shared by the binding picker and the expression builder. Each Add method appends
    /// one group or subtree, and every node carries an EBTreeNode tag that callers read through
    /// GetNodeType and GetNodeBinding.
    /// </summary>
    sealed internal class ExpressionBuilderTreeView : System.Windows.Forms.TreeView
    {
        /// <summary>
        /// Used as both text and Name of every hints node, so callers can find a hints node by key.
        /// </summary>
        internal const string HintsNodeName = "hints";
        private const string WorkbookParametersNodeName = "Parameters";

        /// <summary>
        /// Each hints node gets one child per entry, in this order.
        /// </summary>
        private readonly static string[] HintNames = { "dataType", "label", "mandatory", "readOnly", "updateable" };
        /// <summary>
        /// Function templates shown as leaf nodes, each used as both node text and Name.
        /// Placeholders such as text or number_digits are plain text inside the template.
        /// </summary>
        private readonly static string[] ExcelFunctionTexts = {
            "CLEAN(text)",
            "CONCATENATE(\"text1\", \"text2\", \"text3\")",
            "DAYS360(start_date, end_date, method)",
            "T(\"=HYPERLINK(\"\"link_location\"\",\"\"friendly_name\"\")\")",
            "IF(logical_test, value_if_true, value_if_false)",
            "NOT(logical)",
            "OR(logical1, logical2, ...)",
            "PROPER(text)",
            "ROUNDUP(number, num_digits)"
        };

        private ImageList m_images;
        /// <summary>
        /// Maps a lowercased binding-image key to its index in m_images; indices start after the
        /// copied base images.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, int> m_imgType2IndexMap;

        public ExpressionBuilderTreeView()
        {
            this.m_imgType2IndexMap = new System.Collections.Generic.Dictionary<string, int>();
        }

        /// <summary>
        /// One of the Initialize overloads must run before any Populate call; otherwise the map
        /// stays empty, every binding type resolves to -1, and no ImageList is attached.
        /// </summary>
        internal void Initialize( 
            ImageList baseImages, 
            Hashtable bindingsImages,
            int defaultImageIndex)
        {
            InitializeImages(baseImages, bindingsImages, defaultImageIndex);
        }

        /// <summary>
        /// Uses the expression builder's shared image list, with 3 as the default image index.
        /// </summary>
        internal void Initialize(Hashtable bindingsImages)
        {
            // if no base images specified, use the default
            InitializeImages(ExpressionBuilderDialog.Images, bindingsImages, 3);
        }

        /// <summary>
        /// Top-level order is Bindings, Components, Resources, Styles (only when styles is
        /// non-null), Workbook, Worksheet, then spreadsheet functions. Clearing first makes a
        /// repeated call replace the tree instead of appending to it.
        /// </summary>
        internal void PopulateWithAllTypes(PageDef pageDef, System.Collections.Generic.List<string> styles,
                    System.Collections.Generic.List<string> workbookParamNames)
        {
            // BeginUpdate/EndUpdate suppress repainting while many nodes are added.
            this.BeginUpdate();
            this.Nodes.Clear();

            this.AddBindingNodes(pageDef);
            this.AddComponentPropertyNodes();
            this.AddResourceNodes();
            this.AddStyleNodes(styles);
            this.AddWorkbookNodes(workbookParamNames);
            this.AddWorksheetPropertyNodes();
            this.AddExcelFunctionNodes();

            this.EndUpdate();
        }

        /// <summary>
        /// Places the bindings directly at the root, without the Bindings group node that
        /// PopulateWithAllTypes adds.
        /// </summary>
        internal void PopulateWithBindings(System.Collections.Generic.List<PageDefBinding> bindings, bool includeHints)
        {
            this.BeginUpdate();
            this.Nodes.Clear();
            this.AddBindingsNodes(bindings, this.Nodes, includeHints);
            this.EndUpdate();        
        }
        
        /// <summary>
        /// Both conditions are required: only nodes created from a PageDefBinding carry a non-null
        /// binding, so group and node-definition nodes fail the second check.
        /// </summary>
        internal static bool IsBindingNode(TreeNode node)
        {
            return (EBTreeNodeType.Binding == GetNodeType(node)
                    && null != GetNodeBinding(node));
        }

        /// <summary>
        /// node must be non-null because Tag is read directly; a node with no EBTreeNode tag
        /// reports Unknown instead of throwing.
        /// </summary>
        internal static EBTreeNodeType GetNodeType(TreeNode node)
        {
            EBTreeNode ebTreeNode = node.Tag as EBTreeNode;
            if (null == ebTreeNode)
            {
                return EBTreeNodeType.Unknown;
            }

            return ebTreeNode.Type;
        }

        /// <summary>
        /// Returns null both for untagged nodes and for tagged nodes created without a binding.
        /// </summary>
        internal static PageDefBinding GetNodeBinding(TreeNode node)
        {
            EBTreeNode ebTreeNode = node.Tag as EBTreeNode;
            if (null == ebTreeNode)
            {
                return null;
            }

            return ebTreeNode.Binding;
        }

        /// <summary>
        /// Example: with three base images at indices 0 to 2 and binding images keyed "Tree" and
        /// "Iterator", the map gets "tree"→3 and "iterator"→4, or the reverse, depending on
        /// Hashtable enumeration order. The map always records the index actually assigned. Keys
        /// that differ only in case collide once lowercased, and Dictionary.Add throws on the
        /// second one.
        /// </summary>
        private void InitializeImages(ImageList baseImages,
                    Hashtable bindingsImages, int defaultImageIndex)
        {
            // add images and record their indices
            m_images = new ImageList();
            foreach (string key in baseImages.Images.Keys)
            {
                m_images.Images.Add(key, baseImages.Images[key]);
            }

            // Starting at the current count matches the index the next Add will receive, because
            // each Add appends exactly one image.
            int imageIndex = m_images.Images.Count;
            foreach (string key in bindingsImages.Keys)
            {
                String lKey = key.ToLower();
                
                // A value that is not an Image becomes null through the as cast and is still added
                // under its key.
                System.Drawing.Image image = bindingsImages[key] as System.Drawing.Image;
                m_images.Images.Add(lKey, image);
                m_imgType2IndexMap.Add(lKey, imageIndex);
                imageIndex++;
            }

            this.ImageList = m_images;
            // Non-positive defaults collapse to 0; for example, -1 becomes 0 and 3 stays 3.
            this.ImageIndex = ((defaultImageIndex > 0) ? defaultImageIndex : 0);
            // Using the same index keeps a node's icon unchanged when it is selected.
            this.SelectedImageIndex = this.ImageIndex;
        }

        /// <summary>
        /// The Components group is always added, even when the current worksheet has no valid
        /// metadata items, in which case it stays empty. Components already recorded in the sheet's
        /// metadata come first, then the one currently being inserted.
        /// </summary>
        private void AddComponentPropertyNodes()
        {
            TreeNode componentsNode = AddTreeChildNode(this.Nodes,
                        EBTreeNodeType.Components,
                        DTResources.DialogsExpressionbuilderComponents
                        , 0);

            TreeNodeCollection componentsNodes = componentsNode.Nodes;

            MetadataSheetRow[] metadataItems = DTWorkbookContext.Designer.MetadataMgr.FindValidMetadataItemsForWorksheet(DTWorkbookContext.Designer.CurrentSheetContext.Worksheet);
            if (null == metadataItems)
            {
                return;
            }

            for (int index = 0; index < metadataItems.Length; index++)
            {
                MetadataSheetRow metadataSheetRow = metadataItems[index];
                string metadataType = metadataSheetRow.ElementType;

                // The two type checks are separate if statements, but the type strings differ, so
                // at most one table branch runs per row.
                if (metadataType == "ReadOnlyTreeTable")
                {
                    AddTableNodes(componentsNodes, ((ReadOnlyTreeTableMetadata)metadataSheetRow).Table);
                }
                if (metadataType == "Table")
                {
                    AddTableNodes(componentsNodes, (
                        (TableMetadata)metadataSheetRow).Table);
                }
                else if (metadataType == "CellInputText")
                {
                    AddCellInputTextNode(componentsNodes, metadataSheetRow.Id);
                }
            }

            // The component being inserted is listed separately from the worksheet metadata rows
            // read above.
            CellComponent cellComponent = DTWorkbookContext.ComponentBeingInserted;
            if (null != cellComponent)
            {
                if (cellComponent is TableComponent)
                {
                    AddTableNodes(componentsNodes, (TableComponent)cellComponent);
                }
                else if (cellComponent is CellInputText)
                {
                    AddCellInputTextNode(componentsNodes, cellComponent.ComponentID);
                }
            }
        }

        /// <summary>
        /// Every table gets rowCount, currentRowIndex and errors; currentRowMode and the per-column
        /// nodes are added only when compDef is a Table, so other TableComponent kinds get no
        /// column children.
        /// </summary>
        private static void AddTableNodes(TreeNodeCollection componentsNodes, TableComponent compDef)
        {
            TreeNode tableNode = AddTreeChildNode(componentsNodes,
                        EBTreeNodeType.Component, compDef.ComponentID, 6);

            TreeNodeCollection tableNodes = tableNode.Nodes;

            AddTreeChildNode(tableNodes, EBTreeNodeType.ComponentProperty,
                        "rowCount");
            AddTreeChildNode(tableNodes, EBTreeNodeType.ComponentProperty,
                        "currentRowIndex");
            if (compDef is Table)
            {
                AddTreeChildNode(tableNodes, EBTreeNodeType.ComponentProperty,
                         "currentRowMode");
            }

            AddTreeChildNode(tableNodes, EBTreeNodeType.ComponentProperty,
                "errors");

            if (compDef is Table)
            {
            Table tableDef = (Table)compDef;
            foreach (TableColumn tableColumn in tableDef.Columns)
            {
                // Columns with a null or empty ID, or a reserved ID, are skipped, so they never
                // appear as selectable column nodes.
                string columnID = tableColumn.ID;

                // filter out reserved columns
                if (string.IsNullOrEmpty(columnID) || TableMetadata.IsColumnReserved(columnID))
                {
                    continue;
                }

                TreeNode columnNode = AddTreeChildNode(tableNodes,
                            EBTreeNodeType.Column, columnID, 7);

                TreeNodeCollection columnNodes = columnNode.Nodes;

                // Each listed column exposes only a readOnly property node.
                AddTreeChildNode(columnNodes, EBTreeNodeType.ColumnProperty,
                            "readOnly");
                }
            }
        }

        /// <summary>
        /// The component node uses the component ID as both text and Name and gets a single
        /// readOnly property child.
        /// </summary>
        private static void AddCellInputTextNode(TreeNodeCollection componentsNodes, string componentId)
        {
            TreeNode cellInputTextNode = AddTreeChildNode(componentsNodes,
                        EBTreeNodeType.Component, componentId, 8);
            
            TreeNodeCollection cellInputTextNodes = cellInputTextNode.Nodes;

            AddTreeChildNode(cellInputTextNodes,
                        EBTreeNodeType.ComponentProperty,
                        "readOnly");
        }

        private void AddWorkbookNodes(System.Collections.Generic.List<string> workbookParamNames)
        {
            string wbText = DTResources.DialogsExpressionbuilderWorkbook;
            TreeNode workbookNode = AddTreeChildNode(this.Nodes, EBTreeNodeType.Workbook, wbText, 0);
            
            AddWorkbookParameters(workbookNode, workbookParamNames);
        }

        /// <summary>
        /// The Parameters node text is not localized, unlike the other group labels.
        /// workbookParamNames must be non-null because it is enumerated without a check.
        /// </summary>
        private void AddWorkbookParameters(TreeNode workbookNode, System.Collections.Generic.List<string> workbookParamNames)
        {
            TreeNode parametersNode =
                AddTreeChildNode(workbookNode.Nodes,
                        EBTreeNodeType.WorkbookParams,
                        WorkbookParametersNodeName, 0);

            foreach (String workbookParam in workbookParamNames)
            {
                    AddTreeChildNode(parametersNode.Nodes, 
                        EBTreeNodeType.WorkbookParamItem, 
                        workbookParam);
            }
        }

        /// <summary>
        /// The worksheet group exposes only an errors property.
        /// </summary>
        private void AddWorksheetPropertyNodes()
        {
            string pW = DTResources.DialogsExpressionbuilderWorksheet;
            TreeNode worksheetNode = AddTreeChildNode(this.Nodes, EBTreeNodeType.Worksheet, pW, 0);

            AddTreeChildNode(worksheetNode.Nodes,
                        EBTreeNodeType.WorksheetProperty,
                        "errors");
        }

        /// <summary>
        /// The Bindings group is added even when pageDef is null, so it always appears, then stays
        /// empty. Bindings here always include hints.
        /// </summary>
        private void AddBindingNodes(PageDef pageDef)
        {
            string bText = DTResources.DialogsExpressionbuilderBindings;
            TreeNode bindingNodes = AddTreeChildNode(this.Nodes,
                        EBTreeNodeType.Bindings, bText, 2);

            if (null == pageDef)
            {
                return;
            }

            AddBindingsNodes(pageDef.Bindings, bindingNodes.Nodes, true);
        }

        /// <summary>
        /// Bindings that are null or have a null Id are skipped. For example, Id "empList" with
        /// type "tree" gives text "empList (tree)" and Name "empList", so nodes can be looked up by
        /// binding id.
        /// </summary>
        private void AddBindingsNodes(System.Collections.Generic.List<PageDefBinding> bindings, TreeNodeCollection bindingNodes, bool includeHints)
        {
            foreach (PageDefBinding binding in bindings)
            {
                if (binding == null || binding.Id == null)
                {
                    continue;
                }

                //
                // Start Binding-specific area
                //

                string bindingType = binding.Type;

                // A null type yields text such as "empList ()".
                string bindingText = string.Format("{0} ({1})",
                            ((binding.Id == null) ? string.Empty : binding.Id),
                            ((bindingType == null) ? string.Empty : bindingType));

                // The type is lowercased to match the keys lowercased in InitializeImages; an
                // unknown or null type gives -1 and the node keeps the tree's default image.
                int imageIndex = (bindingType == null) ? -1 : GetImageIndex(bindingType.ToLower());

                // Binding nodes are the only ones built with a non-null binding, which is what
                // IsBindingNode relies on.
                TreeNode bindingNode = AddTreeChildNode(bindingNodes,
                            EBTreeNodeType.Binding, bindingText, binding.Id,
                            binding, imageIndex);

                AddBindingChildNodes(binding, bindingNode, includeHints);
            }
        }


        /// <summary>
        /// Tree bindings always get their node-definition subtrees; attribute-value and list
        /// bindings get a hints subtree only when includeHints is true; any other binding type
        /// stays a leaf.
        /// </summary>
        private void AddBindingChildNodes(PageDefBinding binding, TreeNode node, bool includeHints)
        {
            if (binding is PageDefBindingTree)
            {
                AddTreeBindingChildNodes(binding as PageDefBindingTree, node, includeHints);
            }
            else if (binding is PageDefBindingAttributeValues ||
                     binding is PageDefBindingList)
            {
                if (includeHints)
                {
                    this.AddBindingHintsNodes(node);
                }
            }
        }

        /// <summary>
        /// -1 is the "no image" sentinel that CreateTreeNode recognizes, so it leaves the node's
        /// image indexes unset.
        /// </summary>
        private int GetImageIndex(string key)
        {
            if ( m_imgType2IndexMap.ContainsKey(key) )
            {
                return m_imgType2IndexMap[ key ];
            }
            else
            {
                return -1;
            }

        }

        /// <summary>
        /// A tree binding with no node definitions gets no children. Each definition node shows
        /// only the segment after the last dot but keeps the full name as its Name. For example,
        /// "a.b.Emp" displays as "Emp", while a name with no dot displays unchanged.
        /// </summary>
        private void AddTreeBindingChildNodes(PageDefBindingTree tree, TreeNode treeNode, bool includeHints)
        {
            if (null == tree.NodeDefinitions)
            {
                return;
            }

            // add tree-node definitions
            int imageIndex = GetImageIndex("iterator");
            foreach (PageDefBindingTree.TreeNodeDefinition treeNodeDef in tree.NodeDefinitions)
            {
                String tndName = treeNodeDef.DefName;
                int pos = tndName.LastIndexOf('.');
                string displayName = (-1 == pos) ? tndName :
                            tndName.Substring(pos + 1);

                TreeNode treeNodeDefNode = AddTreeChildNode(
                        treeNode.Nodes,
                        EBTreeNodeType.TreeNodeDef,
                        displayName,
                        tndName,
                        null, imageIndex);

                TreeNodeCollection treeNodeDefNodes = treeNodeDefNode.Nodes;
                    
                // add tree-node def attribues
                if (null != treeNodeDef.Items && 0 != treeNodeDef.Items.Count)
                {
                    TreeNode hintsNode = null;
                    TreeNodeCollection hintsNodes = null;

                    // add hints node first
                    if (includeHints)
                    {
                        // The hints node is built detached and only appended after the attribute
                        // loop, so it ends up as the last child of the definition node.
                        hintsNode = CreateTreeNode(EBTreeNodeType.TreeHints,
                                    HintsNodeName, HintsNodeName, null, -1);
                        hintsNodes = hintsNode.Nodes;
                    }

                    // add attribute nodes
                    foreach (PageDefBindingTree.TreeNodeAttrNamesItem item in treeNodeDef.Items)
                    {
                        displayName = item.Value;
                        // The check is against Name, which equals the attribute text here, so a
                        // repeated attribute name produces one attribute node and one hint node.
                        if (!treeNodeDefNodes.ContainsKey(displayName))
                        {
                            AddTreeChildNode(treeNodeDefNodes,
                                    EBTreeNodeType.TreeChildItem,
                                    displayName);

                            // and one Hints node for each tree attribute node
                            if (includeHints)
                            {
                                // Both the per-attribute hint node and its hint-name children are
                                // tagged TreeHintItem.
                                TreeNode treeHintItemNode = AddTreeChildNode(hintsNodes,
                                    EBTreeNodeType.TreeHintItem,
                                    displayName);

                                this.AddHintNames(treeHintItemNode,
                                    EBTreeNodeType.TreeHintItem);
                            }
                        }
                    }

                    if (includeHints)
                    {
                        treeNodeDefNodes.Add(hintsNode);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one child per entry in HintNames, all tagged with the given type and with no image.
        /// </summary>
        private void AddHintNames(TreeNode node, EBTreeNodeType type)
        {
            TreeNodeCollection nodes = node.Nodes;
            
            foreach (string hintName in HintNames)
            {
                AddTreeChildNode(nodes, type, hintName);
            }
        }

        /// <summary>
        /// The hints node is tagged AttributeHints, and its children are tagged AttributeHintItem,
        /// distinguishing them from tree-binding hints.
        /// </summary>
        private void AddBindingHintsNodes(TreeNode node)
        {
            TreeNode hintsNode = CreateTreeNode(EBTreeNodeType.AttributeHints,
                        HintsNodeName, HintsNodeName, null, -1);                        

            AddHintNames(hintsNode, EBTreeNodeType.AttributeHintItem);
            
            node.Nodes.Add(hintsNode);
        }

        /// <summary>
        /// A null list omits the Styles group entirely; an empty list still adds an empty Styles
        /// group.
        /// </summary>
        private void AddStyleNodes(System.Collections.Generic.List<string> styles)
        {
            if( styles == null )
            {
                return;
            }

            string sT = DTResources.DialogsExpressionbuilderStyles;
            TreeNode stylesNodes = AddTreeChildNode(this.Nodes,
                        EBTreeNodeType.Styles, sT, 0);

            if (null != styles && 0 != styles.Count)
            {
                foreach( string styleName in styles )
                {
                    AddTreeChildNode(stylesNodes.Nodes, EBTreeNodeType.Style, styleName);
                }
            }
            
        }

        /// <summary>
        /// The Resources group is always added. When workbook settings or their definition are
        /// missing, it stays completely empty, without even the internal bundle.
        /// </summary>
        private void AddResourceNodes()
        {
            string rT = DTResources.DialogsExpressionbuilderResources;
            TreeNode resourcesNode = AddTreeChildNode(this.Nodes,
                        EBTreeNodeType.Resources, rT, 0);

            if (null == PropertySheetUtils.WorkbookSettings ||
                null == PropertySheetUtils.WorkbookSettings.WorkbookDef)
            {
                return;
            }

            // this flag tells us if the "_ADFDIres" internal resource bundle
            // already exists; is deliberately case sensitive.
            bool DIInternalBundlePresent = false;
            
            oracle.adf.client.windows.excel.common.compdef.ResourceBundle[] bundles =
                        PropertySheetUtils.WorkbookSettings.WorkbookDef.Resources;
            if(bundles != null)
            {
                foreach (oracle.adf.client.windows.excel.common.compdef.ResourceBundle bundle in bundles)
                {
                    AddTreeChildNode(resourcesNode.Nodes, EBTreeNodeType.ResourceBundle,
                        bundle.Alias);

                    // This is an ordinal, case-sensitive comparison, so an alias differing only in
                    // case does not count and the internal bundle is still appended.
                    if ("_ADFDIres".Equals(bundle.Alias))
                    {
                        DIInternalBundlePresent = true;
                    }
                }
            }

            // The internal bundle is appended after the workbook's own bundles, so it is listed at
            // most once and always comes last.
            if (!DIInternalBundlePresent)
            {
                // add the internal DI bundle: "_ADFDIres"
                AddTreeChildNode(resourcesNode.Nodes, EBTreeNodeType.ResourceBundle,
                        "_ADFDIres");
            }
        }

        /// <summary>
        /// Each template becomes a Function leaf with image index 4.
        /// </summary>
        private void AddExcelFunctionNodes()
        {
            string exF = DTResources.DialogsExpressionbuilderExcelFunctions;
            TreeNode excelFunctionsNode = AddTreeChildNode(this.Nodes,
                        EBTreeNodeType.ExcelFunctions, exF, 0);

            foreach (string functionText in ExcelFunctionTexts)
            {
                AddTreeChildNode(excelFunctionsNode.Nodes, EBTreeNodeType.Function, functionText, 4);
            }
        }

        /// <summary>
        /// Uses the text as the Name and adds no binding or image.
        /// </summary>
        private static TreeNode AddTreeChildNode(TreeNodeCollection siblings,
                    EBTreeNodeType type, string text)
        {
            return AddTreeChildNode(siblings, type, text, text, null, -1);
        }

        private static TreeNode AddTreeChildNode(TreeNodeCollection siblings,
                    EBTreeNodeType type, string text, int imageIndex)
        {
            return AddTreeChildNode(siblings, type, text, text, null, imageIndex);
        }

        /// <summary>
        /// Creates the node and appends it to siblings, returning it so callers can add children
        /// beneath it.
        /// </summary>
        private static TreeNode AddTreeChildNode(TreeNodeCollection siblings,
                    EBTreeNodeType type, string text, string name,
                    PageDefBinding binding, int imageIndex)
        {
            TreeNode node = CreateTreeNode(type, text, name, binding, imageIndex);

            siblings.Add(node);

            return node;
        }

        /// <summary>
        /// Every node gets an EBTreeNode tag, so GetNodeType returns a real kind for all nodes
        /// built here. Name is set only when one is given, and image indexes only when imageIndex
        /// is not -1, leaving the tree defaults in effect otherwise.
        /// </summary>
        private static TreeNode CreateTreeNode(EBTreeNodeType type, string text,
                    string name, PageDefBinding binding, int imageIndex)
        {
            TreeNode node = new TreeNode(text);
            if (null != name)
            {
                node.Name = name;
            }

            node.Tag = new EBTreeNode(type, binding);

            if (-1 != imageIndex)
            {
                node.ImageIndex = imageIndex;
                node.SelectedImageIndex = imageIndex;
            }

            return node;
        }
    }
}
