/*
 * The modal expression builder that the expression editors open. It shows the expression text and,
 * beside it, the ExpressionBuilderTreeView filled with the current page definition's bindings, the
 * worksheet's components, resource bundles, styles (when given), workbook parameters, worksheet
 * properties and Excel functions. Insert puts the expression for the selected leaf at the caret,
 * built with ExpressionUtils; double-clicking a leaf does the same. OK first checks the text with
 * ExpressionSyntaxChecker and keeps the dialog open on a syntax error. The expression object passed
 * in is the one handed back by Expression, with its Value set to the edited text; callers restore
 * the old text themselves on cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using Button = System.Windows.Forms.Button;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    internal sealed class ExpressionBuilderDialog : Form
    {
        private static ImageList s_images;

        /// <summary>
        /// Never null after the constructor, so the Expression getter can always write into it; a
        /// null argument gives the caller a new object back rather than nothing.
        /// </summary>
        private readonly ExpressionBase m_expression;

        private Label m_lblPrompt;
        private TextBox m_tbExpression;
        private ExpressionBuilderTreeView m_treeView;
        private Button m_btnInsert;
        private Button m_btnClear;
        private Button m_btnUndo;
        private Button m_btnOK;
        private Button m_btnCancel;

        internal ExpressionBuilderDialog(string title, string prompt, ExpressionBase expression, PageDef pageDef,
                                         Hashtable bindingsImages, List<string> styles, List<string> workbookParamNames)
        {
            m_expression = expression ?? new ExpressionBase();

            InitializeComponent();
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
            Text = title;
            m_lblPrompt.Text = prompt;
            m_btnInsert.Text = DTResources.DialogsExpressionbuilderInsert;
            m_btnClear.Text = DTResources.DialogsExpressionbuilderClear;
            m_btnUndo.Text = DTResources.DialogsExpressionbuilderUndo;
            // A null Value is shown as empty text, which also makes Function leaves insert a whole
            // formula until something is typed.
            m_tbExpression.Text = m_expression.Value ?? string.Empty;

            m_treeView.Initialize(bindingsImages);
            // Only the parameter list is replaced with an empty one; styles is passed through as
            // given, null included.
            m_treeView.PopulateWithAllTypes(pageDef, styles, workbookParamNames ?? new List<string>());
            // The Insert and Undo buttons start out matching the initial text and the not yet
            // selected tree.
            UpdateButtons();
            MsgUtils.ConfigureCulture(this);
            m_treeView.RightToLeftLayout = CultureUtil.IsRightToLeft();
        }

        /// <summary>
        /// Base images of the tree, by index: 0 group, 1 item, 2 bindings group, 3 default leaf,
        /// 4 function, 5 resource, 6 table component, 7 column, 8 input text component.
        /// </summary>
        internal static ImageList Images
        {
            get
            {
                // Built once on first use and shared by every dialog. Group, item and leaf get
                // blank 16 by 16 bitmaps, and the others reuse designer images, so the indices
                // listed above stay fixed.
                if (s_images == null)
                {
                    ImageList designerImages = DesignerImages.ImageList;
                    ImageList images = new ImageList();
                    images.Images.Add("group", new Bitmap(16, 16));
                    images.Images.Add("item", new Bitmap(16, 16));
                    images.Images.Add("bindings", designerImages.Images[DesignerImages.MethodBindingKey]);
                    images.Images.Add("leaf", new Bitmap(16, 16));
                    images.Images.Add("function", designerImages.Images[DesignerImages.OutputTextKey]);
                    images.Images.Add("resource", designerImages.Images[DesignerImages.LabelKey]);
                    images.Images.Add("table", designerImages.Images[DesignerImages.TableKey]);
                    images.Images.Add("column", designerImages.Images[DesignerImages.ListOfValuesKey]);
                    images.Images.Add("inputText", designerImages.Images[DesignerImages.InputTextKey]);
                    s_images = images;
                }
                return s_images;
            }
        }

        /// <summary>
        /// The expression passed in, with Value set to the text in the dialog.
        /// </summary>
        internal ExpressionBase Expression
        {
            get
            {
                m_expression.Value = m_tbExpression.Text;
                return m_expression;
            }
        }

        /// <summary>
        /// The text that Insert puts in for node, or null when the node stands for no expression
        /// (group, component, column, node-definition and hints nodes). currentText decides whether
        /// a function becomes a whole formula ("=" in front) or is inserted into one.
        /// </summary>
        internal static string GetNodeExpression(TreeNode node, string currentText)
        {
            if (node == null)
            {
                return null;
            }
            // Root nodes have no parent or grandparent; each case that needs one returns null
            // instead of throwing.
            TreeNode parent = node.Parent;
            TreeNode grandParent = parent == null ? null : parent.Parent;
            switch (ExpressionBuilderTreeView.GetNodeType(node))
            {
                case EBTreeNodeType.Binding:
                    return ExpressionUtils.ConstructBindingExpression(node.Name);
                case EBTreeNodeType.AttributeHintItem:
                    // binding > hints > hint name
                    return grandParent == null ? null
                        : ExpressionUtils.ConstructAttributeBindingHintExpression(grandParent.Name, node.Name);
                case EBTreeNodeType.TreeChildItem:
                    // tree binding > node definition > attribute
                    return grandParent == null ? null
                        : ExpressionUtils.ConstructBindingExpression(grandParent.Name, node.Name);
                case EBTreeNodeType.TreeHintItem:
                    // tree binding > node definition > hints > attribute > hint name; the attribute
                    // node itself carries the same type and only groups the hint names.
                    TreeNode treeNode = node.Nodes.Count > 0 || grandParent == null || grandParent.Parent == null
                        ? null : grandParent.Parent.Parent;
                    return treeNode == null ? null
                        : ExpressionUtils.ConstructBindingHintExpression(treeNode.Name, parent.Name, node.Name);
                case EBTreeNodeType.ComponentProperty:
                    return parent == null ? null
                        : ExpressionUtils.ConstructComponentPropertyExpression(parent.Name, node.Name);
                // The grandparent is the table component and the parent is the column.
                case EBTreeNodeType.ColumnProperty:
                    return grandParent == null ? null
                        : ExpressionUtils.ConstructColumnPropertyExpression(grandParent.Name, parent.Name, node.Name);
                case EBTreeNodeType.WorksheetProperty:
                    return ExpressionUtils.ConstructWorksheetPropertyExpression(node.Name);
                case EBTreeNodeType.WorkbookParamItem:
                    return ExpressionUtils.ConstructWorkbookParamExpression(node.Name);
                case EBTreeNodeType.ResourceBundle:
                    // The key is left for the author to type between the quotes.
                    return ExpressionUtils.ConstructResourceBundleItemExpression(node.Name, string.Empty);
                // Style names go in as they stand, without ExpressionUtils.
                case EBTreeNodeType.Style:
                    return node.Name;
                case EBTreeNodeType.Function:
                    // Because the result depends on currentText, the same leaf can give different
                    // text before and after typing begins.
                    return string.IsNullOrEmpty(currentText)
                        ? ExpressionUtils.ConstructExcelFunctionExpression(node.Name)
                        : node.Name;
                default:
                    return null;
            }
        }

        private void InsertSelectedNode()
        {
            // The current text is passed so that a function leaf becomes a formula only in an
            // empty box.
            string text = GetNodeExpression(m_treeView.SelectedNode, m_tbExpression.Text);
            if (text == null)
            {
                return;
            }
            // SelectedText replaces any selection, else inserts at the caret, and stays undoable.
            m_tbExpression.SelectedText = text;
            // Focus goes back to the text box after a button click, so typing continues at the new
            // caret.
            m_tbExpression.Focus();
        }

        private void UpdateButtons()
        {
            // Insert uses the same rule as InsertSelectedNode, so it is enabled exactly when
            // inserting would add text. This is recomputed on both TextChanged and AfterSelect,
            // because function leaves depend on the text.
            m_btnInsert.Enabled = GetNodeExpression(m_treeView.SelectedNode, m_tbExpression.Text) != null;
            m_btnUndo.Enabled = m_tbExpression.CanUndo;
        }

        private void HandleInsertClick(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(InsertSelectedNode);
        }

        /// <summary>
        /// The inserted node is the tree's SelectedNode, not e.Node.
        /// </summary>
        private void HandleNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            SafeEventHandler.Invoke(InsertSelectedNode);
        }

        private void HandleClearClick(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(delegate
            {
                // The text is cleared through SelectedText rather than by setting Text, so Clear
                // stays undoable in the same way as Insert.
                m_tbExpression.SelectAll();
                m_tbExpression.SelectedText = string.Empty;
            });
        }

        private void HandleUndoClick(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(m_tbExpression.Undo);
        }

        private void HandleStateChanged(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(UpdateButtons);
        }

        /// <summary>
        /// Keeps the dialog open when the text has a syntax error; runtime errors are not checked.
        /// </summary>
        private void HandleFormClosing(object sender, FormClosingEventArgs e)
        {
            SafeEventHandler.Invoke(delegate
            {
                // Only OK is checked; any other result closes the dialog without a syntax check.
                if (DialogResult != DialogResult.OK)
                {
                    return;
                }
                // A separate object is checked, so m_expression keeps its old Value until
                // Expression is read.
                ExpressionBase toCheck = new ExpressionBase { Value = m_tbExpression.Text };
                if (!new ExpressionSyntaxChecker(toCheck, null).IsSyntaxCorrect())
                {
                    MsgUtils.ReportWarning(Text, StringHelper.SafeFormat(DTResources.DialogsExpressionbuilderSyntaxError,
                                                                          m_tbExpression.Text));
                    // Cancelling the close keeps the dialog and its text open for correction after
                    // the warning.
                    e.Cancel = true;
                }
            });
        }

        /// <summary>
        /// Controls are anchored so that the text box widens with the form, the tree takes the
        /// extra height, and the bottom buttons follow the lower edges. MinimumSize keeps the fixed
        /// 452 by 60 text box and the button rows from overlapping. Tab indices step by ten in
        /// reading order.
        /// </summary>
        private void InitializeComponent()
        {
            m_lblPrompt = new Label();
            m_tbExpression = new TextBox();
            m_treeView = new ExpressionBuilderTreeView();
            m_btnInsert = new Button();
            m_btnClear = new Button();
            m_btnUndo = new Button();
            m_btnOK = new Button();
            m_btnCancel = new Button();
            SuspendLayout();

            m_lblPrompt.AutoSize = true;
            m_lblPrompt.Location = new Point(13, 13);
            m_lblPrompt.Name = "m_lblPrompt";

            m_tbExpression.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_tbExpression.Location = new Point(16, 34);
            m_tbExpression.Multiline = true;
            m_tbExpression.ScrollBars = ScrollBars.Vertical;
            m_tbExpression.Name = "m_tbExpression";
            m_tbExpression.Size = new Size(452, 60);
            m_tbExpression.TabIndex = 10;
            m_tbExpression.TextChanged += HandleStateChanged;

            m_btnClear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_btnClear.Location = new Point(312, 100);
            m_btnClear.Name = "m_btnClear";
            m_btnClear.Size = new Size(75, 23);
            m_btnClear.TabIndex = 20;
            m_btnClear.Click += HandleClearClick;

            m_btnUndo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_btnUndo.Location = new Point(393, 100);
            m_btnUndo.Name = "m_btnUndo";
            m_btnUndo.Size = new Size(75, 23);
            m_btnUndo.TabIndex = 30;
            m_btnUndo.Click += HandleUndoClick;

            m_treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_treeView.HideSelection = false;
            m_treeView.Location = new Point(16, 129);
            m_treeView.Name = "m_treeView";
            m_treeView.Size = new Size(452, 220);
            m_treeView.TabIndex = 40;
            m_treeView.AfterSelect += HandleStateChanged;
            m_treeView.NodeMouseDoubleClick += HandleNodeMouseDoubleClick;

            m_btnInsert.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_btnInsert.AutoSize = true;
            m_btnInsert.Location = new Point(16, 357);
            m_btnInsert.Name = "m_btnInsert";
            m_btnInsert.Size = new Size(140, 23);
            m_btnInsert.TabIndex = 50;
            m_btnInsert.Click += HandleInsertClick;

            m_btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_btnOK.DialogResult = DialogResult.OK;
            m_btnOK.Location = new Point(312, 357);
            m_btnOK.Name = "m_btnOK";
            m_btnOK.Size = new Size(75, 23);
            m_btnOK.TabIndex = 60;

            m_btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_btnCancel.DialogResult = DialogResult.Cancel;
            m_btnCancel.Location = new Point(393, 357);
            m_btnCancel.Name = "m_btnCancel";
            m_btnCancel.Size = new Size(75, 23);
            m_btnCancel.TabIndex = 70;

            AccessibleRole = AccessibleRole.Dialog;
            AcceptButton = m_btnOK;
            CancelButton = m_btnCancel;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(484, 392);
            Controls.Add(m_lblPrompt);
            Controls.Add(m_tbExpression);
            Controls.Add(m_btnClear);
            Controls.Add(m_btnUndo);
            Controls.Add(m_treeView);
            Controls.Add(m_btnInsert);
            Controls.Add(m_btnOK);
            Controls.Add(m_btnCancel);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(400, 350);
            Name = "ExpressionBuilderDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            FormClosing += HandleFormClosing;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
