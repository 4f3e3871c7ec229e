/*
 * Maps each data-binding kind to the palette of worksheet components that may be bound to it. The
 * static Map is built once and keyed by lower-case binding kind. Each of its values comes from
 * UIComponentList.CreatePaletteList applied to a set of component descriptors, and
 * GetComponentList is the only way to read it.
 */
using System;
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    class BindingComponentMap
    {
        internal static List<UIComponentPaletteItem> GetComponentList(String bindingType)
        {
            // Null or empty input is rejected before the lookup.
            if (string.IsNullOrEmpty(bindingType))
            {
              throw new ArgumentException("bindingType cannot be empty/null");
            }
            List<UIComponentPaletteItem> list;
            // The key is lower-cased, so "Tree" and "tree" find the same entry. The list returned
            // is the one stored in Map, shared by every caller.
            if (Map.TryGetValue(bindingType.ToLower(), out list))
            {
              return list;
            }
            // Any kind other than the six keys in Map raises NotSupportedException rather than
            // returning an empty list.
            throw new NotSupportedException("bindingType=" + bindingType);
        }

        #region private methods
        private static List<UIComponentPaletteItem> GetList(
            params UIComponentItemDescriptor[] descriptors)
        {
          return UIComponentList.CreatePaletteList(descriptors);
        }
        #endregion

        #region internal maps

        /// <summary>
        /// Keys must be lower-case to match the lookup; a mixed-case key would never be found.
        /// </summary>
        static readonly Dictionary<string, List<UIComponentPaletteItem>> Map =
            new Dictionary<String, List<UIComponentPaletteItem>>()
        {
            {
                "attributevalues",
                    GetList(
                    UIComponentList.DescriptorCellInputText,
                    UIComponentList.DescriptorCellOutputText,
                    UIComponentList.DescriptorLabel)
            },
            {
                "list",
                    GetList(
                        UIComponentList.DescriptorListOfValues,
                        UIComponentList.DescriptorLabel)
            },
            {
                "navigationlist",
                    GetList(
                        UIComponentList.DescriptorListOfValues,
                        UIComponentList.DescriptorLabel)
            },
            {
                "action",
                    GetList(
                        UIComponentList.DescriptorButton,
                        UIComponentList.DescriptorRibbonCommand)
            },
            {
                "methodaction",
                    GetList(
                        UIComponentList.DescriptorButton,
                        UIComponentList.DescriptorRibbonCommand)
            },
            {
                "tree",
                    GetList(
                        UIComponentList.DescriptorReadOnlyTreeTable,
                        UIComponentList.DescriptorTable)
            }
        };

        #endregion

    }
}
