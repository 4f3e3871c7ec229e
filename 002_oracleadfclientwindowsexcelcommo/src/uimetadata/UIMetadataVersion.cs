using System;

namespace oracle.adf.client.windows.excel.common.uimetadata
{
	/// <summary>
	/// Versions of the UIMetadata schema - used in serialization.
	/// </summary>
	static class UIMetadataVersion
	{
		/// <summary>
		/// The current version for UIMetadata - must match the version in the schema file.
		/// </summary>
		internal const String CurrentSchemaVersion = "15"; // The schema version - string so it matches with that in metadata.xsd/worksheetMetadata.xsd

		/// <summary>
		/// A special version of unknown schema - used as the lower bound for equality comparisons.
		/// </summary>
		internal const String UnknownSchemaVersion = "unknown";
	}
}
