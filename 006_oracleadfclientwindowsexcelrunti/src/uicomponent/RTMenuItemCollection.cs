/*
 * Builds one RTMenuItem for each menu item declared in the worksheet metadata, in declaration
 * order, and passes Bind and Terminate on to each of them in that same order.
 */
using System.Collections.Generic;

using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// A collection of all runtime menu items in a worksheet.
    /// </summary>
    internal sealed class RTMenuItemCollection : IBindable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RTMenuItemCollection" /> class.
        /// </summary>
        /// <param name="diSheet">DIWorksheet.</param>
        /// <param name="worksheetMD">Worksheet metadata.</param>
        public RTMenuItemCollection(DIWorksheet diSheet, WorksheetMetadata worksheetMD)
        {
            WorksheetMenuItem[] mds = worksheetMD.Worksheet.MenuItems;

            // When the metadata has no menu item array, the list stays empty and Bind and
            // Terminate do nothing.
            if (mds != null)
                foreach (WorksheetMenuItem md in mds)
                    m_menuItems.Add(new RTMenuItem(diSheet, worksheetMD, md));
        }

        /// <summary>
        /// Bind all runtime menu items.
        /// </summary>
        public void Bind()
        {
            foreach (RTMenuItem rtItem in m_menuItems)
                rtItem.Bind();
        }

        /// <summary>
        /// Reset the binding state of all actions on all runtime menu items.
        /// </summary>
        public void Terminate()
        {
            // Terminating an item only disables it; the items stay in the list, and their Invoke
            // calls are ignored from then on.
            foreach (RTMenuItem rtItem in m_menuItems)
                rtItem.Terminate();
        }

        /// <summary>
        /// Gets the list of RTMenuItems.
        /// </summary>
        /// <value>All RTMenuItems.</value>
        public List<RTMenuItem> Items
        {
            // Returns the live list rather than a copy, so any change a caller makes alters what
            // Bind and Terminate visit.
            get { return m_menuItems; }
        }

        /// <summary>
        /// Initialized with the field, so it is never null even when the metadata has no menu
        /// items.
        /// </summary>
        private List<RTMenuItem> m_menuItems = new List<RTMenuItem>();
    }
}
