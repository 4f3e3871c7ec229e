/*
 * Base class of the add-in's dialogs. When the client asks for the updated look
 * (ClientInfo.UseUpdatedLook), the form takes it as it loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace oracle.adf.client.windows.common.ui
{
    /// <summary>
    /// A dialog of the add-in.
    /// </summary>
    public class AdfdiForm : Form
    {
        /// <summary>
        /// Gives a form the updated look: the system's message box font.
        /// </summary>
        public static void ApplyUpdatedLook(Form form)
        {
            form.Font = SystemFonts.MessageBoxFont;
        }

        /// <summary>
        /// Applies the updated look if the client uses it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (ClientInfo.Instance.UseUpdatedLook)
            {
                ApplyUpdatedLook(this);
            }
            base.OnLoad(e);
        }
    }
}
