/*
 * Holds the string ids of the palette items and maps a component definition cache to its id.
 * GetIdFromCompDefCache tests the cache's runtime type in a fixed order and returns the id of the
 * first match. ComponentFactory compares these ids with exact string equality to choose the
 * concrete component. WorksheetRibbonCommand has an id but no cache type that maps to it here.
 */
using System;
using oracle.adf.client.windows.excel.common.compdef.cache;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// Provides the PaletteItemId values that identify palette items,
    /// and the PaletteItemId associated with a given CompDefCache.
    /// </summary>
    internal static class PaletteItemId
    {
        internal const string CellInputText = "CellInputText";
        internal const string CellInputDate = "CellInputDate";
        internal const string CellOutputText = "CellOutputText";
        /// <summary>
        /// The stored value "Image" differs from the constant's name, and any lookup by id must use
        /// this value.
        /// </summary>
        internal const string CellImage = "Image";
        internal const string CellLabel = "CellLabel";
        /// <summary>
        /// The value "CellListOfValues" differs from the constant's name.
        /// </summary>
        internal const string CellList = "CellListOfValues";
        internal const string ReadOnlyTreeTable = "ReadOnlyTreeTable";
        internal const string Table = "Table";
        internal const string WorksheetRibbonCommand = "WorksheetRibbonCommand";

        internal static string GetIdFromCompDefCache(CompDefCache defCache)
        {
            if (defCache == null)
            {
                throw new ArgumentNullException("defCache");
            }

            // The first matching test wins, so if one listed cache type derives from another, the
            // derived type must be tested first.
            if (defCache is TableDefCache)
            {
                return Table;
            }

            if (defCache is CellImageDefCache)
            {
                return CellImage;
            }

            if (defCache is CellInputDateDefCache)
            {
                return CellInputDate;
            }

            if (defCache is CellInputTextDefCache)
            {
                return CellInputText;
            }

            if (defCache is CellLabelDefCache)
            {
                return CellLabel;
            }

            if (defCache is CellListDefCache)
            {
                return CellList;
            }

            if (defCache is CellOutputTextDefCache)
            {
                return CellOutputText;
            }

            if (defCache is ReadOnlyTableDefCache)
            {
                return ReadOnlyTreeTable;
            }

            // A cache type with no test above lands here, so adding a new component type needs a
            // branch here and a matching branch in ComponentFactory.
            throw new NotSupportedException("Unexpected CompDefCache type: " + defCache.GetType());
        }
    }
}
