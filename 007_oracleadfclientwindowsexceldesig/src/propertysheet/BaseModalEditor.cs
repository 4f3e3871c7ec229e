/*
 * Gives derived property editors the modal edit style, so the property grid shows a button that
 * opens a dialog instead of editing inside the grid.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// A base class that can be used for datatype editors that should appear
    /// as a dialog when edited.
    /// </summary>
    internal class BaseModalEditor : UITypeEditor
    {
        /// <summary>
        /// Property grid will use this method to know whether to show the 
        /// associated editor as a dialog or as a spindle which appears inside
        /// of the grid.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // The context is ignored, so every property using a derived editor gets the same
            // style.
            return UITypeEditorEditStyle.Modal;
        }
    }
}
