/*
 * Array editor for action lists. It offers a fixed set of action types to add and builds a new
 * instance of whichever type the user picks.
 */
using System;
using oracle.adf.client.windows.common_internal.design;

namespace oracle.adf.client.windows.excel.common.compdef
{
  /// <summary>
  /// Editor used by properties of type Action[] for visual indexed properties
  /// under the browsable object.
  /// </summary>
  internal sealed class ActionArrayEditor : AdfdiArrayEditor
  {
    // Built once per editor and returned by CreateNewItemTypes on every call. A field initializer,
    // because Mono's CollectionEditor constructor already asks for the types.
    private Type[] m_itemTypes = new Type[]
      {
        typeof(ADFmAction),
        typeof(ComponentAction),
        typeof(WorksheetMethod),
        typeof(Confirmation),
        typeof(Dialog)        
      };
    public ActionArrayEditor(System.Type type)
      : base(type)
    {
    }

    protected override Type[] CreateNewItemTypes()
    {
      return m_itemTypes;
    }

    protected override object CreateInstance(Type itemType)
    {
      // Dialog is built through XmlComponentUtils rather than its constructor. Any type outside
      // the handled list throws ArgumentOutOfRangeException with the type name.
      if (itemType == typeof(ADFmAction))
        return new ADFmAction();
      else if (itemType == typeof(ComponentAction))
        return new ComponentAction();
      else if (itemType == typeof(WorksheetMethod))
        return new WorksheetMethod();
      else if (itemType == typeof(Confirmation))
        return new Confirmation();
      else if (itemType == typeof(Dialog))
        return XmlComponentUtils.CreateDialog();
      else if (itemType == typeof(Action))
        return new Action();
      else
        throw new ArgumentOutOfRangeException("itemType", itemType.ToString());
    }
  }
}
