/*
 * Wraps one metadata-sheet row that describes an input text cell and gives typed access to its XML
 * description. The CellInputText property deserializes that description lazily and caches it, and
 * every assignment writes it straight back to the row, so the row and the cache stay in step only
 * when changes go through that setter. RemoveReferences edits the double-click action set and
 * saves only when something was actually removed.
 */
using System;

using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.common.uimetadata
{
  /// <summary>
  /// This class represents a worksheet row that describes a cell input text component.
  /// </summary>
  [SupportsConfigValidation]
  public class CellInputTextMetadata : CellMetadataSheetRow
  {
    /// <summary>
    /// Contruct from the given MetadataSheetRow
    /// </summary>
    /// <param name="mdRow">The metadata descriptor row</param>
    public CellInputTextMetadata(MetadataSheetRow mdRow) : base(mdRow) { }


    /// <summary>
    /// Create a new metadata instance
    /// </summary>
    /// <param name="metadataManager">Metadata manager</param>
    /// <param name="origin">Target cell</param>
    public CellInputTextMetadata(UIMetadataMgr metadataManager, ExcelRange origin) : base(metadataManager, origin) 
    { 
      // Only a row created through this constructor gets its element type stamped; the wrapping
      // constructor leaves the type untouched.
      this.ElementType = 
        UIMetadataMgr.ElementTypeCellInputText;
    }

    private CellInputText m_cellInputText = null;

    /// <summary>
    /// Deserialized CellInputText
    /// </summary>
    [NoValidationRules("see CellInputText")]
    public CellInputText CellInputText
    {
      get
      {
        // A null result from DeserializeMetadata is not cached, so the next read tries again; a
        // non-null result is reused until the setter replaces it. The direct cast throws if the
        // deserialized object has another type.
        if (m_cellInputText == null)
        {
          m_cellInputText =
            (CellInputText)DeserializeMetadata(typeof(CellInputText));
        }

        return this.m_cellInputText;
      }


      set
      {
        this.m_cellInputText = value;
        // Because the setter serializes every time, a caller who mutates the object returned by
        // the getter must assign it back for the change to reach the sheet, as RemoveReferences
        // does.
        this.SerializeMetadata(this.m_cellInputText);
      }
    }


    [ValidationComment("wrapper on CellInputText.ComponentID")]
    [SupportsConfigValidation(false)]
    /// <summary>
    /// CellInputText.ComponentId
    /// </summary>
    public override string Id
    {
      get { return this.CellInputText.ComponentID; }
    }

    /// <summary>
    /// Does the input text have any components?
    /// </summary>
    /// <param name="mdRowRemove">Component metadata</param>
    /// <returns>True if there are components</returns>
    public override bool HasComponentReferences(MetadataSheetRow mdRowRemove)
    {
      // Returns true for any argument, so callers always go on to RemoveReferences for this row.
      return true;
    }

    /// <summary>
    /// Removes a reference to an input text
    /// </summary>
    /// <param name="mdRowRemove">Worksheet row</param>
    public override void RemoveReferences(
      MetadataSheetRow mdRowRemove)
    {
      if (mdRowRemove == null)
        throw new ArgumentNullException("mdRowRemove");

      CellInputText xml = this.CellInputText;

      if (xml == null)
        throw new ArgumentException(
          "mdRow has a null xml.CellInputText");

      // The row is rewritten only when the helper reports a change; for example, if the removed
      // component's Id is not in the double-click actions, nothing is serialized.
      if (XmlComponentUtils.RemoveReferenceFromActionSet(
        xml.InputText.DoubleClickActionSet, mdRowRemove.Id))
      {
        this.CellInputText = xml;
      }
    }
  }
}
