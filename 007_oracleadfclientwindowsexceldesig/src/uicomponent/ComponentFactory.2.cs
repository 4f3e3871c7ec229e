using System;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// ComponentFactory
    /// </summary>
    internal sealed class ComponentFactory
    {
        internal DTCellComponent GetCellComponent(oracle.adf.client.windows.excel.common.compdef.cache.CellComponentDefCache defCache)
        {
            if (defCache == null)
            {
                throw new ArgumentNullException("defCache");
            }

            DTCellComponent component = (DTCellComponent)CreateComponentObject(PaletteItemId.GetIdFromCompDefCache(defCache));
            component.SetCompDefCache(defCache);
            return component;
        }

        /// <summary>
        /// Obtains an instance of component based on the UIComponentPaletteItem.
        /// </summary>
        /// <param name="item">Selected UIComponentPaletteItem</param>
        /// <param name="component">Instance of DTComponent based on selection</param>
        /// <returns>True if instantiation is successful, otherwise false</returns>
        internal bool GetComponent(UIComponentPaletteItem item, out DTComponent component)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return CreateNewComponentObject(item.Id, out component);
        }

        /// <summary>
        /// Creates new Instance of the DTComponent. Will throw an exception in event paletteItemId is null.
        /// </summary>
        /// <param name="paletteItemId">Palette Id</param>
        /// <param name="component">Instance of DTComponent based on Palette Id</param>
        /// <returns>True if instantiation is successful</returns>
        private bool CreateNewComponentObject(string paletteItemId, out DTComponent component)
        {
            component = CreateComponentObject(paletteItemId);
            return true;
        }

        /// <summary>
        /// Create ADF Component Object.
        /// </summary>
        /// <param name="paletteItemId">unique ID identifying the palette item name</param>
        /// <returns>
        /// DTComponent
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// Encountered unexpected paletteItemId
        /// </exception>
        private DTComponent CreateComponentObject(string paletteItemId)
        {
            DTComponent newComponent = null;

            if (PaletteItemId.CellInputText.Equals(paletteItemId))
            {
                newComponent = new DTInputText();
            }
            else if (PaletteItemId.CellInputDate.Equals(paletteItemId))
            {
                newComponent = new DTInputDate();
            }
            else if (PaletteItemId.CellOutputText.Equals(paletteItemId))
            {
                newComponent = new DTOutputText();
            }
            else if (PaletteItemId.ReadOnlyTreeTable.Equals(paletteItemId))
            {
                newComponent = new DTReadOnlyTable();
            }
            else if (PaletteItemId.Table.Equals(paletteItemId))
            {
                newComponent = new DTTable();
            }
            else if (PaletteItemId.CellLabel.Equals(paletteItemId))
            {
                newComponent = new DTLabel();
            }
            else if (PaletteItemId.CellList.Equals(paletteItemId))
            {
                newComponent = new DTList();
            }
            else if (PaletteItemId.WorksheetRibbonCommand.Equals(paletteItemId))
            {
                newComponent = new DTRibbonCommand();
            }
            else if (PaletteItemId.CellImage.Equals(paletteItemId))
            {
                newComponent = new DTImage();
            }


            if (newComponent == null)
            {
                throw new NotSupportedException("Unexpected PaletteItemId: " + paletteItemId);
            }

            newComponent.SetWorkbookDesigner(m_designer);
            return newComponent;
        }

        #region constructors
        internal ComponentFactory(WorkbookDesigner designer)
        {
            m_designer = designer;
        }
        #endregion constructors

        #region data members
        private WorkbookDesigner m_designer;
        #endregion data members
    }
}
