using System.Collections.Generic;


namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// Encapsulates the functionality of UpdatableSynchronizedRow
    /// </summary>
    public interface IRowContainer
    {
        /// <summary>
        /// Gets the current row of this IRowContainer instance. Values used by the
        /// IRowContainer must be taken from the current row.
        /// <para>If you want to set a different set of attributes in the IRowContainer then
        /// you must call setCurrentRow(int iRow) after adding the
        /// row to the List. Note that the last row of the table is the one that will eventually
        /// be used to update the attributes of this IAttributeContainer.</para>
        /// <para><c>-1</c> indicates that there is no current row.</para>
        /// </summary>
        int CurrentRow { get; }

        /// <summary>
        /// Gets the current row key of teh IRowContainer. Values in the
        /// attribute container must be taken from the row with this
        /// current key.
        /// <para>If you want to set a different set of attributes in the IRowContainer then
        /// you must call setCurrentRow(int iRow) after adding the
        /// row to the List. Note that the last row of the table is the one that will eventually
        /// be used to update the attributes of this IRowContainer.</para>
        /// <para>The special value RowKey.CURRENT_ROW_KEY indicates 
        /// that there is no current row.</para>
        /// </summary>
        string CurrentRowKey { get; }

        /// <summary>
        /// Gets the number of rows in this container
        /// </summary>
        int RowCount { get; }

        /// <summary>
        /// Sets the current row. 
        /// </summary>
        /// <param name="iRow">The new current row index.  Quietly ignores refresh requests if 
        /// iRow argument is -1 and the current row is already -1.
        /// </param>
        /// <param name="onlyIfChanged">if true this method call will have no effect if iRow is the same as the current row.</param>
        /// <returns>true if the set of available attribute in this IRowContainer 
        /// changes (may be because the new row index is different and 
        /// attributes change depending on type of row)</returns>
        bool SetCurrentRow(int iRow, bool onlyIfChanged);

        /// <summary>
        /// Sets the current row if the current row key is different from rowKey and returns true if
        /// the set of available attribute changed (this can happen when the 
        /// attribute container has multiple IRowContainer objects and the current
        /// IRowContainer object has changed).
        /// <para>If the current row key is same as suggested by rowKey then the method takes no action</para>
        /// </summary>
        /// <param name="rowKey">The row key to uniquely identify this row.</param>
        /// <param name="onlyIfChanged">if true this method call will have no effect if rowKey is the same as the current row key.</param>
        /// <returns>true if the attributes in this IRowContainer object changes due
        /// to a different rowKey.</returns>
        bool SetCurrentRowByRowKey(string rowKey, bool onlyIfChanged);
    }
}
