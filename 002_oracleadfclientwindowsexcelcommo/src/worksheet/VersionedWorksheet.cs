/*
 * Keeps a version string in one cell of a worksheet and uses it to tell whether the sheet matches
 * an expected version. Every access resolves the cell address afresh and reads its value as text.
 * An empty cell or "0" counts as unset; it is replaced with a default, which is written back.
 * CheckVersionAndClear builds on this: when the versions differ, it clears the whole sheet and
 * stamps the expected version.
 */
using System;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common.worksheet
{
    /// <summary>
    /// A worksheet wrapper that provides a version associated with SDO.
    /// </summary>
    /// <remarks>
	/// This is not designed to be extendable beyond this API.
    /// </remarks>
    public sealed class VersionedWorksheet 
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionedWorksheet"/> class.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="versionNumberCellAddr"> The address of VersionCell </param>
        public VersionedWorksheet( ExcelWorksheet worksheet, String versionNumberCellAddr )
        {
            // Both arguments are checked before they are stored, because VersionCell, used just
            // below, needs both the worksheet and the address.
            if ( worksheet == null )
            {
                throw new ArgumentNullException("worksheet");
            }
            if ( versionNumberCellAddr == null )
            {
                throw new ArgumentNullException("versionNumberCellAddr");
            }

            Worksheet = worksheet;
            VersionCellAddress = versionNumberCellAddr;

            // Only a single-cell address is accepted, so the version is always one value; a range
            // such as A1:B2 fails here.
            if ( !VersionCell.IsSingleCell )
            {
                throw new ArgumentException("address is not a single cell: " + VersionCellAddress);
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Checks the and set version.
        /// </summary>
        /// <param name="expectedVersion">The expected version.</param>
        /// <returns></returns>
        public bool CheckAndSetVersion( String expectedVersion )
        {
            // The set happens here: an empty or "0" cell is first overwritten with "1". Example:
            // with an empty cell, expected "1" returns true; expected "2" returns false, but the
            // cell now holds "1".
            String currVersion = GetVersion("1");
            if (currVersion.Equals(expectedVersion))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks the version and clear.
        /// </summary>
        /// <param name="expectedVersion">The expected version.</param>
        /// <remarks>If versions doesn't match it clears the SheetAndSetsVersion</remarks>
        public void CheckVersionAndClear( String expectedVersion )
        {
            String currVersion = GetVersion("1");
            // An empty cell counts as version "1" here, so expecting "1" on a fresh sheet clears
            // nothing.
            if ( !expectedVersion.Equals(currVersion) )
            {
                Worksheet.Clear();
                // SetVersion runs after Clear, so the expected version is the last value written
                // to the cell.
                SetVersion(expectedVersion);
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <returns>The Version</returns>
        public String GetVersion()
        {
            Object cellValue = VersionCell.GetCellValue();
            // A non-string cell value is turned into text with ToString; an empty cell gives an
            // empty string, never null.
            return cellValue == null ? String.Empty : cellValue.ToString();
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <param name="defaultVer">The default version.</param>
        /// <returns>The version </returns>
        public String GetVersion(String defaultVer)
        {
            String version = GetVersion();
            // Example: a cell holding "0" returns defaultVer and writes it. If defaultVer is null,
            // an empty string is written but null is returned.
            if (String.IsNullOrEmpty(version) || version.Equals("0"))
            {
                version = defaultVer;
                SetVersion(version);
            }
            return version;
        }
        /// <summary>
        /// Sets the version.
        /// </summary>
        /// <param name="version">The version.</param>
        public void SetVersion(String version)
        {
            // Null is written as an empty string, which later reads treat as unset.
            String ver = version == null ? String.Empty : version;

            VersionCell.SetValue(ver);
            Logger.CommonLogger.LogVerbose("Set version for worksheet: {0} at address: {1} to value: {2}", Worksheet.Name, VersionCellAddress, ver);
        }

        #endregion

        #region Private Properties

        private ExcelWorksheet Worksheet { get; set; }
        private String VersionCellAddress { get; set; }

        /// <summary>
        /// Returns the corresponding VersionCell.
        /// </summary>
        /// <value>The version cell.</value>
        private ExcelRange VersionCell
        {
            get
            {
                // The range is fetched on each access and is not cached.
                return Worksheet.GetRange(VersionCellAddress);
            }
        }

        #endregion
    }
}
