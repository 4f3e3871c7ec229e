/*
 * Provides the action-button component, which covers a rectangular block from Position to
 * LowerRightCorner and keeps its definition in a ButtonMetadata row. Insert limits the block to 10
 * rows and 10 columns and rejects overlaps. It then places an Excel button wired to the component
 * manager's click handler and creates the row at the block's upper-left cell. Edit resyncs both
 * stored corners with the row's cells, runs the dialog, and rejects overlap with other footprints
 * or an oversize block. It then saves, records the new corner addresses and redraws. Typing into
 * the cell replaces the label and the typed text is then removed.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    ///<summary>
    /// Insertable button UI Component.
    /// Inserted by dropping an ADFUIButton onto a spreadsheet.
    ///</summary>
    ///<remarks>Created 5-Feb-07</remarks>
    internal sealed class DTButton : DTWorksheetComponent
    {
        #region Constructor

        ///<summary>
        /// singleton - instances managed by PageDef
        ///</summary>
        internal DTButton() { }

        #endregion

        #region Standard Overrides

        /// <summary>
        /// Shown in the delete confirmation message.
        /// </summary>
        protected override string DisplayName
        {
            get { return "ADF Button"; }
        }


        internal override void Edit()
        {  
            // The row must be a ButtonMetadata here, and the cast fails otherwise.
            ButtonMetadata btnDef = (ButtonMetadata)this.MetadataRow; 
            Button compDef = btnDef.Button;

            ExcelRange origin = btnDef.SheetOriginCell;

            CellReference originCellRef;
            bool isButtonUpdated = false;

            // Both corners are resynced with the row's actual cells, and the definition is saved
            // once if either one changed.
            if (InitializeOriginPosition(origin, compDef.Position, out originCellRef))
            {
                compDef.Position = XmlComponentUtils.CreateCellReference(originCellRef);
                isButtonUpdated = true;
            }

            // The extent cell is the lower-right corner of the block.
            ExcelRange excelButtonCornerRange = btnDef.SheetExtentCell;

            if (InitializeOriginPosition(excelButtonCornerRange,
                compDef.LowerRightCorner, out originCellRef))
            {
                compDef.LowerRightCorner = XmlComponentUtils.CreateCellReference(originCellRef);
                isButtonUpdated = true;
            }

            if(isButtonUpdated)
            {
                SaveCompDef(compDef);
            }

            // On cancel only the corner resync above is kept.
            if (!EditCompDef(ref compDef))
            {
                return;
            }
            

            ExcelRange newHighLightRange =
                XmlComponentUtils.CreateRangeFromCellReference(Worksheet, compDef.Position);

            ExcelRange newExcelButtonCornerRange =
                            XmlComponentUtils.CreateRangeFromCellReference(Worksheet, compDef.LowerRightCorner);



            //**** Handle a size change, and do Checking with the specs.
            ExcelRange newButtonRange = 
                        this.Worksheet.GetRange(newHighLightRange, newExcelButtonCornerRange);
            // If the two corners cannot form a range, the method returns without saving or
            // redrawing.
            if (newButtonRange == null)
            {
                return;
            }

            // Holds this button's own footprint addresses for the footprint query below.
            List<List<string>> footPrintAddresses =
                new List<List<string>>();

            List<String> footPrintToCheck =
                btnDef.GetFootprintAddresses();

            // With no footprint list for this button, the edit stops without saving.
            if (footPrintToCheck == null)
            {
                return;
            }
            footPrintAddresses.Add(footPrintToCheck);


            ExcelRange intersection =
                Designer.ComponentManager.GetWorksheetFootprintRange(Worksheet, footPrintAddresses);

            // The warning shows the whole new block's address and uses the same message as an
            // unparsable position.
            if ((intersection != null) && newButtonRange.Intersects(intersection))
            {
                //The range of the component's new origin already
                // contains a component.

                String rangeStr = newButtonRange.AbsoluteAddress;
                String msg = DTErrors.WarningPropertysheetUnableToMoveParse.GetMessage(rangeStr);
                MsgUtils.ReportWarning(msg);

                return;
            }


            // Size is checked after overlap here, while Insert checks size first. The error
            // message comes from MaxButtonSizeExceeded.
            if (MaxButtonSizeExceeded(newButtonRange))
            {
                return;
            }

            // The definition is saved before the new corner addresses are recorded on the row and
            // before Draw rebuilds the button from that row.
            SaveCompDef(compDef);

            
            /** save placeholder **/
            UpdateButtonOrigins(newButtonRange, btnDef);
            
            Draw();
            
        }   // end: edit



        internal override void DirectEdit(ExcelRange cell)
        {
            // The base method takes the typed text as the new label, saves it and redraws.
            base.DirectEdit(cell);

            //if the button direct edit place holder is not empty remove it!!
            if (cell.Value2 != null)
            {
                // The typed text is then removed so no cell value remains under the button.
                cell.Value2 = null;
            }
        }

        protected override StringExpression GetDirectEditValueExpression(CellComponent compDef)
        {
            Button btnCompDef = (Button)compDef;
            // Direct edits change the button's label.
            return btnCompDef.Label;
        }

        /// <summary>
        /// Inserts this Component relative to the specified Excel ExcelRange.
        /// </summary>
        internal override bool Insert(PageDefBinding binding, ExcelRange range)
        {
            // Set from the drop range because no metadata row exists yet.
            this.Worksheet = range.Worksheet;
            Button buttonDef = CreateNewButtonDef(binding, range);
            if (!EditNewCompDef(ref buttonDef))
            {
                return false;
            }

            // The range spans both stored corners and is null if it cannot be built.
            ExcelRange btnRange = this.GetComponentRange(buttonDef);
            
            if (btnRange == null)
            {
                return false;
            }

            if(MaxButtonSizeExceeded(btnRange))
            {
                return false;
            }


            //validate that no part of the Component overlaps existing Components
            if (ComponentOverlaps(btnRange))
            {
                return false;
            }


            // The Excel button is placed first, using the worksheet set above. The metadata row is
            // created afterwards by InsertButton.
            InsertButtonIntoSheet(buttonDef, btnRange);
            InsertButton(btnRange, buttonDef);


            return true;
        }


        /// <summary>
        ///  To be be used as a callback for new buttons, it calls a subroutine
        ///  to take care of placeholders, after definitions.
        /// </summary>
        /// <param name="newRange"> The selected button range</param>
        /// <param name="buttonDef">Definition</param>
        private void InsertButton(ExcelRange newRange, Button buttonDef)
        {
            // The row's origin is the block's upper-left cell. The definition is attached to the
            // row before the corner addresses are recorded.
            ExcelRange btnUpperLeftCorner
                    = newRange.GetUpperLeftCorner();

            /** Save Button All Compenennt Information **/
            ButtonMetadata buttonMD =
                        (ButtonMetadata)this.CreateMetadataRow(btnUpperLeftCorner);

            buttonMD.Button = buttonDef;
            UpdateButtonOrigins(newRange, buttonMD);
        }

        /// <summary>
        /// For a block B2:D4, the origin address comes from B2 and the lower-right address from D4.
        /// If the block reports zero rows and columns, or has no lower-right corner, the whole
        /// range is used instead.
        /// </summary>
        private static void UpdateButtonOrigins(ExcelRange btnRange, ButtonMetadata buttonMD)
        {
            ExcelRange btnLowerRightRange;

            /* Get the lower right corner, because this is needed to be saved also*/
            int nRows = btnRange.Areas[0].CountRows;
            int nColumn = btnRange.Areas[0].CountColumns;
            if (nRows == 0 && nColumn == 0)
            {
                btnLowerRightRange = btnRange;
            }
            else
            {
                btnLowerRightRange = btnRange.GetLowerRightCorner();
            }

            if (btnLowerRightRange == null)
            {
                btnLowerRightRange = btnRange;
            }
            String lowerRightOriginAddress =
                            btnLowerRightRange.CreateRangeRefFormula(true);

            buttonMD.LowerRightCellAddress =
                                    lowerRightOriginAddress;

            String upperLeftOriginAddress = btnRange.GetUpperLeftCorner().
                                                CreateRangeRefFormula(true);

            buttonMD.OriginAddress = upperLeftOriginAddress;
        }


        /// <summary>
        /// Any definition that is not a Button is rejected with ArgumentException.
        /// </summary>
        protected override ExcelRange GetComponentRange(CellComponent component)
        {
            Button btn = component as Button;
            if (btn == null) throw new ArgumentException("component");

            ExcelRange btnRange = XmlComponentUtils.CreateRangeFromCellReference(this.Worksheet, btn.Position);
            ExcelRange btnLowerRightRange = XmlComponentUtils.CreateRangeFromCellReference(this.Worksheet, btn.LowerRightCorner);

            return this.Worksheet.GetRange(btnRange, btnLowerRightRange);
        }

        /// <summary>
        /// Only the first area is measured. A block of 10×10 passes, while 11 rows by 3 columns
        /// reports the error and returns true.
        /// </summary>
        private static bool MaxButtonSizeExceeded(ExcelRange targetRange)
        {
            int nRows = targetRange.Areas[0].CountRows;
            int nColumn = targetRange.Areas[0].CountColumns;
            if (nRows > 10 || nColumn > 10)
            {
                string errorMsg = DTResources.WorksheetInsertButtonComponent;
                MsgUtils.ReportError(errorMsg);
             
                return true;
            }

            return false;
        }

        #endregion

        #region Component Creation

        /// <summary>
        /// The id gets the "BTN" prefix and the label starts empty. With a range, both corners come
        /// from it, so a single cell gives the same cell for both.
        /// </summary>
        private Button CreateNewButtonDef(PageDefBinding binding, ExcelRange range)
        {
            Button newButton = new Button();
            newButton.ComponentID = XmlComponentUtils.CreateComponentId("BTN");
            newButton.Label = new LabelExpression();

            if (range != null)
            {
                newButton.Position = XmlComponentUtils.CreateCellReference(range);
                ExcelRange lowerRightCorner = range.GetLowerRightCorner();
                newButton.LowerRightCorner = XmlComponentUtils.CreateCellReference(lowerRightCorner);

            }

            // Without a binding the button gets an action set created without a binding id. With
            // one, the action set and the label are both built from the binding id.
            if (binding == null)
            {
                newButton.ClickActionSet = XmlComponentUtils.CreateActionSet();
            }
            else
            {
                newButton.ClickActionSet = XmlComponentUtils.CreateActionSet(binding.Id);
                newButton.Label.Value =  binding.Id;
            }

            return newButton;
        }

        protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            return CreateNewButtonDef(binding, range);
        }
        #endregion

        #region MetadataSheetRow Processing

        ///<summary>
        /// Show this Button Component in the Spreadsheet.
        ///</summary>
        internal override void Draw()
        {
            // get the info from the metadata
            ButtonMetadata md = (ButtonMetadata)this.MetadataRow;
            ExcelRange origin = md.SheetOriginCell;
            ExcelRange extentCell = md.SheetExtentCell;
            // The button is rebuilt from the row's origin and extent cells. AddOrReplaceButton
            // means repeated draws replace the button instead of stacking copies.
            ExcelRange excelButtonRange = origin.Worksheet.GetRange(origin, extentCell);
            
            // update the component
            UpdateButtonComponent(md.Button, excelButtonRange);
        }

        private void UpdateButtonComponent(Button buttonDef, ExcelRange targetRange)
        {
            // Drawing and inserting share the same code, so redraws and first placement produce
            // the same button.
            this.InsertButtonIntoSheet(buttonDef, targetRange);
        }

        private void InsertButtonIntoSheet(Button buttonDef, ExcelRange targetRange)
        {
          string btnId = buttonDef.ComponentID;
          string label = (buttonDef.Label != null) ? buttonDef.Label.Value : null;
          // The click handler attached here is detached again in ClearPlaceholder.
          this.Worksheet.Buttons.AddOrReplaceButton(
                targetRange,
                btnId,
                label,
                Designer.ComponentManager.HandleExcelButtonClick);
        }

        /// <summary>
        /// No cell contents are touched. The button with this component id is found, its click
        /// handler is removed, and then the button itself is removed. If no button is found,
        /// nothing happens.
        /// </summary>
        internal override void ClearPlaceholder()
        {
            // button just take care of themselves as part of the Excel calls
            ButtonMetadata buttonMd = (ButtonMetadata)this.MetadataRow;
            string buttonId = buttonMd.Button.ComponentID;
            ExcelButton excelButton = Worksheet.Buttons.FindButtonById(buttonId);

            if (excelButton != null)
            {
                excelButton.Clicked -=
                   Designer.ComponentManager.HandleExcelButtonClick;
                excelButton.Remove();
            }
        }
        #endregion


        protected override CellComponent GetCompDef()
        {
            // The definition lives on the row's Button, so reads always reflect the last save.
            ButtonMetadata btnMd = (ButtonMetadata)this.MetadataRow;
            return btnMd.Button;
        }

        protected override void SaveCompDef(CellComponent newCompDef)
        {
            ButtonMetadata btnMd = (ButtonMetadata)this.MetadataRow;
            // Replaces the definition on the row and requires a Button instance.
            btnMd.Button = (Button)newCompDef;
        }

        protected override MetadataSheetRow CreateMetadataRow(ExcelRange origin)
        {
            // Creates the row in the designer's metadata manager at the given origin cell.
            return new ButtonMetadata(Designer.MetadataMgr, origin);
        }

    }
}
