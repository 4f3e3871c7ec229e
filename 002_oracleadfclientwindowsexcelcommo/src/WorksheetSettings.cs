/*
 * Exposes a worksheet's settings held in WorksheetMetadata. The Worksheet getter deserializes an
 * object from the metadata, while the page definition is read and written through the metadata's
 * own Worksheet property.
 */
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.common
{
	/// <summary>
	/// A worksheet (aka SDO) settings.
	/// </summary>
	/// <remarks>
	/// It wraps management of the worksheet metadata.
	/// </remarks>
	public class WorksheetSettings
	{
		private WorksheetMetadata m_worksheetMetadata;

		/// <summary>
		/// Initializes a new instance of the <see cref="WorksheetSettings"/> class.
		/// </summary>
		/// <param name="worksheetMD">The worksheet MD.</param>
		public WorksheetSettings(WorksheetMetadata worksheetMD)
		{
			m_worksheetMetadata = worksheetMD;
		}       

		/// <summary>
		/// Gets/Sets pagedef file reprenting this SDO/Page.
		/// </summary>
		public PageDefFile PageDefFile
		{
			get
			{
				return m_worksheetMetadata.Worksheet.PageDef;
			}
			set
			{
				Worksheet worksheet = m_worksheetMetadata.Worksheet;
				worksheet.PageDef = value;
				// Assigning the modified worksheet back runs the metadata's setter, so the change
				// is stored through the metadata instead of relying on the object the getter
				// returned.
				m_worksheetMetadata.Worksheet = worksheet;
			}
		}       

		/// <summary>
		/// Gets/Sets worksheet.
		/// </summary>
		public Worksheet Worksheet
		{
			get
			{
				// The as-cast yields null instead of throwing if deserialization returns another
				// type.
				return m_worksheetMetadata.Deserialize(typeof(Worksheet)) as Worksheet;
			}
			set
			{
				m_worksheetMetadata.Worksheet = value;
			}
		}               
	}
}
