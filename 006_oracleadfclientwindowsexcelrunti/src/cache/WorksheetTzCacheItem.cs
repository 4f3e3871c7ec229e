/*
 * Reads and writes whether a worksheet is sensitive to time zones, kept in a worksheet-linked
 * cache row after the link column. The value is stored as a type code plus the name of the
 * TzSensitivity member, is loaded lazily on first read, and defaults to No when nothing
 * is stored. Setting it changes only the in-memory copy; Save always writes it back.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
	/// <summary>
	///   Self manipulating cache item that can allow basic read/write functionality against the ADFdi RT cache entries
	///   for Worksheet Time Zone cache information.
	/// </summary>
	internal sealed class WorksheetTzCacheItem : WorksheetLinkedCacheItem
	{
		/// <summary>
		/// The type code paired with the value; Load rejects an entry that carries any other code.
		/// </summary>
		private const string TypeCodeTzSensitivity = "TzSensitivity";

		internal const string ItemType = "Worksheet_TimeZone_Data"; // Don't localize

		// Worksheet Link is in column 2
		private const int ContentStartColumn = 3; // TzSensitivity serialized

		/// <summary>
		///   Package private constructor for creation by WorksheetCache.
		/// </summary>
		internal WorksheetTzCacheItem(ExcelRange itemRow)
			: base(itemRow)
		{
			// The default for a new item. Load replaces it, so it only lasts until the first read.
			InternalTzSensitivity = TzSensitivity.No;
		}

		/// <summary>
		///   Gets/sets the TzSensitivity value.  The value may or may not be initially or really available.  If the values
		///   is unavailable, it will return a cache-miss with GetValue()
		/// </summary>
		/// <remark>
		///   The succeeding values will be saved to cache.
		/// </remark>
		internal TzSensitivity TzSensitivity
		{
			get
			{
				// Loads only once per instance; later reads return the in-memory value.
				if (!IsLoaded)
				{
					Load();
				}
				return InternalTzSensitivity;
			}
			set { InternalTzSensitivity = value; IsLoaded = true; }
		}

		#region --- RowStorageItem implementation ---

		protected override int FirstContentColumn
		{
			get { return ContentStartColumn; }
		}

		/// <summary>
		/// Attempts to read the cached Tz Sensitivity info.
		/// </summary>
		protected override void Load()
		{
			string typeCode = null;
			string serializedVal = null;
			// With no readable entry the value falls back to No, and the item still
			// counts as loaded.
			if (FirstAtom.Read(ref typeCode, ref serializedVal))
			{
				this.InternalTzSensitivity = ParseSerializedValue(typeCode, serializedVal);
				Logger.CommonLogger.LogVerbose("read value from cache for time zone sensitivity: {0}",
					this.InternalTzSensitivity);
			}
			else
			{
				this.InternalTzSensitivity = TzSensitivity.No;
				Logger.CommonLogger.LogVerbose("did not read value from cache for time zone sensitivity, " +
					"set to: {0}", this.InternalTzSensitivity);
			}
			this.IsLoaded = true;
		}

		/// <summary>
		///   Attempts to parse the type and serialized value passed in.
		/// </summary>
		/// <returns>the parsed value</returns>
		/// <exception cref="System.NotImplementedException">throws if typeCode is unknown.</exception>
		private TzSensitivity ParseSerializedValue(string typeCode, string serializedVal)
		{
			// The accepted strings are the enum member names produced by ToSerializedString, so
			// renaming a member makes entries already stored fail to parse. An empty value counts
			// as No, and any unknown name or type code throws NotImplementedException.
			if (TypeCodeTzSensitivity.Equals(typeCode))
			{
				if (String.IsNullOrEmpty(serializedVal) || 
					serializedVal.Equals(ToSerializedString(TzSensitivity.No)))
				{
					return TzSensitivity.No;
				}
				else
				{
					if (serializedVal.Equals(ToSerializedString(TzSensitivity.Yes)))
					{
						return TzSensitivity.Yes;
					}
					if (serializedVal.Equals(ToSerializedString(TzSensitivity.Unknown)))
					{
						return TzSensitivity.Unknown;
					}
					throw new NotImplementedException(
							"unknown time zone sensitivity value: " + serializedVal);
				}
			}
			else
			{
				throw new NotImplementedException("unknown typeCode: " + typeCode);
			}
		}

		protected override void Save()
		{
			TzSensitivity tzs = InternalTzSensitivity;
			// Unlike the workbook item, this never clears the entry: No is written out
			// as its name.
			FirstAtom.Write(TypeCodeTzSensitivity, ToSerializedString(tzs));
		}

		/// <summary>
		/// Enum ToString gives the member name, for example "Unknown"; ParseSerializedValue
		/// compares against exactly these strings.
		/// </summary>
		private string ToSerializedString(TzSensitivity tzs)
		{
			return tzs.ToString();
		}

		#endregion --- RowStorageItem implementation ---

		private TzSensitivity InternalTzSensitivity { get; set; }
	}
}
