/*
 * Abstract root of the serialized component classes; the XmlInclude list lets XmlSerializer read
 * and write those subclasses through a ComponentBase reference. It implements IComponent so
 * components can sit in a property grid with a site and a Disposed event. It also adds a shared
 * Annotation attribute.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
  /// <summary>
  /// Base class for XML schema classes.
  /// </summary>
  [XmlInclude(typeof(CacheDataContext))]
  [XmlInclude(typeof(TableComponent))]
  [XmlInclude(typeof(EditableTable))]
  [XmlInclude(typeof(WorkSheetComponent))]
  [XmlInclude(typeof(WorksheetMenuItem))]
  [ValidationComment("validation not supported - abstract class")]
  [XmlInclude(typeof(CellComponent))]
  [XmlInclude(typeof(Table))]
  [XmlInclude(typeof(ReadOnlyTreeTable))]
  [XmlInclude(typeof(StyledCellComponent))]
  [XmlInclude(typeof(WorksheetEvent))]
  [XmlInclude(typeof(Worksheet))]
  [XmlInclude(typeof(Workbook))]
  [SupportsConfigValidation(false)]
  public abstract class ComponentBase : IComponent
  {
    private EventHandler DisposedEvent;
    private ISite m_site;
    [LocalizedDescription("Common.Annotation")]
    [LocalizedCategory("Design")]
    [SupportsConfigValidation(false)]
    [XmlAttribute]
    public string Annotation { get; set; }

    /// <summary>
    /// Handlers are added and removed in a compare-and-swap loop. The combined delegate is stored
    /// only if the field still holds the value that was read; otherwise the loop retries, so
    /// concurrent subscribers are not lost.
    /// </summary>
    public event EventHandler Disposed
    {
      add {
        EventHandler oldHandler;
        EventHandler newHandler;
        do {
          oldHandler = this.DisposedEvent;
          newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
        } while (System.Threading.Interlocked.CompareExchange(
          ref this.DisposedEvent, newHandler, oldHandler) != oldHandler);
      }
      remove {
        EventHandler oldHandler;
        EventHandler newHandler;
        do {
          oldHandler = this.DisposedEvent;
          newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
        } while (System.Threading.Interlocked.CompareExchange(
          ref this.DisposedEvent, newHandler, oldHandler) != oldHandler);
      }
    }

    [XmlIgnore]
    [SupportsConfigValidation(false)]
    [Browsable(false)]
    public ISite Site
    {
      get { return m_site; }
      set
      {
        m_site = value;
      }
    }
    
    /// <summary>
    /// Dispose only raises Disposed, passing this component, and releases nothing itself; with no
    /// subscribers it does nothing.
    /// </summary>
    public void Dispose()
    {
      if (DisposedEvent != null)
      {
        DisposedEvent.Invoke(this, EventArgs.Empty);
      }
    }
  }
}
