/*
 * Holds one process-wide current context, so code without a designer reference, such as dialogs,
 * can reach the active WorkbookDesigner. Current is read and written under a lock, while the two
 * static component slots have no locking.
 */
using oracle.adf.client.windows.excel.common.compdef;


namespace oracle.adf.client.windows.excel.designtime
{
  public sealed class DTWorkbookContext
  {
    private static volatile DTWorkbookContext s_instance;
    private static readonly object s_lock = new object();

    private WorkbookDesigner m_designer;

    public DTWorkbookContext(WorkbookDesigner designer)
    {
      this.m_designer = designer;
    }

    public static DTWorkbookContext Current
    {
      get
      {
        lock (DTWorkbookContext.s_lock)
        {
          return DTWorkbookContext.s_instance;
        }
      }
      set
      {
        lock (DTWorkbookContext.s_lock)
        {
          DTWorkbookContext.s_instance = value;
        }
      }
    }

    /// <summary>
    /// Hack: This is not a great idea, bu the nature of the excel interop calls,
    /// we need some sort of a static reference to the designer for form dialog calls
    /// </summary>
    internal static WorkbookDesigner Designer
    {
      get
      {
        // Current must be set before this is read; otherwise the member access on null throws.
        return DTWorkbookContext.Current.m_designer;
      }
    }

    /// <summary>
    /// Static slot with no locking, shared by all workbooks in the process.
    /// </summary>
    internal static TableComponent TableBeingEdited
    {
      get;
      set;
    }

    /// <summary>
    /// Hack for Task: 5027992 In dialog we are not able to initialize the textbox with currentproperty 
    /// because cell becomes read only
    /// </summary>
    internal static CellComponent ComponentBeingInserted
    {
      get;
      set;
    }
  }
}
