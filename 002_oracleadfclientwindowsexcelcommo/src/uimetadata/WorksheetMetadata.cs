/*
 * Wraps one metadata sheet row that describes a worksheet. The Worksheet definition is
 * deserialized lazily on first read and serialized again on every assignment. Alongside it, the
 * object keeps an in-memory list of component metadata, which callers fill with AddComponent and
 * search by id with FindComponent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.res;

namespace oracle.adf.client.windows.excel.common.uimetadata
{
  [SupportsConfigValidationAttribute()]
  public sealed class WorksheetMetadata : MetadataSheetRow
  {
    /// <summary>
    /// Wraps an existing row and leaves ElementType as the row already has it, unlike the public
    /// constructor.
    /// </summary>
    internal WorksheetMetadata(MetadataSheetRow mdRow)
      : base(mdRow)
    {
    }

    public WorksheetMetadata(UIMetadataMgr metadataManager)
      : base(metadataManager)
    {
      // New rows are tagged as worksheet elements so they can be told apart from other metadata
      // rows.
      this.ElementType = "Worksheet";
    }

    /// <summary>
    /// Gets/sets the deserialized Worksheet compdef xml.
    /// </summary>
    [NoValidationRulesAttribute("see xml.Worksheet")]
    public Worksheet Worksheet
    {
      get
      {
        // Deserialization runs only while the cache is null, so later reads return the same
        // object. Changes made to that object are not written back until the setter is called. A
        // null result leaves the cache empty, so the next read tries again.
        if (this.m_sheet == null)
        {
          this.m_sheet = DeserializeMetadata(typeof(Worksheet)) as Worksheet;
        }
        return this.m_sheet;
      }
      set
      {
        this.m_sheet = value;
        // Serializes right away so the stored row always matches the cached object.
        SerializeMetadata(this.m_sheet);
      }
    }

    public WorksheetComponentMetadata[] Components
    {
      get
      {
        // Returns a copy, so callers cannot add or remove components except through AddComponent.
        return this.m_components.ToArray();
      }
    }

    /// <summary>
    /// Finds the component with the given id.
    /// </summary>
    /// <param name="componentID"></param>
    /// <returns></returns>
    internal WorksheetComponentMetadata FindComponent(string componentID)
    {
      // A null or empty id never matches, even if a component has an empty Id.
      if (String.IsNullOrEmpty(componentID))
        return null;

      // Linear, case-sensitive search. When ids repeat, the component added first wins.
      foreach (WorksheetComponentMetadata comp in this.m_components)
        if (componentID.Equals(comp.Id))
          return comp;

      return null;
    }

    /// <param name="component"></param>
    internal void AddComponent(WorksheetComponentMetadata component)
    {
      // Nothing checks for duplicate ids or null entries here.
      this.m_components.Add(component);
    }

    private Worksheet m_sheet;
    private List<WorksheetComponentMetadata> m_components = new List<WorksheetComponentMetadata>();
  }
}
