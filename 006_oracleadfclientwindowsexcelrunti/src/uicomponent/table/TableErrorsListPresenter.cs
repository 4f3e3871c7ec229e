/*
 * Lists a table's row sync errors. The title and prompt come from resource overrides and the
 * summary is taken once from the table's row errors cache.
 */
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.ctrl;
using oracle.adf.client.windows.excel.runtime.res;

using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
  #region

  #endregion

  /// <summary>
  ///   This class defines the container which contains a list of table errors.
  /// </summary>
  internal sealed class TableErrorsListPresenter : ErrorsListPresenter
  {
    readonly RTTable m_table;
    internal TableErrorsListPresenter(RTTable table,
      RuntimeResourceManager resourceManager)
      : base(resourceManager)
    {
      m_table = table;
      Title = ResourceManager.GetOverride("MESSAGE_DETAILS_TABLE_TITLE");
      Prompt = ResourceManager.GetOverride("MESSAGE_DETAILS_TABLE_PROMPT");
      Summary = m_table.RowErrorsCache.TableStatus;
    }

    /// <summary>
    /// Reads the table's error list through the table on each call, whereas Summary was set only
    /// once in the constructor.
    /// </summary>
    protected override List<SyncErrorMessage> GetErrors()
    {
      return m_table.RowErrorsCache.TableErrors;
    }
  }
}
