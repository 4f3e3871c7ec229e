/*
 * Lets the author choose which kind of subcomponent a property holds, from the four types in
 * s_treeTypes shown by type name. A null value gets a new subcomponent of the chosen type. A value
 * of a different type is replaced by a new one built from the old subcomponent. Picking the same
 * type, or cancelling, leaves the edit to the base editor.
 */
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.res;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  sealed class SubcomponentEditor : BaseModalEditor
  {
    static readonly List<Type> s_treeTypes = new List<Type> { typeof(InputText), typeof(OutputText), typeof(TreeNodeList), typeof(ModelDrivenColumnComponent) };

    #region Methods
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      Type oldType = (value == null) ? null : value.GetType();
      // The current runtime type goes to the picker by ref as its starting choice; after OK it
      // holds the picked type.
      Type newType = oldType;
      string titlePicker = DTResources.DialogsChooseComponentTitle;
      string lbl = DTResources.DialogsChooseComponentToCreate;
      if (Picker.PickItem<Type>(s_treeTypes, "Name", titlePicker, lbl, ref newType))
      {
        if (value == null)
        {
          return XmlComponentUtils.CreateSubcomponent(newType);
        }
        else if (newType != oldType)
        {
          return XmlComponentUtils.CreateSubcomponent(newType, value as Subcomponent);
        }
      }
      return base.EditValue(context, provider, value);
    } // EditValue
    #endregion Methods
  } // class SubcomponentEditor
}
