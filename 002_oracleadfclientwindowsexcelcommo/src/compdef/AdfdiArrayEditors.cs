/*
 * Array editors for worksheet menu items, worksheet and workbook parameters, worksheet events and
 * columns. Each creates new elements through XmlComponentUtils factory methods instead of
 * constructors. All except ColumnArrayEditor ignore the requested item type and always build their
 * single element kind.
 */
using System;
using oracle.adf.client.windows.common_internal.design;

namespace oracle.adf.client.windows.excel.common.compdef
{
  internal sealed class WorksheetMenuItemArrayEditor : AdfdiArrayEditor
  {
    public WorksheetMenuItemArrayEditor(System.Type type)
      : base(type)
    {
    }

    protected override object CreateInstance(Type itemType)
    {
      return XmlComponentUtils.CreateWorksheetMenuItem();
    }
  }

  internal sealed class WorksheetParameterArrayEditor : AdfdiArrayEditor
  {
    public WorksheetParameterArrayEditor(System.Type type) : base(type)
    {
    }

    protected override object CreateInstance(Type itemType)
    {
      return XmlComponentUtils.CreateWorksheetParameter();
    }
  }

  internal sealed class WorkbookParameterArrayEditor : AdfdiArrayEditor
  {
    public WorkbookParameterArrayEditor(System.Type type)
      : base(type)
    {
    }

    protected override object CreateInstance(Type itemType)
    {
      return XmlComponentUtils.CreateWorkbookParameter();
    }
  }

  internal sealed class WorksheetEventArrayEditor : AdfdiArrayEditor
  {
    public WorksheetEventArrayEditor(System.Type type)
      : base(type)
    {
    }

    protected override object CreateInstance(Type itemType)
    {
      return XmlComponentUtils.CreateWorksheetEvent();
    }
  }

  internal sealed class ColumnArrayEditor : AdfdiArrayEditor
  {
    public ColumnArrayEditor(System.Type type)
      : base(type)
    {
    }

    protected override object CreateInstance(Type itemType)
    {
      // Columns come in two kinds, chosen by the requested type. Any type other than
      // ReadOnlyColumn or TableColumn throws ArgumentOutOfRangeException carrying that type.
      if (itemType == typeof(ReadOnlyColumn))
        return XmlComponentUtils.CreateReadOnlyColumn();
      else if (itemType == typeof(TableColumn))
        return XmlComponentUtils.CreateTableColumn();
      else
        throw new ArgumentOutOfRangeException("itemType", itemType, String.Empty);
    }
  }
}
