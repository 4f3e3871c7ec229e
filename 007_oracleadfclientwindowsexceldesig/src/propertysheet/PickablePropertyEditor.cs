/*
 * Chooses what to pick from by the name of the property being edited. Only the property named
 * Project is handled; its choices are the workspace's project names, and the picked string becomes
 * a new PickableProperty. Any other name is logged at verbose level and, like a null name, a
 * foreign value or a cancelled pick, left to the base editor. A null value becomes an empty
 * PickableProperty without a dialog.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  /// <summary>
  /// PickablePropertyEditor takes most of its context from the <see cref="ITypeDescriptorContext"/>
  /// instance that the property sheet's runtime passes in.
  /// </summary>
  /// <remarks>
  /// <para>
  /// PickablePropertyEditor takes most of its context from the <see cref="ITypeDescriptorContext"/>
  /// instance that the property sheet's runtime passes in.
  /// </para>
  /// <para>
  /// It knows about properties that the ADFm designer supports, and it knows about specialized use
  /// cases.
  /// </para>
  /// <para>
  /// PickablePropertyEditor is sealed because it should not be necessary to subclass.  New property pickers should be added
  /// to this editor as they are needed.
  /// </para>
  /// </remarks>
  sealed class PickablePropertyEditor : BaseModalEditor
  {
    #region Methods
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      if (value == null)
      {
        return new PickableProperty();
      }

      PickableProperty pickableProperty = value as PickableProperty;
      if (pickableProperty == null)
      {
        return base.EditValue(context, provider, value);
      }
      string propertyName = PropertySheetUtils.GetPropertyName(context);
      if (propertyName == null)
      {
        return base.EditValue(context, provider, value);
      }

      // Exact, case-sensitive match on the property name.
      if (propertyName.Equals("Project"))
      {
        List<string> choices = DTWorkbookContext.Designer.JdevWorkspace.GetProjectList();
        string currentValue = pickableProperty.Value;
        // The current text goes in by ref as the starting choice and holds the chosen project
        // after OK.
        if (PickItem<string>(choices, context, null, ref currentValue))
        {
          return new PickableProperty { Value = currentValue };
        }
      }
      else
      {
        Logger.CommonLogger.LogVerbose("PickablePropertyEditor: unexpected property encountered: " + propertyName);
        return base.EditValue(context, provider, value);
      }
      
      // Reached when the Project pick is cancelled.
      return base.EditValue(context, provider, value);
    } // EditValue

    /// <summary>
    /// Captions the picker with the property's display name and passes no label text.
    /// </summary>
    private bool PickItem<T>(List<T> choices, ITypeDescriptorContext context, string displayMember, ref T item)
    {
      return Picker.PickItem<T>(choices, displayMember, PropertySheetUtils.GetPropertyDisplayName(context), null, ref item);
    }
    #endregion Methods
  } // class PickablePropertyEditor
}
