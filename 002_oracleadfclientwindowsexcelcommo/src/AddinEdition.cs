namespace oracle.adf.client.windows.excel.common
{
	/// <summary>
	/// Valid values for the solution addin's build.
	/// </summary>
	public enum AddinEdition
	{
		/// <summary>
		/// The addin is the designer build.
		/// </summary>
		Designer,

		/// <summary>
		/// The addin is the runtime build.
		/// </summary>
		Runtime,
		/// <summary>
		/// The addin is the engine build, without design tools.
		/// </summary>
		Engine
	}
}
