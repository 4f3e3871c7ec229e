/*
 * Creates design-time worksheet components by type name and wires each one to the workbook
 * designer given at construction. An existing component is rebuilt from a metadata sheet row,
 * keyed by its ElementType, and then receives that row. A new component comes from a palette item,
 * keyed by its Name. Both paths go through CreateComponentObject, so the designer is always set
 * before a component is returned.
 */
using System;
using oracle.adf.client.windows.excel.common.uimetadata;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    sealed class ComponentFactory
    {
        #region Internal methods
        internal DTComponent GetComponent(MetadataSheetRow mdRow)
        {
            if(null == mdRow)
            {
                throw new ArgumentNullException("md");
            }
            // The created object must be a DTWorksheetComponent for the row to be attached; any
            // other type fails the cast with InvalidCastException.
            DTWorksheetComponent component =
                (DTWorksheetComponent)CreateComponentObject(mdRow.ElementType);
            component.SetMetadataRow(mdRow);

            return component;
        }

        internal DTComponent GetComponent(UIComponentPaletteItem item)
        {
            if(null == item)
            {
                throw new ArgumentNullException("item");
            }
            return CreateComponentObject(item.Name);
        }

        #endregion

        #region Private members

        private DTComponent CreateComponentObject(String componentType)
        {
            DTComponent dtComp = null;

            // Names are matched exactly and case-sensitively; e.g. "Table" gives DTEditableTable,
            // while "ReadOnlyTreeTable" gives DTReadOnlyTable.
            switch (componentType)
            {
                case "CellInputText":
                    dtComp = new DTInputText();
                    break;
                case "CellOutputText":
                    dtComp = new DTOutputText();
                    break;
                case "ReadOnlyTreeTable":
                    dtComp = new DTReadOnlyTable();
                    break;
                case "Table":
                    dtComp = new DTEditableTable();
                    break;
                case "Button":
                    dtComp = new DTButton();
                    break;
                case "CellLabel":
                    dtComp = new DTLabel();
                    break;
                case "CellListOfValues":
                    dtComp = new DTList();
                    break;
                case "WorksheetRibbonCommand":
                    dtComp = new DTRibbonCommand();
                    break;
                default:
                    break;
            }
            // An unknown or null name leaves dtComp null and raises NotSupportedException naming
            // the value.
            if (dtComp == null)
            {
                throw new NotSupportedException("Unexpected element type: " +
                                            componentType);
            }
            // Every component leaves here with the factory's designer attached, so callers never
            // have to set it.
            dtComp.SetWorkbookDesigner(m_designer);
            return dtComp;
        }

        #endregion

        #region Constructor

        internal ComponentFactory(WorkbookDesigner designer)
        {
            m_designer = designer;
        }

        /// <summary>
        /// Shared by every component this factory creates; it is null if the constructor was given
        /// null.
        /// </summary>
        private WorkbookDesigner m_designer;

        #endregion

    }
}
