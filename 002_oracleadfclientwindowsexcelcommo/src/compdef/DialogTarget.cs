namespace oracle.adf.client.windows.excel.common.compdef
{
	/// <summary>
	/// Location of dialogs.
	/// </summary>
	public enum DialogTarget
	{
		/// <summary>
		/// Popup dialogs will show up on the toplevel as long as it is restricted
		/// to this process - that is, it might be on another monitor.  This is the
		/// default behaviour.
		/// </summary>
		Popup,

		/// <summary>
		/// Task Pane Panels will display dialogs now as well.
		/// </summary>
		TaskPane
	}
}
