/*
 * Shows message boxes and modal forms owned by whichever window is in the foreground, falling back
 * to ParentWindow.GetInstance. When the foreground window belongs to another process, its handle
 * is attached to a temporary NativeWindow that serves as the owner and is released afterwards. If
 * showing the dialog that way throws, the error is logged and the dialog is shown again under the
 * local parent. Both public methods check in the same order: no foreground window, then a
 * foreground window in another process, and otherwise the local parent.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.common_internal
{
    public static class DialogHelper
    {
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern int GetForegroundWindow();

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// Try to show a message dialog in the foreground window but if no valid foreground window exists, set
        /// it as the parent for this particular message dialog.
        /// </summary>
        /// <param name="prompt">prompt message to display in the dialog.</param>
        /// <param name="caption">caption message to display in the dialog.</param>
        /// <param name="messageBoxButtons">type of MessageBoxButtons.</param>
        /// <param name="messageBoxIcon">type of MessageBoxIcon</param>
        /// <param name="messageBoxDefaultButton">type of MessageBoxDefaultButton.</param>
        /// <returns>DialogResult result for the dialog.</returns>
        public static DialogResult TryToShowMessageInForeground(string prompt, string caption,
                                                                MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon,
                                                                MessageBoxDefaultButton messageBoxDefaultButton)
        {
            var parent = ParentWindow.GetInstance;
            var foregroundWindowID = GetForegroundWindow();
            if (foregroundWindowID == 0) // If there is no foreground window, show it in the local parent window.
                return MessageBox.Show(parent, prompt, caption, messageBoxButtons, messageBoxIcon, messageBoxDefaultButton);
            // A foreground window from this process is not used as the owner; the dialog goes
            // under the local parent instead.
            if (!IsForegroundWindowInCurrentProcess(foregroundWindowID))
            {
                // Try to show the message dialog in the external foreground window if it is not associated with the local
                // process.
                var nativeWindow = new NativeWindow();
                try
                {
                    // AssignHandle attaches to the existing window, and ReleaseHandle in the
                    // finally detaches it on every path, including after a successful Show or the
                    // fallback.
                    nativeWindow.AssignHandle(new IntPtr(foregroundWindowID));
                    return MessageBox.Show(nativeWindow, prompt, caption, messageBoxButtons, messageBoxIcon, messageBoxDefaultButton);
                }
                catch (Exception e)
                {
                    Logger.CommonLogger.LogVerbose("Failed to show the dialog in foreground due to exception: " + e.Message);
                    // If the external owner cannot be used, the same prompt is shown again under
                    // the local parent, so the caller still gets a DialogResult.
                    return MessageBox.Show(parent, prompt, caption, messageBoxButtons, messageBoxIcon, messageBoxDefaultButton);
                }
                finally
                {
                    nativeWindow.ReleaseHandle();
                }
            }
            return MessageBox.Show(parent, prompt, caption, messageBoxButtons, messageBoxIcon, messageBoxDefaultButton);
        }

        /// <summary>
        /// Try to show a dialog in the foreground window but if no valid foreground window exists, set it as the parent
        /// for this particular form dialog.
        /// </summary>
        /// <param name="form">the form which will be shown as a dialog.</param>
        /// <returns>DialogResult result for the dialog.</returns>
        public static DialogResult TryToShowFormDialogInForeground(Form form)
        {
            var parent = ParentWindow.GetInstance;
            var foregroundWindowID = GetForegroundWindow();

            // Unlike the message-box method, this also goes straight to the local parent when the
            // parent itself is the foreground window, without looking up the owning process.
            if (foregroundWindowID == 0 || parent.Handle.ToInt32() == foregroundWindowID)
                return form.ShowDialog(parent); // If there is no foreground window, show it in the local parent window.
            if (!IsForegroundWindowInCurrentProcess(foregroundWindowID))
            {
                // Try to show the message dialog in the external foreground window if it is not associated with the local
                // process.
                var nativeWindow = new NativeWindow();
                try
                {
                    nativeWindow.AssignHandle(new IntPtr(foregroundWindowID));
                    return form.ShowDialog(nativeWindow);
                }
                catch (Exception e)
                {
                    Logger.CommonLogger.LogVerbose("Failed to show the dialog in foreground due to exception: " + e.Message);
                    return form.ShowDialog(parent);
                }
                finally
                {
                    nativeWindow.ReleaseHandle();
                }
            }
            return form.ShowDialog(parent);
        }

        // A method to determine whether the handler of the foreground window is in the current process.
        private static bool IsForegroundWindowInCurrentProcess(int foregroundWindowID)
        {
            var foregroundWindow = new IntPtr(foregroundWindowID);
            var foregroundWindowProcessId = 0;
            // The returned thread id is ignored; only the owning process id is compared with this
            // process's id.
            GetWindowThreadProcessId(foregroundWindow, out foregroundWindowProcessId);
            var currentProcessId = Process.GetCurrentProcess().Id;

            return currentProcessId == foregroundWindowProcessId;
        }
    }
}
