using oracle.adf.client.windows.common;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.contexts;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.validation;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.expression;

using System;
using System.Collections.Generic;

using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// This class handles ColumnComponent.
  /// </summary>
  internal sealed class RTColumn : IBindable, ISubcomponentOwner, ITimeZoneSensitive,
      oracle.adf.client.windows.common_internal.IEventListener
  {
    internal enum VisibilityType
    {
      Always,
      Never,
      Dynamic
    }

  #region Data Members

    /// <summary>
    /// row offset of the insert row.
    /// </summary>
    private const int InsertStateRow = -888888888;

    /// <summary>
    /// row offset that denotes an invalid row.
    /// </summary>
    private const int InvalidRow = -999999999;

    /// <summary>
    /// cache the sheetwide column index.
    /// </summary>
    private int m_sheetOriginColumn = -1;

    /// <summary>
    /// the parent runtime worksheet.
    /// </summary>
    private RuntimeWorksheet m_runtimeWorksheet;

    /// <summary>
    /// column definition cache.
    /// </summary>
    private ColumnDefCache m_columnDefCache;

    private RTSubcomponent m_insertSubcomponent;

    /// <summary>
    /// update subcomponent for the this column.
    /// </summary>
    private RTSubcomponent m_updateSubcomponent;

    /// <summary>
    /// maintain the header as expression.
    /// </summary>
    private RTStringExpression m_headerExpression;

    /// <summary>
    /// maintain the header style as expression.
    /// </summary>
    private RTStringExpression m_headerStyleExpression;

    /// <summary>
    /// maintain the cell style as expression.
    /// </summary>
    private RTStringExpression m_cellStyleExpression;

    /// <summary>
    /// maintain the tool tip as expression.
    /// </summary>
    private RTStringExpression m_toolTipExpression;

    /// <summary>
    /// maintain the group header label as expression.
    /// </summary>
    private RTStringExpression m_groupHeaderLabelExpression;

    /// <summary>
    /// maintain the group header stylename as expression.
    /// </summary>
    private RTStringExpression m_groupHeaderStyleNameExpression;

    /// <summary>
    /// maintain the group header tooltip as expression.
    /// </summary>
    private RTStringExpression m_groupHeaderTooltipExpression;

    /// <summary>
    /// maintain the group boundary as expression.
    /// </summary>
    private RTStringExpression m_groupBoundaryExpression;

    /// <summary>
    /// maintain the visible flag as expression.
    /// </summary>
    private RTBooleanExpression m_visibleExpression;

    private VisibilityType m_visibility;

    /// <summary>
    /// indicates that the visible expression is dynamic.
    /// </summary>
    private bool m_checkVisibility = true;

    private bool m_isVisible = true;

    /// <summary>
    /// indicates the column is a dynamic column.
    /// </summary>
    private bool m_isDynamicColumnEnabled;

    /// <summary>
    /// indicates that this is the an expanded dynamic column header.
    /// </summary>
    private bool m_isExpandedDynamicColumn;

    /// <summary>
    /// holds the dynamic properties context.
    /// </summary>
    private DynamicColumnProperties m_dynamicColumnProperties;

    /// <summary>
    /// maintain the width flag as expression.
    /// </summary>
    private RTDoubleExpression m_widthExpression;

    private bool m_alwaysUnlocked;

    /// <summary>
    /// The expression that holds the TriggersRowRefresh value.
    /// </summary>
    private RTBooleanExpression m_triggersRowRefreshExpression;

    /// <summary>
    /// Holds the evaluated value of TriggersRowRefresh,
    /// if it is not row dependent.
    /// </summary>
    private bool m_triggersRowRefresh;

    /// <summary>
    /// Indicates that TriggersRowRefresh has been evaluated once.
    /// If not row dependent, we cache its value in m_triggersRowRefresh
    /// to avoid re-evaluation.
    /// </summary>
    private bool m_isTriggersRowRefreshChecked;
  #endregion

  #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="parent">Parent Column Collection</param>
    /// <param name="runtimeWorksheet">RuntimeWorksheet</param>
    /// <param name="columnDefCache">The column metadata.</param>
    public RTColumn(RTColumnCollection parent, RuntimeWorksheet runtimeWorksheet,
                    ColumnDefCache columnDefCache)
    {
      ColumnCollection = parent;
      m_runtimeWorksheet = runtimeWorksheet;
      m_columnDefCache = columnDefCache;

      m_headerExpression = new RTStringExpression(runtimeWorksheet, this,
                                                   columnDefCache.ColumnDef.
                                                   HeaderLabel);
      m_headerExpression.PropertyName = "HeaderLabel";

      m_headerStyleExpression = new RTStringExpression(runtimeWorksheet, this,
                                                        columnDefCache.
                                                        ColumnDef.
                                                        HeaderStyleName);
      m_headerStyleExpression.PropertyName = "HeaderStyleName";

      m_cellStyleExpression = new RTStringExpression(runtimeWorksheet, this,
                                                      columnDefCache.ColumnDef.
                                                      CellStyleName);
      m_cellStyleExpression.PropertyName = "CellStyleName";

      LabelExpression toolTip = columnDefCache.ColumnDef.Tooltip;

      if (toolTip != null)
      {
        m_toolTipExpression = new RTStringExpression(runtimeWorksheet, this,
                                                     toolTip);
        m_toolTipExpression.PropertyName = "ColumnToolTip";

        //Set flag that this sheet may have tooltips
        m_runtimeWorksheet.HasTooltips = true;

        //Set flag that this table can have tooltips
        BaseTable.HasTooltips = true;
      }

      // check the table type.
      Column columnDef = columnDefCache.ColumnDef;
      RTBaseTable baseTable = this.BaseTable;

      if ((baseTable is RTTable) && (columnDef is EditableColumn))
      {
        EditableColumn editableColumn = columnDef as EditableColumn;

        m_updateSubcomponent = CreateColumnRTComponent(editableColumn.UpdateComponent);
        m_widthExpression = new RTDoubleExpression(runtimeWorksheet, this,
                                                   this.EditableColumnDef.Width, 0);
        // bind the insert sub component only if the table is not in read-only mode
        // and the insert component is specified and used.
        if (!editableColumn.InsertUsesUpdate && (editableColumn.InsertComponent != null)
            && ((RTTable)baseTable).InsertRowEnabled)
        {
          m_insertSubcomponent = CreateColumnRTComponent(editableColumn.InsertComponent);
        }

        // set the dynamicColumnFlag.
        m_isDynamicColumnEnabled = editableColumn.DynamicColumn;

        // check if not dynamic column.
        if (!m_isDynamicColumnEnabled)
        {
          RTBooleanExpression visibilityExpression =
            new RTBooleanExpression(m_runtimeWorksheet, this,
                                    editableColumn.Visible, true);
          visibilityExpression.PropertyName = "Visible";

          if(!visibilityExpression.IsLiteralExpression
              || visibilityExpression.IsExcelFormula)
          {
              m_visibility = VisibilityType.Dynamic;
              m_visibleExpression = visibilityExpression;
          }
          else
          {
              m_visibility = visibilityExpression.Value
                  ? VisibilityType.Always
                  : VisibilityType.Never;
          }

          m_alwaysUnlocked = "_ADF_ChangedColumn".Equals(editableColumn.ID)
            || "_ADF_FlagColumn".Equals(editableColumn.ID);

          m_groupHeaderLabelExpression = new RTStringExpression(runtimeWorksheet, this,
                              editableColumn.GroupHeader.Label);

          m_groupHeaderStyleNameExpression = new RTStringExpression(runtimeWorksheet, this,
                              editableColumn.GroupHeader.StyleName);

          m_groupHeaderTooltipExpression = new RTStringExpression(runtimeWorksheet, this,
                              editableColumn.GroupHeader.Tooltip);

          m_groupBoundaryExpression = new RTStringExpression(runtimeWorksheet,
              this, editableColumn.GroupHeader.Boundary);
        }

        if (Table.AutoRefreshRowEnabledInRowActions)
        {
          m_triggersRowRefreshExpression =
            new RTBooleanExpression(
                runtimeWorksheet, this, editableColumn.TriggersRowRefresh, false);

          m_triggersRowRefreshExpression.PropertyName = "TriggersRowRefresh";
        }

        InEditableTable = true;
      }
      else if ((baseTable is RTReadOnlyTable) && (columnDef is ReadOnlyColumn))
      {
        ReadOnlyColumn readOnlyColumn = columnDef as ReadOnlyColumn;
        m_updateSubcomponent = CreateColumnRTComponent(readOnlyColumn.OutputText);

        InEditableTable = false;
      }
      else
        throw new InvalidOperationException(
          string.Format("Unexpected types: table={0}, column={1}",
            baseTable.GetType(), columnDef.GetType()));
    }
    #endregion

    #region IBindable

    /// <summary>
    /// Bind this object to the BAS data source.
    /// </summary>
    public void Bind()
    {
      if (m_isDynamicColumnEnabled)
          return;

      BindObject(m_headerExpression);
      BindObject(m_headerStyleExpression);
      BindObject(m_cellStyleExpression);

      BindObject(m_updateSubcomponent);
      BindObject(m_insertSubcomponent);

      BindObject(m_visibleExpression);
      BindObject(m_widthExpression);
      BindObject(m_toolTipExpression);
      BindObject(m_groupHeaderLabelExpression);
      BindObject(m_groupHeaderStyleNameExpression);
      BindObject(m_groupHeaderTooltipExpression);
      BindObject(m_groupBoundaryExpression);

      if (AutoRefreshRowEnabled)
      {
          BindObject(m_triggersRowRefreshExpression);
      }
    } // end Bind

    /// <summary>
    /// Terminate the column
    /// </summary>
    public void Terminate()
    {
      if (m_insertSubcomponent != null)
        m_insertSubcomponent.Terminate();
      if (m_updateSubcomponent != null)
        m_updateSubcomponent.Terminate();

      if (m_toolTipExpression != null)
      {
        ExcelRange sheetOriginCell = SheetOriginCell;

        if (sheetOriginCell != null)
          sheetOriginCell.ClearComments();
      }
    }// end Terminate

    internal bool TransferSheetDataToModel(bool changesOnly)
    {
      // Don't transfer data if invisible
      if (!IsVisible)
        return false;

      RTSubcomponent subComponent = this.Subcomponent;
      if (null == subComponent)
        return false;

      return subComponent.TransferSheetDataToModel(changesOnly);
    }

    internal RTStringExpression CellStyleExpression
    {
      get { return m_cellStyleExpression; }
    }

    public void TransferModelDataToSheet()
    {
      ExcelRange cell = CellOrigin;
      if (null == cell)
        return;

      // remove any existing validation.
      cell.DeleteValidation();

      // see if the sub component for the current mode is null or the
      // row that we are currently processing is not in the table data area.
      RTSubcomponent subComponent = this.Subcomponent;
      if (null == subComponent)
      {
        // log the fact that this data cell shouldn't be touched.
        Logger.CommonLogger.LogVerbose("exit: null cell component at: {0}", cell);

        // make sure the content of this cell is cleared.
        cell.Value2 = null;
        return;
      }

      // First transfer the data.
      subComponent.TransferModelDataToSheet();

      // Then set the style and the locked state based on the current row mode.
      subComponent.ApplyStyleAndLocked(m_cellStyleExpression.Value,
        !AlwaysUnlocked && subComponent.ReadOnly);
    }

    /// <summary>
    /// Create the runtime subcomponent for the specified subcomponent definition.
    /// </summary>
    /// <param name="subcomponentDef">The subcomponent definition.</param>
    /// <returns>The runtime subcomponent, or null if no definition is given.</returns>
    internal RTSubcomponent CreateColumnRTComponent(Subcomponent subcomponentDef)
    {
      if (subcomponentDef == null)
        return null;

      RTSubcomponent subcomponent;
      if (subcomponentDef is InputText)
        subcomponent = new RTInputText(m_runtimeWorksheet, this, subcomponentDef as InputText);
      else if (subcomponentDef is InputDateDef)
        subcomponent = new RTInputDate(m_runtimeWorksheet, this, subcomponentDef as InputDateDef);
      else if (subcomponentDef is OutputText)
        subcomponent = new RTOutputText(m_runtimeWorksheet, this, subcomponentDef as OutputText);
      else if (subcomponentDef is ListOfValues)
        subcomponent = new RTList(m_runtimeWorksheet, this, subcomponentDef as ListOfValues);
      else if (subcomponentDef is TreeNodeList)
        subcomponent = new RTList(m_runtimeWorksheet, this, subcomponentDef as TreeNodeList);
      else if (subcomponentDef is ModelDrivenColumnComponent)
        subcomponent = new RTModelDrivenColumnComponent(m_runtimeWorksheet, this,
          subcomponentDef as ModelDrivenColumnComponent);
      else
        throw new ArgumentOutOfRangeException("subcomponentDef", subcomponentDef.GetType(),
          "Unexpected subcomponent type");

      return subcomponent;
    }

    internal RTInputListOfValues CreateInputListOfValuesColumnComponent(InputText inputTextDef, string nodeDefName)
    {
      return new RTInputListOfValues(m_runtimeWorksheet, this, inputTextDef, nodeDefName);
    }

    /// <summary>
    /// Get the subcomponent for the current row mode.
    /// </summary>
    internal RTSubcomponent Subcomponent
    {
      get { return GetSubcomponentForMode(RowMode); }
    }

    internal RTSubcomponent GetSubcomponentForMode(RTBaseTable.RowMode mode)
    {
      if (mode == RTBaseTable.RowMode.InsertOnly)
        return InsertSubcomponent;

      if (mode == RTBaseTable.RowMode.Unknown)
        return null;

      return UpdateSubcomponent;
    }

    internal RTSubcomponent GetSubcomponent(int sheetRowIndex)
    {
      return GetSubcomponentForMode(BaseTable.GetRowModeForSheetRow(sheetRowIndex));
    }

    internal bool Validate(object cellValue, DataValidationResult result)
    {
      IValidateable validateable = Subcomponent as IValidateable;
      if (validateable == null)
        return true;

      return validateable.Validate(cellValue, result);
    }

    internal int RowOffset
    {
      get { return BaseTable.RowOffset; }
    }

    public string Id
    {
      get { return m_columnDefCache.ColumnDef.ID; }
    }

    internal string OriginAddress
    {
      get { return m_columnDefCache.OriginAddress; }
    }

    /// <summary>
    /// Get the cell origin off of the current worksheet.
    /// </summary>
    public ExcelRange SheetOriginCell
    {
      get
      {
        ExcelRange originCell = m_columnDefCache.Origin;
        if (originCell == null)
        {
          if (Logger.CommonLogger.IsVerbose)
          {
            string msg = string.Format("RTColumn.SheetOriginCell: origin cell is null for {0}", this.Id);
            Logger.CommonLogger.LogVerbose(msg);
          }
        }
        return originCell;
      }
    }

    internal RTBaseTable.RowMode RowMode
    {
      get { return ColumnCollection.RowMode; }
    }

    /// <summary>
    /// this is the cell of this column in the current row.
    /// </summary>
    public ExcelRange CellOrigin
    {
      get { return GetRowCell(RowOffset); }
    }
    #endregion

    #region ITimeZoneSensitive Members

    public TzSensitivity CheckTzSensitivity()
    {
      TzSensitivity result = TzSensitivity.None;

      if (!IsVisible)
        return result;

      TzSensitivity tzsUpdate = TzSensitivity.None;
      TzSensitivity tzsInsert = TzSensitivity.None;

      CheckTzSensitivityOfComponents(ref tzsUpdate, ref tzsInsert);

      if ((tzsUpdate == TzSensitivity.Tz) ||
        (tzsInsert == TzSensitivity.Tz))
      {
        result = TzSensitivity.Tz;
      }

      return result;
    }

    public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
    {
      throw new NotSupportedException();
    }

    internal void CheckTzSensitivityOfComponents(ref TzSensitivity tzsUpdate, ref TzSensitivity tzsInsert)
    {
      tzsUpdate = TzSensitivity.None;
      tzsInsert = TzSensitivity.None;

      if (this.InEditableTable)
      {
        switch (this.Table.Mode)
        {
          case RTTable.TableMode.UpdateOnly:
          case RTTable.TableMode.ReadFromUpdate:
            SetComponentTzSensitivity(this.UpdateSubcomponent, ref tzsUpdate);
            break;
          case RTTable.TableMode.InsertOnly:
            SetComponentTzSensitivity(this.InsertSubcomponent, ref tzsInsert);
            break;
          default:
            SetComponentTzSensitivity(this.UpdateSubcomponent, ref tzsUpdate);
            if(this.EditableColumnDef.InsertUsesUpdate)
              tzsInsert = tzsUpdate;
            else
              SetComponentTzSensitivity(this.InsertSubcomponent, ref tzsInsert);
            break;
        }
      }
      else
        SetComponentTzSensitivity(this.UpdateSubcomponent, ref tzsUpdate);
    }

    private static void SetComponentTzSensitivity(RTSubcomponent subcomponent, ref TzSensitivity tzs)
    {
      if (subcomponent != null)
        tzs = subcomponent.CheckTzSensitivity();
    }

    #endregion

    internal bool CacheSheetOriginCell
    {
      get { return ColumnCollection.CacheSheetOriginCells; }
      set { if (false == value) this.m_sheetOriginColumn = -1; }
    }

    public bool IsDynamicColumn
    {
      get
      {
        if (false == this.m_isDynamicColumnEnabled)
          return false;

        // see if we don't have the update and insert subcomponents.
        if ((null == this.m_updateSubcomponent) && (null == this.m_insertSubcomponent))
          return false;

        // need to check whether the update or insert are dynamic.
        if ((null != this.m_updateSubcomponent) && (false == this.m_updateSubcomponent.IsDynamic))
          return false;

        if ((null != this.m_insertSubcomponent) && (false == this.m_insertSubcomponent.IsDynamic))
          return false;

        // check if they are both defined and they are not the same.
        if ((null != this.m_updateSubcomponent) && (null != this.m_insertSubcomponent))
        {
          if (this.m_updateSubcomponent.DynamicTableId != this.m_insertSubcomponent.DynamicTableId
              || this.m_updateSubcomponent.DynamicTreeNodeId != this.m_insertSubcomponent.DynamicTreeNodeId
              || this.m_updateSubcomponent.DynamicPrefix != this.m_insertSubcomponent.DynamicPrefix)
            return false;
        }

        return true;
      }
    }

    #region DynamicColumns

    /// <summary>
    /// Get the cell origin off of the current worksheet.
    /// NOTE: the dynamic column origin won't be return unless the sheet column is specified.
    /// </summary>
    private ExcelRange GetDynamicColumnSheetOriginCell(int sheetColumn)
    {
      ExcelRange originCell = m_columnDefCache.Origin;
      if (sheetColumn > 0)
      {
        // check if there are no origin cell or the origin column index is greater than the sheetColumn.
        if ((null == originCell) || (originCell.SheetColumn > sheetColumn))
        {
          // there is no point in the using the table column name, since it will change.
          int iStartHeaderRow = this.BaseTable.TableStartDataRow - 1;
          originCell = m_runtimeWorksheet.Worksheet.GetCell(iStartHeaderRow, sheetColumn);
          m_columnDefCache.OriginAddress = originCell.CreateRangeRefFormula(true);
        }
      }
      return originCell;
    }

    /// <summary>
    /// Gets the dynamic attribute IDs for given subcomponent.
    /// </summary>
    private List<string> GetDynamicAttributeIDs(RTSubcomponent subcomponent)
    {
      return GetDynamicTreeAttributeIDs(subcomponent);
    }

    /// <summary>
    /// Create a column disabling the dynamic even if it is true on the def.
    /// </summary>
    private static EditableColumn CreateDynamicTableColumn(string attrID, string metadataXml, Type columnType,
        bool updateSupported, bool insertSupported)
    {
      EditableColumn newColumn = XmlHelper.DeserializeXmlFragment(metadataXml, columnType) as EditableColumn;

      // set the column ID.
      newColumn.ID = attrID;

      // set the dynamic column off.
      newColumn.DynamicColumn = false;

      // check if the update component is supported for the dynamic attribute.
      if (false == updateSupported)
        newColumn.UpdateComponent = null;

      // check if the insert component is supported for the dynamic attribute.
      if (false == insertSupported)
        newColumn.InsertComponent = null;

      // check if the visible attribute is either forced to be
      // true (default) or is an expression.
      // a false value (even from an expression) is ignored.
      if (!newColumn.Visible.Value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
      {
        Logger.CommonLogger.LogWarning(RTErrors.IgnoringVisibleForDynamicColumnWarning.GetMessage(newColumn.Visible.Value));
        newColumn.Visible.Value = bool.TrueString;
      }

      return newColumn;
    }

    /// <summary>
    /// Insert a dynamic column in the proper location (left most one).
    /// </summary>
    private static int InsertDynamicColumn(int columnOffset, DynamicColumnCache dynColCache)
    {
      // set the position to zero.
      int leftPosition = 0;
      for (int ix = columnOffset - 1; ix >= 0; ix--)
      {
        // check to see if this origin column is set.
        int originColumn = dynColCache.GetOriginColumn(ix);
        if (0 != originColumn)
        {
          leftPosition = originColumn;
          break;
        }
      }

      int rightPosition = 0;
      for (int ix = columnOffset; ix < dynColCache.AttributeCount; ix++)
      {
        // check to see if this origin column is set.
        int originColumn = dynColCache.GetOriginColumn(ix);
        if (0 != originColumn)
        {
          rightPosition = originColumn;
          break;
        }
      }

      int insertColumn = 0;
      if (0 == leftPosition)
        insertColumn = rightPosition;
      else if (0 == rightPosition)
        insertColumn = leftPosition + 1;
      else if (leftPosition > rightPosition)
        insertColumn = leftPosition + 1;
      else
        insertColumn = rightPosition;

      return insertColumn;
    }

    /// <summary>
    /// Deletes the excess dynamic columns.
    /// </summary>
    private void DeleteDynamicColumns(DynamicColumnCache dynColCache)
    {
      // check if this is a new cache (no prev. expanded expression)
      // or count is zero, just do nothing.
      if (dynColCache.IsNewCacheEntry || (0 == dynColCache.AttributeCount))
        return;

      // count of visible attributes w/o original column id.
      List<int> listDeleteColumns = new List<int>();

      // list only the columns that are actually displayed.
      int linkCount = dynColCache.VisibleAttributeCount;
      for (int ix = 0; ix < dynColCache.AttributeCount; ix++)
      {
        // check to see if this origin column is set.
        int originColumn = dynColCache.GetOriginColumn(ix);
        if ((0 != originColumn) && (linkCount > 1))
        {
          listDeleteColumns.Add(originColumn);
          linkCount--;
        }
      }

      if (listDeleteColumns.Count > 0)
      {
        // delete the dynamic columns from the sheet.
        // NOTE: delete the table columns backwards with positions from the column
        // defined as 0 index position.
        RTTable table = this.Table;
        listDeleteColumns.Sort();
        table.DeleteTableColumns(listDeleteColumns);
      }

      // delete all attributes from the list.
      int originPosition = 0;
      linkCount = dynColCache.VisibleAttributeCount;
      for (int ix = dynColCache.AttributeCount - 1; ix >= 0; ix--)
      {
        // check to see if this origin column is set.
        int originColumn = dynColCache.GetOriginColumn(ix);

        //The original column is no longer there so it should not be deleted.
        if (originColumn > 0)
        {
          if ((linkCount--) == 1)
            originPosition = originColumn; // leave this one, the original column.
        }
        dynColCache.DeleteAttribute(ix);
      }

      if (listDeleteColumns.Count > 0)
      {
        if (originPosition == 0)
          originPosition = dynColCache.LeftmostVisibleColumn;

        this.GetDynamicColumnSheetOriginCell(originPosition);
      }
    }

    /// <summary>
    /// Inserts the excess dynamic columns.
    /// </summary>
    private void InsertDynamicColumns(List<string> attrIDs,
        oracle.adf.client.windows.excel.runtime.cache.DynamicColumnCache dynColCache)
    {
      // list of column positions to insert.
      List<int> listInsertColumns = new List<int>();

      for (int ix = 0; ix < attrIDs.Count; ix++)
      {
        int insertColumn = 0;
        if (0 == dynColCache.VisibleAttributeCount)
        {
          // determine if this is were original was defined.
          ExcelRange cell = m_columnDefCache.Origin;
          insertColumn = (null == cell) ? 0 : cell.SheetColumn;
        }
        else
        {
          // compute the column position for the insert.
          insertColumn = InsertDynamicColumn(ix, dynColCache);
          listInsertColumns.Add(insertColumn);
        }

        // update the cache.
        string attrID = attrIDs[ix];
        dynColCache.InsertAttribute(attrID, insertColumn, ix);
      }

      if (listInsertColumns.Count > 0)
      {
        // insert the table columns.
        // NOTE: insert the table columns with the order set forth at the insert
        // location in an ascending manner.

        // insert the table columns.
        RTTable table = this.Table;
        listInsertColumns.Sort();
        table.InsertTableColumns(listInsertColumns);

        this.GetDynamicColumnSheetOriginCell(dynColCache.LeftmostVisibleColumn);
      }
    }

    /// <summary>
    /// Create a new instance of the dynamic column.
    /// </summary>
    /// <param name="attrID">attribute id</param>
    /// <param name="metadataXml">models table column component metadata.</param>
    /// <returns>instance of the dynamic column</returns>
    private RTColumn CreateDynamicRTColumn(string attrID, string metadataXml,
          bool updateSupported, bool insertSupported, int columnOffset, DynamicColumnCache dynColCache)
    {
      // create a new instance of the definition.
      EditableColumn newColumn =
        CreateDynamicTableColumn(attrID, metadataXml, this.m_columnDefCache.ColumnDef.GetType(),
          updateSupported, insertSupported);

      int def_index = ColumnDefCache.Index;
      DynamicColumnMetadata dynamicMetadata = new DynamicColumnMetadata(newColumn, def_index,
        this.BaseTable.TableComponentMetadata, columnOffset, dynColCache);

      // create the new column.
      RTColumn column = new RTColumn(ColumnCollection, m_runtimeWorksheet, dynamicMetadata);
      column.IsExpandedDynamicColumn = true;

      // save dynamic properties to resolve in dynamic table expressions.
      RTSubcomponent subcomponent = this.DynamicSubcomponent;
      column.m_dynamicColumnProperties = new DynamicColumnProperties(subcomponent.DynamicTableId,
        subcomponent.DynamicTreeNodeId, subcomponent.DynamicPrefix, attrID);

      return column;
    }

    /// <summary>
    /// Creates an array of Dynamic column objects.
    /// </summary>
    /// <param name="dynAttrs">List of the attribute ids.</param>
    /// <param name="dynColCache">Dynamic cache model for the column.</param>
    /// <returns>array of dynamic column objects.</returns>
    private List<RTColumn> CreateDynamicRTColumns(List<string> dynAttrs, DynamicColumnCache dynColCache)
    {
      bool cellExistsInSheet = dynColCache.IsNewCacheEntry || (dynColCache.VisibleAttributeCount > 0);

      if (dynAttrs == null)
          dynAttrs = new List<string>();

      if (!cellExistsInSheet && dynAttrs.Count > 0)
      {
        // no top cells exist in the sheet.  Must create one first.
        InsertColumnIntoRuntimeSheet();
      }

      List<RTColumn> newColumns = new List<RTColumn>(dynAttrs.Count);

      bool hasCacheChanged = (dynColCache.AttributeCount != dynAttrs.Count);
      if (!hasCacheChanged)
      {
        for (int ix = 0, listSize = dynAttrs.Count; ix < listSize; ix++)
        {
          string cacheAttrID = dynColCache.GetAttribute(ix);

          // check to see if the list is different.
          if (!dynAttrs[ix].Equals(cacheAttrID))
          {
            hasCacheChanged = true;
            break;
          }
        }
      }

      if (hasCacheChanged)
      {
        // delete the columns in the cache model.
        this.DeleteDynamicColumns(dynColCache);

        if (dynAttrs.Count > 0)
        {
          // If we are replacing/overriding model driven validation
          // the existing model driven validation cell list may have to be cleared..
          if (this.Subcomponent is RTModelDrivenColumnComponent)
          {
            ExcelRange cell = this.GetDataCells();
            if (cell != null)
              cell.DeleteValidation();
          }

          // insert the columns in the cache model.
          this.InsertDynamicColumns(dynAttrs, dynColCache);
        }
      }

      if (dynAttrs.Count > 0)
      {
        // serialize the current metadata.
        string metadataXml = XmlHelper.SerializeXmlFragment(this.ColumnDef);
        bool updateSupported = this.UpdateSubcomponent != null;
        bool insertSupported = this.InsertSubcomponent != null;
        // create the new list of columns.
        for (int ix = 0; ix < dynAttrs.Count; ix++)
        {
          string attrID = dynAttrs[ix];
          RTColumn newColumn = this.CreateDynamicRTColumn(attrID, metadataXml,
              updateSupported, insertSupported, ix, dynColCache);
          newColumns.Add(newColumn);
        }
      }

      // we create a new column above, so we need some place to store the column
      if (newColumns.Count == 0 && cellExistsInSheet)
        DeleteColumnFromRuntimeSheet();

      return newColumns;
    }

    /// <summary>
    /// Find the list of IDs for any dynamic table columns are defined in the data binding
    /// of the specified subcomponent, but do not exist in the underlying model the subcomponent
    /// is bound to.
    /// </summary>
    /// <param name="subcomponent"></param>
    /// <returns>A collection of missing attribute IDs</returns>
    private List<string> FindMissingDynamicRTSubcomponentAttributeIDs(RTSubcomponent subcomponent)
    {
      List<string> missing = new List<string>();

      if (subcomponent == null || !subcomponent.IsDynamic)
        return missing;

      List<string> listOrigin;
      List<string> listNew;

      GetDynamicAttributeIDsForComparison(subcomponent, out listOrigin, out listNew);

      listOrigin.Sort();
      listNew.Sort();

      int iCountOrigin = listOrigin.Count;
      int iCountNew = listNew.Count;
      int ix = 0;
      int iy = 0;

      while (iy < iCountNew && ix < iCountOrigin)
      {
        string originAttrID = listOrigin[ix];
        string newAttrID = listNew[iy];

        int isEqual = originAttrID.CompareTo(newAttrID);

        // check if the original is less.
        if (isEqual < 0)
        {
          missing.Add(listOrigin[ix]);
          ix++;
        }
        else if (isEqual > 0)
        {
          iy++;
        }
        else
        {
          ix++;
          iy++;
        }
      }

      // the remaining original attributes are missing.
      while (ix < iCountOrigin)
      {
        missing.Add(listOrigin[ix]);
        ix++;
      }

      return missing;
    }

    /// <summary>
    /// Determine whether the underlying CtrlHierBinding used by the specified subcompoent
    /// has different attribute IDs as the cached CtrlHierBinding
    /// </summary>
    /// <param name="subcomponent"></param>
    /// <returns>True if more or fewer attribute IDs found in the underlying CtrlHierBinding</returns>
    private bool HasDynamicSubcomponentChanged(RTSubcomponent subcomponent)
    {
      if (subcomponent == null || !subcomponent.IsDynamic)
        return false;

      List<string> listOrigin;
      List<string> listNew;

      GetDynamicAttributeIDsForComparison(subcomponent, out listOrigin, out listNew);

      // check the count.
      int iCount = listOrigin.Count;
      if (listNew.Count != iCount)
        return true;

      // check the strings.
      for (int ix = 0; ix < iCount; ix++)
      {
        if (!listOrigin[ix].Equals(listNew[ix]))
          return true;
      }

      return false;
    }

    internal bool HasDynamicTableAttributeChanged
    {
      get
      {
        if (!IsDynamicColumn)
          return false;

        return HasDynamicSubcomponentChanged(this.DynamicSubcomponent);
      }
    }

    internal List<string> FindMissingDynamicTableAttributeIDs()
    {
      if (!this.IsDynamicColumn)
        return new List<string>();

      return FindMissingDynamicRTSubcomponentAttributeIDs(this.DynamicSubcomponent);
    }

    /// <summary>
    /// Checks whether the dynamic column has an origin cell in the sheet.
    /// </summary>
    /// <param name="dynColCache"></param>
    /// <returns></returns>
    private bool IsDynamicColumnAvailableInSheet(DynamicColumnCache dynColCache)
    {
      ExcelRange leftmostColumn = GetDynamicColumnSheetOriginCell(dynColCache.LeftmostVisibleColumn);
      return (leftmostColumn != null);
    }

    /// <summary>
    /// Expands the dynamic column into a bunch of normal columns.
    /// </summary>
    /// <returns>array of new columns.</returns>
    internal List<RTColumn> ExpandDynamicColumn()
    {
      DynamicTableCache dynCache = m_runtimeWorksheet.Controller.CacheManager.DynamicTableCache;
      int iStartHeaderRow = BaseTable.TableStartDataRow - 1;
      DynamicColumnCache dynColCache = dynCache.GetDynamicColumnCache(
        m_runtimeWorksheet.Worksheet, iStartHeaderRow, BaseTable.Id, this.Id);

      if (!IsDynamicColumnAvailableInSheet(dynColCache))
      {
        return new List<RTColumn>();
      }

      try
      {
        // get the attribute IDs from the dynamic subcomponent.
        List<string> attributeIDs = GetDynamicAttributeIDs(this.DynamicSubcomponent);

        // create a new list of columns.
        return CreateDynamicRTColumns(attributeIDs, dynColCache);
      }
      finally
      {
        // flush the dynamic cache.
        dynColCache.Flush();
      }
    }

    /// <summary>
    /// Collapse the dynamic column to just one which is the origin.
    /// </summary>
    internal void CollapseDynamicColumn()
    {
      DynamicTableCache dynCache = m_runtimeWorksheet.Controller.CacheManager.DynamicTableCache;
      int iStartHeaderRow = BaseTable.TableStartDataRow - 1;
      DynamicColumnCache dynColCache = dynCache.GetDynamicColumnCache(m_runtimeWorksheet.Worksheet,
          iStartHeaderRow, BaseTable.Id, this.Id);

      if (!IsDynamicColumnAvailableInSheet(dynColCache))
      {
        return;
      }

      // get the current count of visible attributes.
      int visibleCount = dynColCache.VisibleAttributeCount;
      if (visibleCount > 1)
      {
        ExcelRange cell = m_columnDefCache.Origin;
        int originColumn = (null == cell) ? 0 : cell.SheetColumn;

        // list only the columns that are actually displayed.
        List<int> listDeleteColumns = new List<int>();

        for (int ix = 0; ix < dynColCache.AttributeCount; ix++)
        {
          // check to see if this origin column is set.
          int attrColumn = dynColCache.GetOriginColumn(ix);
          if ((attrColumn > 0) && (attrColumn != originColumn))
            listDeleteColumns.Add(attrColumn);
        }

        if (listDeleteColumns.Count > 0)
        {
          // delete the columns fromthe sheet.
          this.Table.DeleteTableColumns(listDeleteColumns);
        }
      }
      else if (0 == visibleCount)
      {
        // no top cells exist in the sheet.  Must create one first.
        this.InsertColumnIntoRuntimeSheet();
      }
    }

    /// <summary>
    /// Determines whether this column is the result of an ADF Dynamic table expansion.
    /// </summary>
    internal bool IsExpandedDynamicColumn
    {
      get { return m_isExpandedDynamicColumn; }
      private set { m_isExpandedDynamicColumn = value; }
    }

    /// <summary>
    /// Gets the context for dynamic columns.
    /// </summary>
    internal DynamicColumnProperties DynamicProperties
    {
      get { return m_dynamicColumnProperties; }
    }

    private static void UnbindDynamicSubcomponent(ref RTSubcomponent subcomponent, List<string> listMissingAttributeIDs)
    {
      if (subcomponent == null)
        return;

      foreach (string attributeID in listMissingAttributeIDs)
      {
        // check if subcomponent is bound to the "missing" attribute.
        if (subcomponent.IsBoundToControl(attributeID))
        {
          // prune this subcomponent.
          subcomponent.Terminate();
          subcomponent = null;
          break;
        }
      }
    }

    /// <summary>
    /// Prune any subcomponents that are booked to the missing dynamic attributes.
    /// </summary>
    /// <param name="listMissingAttributeIDs"></param>
    internal void UnbindMissingDynamicAttributes(List<string> listMissingAttributeIDs)
    {
      UnbindDynamicSubcomponent(ref m_updateSubcomponent, listMissingAttributeIDs);
      UnbindDynamicSubcomponent(ref m_insertSubcomponent, listMissingAttributeIDs);
    }
    #endregion

    #region Accessors

    internal ColumnDefCache ColumnDefCache
    {
      get { return m_columnDefCache; }
    }

    internal Column ColumnDef
    {
      get { return ColumnDefCache.ColumnDef; }
    }

    internal EditableColumn EditableColumnDef
    {
      get { return ColumnDef as EditableColumn; }
    }

    private bool InEditableTable
    {
      get;
      set;
    }

    public RTColumnCollection ColumnCollection
    {
      get;
      private set;
    }

    internal bool IsCurrentRowReadOnly
    {
      get
      {
        if (!this.BaseTable.IsRowOffsetValid(this.BaseTable.RowOffset))
          return true;

        RTSubcomponent subcomponent = Subcomponent;

        return (subcomponent == null) ? true : subcomponent.ReadOnly;
      }
    }

    /// <summary>
    /// Get the update subcomponent.
    /// </summary>
    internal RTSubcomponent UpdateSubcomponent
    {
      get
      {
        // check for the dynamic subcomponent instance.
        RTModelDrivenColumnComponent mdColumn = m_updateSubcomponent as RTModelDrivenColumnComponent;
        if (mdColumn != null && mdColumn.Subcomponent != null)
          return mdColumn.Subcomponent;

        return m_updateSubcomponent;
      }
    }

    private RTSubcomponent DynamicSubcomponent
    {
      get
      {
        if (null == this.m_updateSubcomponent)
          return this.m_insertSubcomponent;

        return this.m_updateSubcomponent;
      }
    }

    /// <summary>
    /// Get the insert subcomponent.
    /// </summary>
    internal RTSubcomponent InsertSubcomponent
    {
      get
      {
        // in read-only table mode, there is no insert subcomponent.
        // NOTE: this behavior can be changed if there is a need for read-only tables
        // to have insert components.
        RTTable table = this.Table;
        if (null == table || !table.InsertRowEnabled)
          return null;

        if (EditableColumnDef.InsertUsesUpdate)
          return this.UpdateSubcomponent;

        // check for the dynamic subcomponent instance.
        RTModelDrivenColumnComponent mdColumn = m_insertSubcomponent as RTModelDrivenColumnComponent;
        if (mdColumn != null && mdColumn.Subcomponent != null)
          return mdColumn.Subcomponent;

        return m_insertSubcomponent;
      }
    }

    internal VisibilityType Visibility
    {
      get { return m_visibility; }
    }

    internal bool IsVisible
    {
      get
      {
        try
        {
          if (m_visibility == VisibilityType.Never)
            return false;

          if (m_visibility == VisibilityType.Always)
            return (this.SheetOriginColumn != 0);

          if (m_checkVisibility)
          {
            bool isVisible = m_visibleExpression.Value;
            m_isVisible = isVisible;
          }

          return m_isVisible && (this.SheetOriginColumn != 0);

        }
        finally
        {
          if (m_checkVisibility)
            m_checkVisibility = false;
        }
      }
      set
      {
        if (VisibilityType.Dynamic != m_visibility)
          return;

        m_isVisible = value;
        m_checkVisibility = false;
      }
    }

    /// <summary>
    /// Call this method to refresh the visibility of the column.
    /// This must be done before applying header style.
    /// </summary>
    /// <param name="forceUpdate">Determines whether this value should be recalculated even if we don't think it's marked dirty.</param>
    /// <param name="forceShow"></param>
    /// <param name="isVisible">Returns the current visible state of the column.</param>
    /// <returns>Returns a boolean indicating whether this column's visibility has changed since the last check.</returns>
    internal bool CheckColumnVisibility(bool forceUpdate, bool forceShow, out bool isVisible)
    {
      isVisible = true;

      if (VisibilityType.Always == Visibility)
        return false;

      if (SheetOriginColumn == 0)
      {
        //Hasn't been set yet
        isVisible = false;
        return false;
      }

      if (forceUpdate)
        m_checkVisibility = true;
      else if (!m_checkVisibility && !forceShow)
      {
        isVisible = m_isVisible;
        return false;
      }

      isVisible = this.IsVisible;
      isVisible = isVisible | forceShow;
      bool wasVisible;
      ColumnCollection.GetCachedDynamicColumnVisibility(this.Id, out wasVisible);
      if (isVisible != wasVisible)
      {
        ColumnCollection.CacheDynamicColumnVisibility(this.Id, isVisible);
        return true;
      }
      return false;
    }

    private void InsertColumnIntoRuntimeSheet()
    {
      RTTable table = this.Table;
      int columnPosition = this.SheetOriginColumn;
      string cacheOriginAddress;
      List<int> affectedIndexes = this.ColumnCollection.
        GetIndexesOfAffectedItems(this, out cacheOriginAddress);
      table.InsertTableColumn(columnPosition);
      int currentIndex = ColumnDefCache.Index;
      foreach (int affectedIndex in affectedIndexes)
      {
        if (currentIndex >= affectedIndex)
          BaseTable.TableComponentMetadata.SetColumnOriginAddress(
            affectedIndex, cacheOriginAddress);
      }
    }
    private void DeleteColumnFromRuntimeSheet()
    {
      RTTable table = this.Table;
      int columnPosition = this.SheetOriginColumn;
      string cacheOriginAddress;
      List<int> affectedIndexes = this.ColumnCollection.
        GetIndexesOfAffectedItems(this, out cacheOriginAddress);
      table.DeleteTableColumn(columnPosition);
      foreach (int affectedIndex in affectedIndexes)
      {
        BaseTable.TableComponentMetadata.
          SetColumnOriginAddress(affectedIndex, cacheOriginAddress);
      }
    }

    internal ExcelRange GetRowCell(int rowOffset)
    {
      if (!this.IsVisible)
        return null;

      int columnPosition = this.SheetOriginColumn;

      if (columnPosition == 0)
        return null;

      int rowPosition = this.ColumnCollection.SheetOriginRow;

      if (rowPosition == 0)
        return null;

      // check if this is the insert row or is a read-only table.
      if (rowOffset == InsertStateRow)
      {
        // this must be the insert row.
        rowPosition = rowPosition + 1;
      }
      else if (rowOffset == InvalidRow)
        return null;
      else
        rowPosition = rowPosition + (rowOffset + 1);

      return m_runtimeWorksheet.Worksheet.GetCell(rowPosition, columnPosition);
    }

    /// <summary>
    /// Determines whether this column is visible and placed on the sheet.
    /// </summary>
    /// <returns></returns>
    internal bool IsActive()
    {
      if (!IsVisible)
        return false;

      if (SheetOriginColumn == 0)
        return false;

      if (ColumnCollection.SheetOriginRow == 0)
        return false;

      return true;
    }

    public int SheetOriginColumn
    {
      get
      {
        if (m_sheetOriginColumn != -1)
          return m_sheetOriginColumn;

        ExcelRange origin = this.SheetOriginCell;
        int columnPosition = (origin == null) ? 0 : origin.SheetColumn;

        if (this.CacheSheetOriginCell)
          m_sheetOriginColumn = columnPosition;

        return columnPosition;
      }
    }

    private List<string> GetDynamicTreeAttributeIDs(RTSubcomponent subcomponent)
    {
      return this.BaseTable.TreeBinding.FindMatchingAttributeIDs(
          subcomponent.DynamicTreeNodeId, subcomponent.DynamicPrefix);
    }

    private void GetDynamicAttributeIDsForComparison(RTSubcomponent subcomponent,
      out List<string> attrsOld, out List<string> attrsNew)
    {
      // NOTE: the context var is private to CtrlHier subclasses, but the method needed
      // is visible to the ControlBinding abstract class.
      CtrlHierBinding sharedCtrlHier = BaseTable.TreeBinding;
      attrsOld = sharedCtrlHier.FindMatchingAttributeIDs(
          subcomponent.DynamicTreeNodeId, subcomponent.DynamicPrefix);

      // see if we can find the binding from the new container for the same key - if not, we deleted something.
      oracle.adf.client.windows.datamanager.CtrlHierBinding refCtrlHier =
        m_runtimeWorksheet.CheckDynamicColumnsBindingContainer.FindControlBinding(sharedCtrlHier.Id)
        as oracle.adf.client.windows.datamanager.CtrlHierBinding;

      // get the list of attributes for the specified node & prefix from the new ctrl hier.
      attrsNew = (refCtrlHier == null) ? new List<string>() : refCtrlHier.FindMatchingAttributeIDs(
          subcomponent.DynamicTreeNodeId, subcomponent.DynamicPrefix);
    }
    #endregion

    #region Header

    internal void FixTooltip()
    {
      if (m_toolTipExpression == null)
        return;

      if (this.IsActive())
      {
        SheetOriginCell.ApplyCommentStyle(RTTooltip.TooltipStyle);
      }
    }

    internal string HeaderStyle
    {
      get
      {
        return m_headerStyleExpression.Value;
      }
    }

    internal string HeaderValue
    {
      get
      {
        return m_headerExpression.Value;
      }
    }

    internal string ToolTip
    {
      get
      {
        return null != m_toolTipExpression ? m_toolTipExpression.Value : string.Empty;
      }
    }

    internal string GroupHeaderStyleName
    {
      get
      {
        return m_groupHeaderStyleNameExpression != null ? m_groupHeaderStyleNameExpression.Value : string.Empty;
      }
    }

    internal string GroupHeaderLabel
    {
      get
      {
        return m_groupHeaderLabelExpression != null ? m_groupHeaderLabelExpression.Value : string.Empty;
      }
    }

    internal string GroupHeaderTooltip
    {
      get
      {
        return m_groupHeaderTooltipExpression != null ? m_groupHeaderTooltipExpression.Value : string.Empty;
      }
    }

    internal string GroupBoundary
    {
      get
      {
        return m_groupBoundaryExpression != null ? m_groupBoundaryExpression.Value : string.Empty;
      }
    }

    internal double WidthValue
    {
      get
      {
        return m_widthExpression != null ? m_widthExpression.Value : 0;
      }
    }

    #endregion

    #region Misc

    internal RTBaseTable BaseTable
    {
      get { return ColumnCollection.BaseTable; }
    }

    internal RTTable Table
    {
      get { return BaseTable as RTTable; }
    }
    #endregion

    #region Checking Nulls

    internal ExcelRange GetDataCellsWithConstantValues()
    {
      // Don't check invisible columns
      if (!IsVisible)
        return null;
      ExcelRange range = GetDataCells();
      if (range == null)
        return null;
      return range.GetCellsWithConstantValues();
    }

    private ExcelRange GetDataCells()
    {
      int column = this.SheetOriginColumn;
      int firstRow = this.BaseTable.TableStartDataRow;
      int lastRow = this.BaseTable.TableEndDataRow;
      return m_runtimeWorksheet.Worksheet.GetRange(firstRow, column, lastRow, column);
    }

    #endregion

    internal bool AlwaysUnlocked
    {
      get { return m_alwaysUnlocked; }
    }

    #region IEventListener

    public void HookEvents()
    {
      var l = m_updateSubcomponent as oracle.adf.client.windows.common_internal.IEventListener;
      if (l != null)
        l.HookEvents();

      l = m_insertSubcomponent as oracle.adf.client.windows.common_internal.IEventListener;
      if (l != null)
        l.HookEvents();
    }

    public void UnhookEvents()
    {
      var l = m_updateSubcomponent as oracle.adf.client.windows.common_internal.IEventListener;
      if (l != null)
        l.UnhookEvents();

      l = m_insertSubcomponent as oracle.adf.client.windows.common_internal.IEventListener;
      if (l != null)
        l.UnhookEvents();
    }


    #endregion

    private static void BindObject(IBindable bindObj)
    {
      if (bindObj != null)
        bindObj.Bind();
    }

    /// <summary>
    /// Returns the cell range containing this column's dynamic values.
    /// This is the data currently in the table (rows * 1 column) not including group headers or footers.
    /// Returning a range is much faster than returning a two-dimensional object array,
    /// for cases where we are copying the data later.
    /// </summary>
    /// <returns></returns>
    internal ExcelRange GetColumnRange()
    {
      // Don't get range for hidden columns.
      if (!IsVisible)
        return null;

      // Ignore the column if it has not been placed on the sheet
      int row = ColumnCollection.SheetOriginRow;
      if (row == 0)
        return null;

      int column = this.SheetOriginColumn;
      int rowCount = this.BaseTable.RowCount;

      if (rowCount == 0)
        return null;

      return TableOptimizationsHelper.GetColumnRange(m_runtimeWorksheet.Worksheet, column, row + 1, rowCount);
    }

    internal ExcelRange GetColumnRange(int originRow, int nDataRows, bool includeHeader)
    {
        int column = this.SheetOriginColumn;

        int startRow;
        int numRows;

        if (includeHeader)
        {
            startRow = originRow;
            numRows = nDataRows + 1;
        }
        else
        {
            startRow = originRow + 1;
            numRows = nDataRows;
        }

        if (numRows > 0)
            return TableOptimizationsHelper.GetColumnRange(m_runtimeWorksheet.Worksheet,
                column, startRow, numRows);
        else
            return null;
    }

    internal int NumRowsAffected()
    {
      ExcelRange range = GetColumnRange();
      if (range != null)
      {
        return range.CountNonemptyCells();
      }
      return 0;
    }

    /// <summary>
    /// Checks to see whether a row of the column is non-null or not.
    /// </summary>
    /// <param name="iRow">data row (not sheet row) the conver</param>
    /// <returns></returns>
    internal bool IsColumnRowNonNull(int iRow, out ExcelRange cell)
    {
      cell = null;

      if (!this.BaseTable.IsRowOffsetValid(iRow))
        return false;

      cell = this.GetRowCell(iRow);

      // Check to see if cell is non-empty
      return (cell != null && !cell.IsSingleCellEmptyOrNull());
    }

    /// <summary>
    /// Determine whether a column should handle the specified action for the specified subcomponent.
    /// </summary>
    /// <param name="subcomponent">The subcomponent to test</param>
    /// <param name="targetCell">The cell the action was started on</param>
    /// <returns>True if the specified subcomponent is the one that should handle the action.</returns>
    internal bool CanInvokeAction(RTSubcomponent subcomponent, ExcelRange targetCell)
    {
      RTBaseTable.RowMode rowMode;

      if (!ShouldHandleCellOperation(subcomponent, targetCell, out rowMode))
        return false;

      // Now (finally) make sure that, if the cell was in the insert row,
      // 1. The subcomponent was active in the insert row
      // 2. Inserting is currently allowed on the table

      if (rowMode == RTBaseTable.RowMode.InsertOnly && !this.Table.InsertRowEnabled)
        return false;

      return true;
    }

    internal bool ShouldHandleCellOperation(RTSubcomponent subcomponent,
        ExcelRange targetCell, out RTBaseTable.RowMode rowMode)
    {
      rowMode = RTBaseTable.RowMode.Unknown;

      if (!IsCellInColumn(targetCell))
        return false;

      rowMode = this.BaseTable.GetRowModeForSheetRow(targetCell.SheetRow);

      if (rowMode == RTBaseTable.RowMode.Unknown)
        return false;

      return (subcomponent == ((rowMode == RTBaseTable.RowMode.InsertOnly) ?
        this.InsertSubcomponent : this.UpdateSubcomponent));
    }

    private bool IsCellInColumn(ExcelRange cell)
    {
      return (this.SheetOriginColumn == cell.SheetColumn &&
          this.BaseTable.IsSheetRowInDataRows(cell.SheetRow));
    }

    internal bool HasModelDrivenSubcomponent
    {
      get { return m_updateSubcomponent is RTModelDrivenColumnComponent || m_insertSubcomponent is RTModelDrivenColumnComponent; }
    }

    internal bool HasListSubcomponent
    {
      get { return m_updateSubcomponent is RTList || m_insertSubcomponent is RTList; }
    }

    /// <summary>
    /// Evaluates the TriggerRowRefresh expression and returns its value.
    /// It tries re-evaluate if the expression is row dependent,
    /// and use the cached value if it's static.
    /// </summary>
    internal bool TriggersRowRefresh
    {
      get
      {
        if (m_isTriggersRowRefreshChecked)
          return m_triggersRowRefresh;

        if (AutoRefreshRowEnabled)
        {
          if (m_triggersRowRefreshExpression.IsRowSpecific())
            return m_triggersRowRefreshExpression.Value;

          m_triggersRowRefresh = m_triggersRowRefreshExpression.Value;
        }

        m_isTriggersRowRefreshChecked = true;
        return m_triggersRowRefresh;
      }
    }

    private bool AutoRefreshRowEnabled
    {
      get
      {
        return Table != null && Table.AutoRefreshRowEnabled;
      }
    }
  }
}
