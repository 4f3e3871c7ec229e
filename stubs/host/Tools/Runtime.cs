// Stand-in for the host (not the real add-in runtime): custom task panes, the add-in base class, the Excel
// host items (workbook with Shutdown, worksheet with Controls), the sheet button control and ServerDocument.
// A host program shows CustomTaskPaneCollectionClass.Panes and their UserControls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    public interface CustomTaskPane : IDisposable
    {
        UserControl Control { get; }
        MsoCTPDockPosition DockPosition { get; set; }
        MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        string Title { get; }
        bool Visible { get; set; }
        event EventHandler VisibleChanged;
        int Width { get; set; }
        int Height { get; set; }
        object Window { get; }
    }

    public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        CustomTaskPane Add(UserControl control, string title);
        CustomTaskPane Add(UserControl control, string title, object window);
        bool Remove(CustomTaskPane customTaskPane);
        int Count { get; }
        CustomTaskPane this[int index] { get; }
    }

    /// <summary>A task pane holding a UserControl; the host program shows it while Visible.</summary>
    public class CustomTaskPaneClass : CustomTaskPane
    {
        private bool m_visible;
        private int m_width = 300;

        public CustomTaskPaneClass(UserControl control, string title, object window)
        {
            Control = control;
            Title = title;
            Window = window;
            DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
        }

        public UserControl Control { get; private set; }
        public MsoCTPDockPosition DockPosition { get; set; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        public string Title { get; }
        public object Window { get; }
        public int Height { get; set; } = 400;
        public event EventHandler VisibleChanged;

        public int Width
        {
            get => m_width;
            set { m_width = value; if (Control != null) { Control.Width = value; } }
        }

        public bool Visible
        {
            get => m_visible;
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
                Control?.Dispose();
                Control = null;
            }
        }
    }

    public class CustomTaskPaneCollectionClass : CustomTaskPaneCollection
    {
        private readonly List<CustomTaskPane> m_panes = new List<CustomTaskPane>();

        /// <summary>Raised when a pane is added or removed, so a host program can redraw.</summary>
        public event EventHandler Changed;

        public IList<CustomTaskPane> Panes => m_panes.AsReadOnly();
        public int Count => m_panes.Count;
        public CustomTaskPane this[int index] => m_panes[index];

        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, null);

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            var pane = new CustomTaskPaneClass(control, title, window);
            pane.VisibleChanged += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
            m_panes.Add(pane);
            Changed?.Invoke(this, EventArgs.Empty);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            bool removed = m_panes.Remove(customTaskPane);
            if (removed)
            {
                customTaskPane.Dispose();
                Changed?.Invoke(this, EventArgs.Empty);
            }
            return removed;
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => m_panes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            foreach (var pane in m_panes.ToList())
            {
                Remove(pane);
            }
        }
    }

    /// <summary>
    /// Base of an add-in class. The runtime (here a host program) calls <see cref="StartAddIn"/>, which raises
    /// Startup, and <see cref="ShutdownAddIn"/>, which raises Shutdown. Ribbons and the automation object come
    /// from the overridable Create*/Request* methods, as with the real runtime.
    /// </summary>
    public abstract class AddInBase : Component
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual IRibbonExtension[] CreateRibbonObjects() => new IRibbonExtension[0];

        protected virtual object RequestComAddInAutomationService() => null;

        public IRibbonExtension[] GetRibbons() => CreateRibbonObjects();

        public object GetAutomationObject() => RequestComAddInAutomationService();

        /// <summary>
        /// StartAddIn and ShutdownAddIn are public here so a host program can raise Startup and
        /// Shutdown itself. In the library, only the add-in runtime raises these events.
        /// </summary>
        public void StartAddIn() => Startup?.Invoke(this, EventArgs.Empty);

        public void ShutdownAddIn() => Shutdown?.Invoke(this, EventArgs.Empty);
    }
}

namespace Microsoft.Office.Tools.Excel
{
    using Range = Microsoft.Office.Interop.Excel.Range;

    public interface Workbook
    {
        Microsoft.Office.Interop.Excel.Application Application { get; }
        Microsoft.Office.Interop.Excel.Workbook InnerObject { get; }
        event EventHandler Shutdown;
    }

    public interface ControlCollection : IEnumerable
    {
        Controls.Button AddButton(Range range, string name);
        int Count { get; }
        bool Remove(object control);
    }

    public interface Worksheet
    {
        Microsoft.Office.Interop.Excel.Application Application { get; }
        Microsoft.Office.Interop.Excel.Worksheet InnerObject { get; }
        ControlCollection Controls { get; }
        void Select(object Replace = null);
    }

