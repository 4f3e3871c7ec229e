/*
 * Manages designer components that sit in one worksheet cell, each backed by a cached cell
 * component definition that it inserts, edits, direct-edits and deletes. Insert builds a
 * definition through the subclass's CreateNewCompDef and lets the user edit it. It then rejects
 * positions that cannot be resolved on the sheet or that overlap existing component footprints,
 * moves the position to the upper-left cell of a merged area, stores the definition and calls
 * Draw. Edit and DirectEdit load the cached definition, change it, serialize it back through the
 * cache and redraw. Static helpers write placeholder text and styles into cells, quoting
 * formula-like text so Excel shows it as text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.compdef.parser;
using oracle.adf.client.windows.excel.common.compdef.save;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.logging;
using oracle.adf.client.windows.excel.designtime.logging.logger;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.ui;
using oracle.adf.client.windows.excel.designtime.util;
using oracle.adf.client.windows.excel.designtime.utils;
using oracle.adf.client.windows.excel.designtime.vtable;
using oracle.adf.client.windows.excel.designtime.vtable.datasource;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    internal abstract class DTCellComponent : DTComponent
    {
        #region DTCellComponent Members

        /// <summary>
        /// Set explicitly by Insert before any cache exists; otherwise filled lazily from the
        /// cache's origin cell.
        /// </summary>
        ExcelWorksheet m_worksheet;

        protected DTCellComponent()
        {
        }

        /// <summary>
        /// Null until SetCompDefCache runs, either from outside or at the end of a successful
        /// Insert.
        /// </summary>
        protected CellComponentDefCache CompDefCache { get; private set; }

        protected ExcelWorksheet Worksheet
        {
            get
            {
                // The first read without an explicit worksheet takes the worksheet of the cache's
                // origin cell, so CompDefCache must already be set at that point.
                if (m_worksheet == null)
                {
                    m_worksheet = CompDefCache.Origin.Worksheet;
                }

                return m_worksheet;
            }
            set { m_worksheet = value; }
        }


        /// <summary>
        /// Inserts the component with the given label at the specified range.
        /// Must be implemented by the derived class
        /// </summary>
        /// <param name="range"></param>
        internal override bool Insert(PageDefBinding binding, ExcelRange range)
        {
            bool result = false;
            // Set before the definition is created and its range resolved, because no cache exists
            // yet for the lazy getter to fall back on.
            Worksheet = range.Worksheet;
            CellComponent newCompDef = CreateNewCompDef(binding, range);

            // The definition is published to the worksheet manager only while the edit dialog
            // runs, and the finally block clears it even when editing returns early or throws.
            Designer.WorksheetManager.ComponentBeingInserted = newCompDef;
            
            try
            {
                // EditNewCompDef takes the definition by ref and may replace it; when it returns
                // false, nothing is stored and Insert returns false.
                if (!EditNewCompDef(ref newCompDef))
                {
                    return result;
                }
            }
            finally 
            {
                Designer.WorksheetManager.ComponentBeingInserted = null;
            }

            // A null range means the edited position does not resolve on this worksheet, so a
            // warning is shown and nothing is inserted.
            ExcelRange newRange = GetComponentRange(newCompDef);

            if (newRange != null)
            {
                // ComponentOverlaps reports the error itself, so this path just abandons the
                // insert.
                if (ComponentOverlaps(newRange))
                {
                    return result;
                }
            }
            else
            {
                ShowUnableToMoveWarning(newCompDef.Position);
                return result;
            }

            // The position is snapped before storage so the stored definition and its cache refer
            // to the merged area's upper-left cell.
            ExcelRange targetRange = UpdateCompDefPositionForMergedCell(newCompDef);

            // From here on CompDefCache is valid, which the following Draw relies on.
            SetCompDefCache(Designer.CompDefCacheManager.AddNewComponentToStorage(newCompDef, targetRange));

            Draw();

            return true;
        }

        /// <summary>
        /// Subclasses build a definition positioned at range; binding may be null, and the shown
        /// subclasses only bind when it is not.
        /// </summary>
        protected abstract CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range);

        /// <summary>
        /// Builds a tooltip hint expression from the binding id, so binding must not be null here.
        /// </summary>
        protected virtual void SetTooltip(StyledCellComponent comp, PageDefBinding binding)
        {
            comp.Tooltip = new LabelExpression();
            comp.Tooltip.Value =
                ExpressionUtils.ConstructAttributeBindingHintExpression(binding.Id,
                                                                        "tooltip");
        }

        /// <summary>
        /// Yields null if the loaded definition is not a CellComponent, because of the as cast.
        /// </summary>
        protected CellComponent GetCompDef()
        {
            return CompDefCache.GetLoadedCompDef() as CellComponent;
        }

        protected void SaveCompDef(CellComponent newCompDef)
        {
            CompDefCache.SerializeCompDef(newCompDef);
        }

        /// <summary>
        /// By default the footprint is only the position cell on Worksheet; it returns null when
        /// the position cannot be resolved there.
        /// </summary>
        protected virtual ExcelRange GetComponentRange(CellComponent newCompDef)
        {
            return newCompDef.Position.GetRange(Worksheet);
        }

        /// <summary>
        /// Builds a reference to the given origin cell; returns true if it differs from the given position.
        /// </summary>
        protected static bool InitializeOriginPosition(ExcelRange origin, CellReference position, out CellReference originCellRef)
        {
            // For example, an origin of B2 with a stored position of B3 returns true and gives B2
            // through the out parameter.
            originCellRef = new CellReference(origin);
            return !originCellRef.Equals(position);
        }

        /// <summary>
        /// Edits the component located at its pos
        /// </summary>
        internal override void Edit()
        {
            // Because of caching, need to clear any live references to compDef after checking in - this can cause an unwanted save.
            CellComponent compDef = GetCompDef();
            // The sheet origin can differ from the stored position when cells moved on the sheet;
            // in that case the stored position is corrected and saved before editing starts.
            ExcelRange oldOriginRange = CompDefCache.SheetOriginCell;
            CellReference oldOriginCell;
            if (InitializeOriginPosition(oldOriginRange, compDef.Position, out oldOriginCell))
            {
                compDef.Position = new CellReference(oldOriginCell);
                SaveCompDef(compDef); // set initial cached value before loading component in popup
            }

            // On false, ReloadCompDef drops any in-memory changes so the cache matches what was
            // stored.
            if (!EditCompDef(ref compDef)) // EditCompDef marks active workbook ready for checkin, pristine or not
            {
                CompDefCache.ReloadCompDef();
                return; // user hit cancel in the property sheet
            }

            // The merged-area snap happens before validation, so the comparison with the old
            // origin uses the upper-left cell.
            UpdateCompDefPositionForMergedCell(compDef);
            ExcelRange targetNewCell;
            if (ValidateNewPosition(oldOriginRange, compDef, out targetNewCell))
            {
                // This runs before UpdateOrigin, while CompDefCache.Origin still points at the old
                // cell, so the old placeholder is the one that is cleared.
                ClearPlaceholder();
            }
            else
            {
                // On rejection, ValidateNewPosition hands back the old range, so the later
                // UpdateOrigin leaves the origin where it was.
                compDef.Position = new CellReference(oldOriginRange);
            }

            SaveCompDef(compDef);

            CompDefCache.UpdateOrigin(targetNewCell);

            Draw();
        }

        /// <summary>
        /// Directly edits the component located at its pos by changing the global binding
        /// </summary>
        internal override void DirectEdit(ExcelRange cell)
        {
            // A multi-cell range throws instead of taking the value of one of its cells.
            if (!cell.IsSingleCell)
            {
                throw new AdfdiException("expected single cell");
            }

            // Because of caching, need to clear any live references to compDef after checking in - this can cause an unwanted save.
            CellComponent compDef = GetCompDef();
            object cellValue = cell.Value2;
            // An empty cell gives a null Value2, which is passed on as a null string rather than
            // an empty one.
            String cellStringValue = cellValue == null ? null : cellValue.ToString();
            // The definition is only saved when the value actually changed, but the cell is
            // redrawn either way.
            if (SetDirectEditValue(cellStringValue, compDef))
            {
                SaveCompDef(compDef);
            }

            Draw();
        }

        protected virtual bool SetDirectEditValue(String newValue, CellComponent compDef)
        {
            StringExpression strExpression = GetDirectEditValueExpression(compDef);
            // The comparison is ordinal, so "abc" against "ABC" counts as a change.
            if (!String.Equals(newValue, strExpression.Value, StringComparison.Ordinal))
            {
                strExpression.Value = newValue;
                return true;
            }
            return false;
        }

        protected virtual StringExpression GetDirectEditValueExpression(CellComponent compDef)
        {
            // Subclasses either override this or override SetDirectEditValue itself, as DTImage
            // does.
            throw new NotSupportedException();
        }

        internal override void SilentDelete()
        {
            // The placeholder is cleared while the cache still knows its origin, and only then is
            // the cache deleted.
            ClearPlaceholder();

            RemoveRanges();
            CompDefCache.Delete();
        }

        internal override void Delete()
        {
            ExcelRange origin = CompDefCache.Origin;
            String afterText = StringHelper.SafeFormat(DTResources.AuthoringPaneComponentsDeleteConfirm,
                                                       DisplayName,
                                                       origin.Address);

            String title = DTResources.DeleteComponentTitle;
            // The second button, No, is the default answer.
            DialogResult hResult = MsgUtils.Message(afterText,
                                             title,
                                             MessageBoxButtons.YesNo,
                                             MessageBoxIcon.Exclamation,
                                             MessageBoxDefaultButton.Button2);
            // Any answer other than Yes redraws the cell and keeps the component.
            if (hResult != DialogResult.Yes)
            {
                Draw();
                return;
            }

            SilentDelete();

            MsgUtils.ReportInfo(title, DTResources.AuthoringPaneComponentsDeleteDone);
        }

        internal void SetCompDefCache(CellComponentDefCache defCache)
        {
            CompDefCache = defCache;
        }

        internal virtual void ClearPlaceholder()
        {
            ExcelRange origin = CompDefCache.Origin;
            bool isMerged = origin.IsInMergedArea;
            // For a merged origin, the whole merged area is cleared, not just its first cell.
            ExcelRange originRange = isMerged ? origin.GetMergedArea() : origin;
            originRange.ClearContents();
            originRange.ClearFormats();
            if (isMerged)
            {
                // Clearing formats also unmerges the area, so it is merged again to keep the sheet
                // layout.
                originRange.Merge();
            }
        }

        /// <summary>
        /// Clears the given number of rows of the specified table cell
        /// </summary>
        protected static void ClearCellPlaceholder(ExcelRange cell, int nRows)
        {
            // A null cell is a no-op.
            if (cell == null)
            {
                return;
            }

            // Since this is a table of cells, we need to range from sheetrow to sheetrow + (nRows-1),
            // and sheetColumn to sheetColumn.
            ExcelWorksheet sheet = cell.Worksheet;
            // For example, cell C5 with nRows 3 clears the single column range C5:C7.
            ExcelRange colRange = sheet.GetRange(cell.SheetRow, cell.SheetColumn, cell.SheetRow + (nRows - 1),
                                                 cell.SheetColumn);
            colRange.ClearContents();
            colRange.ClearFormats();
        }

        protected virtual void RemoveRanges()
        {
        }

        protected bool ComponentOverlaps(ExcelRange compRange, List<List<String>> exemptList = null)
        {
            if (compRange == null)
            {
                // A null range throws instead of counting as no overlap.
                throw new ArgumentNullException("compRange");
            }

            // exemptList names footprints to ignore, such as the component's own footprint when it
            // is being moved.
            ExcelRange footPrintRange = Designer.WorksheetManager.CurrentWorksheet.Components.GetWorksheetFootprintRange(exemptList);
            if (footPrintRange == null)
            {
                // No footprint means there are no components to overlap.
                return false;
            }

            if (compRange.Intersects(footPrintRange))
            {
                // The error is reported here, so callers only need to abort.
                MsgUtils.ReportError(DTErrors.ComponentOverlapError.Text);
                return true;
            }

            return false;
        }

        /*
         * Returns true iff position has changed, is within the worksheet and does not overlap another component.
         */
        protected bool ValidateNewPosition(ExcelRange oldPositionRange, CellComponent compDef, out ExcelRange newPositionRange)
        {
            CellReference newPosition = compDef.Position;
            // An unchanged position returns false with the old range, so Edit neither clears the
            // placeholder nor moves the origin.
            if (!new CellReference(oldPositionRange).Equals(newPosition))
            {
                newPositionRange = newPosition.GetRange(Worksheet);
                if (newPositionRange != null)
                {
                    // The component's own footprint is exempted, so a move that overlaps only its
                    // current cells, such as a shift by one cell, is accepted.
                    List<List<string>> exemptList = GetFootPrintAddresses();
                    if (exemptList == null)
                    {
                        Logger.CommonLogger.LogVerbose("unexpectedly found no footprint for component: {0} old origin: {1}", compDef.ComponentID, oldPositionRange);
                        newPositionRange = oldPositionRange;
                        return false;
                    }

                    // The check uses GetComponentRange, so subclasses with wider footprints are
                    // tested over their whole range.
                    if (!ComponentOverlaps(GetComponentRange(compDef), exemptList))
                    {
                        return true;
                    }

                }
                else
                {
                    ShowUnableToMoveWarning(newPosition);
                }

            }
            // Every rejected or unchanged case ends here with the old range.
            newPositionRange = oldPositionRange;
            return false;
        }


        protected static void UpdateCellPlaceHolder(ExpressionBase bindingExpr, ExcelRange cell,
                                                    StyleExpression styleExpr)
        {
            // A null expression or a null expression value is written as an empty string.
            UpdateCellPlaceholder(bindingExpr != null && bindingExpr.Value != null ? bindingExpr.Value : string.Empty, cell, styleExpr);
        }

        protected static void UpdateCellPlaceholder(string placeholder, ExcelRange cell,
                                                    StyleExpression styleExpr)
        {
            UpdateCellPlaceholder(placeholder, cell);
            string style = ExpressionUtils.EvaluateStyle(styleExpr);
            if (!string.IsNullOrEmpty(style))
            {
                // A style is applied to the whole merged area when the cell is merged.
                ExcelRange targetRange = cell.IsInMergedArea ? cell.GetMergedArea() : cell;
                targetRange.ApplyStyle(style);
            }
        }

        private static bool IsFormula(string placeholder)
        {
            // For example, "=#{bindings.Name}" counts as a formula because the marker is found at
            // index 1, while "=SUM(A1)" does not because it has no binding marker.
            return
                !string.IsNullOrEmpty(placeholder) &&
                placeholder[0] == '=' &&
                // while it may not always be accurate, opt on the side of treating a leading '=' char as a formula
                (placeholder.IndexOf("#{bindings.") > 0 || placeholder.IndexOf("#{row.bindings.") > 0);
        }

        protected static void UpdateCellPlaceholder(string placeholder, ExcelRange cell)
        {
            string placeholderToUse = placeholder;
            if (IsFormula(placeholder))
            {
                // prefix with an apostrophe so the placeholder is shown as text rather than evaluated
                placeholderToUse = string.Concat("'", placeholder);
            }

            try
            {
                // A null placeholder is written as an empty string.
                cell.Value2 = placeholderToUse != null ? placeholderToUse : string.Empty;
            }
            catch (Exception)
            {
                //some synthetic placeholders are not valid formulas
                Logger.CommonLogger.LogVerbose("Placeholder text not valid: {0}", placeholderToUse);
                string placeholderError = DTResources.DesignerPlaceholderError;
                // The fallback text is also prefixed with an apostrophe, so Excel stores it as
                // text instead of evaluating it.
                cell.Value2 = "'" + StringHelper.SafeFormat(placeholderError, placeholderToUse);
            }
        }


        protected static void ShowUnableToMoveWarning(object position)
        {
            MsgUtils.ReportWarning(StringHelper.SafeFormat(
                DTResources.UnableToMoveComponentWarning, position));
        }

        private ExcelRange UpdateCompDefPositionForMergedCell(CellComponent compDef)
        {
            // For example, a position of C4 inside the merged area B3:D5 moves the position to B3
            // and returns B3; an unmerged cell or an upper-left cell is returned unchanged, and an
            // unresolvable position returns null.
            ExcelRange targetRange = compDef.Position.GetRange(Worksheet);
            if (targetRange != null && targetRange.IsInMergedArea)
            {
                ExcelRange mergedTargetRange = targetRange.GetMergedArea().GetUpperLeftCorner();
                if (!mergedTargetRange.AbsoluteAddress.Equals(targetRange.AbsoluteAddress))
                {
                    compDef.Position = new CellReference(mergedTargetRange);
                    return mergedTargetRange;
                }
            }
            return targetRange;
        }

        public override String ToString()
        {
            return string.Format("{0}, Metadata: {1}", base.ToString(), CompDefCache);
        }

        protected List<List<string>> GetFootPrintAddresses()
        {
            // The cache's footprint is wrapped as a single entry, the shape ComponentOverlaps
            // expects for its exempt list; null is returned when the cache has no footprint.
            List<List<string>> list = new List<List<string>>();
            List<string> footPrint = CompDefCache.GetFootprintAddresses();
            if (footPrint == null)
            {
                return null;
            }
            list.Add(footPrint);
            return list;
        }

        #endregion DTCellComponent Members
    }
}
