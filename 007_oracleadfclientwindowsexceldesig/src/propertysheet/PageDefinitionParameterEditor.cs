/*
 * Lets the author pick one of the current page definition's parameters for a
 * PageDefinitionParameter property. The choices come from the page definition, or form an empty
 * list when none is loaded. The stored Name preselects the parameter with the matching Id, and a
 * pick returns a new PageDefinitionParameter named after the chosen Id. Other property types and a
 * cancelled pick go to the base editor.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  sealed class PageDefinitionParameterEditor : BaseModalEditor
  {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      Type pt = PropertySheetUtils.GetPropertyType(context);
      if (pt == null || pt != typeof(PageDefinitionParameter))
      {
        return base.EditValue(context, provider, value);
      }

      PageDefinitionParameter pdp = (PageDefinitionParameter)value;
      pagedef.PageDef pd = PropertySheetUtils.CurrentPageDef;
      string caption = PropertySheetUtils.GetPropertyDisplayName(context);
      string displayField = "Id";
      List<pagedef.PageDefParameter> choices = (pd != null) ? pd.Parameters : new List<pagedef.PageDefParameter>();

      // current is null when no parameter Id equals the stored name; on OK it holds the chosen
      // parameter.
      pagedef.PageDefParameter current = GetCurrent(choices, pdp);
      if (Picker.PickItem<pagedef.PageDefParameter>(choices, displayField, caption, null, ref current))
      {
        return new PageDefinitionParameter { Name = current.Id };
      }
      return base.EditValue(context, provider, value);
    }

    /// <summary>
    /// Returns the first parameter whose Id equals old.Name exactly, with case; null entries and
    /// entries with a null Id never match.
    /// </summary>
    static pagedef.PageDefParameter GetCurrent(List<pagedef.PageDefParameter> choices, PageDefinitionParameter old)
    {
      return choices.Find(delegate(pagedef.PageDefParameter pdp)
      {
        return (old != null && pdp != null && pdp.Id != null) ? pdp.Id.Equals(old.Name) : false;
      });
    }
  }
}
