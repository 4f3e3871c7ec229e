/*
 * Finds the palette items that may be offered for a control binding type. GetComponentList rejects
 * a missing type, lowercases it and reads a static table keyed by lowercase names. It returns the
 * list instance stored in the table, so callers share it. An unknown type raises
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.compdef.cache;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// Maps the CompDefCache to List of UIComponentPaletteItem.
    /// </summary>
    internal static class BindingComponentMap
    {
        /// <summary>
        /// Retrieves the list of supported component.
        /// </summary>
        /// <param name="bindingType">Control Binding Type</param>
        /// <returns>List of supported component</returns>
        internal static List<UIComponentPaletteItem> GetComponentList(string bindingType)
        {
            // Null and empty are rejected here, so ToLowerInvariant never sees null; a
            // whitespace-only type passes this check and ends in NotSupportedException.
            if (String.IsNullOrEmpty(bindingType))
            {
                throw new ArgumentException("bindingType cannot be empty/null");
            }

            List<UIComponentPaletteItem> list;
            // Lowercasing lets "MethodAction" match "methodaction", so every key in Map must be
            // written in lowercase.
            if (Map.TryGetValue(bindingType.ToLowerInvariant(), out list))
            {
                return list;
            }

            throw new NotSupportedException("bindingType=" + bindingType);
        }

        /// <summary>
        /// "list" and "navigationlist" hold the same items but in separate list instances.
        /// </summary>
        private static readonly Dictionary<string, List<UIComponentPaletteItem>> Map = new Dictionary<string, List<UIComponentPaletteItem>>
        {
            { "attributevalues", new List<UIComponentPaletteItem>() { UIComponentList.CellInputText, UIComponentList.CellInputDate, UIComponentList.CellOutputText, UIComponentList.CellLabel } },
            { "list", new List<UIComponentPaletteItem>() { UIComponentList.CellListOfValues, UIComponentList.CellLabel } },
            { "navigationlist", new List<UIComponentPaletteItem>() { UIComponentList.CellListOfValues, UIComponentList.CellLabel } },
            { "action", new List<UIComponentPaletteItem>() { UIComponentList.RibbonCommand } },
            { "methodaction", new List<UIComponentPaletteItem>() { UIComponentList.RibbonCommand } },
            { "tree", new List<UIComponentPaletteItem>() { UIComponentList.ReadOnlyTreeTable, UIComponentList.Table } }
        };
    }
}
