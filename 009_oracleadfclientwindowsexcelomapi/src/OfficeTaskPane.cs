/*
 * Wraps a VSTO custom task pane. The constructor stores the pane, calls SetDefaults and subscribes
 * to the pane's VisibleChanged, which is raised again as this wrapper's own VisibleChanged through
 * SafeEventHandler.Invoke. Visible and Control pass straight through to the pane, and Dispose
 * releases the VSTO pane at most once.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.om.api
{
    public sealed partial class OfficeTaskPane : IDisposable
    {
        internal OfficeTaskPane(Microsoft.Office.Tools.CustomTaskPane vstoTaskPane)
        {
            VstoTaskPane = vstoTaskPane;
            SetDefaults();
            VstoTaskPane.VisibleChanged += HandleVisibleChanged;
        }

        public bool Visible
        {
            get
            {
                return VstoTaskPane.Visible;
            }
            set
            {
                VstoTaskPane.Visible = value;
            }
        }

        private void HandleVisibleChanged(object sender, EventArgs e)
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot leave a null delegate; subscribers see this wrapper as the
            // sender, not the VSTO pane.
            EventHandler handler = VisibleChanged;
            if (null != handler)
            {
                SafeEventHandler.Invoke(() => handler(this, EventArgs.Empty));
            }
        }

        public event EventHandler VisibleChanged;

        /// <summary>
        /// Embed the UserControl inside the task pane.
        /// </summary>
        public UserControl Control
        {
            get
            {
                return VstoTaskPane.Control;
            }
        }

        private const int DefaultPaneWidth = 310;

        private void SetDefaults()
        {
            VstoTaskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;
            VstoTaskPane.DockPositionRestrict = Microsoft.Office.Core.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            VstoTaskPane.Width = DefaultPaneWidth;
        }

        internal Microsoft.Office.Tools.CustomTaskPane VstoTaskPane
        {
            get;
            private set;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool m_disposed = false;

        private void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops, so the VSTO pane is disposed at
            // most once.
            if (m_disposed)
            {
                return;
            }

            // Only an explicit Dispose touches the VSTO pane; the finalizer passes false and
            // merely marks the wrapper disposed.
            if (disposing)
            {
                this.VstoTaskPane.Dispose();
            }

            m_disposed = true;
        }

        ~OfficeTaskPane()
        {
            Dispose(false);
        }
    }
}
