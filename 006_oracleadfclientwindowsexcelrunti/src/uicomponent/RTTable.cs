using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Runtime instance of a Table component.
  /// </summary>
  internal sealed class RTTable : RTBaseTable, IComponentCache, IEventListener
  {
    ///
    /// <summary>
    /// A set of values indicating what operations are supported by a table.
    /// 
    /// </summary>
    internal enum TableMode
    {
      ReadOnly,
      InsertOnly,
      UpdateOnly,
      InsertUpdate
    }

    /// <summary>
    /// Indicator written to the changed column of a changed row.
    /// </summary>
    internal const string RowChangedIndicator = "▲";

    /// <summary>
    /// Indicator written to the flagged column of a flagged row.
    /// </summary>
    internal const string RowFlaggedIndicator = "●";

    private TableGroupHeaderHelper m_groupHeaderHelper;

    /// <summary>
    /// The row modes for which list caches have been initialized.
    /// </summary>
    private RowMode ListCachesInitialized { get; set; }

    ///
    /// <summary>
    /// Creates an <c>RTTable</c>.
    /// 
    /// </summary>
    /// <param name="runtimeWorksheet">parent runtime worksheet</param><param name="baseTableDefCache">associated <c>BaseTableDefCache</c></param>
    ///
    internal RTTable( RuntimeWorksheet runtimeWorksheet, BaseTableDefCache baseTableDefCache )
      : base( runtimeWorksheet, baseTableDefCache, FixReservedColumns( baseTableDefCache, baseTableDefCache.Columns ) )
    {
      ListCachesInitialized = RowMode.Unknown;
      RowKeyHelper = new RowKeyColumnHelper( this );
      InitializeMode();
      InitializeRowActions();
      InitializeBatchOptions();
      InitializeRowData();
      TreeNodeAttributeExpression uniqueAttribute = TableDef.UniqueAttribute;
      if ( uniqueAttribute != null && !string.IsNullOrEmpty( uniqueAttribute.Value ) )
      {
        TreeUniqueAttributeExpr = new RTStringExpression( RuntimeWorksheet, ( object )this, ( StringExpression )uniqueAttribute );
      }

      LookupReservedColumns();
      RowKeyHelper.CreateInsertRowKeyColumn();
      InitializeIsPlaceholderRow();
      RowErrorsCache = new TableErrorDetailsCache( this );
      m_groupHeaderHelper = new TableGroupHeaderHelper( this );
    }

    ///
    /// <summary>
    /// Binds the Table component to a data source.
    /// </summary>
    ///
    public override void Bind()
    {
      TreeBinding = (
        UIComponentUtils.FindControlBinding(
          RuntimeWorksheet.BindingContainer,
          TreeID,
          typeof ( CtrlHierBinding ) ) as CtrlHierBinding );
      BindObject( ( IBindable ) TreeUniqueAttributeExpr );
      BindObject( ( IBindable ) TreeChangeIndicatorExpr );
      BindObject( ( IBindable ) RowUpdateAction );
      BindObject( ( IBindable ) RowInsertBeforeAction );
      BindObject( ( IBindable ) RowInsertAfterAction );
      BindObject( ( IBindable ) RowInsertTempAction );
      BindObject( ( IBindable ) RowDeleteAction );
      BindObject( ( IBindable ) StartBatchAction );
      BindObject( ( IBindable ) CommitBatchAction );
      BindObject( ( IBindable ) FailureAction );
      BindObject( ( IBindable ) AttributeDataCache );
      if ( AutoRefreshRowEnabled )
      {
        BindObject( ( IBindable ) AutoRefreshRowAction );
      }
      ColumnCollection.ExpandDynamicColumns();
      base.Bind();
      HookDoubleClickEvent();
    }


    ///
    /// <summary>
    /// Cleans up the Table component.
    /// </summary>
    ///
    public override void Terminate()
    {
      base.Terminate();
      if ( !RuntimeWorksheet.IsDeleted )
      {
        RowKeyHelper.DeleteRowKeyColumn();
      }

      UnhookEvents();
      if ( AttributeDataCache != null )
      {
        AttributeDataCache.Terminate();
        AttributeDataCache = null;
      }

      if ( RowErrorsCache != null )
      {
        RowErrorsCache.Terminate();
        RowErrorsCache = null;
      }
    }


    ///
    /// <summary>
    /// Data not transferred to model until table data is uploaded
    /// </summary>
    /// <param name="changesOnly">true if only changed data is transferred</param><returns>true if any data was transferred</returns>
    ///
    internal override bool TransferSheetDataToModel( bool changesOnly )
    {
      return false;
    }

    ///
    /// <summary>
    /// Removes user data from worksheet, leaving component area and all styles intact
    /// </summary>
    ///
    public override void ClearData()
    {
      ClearErrors( true );
      if ( RowErrorsCache != null )
      {
        RowErrorsCache.ClearAllErrors();
      }

      base.ClearData();
    }

    ///
    /// <summary>
    /// Whether the component is read-only.
    /// </summary>
    ///
    public override bool ReadOnly
    {
      get
      {
        return Mode == TableMode.ReadOnly;
      }
    }

    ///
    /// <summary>
    /// Sets the data object to the row indicated in the mode and offset
    /// parameters
    /// </summary>
    /// <param name="callSyncModel">Whether mdoel sync should performed</param><param name="rowCache"/>
    ///
    internal bool SetModelRowOffset( bool callSyncModel, RowCache rowCache )
    {
      if ( rowCache.IsInvalidCacheString )
      {
        return false;
      }

      bool modelRowChanged = false;
      if ( !string.IsNullOrEmpty( rowCache.RowKey ) )
      {
        if ( TreeBinding != null )
        {
          modelRowChanged = TreeBinding.SetCurrentRowByRowKey( rowCache.RowKey, false );
        }
        else
        {
          return false;
        }
      }
      else if ( !string.IsNullOrEmpty( rowCache.RowId ) )
      {
        if ( TreeBinding != null )
        {
          modelRowChanged = TreeBinding.SetCurrentRowByAttributeValue(
            TreeUniqueAttributeExpr.TableAttributeId,
            rowCache.RowId,
            false );
        }
        else
        {
          return false;
        }
      }
      else
      {
        return false;
      }
      if ( modelRowChanged && callSyncModel )
      {
        RuntimeWorksheet.BindingContainer.SyncModel( false );
      }

      return true;
    }


    ///
    /// <summary>
    /// Get the cache data (if any) that should be cached to CACHE_INFO column
    /// when table data is downloaded.
    /// This value gets displayed keep the internal contract value away from the
    /// user experience.
    /// </summary>
    ///
    internal override string GetRowCacheDataForDownload( int rowOffset )
    {
      return GetRowCacheForCurrentModelRow().GetCacheString();
    }

    ///
    /// <summary>
    /// This function sets the Current Row in the model based on the rowOffset
    /// </summary>
    /// <param name="rowOffset">sheet row index</param>
    ///
    internal override bool SetRowOffsetUpdateModel( int rowOffset )
    {
      base.RowOffset = rowOffset;
      RowCache rowCache = ReadRowCacheData();
      ColumnCollection.RowMode = rowCache.RowMode;
      if ( rowCache.IsInvalidCacheString )
      {
        return false;
      }

      if ( rowCache.RowMode == RowMode.InsertOnly )
      {
        if ( TreeBinding.BindingContainer.IsPopulated )
        {
          if ( TreeBinding.IsRangePaging && TreeBinding.CurrentRow > 0 )
          {
            TreeBinding.SetCurrentRow( 0, false );
            TreeBinding.BindingContainer.SyncModel( false );
          }
        }

        return true;
      }
      return SetModelRowOffset( true, rowCache );
    }

    ///
    /// <summary>
    /// Whether any changed rows exist.
    /// </summary>
    /// <param name="flaggedRowsOnly">only return true if a flagged row exists</param><returns>true if there are any changed rows, false otherwize</returns>
    ///
    internal bool HasPendingUserChanges( bool flaggedRowsOnly )
    {
      if ( ChangedColumn == null || !ChangedColumn.IsVisible )
      {
        return false;
      }

      int changedRowCount = CountChangedRows;
      if ( changedRowCount == 0 )
      {
        return false;
      }
      if ( !flaggedRowsOnly )
      {
        return true;
      }
      if ( FlaggedColumn == null || !FlaggedColumn.IsVisible )
      {
        return false;
      }

      int rowCount = RowCount;
      if ( ( changedRowCount == rowCount && CountFlaggedRows > 0 ) || CountFlaggedRows == rowCount )
      {
        return true;
      }

      ExcelRange cacheColumnRange = FlaggedColumn.GetDataCellsWithConstantValues();
      if ( cacheColumnRange == null )
      {
        return false;
      }

      ExcelRange dataColumnRange = ChangedColumn.GetDataCellsWithConstantValues();
      if ( dataColumnRange == null )
      {
        return false;
      }

      var columnOffset = FlaggedColumn.SheetOriginColumn - ChangedColumn.SheetOriginColumn;
      dataColumnRange = dataColumnRange.GetOffset( 0, columnOffset );
      return cacheColumnRange.Intersects( dataColumnRange );
    }

    ///
    /// <summary>
    /// Offset in the RuntimeTable.
    /// The offset is relative to the beginning of the .OriginRow
    /// of the component, with the first row being 0.
    /// </summary>
    /// <value>sheet row</value>
    ///
    internal override int RowOffset
    {
      get
      {
        return base.RowOffset;
      }
      set
      {
        if ( base.RowOffset == value )
        {
          return;
        }

        base.RowOffset = value;
        if ( value == CurrentRowEmptyTable )
        {
          ColumnCollection.RowMode = RowMode.InsertOnly;
          return;
        }
        if ( value == CurrentRowNone )
        {
          ColumnCollection.RowMode = RowMode.Unknown;
          return;
        }
        // Since the offset is changed, we need to update the row mode.
        RowCache rowCache = ReadRowCacheData();
        ColumnCollection.RowMode = rowCache.RowMode;
      }
    }

    ///
    /// <summary>
    /// Read the row cache data present in the 'true' current row.
    /// If the worksheet says the current row is none, then we will return an
    /// empty <c>RowCache</c>.
    /// </summary>
    ///
    internal RowCache ReadRowCacheData()
    {
      int sheetRowIndex = CurrentSheetRow;
      if ( sheetRowIndex == CurrentRowNone )
      {
        return new RowCache( null );
      }
      return ReadRowCacheData( sheetRowIndex );
    }

    ///
    /// <summary>
    /// Read row cache data at a given sheet row.
    /// </summary>
    /// <param name="sheetRowIndex">sheet row index</param><returns>row cache data</returns>
    ///
    private RowCache ReadRowCacheData( int sheetRowIndex )
    {
      var rowCacheRange = GetRowCacheCell( sheetRowIndex );
      var cacheValue = rowCacheRange?.Value2?.ToString();
      return new RowCache( cacheValue );
    }

    ///
    /// <summary>
    /// Handle the before double-click event.
    /// </summary>
    /// <param name="sender">event source</param><param name="e">event data</param>
    ///
    private void HandleBeforeDoubleClick( object sender, CancelRangeEventArgs e )
    {
      if ( ProcessBeforeDoubleClick( e.Target ) )
      {
        e.Cancel = true;
      }
    }

    ///
    /// <summary>
    /// Process the before double-click event.
    /// </summary>
    /// <param name="target">The double-clicked cell range.</param>
    ///
    private bool ProcessBeforeDoubleClick( ExcelRange target )
    {
      bool hitFlagOrChangeColumn = false;
      bool isChangeColumn = true;

      if ( ChangedColumn != null && ChangedColumn.IsVisible &&
           ChangedColumn.SheetOriginColumn == target.SheetColumn )
      {
        isChangeColumn = true;
        hitFlagOrChangeColumn = true;
      }

      if ( FlaggedColumn != null && FlaggedColumn.IsVisible &&
           FlaggedColumn.SheetOriginColumn == target.SheetColumn )
      {
        isChangeColumn = false;
        hitFlagOrChangeColumn = true;
      }

      if ( !hitFlagOrChangeColumn )
      {
        return false;
      }

      //When offscreen rendering is enabled event quickly fires even for empty cell
      if ( !IsSheetRowInDataRows( target.SheetRow ) )
      {
        return false;
      }

      var changeCellValue = target.Value2;
      var newValue = string.IsNullOrEmpty( changeCellValue?.ToString() )
        ? isChangeColumn ? RowChangedIndicator : RowFlaggedIndicator
        : string.Empty;
      target.Value2 = newValue;
      return true;
    }

    ///
    /// <summary>
    /// The table def.
    /// </summary>
    /// <value>table def</value>
    ///
    internal Table TableDef
    {
      get
      {
        return BaseTableDef as Table;
      }
    }

    ///
    /// <summary>
    /// insert a table column at the given sheet position
    /// </summary>
    /// <param name="sheetColInsert">sheet column position</param>
    ///
    internal void InsertTableColumn( int sheetColInsert )
    {
      ExcelRangeArea tableRangeArea = GetNamedRangeArea();
      int sheetRowOrigin = tableRangeArea.SheetOriginRow;
      int sheetColOrigin = tableRangeArea.SheetOriginColumn;
      int sheetColExtent = tableRangeArea.SheetExtentColumn;
      if ( ( sheetColInsert < sheetColOrigin ) || ( sheetColInsert > ( sheetColExtent + 1 ) ) )
      {
        throw new RTErrors.ComponentsTableColInsertFailException();
      }

      ExcelWorksheet sheet = RuntimeWorksheet.Worksheet;
      int sheetRowExtent = tableRangeArea.SheetExtentRow;
      ExcelRange insertRange = sheet.GetRange( sheetRowOrigin, sheetColInsert, sheetRowExtent, sheetColInsert );
      insertRange.Insert( ExcelInsertShiftDirection.Right );
      insertRange.GetOffset( 0, -1 ).Clear();
      bool fixTableRange = false;

      if ( sheetColInsert > sheetColExtent )
      {
        fixTableRange = true;
        sheetColExtent = sheetColInsert;
      }
      else
      {
        if ( sheetColInsert == sheetColOrigin )
        {
          fixTableRange = true;
          sheetColExtent += 1;
        }
      }

      if ( fixTableRange )
      {
        var tableRange = sheet.GetRange( sheetRowOrigin, sheetColOrigin, sheetRowExtent, sheetColExtent );
        Logger.CommonLogger.LogVerbose(
          "fixing table named range, id: {0} range: {1}",
          Id,
          tableRange );
        SetTableRange( tableRange );
      }

      UpdateTableSize();
    }

    ///
    /// <summary>
    /// remove an existing column at the given sheet position
    /// </summary>
    /// <param name="sheetColumn">sheet column position</param>
    ///
    internal void DeleteTableColumn( int sheetColumn )
    {
      ExcelRangeArea tableRangeArea = GetNamedRangeArea();
      int sheetColOrigin = tableRangeArea.SheetOriginColumn;
      int sheetColExtent = tableRangeArea.SheetExtentColumn;
      if ( ( sheetColumn < sheetColOrigin ) || ( sheetColumn > sheetColExtent ) )
      {
        throw new RTErrors.ComponentsTableColRemoveFailException();
      }

      int sheetRowOrigin = tableRangeArea.SheetOriginRow;
      int sheetRowExtent = tableRangeArea.SheetExtentRow;
      ExcelRange deleteRange = RuntimeWorksheet.Worksheet.GetRange(
        sheetRowOrigin,
        sheetColumn,
        sheetRowExtent,
        sheetColumn );
      deleteRange.Delete( ExcelDeleteShiftDirection.Left );
      UpdateTableSize();
    }

    ///
    /// <summary>
    /// Delete a set of table columns.
    /// </summary>
    /// <param name="sheetColumns">columns to delete</param>
    ///
    internal void DeleteTableColumns( List<int> sheetColumns )
    {
      ExcelRange deleteRange;
      try
      {
        const bool useSheetCoordinates = true;
        deleteRange = CreateColumnsRange( sheetColumns, useSheetCoordinates );
      }
      catch ( RTErrors.UnexpectedTableFailureException ex )
      {
        throw new RTErrors.ComponentsTableColRemoveFailException( ex );
      }

      deleteRange.Delete( ExcelDeleteShiftDirection.Left );
      UpdateTableSize();
    }

    ///
    /// <summary>
    /// Insert a set of table columns.
    /// </summary>
    /// <param name="sheetColumns">columns to insert</param>
    ///
    internal void InsertTableColumns( List<int> sheetColumns )
    {
      ExcelRangeArea tableRangeArea = GetNamedRangeArea();
      int sheetColOrigin = tableRangeArea.SheetOriginColumn;
      int sheetColExtent = tableRangeArea.SheetExtentColumn;
      int sheetRowOrigin = tableRangeArea.SheetOriginRow;
      int sheetRowExtent = tableRangeArea.SheetExtentRow;

      ExcelRangeTracker rangeTracker = new ExcelRangeTracker( ExcelRangeTracker.RangeType.Unspecified );
      string rangeName = "Insert";
      foreach ( int sheetColInsert in sheetColumns )
      {
        if ( ( sheetColInsert < sheetColOrigin ) || ( sheetColInsert > ( sheetColExtent + 1 ) ) )
        {
          throw new RTErrors.ComponentsTableColInsertFailException();
        }

        sheetColExtent++;
        rangeTracker.AppendRange( rangeName, sheetColInsert, sheetRowOrigin, sheetRowExtent );
      }

      ExcelWorksheet sheet = RuntimeWorksheet.Worksheet;
      var insertRange = rangeTracker.GetRange( rangeName, sheet );
      insertRange.Insert( ExcelInsertShiftDirection.Right );
      ExcelRangeArea newTableRangeArea = GetNamedRangeArea();
      int newSheetColExtent = newTableRangeArea.SheetExtentColumn;
      int newSheetColOrigin = newTableRangeArea.SheetOriginColumn;
      if ( ( sheetColExtent > newSheetColExtent ) || ( sheetColOrigin < newSheetColOrigin ) )
      {
        var tableRange = sheet.GetRange( sheetRowOrigin, sheetColOrigin, sheetRowExtent, sheetColExtent );
        Logger.CommonLogger.LogVerbose(
          "fixing table named range, id: {0} range: {1}",
          Id,
          tableRange );
        SetTableRange( tableRange );
      }

      UpdateTableSize();
    }

    ///
    /// <summary>
    /// the number of rows that have been flagged as changed
    /// the count of rows whose content is marked as flagged.
    /// If flag column is hidden, this always returns 0
    /// </summary>
    /// <value>count</value>
    ///
    internal int CountFlaggedRows
    {
      get
      {
        if ( FlaggedColumn != null )
        {
          return FlaggedColumn.NumRowsAffected();
        }

        return 0;
      }
    }

    ///
    /// <summary>
    /// the number of rows that have been changed
    /// the count of rows whose change cell is marked as changed
    /// If change column is hidden, this always returns 0
    /// </summary>
    /// <value>count</value>
    ///
    internal int CountChangedRows
    {
      get
      {
        if ( ChangedColumn != null )
        {
          return ChangedColumn.NumRowsAffected();
        }

        return 0;
      }
    }

    ///
    /// <summary>
    /// write the tokens in the given <c>RowCache</c> into the RowCache cell,
    /// to proceed with all the transactions pertaining to a particlar row.
    /// </summary>
    /// <param name="rowCache">rowCache data</param>
    ///
    internal void WriteRowCacheData( RowCache rowCache )
    {
      if ( rowCache.IsInvalidCacheString )
      {
        return;
      }

      ExcelRange cachecell = RowCacheCell;
      if ( cachecell == null )
      {
        return;
      }

      cachecell.Value2 = rowCache.GetCacheString();
    }

    ///
    /// <summary>
    /// the changed column
    /// </summary>
    ///
    internal RTColumn ChangedColumn { get; private set; }

    ///
    /// <summary>
    /// the flagged column
    /// </summary>
    ///
    internal RTColumn FlaggedColumn { get; private set; }

    ///
    /// <summary>
    /// Writes the cache attribute for each column.
    /// Cache key : "<columnId>:<attributeName1,attributeName2,...>;
    /// </summary>
    /// <param name="sbCache"/>
    ///
    public void WriteCacheData( StringBuilder sbCache )
    {
      ColumnCollection.WriteCacheData( sbCache );
    }

    ///
    /// <summary>
    /// Read the cached attribute of columns
    /// </summary>
    /// <param name="cacheData">cached values</param>
    ///
    public void ReadCacheData( string cacheData )
    {
      ColumnCollection.ReadCacheData( cacheData );
    }

    ///
    /// <summary>
    /// Creates a new cache string for the insert row mode.
    /// </summary>
    /// <param name="range">insert row cell</param>
    ///
    internal override void WriteInsertRowCacheData( ExcelRange range )
    {
      RowCache rowCache = new RowCache();
      range.Value2 = rowCache.GetCacheString();
    }

    ///
    /// <summary>
    /// Indicates that user can insert new rows in the table.
    /// </summary>
    ///
    internal bool InsertRowEnabled
    {
      get
      {
        return TableDef.RowActions.InsertRowEnabled;
      }
    }

    ///
    /// <summary>
    /// Indicates that new inserted rows are automatically converted to update mode.
    /// </summary>
    ///
    internal bool AutoConvertNewRowsEnabled
    {
      get
      {
        return TableDef.RowActions.AutoConvertNewRowsEnabled;
      }
    }

    ///
    /// <summary>
    /// Indicates whether inserting rows after an upload is enabled.
    /// </summary>
    ///
    internal bool InsertRowsAfterUploadEnabled
    {
      get
      {
        return TableDef.RowActions.InsertRowsAfterUploadEnabled;
      }
    }

    ///
    /// <summary>
    /// Indicates that user can update existing rows in the table.
    /// </summary>
    ///
    internal bool UpdateRowEnabled
    {
      get
      {
        return TableDef.RowActions.UpdateRowEnabled;
      }
    }

    ///
    /// <summary>
    /// Indicates that user can delete existing rows in the table.
    /// </summary>
    ///
    internal bool DeleteRowEnabled
    {
      get
      {
        return TableDef.RowActions.DeleteRowEnabled;
      }
    }

    ///
    /// <summary>
    /// Get the table mode.
    /// </summary>
    ///
    internal TableMode Mode { get; private set; }

    private void InitializeMode()
    {
      if ( InsertRowEnabled )
      {
        Mode = UpdateRowEnabled ? TableMode.InsertUpdate : TableMode.InsertOnly;
      }
      else
      {
        Mode = UpdateRowEnabled ? TableMode.UpdateOnly : TableMode.ReadOnly;
      }
    }

    ///
    /// <summary>
    /// Set table errors for this RTTable.
    /// </summary>
    /// <param name="label">table label presented in UI</param><param name="details" />
    ///
    internal override void SetTableErrors( string label, List<SyncErrorMessage> details )
    {
      details = TableErrorDetailsCache.SeedWithNoDetailMsgIfNeeded( details );
      this.RowErrorsCache.TableErrors = details;
      this.RowErrorsCache.TableStatus = label;
      base.SetTableErrors( label, details );
    }

    ///
    /// <summary>
    /// Set table errors for this RTTable.
    /// </summary>
    /// <param name="label">table label presented in UI</param><param name="details" /><param name="appendErrors" />
    ///
    internal void SetTableErrors( string label, List<SyncErrorMessage> details, bool appendErrors )
    {
      if ( appendErrors )
      {
        List<SyncErrorMessage> existingErrors = this.RowErrorsCache.TableErrors;
        if ( existingErrors != null && details != null && details.Count > 0 )
        {
          details.AddRange( existingErrors );
        }

        string existingStatus = this.RowErrorsCache.TableStatus;
        if ( existingStatus != null )
        {
          label = existingStatus + "\n" + label;
        }
      }
      SetTableErrors( label, details );
    }

    ///
    /// <summary>
    /// Gets the action to be invoked at the start of a batch.
    /// Non-null if batching is enabled.
    /// </summary>
    /// <value/>
    ///
    internal RTADFmAction StartBatchAction { get; private set; }

    ///
    /// <summary>
    /// Gets the action to be invoked at the end of a batch.
    /// Non-null if batching is enabled.
    /// </summary>
    /// <value/>
    ///
    internal RTADFmAction CommitBatchAction { get; private set; }

    ///
    /// <summary>
    /// Gets the action to be invoked when errors occur during processing.
    /// </summary>
    /// <value/>
    ///
    internal RTADFmAction FailureAction { get; private set; }

    ///
    /// <summary>
    /// Gets the action to be invoked to insert a row above the current row.
    /// </summary>
    /// <value/>
    ///
    internal RTADFmAction RowInsertBeforeAction { get; private set; }

    ///
    /// <summary>
    /// Gets the action to be invoked to insert a row below the current row.
    /// </summary>
    /// <value/>
    ///
    internal RTADFmAction RowInsertAfterAction { get; private set; }

    ///
    /// <summary>
    /// Gets the action to be invoked to insert a temporary row; this
    /// is typically used only to get support for inserting a row on a
    /// data source.
    /// </summary>
    /// <value/>
    ///
    internal RTADFmAction RowInsertTempAction { get; private set; }

    ///
    /// <summary>
    /// Gets the action to be invoked to save changes to a row.
    /// </summary>
    /// <value/>
    ///
    internal RTADFmAction RowUpdateAction { get; private set; }

    ///
    /// <summary>
    /// Gets the action to be invoked to delete a row.
    /// </summary>
    /// <value/>
    ///
    internal RTADFmAction RowDeleteAction { get; private set; }

    ///
    /// <summary>
    /// Gets the maximum allowed size for a batch.
    /// If batching is not enabled this will be -1 indicating an
    /// infinite size.
    /// </summary>
    /// <value/>
    ///
    internal int BatchSize { get; private set; }

    ///
    /// <summary>
    /// Gets the status column.
    /// </summary>
    /// <value/>
    ///
    internal RTColumn StatusColumn { get; private set; }

    ///
    /// <summary>
    /// Gets the error column.
    /// </summary>
    /// <value/>
    ///
    internal RTColumn ErrorColumn { get; private set; }

    ///
    /// <summary>
    /// Sets the change indicator for the current row based on the value of the status column.
    /// If the status column is cleared any change indicator is removed.
    /// </summary>
    /// <param name="attrId"/><param name="rowCache">rowCache data</param><returns>True when row was given a change indicator.</returns>
    ///
    internal bool SetChangeIndicatorFromRowCache( string attrId, RowCache rowCache )
    {
      if ( rowCache.IsInvalidCacheString )
      {
        return false;
      }

      string changeIndicator = rowCache.RowChangeIndicator;
      if ( !string.IsNullOrEmpty( changeIndicator ) )
      {
        CtrlHierBinding bindTree = TreeBinding;
        if ( bindTree != null )
        {
          bindTree.SetChangeIndicator( attrId, changeIndicator );
          return true;
        }
      }
      return false;
    }

    ///
    /// <summary>
    /// Check if the functionality is enabled for the given row mode
    /// </summary>
    /// <param name="rowMode">row mode</param><returns>true if the mode is enabled</returns>
    ///
    internal bool RowModeEnabled( RowMode rowMode )
    {
      if ( rowMode == RowMode.InsertOnly )
      {
        return InsertRowEnabled;
      }
      if ( rowMode == RowMode.Unknown )
      {
        return false;
      }
      return UpdateRowEnabled;
    }

    ///
    /// <summary>
    /// Initializes a component after it has been rendered.
    /// </summary>
    ///
    public override void InitializeUI()
    {
      base.InitializeUI();
      if ( !InsertRowEnabled )
      {
        return;
      }

      if ( RuntimeWorksheet.ApplyRangeLocking && RowCount == 0 )
      {
        ApplyInsertRowLocking( TableStartDataRow );
      }
      // data validations and locking
      InitializeListCaches( RTTable.RowMode.InsertOnly );
    }

    ///
    /// <summary>
    /// The attribute data cache.
    /// </summary>
    ///
    internal TableAttributeDataCache AttributeDataCache { get; private set; }

    ///
    /// <summary>
    /// The RTTable row error cache.
    /// </summary>
    ///
    internal TableErrorDetailsCache RowErrorsCache { get; private set; }

    ///
    /// <summary>
    /// Clear the current table errors. Note that this
    /// does not clear row sync errors.
    /// </summary>
    /// <param name="clearSyncErrors">true if this call should clear sync errors</param>
    ///
    internal override void ClearErrors( bool clearSyncErrors )
    {
      if ( RowErrorsCache != null )
      {
        this.RowErrorsCache.TableErrors = null;
        this.RowErrorsCache.TableStatus = null;
      }
      base.ClearErrors( clearSyncErrors );
    }

    ///
    /// <summary>
    /// Updates the row specific status column and error message column
    /// with sync errors after applying the changes.
    /// </summary>
    /// <param name="contextLabel">Any known errors on table.</param><param name="errorsList">Current row errors.</param>
    ///
    internal void SetRowErrors( string contextLabel, List<SyncErrorMessage> errorsList )
    {
      int sheetRow = this.CurrentSheetRow;

      RowStatus rowStatus = new RowStatus( sheetRow, ReadRowCacheData() )
      {
        Message = contextLabel
      };
      if ( !rowStatus.RowCache.IsInvalidCacheString )
      {
        rowStatus.Details = errorsList;
        this.RowErrorsCache.SetCurrentRowSyncErrors( rowStatus );
        WriteRowCacheData( rowStatus.RowCache );
      }
      int statusColumnSheetIndex = StatusColumnSheetIndex;
      if ( statusColumnSheetIndex != 0 )
      {
        RuntimeWorksheet.Worksheet.GetCell( sheetRow, statusColumnSheetIndex ).Value2 = ( object )rowStatus.Message;
      }
      else
      {
        // If the status column is hidden, then we should know to designers that sync errors
        // are not going to be visible on sheet view. It is best we log the warning message.
        // For non user errors log the system errors for us to investigate.
        Logger.CommonLogger.LogWarning( RTErrors.WarningStatusColumnHidden.Message );
        if ( Logger.CommonLogger.IsVerbose )
        {
          string logMsg = "Row errors: " + contextLabel;
          logMsg += " Details: " + SyncErrorMessage.PackMessageList( errorsList );
          Logger.CommonLogger.LogVerbose( logMsg );
        }
      }
      SetErrorColumnContent( sheetRow, errorsList, true );
    }

    ///
    /// <summary>
    /// Sets the error column cell content (if the error column is enabled).
    /// </summary>
    /// <param name="sheetRow">current row</param><param name="errorsList">Current row errors</param><param name="clearCell">set to true to clear cell if list is empty</param>
    ///
    internal void SetErrorColumnContent( int sheetRow, List<SyncErrorMessage> errorsList, bool clearCell = false )
    {
      int errorColumnSheetIndex = ErrorColumnSheetIndex;
      if ( errorColumnSheetIndex == 0 )
      {
        return;
      }
      string cellSetValue;
      if ( ( errorsList != null ) && ( errorsList.Count > 0 ) )
      {
        cellSetValue = errorsList[0].Summary;
      }
      else
      {
        if ( !clearCell )
        {
          return;
        }
        cellSetValue = null;
      }
      RuntimeWorksheet.Worksheet.GetCell( sheetRow, errorColumnSheetIndex ).Value2 = ( object )cellSetValue;
    }

    ///
    /// <summary>
    /// Initialize all of the component data validations columns based on
    /// the supplied mode.
    /// </summary>
    /// <param name="cacheMode">The row mode used for list caches.</param>
    ///
    internal void InitializeListCaches( RowMode cacheMode )
    {
      if ( cacheMode == RowMode.Unknown )
      {
        Logger.CommonLogger.LogVerbose( "Ignoring Unknown row mode" );
        return;
      }
      if ( ListsAlreadyCached( cacheMode ) )
      {
        return;
      }
      if ( ( cacheMode == RowMode.InsertOnly ) && ( Mode == TableMode.InsertOnly ) )
      {
        cacheMode = RowMode.All;
      }
      else
      {
        if ( ( cacheMode == RowMode.UpdateOnly ) &&
             ( !InsertRowEnabled ) )
        {
          cacheMode = RowMode.All;
        }
      }
      bool initUpdate = Mode != TableMode.InsertOnly;
      bool initInsert = cacheMode != RowMode.InsertOnly;
      bool insertEnabled = InsertRowEnabled;
      bool allRowModes = cacheMode != RowMode.UpdateOnly;
      List<RTList> lists = new List<RTList>();
      // additional logic in case the caller didn't know both row modes are in use
      // or if the data validations are the same for both row modes we can skip
      // the extra list cache setup for the second row mode.
      bool needAllModes = false;
      foreach ( var col in ColumnCollection.Columns )
      {
        if ( col.Visibility == RTColumn.VisibilityType.Never )
        {
          continue;
        }

        RTList updateCbx = initUpdate ? col.UpdateSubcomponent as RTList : null;
        if ( initInsert && updateCbx != null )
        {
          lists.Add( updateCbx );
        }

        RTList insertCbx = insertEnabled ? col.InsertSubcomponent as RTList : null;
        if ( allRowModes && insertCbx != null )
        {
          if ( !initInsert || !insertCbx.Equals( updateCbx ) )
          {
            lists.Add( insertCbx );
          }
        }
        if ( ( cacheMode == RowMode.InsertOnly ) && ( updateCbx != null ) && ( !updateCbx.Equals( insertCbx ) ) )
        {
          needAllModes = true;
        }
        else
        {
          if ( ( cacheMode == RowMode.UpdateOnly ) && ( insertCbx != null ) && ( !insertCbx.Equals( updateCbx ) ) )
          {
            needAllModes = true;
          }
        }
      }
      if ( ( cacheMode != RowMode.All ) && ( !needAllModes ) )
      {
        cacheMode = RowMode.All;
      }
      ListCachesInitialized = cacheMode;
      if ( lists.Count > 0 )
      {
        RuntimeWorksheet.ListManager.InitializeLists( lists );
      }
    }

    ///
    /// <summary>
    /// Transfers data from the worksheet cells to the supplied row
    /// </summary>
    /// <param name="changesOnly">transfer just the changed or flagged data</param><returns>true if anything was transferred</returns>
    ///
    internal bool TransferSheetRowDataToModel( bool changesOnly )
    {
      bool foundChanges = false;
      foundChanges = ColumnCollection.TransferSheetDataToModel( changesOnly );
      if ( AttributeDataCache != null )
      {
        foundChanges |= AttributeDataCache.TransferCachedAttributeRowDataToModel( changesOnly );
      }
      // When insert mode is present, it does not contain change indicator values
      // even when it has been attempted to convert to edit mode. Give priority to 'Edit'
      // mode change indciator value.
      if ( foundChanges && ( ColumnCollection.RowMode != RowMode.InsertOnly ) )
      {
        string changeIndicatorAttrId = ChangeIndicatorAttributeId;
        if ( !string.IsNullOrEmpty( changeIndicatorAttrId ) )
        {
          SetChangeIndicatorFromRowCache( changeIndicatorAttrId, ReadRowCacheData() );
        }
      }
      return foundChanges;
    }

    ///
    /// <summary>
    /// Gets the model attribute id used for change indicators.
    /// </summary>
    /// <value>attribute id</value>
    ///
    internal string ChangeIndicatorAttributeId
    {
      get
      {
        if ( TreeChangeIndicatorExpr == null )
        {
          return null;
        }
        return TreeChangeIndicatorExpr.TableAttributeId;
      }
    }

    ///
    /// <summary>
    /// Gets the sheet column index of the status column. This
    /// will return 0 if the status column is not enabled.
    /// </summary>
    /// <value>sheet column index</value>
    ///
    internal int StatusColumnSheetIndex
    {
      get
      {
        if ( ( StatusColumn != null ) && StatusColumn.IsVisible )
        {
          return StatusColumn.SheetOriginColumn;
        }
        return 0;
      }
    }

    ///
    /// <summary>
    /// Gets the sheet column index of the error column. This
    /// will return 0 if the status column is not enabled.
    /// </summary>
    /// <value>sheet column index</value>
    ///
    internal int ErrorColumnSheetIndex
    {
      get
      {
        if ( ( ErrorColumn != null ) && ErrorColumn.IsVisible )
        {
          return ErrorColumn.SheetOriginColumn;
        }
        return 0;
      }
    }

    ///
    /// <summary>
    /// Check if auto refresh of row is enabled. This method will return false if update
    /// or insert row is not enabled irrespective of auto refresh being set.
    /// </summary>
    ///
    internal bool AutoRefreshRowEnabled
    {
      get
      {
        return AutoRefreshRowEnabledInRowActions &&
               RuntimeWorksheet.BindingContainer.BindingContext.IsFeatureSupported( ServerFeature.RefreshRow );
      }
    }

    ///
    /// <summary>
    /// Check if auto refresh of row is enabled in row actions. This method will return false
    /// if update or insert row is not enabled irrespective of auto refresh being set.
    /// </summary>
    ///
    internal bool AutoRefreshRowEnabledInRowActions
    {
      get
      {
        return TableDef.RowActions.AutoRefreshRowEnabled && ( UpdateRowEnabled || InsertRowEnabled );
      }
    }

    ///
    /// <summary>
    /// Gets the action to be invoked to refresh row. This method will return null
    /// if update or insert row is not enabled.
    /// </summary>
    ///
    internal RTADFmAction AutoRefreshRowAction { get; private set; }

    /// <summary>
    /// The backing table component structure definition.
    /// </summary>
    /// <value>The tc_def.</value>
    protected override BaseTableDef BaseTableDef
    {
      get
      {
        return ( ( TableDefCache ) this.TableComponentMetadata ).TableDef;
      }
    }

    /// <summary>
    /// The unique tree binding id for a component.
    /// </summary>
    /// <value>tree binding id</value>
    protected override TreeBindingID TreeID
    {
      get
      {
        return this.TableDef.TreeID;
      }
    }

    /// <summary>
    /// Gets or sets the row key helper.
    /// </summary>
    /// <value>The row key helper.</value>
    private RowKeyColumnHelper RowKeyHelper { get; set; }

    /// <summary>
    /// Gets or sets the RTTable unique attribute expression.
    /// </summary>
    /// <value>attribute expression</value>
    private RTStringExpression TreeUniqueAttributeExpr { get; set; }

    /// <summary>
    /// The current attribute that contains the changed indication indicator.
    /// </summary>
    /// <value/>
    private RTStringExpression TreeChangeIndicatorExpr { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the table should check for model row key existence.
    /// </summary>
    internal bool NeedCheckForRowKey { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the table has been previously logged
    /// the missing row state warning message.
    /// </summary>
    internal bool MissingRowStateLogged { get; set; }

    ///
    /// <summary>
    /// Determines the current row id.
    /// </summary>
    /// <value>current row's unique id</value>
    ///
    internal string CurrentRowId
    {
      get
      {
        if ( TreeBinding != null )
        {
          if ( TreeUniqueAttributeExpr == null )
          {
            return null;
          }
          string attributeId = TreeUniqueAttributeExpr.TableAttributeId;
          if ( string.IsNullOrEmpty( attributeId ) )
          {
            return null;
          }
          return TreeBinding.GetAttributeValue( attributeId );
        }
        return null;
      }
    }

    /// <summary>
    /// Determines the current row key.
    /// </summary>
    /// <value>current row's unique id</value>
    internal string CurrentRowKey
    {
      get
      {
        CtrlHierBinding treeBinding = TreeBinding;
        if ( treeBinding != null )
        {
          return treeBinding.CurrentRowKey;
        }
        return null;
      }
    }

    ///
    /// <summary>
    /// The current value of change indicator attribute.
    /// </summary>
    /// <value>change indicator attribute value</value>
    ///
    internal string CurrentRowChangeIndicator
    {
      get
      {
        CtrlHierBinding treeBinding = TreeBinding;
        if ( treeBinding == null )
        {
          return null;
        }
        string changeIndictorAttrId = ChangeIndicatorAttributeId;
        if ( string.IsNullOrEmpty( changeIndictorAttrId ) )
        {
          return null;
        }
        return treeBinding.GetAttributeValue( changeIndictorAttrId );
      }
    }

    private bool ListsAlreadyCached( RowMode cacheMode )
    {
      if ( ( ListCachesInitialized == RowMode.All ) || ( ListCachesInitialized == cacheMode ) )
      {
        return true;
      }
      if ( ( cacheMode == RowMode.InsertOnly ) && ( !InsertRowEnabled ) )
      {
        ListCachesInitialized = ListCachesInitialized == RowMode.UpdateOnly ? RowMode.All : RowMode.InsertOnly;
        return true;
      }
      if ( ( cacheMode == RowMode.UpdateOnly ) && ( Mode == TableMode.InsertOnly ) )
      {
        ListCachesInitialized = ListCachesInitialized == RowMode.InsertOnly ? RowMode.All : RowMode.UpdateOnly;
        return true;
      }
      return false;
    }

    private static void BindObject( IBindable bindObj )
    {
      if ( bindObj == null )
      {
        return;
      }

      bindObj.Bind();
    }

    ///
    /// <summary>
    /// Check if a model key value, if needed
    /// </summary>
    ///
    internal void EnsureRowIdForCurrentModelRow()
    {
      if ( !this.NeedCheckForRowKey )
      {
        return;
      }

      RowCache rowCache = GetRowCacheForCurrentModelRow();
      if ( rowCache.RowMode == RowMode.InsertOnly )
      {
        // Can not check model if row has not been uploaded to the model
        return;
      }

      if ( !string.IsNullOrEmpty( rowCache.RowKey ) || !string.IsNullOrEmpty( rowCache.RowId ) )
      {
        this.NeedCheckForRowKey = false;
        return;
      }
      throw new RTErrors.ComponentsMissingRequiredPropertyException( "UniqueAttribute", this.Id );
    }

    ///
    /// <summary>
    /// Get row cache data from the current model row.
    /// This should only be used when preparing rows for a download.
    /// </summary>
    ///
    internal RowCache GetRowCacheForCurrentModelRow()
    {
      RowCache rowCache = new RowCache
      {
        RowMode = GetModeByRowState(),
        RowId = CurrentRowId, RowKey = CurrentRowKey, RowChangeIndicator = CurrentRowChangeIndicator, ErrorRowRef = null
      };
      return rowCache;
    }

    private RowMode GetModeByRowState()
    {
      CtrlHierBinding treeBinding = TreeBinding;
      var currentRowState = CtrlHierBinding.RowState.Undefined;
      if ( treeBinding != null )
      {
        currentRowState = treeBinding.CurrentRowState;
      }
      if ( ( currentRowState == CtrlHierBinding.RowState.Undefined ) && ( !MissingRowStateLogged ) )
      {
        Logger.CommonLogger.LogVerbose( "Cannot get the row state information for the download on table: {0}", this.Id );
        MissingRowStateLogged = true;
      }
      // For all UI mismatch cases, we will default to edit mode
      return currentRowState == CtrlHierBinding.RowState.Insert ? RowMode.InsertOnly : RowMode.UpdateOnly;
    }

    internal override RowMode GetRowModeForSheetRow( int sheetRowIndex )
    {
      return ReadRowCacheData( sheetRowIndex ).RowMode;
    }

    private void LookupReservedColumns()
    {
      foreach ( var rtColumn in this.ColumnCollection.Columns )
      {
        if ( "_ADF_ChangedColumn".Equals( rtColumn.Id ) && ( ChangedColumn == null ) )
        {
          ChangedColumn = rtColumn;
        }
        else if ( "_ADF_StatusColumn".Equals( rtColumn.Id ) && ( StatusColumn == null ) )
        {
          StatusColumn = rtColumn;
        }
        else if ( "_ADF_FlagColumn".Equals( rtColumn.Id ) && ( FlaggedColumn == null ) )
        {
          FlaggedColumn = rtColumn;
        }
        else if ( "_ADF_RowKeyColumn".Equals( rtColumn.Id ) && ( RowKeyHelper.RowKeyColumn == null ) )
        {
          RowKeyHelper.RowKeyColumn = rtColumn;
        }
        else if ( "_ADF_ErrorColumn".Equals( rtColumn.Id ) && ( ErrorColumn == null ) )
        {
          ErrorColumn = rtColumn;
          Logger.CommonLogger.LogInfo( "Error Message Column configured at: {0}", rtColumn.OriginAddress );
        }
      }
    }

    internal override int RowCacheSheetColumn
    {
      get
      {
        if ( RowKeyHelper.RowKeyColumn == null )
        {
          return 0;
        }

        return RowKeyHelper.RowKeyColumn.SheetOriginColumn;
      }
    }

    ///
    /// <summary>
    /// Apply range locking on a single row at a specific sheet position.
    /// </summary>
    /// <param name="sheetRow">sheet row index</param>
    ///
    protected override void ApplyInsertRowLocking( int sheetRow )
    {
      if ( !this.RuntimeWorksheet.ApplyRangeLocking )
      {
        return;
      }
      if ( !InsertRowEnabled )
      {
        return;
      }
      var tableRange = new TableOptimizationsHelper( this, 0 );
      ColumnCollection.RowMode = RowMode.InsertOnly;
      foreach ( var col in ColumnCollection.Columns )
      {
        var columnOptimization = new ColumnOptimization( col ) {UseOfflineExpressionEvaluation = true};
        try
        {
          tableRange.AppendLockedCell( columnOptimization.Locked, sheetRow, columnOptimization.SheetColumn );
        }
        finally
        {
          columnOptimization.UseOfflineExpressionEvaluation = false;
        }
      }
      tableRange.ApplyStylesAndLocked();
    }

    ///
    /// <summary>
    /// Update fresh values of sheet attributes.
    /// This method must be called after operations such as table resize,
    /// delete table columns and insert table columns.
    /// </summary>
    ///
    internal void UpdateTableSize()
    {
      this.RowKeyHelper.UpdateTableSize();
    }

    ///
    /// <summary>
    /// Check if the key column of RTTable has changed as a result of the worksheet change,
    /// either due to an update of the key column data or because a change in the data pane size.
    /// </summary>
    /// <param name="change">change object</param><param name="tableArea">runtime table area</param><param name="prevLastRowInSheet">previous last data row</param><param name="currLastRowInSheet">current last data row</param><returns>true if key column has changed</returns>
    ///
    internal bool HasKeyColumnChanged(
      ExcelRange change,
      ExcelRangeArea tableArea,
      int prevLastRowInSheet,
      int currLastRowInSheet )
    {
      return this.RowKeyHelper.HasKeyColumnChanged( change, tableArea, prevLastRowInSheet, currLastRowInSheet );
    }

    private static List<ColumnDefCache> FixReservedColumns(
      BaseTableDefCache baseTableDefCache,
      List<ColumnDefCache> columnDefCaches )
    {
      if ( columnDefCaches == null )
      {
        return null;
      }

      int count = columnDefCaches.Count;
      var list = new List<ColumnDefCache>( count );
      for ( int i = 0; i < count; ++i )
      {
        var columnDefCache = columnDefCaches[i];
        if ( TableColumn.IsColumnReserved( columnDefCache.ColumnDef.ID ) )
        {
          /**
           * We own the column def objects therefore we are free to change the column properties as needed.
           * This allows us to make the following customizations to reserved columns:
           * - don't show reserved columns in the expression builder component tree
           * - allow users to style the column headers of reserved columns
           * - don't allow the user to always hide status and row key columns
           <p/>
           * NOTE: Although we don't create the "normal" column def objects from metadata files, we still
           *       use the common backing structure to define the runtime column collection.
           *       This yields some complexity where we must "fix up" components that are
           *       created by using the same code path as "normal" columns.
           */
          list.Add( CloneReservedColumnDefCache( baseTableDefCache, columnDefCache ) );
        }
        else
        {
          list.Add( columnDefCache );
        }
      }

      return list;
    }

    private TableGroupHeaderHelper GroupHeaderHelper
    {
      get { return m_groupHeaderHelper; }
    }

    internal ExcelRange GetTableRangeIncludingExtraHeader()
    {
      return GroupHeaderHelper.GetTableRangeWithGroupHeaders();
    }

    internal override void RenderExtraTableHeader()
    {
      GroupHeaderHelper.RenderGroupHeaders();
    }

    internal override void ClearExtraTableHeader()
    {
      GroupHeaderHelper.ClearGroupHeaders();
    }

    private static ColumnDefCache CloneReservedColumnDefCache( BaseTableDefCache baseTableDefCache, ColumnDefCache colDefCache )
    {
      var originalColDef = colDefCache.ColumnDef as TableColumn;
      var newColDef = CreateReservedTableColumn( originalColDef.ID );
      newColDef.CellStyleName = originalColDef.CellStyleName;
      newColDef.HeaderLabel = originalColDef.HeaderLabel;
      newColDef.HeaderStyleName = originalColDef.HeaderStyleName;
      newColDef.Tooltip = originalColDef.Tooltip;
      newColDef.ResizeMode = originalColDef.ResizeMode;
      newColDef.Width = originalColDef.Width;
      newColDef.GroupHeader = originalColDef.GroupHeader;

      if ( !"_ADF_RowKeyColumn".Equals( originalColDef.ID ) )
      {
        newColDef.Visible = originalColDef.Visible;
      }

      if ( "_ADF_StatusColumn".Equals( originalColDef.ID ) )
      {
        string tableId = ( ( TableDefCache ) baseTableDefCache ).TableDef.ComponentID;
        newColDef.InitializeStatusColumn( tableId );
      }

      var clonedColDefCache = new ColumnDefCache( newColDef, colDefCache.Index, baseTableDefCache );
      return clonedColDefCache;
    }

    internal static TableColumn CreateReservedTableColumn( string id )
    {
      var colDef = new TableColumn( CompDefInit.CompDefUnknown )
      {
        DynamicColumn = false,
        ID = id,
        UpdateComponent = new OutputText( CompDefInit.CompDefDefaults )
      };

      return colDef;
    }

    /// <summary>
    /// Hooks the event(s) to receive notifications.
    /// </summary>
    public override void HookEvents()
    {
      base.HookEvents();
      HookDoubleClickEvent();
    }

    /// <summary>
    /// Un-hooks the event(s) to receive notifications.
    /// </summary>
    public override void UnhookEvents()
    {
      base.UnhookEvents();
      UnhookDoubleClickEvent();
    }

    private void HookDoubleClickEvent()
    {
      if ( IsDoubleClickHooked ) return;
      if ( ( ChangedColumn != null && !ChangedColumn.Visibility.Equals( RTColumn.VisibilityType.Never ) ) ||
           ( FlaggedColumn != null && !FlaggedColumn.Visibility.Equals( RTColumn.VisibilityType.Never ) ) )
      {
        RuntimeWorksheet.Worksheet.BeforeDoubleClick += HandleBeforeDoubleClick;
        IsDoubleClickHooked = true;
      }
    }

    private void UnhookDoubleClickEvent()
    {
      if ( !IsDoubleClickHooked ) return;
      RuntimeWorksheet.Worksheet.BeforeDoubleClick -= HandleBeforeDoubleClick;
      IsDoubleClickHooked = false;
    }

    private bool IsDoubleClickHooked { get; set; }

    private void InitializeRowActions()
    {
      DataEntryRowActionsGroup rowActions = TableDef.RowActions;
      if ( rowActions.UpdateRowEnabled )
      {
        this.RowUpdateAction = RuntimeWorksheet.CreateADFmAction( rowActions.UpdateRowActionID );
      }
      if ( rowActions.InsertRowEnabled )
      {
        this.RowInsertBeforeAction = RuntimeWorksheet.CreateADFmAction( rowActions.InsertBeforeRowActionID );
        this.RowInsertAfterAction = RuntimeWorksheet.CreateADFmAction( rowActions.InsertAfterRowActionID );
        this.RowInsertTempAction = RuntimeWorksheet.CreateADFmAction( rowActions.InsertTempRowActionID );
        if ( this.RowInsertTempAction == null )
        {
          this.RowInsertTempAction = this.RowInsertBeforeAction;
        }
      }
      if ( rowActions.DeleteRowEnabled )
      {
        this.RowDeleteAction = this.RuntimeWorksheet.CreateADFmAction( rowActions.DeleteRowActionID );
      }
      if ( AutoRefreshRowEnabledInRowActions )
      {
        this.AutoRefreshRowAction = this.RuntimeWorksheet.CreateADFmAction( rowActions.AutoRefreshRowActionID );
      }

      this.FailureAction = RuntimeWorksheet.CreateADFmAction( rowActions.FailureActionID );
    }

    private void InitializeBatchOptions()
    {
      DataEntryBatchOptionsGroup batchOptions = TableDef.BatchOptions;

      this.StartBatchAction = RuntimeWorksheet.CreateADFmAction( batchOptions.StartBatchActionID );
      this.CommitBatchAction = RuntimeWorksheet.CreateADFmAction( batchOptions.CommitBatchActionID );
      this.BatchSize = batchOptions.LimitBatchSize && ( batchOptions.BatchSize >= 1 )
        ? batchOptions.BatchSize
        : -1;
    }

    private void InitializeRowData()
    {
      TreeRowDataGroup rowData = TableDef.RowData;
      TreeNodeAttributeExpression changeIndicator = rowData.ChangeIndicatorAttribute;
      if ( changeIndicator != null && !string.IsNullOrEmpty( changeIndicator.Value ) )
      {
        TreeChangeIndicatorExpr = new RTStringExpression( RuntimeWorksheet, this, changeIndicator );
      }

      CachedTreeAttribute[] attribute = rowData.CachedAttributes;
      if ( attribute != null )
      {
        AttributeDataCache = new TableAttributeDataCache( this, attribute );
      }
    }

    internal void ResetListCaches()
    {
      ListCachesInitialized = RowMode.Unknown;
    }
  }
}
