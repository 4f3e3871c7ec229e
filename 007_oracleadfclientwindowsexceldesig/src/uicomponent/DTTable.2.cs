using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.om.api.api_utils;
using oracle.adf.client.windows.excel.util;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    internal sealed class DTTable : DTBaseTable
    {
        internal DTTable()
        {

        }

        protected override string DisplayName
        {
            get { return "ADF Table"; }
        }

        /// <summary>
        /// Gets the column definitions of a table definition.
        /// </summary>
        /// <param name="baseTableDef"></param>
        /// <returns>The columns, or null if the definition is not a table.</returns>
        protected override Column[] GetColumnDefs(BaseTableDef baseTableDef)
        {
            Table tableDef = baseTableDef as Table;
            Column[] columns = (tableDef != null) ? tableDef.Columns : null;
            return columns;
        }

        protected override StringExpression GetDirectEditColumnValueExpression(Column columnDef)
        {
            TableColumn tableColumnDef = (TableColumn)columnDef;

            if (tableColumnDef.UpdateComponent == null)
                tableColumnDef.UpdateComponent = new ModelDrivenColumnComponent(CompDefInit.CreateFromDesigner);

            Subcomponent compDef = tableColumnDef.UpdateComponent;

            if (compDef is ModelDrivenColumnComponent)
            {
                ModelDrivenColumnComponent modelDrivenColumnComp = (ModelDrivenColumnComponent)compDef;
                if (modelDrivenColumnComp.Value == null)
                    modelDrivenColumnComp.Value = new StringExpression();

                return modelDrivenColumnComp.Value;
            }

            if (compDef is TreeNodeList)
            {
                TreeNodeList treeNodeListColumnComp = (TreeNodeList)compDef;
                if (treeNodeListColumnComp.List == null)
                    treeNodeListColumnComp.List = new TreeNodeAttributeExpression();

                return treeNodeListColumnComp.List;
            }

            if (compDef is OutputText)
            {
                OutputText outputTextComp = (OutputText)compDef;
                if (outputTextComp.Value == null)
                    outputTextComp.Value = new StringExpression();

                return outputTextComp.Value;
            }

            if (compDef is InputText)
            {
                InputText inputTextComp = (InputText)compDef;
                if (inputTextComp.Value == null)
                    inputTextComp.Value = new StringExpression();

                return inputTextComp.Value;
            }

            if (compDef is InputDateDef)
            {
                InputDateDef inputDateDefComp = (InputDateDef)compDef;
                if (inputDateDefComp.Value == null)
                    inputDateDefComp.Value = new StringExpression();

                return inputDateDefComp.Value;
            }

            throw new UnexpectedObjectTypeException(compDef);
        }

        protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            Table comp = new Table(CompDefInit.CreateFromDesigner);
            ((CellComponent)comp).Position = new CellReference(range);

            comp.Columns = new TableColumn[3];

            AddReservedColumns(comp, comp.Columns);

            if (binding != null)
            {
                comp.TreeID = new TreeBindingID(binding.Id);

                // Initialize columns from the tree
                PageDefBindingTree treeBinding = (PageDefBindingTree)binding;
                List<Column> columns = InitializeColumnsFromTree(treeBinding, comp.Columns);
                comp.Columns = new TableColumn[columns.Count];
                columns.CopyTo(comp.Columns);
            }
            AddReservedKeyColumn(comp);
            return comp;
        }

        /// <summary>
        /// Adds the reserved "Changed", "Flag" and "Status" columns to a table def.
        /// </summary>
        /// <param name="tableDef"></param>
        /// <param name="cols"></param>
        private static void AddReservedColumns(Table tableDef, EditableColumn[] cols)
        {
            if (cols == null || cols.Length < 3)
            {
                Logger.CommonLogger.LogVerbose("Unexpected condition {0}", (cols == null) ? "null" : cols.Length.ToString());
                return;
            }

            // The "Changed" column will capture indications that a row of data was recently changed
            cols[0] = CreateSpecialColumn("_ADF_ChangedColumn", "Changed");
            cols[0].CellStyleName = new StyleExpression("Indicator Cell");

            // The "Flag" column captures indications that a row has been flagged by the ADFdi user
            cols[1] = CreateSpecialColumn("_ADF_FlagColumn", "Flagged");
            cols[1].CellStyleName = new StyleExpression("Indicator Cell");

            // The "Status" column reports the errors for the row.
            cols[2] = CreateSpecialColumn("_ADF_StatusColumn", "Status");
            cols[2].InitializeStatusColumn(tableDef.ComponentID);
            cols[2].CellStyleName = new StyleExpression("Status Cell");
        }

        /// <summary>
        /// Adds reserved "key" column to end of table.
        /// </summary>
        /// <param name="table"></param>
        private static void AddReservedKeyColumn(Table table)
        {
            EditableColumn keyColumn = CreateSpecialColumn("_ADF_RowKeyColumn", "Key");
            keyColumn.CellStyleName = new StyleExpression("Key Cell");
            keyColumn.ResizeMode = ResizeColumnMode.ALWAYS;
            DoubleExpression expression = new DoubleExpression();
            expression.Value = "11";
            keyColumn.Width = expression;

            TableColumn[] tCols = table.Columns;

            table.Columns = new TableColumn[tCols.Length + 1];
            tCols.CopyTo(table.Columns, 0);
            table.Columns[table.Columns.Length - 1] = (TableColumn)keyColumn;
        }

        /// <summary>
        /// Creates one of the reserved columns that may appear in a table component.
        /// These columns are not bound, the content of the column is computed by
        /// the ADFdi application.
        /// </summary>
        /// <param name="id">
        ///     One of the id strings that denote a reserved column.
        /// </param>
        /// <param name="resKey">
        ///     The resource key for the column header label.
        /// </param>
        /// <returns>An EditableColumn representing the named reserved column.</returns>
        private static EditableColumn CreateSpecialColumn(String id, String resKey)
        {
            TableColumn specialColumn = new TableColumn(CompDefInit.CreateFromDesigner);
            specialColumn.ID = id;
            specialColumn.HeaderLabel = new LabelExpression();
            specialColumn.HeaderLabel.SetReservedResourceExpression(resKey);
            specialColumn.UpdateComponent = new OutputText(CompDefInit.CreateFromRuntime);
            specialColumn.InsertComponent = null;
            specialColumn.InsertUsesUpdate = true;
            specialColumn.DynamicColumn = false;

            return specialColumn;
        }

        protected override void PostInsertUpdate(CellComponent cellCompDef, ExcelRange newOrigin)
        {
            // Insert new columns for the table and adjust the origin accordingly.
            Table tableDef = (Table)cellCompDef;
            int length = (tableDef.Columns != null) ? tableDef.Columns.Length : 0;
            DTBaseTable.InsertTableColumns(ref newOrigin, length);

            UpdateTableComponentColumns(newOrigin, tableDef.ComponentID, tableDef.Columns);

            InsertTable(newOrigin, tableDef);
        }

        private void InsertTable(ExcelRange origin, Table tableDef)
        {
            TableDefCache compDefCache = (TableDefCache)Designer.CompDefCacheManager.AddNewComponentToStorage(tableDef, origin);

            UpdateTableOrigins(origin, compDefCache, tableDef.Columns, new List<int>());

            AddDefaultCommands(tableDef);
        }

        #region binding aware

        /// <summary>
        /// Create a table column definition from a tree attribute.
        /// </summary>
        /// <param name="treeId">
        ///     An id as it appears in the pagedef such as "DepartmentView1"
        ///     used to construct expressions that access the view object attributes.
        /// </param>
        /// <param name="colName">The name that clients will use to set range values for this column.</param>
        /// <returns>A new table column definition.</returns>
        override protected Column CreateTreeColumn(String treeId, String colName)
        {
            TableColumn tableColumn = new TableColumn(CompDefInit.CreateFromDesigner);
            tableColumn.HeaderLabel = new LabelExpression(ExpressionUtils.ConstructBindingHintsLabelExpression(treeId, colName));
            tableColumn.ID = colName;
            SetColumnTooltip(tableColumn, treeId);

            ModelDrivenColumnComponent modelDrivenComp = new ModelDrivenColumnComponent(CompDefInit.CreateFromDesigner);
            modelDrivenComp.Value = new StringExpression(ExpressionUtils.ConstructRowBindingExpression(colName));
            modelDrivenComp.ReadOnly = new BooleanExpression();
            modelDrivenComp.ReadOnly.Value = ExpressionUtils.ConstructBindingHintExpression(treeId, colName, "readOnly");

            tableColumn.UpdateComponent = modelDrivenComp;
            tableColumn.InsertComponent = null;
            tableColumn.InsertUsesUpdate = true;
            tableColumn.DynamicColumn = false;

            return tableColumn;
        }

        #endregion

        internal override void Draw()
        {
            TableDefCache compDefACache = (TableDefCache)base.CompDefCache;
            Table compDef = compDefACache.TableDef;
            if( compDef != null )
            {
                this.ReinitializeTablePlaceholders(compDefACache.Columns, compDef.Columns);
            }
        }

        #region Commands

        private void AddDefaultCommands(Table tableDef)
        {
            // Allow the user to indicate whether ADF RIA should add default commands to the Excel ribbon
            string title = StringHelper.SafeFormat(
                DTResources.PropertysheetInsertcomponentTitle,
                DisplayName);
            if (MsgUtils.Message(DTResources.CreateDefaultCommandsPrompt,
                    title,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) ==
                DialogResult.Yes)
            {
                // Create a pair of unconditional ribbon commands
                List<WorksheetMenuItem> worksheetMenuItems = new List<WorksheetMenuItem>();

                worksheetMenuItems.Add(DTRibbonCommand.
                    CreateNewComponentAction(tableDef.ComponentID,
                                             "Download",
                                             WorksheetRibbonCommandImage.DOWNLOAD));
                worksheetMenuItems.Add(DTRibbonCommand.
                    CreateNewComponentAction(tableDef.ComponentID,
                                             "Upload",
                                             WorksheetRibbonCommandImage.UPLOAD));

                this.Designer.WorksheetManager.CurrentWorksheet.DefCache.AppendRibbonCommands(worksheetMenuItems);
            }
        }

        #endregion Commands

        #region column group headers

        /// <summary>
        ///  Render the extra row of table headers.
        /// </summary>
        /// <param name="tableOrigin">
        ///  The origin an existing table.
        /// </param>
        /// <param name="columns">
        ///  The definitions of the columns of the table.
        /// </param>
        /// <param name="columnOffsets">
        ///  The offsets of the columns from the left bounds of the table.
        /// </param>
        override protected void RenderExtraTableHeader(ExcelRange tableOrigin, Column[] columns,
                                                       List<int> columnOffsets)
        {
            int headerSheetRow = tableOrigin.SheetRow;
            if( headerSheetRow <= 1)
                return;

            int extraHeaderRow = headerSheetRow - 1;

            DTColumnGroupInfo columnGroupInfo = new DTColumnGroupInfo(columns);

            System.Collections.ObjectModel.ReadOnlyCollection<ColumnGroup>
                columnGroups = columnGroupInfo.ColumnGroups;
            System.Collections.ObjectModel.ReadOnlyCollection<int>
                independentColumns = columnGroupInfo.IndependentColumns;

            // If no group relationships are declared, early out and work normally.
            if (columnGroups.Count == 0)
                return;

            // set header values.
            ExcelApplication.Instance.InvokeWithNoScreenUpdating(delegate()
            {
                int tableTopLeftSheetColumn = tableOrigin.SheetColumn;

                // render the "standalone" headers, those columns not grouped with anything else:
                foreach (int colWithoutGroup in independentColumns)
                {
                    int headerColumn = tableTopLeftSheetColumn + columnOffsets[colWithoutGroup];
                    ExcelRange headerRange = Worksheet.GetRange(headerSheetRow, headerColumn, headerSheetRow, headerColumn);
                    ExcelRange extraHeaderRange = Worksheet.GetRange(extraHeaderRow, headerColumn, extraHeaderRow, headerColumn);
                    string dstStyle = headerRange.StyleName;
                    extraHeaderRange.ApplyStyle(dstStyle);
                    extraHeaderRange.RemoveBorder(ExcelRange.BordersIndex.InsideHorizontal);
                }

                // render the "group" spans, the headers of the groups of columns that go together:
                foreach (ColumnGroup group in columnGroups)
                {
                    int headerColumnStart = tableTopLeftSheetColumn + columnOffsets[group.StartColumn];
                    int tmpheaderColumnStop = tableTopLeftSheetColumn + columnOffsets[group.EndColumn];
                    int headerColumnStop = tmpheaderColumnStop < headerColumnStart ? headerColumnStart : tmpheaderColumnStop;
                    ExcelRange mergeRange = Worksheet.GetRange(extraHeaderRow, headerColumnStart, extraHeaderRow, headerColumnStop);

                    mergeRange[0, 0].Value2 = group.GroupHeaderLabel;
                    string mergeStyle = group.GroupHeaderStyleName;
                    mergeRange.ApplyStyleWithCenterAcrossSelection(mergeStyle);
                }
            });
        }

        override protected bool IsExtraHeaderDefined(BaseTableDef table)
        {
            Table tableDef = (Table)table;

            // do not attempt to draw column groups (defaulting to 1 column per group) if the table is too high:
            if (tableDef.Position.GetRange(Worksheet).SheetRow <= 1)
                return false;

            return tableDef.IsColumnGroupDefinedInMetadata(false);
        }

        /// <summary>
        /// Clear grouped table headers. Specifically, this method clears only if there is one
        /// or more child component columns assigned to a group.
        /// </summary>
        override protected void ClearExtraTableHeader(Boolean forceClear)
        {
            TableDefCache compDefCache = (TableDefCache)this.CompDefCache;

            if (forceClear == false)
            {
                // If groups are not assigned to any column of metadata then do not attempt to clear anything.
                Table tableDef = (Table)GetCompDef();
                if (IsExtraHeaderDefined(tableDef) == false)
                    return;
            }

            ExcelRange tableRange = compDefCache.Origin;
            int tableTopRow = tableRange.SheetRow;
            if (tableTopRow <= 1)
            {
                // No room for extra group header row
                return;
            }
            int groupHeaderRow = tableTopRow - 1;
            int groupHeaderColumnLeft = tableRange.SheetColumn;
            int groupHeaderColumnRight = compDefCache.SheetExtentCell.SheetColumn;
            ExcelRange groupHeaderRange = Worksheet.GetRange(groupHeaderRow, groupHeaderColumnLeft,
                                                             groupHeaderRow, groupHeaderColumnRight);
            groupHeaderRange.ClearContents();
            groupHeaderRange.ClearFormats();
        }

        protected override ExcelRange GetComponentRange(CellComponent compDef)
        {
            EditableTable tableDef = (EditableTable)compDef;
            ExcelRange rngOrigin = tableDef.Position.GetRange(Worksheet);
            if (rngOrigin == null)
                return null;

            if (!IsExtraHeaderDefined(tableDef))
                return base.GetComponentRange(compDef);

            // Compute the range of the table when there is an extra column header row.

            // Columns defined for the table
            Column[] columnDefs = GetColumnDefs(tableDef);

            TableDefCache compDefCache = (this.CompDefCache == null ) ? null : (TableDefCache)this.CompDefCache;
            if( compDefCache == null )
            {
                int topRow = rngOrigin.SheetRow - 1;
                int bottomRow = rngOrigin.SheetRow + 1;
                int leftColumn = rngOrigin.SheetColumn;
                int rightColumn = leftColumn + (columnDefs.Length - 1);
                return Worksheet.GetRange(topRow, leftColumn, bottomRow, rightColumn);
            }
            else
            {
                // Create a full set of table column offsets:
                List<int> tableColumnOffsets = GetTableColumnOffsets(compDefCache.Origin, compDefCache.Columns );

                // Create a set of range addresses for the grouped header columns
                List<string> addresses = new List<string>();
                int tableLeftColumn = rngOrigin.SheetColumn;
                int tableTopRow = rngOrigin.SheetRow;
                int topRow = tableTopRow - 1;
                int bottomRow = tableTopRow + 1;
                foreach (int columnOffset in tableColumnOffsets)
                {
                    int sheetColumn = tableLeftColumn + columnOffset;
                    ExcelRangeStringUtils.AppendRangeString(addresses, topRow, bottomRow, sheetColumn,
                        sheetColumn);
                }

                // Combine all the address strings to form one large range of discontinuous address blocks.
                return Worksheet.GetRange(addresses);
            }
        }

        #endregion column group headers

        #region Design-time extensions

        protected override LabelExpression GetColumnGroupLabelExpression(Column baseColumnDef)
        {
            TableColumn tableColumnDef = (TableColumn)baseColumnDef;
            if (tableColumnDef.GroupHeader.Label == null)
                tableColumnDef.GroupHeader.Label = new LabelExpression();

            return tableColumnDef.GroupHeader.Label;
        }
        #endregion
    }
}
