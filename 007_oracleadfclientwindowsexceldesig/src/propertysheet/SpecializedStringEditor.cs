/*
 * Gives the Method and ComponentID string properties of a ComponentAction a modal picker for a
 * component and one of its methods. GetEditStyle and EditValue both test IsComponentAction, so
 * every other string keeps the base UITypeEditor behaviour. The picked action supplies the edited
 * property's text as the return value. Its other half is written straight onto the instance,
 * keeping the two properties paired.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.common.util;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  /// <summary>
  /// SpecializedStringEditor takes most of its context from the
  /// TypeDescriptorContext that the property sheet's runtime passes in.
  /// </summary>
  /// <remarks>
  /// <para>
  /// SpecializedStringEditor takes most of its context from the
  /// TypeDescriptorContext that the property sheet's runtime passes in.
  /// </para>
  /// <para>
  /// It knows about properties that the ADFDI designer supports, and it
  /// knows about specialized use cases.
  /// </para>
  /// <para>
  /// SpecializedStringEditor is sealed because it should not be necessary
  /// to subclass.  New property pickers should be added to this editor as
  /// they are needed.
  /// </para>
  /// </remarks>
  sealed class SpecializedStringEditor : UITypeEditor
  {
    #region Methods
    /// <summary>
    /// True only when the instance is a ComponentAction and the property name is Method or
    /// ComponentID, ignoring case.
    /// </summary>
    static bool IsComponentAction(ITypeDescriptorContext context)
    {
      if (context.Instance is ComponentAction)
      {
        PropertyDescriptor desc = context.PropertyDescriptor;
        if (desc != null)
        {
          if (desc.Name.Equals("Method", StringComparison.OrdinalIgnoreCase) ||
              desc.Name.Equals("ComponentID", StringComparison.OrdinalIgnoreCase))
          {
            return true;
          }
        }
      }
      return false;
    } // IsComponentAction

    /// <summary>
    /// Returns the new text for the edited property and sets the sibling property directly on the
    /// instance, since EditValue hands back only one value. A cancelled pick returns the base
    /// editor's result.
    /// </summary>
    object EditComponentAction(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      ComponentAction thisAction = context.Instance as ComponentAction;
      ComponentAction pickedAction = PickComponentAction(thisAction);
      if (pickedAction == null)
      {
        return base.EditValue(context, provider, value);
      }

      string newRepresentationalValue;
      if (context.PropertyDescriptor.Name.Equals("ComponentID", StringComparison.OrdinalIgnoreCase))
      {
        newRepresentationalValue = pickedAction.ComponentID;
        // Editing ComponentID also copies Method, and editing Method copies ComponentID, so the
        // instance never holds a component from one pick and a method from another.
        thisAction.Method = pickedAction.Method;
      }
      else
      {
        newRepresentationalValue = pickedAction.Method;
        thisAction.ComponentID = pickedAction.ComponentID;
      }
      return newRepresentationalValue;
    } // EditComponentAction

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      if (IsComponentAction(context))
      {
        // Modal makes the grid show the ellipsis button that calls EditValue.
        return UITypeEditorEditStyle.Modal;
      }
      return base.GetEditStyle(context);
    } // GetEditStyle

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      if (IsComponentAction(context))
      {
        return EditComponentAction(context, provider, value);
      }
      return base.EditValue(context, provider, value);
    } // EditValue

    /// <summary>
    /// Shows the method dialog for the current worksheet and metadata manager. The existing action
    /// is preselected only when both ComponentID and Method are non-empty. Returns the dialog's
    /// action on OK, null on cancel, and disposes the dialog either way.
    /// </summary>
    static ComponentAction PickComponentAction(ComponentAction componentAction)
    {
      WorkbookDesigner designer = DTWorkbookContext.Designer;
      ExcelWorksheet worksheet = designer.CurrentSheetContext.Worksheet;
      DTMetadataMgr mdMgr = designer.MetadataMgr;
      ImageList imageList = DesignerImages.ImageList;
      string dialogTitle = DTResources.DialogsChooseComponentMethodTitle;

      SelectComponentMethodDialog selectMethodDialog = new SelectComponentMethodDialog(worksheet, mdMgr, dialogTitle, imageList);
      try
      {
        if (!string.IsNullOrEmpty(componentAction.ComponentID) && !string.IsNullOrEmpty(componentAction.Method))
        {
          selectMethodDialog.ComponentAction = componentAction;
        }
        ComponentAction ret =  (selectMethodDialog.ShowDialog(ParentWindow.GetInstance) != DialogResult.OK)
          ? null : selectMethodDialog.ComponentAction;
        return ret;
      }
      finally
      {
        selectMethodDialog.Dispose();
      }
    } // PickComponentAction
    #endregion Methods
  } // class SpecializedStringEditor
}
