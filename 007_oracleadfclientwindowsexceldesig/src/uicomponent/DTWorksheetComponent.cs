/*
 * Gives worksheet components their shared design-time behaviour: creating a definition, placing
 * it, moving it, editing it in place, and deleting it, with the definition stored through a
 * metadata row that each subclass creates and reads. Insert builds a definition from the binding
 * and the drop range and lets the author edit it. It then rejects any overlap with existing
 * footprints, snaps the position to the top-left of a merged area, creates the row, saves and
 * draws. Edit and DirectEdit reload the definition from the row, save any change and redraw.
 * SilentDelete tears down in a fixed order and deletes the row last. Most members read
 * MetadataRow, so it must be set by Insert or SetMetadataRow before they run.
 */
using System;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.logging;



namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// Insertable abstract base class for DesignTime Worksheet UI Components
    /// </summary>
    internal abstract class DTWorksheetComponent : DTComponent
    {
        #region Protected Properties
        /// <summary>
        /// Holds the stored definition and origin of this component. It is set only through
        /// SetMetadataRow and stays null until Insert or SetMetadataRow runs.
        /// </summary>
        protected MetadataSheetRow MetadataRow { get;private set; }

        /// <summary>
        /// Backing field for Worksheet. It is assigned directly by Insert, or filled lazily from
        /// the metadata row on first read.
        /// </summary>
        private ExcelWorksheet m_worksheet;
        /// <summary>
        /// Insert assigns this from the drop range because no metadata row exists yet. Otherwise
        /// the getter falls back to the row's origin worksheet.
        /// </summary>
        protected ExcelWorksheet Worksheet
        {
            get
            {
                if (m_worksheet == null)
                {
                    // The value is cached here, so later reads keep this worksheet until the
                    // property is assigned again.
                    m_worksheet = this.MetadataRow.OriginWorksheet;
                }
                return m_worksheet;
            }
            set { m_worksheet = value; }
        }


        #endregion  // Protected Properties



        #region Protected Methods
        /// <summary>
        /// Validate that no part of the Component overlaps existing Components.
        /// </summary>
        /// <returns>True if there's an overlap</returns>
        protected bool ComponentOverlaps(ExcelRange compRange)
        {
            // Only the component's own range is checked here. The footprint of the components
            // already on the sheet comes from the component manager.
            if (compRange == null)
                throw new ArgumentNullException("compRange");

            // The second argument is null here, while the button edit path passes its own
            // footprint addresses instead.
            ExcelRange footprintRange =
                Designer.ComponentManager.GetWorksheetFootprintRange(Worksheet, null);
            // With no footprint on the sheet nothing can overlap, so no error is shown.
            if (footprintRange == null)
            return false;

            if (compRange.Intersects(footprintRange))
            {
                // The error is reported here, so callers only return false and show no message of
                // their own.
                MsgUtils.ReportError(DTErrors.ComponentOverlapError.Text);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the definition's stored position no longer matches the cell the row
        /// actually points to, meaning the stored position is stale. originCellRef is always filled
        /// with the actual cell, whatever the result.
        /// </summary>
        protected static bool InitializeOriginPosition(ExcelRange origin,
            CellReference position, out CellReference originCellRef)
        {
          originCellRef = XmlComponentUtils.CreateCellReference(origin);
          return (!XmlComponentUtils.CompareCellReferences(position, originCellRef));
        }

         /// <summary>
        ///  Validate that the component new position doesn't overlap of exists
        /// existing one (with a different component id)
        /// </summary>
        /// <param name="oldPositionRange"> Range of the old position</param>
        /// <param name="newPosition"> New Position</param>
        /// <param name="compId"> Component Id</param>
        /// <returns></returns>
        protected bool ValidateNewPosition(ExcelRange oldPositionRange, CellReference newPosition,
            String compId, bool showError, out ExcelRange newPositionRange)
        {
            // if <position> is different than the current location
            if (!XmlComponentUtils.CompareCellReferences(
                                        newPosition,
                        XmlComponentUtils.CreateCellReference(oldPositionRange)))
            {

                // This branch runs only for a real move. An unchanged position falls through to
                // return false with the old range, so Edit leaves the placeholder in place.
                newPositionRange = XmlComponentUtils.CreateRangeFromCellReference(Worksheet, newPosition);
                if (newPositionRange != null)
                {
                    // Only the new origin cell is looked up, not the whole area the moved
                    // component would cover.
                    MetadataSheetRow oldMetadataSheetRow = Designer.ComponentManager.FindComponent(newPositionRange);

                    // A hit on this same component id counts as free, so a component may move onto
                    // a cell it already owns.
                    if((oldMetadataSheetRow==null) || (oldMetadataSheetRow.Id==compId))
                    {
                        return true;
                    }
                    else if (showError)
                    {
                        //The range of the component's new origin already
                        // contains a component.

                        String rangeStr = XmlComponentUtils.CreateStringFromCellReference(newPosition);
                        String msg = DTErrors.WarningPropertysheetUnableToMoveExists.
                                                       GetMessage(rangeStr);
                        MsgUtils.ReportWarning(msg);
                    }
                }
                else
                {
                    // A null range means the cell reference could not be turned into a range on
                    // this worksheet.
                    if (showError)
                    {
                        /* some other error in range definition*/
                        String rangeStr = XmlComponentUtils.CreateStringFromCellReference(newPosition);
                        String msg = DTErrors.WarningPropertysheetUnableToMoveParse.
                                                    GetMessage(rangeStr);
                        MsgUtils.ReportWarning(msg);
                    }
                }
            }

            /* If the destination is the same, or if some error occured*/
            newPositionRange = oldPositionRange;
            // On every false result the out range is the old range, so callers can always pass it
            // on to UpdateOrigin.
            return false;
        }

        /// <summary>
        ///  Clear all excel cells in the column, till nRows.
        /// Used by Table Row, table Data cell and Itreator, as they share the same logic.
        /// </summary>
        /// <param name="cell"> The starting cell</param>
        /// <param name="nRows"> Number of cell to clear</param>
        /// <param name="clearFormats"> To which extent we want to clear the cell format.</param>
        protected void ClearCellPlaceholder(ExcelRange cell, int nRows, bool clearFormats)
        {
            // Walks straight down one column from the starting cell. An nRows of zero or less
            // clears nothing.
            for (int row = 0; row < nRows; row++)
            {
                cell.ClearContents();
                if (clearFormats)
                {
                    cell.ClearFormats();
                }
                // Moves one row down in the same column. Only the local parameter is reassigned,
                // so the caller's range is unchanged.
                cell = cell[1, 0];     // next cell down
            }
        }

        /// <summary>
        /// Updates a cell by filling in placeholder text & applying a style if required
        /// 
        /// </summary>
        /// <param name="bindingExpr">binding to display</param>
        /// <param name="cell">the excel cell to update</param>
        /// <param name="styleExpr">the style to apply (style name).</param>
        protected void UpdateCellPlaceHolder(ExpressionBase bindingExpr, ExcelRange cell, StyleExpression styleExpr)
        {
            // binding to display
            string placeholder = (bindingExpr != null && bindingExpr.Value != null) ? bindingExpr.Value : string.Empty;

            // A null expression, or one with a null value, is shown as an empty placeholder.
            UpdateCellPlaceholder(placeholder, cell, styleExpr);
        }

        /// <summary>
        /// Updates a cell by filling in placeholder text & applying a style if required
        /// 
        /// </summary>
        /// <param name="placeholder">placeholder text/expression to insert into spreadsheet cell </param>
        /// <param name="cell">the excel cell to update</param>
        /// <param name="styleExpr">the style to apply (style name).</param>
        protected void UpdateCellPlaceholder (String placeholder, ExcelRange cell, StyleExpression styleExpr)
        {
            // The text is written before the style, so the style is laid over the fresh value.
            UpdateCellPlaceholder(placeholder, cell);

            // Apply style if any.
            string styleId = ExpressionUtils.EvaluateStyle(styleExpr);
            if (!string.IsNullOrEmpty(styleId))
            {
                // Inside a merged block the style goes on the whole merged area, so the entire
                // block is formatted alike.
                ExcelRange placeholderSheetRange = cell.IsInMergedArea
                                                       ? cell.GetMergedArea()
                                                       : cell;
                placeholderSheetRange.ApplyStyle(styleId);
            }

        }



        /// <summary>
        /// Updates a cell by filling in placeholder text 
        /// </summary>
        /// <param name="placeholder">placeholder text/expression to insert into spreadsheet cell</param>
        /// <param name="cell">the excel cell to update</param>
        protected static void UpdateCellPlaceholder(String placeholder, ExcelRange cell)
        {
            // A null placeholder ends up as an empty cell value. The quote prefix is added only to
            // formula-like text.
            string newValue = placeholder;
            // We need to prepend a single quote if the value is a formula. 
            // Excel would otherwise interpret the value as a formula.
            if(IsFormula(placeholder))
            {
                // For example, "=#{bindings.x}" becomes "'=#{bindings.x}", which Excel stores as
                // literal text instead of evaluating it.
                newValue = '\'' + placeholder;
            }

            try
            {
                // Writing the value may throw for text Excel rejects. The catch below handles that
                // case.
                cell.Value2 = (newValue != null) ? newValue : String.Empty;
            }
            catch (Exception)
            {
                // assume the text was not valid
                Logger.CommonLogger.LogVerbose("Placeholder text not valid: " + newValue);
                string msgFormat = DTResources.DesignerPlaceholderError;
                // The cell instead shows the formatted error message with the rejected text. It is
                // quote-prefixed so that it too is stored as text.
                cell.Value2 = "'" + (StringHelper.SafeFormat(msgFormat, newValue));
            }
        }

        /// <summary>
        /// Check if the value is a formula. We need to know this so that we can prepend a single
        /// quote in UpdateCellPlaceholder().
        /// </summary>
        /// <param name="placeholder"></param>
        /// <returns></returns>
        private static bool IsFormula(String placeholder)
        {
            // True only when the text starts with '=' and contains a binding marker after the
            // first character. For example, "=#{bindings.a}" gives IndexOf 1, so it is true.
            // "=A1+1" gives false and is written as a live formula.
            if(!String.IsNullOrEmpty(placeholder) &&
               placeholder[0] == '=' &&
               ((placeholder.IndexOf("#{bindings.") > 0) ||
               (placeholder.IndexOf("#{row.bindings.")> 0)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Update the given <code>compDef</code> for a merged cell. 
        /// </summary>
        /// <param name="compDef"></param>
        /// <returns></returns>
        private ExcelRange UpdateCompDefPositionForMergedCell(CellComponent compDef)
        {
              // Moves the definition's position to the top-left cell of a merged area and returns
              // the range to use as the origin. For example, a position of B2 inside merged A1:C3
              // becomes A1 and A1 is returned. An unmerged cell, or one already at the top-left,
              // is returned unchanged.
              ExcelRange range = XmlComponentUtils.CreateRangeFromCellReference(Worksheet, compDef.Position);
              if (range != null && range.IsInMergedArea)
              {
                  ExcelRange mergedArea = range.GetMergedArea();
                  ExcelRange topLeftMergedArea = mergedArea.GetUpperLeftCorner();
                  // Absolute addresses are compared, so the same cell is recognised regardless of
                  // how the range objects were obtained.
                  if (!topLeftMergedArea.AbsoluteAddress.Equals(range.AbsoluteAddress))
                  {
                      compDef.Position = XmlComponentUtils.CreateCellReference(topLeftMergedArea);
                      return topLeftMergedArea;
                  }
              }
              
              return range;
        }
        #endregion

        #region Standard Overrides
            
        public override string ToString()
        {
          // Adds the metadata row to the base text, which helps when the component is logged.
          return String.Format("{0}, Metadata: {1}", base.ToString(), this.MetadataRow);
        }

        #endregion

        #region Protected Implementation
        /// <summary>
        /// The default footprint is the single cell at the definition's position. Subclasses that
        /// span more cells override this.
        /// </summary>
        protected virtual ExcelRange GetComponentRange(CellComponent newCompDef)
        {
            // by default, compute the component range at the cell of the component definition
            return XmlComponentUtils.CreateRangeFromCellReference(Worksheet, newCompDef.Position);
        }

        /// <summary>
        /// Insert calls CreateNewCompDef first, then CreateMetadataRow for the origin, then
        /// SaveCompDef into that row. GetCompDef reads the definition back from the row for Edit
        /// and DirectEdit.
        /// </summary>
        abstract protected CellComponent GetCompDef();
        abstract protected void SaveCompDef(CellComponent newCompDef);
        abstract protected MetadataSheetRow CreateMetadataRow(ExcelRange origin);
        abstract protected CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range);

        /// <summary>
        /// Hook called by SilentDelete after the placeholder is cleared and before the row is
        /// deleted. By default it does nothing.
        /// </summary>
        virtual protected void RemoveRanges()
        {
        }

       #endregion

        #region Internal Methods
        /// <summary>
        /// Inserts this Component relative to the specified Excel ExcelRange.
        /// </summary>
        internal override bool Insert(PageDefBinding binding, ExcelRange range)
        {
            // The metadata row does not exist yet, so the worksheet must come from the drop range
            // rather than the lazy getter.
            this.Worksheet = range.Worksheet;
            CellComponent newCompDef = CreateNewCompDef(binding, range);
            // Publishes the in-progress definition while the edit dialog is open. The finally
            // block resets it whether editing succeeds, is cancelled or throws.
            DTWorkbookContext.ComponentBeingInserted = newCompDef;
            try
            {
                // If the author cancels, nothing has been written to the sheet or the metadata.
                if (!this.EditNewCompDef(ref newCompDef))
                {
                    return false;
                }
            }
            finally
            {
                // we can now reset the component being inserted
                DTWorkbookContext.ComponentBeingInserted = null;
            }

            //validate that no part of the Component overlaps existing Components
            ExcelRange newRange = this.GetComponentRange(newCompDef);
            // The range is computed from the edited definition, so any position change made in the
            // dialog is what gets checked.
            if (ComponentOverlaps(newRange))
            {
                return false;
            }

            // for merge cells update component details.
            ExcelRange newUpperLeftCorner = UpdateCompDefPositionForMergedCell(newCompDef);

            // save this off and mark as dirty
            SetMetadataRow(this.CreateMetadataRow(newUpperLeftCorner));
            // The row must exist before this save, because SaveCompDef writes into the row and
            // Draw then reads from it.
            this.SaveCompDef(newCompDef);
            Draw();
            
            return true;
        }

        /// <summary>
        /// Edit this Component's design info.
        /// NOTE: This DT implementation only supports updating the design info in 
        /// the metadata.xml.  It does NOT support updating the Component's physical definition
        /// (changing the Binding) - it's not clear that the definition could be changed without
        /// the Component being delete and recreated.
        /// </summary>
        internal override void Edit()
        {
            // The cast requires the row to be a WorksheetComponentMetadata.
            CellComponent compDef = GetCompDef();
            WorksheetComponentMetadata md = (WorksheetComponentMetadata)this.MetadataRow;
            ExcelRange origin = md.SheetOriginCell;

            CellReference originCellRef;
            // Resyncs the stored position with the row's actual origin cell and saves it before
            // the dialog opens. The dialog then starts from where the component really is.
            if (InitializeOriginPosition(origin, compDef.Position, out originCellRef))
            {
                compDef.Position = XmlComponentUtils.CreateCellReference(originCellRef);
                SaveCompDef(compDef);
            }

            // On cancel only the resync save above has been kept.
            if (!EditCompDef(ref compDef))
            {
                return;
            }

            // for merge cells update component details.
            UpdateCompDefPositionForMergedCell(compDef);

            ExcelRange newPositionRange;
            // The check runs after merged-cell snapping, so the snapped position is the one
            // validated.
            if (ValidateNewPosition(origin, compDef.Position, MetadataRow.Id,
                                    true, out newPositionRange))
            {
                // The old placeholder is cleared only for a valid move. An unchanged or rejected
                // position keeps it.
                ClearPlaceholder();
            }
            else
            {
                // back to old settings
                compDef.Position = XmlComponentUtils.CreateCellReference(origin);
            }

            // The definition is saved in both branches, so other changes made in the dialog are
            // kept even when the move is rejected.
            this.SaveCompDef(compDef);

            // reset placeholder
            this.MetadataRow.UpdateOrigin(newPositionRange);
            // Receives either the validated new range or the old origin, since ValidateNewPosition
            // resets the out range on failure.
            Draw();
        }

        internal override void DirectEdit(ExcelRange cell)
        {
            // Direct edits come from text typed into the component's cell, so only a single cell
            // is accepted.
            if (!cell.IsSingleCell)
            {
                throw new AdfdiException("expected single cell");
            }

            CellComponent compDef = GetCompDef();
            object val = cell.Value2;
            // An empty cell gives null, which SetDirectEditValue compares against the current
            // expression value.
            string newValue = (val == null) ? null : val.ToString();
            if (SetDirectEditValue(newValue, compDef))
            {
                this.SaveCompDef(compDef);
            }
            // Draw runs whether or not anything was saved.
            Draw();
        }

        protected virtual bool SetDirectEditValue(string newValue, CellComponent compDef)
        {
            StringExpression editExpr = GetDirectEditValueExpression(compDef);
            // Only a changed value is written and reported, so unchanged text causes no save.
            if (!CommonUtils.AreNullOrEqual(newValue, editExpr.Value))
            {
                editExpr.Value = newValue;
                return true;
            }
            return false;
        }

        protected virtual StringExpression GetDirectEditValueExpression(CellComponent compDef)
        {
            // Returns null here. Any subclass that reaches SetDirectEditValue must override this,
            // because the result's Value is read without a null check.
            return null;
        }

        internal override void SilentDelete()
        {
            // References go first, then the placeholder and ranges, which still read MetadataRow.
            // The row itself is deleted last.
            Designer.ComponentManager.RemoveComponentReferences(this.MetadataRow);
            ClearPlaceholder();
            this.RemoveRanges();
            this.MetadataRow.Delete();
        }


        /// <summary>
        /// Delete this Component from the workspace.
        /// </summary>
        internal override void Delete()
        {
            // The confirmation message includes the display name and origin address. The default
            // button is the second one, No.
            ExcelRange origin = this.MetadataRow.Origin;
            String msg = DTResources.AuthoringPaneComponentsDeleteConfirm;
            msg = StringHelper.SafeFormat(msg, DisplayName, origin.Address);
            String title = DTResources.DeleteComponentTitle;

            DialogResult result = MsgUtils.Message(msg, title,
              MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);

            // Delete it if they confirmed it
            if (result != DialogResult.Yes)
            {
                Logger.CommonLogger.LogVerbose("delete component cancelled: {0}", this);
                // A cancelled delete still redraws, to restore the normal look of the component.
                Draw(); // reset the background highlight color
            }
            else
            {
                // Runs the same teardown used for non-interactive deletes, then confirms the
                // result to the author.
                SilentDelete();
                MsgUtils.ReportInfo(title, DTResources.AuthoringPaneComponentsDeleteDone, (Exception)null);
            }
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Set the Metadata Sheet Row for this component.
        /// Is internal to allow you to set this after creating
        /// this Component.
        /// </summary>
        internal void SetMetadataRow(MetadataSheetRow metadataSheetRow)
        {
            // Used by Insert and by callers that build a component around an existing row.
            this.MetadataRow = metadataSheetRow;
        }

        /// <summary>
        /// Initialize or reset the Sheet cell that is the send
        /// this Component's placeholder.  This cell houses the placeholder
        /// for this Excel Component: the text describing it's underlying
        /// definition.
        /// </summary>   
        internal virtual void ClearPlaceholder()
        {
            // Clears the contents and formats of the origin cell, or of its whole merged area.
            ExcelRange origin = this.MetadataRow.Origin;
            // use the whole merged area if it's in a merged area
            bool updateMergedCells = origin.IsInMergedArea;
            // The merged state is read before clearing, because clearing the area's formats can
            // undo the merge.
            ExcelRange cellRange = (updateMergedCells)
                                      ? origin.GetMergedArea()
                                      : origin;
            cellRange.ClearContents();
            cellRange.ClearFormats();

            // clear the placeholder cell & re-merge if necessary
            if (updateMergedCells)
            {
                // Restores the merge so the block keeps its shape after the placeholder is
                // cleared.
                cellRange.Merge();
            }
        }
        #endregion

    }
}
