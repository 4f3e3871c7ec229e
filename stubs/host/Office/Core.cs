// Stand-in for the host (not the real Office): the Office core types the add-in calls: command bars (the
// "Cell" context menu and its buttons), COM add-ins, custom document properties, file dialogs and language
// settings. Buttons raise Click through PerformClick, which a host program calls when the user picks one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Office core types the add-in uses, all kept in memory. Command bars hold buttons whose Click
    /// a host program raises, COM add-ins are registered by a host program, and custom document
    /// properties live in a list. The file dialog and the language and macro-editor types give
    /// fixed answers.
    /// </summary>
    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2, msoLanguageIDHelp = 3 }
    public enum MsoAutomationSecurity { msoAutomationSecurityLow = 1, msoAutomationSecurityByUI = 2, msoAutomationSecurityForceDisable = 3 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }
    public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionTop = 1, msoCTPDockPositionRight = 2, msoCTPDockPositionBottom = 3, msoCTPDockPositionFloating = 4 }
    public enum MsoCTPDockPositionRestrict { msoCTPDockPositionRestrictNone = 0, msoCTPDockPositionRestrictNoChange = 1, msoCTPDockPositionRestrictNoHorizontal = 2, msoCTPDockPositionRestrictNoVertical = 3 }
    public enum MsoControlType { msoControlCustom = 0, msoControlButton = 1 }
    public enum MsoFileDialogType { msoFileDialogOpen = 1, msoFileDialogSaveAs = 2, msoFileDialogFilePicker = 3, msoFileDialogFolderPicker = 4 }
    public enum MsoGradientStyle { msoGradientHorizontal = 1, msoGradientVertical = 2 }
    public enum MsoTriState { msoFalse = 0, msoTrue = -1 }
    public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4, msoPropertyTypeFloat = 5 }
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface CommandBarControl
    {
        string Caption { get; set; }
        bool Enabled { get; set; }
        string Tag { get; set; }
        bool Visible { get; set; }
        int Id { get; }
        void Delete(object Temporary = null);
    }

    public interface CommandBarButton : CommandBarControl
    {
        MsoButtonStyle Style { get; set; }
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBarControls : IEnumerable
    {
        CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null);
        int Count { get; }
        CommandBarControl this[object Index] { get; }
    }

    public interface CommandBar
    {
        string Name { get; }
        CommandBarControls Controls { get; }
        CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null);
        bool Visible { get; set; }
    }

    public interface CommandBars : IEnumerable
    {
        CommandBar this[object Index] { get; }
        int Count { get; }
    }

    public interface COMAddIn
    {
        bool Connect { get; set; }
        string Description { get; set; }
        dynamic Object { get; set; }
        string ProgId { get; }
    }

    public interface COMAddIns : IEnumerable
    {
        int Count { get; }
        COMAddIn Item(ref object Index);
    }

    public interface DocumentProperty
    {
        string Name { get; }
        dynamic Value { get; set; }
        MsoDocProperties Type { get; }
        void Delete();
    }

    public interface DocumentProperties : IEnumerable
    {
        DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null);
        int Count { get; }
        DocumentProperty this[object Index] { get; }
    }

    public interface FileDialogFilter
    {
        string Description { get; }
        string Extensions { get; }
    }

    public interface FileDialogFilters : IEnumerable
    {
        int Count { get; }
        FileDialogFilter Item(int Index);
    }

    public interface FileDialog
    {
        FileDialogFilters Filters { get; }
        int Show();
    }

    public interface LanguageSettings
    {
        int this[MsoAppLanguageID Id] { get; }
    }

    public interface IRibbonUI
    {
        void ActivateTab(string ControlID);
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    /// <summary>A command-bar button; a host program raises its Click through <see cref="PerformClick"/>.</summary>
    public class CommandBarButtonClass : CommandBarButton
    {
        private static int s_nextId = 1;
        private readonly CommandBarClass m_bar;

        internal CommandBarButtonClass(CommandBarClass bar, int id, bool temporary)
        {
            m_bar = bar;
            Id = id != 0 ? id : 10000 + s_nextId++;
            Temporary = temporary;
            Enabled = true;
            Visible = true;
        }

        public string Caption { get; set; }
        public bool Enabled { get; set; }
        public string Tag { get; set; }
        public bool Visible { get; set; }
        public int Id { get; }
        public bool Temporary { get; }
        public MsoButtonStyle Style { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>
        /// The Temporary argument is ignored, so the button is simply removed from its bar; in
        /// Office, Temporary asks for a removal that lasts only for the current session.
        /// </summary>
        public void Delete(object Temporary = null)
        {
            m_bar.ControlList.Remove(this);
        }

        /// <summary>Raises Click as Office does when the user picks the button; returns CancelDefault.</summary>
        public bool PerformClick()
        {
            bool cancel = false;
            Click?.Invoke(this, ref cancel);
            return cancel;
        }
    }

    public class CommandBarClass : CommandBar, CommandBarControls
    {
        internal readonly List<CommandBarButtonClass> ControlList = new List<CommandBarButtonClass>();

        public CommandBarClass(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool Visible { get; set; }
        public CommandBarControls Controls => this;
        public int Count => ControlList.Count;

        /// <summary>The bar's buttons, for a host program that shows the menu.</summary>
        public IList<CommandBarButtonClass> Buttons => ControlList.AsReadOnly();

        public CommandBarControl this[object Index]
        {
            get
            {
                if (Index is string caption)
                {
                    return ControlList.FirstOrDefault(c => c.Caption == caption) ?? throw new COMException("Invalid index.", unchecked((int)0x8002000B));
                }
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > ControlList.Count)
                {
                    throw new COMException("Invalid index.", unchecked((int)0x8002000B));
                }
                return ControlList[i - 1];
            }
        }

        /// <summary>
        /// Type and Parameter are ignored and a plain button is always created; Office instead
        /// creates a control of the requested type. An Id of a built-in control also gives an empty
        /// button here, where Office copies that built-in control.
        /// </summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            var button = new CommandBarButtonClass(this, Given(Id) ? Convert.ToInt32(Id) : 0, Given(Temporary) && Convert.ToBoolean(Temporary));
            if (Given(Before))
            {
                ControlList.Insert(Math.Max(0, Math.Min(ControlList.Count, Convert.ToInt32(Before) - 1)), button);
            }
            else
            {
                ControlList.Add(button);
            }
            return button;
        }

        /// <summary>
        /// Type and Recursive are ignored and only this bar's own buttons are searched; Office can
        /// also search inside pop-up controls when Recursive is true.
        /// </summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            return ControlList.FirstOrDefault(c =>
                (!Given(Id) || c.Id == Convert.ToInt32(Id)) &&
                (!Given(Tag) || c.Tag == (string)Tag) &&
                (!Given(Visible) || !Convert.ToBoolean(Visible) || c.Visible));
        }

        IEnumerator IEnumerable.GetEnumerator() => ControlList.GetEnumerator();

        internal static bool Given(object o) => o != null && !(o is Missing);
    }

    public class CommandBarsClass : CommandBars
    {
        private readonly List<CommandBarClass> m_bars = new List<CommandBarClass>();

        public CommandBarsClass()
        {
            foreach (var name in new[] { "Worksheet Menu Bar", "Cell", "Task Pane" })
            {
                m_bars.Add(new CommandBarClass(name));
            }
            // Excel's own File > New button (id 18): disabled while the user edits a cell
            var newButton = (CommandBarButtonClass)m_bars[0].Controls.Add(MsoControlType.msoControlButton, 18);
            newButton.Caption = "&New";
        }

        public int Count => m_bars.Count;

        public CommandBar this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    return m_bars.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("Invalid index.", unchecked((int)0x8002000B));
                }
                return m_bars[Convert.ToInt32(Index) - 1];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => m_bars.GetEnumerator();
    }

    public class COMAddInClass : COMAddIn
    {
        public COMAddInClass(string progId, string description, object automationObject)
        {
            ProgId = progId;
            Description = description;
            Object = automationObject;
            Connect = true;
        }

        public bool Connect { get; set; }
        public string Description { get; set; }
        public dynamic Object { get; set; }
        public string ProgId { get; }
    }

    /// <summary>The loaded COM add-ins; a host program registers the add-in here with its automation object.</summary>
    public class COMAddInsClass : COMAddIns
    {
        private readonly List<COMAddInClass> m_addIns = new List<COMAddInClass>();

        public int Count => m_addIns.Count;

        public COMAddIn Item(ref object Index)
        {
            object index = Index;
            if (index is string progId)
            {
                return m_addIns.FirstOrDefault(a => string.Equals(a.ProgId, progId, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("Invalid index.", unchecked((int)0x8002000B));
            }
            int i = Convert.ToInt32(index);
            if (i < 1 || i > m_addIns.Count)
            {
                throw new COMException("Invalid index.", unchecked((int)0x8002000B));
            }
            return m_addIns[i - 1];
        }

        public COMAddInClass Register(string progId, string description, object automationObject)
        {
            var addIn = new COMAddInClass(progId, description, automationObject);
            m_addIns.Add(addIn);
            return addIn;
        }

        IEnumerator IEnumerable.GetEnumerator() => m_addIns.GetEnumerator();
    }

    public class DocumentPropertyClass : DocumentProperty
    {
        private readonly DocumentPropertiesClass m_owner;

        internal DocumentPropertyClass(DocumentPropertiesClass owner, string name, MsoDocProperties type, object value)
        {
            m_owner = owner;
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; }
        public MsoDocProperties Type { get; }
        public dynamic Value { get; set; }

        public void Delete()
        {
            m_owner.Items.Remove(this);
        }
    }

    /// <summary>A workbook's custom document properties, saved with the workbook file.</summary>
    public class DocumentPropertiesClass : DocumentProperties
    {
        internal readonly List<DocumentPropertyClass> Items = new List<DocumentPropertyClass>();

        public int Count => Items.Count;

        public DocumentProperty this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    return Items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ArgumentException("Value does not fall within the expected range.");
                }
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > Items.Count)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return Items[i - 1];
            }
        }

        /// <summary>
        /// LinkToContent and LinkSource are ignored, so every property holds its own value; in
        /// Office a linked property takes its value from the linked content.
        /// </summary>
        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            if (Items.Any(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new COMException("A property with this name already exists.", unchecked((int)0x80004005));
            }
            var type = CommandBarClass.Given(Type) ? (MsoDocProperties)Convert.ToInt32(Type) : MsoDocProperties.msoPropertyTypeString;
            var property = new DocumentPropertyClass(this, Name, type, CommandBarClass.Given(Value) ? Value : null);
            Items.Add(property);
            return property;
        }

        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public class FileDialogFilterClass : FileDialogFilter
    {
        public FileDialogFilterClass(string description, string extensions)
        {
            Description = description;
            Extensions = extensions;
        }

        public string Description { get; }
        public string Extensions { get; }
    }

    /// <summary>Inert: knows the filters of the save-as dialog and shows nothing.</summary>
    public class FileDialogClass : FileDialog, FileDialogFilters
    {
        private readonly List<FileDialogFilterClass> m_filters = new List<FileDialogFilterClass>();

        /// <summary>
        /// The dialog type is ignored and the filters are always these two; Excel's dialogs list
        /// their own filters for each type.
        /// </summary>
        public FileDialogClass(MsoFileDialogType type)
        {
            m_filters.Add(new FileDialogFilterClass("Excel Workbook", "*.xlsx"));
            m_filters.Add(new FileDialogFilterClass("Excel Macro-Enabled Workbook", "*.xlsm"));
        }

        public FileDialogFilters Filters => this;
        public int Count => m_filters.Count;
        public FileDialogFilter Item(int Index) => m_filters[Index - 1];
        /// <summary>
        /// This always returns 0, the result Office gives when the user cancels; Office returns -1
        /// when the user presses the action button.
        /// </summary>
        public int Show() => 0;
        IEnumerator IEnumerable.GetEnumerator() => m_filters.GetEnumerator();
    }

    /// <summary>Inert: every language id is the current UI culture's.</summary>
    public class LanguageSettingsClass : LanguageSettings
    {
        public int this[MsoAppLanguageID Id] => System.Globalization.CultureInfo.CurrentUICulture.LCID;
    }
}

namespace Microsoft.Vbe.Interop
{
    /// <summary>Inert stand-in for the macro editor.</summary>
    public interface VBProjects : IEnumerable
    {
        int Count { get; }
    }

    public interface VBE
    {
        VBProjects VBProjects { get; }
    }

    public class VBEClass : VBE, VBProjects
    {
        public VBProjects VBProjects => this;
        /// <summary>
        /// There are always zero projects here, whereas the macro editor counts the projects that
        /// are open.
        /// </summary>
        public int Count => 0;
        IEnumerator IEnumerable.GetEnumerator() => new object[0].GetEnumerator();
    }
}

namespace Microsoft.Vbe.Interop.Forms
{
    /// <summary>Stand-in marker: the add-in imports this namespace but uses none of its types.</summary>
    public interface ReturnBoolean
    {
        bool Value { get; set; }
    }
}
