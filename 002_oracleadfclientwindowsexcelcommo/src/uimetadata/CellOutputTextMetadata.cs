/*
 * Wraps a metadata-sheet row that describes an output text cell. CellOutputText deserializes the
 * row's description once and caches it. Its setter serializes straight back to the row, which is
 * how RemoveReferences saves an edited double-click action set. HasComponentReferences always
 * answers true, so every removal pass reaches that edit.
 */
using System;

using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.common.uimetadata
{
  /// <summary>
  /// This class represents a worksheet row that describes a cell output text component.
  /// </summary>
  [SupportsConfigValidation]
  public class CellOutputTextMetadata : CellMetadataSheetRow
  {
    /// <summary>
    /// Construct from the given MetadataSheetRow
    /// </summary>
    /// <param name="mdRow">The metadata descriptor row</param>
    internal CellOutputTextMetadata(MetadataSheetRow mdRow) : base(mdRow) { }


    /// <summary>
    /// Create a new metadata instance
    /// </summary>
    /// <param name="metadataManager">Metadata manager</param>
    /// <param name="origin">Target cell</param>
    public CellOutputTextMetadata(UIMetadataMgr metadataManager, ExcelRange origin) : base(metadataManager, origin) 
    { 
      this.ElementType = 
        UIMetadataMgr.ElementTypeCellOutputText;
    }

    private CellOutputText m_cellOutputText = null;
    /// <summary>
    /// Deserialized CellOutputText
    /// </summary>
    [NoValidationRules("see CellOutputText")]
    public CellOutputText CellOutputText 
    { 
      get 
      {
        // A null deserialization result leaves the cache empty, so the next read retries; a result
        // of another type makes the cast throw.
        if (m_cellOutputText == null)
        {
          m_cellOutputText =
            (CellOutputText)DeserializeMetadata(typeof(CellOutputText));
        }

        return this.m_cellOutputText;
      }


      set 
      { 
        this.m_cellOutputText = value;
        // Changing the cached object alone does not change the sheet; only assignment persists it.
        this.SerializeMetadata(this.m_cellOutputText);
      }
    }


    [ValidationComment("wrapper on CellOutputText.ComponentID")]
    [SupportsConfigValidation(false)]
    /// <summary>
    /// CellOutputText.ComponentId
    /// </summary>
    public override string Id
    {
      get { return this.CellOutputText.ComponentID; }
    }

    /// <summary>
    /// Does the output text have any components?
    /// </summary>
    /// <param name="mdRowRemove">Component metadata</param>
    /// <returns>True if there are components</returns>
    public override bool HasComponentReferences(MetadataSheetRow mdRowRemove)
    {
      return true;
    }

    /// <summary>
    /// Removes references of an output text
    /// </summary>
    /// <param name="mdRowRemove">Worksheet row</param>
    public override void RemoveReferences(
      MetadataSheetRow mdRowRemove)
    {
      // The argument checks come first, so a null row fails before any deserialization is
      // triggered.
      if (mdRowRemove == null)
        throw new ArgumentNullException("mdRowRemove");

      CellOutputText xml = this.CellOutputText;

      if (xml == null)
        throw new ArgumentException(
          "mdRow has a null xml.CellOutputText");

      // Nothing is written unless the helper reports that the removed row's Id was found and
      // dropped.
      if (XmlComponentUtils.RemoveReferenceFromActionSet(
        xml.OutputText.DoubleClickActionSet, mdRowRemove.Id))
      {
        this.CellOutputText = xml;
      }
    }
  }
}
