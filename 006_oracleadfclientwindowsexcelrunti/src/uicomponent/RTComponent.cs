/*
 * Abstract base for runtime components. It keeps the worksheet and the metadata row that every
 * component is built from and leaves Id and Bind to subclasses. For clearing, termination, click
 * lookup and pre-action sync it gives no-op or negative defaults, which subclasses override as
 * needed.
 */
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Base class of runtime components
  /// </summary>
  internal abstract class RTComponent : IBindable
  {
    #region public abstract

    abstract public string Id { get;}

    public abstract void Bind();

    #endregion
    
    #region public virtual

    protected RTComponent(DIWorksheet diSheet, MetadataSheetRow mdRow)
    {
      m_diSheet = diSheet;
      m_mdRow = mdRow;
    }

    /// <summary>
    /// Invoke this component with specified action.
    /// </summary>
    /// <param name="rtAction">the action to invoke.</param>
    /// <returns>the result of the invoked action.</returns>
    public virtual RTAction.ActionResult Invoke(RTComponentAction rtAction)
    {
      // provides throw so that incomplete but wired components will fail
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// ClearData is typically issued by the Cancel command.
    /// </summary>
    public virtual void ClearData()
    {
       // do nothing
    }

    /// <summary>
    /// Terminate is typically issued upon unpublishing the sheet,
    /// thus the implementation can release all dependencies.
    /// </summary>
    public virtual void Terminate()
    { }

    #endregion
    
    #region internal virtual

    /// <summary>
    /// The default null reports no clickable component for any range; subclasses that have
    /// double-click actions override it.
    /// </summary>
    internal virtual RTClickableComponent GetClickableComponent(ExcelRange range)
    {
      return null;
    }

    /// <summary>
    /// By default no action requires a synchronization first.
    /// </summary>
    internal virtual bool NeedSyncBeforeAction(RTComponentAction action)
    {
      return false;
    }

    #endregion

    #region data members

    /// <summary>
    /// Subclasses downcast m_mdRow to their own metadata type, so it must keep holding the type
    /// their constructors were given.
    /// </summary>
    internal DIWorksheet m_diSheet;
    internal MetadataSheetRow m_mdRow;
    #endregion
  }
}
