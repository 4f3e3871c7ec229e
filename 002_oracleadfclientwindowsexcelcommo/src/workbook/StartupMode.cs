namespace oracle.adf.client.windows.excel.common.workbook
{
    /// <summary>
    /// Provides the supported worksheet startup modes.
    /// </summary>
    public enum StartupMode
	{
		/// <summary> 
		/// Indicates that no worksheet startup mode is provided. Please do not use.
		/// </summary>
		None,

        /// <summary> 
        /// Indicates that the worksheet start_mode is Designtime.
        /// </summary>
        Designtime,

        /// <summary> 
        /// Indicates that the worksheet start_mode is Test.
        /// </summary>
        Test,

        /// <summary> 
        /// Indicates that the worksheet start_mode is Runtime.
        /// </summary>
        Runtime
	}
}
