/*
 * Builds the task-pane control: one tab lists the bindings of the designer's current page
 * definition, a second lists the UI component palette, and a link panel sits below them. An item
 * is inserted by its tab's button or by double-clicking it, and both routes share one handler. An
 * item can also be dragged: mouse-down arms a drag rectangle, mouse-move starts a copy drag once
 * the pointer leaves that rectangle, and mouse-up disarms it. The binding list is rebuilt from
 * WorkbookDesigner.CurrentPageDef at construction, and again when sheet activation brings a
 * different page definition. The Insert Binding button is enabled only while that list has items.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// Visual component that is hosted by a custom task pane.  
    /// This component is divided in two sections: 
    ///   Static: contains links to the workbook and worksheet properties and the about box
    ///   Dynamic: bindings/components tabs
    /// </summary>
    [ToolboxItem(false)]    // hide from UI builder
    public sealed class AuthoringPane : UserControl
    {
        private IContainer components;
        private Panel m_contentPanel;
        private BindingListBox m_lbBindings;
        private UIComponentListBox m_componentsListBox;
        private Button m_btnInsertBinding;
        private TabControl m_tabControl;
        private TabPage m_tabPageDefs;
        private TabPage m_tabComponents;
        private Button m_btnInsertComponent;
        private Panel m_outerPanel;
        private Panel m_linkPanel;
        private LinkLabel m_linkAbout;
        private LinkLabel m_linkWorksheetProp;
        private LinkLabel m_linkWorkbookProp;
        private Label m_lblAvailableBinding;
        private Label m_lblAvailableComponents;
        private Label m_lblLinkSeparator;

        /// <summary>
        /// Set once in the constructor. It supplies CurrentPageDef, ComponentManager and
        /// CommandHandler to every action in the pane.
        /// </summary>
        private WorkbookDesigner m_designer;
        private UIComponentList m_uiComponentList;

        /// <summary>
        /// Rectangle.Empty means no drag is armed. Both list boxes share this one field: mouse-down
        /// over an item arms it, while mouse-up or a mouse-down off any item clears it.
        /// </summary>
        private Rectangle m_dragBoxFromMouseDown = Rectangle.Empty;

        internal AuthoringPane(WorkbookDesigner designer)
        {
            // The designer must be stored before RefreshBindingsTab reads its CurrentPageDef
            // below. The controls must exist before Localize and the refresh methods write to
            // them.
            m_designer = designer;

            InitializeComponent();

            MsgUtils.ConfigureCulture(this);
            m_tabControl.RightToLeftLayout = CultureUtil.IsRightToLeft();

            // Replaces the texts set in InitializeComponent with resource strings. The bindings
            // caption is overwritten again by SetBindingsCaption during the refresh.
            Localize();

            m_uiComponentList = new UIComponentList();

            // initialize the pagedef combo box
            RefreshBindingsTab(m_designer.CurrentPageDef);

            // populate the component palette
            InitializeComponentsTab();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Both list boxes use the same mouse handlers, which tell them apart by the sender. Each
        /// list's double-click is wired to the same handler as its insert button.
        /// </summary>
        private void InitializeComponent()
        {
            m_btnInsertBinding = new Button();
            m_tabControl = new TabControl();
            m_tabPageDefs = new TabPage();
            m_lblAvailableBinding = new Label();
            m_lbBindings = new BindingListBox();
            m_tabComponents = new TabPage();
            m_lblAvailableComponents = new Label();
            m_btnInsertComponent = new Button();
            m_componentsListBox = new UIComponentListBox();
            m_outerPanel = new Panel();
            m_linkPanel = new Panel();
            m_lblLinkSeparator = new Label();
            m_linkAbout = new LinkLabel();
            m_linkWorksheetProp = new LinkLabel();
            m_linkWorkbookProp = new LinkLabel();
            m_contentPanel = new Panel();
            m_tabControl.SuspendLayout();
            m_tabPageDefs.SuspendLayout();
            m_tabComponents.SuspendLayout();
            m_outerPanel.SuspendLayout();
            m_linkPanel.SuspendLayout();
            m_contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_btnInsertBinding
            // 
            m_btnInsertBinding.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_btnInsertBinding.AutoSize = true;
            m_btnInsertBinding.Location = new Point(6, 381);
            m_btnInsertBinding.Margin = new Padding(0);
            m_btnInsertBinding.Name = "m_btnInsertBinding";
            m_btnInsertBinding.Size = new Size(120, 23);
            m_btnInsertBinding.TabIndex = 7;
            m_btnInsertBinding.Text = "Insert Binding";
            m_btnInsertBinding.UseVisualStyleBackColor = true;
            m_btnInsertBinding.Click += new EventHandler(HandleInsertBinding);
            // 
            // m_tabControl
            // 
            m_tabControl.Controls.Add(m_tabPageDefs);
            m_tabControl.Controls.Add(m_tabComponents);
            m_tabControl.Dock = DockStyle.Fill;
            m_tabControl.Location = new Point(0, 0);
            m_tabControl.Margin = new Padding(0, 0, 6, 0);
            m_tabControl.Name = "m_tabControl";
            m_tabControl.Padding = new Point(0, 0);
            m_tabControl.SelectedIndex = 0;
            m_tabControl.Size = new Size(304, 440);
            m_tabControl.SizeMode = TabSizeMode.Fixed;
            m_tabControl.TabIndex = 3;
            // 
            // m_tabPageDefs
            // 
            m_tabPageDefs.BackColor = Color.FromArgb(227, 239, 255);
            m_tabPageDefs.Controls.Add(m_lblAvailableBinding);
            m_tabPageDefs.Controls.Add(m_btnInsertBinding);
            m_tabPageDefs.Controls.Add(m_lbBindings);
            m_tabPageDefs.Location = new Point(4, 22);
            m_tabPageDefs.Margin = new Padding(0);
            m_tabPageDefs.Name = "m_tabPageDefs";
            m_tabPageDefs.Size = new Size(296, 414);
            m_tabPageDefs.TabIndex = 4;
            m_tabPageDefs.Text = "Bindings";
            // 
            // m_lblAvailableBinding
            // 
            m_lblAvailableBinding.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_lblAvailableBinding.AutoEllipsis = true;
            m_lblAvailableBinding.Location = new Point(6, 6);
            m_lblAvailableBinding.Margin = new Padding(0);
            m_lblAvailableBinding.Name = "m_lblAvailableBinding";
            m_lblAvailableBinding.Size = new Size(290, 13);
            m_lblAvailableBinding.TabIndex = 5;
            m_lblAvailableBinding.Text = "Available Bindings (oracle_test_hr_view_DepartmentsPageDef):";
            // 
            // m_lbBindings
            // 
            m_lbBindings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_lbBindings.BackColor = SystemColors.Window;
            m_lbBindings.BorderStyle = BorderStyle.None;
            m_lbBindings.FormattingEnabled = true;
            m_lbBindings.IntegralHeight = false;
            m_lbBindings.Location = new Point(6, 25);
            m_lbBindings.Margin = new Padding(0, 0, 6, 0);
            m_lbBindings.Name = "m_lbBindings";
            m_lbBindings.Size = new Size(284, 343);
            m_lbBindings.TabIndex = 6;
            m_lbBindings.MouseUp += new MouseEventHandler(HandleListBoxMouseUp);
            m_lbBindings.DoubleClick += new EventHandler(HandleInsertBinding);
            m_lbBindings.MouseMove += new MouseEventHandler(HandleListBoxMouseMove);
            m_lbBindings.MouseDown += new MouseEventHandler(HandleListBoxMouseDown);
            // 
            // m_tabComponents
            // 
            m_tabComponents.BackColor = Color.FromArgb(227, 239, 255);
            m_tabComponents.Controls.Add(m_lblAvailableComponents);
            m_tabComponents.Controls.Add(m_btnInsertComponent);
            m_tabComponents.Controls.Add(m_componentsListBox);
            m_tabComponents.Location = new Point(4, 22);
            m_tabComponents.Margin = new Padding(0);
            m_tabComponents.Name = "m_tabComponents";
            m_tabComponents.Size = new Size(296, 414);
            m_tabComponents.TabIndex = 8;
            m_tabComponents.Text = "Components";
            // 
            // m_lblAvailableComponents
            // 
            m_lblAvailableComponents.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_lblAvailableComponents.Location = new Point(6, 6);
            m_lblAvailableComponents.Name = "m_lblAvailableComponents";
            m_lblAvailableComponents.Size = new Size(287, 13);
            m_lblAvailableComponents.TabIndex = 9;
            m_lblAvailableComponents.Text = "Available Components:";
            // 
            // m_btnInsertComponent
            // 
            m_btnInsertComponent.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_btnInsertComponent.AutoSize = true;
            m_btnInsertComponent.Location = new Point(6, 381);
            m_btnInsertComponent.Margin = new Padding(0);
            m_btnInsertComponent.Name = "m_btnInsertComponent";
            m_btnInsertComponent.Size = new Size(120, 23);
            m_btnInsertComponent.TabIndex = 11;
            m_btnInsertComponent.Text = "Insert Component";
            m_btnInsertComponent.UseVisualStyleBackColor = true;
            m_btnInsertComponent.Click += new EventHandler(HandleInsertComponent);
            // 
            // m_componentsListBox
            // 
            m_componentsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_componentsListBox.BackColor = SystemColors.Window;
            m_componentsListBox.BorderStyle = BorderStyle.None;
            m_componentsListBox.FormattingEnabled = true;
            m_componentsListBox.IntegralHeight = false;
            m_componentsListBox.Location = new Point(6, 25);
            m_componentsListBox.Margin = new Padding(0);
            m_componentsListBox.Name = "m_componentsListBox";
            m_componentsListBox.Size = new Size(284, 343);
            m_componentsListBox.TabIndex = 10;
            m_componentsListBox.MouseUp += new MouseEventHandler(HandleListBoxMouseUp);
            m_componentsListBox.DoubleClick += new EventHandler(HandleInsertComponent);
            m_componentsListBox.MouseMove += new MouseEventHandler(HandleListBoxMouseMove);
            m_componentsListBox.MouseDown += new MouseEventHandler(HandleListBoxMouseDown);
            // 
            // m_outerPanel
            // 
            m_outerPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_outerPanel.BackColor = Color.FromArgb(227, 239, 255);
            m_outerPanel.Controls.Add(m_linkPanel);
            m_outerPanel.Controls.Add(m_contentPanel);
            m_outerPanel.Dock = DockStyle.Fill;
            m_outerPanel.Location = new Point(0, 0);
            m_outerPanel.Margin = new Padding(0);
            m_outerPanel.Name = "m_outerPanel";
            m_outerPanel.Size = new Size(316, 529);
            m_outerPanel.TabIndex = 1;
            // 
            // m_linkPanel
            // 
            m_linkPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_linkPanel.Controls.Add(m_lblLinkSeparator);
            m_linkPanel.Controls.Add(m_linkAbout);
            m_linkPanel.Controls.Add(m_linkWorksheetProp);
            m_linkPanel.Controls.Add(m_linkWorkbookProp);
            m_linkPanel.Location = new Point(4, 446);
            m_linkPanel.Margin = new Padding(0);
            m_linkPanel.Name = "m_linkPanel";
            m_linkPanel.Size = new Size(312, 83);
            m_linkPanel.TabIndex = 12;
            // 
            // m_lblLinkSeparator
            // 
            m_lblLinkSeparator.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_lblLinkSeparator.BackColor = Color.White;
            m_lblLinkSeparator.Location = new Point(9, 50);
            m_lblLinkSeparator.Name = "m_lblLinkSeparator";
            m_lblLinkSeparator.Padding = new Padding(3, 0, 3, 0);
            m_lblLinkSeparator.Size = new Size(312, 1);
            m_lblLinkSeparator.TabIndex = 15;
            // 
            // m_linkAbout
            // 
            m_linkAbout.AutoSize = true;
            m_linkAbout.Location = new Point(6, 60);
            m_linkAbout.Margin = new Padding(0);
            m_linkAbout.Name = "m_linkAbout";
            m_linkAbout.Size = new Size(67, 13);
            m_linkAbout.TabIndex = 16;
            m_linkAbout.TabStop = true;
            m_linkAbout.Text = "About ADFdi";
            m_linkAbout.LinkClicked += new LinkLabelLinkClickedEventHandler(HandleAboutLinkClicked);
            // 
            // m_linkWorksheetProp
            // 
            m_linkWorksheetProp.AutoSize = true;
            m_linkWorksheetProp.Location = new Point(6, 9);
            m_linkWorksheetProp.Margin = new Padding(0);
            m_linkWorksheetProp.Name = "m_linkWorksheetProp";
            m_linkWorksheetProp.Size = new Size(118, 13);
            m_linkWorksheetProp.TabIndex = 13;
            m_linkWorksheetProp.TabStop = true;
            m_linkWorksheetProp.Text = "Worksheet Properties...";
            m_linkWorksheetProp.LinkClicked += new LinkLabelLinkClickedEventHandler(HandleWorksheetPropertiesLinkClicked);
            // 
            // m_linkWorkbookProp
            // 
            m_linkWorkbookProp.AutoSize = true;
            m_linkWorkbookProp.Location = new Point(6, 27);
            m_linkWorkbookProp.Margin = new Padding(0);
            m_linkWorkbookProp.Name = "m_linkWorkbookProp";
            m_linkWorkbookProp.Size = new Size(116, 13);
            m_linkWorkbookProp.TabIndex = 14;
            m_linkWorkbookProp.TabStop = true;
            m_linkWorkbookProp.Text = "Workbook Properties...";
            m_linkWorkbookProp.LinkClicked += new LinkLabelLinkClickedEventHandler(HandleWorkbookPropertiesLinkClicked);
            // 
            // m_contentPanel
            // 
            m_contentPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_contentPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_contentPanel.Controls.Add(m_tabControl);
            m_contentPanel.Location = new Point(6, 6);
            m_contentPanel.Margin = new Padding(0, 0, 6, 0);
            m_contentPanel.Name = "m_contentPanel";
            m_contentPanel.Size = new Size(304, 440);
            m_contentPanel.TabIndex = 2;
            // 
            // AuthoringPane
            // 
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = Color.FromArgb(227, 239, 255);
            this.Controls.Add(m_outerPanel);
            this.Margin = new Padding(0);
            this.MinimumSize = new Size(240, 240);
            this.Name = "AuthoringPane";
            this.Size = new Size(316, 529);
            m_tabControl.ResumeLayout(false);
            m_tabPageDefs.ResumeLayout(false);
            m_tabPageDefs.PerformLayout();
            m_tabComponents.ResumeLayout(false);
            m_tabComponents.PerformLayout();
            m_outerPanel.ResumeLayout(false);
            m_linkPanel.ResumeLayout(false);
            m_linkPanel.PerformLayout();
            m_contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Set localized resource strings on appropriate controls
        /// </summary>
        private void Localize()
        {
            m_tabPageDefs.Text = DTResources.AuthoringPaneBindingsTitle;
            m_btnInsertBinding.Text = DTResources.AuthoringPaneBindingsInsert;
            m_tabComponents.Text = DTResources.AuthoringPaneComponentsTitle;
            m_lblAvailableComponents.Text = DTResources.AuthoringPaneComponentsAvailable;
            m_btnInsertComponent.Text = DTResources.AuthoringPaneComponentsInsert;
            // The about-link resource is a format string, and SafeFormat fills its first
            // placeholder with the product title.
            m_linkAbout.Text = StringHelper.SafeFormat(DTResources.AuthoringPaneLinkAbout,
                                "Oracle ADF 11g Desktop Integration");
            m_linkWorkbookProp.Text = DTResources.AuthoringPaneLinkWorkbookproperties;
            m_linkWorksheetProp.Text = DTResources.AuthoringPaneLinkWorksheetproperties;
        }

        /// <summary>
        /// Populate initial components lists and selections
        /// </summary>
        private void InitializeComponentsTab()
        {
            // use the global image list
            ImageList imageList = DesignerImages.ImageList;

            // The palette always shows every item with the shared designer image list. Index 0 is
            // then selected so that Insert Component acts without a prior click.
            m_componentsListBox.Populate(UIComponentList.AllItems, imageList, null, null);

            // select first item by default
            m_componentsListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Update the bindings tab if the activated worksheet's page def differs from the latest active worksheet.
        /// </summary>
        /// <param name="oldCtx">previous sheet context</param>
        internal void RefreshForWorksheetActivation(SheetContext oldCtx)
        {
            // A null oldCtx, as on a first activation, or a null current page definition always
            // leads to a full refresh. If the page definition is unchanged, the list and its
            // selection are kept as they are.
            PageDef currPageDef = m_designer.CurrentPageDef;
            if (oldCtx != null && 
                currPageDef != null &&
                currPageDef.Equals(oldCtx.PageDef))
            {
                Logger.CommonLogger.LogVerbose("AuthoringPane.SheetChanged: no change in pagedef");

                // still, we must check if the bindings list was emptied out from a previous binding insertion;
                // in that case, the "insert bindings" button must be disabled.
                SetInsertBindingsButtonEnablement( currPageDef.Bindings != null && 
                                                    currPageDef.Bindings.Count > 0);
            }
            else
            {
                RefreshBindingsTab(currPageDef);
            }

            // Logged on both branches, including when the page definition is null.
            Logger.CommonLogger.LogVerbose("new page definition: " + currPageDef);
        }

        /// <summary>
        /// Change the AuthoringPane's insert bindings button enabled status.
        /// This is generally set true during the initial population of bindings-tab because there are bindings,
        /// and to false when there are no more bindings.
        /// </summary>
        /// <param name="enable">true, to enable; false, to disable</param>
        internal void SetInsertBindingsButtonEnablement(bool enable)
        {
            m_btnInsertBinding.Enabled = enable;
        }

        /// <summary>
        /// Populate the bindings list; executed whenever current worksheet (and thus the PageDef) changes.
        /// </summary>
        internal void RefreshBindingsTab(PageDef pageDef)
        {
            // first flush the source collections.
            m_lbBindings.Items.Clear();
            
            // The list is cleared and the caption set before the null check. This way a sheet
            // without a page definition shows an empty list and the "no page definition" caption,
            // not stale bindings.
            SetBindingsCaption(pageDef);

            // if we don't have a page def, disable everything and quit
            if (pageDef == null)
            {
                // With no page definition the list stays empty, so the button must not stay
                // enabled from a previous sheet.
                SetInsertBindingsButtonEnablement(false);
                return;
            }

            // populate data-bound controls (all pagedef's node definitions)            
            m_lbBindings.Populate(pageDef, DesignerImages.BindingsImagesMap, null);

            // if there's nothing in the bindings palette, disable the binding insertion button
            if (m_lbBindings.Items.Count > 0)
            {
                // Preselecting the first binding lets Insert Binding and double-click work at
                // once.
                m_lbBindings.SelectedIndex = 0;
                SetInsertBindingsButtonEnablement(true);
            }
            else
            {
                SetInsertBindingsButtonEnablement(false);
            }
        }

        private void SetBindingsCaption(PageDef pageDef)
        {
            string pageDefCaption;
            // A page definition that is present but not valid is shown the same way as a missing
            // one. Only a valid one shows its UsageId in the caption.
            if (pageDef == null || !pageDef.IsValid)
            {
                pageDefCaption = DTResources.AuthoringPaneNoPagedefSelected;
            }
            else
            {
                pageDefCaption = pageDef.UsageId;
            }

            // to allow the usage id format positional placeholder, we need to hardcode this formatting.
            m_lblAvailableBinding.Text =
                StringHelper.SafeFormat(DTResources.AuthoringPaneBindingsCaption, pageDefCaption);
        }

        // insert the selected binding palette item at the active cell.
        private void InsertBinding()
        {
            // Returns silently when there is no active range or the list is empty. In that case
            // nothing is logged and the selection does not move.
            ExcelRange activeRange = ExcelApplication.Instance.GetActiveRange();
            if (null == activeRange)
            {
                return;
            }

            if (m_lbBindings.Items.Count == 0)
            {
                return;
            }

            string activeAddress = activeRange.Address;
            Logger.CommonLogger.LogVerbose("enter. target: " + activeAddress);

            // get insert object
            PageDefBinding selection = m_lbBindings.SelectedItem as PageDefBinding;

            // delegate the task to the com wrapper. it handles all excel operations necessary to complete insertion
            bool result = m_designer.ComponentManager.InsertBinding(activeRange, selection);
            
            // A false result from ComponentManager.InsertBinding is treated as a cancel. The cell
            // selection and the list selection stay where they were.
            if (!result)
            {
                Logger.CommonLogger.LogVerbose("cancelled");
                return;
            }
            
            // move the selection to the cell below the insertion point
            activeRange[1, 0].Select();
            
            // if we're not at the end of the list, select the next binding
            if (m_lbBindings.Items.Count > 0 && m_lbBindings.SelectedIndex < m_lbBindings.Items.Count - 1) 
            {
                // Advancing lets repeated inserts walk down the list while the cell cursor moves
                // down the sheet. Example: with 3 bindings and index 2 selected, the index stays
                // 2. The count is checked again because the list may have changed during
                // insertion.
                m_lbBindings.SelectedIndex++;
            }

            // Type and Id are read after insertion from the same selection object that was passed
            // to the component manager.
            Logger.CommonLogger.LogInfo("binding inserted at {0}. Type: {1}, ID: {2}",
                                                                activeAddress,
                                                                selection.Type,
                                                                selection.Id);
        }

        /// <summary>
        /// execute component insert logic for the item selected by the user.
        /// </summary>
        private void InsertComponent()
        {
            // When nothing is selected, the cast yields null, and that null is passed on to
            // CommandHandler unchanged.
            UIComponentPaletteItem selectedItem = m_componentsListBox.SelectedItem as UIComponentPaletteItem;

            m_designer.CommandHandler.InsertComponent(selectedItem);
        }

        #region Event handlers

        /// <summary>
        /// Handles both the Insert Binding button and a double-click on the bindings list. The work
        /// runs inside SafeExcelEventHandler.Invoke.
        /// </summary>
        private void HandleInsertBinding(object sender, EventArgs e)
        {
            SafeExcelEventHandler.Invoke(InsertBinding);
        }

        private void HandleInsertComponent(object sender, EventArgs e)
        {
            SafeExcelEventHandler.Invoke(InsertComponent);
        }

        private void HandleAboutLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SafeExcelEventHandler.Invoke(DialogUtils.DisplayAboutBox);
        }

        private void HandleWorkbookPropertiesLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The anonymous delegate defers the read of m_designer.CommandHandler until the link
            // is clicked.
            SafeExcelEventHandler.Invoke(delegate() { m_designer.CommandHandler.EditWorkbookProperties(); });
        }

        private void HandleWorksheetPropertiesLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SafeExcelEventHandler.Invoke(delegate() { m_designer.CommandHandler.EditWorksheetProperties(); });
        }

        private void HandleListBoxMouseMove(object sender, MouseEventArgs e)
        {
            SafeEventHandler.Invoke(delegate()
            {
                ListBox lb = sender as ListBox;
                if (lb == null)
                {
                    return;
                }

                // A drag starts only with the left button held, an armed rectangle, and the
                // pointer outside that rectangle. Example: with a 4x4 DragSize and mouse-down at
                // (100,50), the rectangle is (98,48,4,4), so a move to (103,50) starts the drag.
                if ((e.Button == MouseButtons.Left) &&
                    (m_dragBoxFromMouseDown != Rectangle.Empty) &&
                    (!m_dragBoxFromMouseDown.Contains(e.X, e.Y)))
                {
                    // The item under the current pointer is dragged, not necessarily the selected
                    // item. Moving onto empty space below the last item returns -1 and starts
                    // nothing.
                    int index = lb.IndexFromPoint(e.X, e.Y);
                    if (-1 == index)
                    {
                        return;
                    }

                    object o = lb.Items[index];
                    if (null == o)
                    {
                        return;
                    }

                    // DoDragDrop blocks until the drop completes or is cancelled. The drop target
                    // receives a payload string, not the palette object itself.
                    lb.DoDragDrop(GetDragDropPayload(o), DragDropEffects.Copy);
                }                
            });
        }

        // build the drag payload string describing the dragged component palette item or binding.
        private static string GetDragDropPayload(object selectedObject)
        {
            // A component is identified by its Name and a binding by its Id. Any other item type
            // throws UnexpectedObjectTypeException, which then propagates into the
            // SafeEventHandler.Invoke call of the mouse-move handler.
            DragDropChange ddc = new DragDropChange();

            if (selectedObject is UIComponentPaletteItem)
            {
                ddc.Type = DragDropChangeType.InsertComponent;
                ddc.Data = ((UIComponentPaletteItem)selectedObject).Name;
            }
            else if (selectedObject is PageDefBinding)
            {
                ddc.Type = DragDropChangeType.InsertBinding;
                ddc.Data = ((PageDefBinding)selectedObject).Id;
            }
            else
            {
                throw new UnexpectedObjectTypeException(selectedObject);
            }
            return ddc.GetPayload();
        }

        private void HandleListBoxMouseDown(object sender, MouseEventArgs e)
        {
            SafeEventHandler.Invoke(delegate()
            {
                ListBox lb = sender as ListBox;
                if (lb == null)
                {
                    m_dragBoxFromMouseDown = Rectangle.Empty;
                    return;
                }

                // A press on empty list space disarms the drag, so a later move cannot drag an
                // item from a press that never hit one.
                int index = lb.IndexFromPoint(e.X, e.Y);
                if (-1 == index)
                {
                    m_dragBoxFromMouseDown = Rectangle.Empty;
                    return;
                }

                // SystemInformation.DragSize is the system's movement threshold. The rectangle
                // built from it lets a small jitter during a click stay a click.
                Size dragSize = SystemInformation.DragSize;

                // create rectangle centered on the mouse location, sized to the OS drag size
                Point loc = new Point(e.X - (dragSize.Width / 2),
                e.Y - (dragSize.Height / 2));

                m_dragBoxFromMouseDown = new Rectangle(loc, dragSize);
            });
        }

        private void HandleListBoxMouseUp(object sender, MouseEventArgs e)
        {
            SafeEventHandler.Invoke(delegate()
            { // reset drag rectangle
                // Clearing on release ensures that later moves need a fresh press over an item
                // before any drag can begin.
                m_dragBoxFromMouseDown = Rectangle.Empty;
            });
        }
        #endregion
    }
}
