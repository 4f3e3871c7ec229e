/*
 * Runs one column of a sheet table bound to server data. The constructor picks the update and
 * insert cell components from the column metadata and decides whether visibility is fixed or comes
 * from an expression, and Bind must run before those expressions and components are used. Data
 * moves through the component chosen by the table's row mode, in both directions between sheet and
 * model, at a cell derived from the column's origin column, the collection's origin row and the
 * table's header height. The origin column and the visibility result are cached in fields and
 * reset through CacheSheetOriginCell, CheckColumnVisibility and the IsVisible setter. A dynamic
 * column expands into one runtime column per matching tree attribute, inserting or deleting sheet
 * columns and tracking their positions in a per-worksheet cache that is flushed after each
 * expansion.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Each instance belongs to one RTColumnCollection, and the table it reports is always that
  /// collection's Parent.
  /// </summary>
  internal sealed class RTColumn : IBindable, IUpdateModel, ICellComponent, ITimeZoneSensitive, IEventListener
  {
    /// <summary>
    /// Always and Never are fixed in the constructor from a literal Visible expression. Dynamic
    /// means IsVisible evaluates m_visibleExpression and caches the result. Dynamic columns and
    /// read-only table columns keep the default value, Always.
    /// </summary>
    internal enum VisibilityType
    {
      Always,
      Never,
      Dynamic
    }

    private RTColumnCollection m_parent;
    private DIWorksheet m_diSheet;
    private ColumnMetadata m_mdColumn;
    /// <summary>
    /// Cell editor for insert rows. It is created only in editable tables with insert rows enabled
    /// whose column does not reuse its update component, and is null otherwise.
    /// </summary>
    private RTCellComponent m_insertComponent;
    /// <summary>
    /// Cell editor for existing rows: the update component in editable tables, the output text in
    /// read-only tables. It can be null when the metadata has none, or after
    /// UnbindMissingDynamicAttributes clears it.
    /// </summary>
    private RTCellComponent m_mergeComponent;
    private RTStringExpression m_headerExpression;
    private RTStringExpression m_headerStyleExpression;
    private RTStringExpression m_cellStyleExpression;
    /// <summary>
    /// Set only when visibility is Dynamic; null for Always and Never.
    /// </summary>
    private RTBooleanExpression m_visibleExpression;
    private VisibilityType m_visibility;
    /// <summary>
    /// True when the column metadata marks a dynamic column; such a column skips Bind and is
    /// replaced by its expanded columns.
    /// </summary>
    private bool m_isDynamicColumnEnabled;
    private bool m_isExpandedDynamicColumn;
    /// <summary>
    /// Set only on columns produced by CreateDynamicRTColumn, carrying the table ID, tree node ID,
    /// prefix and attribute ID each expanded column stands for.
    /// </summary>
    private DynamicColumnProperties m_dynamicColumnProperties;
    /// <summary>
    /// True for the change and flag columns, whose cells stay unlocked even when their component is
    /// read-only.
    /// </summary>
    private bool m_alwaysUnlocked;
    /// <summary>
    /// Cached result of SheetOriginColumn: -1 means nothing is cached, and 0 means the column has
    /// no origin cell.
    /// </summary>
    private int m_sheetOriginColumn = -1;
    /// <summary>
    /// While true, the next read of IsVisible re-evaluates the visible expression; that read clears
    /// the flag.
    /// </summary>
    private bool m_checkVisibility = true;
    private bool m_isVisible = true;

    /// <summary>
    /// Throws ArgumentOutOfRangeException unless the table and column kinds match: a data entry
    /// grid with an editable column, or a read-only table with a read-only column.
    /// </summary>
    public RTColumn(RTColumnCollection parent, DIWorksheet diSheet, ColumnMetadata mdColumn)
    {
      m_parent = parent;
      m_diSheet = diSheet;
      m_mdColumn = mdColumn;

      // use parent's ID for all expressions because performing ID lookups each time is expensive
      string parenId = parent.Parent.Id;

      m_headerExpression = new RTStringExpression(diSheet, this, mdColumn.Column.HeaderLabel);
      m_headerExpression.ComponentId = parenId;
      // Id reads m_mdColumn, so it must already be assigned before these expressions are named.
      m_headerExpression.ColumnName = Id;
      m_headerExpression.PropertyName = "HeaderLabel";

      m_headerStyleExpression = new RTStringExpression(diSheet, this, mdColumn.Column.HeaderStyleName);
      m_headerStyleExpression.ComponentId = parenId;
      m_headerStyleExpression.ColumnName = Id;
      m_headerStyleExpression.PropertyName = "HeaderStyleName";

      m_cellStyleExpression = new RTStringExpression(diSheet, this, mdColumn.Column.CellStyleName);
      m_cellStyleExpression.ComponentId = parenId;
      m_cellStyleExpression.ColumnName = Id;
      m_cellStyleExpression.PropertyName = "CellStyleName";

      Column col = mdColumn.Column;
      RTTableComponent table = m_parent.Parent;

      if (table is RTDataEntryGrid && col is EditableColumn)
      {
        // column is part of an editable table
        EditableColumn tableCol = col as EditableColumn;

        // The update component is always built for editable columns, but CreateColumnRTComponent
        // leaves it null when the metadata has none.
        m_mergeComponent = this.CreateColumnRTComponent(tableCol.UpdateComponent);

        // A separate insert component is built only when insert rows are enabled and the metadata
        // does not share the update component. Otherwise InsertComponent returns the update
        // component or null.
        if (!tableCol.InsertUsesUpdate && tableCol.InsertComponent != null &&
            ((RTDataEntryGrid) table).InsertRowEnabled)
        {
          m_insertComponent = this.CreateColumnRTComponent(tableCol.InsertComponent);
        }

        m_isDynamicColumnEnabled = tableCol.DynamicColumn;

        // Dynamic columns skip visibility and unlock setup, so they keep Always visibility and are
        // never always-unlocked.
        if (!m_isDynamicColumnEnabled)
        {
          RTBooleanExpression visExp = new RTBooleanExpression(m_diSheet, this, tableCol.Visible, true);
          // Unlike the other expressions, this one uses the column's own Id as its component ID.
          visExp.ComponentId = Id;
          visExp.ColumnName = m_mdColumn.Column.ID;
          visExp.PropertyName = "Visible";
          // Any expression that is not a plain literal, or that is an Excel formula, has to be
          // evaluated at run time.
          if (!visExp.IsLiteralExpression || visExp.IsExcelFormula)
          {
            // ensures that expression value is cached so we do not have to calculate it
            m_visibility = VisibilityType.Dynamic;
            m_visibleExpression = visExp;
          }
          else
          {
            // column visibility is constant, so the cache only needs a boolean

            // don't use the property accessor since at constructor time the column is not
            // indexed and the accesor would do lot of work for nothing

            bool b = visExp.Value;

            // A literal Visible of true gives Always and false gives Never; in both cases
            // m_visibleExpression stays null.
            if (b)
            {
              m_visibility = VisibilityType.Always;
            }
            else
            {
              m_visibility = VisibilityType.Never;
            }
          }

          m_alwaysUnlocked = ("_ADF_ChangedColumn".Equals(tableCol.ID) ||
                              "_ADF_FlagColumn".Equals(tableCol.ID));
        }

        this.InEditableTable = true;
      }
      else if (table is RTReadOnlyTable && col is ReadOnlyColumn)
      {
        ReadOnlyColumn tableCol = col as ReadOnlyColumn;

        // Read-only tables have no insert component, so m_insertComponent stays null and
        // InEditableTable is false.
        m_mergeComponent = this.CreateColumnRTComponent(tableCol.OutputText);

        this.InEditableTable = false;
      }
      else
      {
        throw new ArgumentOutOfRangeException("table.GetType(),col.GetType()", 
            table.GetType() + ", " + col.GetType());
      }
    }


    /// <summary>
    /// This method initializes the column settings.
    /// </summary>
    public void Bind()
    {
      // Dynamic columns bind nothing here, so their expressions and components are never bound on
      // this instance.
      if (m_isDynamicColumnEnabled)
      {
        // nothing to do for dynamic columns
        return;
      }

      m_headerExpression.Bind();
      m_headerStyleExpression.Bind();
      m_cellStyleExpression.Bind();

      if (m_mergeComponent != null)
      {
        m_mergeComponent.Bind();
      }

      if (m_insertComponent != null)
      {
        m_insertComponent.Bind();
      }

      if (m_visibleExpression != null)
      {
        m_visibleExpression.Bind();
      }
    }


    /// <summary>
    /// Terminates only the cell components; the expressions are not terminated here, and
    /// UnhookEvents is a separate step.
    /// </summary>
    public void Terminate()
    {
      if (m_insertComponent != null)
      {
        m_insertComponent.Terminate();
      }

      if (m_mergeComponent != null)
      {
        m_mergeComponent.Terminate();
      }
    }

    public bool TransferSheetDataToModel(bool changesOnly)
    {
      // Returns false without touching the model when the column is hidden, has no origin column,
      // or the current row mode has no component; otherwise the component's own result is
      // returned.
      if (!this.IsVisible)
      {
        return false;
      }

      RTCellComponent component = this.CellComponent;

      if (component == null)
      {
        return false;
      }

      return component.TransferSheetDataToModel(changesOnly);
    }

    /// <summary>
    /// Model data that is associated with this column.
    /// </summary>
    internal object ModelData
    {
      get
      {
        // Goes through CellComponent, so the result depends on the table's current row mode.
        return (this.CellComponent.ModelData);
      }
    }

    internal RTStringExpression CellStyleExpression
    {
      get
      {
        return m_cellStyleExpression;
      }
    }

    /// <summary>
    /// This method transfers the model data to the data sheet for this
    /// column's current cell (based on the row mode).
    /// </summary>
    public void TransferModelDataToSheet()
    {
      ExcelRange originCell = this.CellOrigin;

      // Nothing happens when there is no current cell, for example when the column is hidden or
      // the row offset does not map to a sheet row.
      if (originCell == null)
      {
        return;
      }

      RTCellComponent component = this.CellComponent;

      if (component == null)
      {
        // Without a component for the row mode, the cell is cleared so that no earlier value stays
        // in it.
        originCell.Value2 = null;
        return;
      }

      // Validation is removed first, so none left by an earlier component stays on the cell before
      // the component writes.
      originCell.DeleteValidation();
      component.TransferModelDataToSheet();

      // The cell is locked only when the component is read-only and the column is not one of the
      // always-unlocked columns.
      component.ApplyStyleAndLocked(m_cellStyleExpression.Value, 
        !this.AlwaysUnlocked && component.ReadOnly);
    }

    /// <summary>
    /// This method determines whether a cell is within this column.
    /// </summary>
    /// <param name="cell">The cell to check</param>
    /// <returns>True if the cell is in this column.</returns>
    private bool IsCellInColumn(ExcelRange cell)
    {
      // Both checks are needed: the sheet column must equal the origin column, and the row must
      // lie inside the table's data rows.
      return ((this.SheetOriginColumn == cell.SheetColumn)
              && (this.Table.IsSheetRowInDataRows(cell.SheetRow)));
    }

    /// <summary>
    /// This method creates the RTComponent that corresponds to the provided Metadata component.
    /// </summary>
    /// <param name="mdComponent">The Metadata component for which we build the RTComponent.</param>
    /// <returns>The corresponding RTCellComponent.</returns>
    internal RTCellComponent CreateColumnRTComponent(object mdComponent)
    {
      // Null metadata gives a null component, which callers treat as having no editor for that
      // mode.
      if (mdComponent == null)
      {
        return null;
      }

      RTCellComponent rtComponent;
      // InputText and OutputText also receive the column collection; list and model-driven
      // components do not. Any other metadata type throws ArgumentOutOfRangeException.
      if (mdComponent is InputText)
      {
        rtComponent = new RTInputText(m_diSheet, this, m_parent, (InputText) mdComponent);
      }
      else if (mdComponent is OutputText)
      {
        rtComponent = new RTOutputText(m_diSheet, this, m_parent, (OutputText) mdComponent);
      }
      else if (mdComponent is ListOfValues)
      {
        rtComponent = new RTList(m_diSheet, this, (ListOfValues) mdComponent);
      }
      else if (mdComponent is TreeNodeList)
      {
        rtComponent = new RTList(m_diSheet, this, (TreeNodeList) mdComponent);
      }
      else if (mdComponent is ModelDrivenColumnComponent)
      {
        rtComponent = new RTModelDrivenColumnComponent(m_diSheet, this, (ModelDrivenColumnComponent) mdComponent);
      }
      else
      {
        throw new ArgumentOutOfRangeException("mdComponent.GetType ()", mdComponent.GetType(), string.Empty);
      }

      return rtComponent;
    }

    /// <summary>
    /// Cell component that corresponds to the column's current cell (based on the row mode).
    /// </summary>
    internal RTCellComponent CellComponent
    {
      get
      {
        return this.GetComponentForMode(this.RowMode);
      }
    }

    internal RTCellComponent GetComponentForMode(RTTableComponent.RowMode mode)
    {
      // InsertOnly maps to InsertComponent, Unknown maps to null, and every other mode maps to
      // UpdateComponent.
      if (mode == RTTableComponent.RowMode.InsertOnly)
      {
        return (this.InsertComponent);
      }

      if (mode == RTTableComponent.RowMode.Unknown)
      {
        return null;
      }

      return this.UpdateComponent;
    }

    internal RTCellComponent GetCellComponent(int sheetRowIndex)
    {
      // Picks the component for a given sheet row by asking the table for that row's mode instead
      // of using the current row mode.
      return this.GetComponentForMode(this.Table.GetRowModeForSheetRow(sheetRowIndex));
    }

    internal int RowOffset
    {
      get
      {
        return (this.Table.RowOffset);
      }
    }

    public string Id
    {
      get
      {
        return (m_mdColumn.Column.ID);
      }
    }

    internal string OriginAddress
    {
      get
      {
        return (m_mdColumn.OriginAddress);
      }
    }

    /// <summary>
    /// This cell is based off of the data model/workbook layout for original data and cell
    /// locking.  It is used to ensure that we use the correct formulas for columns as well as
    /// properly looking up cells for read-only tables.
    /// </summary>
    public ExcelRange SheetOriginCell
    {
      get
      {
        // The origin is read from the column metadata on every call; a null result is logged only
        // when verbose logging is on.
        ExcelRange originCell = m_mdColumn.Origin;

        if (originCell == null && Logger.CommonLogger.IsVerbose)
        {
          string info = string.Format("RTColumn.SheetOriginCell: origin cell is null for {0}", Id);
          Logger.CommonLogger.LogVerbose(info);
        }

        return originCell;
      }
    }

    internal RTTableComponent.RowMode RowMode
    {
      get
      {
        return m_parent.RowMode;
      }
    }

    public ExcelRange CellOrigin
    {
      get
      {
        // The current row's cell, found by passing the table's RowOffset to GetRowCell.
        return GetRowCell(this.RowOffset);
      }
    }

    /// <summary>
    /// This method fulfills the IRTComponent.CanInvokeAction implementation.
    /// </summary>
    /// <param name="subComponent">The subComponent.  This is typically a change flag, or
    /// the equivalent if we are for some reason invoking a table component.</param>
    /// <param name="target">The target to check to see if the action can be invoked.</param>
    /// <returns>True if the action associated with the subComponent and target cell can be performed.</returns>
    public bool CanInvokeAction(RTCellComponent subComponent, ExcelRange target)
    {
      // verify the target cell is within this column
      if (!this.IsCellInColumn(target))
      {
        return false;
      }

      // get the row for the target cell
      RTTableComponent.RowMode targetMode = this.Table.GetRowModeForSheetRow(target.SheetRow);

      // An insert row accepts only the insert component, and only while insert rows are enabled.
      // When insert metadata reuses the update component, the check still passes because
      // InsertComponent returns that same object.
      if (targetMode == RTTableComponent.RowMode.InsertOnly)
      {
        RTDataEntryGrid editTable = this.Table as RTDataEntryGrid;
        if ((editTable != null) && (editTable.InsertRowEnabled) && (subComponent == this.InsertComponent))
        {
          // the target cell is an insert row, and the subcomponent is the insert component
          // for this column
          return true;
        }
      }
      else if (targetMode != RTTableComponent.RowMode.Unknown)
      {
        // either column is not part of an editable table, or
        // editable table, update row. Either way, perform the
        // action on the merge component
        if (subComponent == this.UpdateComponent)
        {
          return true;
        }
      }

      return false;
    }

    public TzSensitivity CheckTzSensitivity()
    {
      // A hidden column is never time-zone sensitive; otherwise it is sensitive when either its
      // update or its insert component is.
      TzSensitivity result = TzSensitivity.No;

      if (!this.IsVisible)
      {
        return result;
      }

      TzSensitivity tzsUpdate = TzSensitivity.No;
      TzSensitivity tzsInsert = TzSensitivity.No;
      this.CheckTzSensitivityOfComponents(ref tzsUpdate, ref tzsInsert);

      if ((tzsUpdate == TzSensitivity.Yes) || (tzsInsert == TzSensitivity.Yes))
      {
        result = TzSensitivity.Yes;
      }

      return result;
    }

    public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
    {
      throw new NotSupportedException();
    }

    internal void CheckTzSensitivityOfComponents(
      ref TzSensitivity tzsUpdate,
      ref TzSensitivity tzsInsert)
    {
      // Both outputs are reset to No first, so a missing component reports No.
      tzsUpdate = TzSensitivity.No;
      tzsInsert = TzSensitivity.No;

      if (this.InEditableTable)
      {
        // The table mode decides which components count: UpdateOnly and ReadOnly check only the
        // update component, InsertOnly only the insert component, and any other mode checks both.
        RTDataEntryGrid.TableMode mode = this.EditableTable.Mode;

        if ((mode == RTDataEntryGrid.TableMode.UpdateOnly)
            || (mode == RTDataEntryGrid.TableMode.ReadOnly))
        {
          SetComponentTzSensitivity(this.UpdateComponent, ref tzsUpdate);
        }
        else if (mode == RTDataEntryGrid.TableMode.InsertOnly)
        {
          SetComponentTzSensitivity(this.InsertComponent, ref tzsInsert);
        }
        else
        {
          // dual mode
          SetComponentTzSensitivity(this.UpdateComponent, ref tzsUpdate);
          
          // When insert reuses the update metadata, the insert result copies the update result
          // instead of asking the same component again.
          if (this.EditableColumnDef.InsertUsesUpdate)
          {
            tzsInsert = tzsUpdate;
          }
          else
          {
            SetComponentTzSensitivity(this.InsertComponent, ref tzsInsert);
          }
        }

        return;
      }

      // Outside editable tables only the update component is checked, which for read-only tables
      // is the output text.
      SetComponentTzSensitivity(this.UpdateComponent, ref tzsUpdate);
    }

    static private void SetComponentTzSensitivity(RTCellComponent component, ref TzSensitivity tzs)
    {
      // A null component leaves the caller's value unchanged.
      if (component != null)
      {
        tzs = component.CheckTzSensitivity();
      }
    }

    internal bool CacheSheetOriginCell
    {
      get
      {
        // The getter follows the collection's setting. Setting false drops the cached column, so
        // the next SheetOriginColumn read goes back to the metadata; setting true changes nothing
        // by itself.
        return m_parent.CacheSheetOriginCells;
      }

      set
      {
        if (!value)
        {
          m_sheetOriginColumn = -1;
        }
      }
    }

    public bool IsDynamicColumn
    {
      get
      {
        // A column counts as dynamic only when its metadata enables it, at least one component
        // exists, every existing component is dynamic, and, when both exist, they agree on table
        // ID, tree node ID and prefix.
        if (!m_isDynamicColumnEnabled)
        {
          return false;
        }

        if (m_mergeComponent == null && m_insertComponent == null)
        {
          return false;
        }

        if (m_mergeComponent != null && !m_mergeComponent.IsDynamic)
        {
          return false;
        }

        if (m_insertComponent != null && !m_insertComponent.IsDynamic)
        {
          return false;
        }

        if (m_mergeComponent != null && m_insertComponent != null)
        {
          if (m_mergeComponent.DynamicTableId != m_insertComponent.DynamicTableId
              || m_mergeComponent.DynamicTreeNodeId != m_insertComponent.DynamicTreeNodeId
              || m_mergeComponent.DynamicPrefix!= m_insertComponent.DynamicPrefix)
          {
            return false;
          }
        }

        return true;
      }
    }

    private ExcelRange GetDynamicColumnSheetOriginCell(int sheetColumn)
    {
      // With a positive sheet column, the origin is rebuilt at that column's table header row when
      // there is no origin or the current one lies to its right, and the metadata address is
      // updated. For example, with the table starting at row 5 and the origin in column 8, a call
      // with column 6 moves the origin to row 4, column 6, while column 9 keeps column 8. Zero or
      // a negative column returns the current origin unchanged.
      ExcelRange originCell = m_mdColumn.Origin;

      if (sheetColumn > 0)
      {
        // the provided sheet column may be different from the cached origin cell column
        if (originCell == null || (originCell.SheetColumn > sheetColumn))
        {
          // recreate the cached origin cell
          int tableHeaderRow = Parent.Parent.TableStartRow - 1;
          originCell = m_diSheet.Worksheet.GetCell(tableHeaderRow, sheetColumn);
          m_mdColumn.OriginAddress = originCell.CreateRangeRefFormula(true);
        }
      }

      return originCell;
    }

    private List<string> GetDynamicAttributeIDs(RTCellComponent subcomponent)
    {
      return (GetDynamicTreeAttributeIDs(subcomponent));
    }

    private static EditableColumn CreateDynamicDataEntryColumn(string tableID, string attrID, string metadataXml,
      Type columnType, bool updateSupported, bool insertSupported)
    {
      // Builds one expanded column by deserializing the prototype's XML into the prototype's own
      // type. It takes the attribute ID and has its dynamic flag cleared, so the new RTColumn
      // treats it as a normal column.
      EditableColumn dynamicColumn = XmlHelper.DeserializeXmlFragment(metadataXml, columnType) as EditableColumn;
      dynamicColumn.ID = attrID;
      dynamicColumn.DynamicColumn = false;

      if (!updateSupported)
      {
        dynamicColumn.UpdateComponent = null;
      }

      if (!insertSupported)
      {
        dynamicColumn.InsertComponent = null;
      }

      // Any Visible value other than True, in any letter case, is replaced by True and a warning
      // is logged.
      if (!dynamicColumn.Visible.Value.Equals("True", StringComparison.OrdinalIgnoreCase))
      {
        Logger.CommonLogger.LogWarning("Dynamic columns are always visible. Ignoring Visible expression: "
            + dynamicColumn.Visible.Value);
        dynamicColumn.Visible.Value = "True";
      }

      return dynamicColumn;
    }

    private int InsertDynamicColumn(int columnOffset, DynamicDataEntryColumnCache ddecCache)
    {
      // Picks the sheet column for the attribute at columnOffset from its nearest occupied
      // neighbors in the cache, without touching the sheet; an origin column of 0 means the
      // attribute has no sheet column.
      RTDataEntryGrid table = Parent.Parent as RTDataEntryGrid;
      int prevOriginColumn = 0;
      
      // find the origin column of the next non-empty previous attribute that occupies
      // a sheet column
      for (int i = columnOffset - 1; i >= 0; i--)
      {
        int originColumn = ddecCache.GetOriginColumn(i);
        if (originColumn != 0)
        {
          prevOriginColumn = originColumn;
          break;
        }
      }
      
      // find the origin column of the next non-empty attribute that occupies
      // a sheet column
      int nextOriginColumn = 0;
      for (int i = columnOffset; i < ddecCache.AttributeCount; i++)
      {
        int originColumn = ddecCache.GetOriginColumn(i);
        if (originColumn != 0)
        {
          nextOriginColumn = originColumn;
          break;
        }
      }
      
      // For example, with the previous occupied attribute at column 6 and the next at column 9 the
      // result is 9; with the previous at 10 and the next at 9 it is 11; with no next it is the
      // previous plus one; with no neighbors at all it is 0.
      int newOriginColumn = 0;
      if (prevOriginColumn == 0)
      {
        // this is the first attribute. insert new column after the next non-empty
        // attribute. set new origin column to origin column of the next non-empty
        // attribute
        newOriginColumn = nextOriginColumn;
      }
      else if (nextOriginColumn == 0)
      {
        // all next attributes do not occupy a sheet column. so set new origin column
        // to one column more than origin column of the previous non-empty attribute
        newOriginColumn = prevOriginColumn + 1;
      }
      else if (prevOriginColumn > nextOriginColumn)
      {
        // the previous origin column was changed during column insertion at an earlier
        // iteration. so this is the second and subsequent attributes for this tree node.
        // insert new column after the previous non-empty attribute. set new origin column
        // to one column more than origin column of the previous non-empty attribute
        newOriginColumn = prevOriginColumn + 1;
      }
      else
      {
        // all previous attributes do not occupy a sheet column. this is the second and
        // subsequent attributes for this tree node. so insert new column before the next
        // non-empty attribute. set new origin column to origin column of the next non-empty
        // attribute
        newOriginColumn = nextOriginColumn;
      }

      return newOriginColumn;
    }
    
    private void DeleteDynamicColumns(DynamicDataEntryColumnCache ddecCache)
    {
      // Removes the sheet columns of every cached attribute except the origin attribute, clears
      // every cache entry, and then rebuilds the origin cell.
      if (ddecCache.IsNewCacheEntry || ddecCache.AttributeCount == 0)
      {
        // VO is new or no cached attribute exists so nothing to delete
        return;
      }
      
      List<int> ddecCachedOriginColumns = new List<int>();
      int visibleAttributes = ddecCache.VisibleAttributeCount;
      
      // find origin columns of all previously cached attributes
      for (int i = 0; i < ddecCache.AttributeCount; i++)
      {
        int originColumn = ddecCache.GetOriginColumn(i);
        
        // Columns are collected only while more than one visible attribute is left uncounted. For
        // example, with occupied columns 6, 7 and 8 and VisibleAttributeCount 3, columns 6 and 7
        // are collected and 8 is kept.
        if (originColumn != 0 && visibleAttributes > 1)
        {
          // origin column is valid and this is not origin attribute column
          ddecCachedOriginColumns.Add(originColumn);
          visibleAttributes--;
        }
      }
      
      // if previous data entry table has non-origin cached attribute columns, remove them
      if (ddecCachedOriginColumns.Count > 0)
      {
        RTDataEntryGrid table  = Parent.Parent as RTDataEntryGrid;
        
        // for compatibility with previous version in which origin attribute column is first
        // column in legacy table, sort attribute origin columns in ascending order
        ddecCachedOriginColumns.Sort();
        
        // delete table data and validation columns
        table.DeleteTableColumns(ddecCachedOriginColumns);
      }
      
      // delete entire entry from cache
      int originAttributeColumn = 0;
      // Counting down from the end, the occupied attribute reached when the count hits 1 is
      // remembered; with columns 6, 7 and 8 and a count of 3 that is column 6. Every attribute is
      // deleted from the cache whether or not it had a column.
      visibleAttributes = ddecCache.VisibleAttributeCount;
      for (int j = ddecCache.AttributeCount - 1; j >= 0; j--)
      {
        // use reverse order because attribute collections grow dynamically
        int originColumn = ddecCache.GetOriginColumn(j);
        if (originColumn > 0)
        {
          if (visibleAttributes-- == 1)
          {
            // this is the origin attribute; remember the origin attribute column
            originAttributeColumn = originColumn;
          }
        }
         
        ddecCache.DeleteAttribute(j);
      }
      
      if (ddecCachedOriginColumns.Count > 0)
      {
        // at least one attribute occupies a sheet column, so origin attribute must also occupy 
        // a sheet column
        if (originAttributeColumn == 0)
        {
          // Without a remembered column, the cache's leftmost visible column is used for the
          // origin.
          originAttributeColumn = ddecCache.LeftmostVisibleColumn;
        }
        
        // recreate origin cell
        GetDynamicColumnSheetOriginCell(originAttributeColumn);
      }
    }
    
    private void InsertDynamicColumns(List<string> attrIDs, DynamicDataEntryColumnCache ddecCache)
    {
      // Records every attribute in the cache, but collects sheet columns to insert only for
      // non-origin attributes.
      List<int> originColumns = new List<int>();

      for (int i = 0; i < attrIDs.Count; i++)
      {
        int originColumn = 0;
        // While the cache reports no visible attributes, an attribute takes the existing origin
        // cell's column, or 0 when there is none; later attributes get their column from
        // InsertDynamicColumn.
        if (ddecCache.VisibleAttributeCount == 0)
        {
          // origin attribute
          ExcelRange originCell = m_mdColumn.Origin;
          originColumn = (null == originCell ? 0 : originCell.SheetColumn);
        }
        else
        {
          // non-origin attribute
          originColumn = InsertDynamicColumn(i, ddecCache);
          originColumns.Add(originColumn);
        }
        
        string id = attrIDs[i];
        // Adding the attribute at index i before the next pass lets InsertDynamicColumn see it as
        // a neighbor of the following attribute.
        ddecCache.InsertAttribute(id, originColumn, i);
      }

      // Sheet columns are inserted only when at least one non-origin column was computed, and
      // afterwards the origin cell moves to the cache's leftmost visible column.
      if (originColumns.Count > 0)
      {
        RTDataEntryGrid table = Parent.Parent as RTDataEntryGrid;

        // for compatibility with previous version in which origin attribute column is first
        // column, sort in ascending order
        originColumns.Sort();
        
        // insert evenly spaced table columns from left to right
        table.InsertTableColumns(originColumns);
        
        // recreate origin cell
        GetDynamicColumnSheetOriginCell(ddecCache.LeftmostVisibleColumn);
      }
    }

    private RTColumn CreateDynamicRTColumn(string tableID, string attrID, string metadataXml,
      bool updateSupported, bool insertSupported, int columnOffset, DynamicDataEntryColumnCache ddecCache)
    {
      // Each expanded column's metadata records m_mdColumn.Id as the origin attribute column,
      // along with its offset and the shared cache.
      EditableColumn dynamicColumn = CreateDynamicDataEntryColumn(tableID, attrID, metadataXml,
        m_mdColumn.Column.GetType(), updateSupported, insertSupported);
      
      int originAttributeColumn = m_mdColumn.Id;
      DynamicColumnMetadata mdColumn =
        new DynamicColumnMetadata(dynamicColumn, originAttributeColumn, Parent.Parent.TableComponentMetadata,
                                  columnOffset, ddecCache);
      
      // The constructor sees non-dynamic metadata here, so the expanded column gets its own
      // visibility and components and will bind normally.
      RTColumn column = new RTColumn(m_parent, m_diSheet, mdColumn);
      column.IsExpandedDynamicColumn = true;
      
      RTCellComponent cellComponent = this.DynamicCellComponent;
      // The dynamic properties are copied from this prototype's dynamic cell component, plus the
      // attribute ID.
      column.m_dynamicColumnProperties = new DynamicColumnProperties(cellComponent.DynamicTableId, 
        cellComponent.DynamicTreeNodeId, cellComponent.DynamicPrefix, attrID);
        
      return column;
    }
    
    private List<RTColumn> CreateDynamicRTColumns(List<string> dynAttrs, DynamicDataEntryColumnCache ddecCache)
    {
      // columnExists is true for a new cache entry or for one with visible attributes. Otherwise
      // the prototype's sheet column is gone and is inserted back before any attribute is laid
      // out. A null list is treated as empty.
      bool columnExists = ddecCache.IsNewCacheEntry || ddecCache.VisibleAttributeCount > 0;
      
      if (dynAttrs == null)
      {
        dynAttrs = new List<string>();
      }
      else if (!columnExists && dynAttrs.Count > 0)
      {
        // insert the a column whose metadata definition has just been changed from non-dynamic to
        // dynamic
        InsertColumnIntoRuntimeSheet();
      }
      
      // dynamically create a new RTColumn for each tree node attribute
      List<RTColumn> dynamicRTColumns = new List<RTColumn>(dynAttrs.Count);
      
      string tableID = null;
      CtrlRangeBinding tableBinding = Parent.Parent.TableBinding;
      if (null != tableBinding)
      {
        tableID = tableBinding.Id;
      }
      
      // The cache is rebuilt only when the count differs or an ID at the same index differs, so a
      // change of order alone also triggers it.
      bool attributesChanged = !(ddecCache.AttributeCount == dynAttrs.Count);
      if (!attributesChanged)
      {
        // attribute counts are same but service attributes may have changed
        for (int i = 0, count = dynAttrs.Count; i < count; i++)
        {
          string cacheAttr = ddecCache.GetAttribute(i);
          string serviceAttr = dynAttrs[i];
          if (!serviceAttr.Equals(cacheAttr))
          {
            attributesChanged = true;
            break;
          }
        }
      }

      if (attributesChanged)
      {
        // attributes have changed so update cache
        DeleteDynamicColumns(ddecCache);
        if (dynAttrs.Count > 0)
        {
          // For model-driven components, old validation on the data cells is removed before the
          // new columns are inserted.
          if (this.CellComponent is RTModelDrivenColumnComponent)
          {
            ExcelRange dataCells = this.GetDataCells();
            if(dataCells != null)
            {
              dataCells.DeleteValidation();
            }
          }
          InsertDynamicColumns(dynAttrs, ddecCache);
        }
      }
      
      if (dynAttrs.Count > 0)
      {
        // metadata for dynamic column is always same as metadata for base valid per language list,
        // so serialize the column cached in column metadata to xml
        string metadataXml = XmlHelper.SerializeXmlFragment(m_mdColumn.Column);
        
        // use same update and insert components as prototype dynamic column component
        bool updateSupported = (null != UpdateComponent);
        bool insertSupported = (null != InsertComponent);
  
        // create an RTColumn for each tree node attribute
        for (int i = 0; i < dynAttrs.Count; i++)
        {
          string attrID = dynAttrs[i];
          
          RTColumn dynamicRTColumn = CreateDynamicRTColumn(tableID, attrID, metadataXml,
            updateSupported, insertSupported, i, ddecCache);

          dynamicRTColumns.Add(dynamicRTColumn);
        }
      }

      // When no attribute matches, the prototype column is deleted from the sheet if it was there,
      // and an empty list is returned.
      if (dynamicRTColumns.Count == 0)
      {
        // dynamic column evaluates to zero runtime columns at this time
        if (columnExists)
        {
          // delete deprecated column 
          DeleteColumnFromRuntimeSheet();
        }
      }
      
      return dynamicRTColumns;
    }

    private List<string> FindMissingDynamicRTCellComponentAttributeIDs(RTCellComponent component)
    {
      // Returns IDs found by the current binding but not by the newly checked binding, using a
      // merge walk over both sorted lists. For example, old {A, B, D} and new {B, C} give A and D:
      // A sorts before B, B matches, C is skipped and D is left over. Sort and CompareTo both use
      // the default culture-sensitive order, so the walk stays consistent.
      List<string> missingAttributeIDs = new List<string>();
      
      if (component == null || component.IsDynamic == false)
      {
        return missingAttributeIDs;
      }
      
      List<string> attrsOld;
      List<string> attrsNew;
      GetDynamicAttributeIDsForComparison(component, out attrsOld, out attrsNew);

      // find the old set of attributes that are missing in new set of attributes
      attrsNew.Sort();
      attrsOld.Sort();

      int countOld = attrsOld.Count;
      int countNew = attrsNew.Count;

      int i = 0;
      int j = 0;

      while (j < countNew && i < countOld)
      {
        string curOld = attrsOld[i];
        string curNew = attrsNew[j];
        
        int cmp = curOld.CompareTo(curNew);
        if (cmp < 0)
        {
          // The current attribute there in old set but not in the new set
          missingAttributeIDs.Add(curOld);
          i++;
        }
        else if (cmp > 0)
        {
          // The current attribute in new set is not found in old set, ignore
          j++;
        }
        else
        {
          // No mismatch. Go ahead to the next attributes
          i++;
          j++;
        }
      }
      
      // Add remanent old set attributes, if any.
      while (i < countOld)
      {
        missingAttributeIDs.Add(attrsOld[i]);
        i++;
      }
      
      return missingAttributeIDs;
    }

    private bool HasDynamicRTCellComponentChanged(RTCellComponent component)
    {
      // Unlike the search for missing IDs, this compares the unsorted lists position by position,
      // so a reordering alone counts as a change.
      if (component == null || component.IsDynamic == false)
      {
        return false;
      }
      
      List<string> attrsOld;
      List<string> attrsNew;
      GetDynamicAttributeIDsForComparison(component, out attrsOld, out attrsNew);

      int countOld = attrsOld.Count;
      
      if (countOld != attrsNew.Count)
      {
        return true;
      }
      
      for (int i = 0; i < countOld; i++)
      {
        if (!attrsOld[i].Equals(attrsNew[i]))
        {
          return true;
        }
      }
      
      return false;
    }

    internal bool HasDynamicTableAttributeChanged
    {
      get
      {
        // False for non-dynamic columns; otherwise compares the current and checked attribute
        // lists of the dynamic cell component.
        if (this.IsDynamicColumn == false)
        {
          return false;
        }
        
        return HasDynamicRTCellComponentChanged(this.DynamicCellComponent);
      }
    }
    
    internal List<string> FindMissingDynamicTableAttributeIDs()
    {
      // Gives an empty list for non-dynamic columns.
      if (this.IsDynamicColumn == false)
      {
        return new List<string>();
      }
      
      List<string> missingAttributeIDs = FindMissingDynamicRTCellComponentAttributeIDs(this.DynamicCellComponent);
      return missingAttributeIDs;
    }
    
    private bool IsDynamicColumnAvailableInSheet(DynamicDataEntryColumnCache ddecCache)
    {
      // if previous set of attributes are deleted due to tree node reduction, one or more columns
      // might have been deleted, so leftmost visible column may be different from origin column
      ExcelRange originCell = GetDynamicColumnSheetOriginCell(ddecCache.LeftmostVisibleColumn);
      return (null != originCell);
    }
    
    internal List<RTColumn> ExpandDynamicColumn()
    {
      // The column cache is keyed by worksheet, header row, table ID and column ID. If no origin
      // cell can be found, an empty list is returned without reading any attributes.
      DynamicDataEntryGridCache ddegCache = m_diSheet.UIController.DynamicDataEntryGridCache;
      int tableHeaderRow = (Parent.Parent.TableStartRow - 1);
      DynamicDataEntryColumnCache ddecCache = 
        ddegCache.GetDynamicDataEntryColumnCache(m_diSheet.Worksheet, tableHeaderRow, m_parent.Parent.Id, Id);

      if (!IsDynamicColumnAvailableInSheet(ddecCache))
      {
        // cache is unavailable, so delete the column
        return new List<RTColumn>();
      }

      try
      {
        List<string> attributeIDs = GetDynamicAttributeIDs(this.DynamicCellComponent);

        return CreateDynamicRTColumns(attributeIDs, ddecCache);
      }
      finally
      {
        // Flush runs even when creating the columns throws.
        ddecCache.Flush();
      }
    }
            
    internal void CollapseDynamicColumn()
    {
      DynamicDataEntryGridCache ddegCache = m_diSheet.UIController.DynamicDataEntryGridCache;
      int tableHeaderRow = (Parent.Parent.TableStartRow - 1);
      DynamicDataEntryColumnCache ddecCache = 
        ddegCache.GetDynamicDataEntryColumnCache(m_diSheet.Worksheet, tableHeaderRow, m_parent.Parent.Id, Id);

      if (!IsDynamicColumnAvailableInSheet(ddecCache))
      {
        // nothing to do if it does not exist
        return;
      }

      // With more than one visible attribute, every occupied attribute column other than the
      // metadata origin column is deleted. With none, the prototype column is inserted back. With
      // exactly one, nothing changes. The cache is not flushed here.
      int visibleColumns = ddecCache.VisibleAttributeCount;
      if (visibleColumns > 1)
      {
        // get origin attribute column
        ExcelRange originCell = this.m_mdColumn.Origin;
        int originColumn = (originCell == null ? 0 : originCell.SheetColumn);

        // find all attribute columns that are not origin attribute column
        List<int> attrColumns = new List<int>();
        for (int i = 0; i < ddecCache.AttributeCount; i++)
        {
          int attrColumn = ddecCache.GetOriginColumn(i);
          if (attrColumn > 0 && attrColumn != originColumn)
          {
            attrColumns.Add(attrColumn);
          }
        }
        
        if (attrColumns.Count > 0)
        {
          // delete all attribute columns that are not origin attribute column
          RTDataEntryGrid table  = Parent.Parent as RTDataEntryGrid;
          table.DeleteTableColumns(attrColumns);
        }
      }
      else if (visibleColumns == 0)
      {
        this.InsertColumnIntoRuntimeSheet();
      }
    }
    
    internal bool IsExpandedDynamicColumn
    {
      get
      {
        return (m_isExpandedDynamicColumn);
      }

      // Set only by CreateDynamicRTColumn.
      private set
      {
        m_isExpandedDynamicColumn = value;
      }
    }

    internal DynamicColumnProperties DynamicProperties
    {
      get
      {
        return m_dynamicColumnProperties;
      }
    }

    private static void UnbindDynamicRTCellComponent(ref RTCellComponent component,
      List<string> listMissingAttributeIDs)
    {
      // Clears the caller's field through ref when the component is bound to any of the missing
      // attributes, so later lookups find no component for that mode.
      if (component == null)
      {
        return;
      }

      foreach (string missingAttributeID in listMissingAttributeIDs)
      {
        if (component.IsBoundToControl(missingAttributeID))
        {
          component = null;
          return;
        }
      }
    }

    internal void UnbindMissingDynamicAttributes(List<string> listMissingAttributeIDs)
    {
      // The stored fields are cleared directly, not the inner components that UpdateComponent or
      // InsertComponent may return.
      UnbindDynamicRTCellComponent(ref m_mergeComponent, listMissingAttributeIDs);
      UnbindDynamicRTCellComponent(ref m_insertComponent, listMissingAttributeIDs);
    }
    
    internal ColumnMetadata ColumnMetadata
    {
      get
      {
        return m_mdColumn;
      }
    }
    
    internal Column ColumnDef
    {
      get
      {
        return (this.ColumnMetadata.Column);
      }
    }
    
    internal EditableColumn EditableColumnDef
    {
      get
      {
        return (this.ColumnDef as EditableColumn);
      }
    }

    /// <summary>
    /// Set once in the constructor: true for data entry grids, false for read-only tables.
    /// </summary>
    private bool InEditableTable { get; set; }

    public RTColumnCollection Parent
    {
      get
      {
        return (m_parent);
      }
    }

    internal bool IsCurrentRowReadOnly
    {
      get
      {
        // An invalid row offset or a missing component is treated as read-only.
        if (!Table.IsRowOffsetValid(this.Table.RowOffset))
        {
          /* No current row */
          return true;
        }

        RTCellComponent rc = CellComponent;
        if(rc == null)
        {
          return true;
        }

        return rc.ReadOnly;
      }
    }

    internal RTCellComponent UpdateComponent
    {
      get
      {
        // A model-driven component hands out its inner cell component when it has one; otherwise
        // the merge component itself is returned.
        RTModelDrivenColumnComponent modelColumn = m_mergeComponent as RTModelDrivenColumnComponent;
        if (modelColumn != null && modelColumn.CellComponent != null)
        {
          return modelColumn.CellComponent;
        }

        return m_mergeComponent;
      }
    }

    internal RTCellComponent InsertComponent
    {
      get
      {
        // Null whenever the table is not an editable grid or insert rows are disabled, even if
        // m_insertComponent exists.
        RTDataEntryGrid editTable = this.Parent.Parent as RTDataEntryGrid;

        if (editTable == null || !editTable.InsertRowEnabled)
        {
          return null;
        }

        EditableColumn editDefColumn = this.EditableColumnDef;

        if (editDefColumn.InsertUsesUpdate)
        {
          // the same metadata for delete and update
          return this.UpdateComponent;
        }

        RTModelDrivenColumnComponent modelColumn = m_insertComponent as RTModelDrivenColumnComponent;
        if(modelColumn != null && modelColumn.CellComponent != null)
        {
          return modelColumn.CellComponent;
        }

        return m_insertComponent;
      }
    }

    internal VisibilityType Visibility
    {
      get
      {
        return m_visibility;
      }
    }

    /// <summary>
    /// this method indicates whether or not a column is visible. 
    /// Note: it will evaluate the column's <visible> expression to determine the visibility. 
    /// To evaluate the column expression dependencies must exist.
    /// </summary>
    internal bool IsVisible
    {
      get
      {
        try
        {
          // Never always returns false, and Always returns true only when an origin column exists.
          // Dynamic evaluates the expression only while m_checkVisibility is set. The finally
          // block then clears the flag, even if evaluation throws, so later reads reuse
          // m_isVisible until a refresh is forced or the setter stores a value.
          if (m_visibility == VisibilityType.Never)
          {
            return false;
          }

          if (m_visibility == VisibilityType.Always)
          {
            return this.SheetOriginColumn != 0;
          }

          if (m_checkVisibility)
          {
            m_isVisible = this.m_visibleExpression.Value;
          }

          return (m_isVisible && this.SheetOriginColumn != 0);
        }
        finally
        {
          if (m_checkVisibility)
          {
            m_checkVisibility = false;
          }
        }
      }

      set
      {
        // Ignored for Always and Never, which keeps fixed visibility from being overridden.
        if (m_visibility != VisibilityType.Dynamic)
        {
          // not dynamic, so set should have no effect
          return;
        }
        
        m_isVisible = value;
        
        // since we set this directly on the cache, we don't need to
        // know the previous value.
        m_checkVisibility = false;
      }
    }

    /// <summary>
    /// This query method is used by the InternalRangeController to keep track of columns that
    /// should trigger validation evaluation based on the change in visibility.
    /// </summary>
    /// <param name="forceUpdate">Indicates that should redo the evaluation</param>
    /// <param name="forceShow">Indicates that method should return visible state</param>
    /// <param name="isVisible">Returns the last visibility state</param>
    /// <returns>Indicates if visibility state has changed</returns>
    internal bool CheckColumnVisibility(bool forceUpdate, bool forceShow, out bool isVisible)
    {
      // Always columns report visible and unchanged. A column without an origin column reports
      // hidden and unchanged without touching either cache.
      isVisible = true;
      if (this.Visibility == VisibilityType.Always)
      {
        return false;
      }
      
      //fends off cache, as it will evaluate origin column again, 
      //which can be expensive in case of large number of valuesets
      if (this.SheetOriginColumn == 0)
      {
        isVisible = false;
        return false;
      }

      // forceUpdate makes IsVisible evaluate the expression again. Without it, an already
      // evaluated value is returned as unchanged unless forceShow asks for a fresh comparison.
      if (forceUpdate)
      {
        m_checkVisibility = true;
      }
      else if (!m_checkVisibility && !forceShow)
      {
        // need valid cache to check if our cached value changed,
        // do evaluation on first entry.
        isVisible = m_isVisible;
        return false;
      }

      // get the column's current visible state
      isVisible = this.IsVisible;

      // get the column's cached visible state
      bool cachedVisible;
      RTDataEntryGrid editGrid = m_parent.Parent as RTDataEntryGrid;
      // The grid keeps the last stored visibility per column Id; that value is rewritten only when
      // it is missing or differs from the current one.
      if (!editGrid.GetCachedDynamicColumnVisibility(this.Id, out cachedVisible)
          || (isVisible != cachedVisible))
      {
        // if there is no cached boolean value, or the current value doesn't
        // match the cached value, then we need to store the new value for
        // our isVisible and visible expression caches per session.
        editGrid.CacheDynamicColumnVisibility(this.Id, isVisible);
      }

      // forceShow reports the column as visible whatever the expression says, and the return value
      // compares that result with the cached value. For example, a cached false, an evaluated
      // false and forceShow true give isVisible true and a return of true.
      isVisible = (isVisible || forceShow);
      return (cachedVisible != isVisible);
    }

    private void InsertColumnIntoRuntimeSheet()
    {
      RTDataEntryGrid table = m_parent.Parent as RTDataEntryGrid;

      // The sheet column is inserted at the current origin column, and the origin address then
      // points at that column's header row, for example row 4 for a table starting at row 5.
      int sheetColumn = this.SheetOriginColumn;
      table.InsertTableColumn(sheetColumn);

      // after insert, the new origin address of this column will be the newly added column
      // because insertion will coincide with the origin column position
      string newOriginAddress = ExcelRangeStringUtils.CreateCellRefFormula(m_diSheet.WorksheetName, 
        table.TableStartRow - 1, sheetColumn);
      m_mdColumn.OriginAddress = newOriginAddress;

      // don't cache this since we'll need to lookup the address later.
      this.CacheSheetOriginCell = false;
    }
    
    private void DeleteColumnFromRuntimeSheet()
    {
      // this operation will cascade over all columns and readjust the metadata address of
      // the columns to the left of the deleted one
      RTDataEntryGrid table = m_parent.Parent as RTDataEntryGrid;
      
      // The origin column is read before deletion; the collection reports which metadata columns
      // need the new address, and each one is updated after the sheet column is removed.
      int sheetColumn = this.SheetOriginColumn;

      string newOriginAddress;
      List<int> affectedColumns = m_parent.GetIndexesOfAffectedItems(this, out newOriginAddress);

      // delete data and validation columns
      table.DeleteTableColumn(sheetColumn);

      // set new origin address for all affected columns
      foreach (int affectedColumn in affectedColumns)
      {
        Parent.Parent.TableComponentMetadata.SetColumnOriginAddress(affectedColumn, newOriginAddress);
      }
    }

    internal ExcelRange GetRowCell(int rowOffset)
    {
      // Returns null when the column is hidden, has no origin column or origin row, or for the
      // -999999999 marker. For example, origin row 3 and header height 1 give row 4 for the
      // -888888888 marker and row 6 for offset 2.
      if (!this.IsVisible)
      {
        return null;
      }

      int column = this.SheetOriginColumn;
      if (column == 0)
      {
        return null;
      }

      int row = Parent.SheetOriginRow;
      if (row == 0)
      {
        return null;
      }

      if (rowOffset == -888888888)
      {
        // The header row
        row += this.Table.TableHeaderHeight;
      }
      else if (rowOffset == -999999999)
      {
        // Not going to map...let caller know with a null cell
        return null;
      }
      else
      {
        row += rowOffset + this.Table.TableHeaderHeight;
      }

      // Note: Range object reference cannot be cached because the reference points to an
      // proxy created via COM Interop which will be released by the underlying 
      // CLR object.
      return m_diSheet.Worksheet.GetCell(row, column);
    }

    /// <summary>
    /// Is this a valid column?
    /// </summary>
    /// <returns>True if this is a valid column</returns>
    internal bool IsActive()
    {
      // Checks the same conditions as GetRowCell, without looking at any row offset.
      if (!this.IsVisible)
      {
        return false;
      }

      int column = this.SheetOriginColumn;
      if (column == 0)
      {
        return false;
      }

      int originRow = Parent.SheetOriginRow;
      if (originRow == 0)
      {
        return false;
      }

      // This temporarily handles the case where we are adding more table columns
      return true;
    }

    /// <summary>
    /// This cell is based off of the data model/workbook layout for original data and cell
    /// locking.  It is used to ensure that we use the correct formulas for columns as well as
    /// properly looking up cells for read-only tables.
    /// </summary>
    public int SheetOriginColumn
    {
      get
      {
        // sheet origin column either is origin cell column or is zero since origin cell is null
        // for empty or hidden static column or for collapsed dynamic column

        if (m_sheetOriginColumn != -1)
        {
          // The cache is filled only when the collection allows it. A 0 is cached too, so a column
          // without an origin keeps reporting 0 until CacheSheetOriginCell is set to false.
          return m_sheetOriginColumn;
        }

        ExcelRange originCell = this.SheetOriginCell;
        int sheetOriginColumn = (null == originCell ? 0 : originCell.SheetColumn);
        if (this.CacheSheetOriginCell)
        {
          // This used to be m_sheetOriginCell = OriginCell.  After the Excel clean up work, this
          // does not work anymore because COM internals are releasing the underlying Excel
          // objects (i.e. the Worksheet object).  Therefore, to make things more performant, we
          // cache what we think are the invariants and then used the cached values versus
          // performing getters that are expensive.
          m_sheetOriginColumn = sheetOriginColumn;
        }
        return sheetOriginColumn;
      }
    }

    private List<string> GetDynamicTreeAttributeIDs(RTCellComponent subcomponent)
    {
      // The attribute IDs come from the table's tree binding, matched by the component's tree node
      // ID and prefix.
      CtrlHierBinding treeBinding = Parent.Parent.TableBinding as CtrlHierBinding;
      return treeBinding.FindMatchingAttributeIDs(
         subcomponent.DynamicTreeNodeId, subcomponent.DynamicPrefix);
    }

    private void GetDynamicAttributeIDsForComparison(RTCellComponent component,
      out List<string> attrsOld, out List<string> attrsNew)
    {
      // original column attribute IDs
      CtrlHierBinding origTreeBinding = Parent.Parent.TableBinding as CtrlHierBinding;
      attrsOld = origTreeBinding.FindMatchingAttributeIDs(component.DynamicTreeNodeId, component.DynamicPrefix);

      // new column attribute IDs - find from checkbindings container where new VOs exist in InsertModel phase
      CtrlHierBinding newTreeBinding = m_diSheet.CheckDynamicColumnsBindingContainer.FindControlBinding(
        origTreeBinding.Id) as CtrlHierBinding;
      attrsNew = (newTreeBinding == null) ? new List<string>() : newTreeBinding.FindMatchingAttributeIDs(component.DynamicTreeNodeId, component.DynamicPrefix);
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

    /// <summary>
    /// This property returns the RTTableComponent associated with this column.
    /// </summary>
    internal RTTableComponent Table
    {
      get
      {
        return (m_parent.Parent);
      }
    }

    private RTDataEntryGrid EditableTable
    {
      get
      {
        return (Table as RTDataEntryGrid);
      }
    }

    private RTCellComponent DynamicCellComponent
    {
      get
      {
        // The merge component is preferred; the insert component is used only when the merge
        // component is null.
        if (m_mergeComponent == null)
        {
          // read-only table, so cell component is based on insert component
          return m_insertComponent;
        }
        
        // editable table, so cell component is based on merge component
        return m_mergeComponent;
      }
    }

    internal ExcelRange GetDataCellsWithConstantValues()
    {
      // Returns null for a hidden column; otherwise narrows the column's data cells to those that
      // hold constant values.
      if (!this.IsVisible)
      {
        return null;
      }

      ExcelRange dataCells = this.GetDataCells();
      if (dataCells == null)
      {
        return null;
      }

      return (dataCells.GetCellsWithConstantValues());
    }

    /// <summary>
    /// This method returns the data cells of this column, from the table's start row to its end row.
    /// </summary>
    private ExcelRange GetDataCells()
    {
      // Covers TableStartRow to TableEndRow in the origin column and does not check visibility.
      int column = this.SheetOriginColumn;
      int startRow = this.Table.TableStartRow;
      int endRow = this.Table.TableEndRow;
      return m_diSheet.Worksheet.GetRange(startRow, column, endRow, column);
    }

    /// <summary>
    /// This method indicates whether or not the column is unlocked in the runtime sheet
    /// even though its unlocked via the UI XML.
    /// </summary>
    internal bool AlwaysUnlocked
    {
      get
      {
        return (m_alwaysUnlocked);
      }
    }

    #region IEventListener Members

    public void HookEvents()
    {
      // Hooking through the column is not supported and always throws.
      throw new NotSupportedException();
    }

    public void UnhookEvents()
    {
      // The stored merge and insert components are asked, not the inner components that
      // UpdateComponent or InsertComponent return.
      IEventListener target = this.m_mergeComponent as IEventListener;
      if (target != null)
      {
        target.UnhookEvents();
      }

      target = this.m_insertComponent as IEventListener;
      if (target != null)
      {
        target.UnhookEvents();
      }
    }

    #endregion
  }
}
