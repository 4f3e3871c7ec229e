namespace oracle.adf.client.windows.excel.common.compdef
{
	/// <summary>
	/// Display modes of the action set status bar.
	/// </summary>
	public enum ActionSetStatusMode
	{
		/// <summary>
		/// Let Excel decide whether the both bars or only the main bar would be displayed.
		/// </summary>
		Automatic,

		/// <summary>
		/// Display both the main bar and the detail bar always.
		/// </summary>
		BothBarsAlways,

		/// <summary>
		/// Display only the main bar.
		/// </summary>
		MainBarOnly,

		/// <summary>
		/// Only the detail bar will be displayed.
		/// </summary>
		DetailBarOnly,

		/// <summary>
		/// Display only the main message text.
		/// </summary>
		MainMessageOnly
	}
}
