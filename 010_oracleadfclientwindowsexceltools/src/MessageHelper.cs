using System.Windows.Forms;
using System.Globalization;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    /// <summary>
    /// This class provides methods to display error messages with language specific formatting.
    /// </summary>
    internal static class MessageHelper
    {
        /// <summary>
        /// Displays an error message box.
        /// </summary>
        /// <param name="caption">Message box caption.</param>
        /// <param name="msg">Message to be displayed.</param>
        internal static void ShowError(string caption, string msg)
        {
            MessageBox.Show(msg, caption, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Overloaded. Displays a message box using specified buttons, icon, default button,
        /// options and text file path. MessageBoxOptions property gets OR'D with the appropriate
        /// value for RTL support. This method takes language into consideration.
        /// </summary>
        /// <param name="text">The text to display in the message box.</param>
        /// <param name="caption">The text to display in the title bar of the message box.</param>
        /// <param name="buttons">One of the MessageBoxButton values that specifies which
        /// buttons to display in the message box.</param>
        /// <param name="icon">One of the MessageBoxIcon values that specifies which icon
        /// to display in the message box.</param>
        /// <param name="defaultButton">One of the MessageBoxDefaultButton values that specifies
        /// the default button for the message box.</param>
        /// <param name="options">One of the MessageBoxOptions values that specifies which
        /// display and association options will be used for the message box.</param>
        /// <param name="helpFilePath">The path and name of the file that displays help for
        /// the message box.</param>
        /// <returns>One of the DialogResult values.</returns>
        internal static DialogResult ShowMessage(
            string text,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton,
            MessageBoxOptions options,
            string helpFilePath)
        {
            if (IsRightToLeft())
            {
                return MessageBox.Show(
                    text,
                    caption,
                    buttons,
                    icon,
                    defaultButton,
                    options | MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign,
                    helpFilePath);
            }

            return MessageBox.Show(
                text,
                caption,
                buttons,
                icon,
                defaultButton,
                options,
                helpFilePath);
        }

        /// <summary>
        /// Overloaded. Displays a message box using specified buttons and icon. MessageBoxOptions
        /// property gets OR'D with the appropriate value for RTL support. This method takes
        /// language into consideration.
        /// </summary>
        /// <param name="text">The text to display in the message box.</param>
        /// <param name="caption">The text to display in the title bar of the message box.</param>
        /// <param name="buttons">One of the MessageBoxButton values that specifies which
        /// buttons to display in the message box.</param>
        /// <param name="icon">One of the MessageBoxIcon values that specifies which icon
        /// to display in the message box.</param>
        /// <returns>One of the DialogResult values.</returns>
        internal static DialogResult ShowMessage(
            string text,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {
            if (IsRightToLeft())
            {
                return MessageBox.Show(
                    text,
                    caption,
                    buttons,
                    icon,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }

            return MessageBox.Show(
                text,
                caption,
                buttons,
                icon,
                MessageBoxDefaultButton.Button1,
                0);
        }

        /// <summary>
        /// Determines whether the current culture reads text right to left or not.
        /// </summary>
        /// <returns>True, if the current culture reads text right to left (e.g. Hebrew),
        /// otherwise false.</returns>
        private static bool IsRightToLeft()
        {
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }
    }
}
