namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// An interface to control (get or set) ADFDI client row limit behavior. 
    /// </summary>
    public interface IRowLimit
    {
        /// <summary>
        /// Gets or sets a value indicating whether to return rows when limit exceeds.
        /// </summary>
        /// <value>
        /// <c>true</c> if return rows are limit exceeds; otherwise, <c>false</c>.
        /// </value>
        bool ReturnRowsWhenLimitExceeded { get; set; }

        /// <summary>
        /// Gets or sets the row limit.
        /// </summary>
        /// <value>The row limit.</value>
        int RowLimit { get; set; }
    }
}
