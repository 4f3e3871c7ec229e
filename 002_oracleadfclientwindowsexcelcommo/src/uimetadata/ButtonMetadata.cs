/*
 * Wraps a metadata-sheet row that describes a button covering a rectangle of cells rather than one
 * cell. Besides the lazily cached Button description, the row keeps a second corner as a cell
 * reference formula. SheetOriginCell and SheetExtentCell combine that corner with Origin so they
 * always come back as upper-left and lower-right, even when the corners are stored in the other
 * order. GetFootprintAddresses turns that pair into a single range string. Reference removal edits
 * the click action set and writes back only on change.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.common.uimetadata
{
  /// <summary>
  /// This class represents a worksheet row that describes a button component.
  /// </summary>
  [SupportsConfigValidation]
  public class ButtonMetadata : WorksheetComponentMetadata
  {
    /// <summary>
    /// Construct from the given MetadataSheetRow
    /// </summary>
    /// <param name="mdRow">The metadata descriptor row</param>
    internal ButtonMetadata(MetadataSheetRow mdRow) : base(mdRow) { }


    /// <summary>
    /// Create a new metadata instance
    /// </summary>
    /// <param name="metadataManager">Metadata manager</param>
    /// <param name="origin">Target cell</param>
    public ButtonMetadata(UIMetadataMgr metadataManager, ExcelRange origin)
      : base(metadataManager, origin) 
    { 
      this.ElementType = 
        UIMetadataMgr.ElementTypeButton;
    }

    private oracle.adf.client.windows.excel.common.compdef.Button m_button = null;

    /// <summary>
    /// Deserialized Button
    /// </summary>
    [NoValidationRules("see Button")]
    public oracle.adf.client.windows.excel.common.compdef.Button Button
    {
      get
      {
        // Same caching rule as the other row types: a null result is not cached, and the cast
        // throws on a mismatched type.
        if (m_button == null)
        {
          m_button =
            (oracle.adf.client.windows.excel.common.compdef.Button)
            DeserializeMetadata(typeof(oracle.adf.client.windows.excel.common.compdef.Button));
        }

        return this.m_button;
      }


      set
      {
        this.m_button = value;
        SerializeMetadata(this.m_button);
      }
    }


    [ValidationComment("wrapper on Button.ComponentID")]
    [SupportsConfigValidation(false)]
    /// <summary>
    /// Button.ComponentId
    /// </summary>
    public override string Id
    {
      // Forces deserialization on first read, because the id lives inside the button description.
      get { return this.Button.ComponentID; }
    }

    #region CellExtent

    // returns the bottom-right corner of the button's footprint
    private ExcelRange ExtentCell
    {
      // The cell at index XmlColumn of this row holds the reference formula that
      // LowerRightCellAddress reads and writes. Nothing is cached, so every access goes back to
      // the sheet.
      get { return this.SheetRow[0, UIMetadataMgr.XmlColumn]; }
    }

    /// <summary>
    /// Gets or sets the formula text of the bottom-right corner of the button
    /// </summary>
    public string LowerRightCellAddress
    {
      get
      {
        ExcelRange extentCell = ExtentCell;
        return extentCell.GetCellRangeReferenceFormula();
      }


      set
      {
        ExcelRange extentCell = ExtentCell;
        // The stored reference is what SheetOriginCell and SheetExtentCell resolve on their next
        // read.
        extentCell.SetCellRangeReference(value);
      }
    }
    #endregion // CellExtent


    /// <summary>
    /// Gets the origin cell of the button
    /// </summary>
    public override ExcelRange SheetOriginCell
    {
      get
      {
        ExcelRange origin = this.Origin;
        ExcelRange cell = this.ExtentCell.GetCellRangeReference();
        // If either corner fails to resolve, the origin is null, and GetFootprintAddresses passes
        // that on as a null list.
        if (origin == null || cell == null)
        {
          return null;
        }

        // Fast path: a single-cell origin that already lies above and left of the stored corner is
        // returned as is.
        if (origin.IsSingleCell &&
            origin.SheetRow <= cell.SheetRow &&
            origin.SheetColumn <= cell.SheetColumn)
        {
          return origin;
        }

        // Otherwise the upper-left cell is rebuilt from the smaller row and the smaller column;
        // for example, origin at row 5, column 3 and stored corner at row 2, column 4 give the
        // cell at row 2, column 3.
        int iRow = origin.SheetRow <= cell.SheetRow ?
          origin.SheetRow : cell.SheetRow;

        int iCol = origin.SheetColumn <= cell.SheetColumn ?
          origin.SheetColumn : cell.SheetColumn;

        return origin.Worksheet.GetCell(iRow, iCol);
      }
    }

    /// <summary>
    /// Gets the extent cell of the button. Difference between origin and extent is
    /// that extent can be compared directly to the bottom-right corner of a merged 
    /// cell and be returned as the extent.
    /// </summary>
    public override ExcelRange SheetExtentCell
    {
      get
      {
        ExcelRange origin = this.Origin;
        ExcelRange extent = this.ExtentCell.GetCellRangeReference();
        if (origin == null || extent == null)
        {
          return null;
        }

        // Mirrors SheetOriginCell: a single-cell stored corner below and right of the origin is
        // used directly, otherwise the larger row and the larger column are combined; with the
        // same example, row 5, column 4.
        if (extent.IsSingleCell &&
            extent.SheetRow >= origin.SheetRow &&
            extent.SheetColumn >= origin.SheetColumn)
        {
          return extent;
        }

        int iRow = extent.SheetRow >= origin.SheetRow ?
          extent.SheetRow : origin.SheetRow;

        int iCol = extent.SheetColumn >= origin.SheetColumn ?
          extent.SheetColumn : origin.SheetColumn;

        return origin.Worksheet.GetCell(iRow, iCol);
      }
    }

    #region Component References

    /// <summary>
    /// Does the button have any components?
    /// </summary>
    /// <param name="mdRowRemove">Component metadata</param>
    /// <returns>True if there are components</returns>
    public override bool HasComponentReferences(MetadataSheetRow mdRowRemove)
    {
      // Always true, whatever row is passed.
      return true;
    }

    /// <summary>
    /// Removes a reference to a button
    /// </summary>
    /// <param name="mdRowRemove">Worksheet row</param>
    public override void RemoveReferences(
      MetadataSheetRow mdRowRemove)
    {
      if (mdRowRemove == null)
        throw new ArgumentNullException("mdRowRemove");

      oracle.adf.client.windows.excel.common.compdef.Button xml = this.Button;

      if (xml == null)
        throw new ArgumentException(
          "mdRow has a null xml.Button");

      // Only a real removal from the click actions triggers re-serialization through the Button
      // setter.
      if (XmlComponentUtils.RemoveReferenceFromActionSet(
        xml.ClickActionSet, mdRowRemove.Id))
      {
        this.Button = xml;
      }
    }
    #endregion // Component References

    /// <summary>
    /// Gets all range address where the button has been referenced
    /// </summary>
    /// <returns>List of addresses</returns>
    public override List<string> GetFootprintAddresses()
    {
      ExcelRange origin = this.SheetOriginCell;
      ExcelRange extent = this.SheetExtentCell;
      if (origin == null || extent == null)
      {
        return null;
      }

      List<string> list = new List<string>(1);
      // One entry spanning upper-left to lower-right, built index-based; for example, corners
      // (2,3) and (5,4) give one range string for rows 2 to 5 and columns 3 to 4.
      list.Add(
        ExcelRangeStringUtils.GetRangeString(true, /*isColumnIndexBased*/
        origin.SheetRow, origin.SheetColumn, 
        extent.SheetRow, extent.SheetColumn));
      return list;
    }
  }
}
