/*
 * Lets the author choose a page-definition binding for binding-ID properties. EditValue maps the
 * declared property type to a matching BindingID subclass. PickBindingID turns that subclass into
 * a filter of allowed binding kinds, and PickBinding shows the selection dialog over the current
 * page definition. On OK, a new BindingID of the property type carries the chosen ID. On cancel,
 * or for unknown types, the base editor handles the value. The expression editor reuses
 * PickBinding.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using System.Collections.Generic;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  sealed class ADFmBindingEditor : BaseModalEditor
  {
    /// <summary>
    /// Sets bindingID.ID from the user's choice and returns true. A null argument or a cancelled
    /// dialog returns false and leaves ID as it was. The filter is chosen by runtime type, and a
    /// plain BindingID matches none of the branches, so it passes an empty filter list.
    /// </summary>
    static internal bool PickBindingID(ref BindingID bindingID)
    {
      if (bindingID == null)
      {
        return false;
      }

      List<string> bindingOrAccessorsList = new List<string>();
      if (bindingID is ActionBindingID)
      {
        bindingOrAccessorsList.AddRange(pagedef.PageDef.PageDefBindingFilterAction);
      }
      else if (bindingID is AttributeBindingID)
      {
        bindingOrAccessorsList.AddRange(pagedef.PageDef.PageDefBindingFilterAttributeValues);
      }
      else if (bindingID is ListBindingID)
      {
        bindingOrAccessorsList.AddRange(pagedef.PageDef.PageDefBindingFilterList);
      }
      else if (bindingID is TableBindingID)
      {
        bindingOrAccessorsList.AddRange(pagedef.PageDef.PageDefBindingFilterTable);
      }
      else if (bindingID is TreeBindingID)
      {
        bindingOrAccessorsList.AddRange(pagedef.PageDef.PageDefBindingFilterTree);
      }
      PageDefBinding selectedBinding;
      if (PickBinding(bindingOrAccessorsList, out selectedBinding) == false)
      {
        return false;
      }
      bindingID.ID = selectedBinding.Id;
      return true;
    } // PickBindingID

    /// <summary>
    /// Shows the binding dialog for the current page definition, limited to the binding kinds in
    /// includes, and disposes it afterwards. binding is null whenever the result is false; true
    /// means OK was pressed and a binding was selected.
    /// </summary>
    internal static bool PickBinding(List<string> includes, out PageDefBinding binding)
    {
      pagedef.PageDef pd = PropertySheetUtils.CurrentPageDef;
      Hashtable his = DesignerImages.BindingsImagesMap;      
      SelectPageDefBindingDialog sbd = new SelectPageDefBindingDialog(pd, his, includes);
      try
      {
        binding = null;
        if (sbd.ShowDialog(ParentWindow.GetInstance) != DialogResult.OK)
        {
          return false;
        }
        binding = sbd.SelectedBinding;
        return binding != null;
      }
      finally
      {
        sbd.Dispose();
      }
    } // PickBinding

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // val is null when the incoming value is not a BindingID; each branch below swaps in an
      // empty instance when val is null or of a different subclass.
      BindingID val = value as BindingID;
      Type pt = PropertySheetUtils.GetPropertyType(context);
      if (pt == null)
      {
        return base.EditValue(context, provider, value);
      }
      else if (pt == typeof(ActionBindingID))
      {
        if (!(val is ActionBindingID))
        {
          val = new ActionBindingID();
        }
      }
      else if (pt == typeof(AttributeBindingID))
      {
        if (!(val is AttributeBindingID))
        {
          val = new AttributeBindingID();
        }
      }
      else if (pt == typeof(ListBindingID))
      {
        if (!(val is ListBindingID))
        {
          val = new ListBindingID();
        }
      }
      else if (pt == typeof(TableBindingID))
      {
        if (!(val is TableBindingID))
        {
          val = new TableBindingID();
        }
      }
      else if (pt == typeof(TreeBindingID))
      {
        if (!(val is TreeBindingID))
        {
          val = new TreeBindingID();
        }
      }
      else if (pt == typeof(BindingID))
      {
        // For a plain BindingID property any subclass value is kept, so its runtime type chooses
        // the filter in PickBindingID.
        if (val == null)
        {
          val = new BindingID();
        }
      }
      else
      {
        return base.EditValue(context, provider, value);
      }

      if (PickBindingID(ref val) == false)
      {
        return base.EditValue(context, provider, value);
      }
     
      // Built fresh from the property type, so the grid receives a new instance carrying only the
      // ID, even when val was the incoming object.
      BindingID newVal = pt.GetConstructor(new Type[0]).Invoke(null) as BindingID;
      newVal.ID = val.ID;
      return newVal;
    } // EditValue
  } // class ADFmBindingEditor
}
