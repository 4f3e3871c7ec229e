/*
 * Wraps a VSTO CustomTaskPane. The constructor docks it right with no dock restriction and a width
 * of 310, and relays the pane's VisibleChanged as this object's own event with itself as sender.
 * Visible and Width pass straight through to the VSTO pane. Dispose follows the standard pattern,
 * disposing the VSTO pane only on an explicit Dispose call and never from the finalizer.
 */
using System;
using System.Windows.Forms;
using JetBrains.Annotations;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.om.api
{
    public sealed partial class OfficeTaskPane : IDisposable
    {
        private const int DefaultPaneWidth = 310;

        private bool m_disposed;

        internal OfficeTaskPane(CustomTaskPane vstoTaskPane)
        {
            VstoTaskPane = vstoTaskPane;
            SetDefaults();
            VstoTaskPane.VisibleChanged += HandleVisibleChanged;
        }

        public bool Visible
        {
            get => VstoTaskPane.Visible;
            set => VstoTaskPane.Visible = value;
        }

        private void HandleVisibleChanged([NotNull]object sender, [NotNull]EventArgs e)
        {
            // The handler is copied to a local, so an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            EventHandler handler = VisibleChanged;
            if (handler == null)
            {
                return;
            }

            SafeEventHandler.Invoke(() => handler(this, EventArgs.Empty));
        }

        [CanBeNull]
        public event EventHandler VisibleChanged;

        public int Width
        {
            get => VstoTaskPane.Width;
            set => VstoTaskPane.Width = value;
        }

        [NotNull]
        public UserControl GetUserControl()
        {
            return VstoTaskPane.Control;
        }

        private void SetDefaults()
        {
            VstoTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            VstoTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            VstoTaskPane.Width = DefaultPaneWidth;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // m_disposed turns repeated Dispose calls, including a later finalizer run, into
            // no-ops.
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                VstoTaskPane.Dispose();
            }

            m_disposed = true;
        }

        // Finalizer: just in-case the owner forgot to dispose this object.
        ~OfficeTaskPane()
        {
            Dispose(false);
        }
    }
}