    public interface ApplicationFactory
    {
        RibbonFactory GetRibbonFactory();
        Workbook GetVstoObject(Microsoft.Office.Interop.Excel.Workbook workbook);
        Worksheet GetVstoObject(Microsoft.Office.Interop.Excel.Worksheet worksheet);
        bool HasVstoObject(Microsoft.Office.Interop.Excel.Workbook workbook);
        CustomTaskPaneCollection CreateCustomTaskPaneCollection();
    }

    /// <summary>The runtime's factory: one ribbon factory, and one host item per workbook or worksheet.</summary>
    public class ApplicationFactoryClass : ApplicationFactory
    {
        private readonly RibbonFactoryClass m_ribbonFactory = new RibbonFactoryClass();
        private readonly Dictionary<object, object> m_hostItems = new Dictionary<object, object>();

        public RibbonFactory GetRibbonFactory() => m_ribbonFactory;

        public Workbook GetVstoObject(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            if (!m_hostItems.TryGetValue(workbook, out var item))
            {
                var vsto = new VstoWorkbook(workbook);
                (workbook as Microsoft.Office.Interop.Excel.WorkbookClass)?.AttachShutdown(() =>
                {
                    m_hostItems.Remove(workbook);
                    vsto.RaiseShutdown();
                });
                m_hostItems[workbook] = item = vsto;
            }
            return (Workbook)item;
        }

        public Worksheet GetVstoObject(Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            if (!m_hostItems.TryGetValue(worksheet, out var item))
            {
                m_hostItems[worksheet] = item = new VstoWorksheet(worksheet);
            }
            return (Worksheet)item;
        }

        public bool HasVstoObject(Microsoft.Office.Interop.Excel.Workbook workbook) => m_hostItems.ContainsKey(workbook);

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection() => new CustomTaskPaneCollectionClass();
    }

    public sealed class VstoWorkbook : Workbook
    {
        public VstoWorkbook(Microsoft.Office.Interop.Excel.Workbook workbook) { InnerObject = workbook; }
        public Microsoft.Office.Interop.Excel.Workbook InnerObject { get; }
        public Microsoft.Office.Interop.Excel.Application Application => InnerObject.Application;
        public event EventHandler Shutdown;
        public void RaiseShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
    }

    public sealed class VstoWorksheet : Worksheet, ControlCollection
    {
        private readonly List<Controls.Button> m_controls = new List<Controls.Button>();

        public VstoWorksheet(Microsoft.Office.Interop.Excel.Worksheet worksheet) { InnerObject = worksheet; }
        public Microsoft.Office.Interop.Excel.Worksheet InnerObject { get; }
        public Microsoft.Office.Interop.Excel.Application Application => InnerObject.Application;
        public ControlCollection Controls => this;
        public int Count => m_controls.Count;
        public void Select(object Replace = null) => InnerObject.Select(Replace);

        /// <summary>
        /// Only the name and cell are recorded. Unlike the library's AddButton, no button is placed
        /// or sized over the range, and a null range is not refused.
        /// </summary>
        public Controls.Button AddButton(Range range, string name)
        {
            var button = new Controls.Button { Name = name, TopLeftCell = range };
            m_controls.Add(button);
            return button;
        }

        public bool Remove(object control)
        {
            var button = control as Controls.Button;
            bool removed = button != null && m_controls.Remove(button);
            if (removed)
            {
                button.Dispose();
            }
            return removed;
        }

        IEnumerator IEnumerable.GetEnumerator() => m_controls.GetEnumerator();
    }
}

namespace Microsoft.Office.Tools.Excel.Controls
{
    /// <summary>A Windows Forms button placed on a worksheet at <see cref="TopLeftCell"/>.</summary>
    public class Button : System.Windows.Forms.Button
    {
        public Microsoft.Office.Interop.Excel.Range TopLeftCell { get; set; }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications
{
    /// <summary>Document-level customizations: the stand-in workbooks never carry one.</summary>
    public static class ServerDocument
    {
        /// <summary>
        /// The path is ignored and the answer is always false. The library's IsCustomized reads the
        /// document and gives true when it carries a customization.
        /// </summary>
        public static bool IsCustomized(string documentPath) => false;

        /// <summary>
        /// This empty body ignores the path and changes nothing. The library's RemoveCustomization
        /// strips the customization from the document at that path.
        /// </summary>
        public static void RemoveCustomization(string documentPath)
        {
        }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Stand-in marker: the add-in imports this namespace but uses none of its types.</summary>
    public interface IHostItemProvider
    {
    }
}
