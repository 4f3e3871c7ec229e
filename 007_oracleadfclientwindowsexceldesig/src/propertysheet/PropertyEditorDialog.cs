/*
 * Hosts a PropertyGrid for editing one CompDef in a modal dialog. The constructor stores the
 * WorkbookDesigner in the static PropertySheetUtils.DesignerInstanceForEditors, where the dialog
 * page, pagedef file and tree node expression editors read it, and HandleFormClosed clears it
 * again. Setting the selected object also subscribes to the site's IComponentChangeService, so
 * outside changes to that component refresh the grid. In headless runs the auto-close hook can
 * expand the grid, find a property by its label and invoke its UITypeEditor directly with a stub
 * context.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.res;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;
using oracle.adf.client.windows.common.logging;
using System.Drawing.Design;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    internal sealed partial class PropertyEditorDialog : AdfdiForm
    {
        /// <summary>
        /// Backing store for SelectedObject, and the object HandleComponentChanged compares changed
        /// components against.
        /// </summary>
        private object m_selectedObject;

        private IComponentChangeService m_changeService;

        internal PropertyEditorDialog(string title, CompDef compDefToEdit, WorkbookDesigner designer) :
            this(title, DTResources.PropertysheetEditcomponentPrompt, compDefToEdit, designer)
        {
        }

        internal PropertyEditorDialog(string title, string prompt, CompDef compDefToEdit, WorkbookDesigner designer)
        {
            // Controls are created here, so every use of m_btnOK, m_btnCancel, m_lblPrompt and
            // m_propertyGrid below must follow this call.
            InitializeComponent();
            MsgUtils.ConfigureCulture(this);
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);

            Text = title;
            m_lblPrompt.Text = prompt;
            SelectedObject = compDefToEdit;
            // Must be set before any grid editor runs, because the editors read the designer from
            // here instead of receiving it.
            PropertySheetUtils.DesignerInstanceForEditors = designer;
            PreAutoCloseAction = TestInvokePropertyEditor;
        }

        /// <summary>
        ///  Updates the selected object in the property grid and hooks
        ///  up the IComponentChangeService so the property grid is kept
        ///  up to date.
        /// </summary>
        internal object SelectedObject
        {
            get { return m_selectedObject; }
            // The setter is private, so the change-service subscription is made only for the
            // component passed to the constructor. Each assignment would add another handler.
            private set
            {
                m_selectedObject = value;
                m_propertyGrid.SelectedObject = m_selectedObject;
                HookComponentChangedEvent();
            }
        }

        private void HookComponentChangedEvent()
        {
            IComponent component = SelectedObject as IComponent;
            // Plain objects, unsited components and sites without a change service are left
            // without refresh wiring.
            if (component == null)
            {
                return;
            }
            ISite site = component.Site;
            if (site == null)
            {
                return;
            }
            IComponentChangeService changeService = site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (changeService == null)
            {
                return;
            }
            changeService.ComponentChanged += HandleComponentChanged;
            m_changeService = changeService;
        }

        private void HandleComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            SafeEventHandler.Invoke(() =>
            {
                // Changes to other components on the same site are ignored, and only the edited
                // object causes a refresh.
                if (e.Component != null && e.Component.Equals(SelectedObject))
                {
                    m_propertyGrid.Refresh();
                }
            });
        }

        private void HandleFormClosed(object sender, FormClosedEventArgs e)
        {
            PropertySheetUtils.DesignerInstanceForEditors = null; // Avoid leaking
            if (m_changeService != null)
            {
                m_changeService.ComponentChanged -= HandleComponentChanged;
                m_changeService = null;
            }
        }

        /// <summary>
        /// Entry point for headless runs - an action which inspects the window before we auto-press
        /// OK or Cancel. The properties being tested are:
        ///
        /// 1. PropertyEditorDialog.InvokeEditor.property: The name of the property for which the editor will be invoked
        /// 
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void TestInvokePropertyEditor()
        {
            SafeEventHandler.Invoke(() =>
            {
                // Expanding first creates the nested grid items, so FindProperty can reach them.
                m_propertyGrid.ExpandAllGridItems();
                string propertyName;
                if (ClientInfo.Instance.Headless.Properties.TryGetValue("PropertyEditorDialog.InvokeEditor.property",
                                                                         out propertyName))
                {
                    InvokePropertyEditor(propertyName);
                }
            });
        }

        [ExcludeFromCodeCoverage]
        private void InvokePropertyEditor(string propertyName)
        {
            GridItem gridItem = FindProperty(propertyName);
            gridItem.Select();
            PropertyDescriptor pd = gridItem.PropertyDescriptor;
            UITypeEditor editor = pd.GetEditor(typeof(UITypeEditor)) as UITypeEditor;
            // The stub context supplies only the PropertyDescriptor, and no service provider is
            // passed. This path therefore works only for editors that need nothing more.
            TestEditorContext context = new TestEditorContext(pd);
            object newValue = editor.EditValue(context, null, gridItem.Value);
            // The new value is written to the parent item's value, which is the object that owns
            // the property.
            pd.SetValue(gridItem.Parent.Value, newValue);
            m_propertyGrid.Refresh();
        }

        [ExcludeFromCodeCoverage]
        private GridItem FindProperty(string label)
        {
            GridItem gridItem = m_propertyGrid.SelectedGridItem;
            GridItem rootItem = null;
            // Find the root item, as FindProperty searches from there.
            while (rootItem == null)
            {
                // Climbs Parent links from the current selection until the Root item is found.
                // This needs a selected item to start from.
                if (gridItem.GridItemType == GridItemType.Root)
                {
                    rootItem = gridItem;
                }
                else
                {
                    gridItem = gridItem.Parent;
                }
            }

            return FindProperty(rootItem.GridItems, label);
        }

        [ExcludeFromCodeCoverage]
        private GridItem FindProperty(GridItemCollection items, string label)
        {
            foreach (GridItem gridItem in items)
            {
                switch (gridItem.GridItemType)
                {
                    // Categories hold no value of their own, so they are only searched through.
                    case GridItemType.Category:
                        GridItem categoryResult = FindProperty(gridItem.GridItems, label);
                        if (categoryResult != null)
                        {
                            return categoryResult;
                        }
                        break;

                    case GridItemType.ArrayValue:
                    case GridItemType.Property:
                        // Labels are compared with String.Equals, so a match must be exact and
                        // case-sensitive. The search is depth-first and returns the first hit.
                        if (gridItem.Label.Equals(label))
                        {
                            return gridItem;
                        }
                        if (gridItem.Expandable)
                        {
                            GridItem childResult = FindProperty(gridItem.GridItems, label);
                            if (childResult != null)
                            {
                                return childResult;
                            }
                        }
                        break;
                }
            }
            // Null when no item in this collection or below it has the label.
            return null;
        }
    }
}
