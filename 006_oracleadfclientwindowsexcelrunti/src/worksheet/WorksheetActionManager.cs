/*
 * Runs worksheet methods for one RuntimeWorksheet: Invoke routes UpSync, DownSync and
 * DisplayErrors actions. UpSync prepares the binding container and form lists, then moves cell
 * component data and cached attribute data into the model. When anything changed, it marks the
 * action set for SyncModel and restores the change indicator from the cache. DownSync writes model
 * data to the sheet and gives the worksheet cache the cached attribute bindings and change
 * indicator binding. InitializeCachedAttributes fills that shared state; until it runs, the change
 * indicator is null and the attribute map is empty.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.worksheet;

/// <summary>
/// Worksheet action manager
/// </summary>
internal sealed class WorksheetActionManager
{
    #region Fields

    /// <summary>
    /// Binding resolved by InitializeCachedAttributes; stays null when the definition names no
    /// change indicator attribute, and then UpSync restores no change indicator value.
    /// </summary>
    private CtrlAttrsBinding m_changeIndicator;

    /// <summary>
    /// Cached attribute bindings keyed by binding Id; only rebuilt when the definition lists at
    /// least one cached attribute, so an empty or null list leaves earlier entries in place.
    /// </summary>
    private readonly Dictionary<string, CtrlAttrsBinding> m_cachedAttrs = [];

    private readonly RuntimeWorksheet m_runtimeWorksheet;

    /// <summary>Constructor</summary>
    /// <param name="runtimeWorksheet">The runtime worksheet</param>
    internal WorksheetActionManager(RuntimeWorksheet runtimeWorksheet)
    {
        if (runtimeWorksheet == null)
        {
            throw new ArgumentNullException("runtimeWorksheet");
        }
        m_runtimeWorksheet = runtimeWorksheet;
    }

    /// <summary>Invokes a given worksheet method</summary>
    /// <param name="rtAction">The worksheet method to invoke</param>
    /// <returns>ActionResult to continue or cancel</returns>
    internal RTAction.ActionResult Invoke(RTAction rtAction)
    {
        // A null action is reported as success rather than treated as an error.
        if (rtAction == null)
        {
            return RTAction.ActionResult.Succeeded;
        }
        // Non-worksheet actions, and worksheet methods of any other type, fall through to
        // Succeeded without doing anything.
        if (rtAction is RTWorksheetMethod)
        {
            RTWorksheetMethod method = rtAction as RTWorksheetMethod;
            if (method.WorksheetMethod.Method == WorksheetMethodType.UpSync)
            {
                return UpSync(method);
            }
            else if (method.WorksheetMethod.Method == WorksheetMethodType.DownSync)
            {
                return DownSync(method);
            }
            else if (method.WorksheetMethod.Method == WorksheetMethodType.DisplayErrors)
            {
                return m_runtimeWorksheet.ErrorsComponents.DisplayWorksheetErrors(rtAction);
            }
        }
        return RTAction.ActionResult.Succeeded;
    }

    private RTAction.ActionResult UpSync(RTWorksheetMethod method)
    {
        // On an unpopulated container, Populate runs before form lists are initialized; on a
        // populated one, lists are initialized first and SyncModel runs afterwards.
        if (!m_runtimeWorksheet.BindingContainer.IsPopulated)
        {
            m_runtimeWorksheet.BindingContainer.Populate();
            m_runtimeWorksheet.ListManager.InitializeFormLists();
        }
        else
        {
            m_runtimeWorksheet.ListManager.InitializeFormLists();
            m_runtimeWorksheet.BindingContainer.SyncModel(true);
        }
        return TransferSheetDataToModel(method);
    }

    private RTAction.ActionResult DownSync(RTWorksheetMethod method)
    {
        return TransferModelDataToSheet(method);
    }

    /// <summary>
    /// Transfers data from worksheet to component model
    /// </summary>
    /// <param name="wsMethod">Worksheet method</param>
    /// <returns>ActionResult to continue or cancel</returns>
    private RTAction.ActionResult TransferSheetDataToModel(RTWorksheetMethod wsMethod)
    {
        Logger.CommonLogger.LogVerbose("Transferring data from worksheet for: {0}", wsMethod);

        RTActionCollection actionSet = wsMethod.ActionSet;

        bool isSomethingChanged = false;

        // The |= keeps both transfers running: cached attribute data is still transferred even
        // when cell components already reported a change.
        isSomethingChanged |= m_runtimeWorksheet.ComponentManager.CellComponents.
                          TransferSheetDataToModel(true);

        RuntimeWorksheetCache cache = m_runtimeWorksheet.WorksheetCache;
        if (cache != null && cache.HasCachedAttributeData)
        {
            isSomethingChanged |= cache.TransferCachedAttributeDataToModel(m_runtimeWorksheet);
        }

        if (isSomethingChanged)
        {
            // On UpSync perform SyncModel afterwards, in case columns are out of order, for
            // example sorting is based on column 2 followed by column 1
            actionSet.NeedsSyncModel = true;

            // The change indicator is only set when data changed, a binding exists, and the cache
            // holds a non-empty value for its Id.
            if (cache != null && m_changeIndicator != null)
            {
                string changeIndicatorValue = cache.GetChangeIndicatorValue(m_changeIndicator.Id);
                // Set the value only if it was persisted in the cache previously
                if (!string.IsNullOrEmpty(changeIndicatorValue))
                {
                    m_changeIndicator.SetChangeIndicator(changeIndicatorValue);
                }
            }
        }

        return RTAction.ActionResult.Succeeded;
    }

    /// <summary>
    /// Transfers data from component model to worksheet
    /// </summary>
    /// <param name="wsMethod">Worksheet method</param>
    /// <returns>ActionResult to continue or cancel</returns>
    private RTAction.ActionResult TransferModelDataToSheet(RTWorksheetMethod wsMethod)
    {
        Logger.CommonLogger.LogVerbose("Transferring data to worksheet for: {0}", wsMethod);

        m_runtimeWorksheet.ComponentManager.CellComponents.TransferModelDataToSheet();

        RuntimeWorksheetCache cache = m_runtimeWorksheet.WorksheetCache;

        // Without a worksheet cache, neither the attribute map nor the change indicator binding is
        // handed over.
        if (cache != null)
        {
            cache.SetCachedAttributeData(m_cachedAttrs);
            cache.SetChangeIndicatorValue(m_changeIndicator);
        }

        return RTAction.ActionResult.Succeeded;
    }

    /// <summary>
    /// Initialize cached attributes and change indicator binding
    /// </summary>
    internal void InitializeCachedAttributes()
    {
        AttributeBindingID changeIndicatorAttrID = m_runtimeWorksheet.WorksheetDef.RowData.
            ChangeIndicatorAttributeID;
        // A null ID object or an empty ID means no change indicator; a non-empty ID that does not
        // resolve to a CtrlAttrsBinding throws.
        if (changeIndicatorAttrID != null &&
            !string.IsNullOrEmpty(changeIndicatorAttrID.ID))
        {
            m_changeIndicator = m_runtimeWorksheet.BindingContainer.FindControlBinding(changeIndicatorAttrID.ID)
                            as CtrlAttrsBinding;
            if (m_changeIndicator == null)
            {
                throw new RTErrors.ComponentsAttributeNotFoundException(changeIndicatorAttrID.ID);
            }
        }

        CachedAttribute[] cachedAttrs = m_runtimeWorksheet.WorksheetDef.RowData.CachedAttributes;
        if (cachedAttrs !=null && cachedAttrs.Length !=0)
        {
            // If a later lookup throws, the map is left cleared and only partly refilled.
            m_cachedAttrs.Clear();

            foreach (CachedAttribute attr in cachedAttrs)
            {
                CtrlAttrsBinding ctrlAttrs = m_runtimeWorksheet.BindingContainer.
                                FindControlBinding(attr.AttributeID.ID) as CtrlAttrsBinding;
                if (ctrlAttrs == null)
                {
                    throw new RTErrors.ComponentsAttributeNotFoundException(attr.AttributeID.ID);
                }

                // Dictionary.Add throws on a duplicate key, so two cached attributes resolving to
                // the same binding Id make initialization fail.
                m_cachedAttrs.Add(ctrlAttrs.Id, ctrlAttrs);
            }
        }
    }
    #endregion Methods
}
