using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using oracle.adf.client.windows;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// Represents a Worksheet that is managed inside the Designer context.  It may have a design and/or
    /// runtime (hosted) context.
    /// 
    /// For now, this is used only for a "Design" environment.
    /// </summary>
    internal sealed class DesignerWorksheet
    {
        #region Designer Worksheet constructors

        /// <summary>
        /// Create an instance for an Excel worksheet.
        /// </summary>
        internal DesignerWorksheet (WorkbookDesigner designer, ExcelWorksheet worksheet)
        {
            if (designer == null)
                throw new ArgumentNullException("designer");
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");
            Designer = designer;
            Worksheet = worksheet;
            DefCache = Designer.CompDefCacheManager.WorkbookDefCache.GetWorksheetDefCache(Worksheet);
            if (DefCache == null)
            {
                Integrate();
            }
        }

        /// <summary>
        /// Create an instance for a worksheet definition cache.  This gives the DesignerWorksheet
        /// instance control over managing the worksheet cache as part of the workbook cache. 
        /// </summary>
        /// <param name="designer"></param>
        /// <param name="worksheetDefCache"></param>
        internal DesignerWorksheet (WorkbookDesigner designer, WorksheetDefCache worksheetDefCache)
        {
            if (designer == null)
                throw new ArgumentNullException("designer");
            if (worksheetDefCache == null)
                throw new ArgumentNullException("worksheetDefCache");
            Designer = designer;
            Worksheet = worksheetDefCache.Worksheet;
            DefCache = worksheetDefCache;
        }

        /// <summary>
        /// Integration code to manage the worksheet lifecycle. This makes sure that
        /// an adequate definition cache object is created so that the in-memory data
        /// model for the worksheet is up-to-date. 
        /// 
        /// When necessary, this updates the backing worksheet-def file, which contains
        /// the representation of all ADFdi components assigned to ranages on the worksheet. 
        /// </summary>
        private void Integrate()
        {
            Logger.CommonLogger.LogVerbose("entry");
            DefCache = Designer.CompDefCacheManager.InsertWorksheetDefCache(
                Worksheet, 
                new Worksheet(CompDefInit.Default)
            );
            if (Designer.JdevProject.IsValid)
            {
                var actualPageDef = Designer.SelectPageDef(null);
                DefCache.WorksheetDef.PageDef = actualPageDef;
                DefCache.SerializeCompDef();
                var pageDef = PageDef;
                if (!pageDef.IsValid)
                    pageDef.ReportWarning(actualPageDef);
            }
            Logger.CommonLogger.LogVerbose("exit");
        }
        #endregion Designer Worksheet constructors

        #region Properties

        internal ExcelWorksheet Worksheet
        {
            get;
            private set;
        }

        internal WorkbookDesigner Designer
        {
            get;
            private set;
        }

        internal WorksheetDefCache DefCache
        {
            get;
            private set;
        }

        internal PageDef PageDef
        {
            get { return Designer.GetPageDef(DefCache.WorksheetDef.PageDef); }
        }
        #endregion Properties

        #region Registration of event-handling methods


        internal void HookEvents()
        {
            if (m_worksheetEventsHooked)
                return;
            Worksheet.BeforeDoubleClick += HandleDoubleClickToEdit;
            Worksheet.Change += HandleSheetChange;
            m_worksheetEventsHooked = true;
        }

        internal void UnhookEvents()
        {
            if (!m_worksheetEventsHooked)
                return;
            Worksheet.BeforeDoubleClick -= HandleDoubleClickToEdit;
            Worksheet.Change -= HandleSheetChange;
            m_worksheetEventsHooked = false;
        }

        private void HandleDoubleClickToEdit(Object sender, CancelRangeEventArgs e)
        {
            if (e.Target == null)
            {
                Logger.CommonLogger.LogVerbose("Unexpected condition when handling double-click event: target range is null; ignoring");
                return;
            }
            CellComponentDefCache intersectingComponent = Components.GetIntersectingComponentAt(e.Target);
            if (intersectingComponent != null)
            {
                ComponentFactory cf = new ComponentFactory(Designer);
                DTCellComponent component = cf.GetCellComponent(intersectingComponent);
                if (component != null)
                {
                    component.Edit();
                    UpdateFootprint();
                    e.Cancel = true;
                    Designer.RefreshContextMenu();
                }
            }
        }

        private void HandleSheetChange(Object sender, RangeEventArgs e)
        {
            Components.DirectEdit(e.Target);
            UpdateFootprint();
        }
        #endregion Registration of event-handling methods

        #region Footprint methods

        internal List<String> Footprint { get; private set; }

        internal void UpdateFootprint()
        {
            Footprint = Components.GetWorksheetFootprintStrings();
        }
        #endregion Footprint methods

        #region Edit worksheet properties

        internal void EditProperties()
        {
            Logger.CommonLogger.LogVerbose("entry");
            var worksheetDef = DefCache.WorksheetDef;
            var originalPageDef = worksheetDef.PageDef.PageDef;
            using (var propDialog = new PropertyEditorDialog(
                        DTResources.PropertysheetEditcomponentWorksheetTitle,
                        worksheetDef, 
                        Designer))
            {
                var db = propDialog.ShowDialog(ParentWindow.GetInstance);
                if (db != DialogResult.OK)
                {
                    // get out early by not serializing
                    // but we need to re-sync from what just went out of scope.
                    DefCache.ReloadCompDef();
                    Logger.CommonLogger.LogVerbose("exit - user cancelled");
                    return;
                }
                DefCache.SerializeCompDef();
                var updatedPageDef = worksheetDef.PageDef;
                if (!string.Equals(originalPageDef, updatedPageDef.PageDef, StringComparison.OrdinalIgnoreCase))
                {
                    var pageDef = Designer.GetPageDef(updatedPageDef);
                    if (!pageDef.IsValid)
                        pageDef.ReportWarning(updatedPageDef);
                    Designer.AuthoringPane.RefreshBindingsTab(pageDef);
                }
            }
            Logger.CommonLogger.LogVerbose("exit");
        }

        #endregion Edit worksheet properties

        #region Access to WorksheetComponents

        /// <summary>
        /// Access the worksheet components that are managed inside this DesignerWorksheet instance,
        /// which by design lives inside the DesignerWorksheetSet.
        /// </summary>
        internal WorksheetComponents Components
        {
            get
            {
                if (m_worksheetComponents == null)
                    m_worksheetComponents = new WorksheetComponents(this);
                return m_worksheetComponents;
            }
        }
        #endregion Access to WorksheetComponents

        #region Internal methods for this class (and WorksheetComponents by extension)

        public override string ToString()
        {
            return Worksheet.Name;
        }
        #endregion Internal methods for this class (and WorksheetComponents by extension)

        #region Instance variables

        private Boolean m_worksheetEventsHooked = false;

        private WorksheetComponents m_worksheetComponents;
        #endregion Instance variables
    }
}
