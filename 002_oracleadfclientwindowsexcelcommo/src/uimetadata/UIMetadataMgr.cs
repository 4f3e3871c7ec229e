/*
 * Owns the hidden metadata worksheet and turns its rows into typed metadata objects. The
 * constructor finds or creates the sheet and checks its layout version, which may throw or upgrade
 * the stamp. LoadUIMetadata must run before the per-sheet lookups, AllWorksheetMetadataRows or the
 * hash have anything to work on. Loading walks every data row, groups component rows under their
 * worksheet row whatever order they come in, and keeps worksheets in sheet-row order.
 * FindMetadataItems instead reads the type and origin columns straight from the sheet on each
 * call. Row 1 holds the headers and both version cells, so data always starts at row 2.
 */
using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.common.uimetadata
{
  using Workbook = oracle.adf.client.windows.excel.common.compdef.Workbook;
  using Errors = ExcelCommonErrors;

  /// <summary>
  /// Management class for Ui metadata rows on the metadata hidden worksheet
  /// </summary>
  public class UIMetadataMgr
  {
    /// <summary>
    /// Workbook element type
    /// </summary>
    public const string ElementTypeWorkbook = "Workbook";  // workbook component

    /// <summary>
    /// Worksheet element type
    /// </summary>
    public const string ElementTypeWorksheet = "Worksheet"; // worksheet component

    /// <summary>
    /// ElementTypeCellInputText element type
    /// </summary>
    public const string ElementTypeCellInputText = "CellInputText"; // input text component

    /// <summary>
    /// CellOutputText element type
    /// </summary>
    public const string ElementTypeCellOutputText = "CellOutputText"; // output text component

    /// <summary>
    /// CellLabel element type
    /// </summary>
    public const string ElementTypeCellLabel = "CellLabel"; // label component

    /// <summary>
    /// CellListOfValues element type
    /// </summary>
    public const string ElementTypeCellList = "CellListOfValues"; // list component

    /// <summary>
    /// Button element type
    /// </summary>
    public const string ElementTypeButton = "Button"; // button component

    /// <summary>
    /// ReadOnlyTreeTable element type
    /// </summary>
    public const string ElementTypeReadOnlyTreeTable = "ReadOnlyTreeTable"; // readonly treeTable component

    /// <summary>
    /// Table element type
    /// </summary>
    public const string ElementTypeTable = "Table";  // table component

    /// <summary>
    /// ComponentXml element type
    /// </summary>
    internal const string ElementTypeComponentXml = "ComponentXml"; // temporary component description

    /// <summary>
    /// Columns holding element type values 
    /// </summary>
    internal const int ElementTypeColumn = 1; // 0-based: grid column index of element types

    /// <summary>
    /// Columns holding origin address values 
    /// </summary>
    internal const int OriginColumn = 2; // 0-based: grid column index of "origin" values

    /// <summary>
    /// Columns holding xml metadata values 
    /// </summary>
    internal const int XmlColumn = 3; // 0-based: grid column index of xml metadata

    /// <summary>
    /// Maximum columns 
    /// </summary>
    internal const int MaxColumns = 3; // total columns - includes column headers

    /// <summary>
    /// The layout version lives in A1 and the schema version in B1, inside the header row that
    /// every reader skips; a missing layout stamp reads as NotSetWorksheetLayoutVersion.
    /// </summary>
    private const string NotSetWorksheetLayoutVersion = "0";
    private const string CurrentWorksheetLayoutVersion = "2";
    private const string WorksheetLayoutVersionCellAddr = "$A$1";
    private const string SchemaVersionCellAddr = "$B$1";

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="workbook">Current open workbook</param>
    public UIMetadataMgr(ExcelWorkbook workbook)
    {
      if (workbook == null)
      {
        throw new ArgumentNullException("workbook");
      }

      // turn off safety checks and just create a cover to work with
      m_metadataSheet = workbook.FindOrCreateHiddenWorksheet(
        "_ADFDI_Metadata", false);

      // Runs on every construction. A workbook whose layout stamp is newer, or older but not
      // listed as compatible, fails here, and a compatible older stamp is rewritten to the current
      // one as a side effect.
      CheckLayoutVersion();
    }

    /// <summary>
    /// Each entry starts with a current layout version and lists the older versions that need only
    /// a new stamp; CheckLayoutVersion consults only the entry whose first item equals
    /// CurrentWorksheetLayoutVersion.
    /// </summary>
    private static readonly string[][] LayoutCompatibleTable = new string[][]
    {
      new string[] { "2", "1", "0" }
    };

    private ExcelWorksheet m_metadataSheet; // metadata source sheet
    private WorkbookMetadata m_workbookMetadataRow; // workbook element the UI metadata
    private Dictionary<string, WorksheetMetadata> m_mapSheets =
      new Dictionary<string, WorksheetMetadata>(); // worksheet name to worksheet metadata map
    /// <summary>
    /// Holds the same objects as m_mapSheets but in the order their Worksheet rows appear, which
    /// fixes the order of AllWorksheetMetadataRows and of the hash input.
    /// </summary>
    private List<WorksheetMetadata> m_orderedSheetList =
      new List<WorksheetMetadata>(); // worksheet names in workbook order


    private static MetadataSheetRow CreateSheetRowFromElement(string elementType, MetadataSheetRow mdRow)
    {
      // Maps an element type string to its row class by exact, case-sensitive comparison.
      // ComponentXml rows and unknown types both yield null, the unknown ones with a verbose log.
      // Callers skip nulls, so such rows never appear in loads or searches.
      MetadataSheetRow result = null;

      // NOTE: If adding a new real Component type, don't forget to update the GetComponentId method in FrameworkUtils
      if (elementType.Equals(UIMetadataMgr.ElementTypeButton))
      {
        result = new ButtonMetadata(mdRow);
      }
      else if (elementType.Equals(UIMetadataMgr.ElementTypeCellInputText))
      {
        result = new CellInputTextMetadata(mdRow);
      }
      else if (elementType.Equals(UIMetadataMgr.ElementTypeCellLabel))
      {
        result = new CellLabelMetadata(mdRow);
      }
      else if (elementType.Equals(UIMetadataMgr.ElementTypeCellList))
      {
        result = new CellListMetadata(mdRow);
      }
      else if (elementType.Equals(UIMetadataMgr.ElementTypeCellOutputText))
      {
        result = new CellOutputTextMetadata(mdRow);
      }
      else if (elementType.Equals(UIMetadataMgr.ElementTypeTable))
      {
        result = new TableMetadata(mdRow);
      }
      else if (elementType.Equals(UIMetadataMgr.ElementTypeReadOnlyTreeTable))
      {
        result = new ReadOnlyTreeTableMetadata(mdRow);
      }
      else if (elementType.Equals(UIMetadataMgr.ElementTypeWorkbook))
      {
        result = new WorkbookMetadata(mdRow);
      }
      else if (elementType.Equals(UIMetadataMgr.ElementTypeWorksheet))
      {
        result = new WorksheetMetadata(mdRow);
      }
      else if (elementType.Equals(UIMetadataMgr.ElementTypeComponentXml))
      {
        //ignore - do nothing   
      }
      else
      {
        Logger.CommonLogger.LogVerbose("UIMetadataMgr.CreateSheetRowFromElement: ignoring unknown element type - " + elementType);
      }

      return result;
    }


    /// <summary>
    /// Provide a SHA1 hash for the loaded metadata
    /// </summary>
    /// <returns>The hash value</returns>
    public string GetHashCodeforMetadata()
    {
      // filter out WAR from hashcode
      StringBuilder bldr = new StringBuilder();

      string elementType;
      string xml;
      WorksheetComponentMetadata comp = null;

      // The workbook XML goes first with the filtered tags emptied, so changes to those values
      // alone do not change the hash. A null here, from a failed filter step, ends in
      // MetadataEmptyOrNullException.
      xml = GetFilteredWorkbookXml();

      if (string.IsNullOrEmpty(xml))
      {
        throw new Errors.MetadataEmptyOrNullException();
      }

      bldr.Append(xml);

      // Order matters: worksheets come in row order, each followed by its components' element type
      // and XML in the order Components yields them. Swapping two worksheet rows on the metadata
      // sheet therefore gives a different hash even when the content is the same.
      foreach (WorksheetMetadata worksheet in m_orderedSheetList)
      {
        bldr.Append(worksheet.Xml);

        foreach (WorksheetComponentMetadata component in
          worksheet.Components)
        {
          comp = (WorksheetComponentMetadata)component;
          elementType = comp.ElementType;
          bldr.Append(elementType).Append(comp.Xml);
        }
      }

      Logger.CommonLogger.LogVerbose("metadata for hash extraction success");

      return SecurityUtils.ComputeSHA1Hash(bldr.ToString());
    }

    private string GetFilteredWorkbookXml()
    {
      // This tag will be added in hash check for design time and generic extractor
      // In current commit design time WAR tag will always be there while generic extractor it will be null
      // In coming commits generic extractor will have a optional dynamic transform attribute which will create the tag
      // Tester want to verify their use case so they have to hack generic extracor to add dynamic transformation.
      string[] filterTags = {
                              "/Workbook/WebAppRoot", 
                              "/Workbook/ApplicationHomeFolder", 
                              "/Workbook/WebPagesFolder",
                              "/Workbook/Project" };

      string xml = null;

      // Depends on LoadUIMetadata having captured a Workbook row.
      xml = m_workbookMetadataRow.Xml;

      System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
      // A null resolver stops LoadXml from fetching external resources referenced by the XML.
      xmlDocument.XmlResolver = null;
      // A parse failure here is outside the try block, so it propagates to the caller instead of
      // becoming null.
      xmlDocument.LoadXml(xml);
      System.Xml.XmlNode node;
      System.Xml.XmlElement root = xmlDocument.DocumentElement;

      try
      {
        for (int i = 0; i < filterTags.Length; i++)
        {
          // Node has to be removed using xmlnode, removing local values did not select the node
          node = root.SelectSingleNode((string)filterTags.GetValue(i));

          if (node != null)
          {
            // Each listed tag that exists keeps its element but has its text emptied, so a
            // WebAppRoot holding any text hashes the same as an empty one. Missing tags are left
            // alone.
            root.SelectSingleNode((string)filterTags.GetValue(i)).InnerText = "";
          }
        }
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogVerbose(e, "Exception while removing WAR");
        // Any failure while selecting or clearing returns null, which the hash method turns into
        // an exception.
        return null;
      }

      return xmlDocument.InnerXml;
    }

    /// <summary>
    /// Get layout version and validate it 
    /// </summary>
    private void CheckLayoutVersion()
    {
      // NotSetWorksheetLayoutVersion is passed as the value for an unstamped sheet, and it appears
      // in the compatible list, so such a sheet gets stamped with the current version below.
      string layoutVer = TempExcelUtils.GetWorksheetVersion(
        m_metadataSheet, WorksheetLayoutVersionCellAddr, NotSetWorksheetLayoutVersion);

      // Versions are compared as strings: equal returns at once, lower goes to the compatibility
      // lookup, and higher falls through to the mismatch exception.
      int ret = layoutVer.CompareTo(CurrentWorksheetLayoutVersion);

      if (ret == 0) // same version
      {
        return;
      }

      if (ret < 0) // older layout version
      {
        // see if we have an entry that indicates it just needs updating
        foreach (string[] entry in LayoutCompatibleTable)
        {
          if (entry[0].Equals(CurrentWorksheetLayoutVersion))
          {
            // Scans the older versions after the first item; for example, a sheet stamped "1"
            // matches the second item, gets "2" written to A1, and construction continues.
            for (int i = 1, j = entry.Length; i < j; i++)
            {
              if (entry[i].Equals(layoutVer))
              {
                TempExcelUtils.SetWorksheetVersion(
                  m_metadataSheet, CurrentWorksheetLayoutVersion, WorksheetLayoutVersionCellAddr);

                Logger.CommonLogger.LogVerbose(
                  "upgrading layout version from {0} to {1}", layoutVer, CurrentWorksheetLayoutVersion);

                return;
              }
            }
          }
        }

        // An older version with no compatible entry ends in the same exception as a newer one.
        Logger.CommonLogger.LogVerbose("did not find compatible entry");
      }

      // translate this error to English as it is presented to users via the Excel add-in UI
      throw new Errors.WorksheetVersionMismatchException(
        m_metadataSheet.Name, layoutVer, CurrentWorksheetLayoutVersion);
    }


    /// <summary>
    /// Check if schema/model version is current
    /// </summary>
    public bool IsSchemaVersionCurrent()
    {
      // Compares with a fixed schema string. Because GetSchemaVersion writes "unknown" into an
      // empty B1, this check can modify the sheet and then return false.
      return "15".Equals(this.GetSchemaVersion());
    }

    /// <summary>
    /// Get schema version from metadata sheet cell
    /// </summary>
    internal string GetSchemaVersion()
    {
      string schemaVer = TempExcelUtils.GetWorksheetVersion(
        m_metadataSheet, SchemaVersionCellAddr);

      if (!string.IsNullOrEmpty(schemaVer))
      {
        return schemaVer;
      }

      // Write a value so that it will be returned by GetWorksheetVersion next time
      schemaVer = "unknown";
      this.SetSchemaVersion(schemaVer);

      return schemaVer;
    }

    /// <summary>
    /// Set schema version
    /// </summary>
    internal void SetSchemaVersion(string version)
    {
      TempExcelUtils.SetWorksheetVersion(m_metadataSheet, version, SchemaVersionCellAddr);
    }

    /// <summary>
    /// Returns the layout version
    /// </summary>
    internal string GetLayoutVersion()
    {
      // Passes no fallback value, unlike CheckLayoutVersion.
      return TempExcelUtils.GetWorksheetVersion(
       m_metadataSheet, WorksheetLayoutVersionCellAddr);
    }

    /// <summary>
    /// Add another row to the metadata sheet
    /// </summary>
    internal ExcelRange ReserveNewMetadataRow()
    {
      ExcelRangeArea rngUsed = m_metadataSheet.GetUsedRange();
      int cUsedRows = rngUsed.CountRows;

      // The used row count, header included, is checked against a fixed limit of 1048576 before
      // one more row is handed out.
      if (cUsedRows >= 1048576)
      {
        throw new Errors.MetadataNoRowsAvailableException(m_metadataSheet.Name);
      }
      else
      {
        ExcelRange rngRow = m_metadataSheet.GetRowRange(cUsedRows + 1); // one-based
        // The space makes the new row part of the used range, so the next call counts it and
        // reserves the row after it rather than the same row again.
        rngRow[0, 0].Value2 = " "; // avoid MetadataSheetRow.Origin error
        return rngRow;
      }
    }


    /// <summary>
    /// Get all values within a given column
    /// </summary>
    /// <param name="whichCol">0-based index</param>
    /// <param name="getFormulas">get formulas or values</param>
    /// <returns>Column attributes</returns>
    private object[] GetMetadataAttributes(int whichCol, bool getFormulas)
    {
      ExcelRangeArea rngUsed = m_metadataSheet.GetUsedRange();
      int cUsedRows = rngUsed.CountRows;
      // With only the header row there is nothing to read, and a column beyond the used range is
      // treated as empty; both cases return null.
      if (cUsedRows < 2 || whichCol > rngUsed.CountColumns) // one-based
      {
        return null;
      }

      // Excel header takes up first row - which we skip over here
      ExcelRange rng = m_metadataSheet.GetRange(
        2, whichCol, cUsedRows, whichCol);


      // Index 0 of the result is sheet row 2, which is why FindMetadataItems maps idx back with
      // idx + 2. The origin column is read as formulas so the stored sheet-qualified reference
      // text can be parsed, rather than the value it evaluates to.
      if (!getFormulas)
      {
        return (object[])rng.Get1dValues();
      }
      else
      {
        return TempExcelUtils.Get1dRangeFormulas(rng);
      }
    }

    /// <summary>
    /// Search for metadata values matching the given parameters
    /// </summary>
    /// <param name="worksheet">Metadata needs to be from this worksheet. Can be NULL</param>
    /// <param name="targetOrigin">Metadata needs to have the same origin cell / range as this target origin. Can be NULL</param>
    /// <param name="targetElementType">Metadata needs to have same element type. Can be NULL</param>
    /// <param name="validOnly">Return only valid metadata</param>
    /// <returns>The matched metadata</returns>
    protected internal MetadataSheetRow[] FindMetadataItems(ExcelWorksheet worksheet, ExcelRange targetOrigin,
      string targetElementType, bool validOnly)
    {
      // Searches read the sheet directly rather than the maps built by LoadUIMetadata, so they see
      // rows added since the last load.
      object[] originalTypes = this.GetMetadataAttributes(UIMetadataMgr.ElementTypeColumn, false);

      if (originalTypes == null || originalTypes.Length == 0)
      {
        return null;
      }

      string targetWorksheetName = worksheet == null ? null : worksheet.Name;
      // With neither a worksheet nor an origin, only the type filter applies and the origin column
      // is never read.
      bool canSkipAddrMatching = String.IsNullOrEmpty(targetWorksheetName) && targetOrigin == null;
      bool mustMatchType = !String.IsNullOrEmpty(targetElementType);

      object[] originalAddrs = null;
      if (!canSkipAddrMatching)
      {
        originalAddrs = this.GetMetadataAttributes(UIMetadataMgr.OriginColumn, true);
        if (originalAddrs == null || originalAddrs.Length == 0)
        {
          return null;
        }
      }

      string targetWorksheetOriginName = null;
      string targetAbsoluteAddr = null;
      bool isTargetOriginMergedArea = false;

      // if there's a target origin cell, record and normalize the address if it's in a merged cell area
      if (targetOrigin != null)
      {
        targetWorksheetOriginName = targetOrigin.Worksheet.Name;
        targetAbsoluteAddr = targetOrigin.AbsoluteAddress;
        isTargetOriginMergedArea = targetOrigin.IsInMergedArea;
      }

      List<MetadataSheetRow> res = new List<MetadataSheetRow>();
      for (int idx = 0; idx < originalTypes.Length; idx++)
      {
        string type = originalTypes[idx] as string;
        if (!String.IsNullOrEmpty(type))
        {
          if (mustMatchType && !type.Equals(targetElementType))
          {
            // skip metadata with different element type than we want
            continue;
          }

          // When address matching is skipped, every row with a non-empty type that passed the type
          // filter qualifies.
          bool isMatch = (type != null && canSkipAddrMatching);

          // only check addr when address matching cannot be skipped
          if (!isMatch)
          {
            // note: orig may be NULL depending on element type
            string originalAddr = originalAddrs[idx] as string;
            string originalWorksheetName = null;
            string originalWorksheetRangeName = null;

            if (!String.IsNullOrEmpty(originalAddr))
            {
              // Splits the stored formula into a sheet name and a range part. An empty origin
              // leaves both null, so such rows match only when address matching is skipped.
              ExcelRangeStringUtils.ParseRangeRefFormula(originalAddr, out originalWorksheetName, out originalWorksheetRangeName);
            }

            // if range refs don't match, skip quickly
            if (!String.IsNullOrEmpty(targetWorksheetName))
            {
              // The worksheet and origin tests are alternatives. A row on the target worksheet
              // matches even if its origin differs, and the origin test runs only when the sheet
              // test failed and the sheet names agree.
              isMatch = targetWorksheetName.Equals(originalWorksheetName);
            }

            if (!isMatch && !String.IsNullOrEmpty(targetWorksheetOriginName) && !String.IsNullOrEmpty(targetAbsoluteAddr)
                && (targetWorksheetOriginName.Equals(originalWorksheetName)))
            {
              isMatch = TargetOriginCellMatches(targetOrigin.Worksheet, isTargetOriginMergedArea, /* original */ originalWorksheetRangeName, /* target */ targetAbsoluteAddr);
            }
          }

          if (isMatch)
          {
            // get the metadata row
            ExcelRange rngRow = m_metadataSheet.GetRowRange(idx + 2);
            
            if (rngRow == null)
            {
              continue;
            }

            // Rows whose type has no class (ComponentXml or unknown) become null here and are
            // dropped, and so are invalid rows when validOnly is set.
            MetadataSheetRow mdRow = CreateSheetRowFromElement(type, new MetadataSheetRow(this, rngRow));
            
            if (mdRow == null)
            {
              continue;
            }

            if (validOnly && (!mdRow.IsValid))
            {
              continue;
            }
            
            res.Add(mdRow);
          }
        }
      }

      if (res.Count == 0)
      {
        // No matches give null, not an empty array, so callers must test for null.
        return null;
      }

      return res.ToArray();
    }

    private bool TargetOriginCellMatches(ExcelWorksheet worksheet, bool isTargetInMergedArea, string originAddr, string targetAddr)
    {
      if (String.IsNullOrEmpty(originAddr))
      {
        return false;
      }

      // Only when the target is in a merged area is the stored origin normalized to the upper-left
      // corner of its own merged area before the exact string comparison; for example, a stored
      // $C$3 inside a merge covering $B$2:$D$4 is compared as $B$2.
      if (isTargetInMergedArea)
      {
        ExcelRange originCell = worksheet.GetRange(originAddr);
        originAddr = originCell.IsInMergedArea ? originCell.GetMergedArea().GetUpperLeftCorner().AbsoluteAddress : originAddr;
      }

      return targetAddr.Equals(originAddr);
    }

    /// <summary>
    /// Get a single worksheet component
    /// </summary>
    /// <returns>The worksheet component</returns>
    public WorkbookMetadata FindWorkbookMetadataItem()
    {
      MetadataSheetRow[] mdRows = this.FindMetadataItems(
        null, null, UIMetadataMgr.ElementTypeWorkbook, true);
      
      if (mdRows == null || mdRows.Length == 0)
      {
        return null;
      }

      if (mdRows.Length > 1)
      {
        // A sheet with more than one valid Workbook row is rejected rather than one being picked.
        throw new ArgumentOutOfRangeException("mdRows.Length", mdRows.Length.ToString());
      }

      return (mdRows[0] as WorkbookMetadata); // return own type
    }

    /// <summary>
    /// Gets a single worksheet component
    /// </summary>
    public WorkbookMetadata WorkbookMetadata
    {
      // Set by LoadUIMetadata from the last Workbook row it reads; null until a load finds one.
      get { return m_workbookMetadataRow; }
    }

    /// <summary>
    /// Get metadata for a given sheet
    /// </summary>
    /// <param name="sheetName">Worksheet name</param>
    /// <returns>Metadata for the worksheet</returns>
    public WorksheetMetadata GetSheetMetadata(string sheetName)
    {
      // Unknown names give null; lookups are case-sensitive because the dictionary uses the
      // default string comparer.
      if (m_mapSheets.ContainsKey(sheetName))
      {
        return m_mapSheets[sheetName];
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Store the UI metadata that has been loaded
    /// </summary>
    public void LoadUIMetadata()
    {
      Logger.CommonLogger.LogVerbose("Begin loading UI metadata");
      
      ExcelRangeArea rngUsed = m_metadataSheet.GetUsedRange();

      int cUsedRows = rngUsed.CountRows;
      int cUsedCols = rngUsed.CountColumns;
      
       // one-based - row 1 is column header titles
      if (cUsedRows < 2 || cUsedCols < UIMetadataMgr.MaxColumns) 
      {
        // This early return happens before the maps are cleared, so a sheet with no data rows or
        // too few columns leaves any earlier load in place.
        return;
      }

      Logger.CommonLogger.LogVerbose("Metadata rows found: " + (cUsedRows - 1));

      m_mapSheets.Clear(); // in case this method is called twice ?
      m_orderedSheetList.Clear();
      // Lives only for this call: components whose Worksheet row comes later wait here, and those
      // whose Worksheet row never appears are dropped when the load ends.
      Dictionary<string, List<WorksheetComponentMetadata>> mapUnknownWorksheetCompsInSheet =
          new Dictionary<string, List<WorksheetComponentMetadata>>(); // sheetname to worksheet component metadata map

      // Excel header takes up first row - which we skip over here     
      for (int iRow = 2; iRow <= cUsedRows; iRow++)
      {
        ExcelRange rngRow = m_metadataSheet.GetRowRange(iRow); // one-based

        MetadataSheetRow mdRow = new MetadataSheetRow(this, rngRow);

        string sheetName = mdRow.WorksheetName; // the sheet this applies to
        string elementType = mdRow.ElementType;

        // Each Workbook row overwrites the previous one, so the last one on the sheet wins.
        // Workbook rows then continue into the component branch, where AddSheetComponent discards
        // them because they are not components.
        if (elementType.Equals(UIMetadataMgr.ElementTypeWorkbook))
        {
          m_workbookMetadataRow = new WorkbookMetadata(mdRow);
        }

        if (string.IsNullOrEmpty(elementType))
        {
          // rows without an element type are skipped
        }
        else if (elementType.Equals(UIMetadataMgr.ElementTypeWorksheet))
        {
          if (!string.IsNullOrEmpty(sheetName))
          {
            Logger.CommonLogger.LogVerbose("Worksheet element found. name:" + sheetName);

            WorksheetMetadata worksheet = new WorksheetMetadata(mdRow);
            // The worksheet is registered before the remaining rows are read, so later component
            // rows attach to it directly through AddSheetComponent.
            m_mapSheets[sheetName] = worksheet;

            // Create the worksheet and add all unknowns to it
            AddUnknownSheetComponents(sheetName, worksheet, mapUnknownWorksheetCompsInSheet);

            m_orderedSheetList.Add(worksheet);
          }
          else
          {
            Logger.CommonLogger.LogVerbose("Skipping addition of Worksheet element without any name to MetadataSheetRow");
          }
        }
        else
        {
          // A component element, add it to the worksheet or to our aggregation of unknowns
          AddSheetComponent(/*worksheetName*/ sheetName, elementType, mdRow, m_mapSheets, mapUnknownWorksheetCompsInSheet);
        }
      }
    }

    /// <summary>
    /// Add the sheet component to the proper worksheet map. If the worksheet doesn't exist, add
    /// the component to the unknown worksheet component map if it is a WorksheetComponentMetadata
    /// </summary>
    /// <param name="sheetName">Parent Worksheet</param>
    /// <param name="elementType">Element Type being added</param>
    /// <param name="mdRow">MetadataSheetRow</param>
    /// <param name="mapSheetMetadata">Parent to metadata Map {string:WorksheetMetadata}</param>
    /// <param name="mapUnknownSheetMetadata">Parent to metadata Map {string:WorksheetComponentMetadata}</param>
    private static void AddSheetComponent(string sheetName, string elementType, MetadataSheetRow mdRow,
        Dictionary<string, WorksheetMetadata> mapSheetMetadata,
        Dictionary<string, List<WorksheetComponentMetadata>> mapUnknownSheetMetadata)
    {
      // Get a row for this element in the metadata sheet with info about it                 
      WorksheetComponentMetadata worksheetComponentMetadata =
          CreateSheetRowFromElement(elementType, mdRow) as WorksheetComponentMetadata;

      // Workbook rows, Worksheet rows, ComponentXml rows and unknown types all end up null after
      // the cast and are dropped.
      if (worksheetComponentMetadata == null)
      {
        // Unknown element component
        return;
      }

      if (mapSheetMetadata.ContainsKey(sheetName))
      {
        // The parent worksheet is known, simply add to it
        WorksheetMetadata mdWorksheet = mapSheetMetadata[sheetName];
        mdWorksheet.AddComponent(worksheetComponentMetadata);
      }
      else
      {
        // The parent worksheet is unknown, add to the unknown worksheet component map
        // This will assist in adding sheet components to worksheets as we load them later,
        // assuming the worksheet has not already been loaded.
        List<WorksheetComponentMetadata> listWorkComponentMetadata;

        // Components for the same not-yet-seen sheet collect in one list in row order; for
        // example, two buttons on "Sheet2" read before its Worksheet row are both attached when
        // that row arrives.
        if (mapUnknownSheetMetadata.ContainsKey(sheetName))
        {
          listWorkComponentMetadata = mapUnknownSheetMetadata[sheetName];
        }
        else
        {
          listWorkComponentMetadata = new List<WorksheetComponentMetadata>();
          mapUnknownSheetMetadata.Add(sheetName, listWorkComponentMetadata);
        }

        listWorkComponentMetadata.Add(worksheetComponentMetadata);
      }
    }

    /// <summary>
    /// Attempt to add unknown worksheet metadata to the WorksheetMetadata by seeing if the
    /// worksheet name has any unknown components already loaded.
    /// </summary>
    /// <param name="sheetName">Worksheet name we just added</param>
    /// <param name="mdSheet">Parent worksheet metadata</param>
    /// <param name="mapUnknownSheetMetadata">Parent to metadata Map {string:WorkSheetComponentMetadata}</param>
    private static void AddUnknownSheetComponents(string sheetName, WorksheetMetadata mdSheet,
        Dictionary<string, List<WorksheetComponentMetadata>> mapUnknownSheetMetadata)
    {
      if (!mapUnknownSheetMetadata.ContainsKey(sheetName))
      {
        return;
      }

      List<WorksheetComponentMetadata> list = mapUnknownSheetMetadata[sheetName];

      // Buffered components are added in the order their rows were read, ahead of any that follow
      // the Worksheet row.
      foreach (WorksheetComponentMetadata cmpMetadata in list)
      {
        mdSheet.AddComponent(cmpMetadata);
      }
    }

    /// <summary>
    /// Get all metadata worksheets
    /// </summary>
    public WorksheetMetadata[] AllWorksheetMetadataRows
    {
      get
      {
        // Returns a fresh array on each call, so callers cannot reorder the internal list; it is
        // empty before the first load.
        return m_orderedSheetList.ToArray();
      }
    }
  }
}
