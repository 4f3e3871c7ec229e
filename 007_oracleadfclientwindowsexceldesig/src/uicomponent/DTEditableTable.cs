/*
 * Builds and maintains the design-time definition of an editable table: a Table compdef with
 * default batch options, row actions, row limit and tree data. Its columns are laid out as three
 * reserved columns (changed, flagged, status), then columns derived from a tree binding, then a
 * trailing row-key column. CreateNewCompDef assembles that definition. PostInsertUpdate then
 * inserts the sheet columns, updates the column definitions for the new origin and creates a
 * TableMetadata row that owns the Table. GetCompDef, SaveCompDef and Draw all go through that
 * metadata row. Direct edit reads the value expression of a column's update component and creates
 * a default one when none is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  /// <summary>
  /// This component displays a table that can be edited in Excel with rows and columns.
  /// </summary>
  internal sealed class DTEditableTable : DTTable
  {
    /// <summary>
    /// Constructor
    /// </summary>
    internal DTEditableTable()
    {
    }

    /// <summary>
    /// The display name of this component
    /// </summary>
    protected override string DisplayName
    {
      get
      {
        return "ADF Table";
      }
    }

    /// <summary>
    /// Get column defs to be used in this table
    /// </summary>
    /// <returns>array of column def</returns>
    protected override Column[] GetColumnDefs(TableComponent compDef)
    {
      // Any compdef that is not a Table yields null rather than an exception, so callers must
      // accept a null column array.
      Table dataTable = compDef as Table;
      if (dataTable == null)
      {
        return null;
      }

      return dataTable.Columns;
    }

    /// <summary>
    /// Get column's engine value binding expression for direct edit
    /// </summary>
    /// <param name="columnDef"></param>
    /// <returns></returns>
    protected override StringExpression GetDirectEditColumnValueExpression(Column columnDef)
    {
      // Direct cast, so a column def that is not a TableColumn throws InvalidCastException here.
      TableColumn tableColumn = (TableColumn)columnDef;
      
      if (tableColumn.UpdateComponent == null)
      {
        // Creating the missing update component writes it back onto the column, so reading the
        // expression changes the column def as a side effect; the new model-driven component then
        // supplies the expression below.
        tableColumn.UpdateComponent = XmlComponentUtils.CreateModelDrivenColumnComponent();
      }

      Subcomponent componentVal = tableColumn.UpdateComponent;

      // create the expression given the ADF value component
      if (componentVal is ModelDrivenColumnComponent)
      {
        ModelDrivenColumnComponent column = (ModelDrivenColumnComponent)componentVal;
        return column.Value;
      }

      // Each known subcomponent type keeps its editable expression in a different member: a tree
      // node list uses List, and the other three use Value.
      if (componentVal is TreeNodeList)
      {
        TreeNodeList tree = (TreeNodeList)componentVal;
        return tree.List;
      }

      if (componentVal is OutputText)
      {
        OutputText output = (OutputText)componentVal;
        return output.Value;
      }

      if (componentVal is InputText)
      {
        InputText input = (InputText)componentVal;
        return input.Value;
      }

      // Any other subcomponent type is rejected with an exception instead of returning null.
      throw new oracle.adf.client.windows.common_internal.UnexpectedObjectTypeException(componentVal);
    }

    /// <summary>
    /// Create a new compdef for editable table based on page def
    /// </summary>
    /// <param name="binding">The binding used to create the table.</param>
    /// <param name="range">The origin of the component.</param>
    /// <returns>The newly created compdef.</returns>
    protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
    {
      // ComponentID is set before the reserved columns are built because the status column's
      // double-click action is tied to this ID.
      Table tableDef = new Table();

      // create the default component ID
      tableDef.ComponentID = XmlComponentUtils.CreateComponentId("TAB");

      // create the default batch options
      tableDef.BatchOptions = new DataEntryBatchOptionsGroup();

      // create default position binding
      tableDef.Position = XmlComponentUtils.CreateCellReference(range);

      // create default row actions
      tableDef.RowActions = new DataEntryRowActionsGroup();

      // create default rowlimit
      tableDef.RowLimit = CreateRowLimitGroup();

      // create default tree info
      tableDef.TreeID = new TreeBindingID();
      // The tree ID starts empty and is filled from the binding below; with no binding, the table
      // keeps an empty TreeBindingID.
      tableDef.UniqueAttribute = new TreeNodeAttributeExpression();

      // create default rowdata info
      tableDef.RowData = new TreeRowDataGroup();
      // Starts with an empty array rather than null, so there are no cached attributes until some
      // are added.
      tableDef.RowData.CachedAttributes = new CachedTreeAttribute[0];
      tableDef.RowData.ChangeIndicatorAttribute = new TreeNodeAttributeExpression();

      // create the reserved columns
      tableDef.Columns = new TableColumn[3];
      // AddReservedColumns only fills slots 0 to 2 of the three-slot array, which must have been
      // allocated just before this call.
      this.AddReservedColumns(tableDef, tableDef.Columns);

      // Modify the column comp def based on the binding info
      if (binding != null)
      {
        // The binding must be a tree binding; the cast below throws for any other binding type.
        tableDef.TreeID.ID = binding.Id;

        // InitializeColumnsFromTree receives the reserved columns, and the list it returns
        // replaces the whole array, so its contents become the full column set.
        List<Column> columnDefList = InitializeColumnsFromTree((PageDefBindingTree)binding, tableDef.Columns);
        tableDef.Columns = new TableColumn[columnDefList.Count];
        columnDefList.CopyTo(tableDef.Columns);
      }

      // The row-key column is appended after any binding columns. Example: with no binding the
      // table ends with four columns: changed, flagged, status, then the key column at index 3.
      this.AddReservedKeyColumn(tableDef);

      return tableDef;
    }

    /// <summary>
    /// Add the reserved columns
    /// </summary>
    /// <param name="tableDef"></param>
    private void AddReservedColumns(Table tableDef, EditableColumn[] cols)
    {
      // A null or too-short array is only logged at verbose level and left untouched, so no
      // reserved columns are added and no exception is raised.
      if (cols == null || cols.Length < 3)
      {
        string message = string.Format(CultureInfo.InvariantCulture, "UIComponentPaletteItemEditableTable.AddReservedColumns: unexpected condition {0}", (cols == null) ? "null" : cols.Length.ToString(CultureInfo.InvariantCulture));
        oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(message);

        return;
      }

      // changed column
      cols[0] = CreateSpecialColumn("_ADF_ChangedColumn", "COMPONENTS_TABLE_CHANGED_COL_LABEL");
      cols[0].CellStyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_TableChangedColumnStyle");
      // The changed and flagged columns share the triangle header style; only their cell styles
      // differ.
      cols[0].HeaderStyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_TriangleHeaderStyle");

      // flagged column
      cols[1] = CreateSpecialColumn("_ADF_FlagColumn", "COMPONENTS_TABLE_FLAGGED_COL_LABEL");
      cols[1].CellStyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_TableFlagColumnStyle");
      cols[1].HeaderStyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_TriangleHeaderStyle");

      // status column
      cols[2] = CreateSpecialColumn("_ADF_StatusColumn", "COMPONENTS_TABLE_STATUS_COL_LABEL");
      // This must follow CreateSpecialColumn, because InitStatusColumn expects the column's update
      // component to be an OutputText.
      InitStatusColumn(tableDef, cols[2]);
      cols[2].CellStyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_TableDoubleClickCellStyle");
    }

    /// <summary>
    /// Initialize the Status column
    /// </summary>
    /// <param name="tableDef"></param>
    /// <param name="columnDef"></param>
    private void InitStatusColumn(Table tableDef, EditableColumn columnDef)
    {
      OutputText output = columnDef.UpdateComponent as OutputText;
      // Double-clicking a status cell runs the DisplayRowErrors action on this table's
      // ComponentID.
      ActionSet actionSet = XmlComponentUtils.CreateActionSetWithComponentAction(tableDef.ComponentID, "DisplayRowErrors", false);
      output.DoubleClickActionSet = actionSet;
    }

    /// <summary>
    /// Add reserved key column
    /// </summary>
    /// <param name="table"></param>
    internal void AddReservedKeyColumn(Table table)
    {
      EditableColumn rkCol = CreateSpecialColumn("_ADF_RowKeyColumn", "COMPONENTS_TABLE_ROWKEY_COL_LABEL");
      rkCol.CellStyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_TableKeyCellStyle");


      // Grows the array by one and keeps the existing order. Example: 5 columns become 6, with the
      // key column at index 5. The table must already have a non-null Columns array.
      TableColumn[] temp = table.Columns;
      table.Columns = new TableColumn[temp.Length + 1];
      temp.CopyTo(table.Columns, 0);
      table.Columns[table.Columns.Length - 1] = (TableColumn)rkCol;
    }

    /// <summary>
    /// Create the special column, like status column
    /// </summary>
    /// <param name="id"></param>
    /// <param name="resKey"></param>
    /// <returns></returns>
    private EditableColumn CreateSpecialColumn(string id, string resKey)
    {
      // Every special column gets a resource-key header label, an empty output-text update
      // component, and insert reusing update.
      EditableColumn col = XmlComponentUtils.CreateTableColumn();

      col.ID = id;
      col.HeaderLabel = XmlComponentUtils.CreateLabelExpression(resKey);

      // update the text
      OutputText updateVal = XmlComponentUtils.CreateOutputText();
      // An empty value means the special column binds no data through its output text.
      updateVal.Value.Value = string.Empty;

      // default insert/update is OutputText
      col.UpdateComponent = updateVal;
      // Insert has no component of its own and, through InsertUsesUpdate, uses the update
      // component instead.
      col.InsertComponent = null;
      col.InsertUsesUpdate = true;

      // this column def is always static
      col.DynamicColumn = false;

      return col;
    }

    /// <summary>
    /// Actions after Insert/Update UIComponent
    /// </summary>
    /// <param name="cellCompDef"></param>
    /// <param name="newOrigin"></param>
    protected override void PostInsertUpdate(CellComponent cellCompDef, ExcelRange newOrigin)
    {
      Table tableDef = (Table)cellCompDef;
      // A table with null Columns is treated as having zero columns when sheet columns are
      // inserted.
      int columnCount = (tableDef.Columns != null) ? tableDef.Columns.Length : 0;

      // newOrigin is passed by ref, so this call may replace it; the column update and InsertTable
      // below use whatever origin it leaves.
      DTTable.InsertTableColumns(ref newOrigin, columnCount);
      UpdateTableComponentColumns(newOrigin, tableDef.ComponentID, tableDef.Columns);
      // The metadata row is created only after the sheet columns exist at the final origin.
      this.InsertTable(newOrigin, tableDef);
    }

    /// <summary>
    /// Insert table
    /// </summary>
    private void InsertTable(ExcelRange origin, Table tableDef)
    {
      // The cast holds because CreateMetadataRow is overridden below to return a TableMetadata.
      TableMetadata tableMD = (TableMetadata)CreateMetadataRow(origin);
      tableMD.Table = tableDef;

      DTTable.UpdateTableOrigins(origin, tableMD, tableDef.Columns, new List<int>());
    }

    /// <summary>
    /// Override - create a table row instead of cell component row
    /// </summary>
    /// <param name="origin"></param>
    /// <returns></returns>
    protected override MetadataSheetRow CreateMetadataRow(ExcelRange origin)
    {
      return new TableMetadata(Designer.MetadataMgr, origin);
    }

    /// <summary>
    /// Create a table column based on ADF table column
    /// </summary>
    /// <param name="treeId"></param>
    /// <param name="colName"></param>
    /// <returns></returns>
    protected override Column CreateTreeColumn(string treeId, string colName)
    {
      // A binding column's header is a binding-hints label built from the tree ID and column name,
      // and its ID is the column name itself.
      TableColumn col = XmlComponentUtils.CreateTableColumn();
      col.HeaderLabel = new LabelExpression();
      col.HeaderLabel.Value = ExpressionUtils.ConstructBindingHintsLabelExpression(treeId, colName);
      col.ID = colName;

      InputText bindingInput = XmlComponentUtils.CreateInputText();
      // Each cell edits the row attribute named colName through an input text; insert reuses this
      // update component.
      bindingInput.Value.Value = ExpressionUtils.ConstructRowBindingExpression(colName);
      col.UpdateComponent = bindingInput;
      col.InsertComponent = null;
      col.InsertUsesUpdate = true;

      col.DynamicColumn = false;

      return col;
    }

    /// <summary>
    /// Updates the UI from the UI metadata
    /// </summary>
    internal override void Draw()
    {
      TableMetadata md = this.MetadataRow as TableMetadata;
      Table tableDef = md.Table;

      // When no Table is stored, Draw leaves the sheet unchanged.
      if (tableDef != null)
      {
        this.ReinitializeTablePlaceholders(md.Columns, tableDef.Columns);
      }
    }

    /// <summary>
    /// Get the cell comp def from the metadata row
    /// </summary>
    /// <returns>the cell comp def</returns>
    protected override CellComponent GetCompDef()
    {
      TableMetadata md = (TableMetadata)this.MetadataRow;
      return md.Table;
    }

    /// <summary>
    /// Replace the cell comp def in the metadata row
    /// </summary>
    /// <param name="newCompDef"></param>
    protected override void SaveCompDef(CellComponent newCompDef)
    {
      TableMetadata md = (TableMetadata)this.MetadataRow;
      // Replaces the Table held by the metadata row; the cast throws if the compdef is not a
      // Table.
      md.Table = (Table)newCompDef;
    }
  }
}
