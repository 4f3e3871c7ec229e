// Stand-in for the host (not the real add-in runtime): the ribbon types of Microsoft.Office.Tools.Ribbon.
// Controls are plain objects with Label/Visible/Enabled/Tag; a host program shows RibbonBase.Tabs and raises
// Click through PerformClick, and the ribbon's Load/Close through RaiseLoad/RaiseClose.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Ribbon types built as plain in-memory objects. A factory creates the controls and records
    /// every ribbon built with it, and the ribbon collection finds ribbons through that record.
    /// RaiseLoad walks each tab's groups, items and dialog launchers to give them the ribbon's UI
    /// before it raises Load.
    /// </summary>
    public interface IRibbonExtension
    {
    }

    public interface RibbonUIEventArgs
    {
        IRibbonUI RibbonUI { get; }
    }

    public interface RibbonControlEventArgs
    {
        RibbonControl Control { get; }
    }

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public interface RibbonControlId
    {
        string CustomId { get; }
    }

    public interface RibbonComponent
    {
        string Name { get; set; }
        object Tag { get; set; }
        IRibbonUI RibbonUI { get; }
        RibbonComponent Parent { get; }
        void SuspendLayout();
        void ResumeLayout(bool performLayout = true);
        void PerformLayout();
    }

    public interface RibbonControl : RibbonComponent
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
    }

    public interface RibbonButton : RibbonControl
    {
        event RibbonControlEventHandler Click;
        RibbonControlSize ControlSize { get; set; }
        Image Image { get; set; }
        string Label { get; set; }
        string KeyTip { get; set; }
        string ScreenTip { get; set; }
        bool ShowImage { get; set; }
        bool ShowLabel { get; set; }
        string SuperTip { get; set; }
    }

    public interface RibbonToggleButton : RibbonButton
    {
        bool Checked { get; set; }
    }

    public interface RibbonMenu : RibbonControl
    {
        RibbonControlSize ControlSize { get; set; }
        bool Dynamic { get; set; }
        Image Image { get; set; }
        IList<RibbonControl> Items { get; }
        string Label { get; set; }
        string KeyTip { get; set; }
        string ScreenTip { get; set; }
        bool ShowImage { get; set; }
        bool ShowLabel { get; set; }
        string SuperTip { get; set; }
    }

    public interface RibbonDialogLauncher : RibbonComponent
    {
        bool Enabled { get; set; }
        Image Image { get; set; }
        string KeyTip { get; set; }
        string ScreenTip { get; set; }
        string SuperTip { get; set; }
    }

    public interface RibbonGroup : RibbonComponent
    {
        RibbonDialogLauncher DialogLauncher { get; set; }
        event RibbonControlEventHandler DialogLauncherClick;
        IList<RibbonControl> Items { get; }
        string Label { get; set; }
        bool Visible { get; set; }
    }

    public interface RibbonTab : RibbonComponent
    {
        RibbonControlId ControlId { get; }
        IList<RibbonGroup> Groups { get; }
        string KeyTip { get; set; }
        string Label { get; set; }
        bool Visible { get; set; }
    }

    public interface RibbonFactory
    {
        RibbonButton CreateRibbonButton();
        RibbonDialogLauncher CreateRibbonDialogLauncher();
        RibbonGroup CreateRibbonGroup();
        RibbonMenu CreateRibbonMenu();
        RibbonTab CreateRibbonTab();
        RibbonToggleButton CreateRibbonToggleButton();
    }

    public interface RibbonReadOnlyCollection : IList<IRibbonExtension>
    {
        IRibbonExtension GetRibbon(Type ribbonType);
        IList<IRibbonExtension> GetRibbonContextCollection(object context, Type ribbonType);
    }

    /// <summary>The office ribbon UI: remembers the tab last activated; redrawing is left to the host program.</summary>
    public class RibbonUIClass : IRibbonUI
    {
        public string ActiveTabId { get; private set; }
        public event EventHandler Invalidated;
        public void ActivateTab(string ControlID) { ActiveTabId = ControlID; Invalidated?.Invoke(this, EventArgs.Empty); }
        public void Invalidate() { Invalidated?.Invoke(this, EventArgs.Empty); }
        public void InvalidateControl(string ControlID) { Invalidated?.Invoke(this, EventArgs.Empty); }
    }

    public sealed class RibbonUIEventArgsClass : RibbonUIEventArgs
    {
        public RibbonUIEventArgsClass(IRibbonUI ui) { RibbonUI = ui; }
        public IRibbonUI RibbonUI { get; }
    }

    public sealed class RibbonControlEventArgsClass : RibbonControlEventArgs
    {
        public RibbonControlEventArgsClass(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; }
    }

    public sealed class RibbonControlIdClass : RibbonControlId
    {
        public string CustomId { get; set; }
    }

    /// <summary>Common state of every ribbon component; the owning ribbon gives it its RibbonUI.</summary>
    public abstract class RibbonComponentClass : RibbonComponent
    {
        public string Name { get; set; }
        public object Tag { get; set; }
        public RibbonComponent Parent { get; internal set; }
        internal RibbonBase Ribbon { get; set; }
        public IRibbonUI RibbonUI => Ribbon?.RibbonUI;
        /// <summary>
        /// These three bodies are empty in this stub, so layout is never suspended or redone; in
        /// the runtime, these calls defer layout changes and apply them later.
        /// </summary>
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout = true) { }
        public void PerformLayout() { }
        public override string ToString() => GetType().Name + " " + Name;
    }

    /// <summary>A list of child components that sets each child's parent.</summary>
    public sealed class ChildList<T> : Collection<T> where T : class
    {
        private readonly RibbonComponentClass m_owner;
        public ChildList(RibbonComponentClass owner) { m_owner = owner; }
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is RibbonComponentClass c) { c.Parent = m_owner; }
        }
    }

    /// <summary>
    /// One class serves both button kinds, so a button from CreateRibbonButton also passes an is
    /// RibbonToggleButton test here, which a plain runtime button does not. Only IsToggle tells the
    /// two kinds apart.
    /// </summary>
    public class RibbonButtonClass : RibbonComponentClass, RibbonToggleButton
    {
        public event RibbonControlEventHandler Click;
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public RibbonControlSize ControlSize { get; set; }
        public Image Image { get; set; }
        public string Label { get; set; }
        public string KeyTip { get; set; }
        public string ScreenTip { get; set; }
        public bool ShowImage { get; set; }
        public bool ShowLabel { get; set; } = true;
        public string SuperTip { get; set; }
        public bool Checked { get; set; }
        public bool IsToggle { get; internal set; }

        /// <summary>Raises Click as Office does when the user presses the control (a toggle button flips Checked first).</summary>
        public void PerformClick()
        {
            if (!Enabled)
            {
                return;
            }
            if (IsToggle)
            {
                Checked = !Checked;
            }
            Click?.Invoke(this, new RibbonControlEventArgsClass(this));
        }
    }

    public class RibbonMenuClass : RibbonComponentClass, RibbonMenu
    {
        public RibbonMenuClass() { Items = new ChildList<RibbonControl>(this); }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public RibbonControlSize ControlSize { get; set; }
        public bool Dynamic { get; set; }
        public Image Image { get; set; }
        public IList<RibbonControl> Items { get; }
        public string Label { get; set; }
        public string KeyTip { get; set; }
        public string ScreenTip { get; set; }
        public bool ShowImage { get; set; }
        public bool ShowLabel { get; set; } = true;
        public string SuperTip { get; set; }
    }

    public class RibbonDialogLauncherClass : RibbonComponentClass, RibbonDialogLauncher
    {
        public bool Enabled { get; set; } = true;
        public Image Image { get; set; }
        public string KeyTip { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
    }

    public class RibbonGroupClass : RibbonComponentClass, RibbonGroup
    {
        public RibbonGroupClass() { Items = new ChildList<RibbonControl>(this); }
        public RibbonDialogLauncher DialogLauncher { get; set; }
        public event RibbonControlEventHandler DialogLauncherClick;
        public IList<RibbonControl> Items { get; }
        public string Label { get; set; }
        public bool Visible { get; set; } = true;

        /// <summary>Raises DialogLauncherClick as Office does when the user presses the group's launcher.</summary>
        public void PerformDialogLauncherClick()
        {
            if (DialogLauncher != null && DialogLauncher.Enabled)
            {
                DialogLauncherClick?.Invoke(this, new RibbonControlEventArgsClass(null));
            }
        }
    }

    public class RibbonTabClass : RibbonComponentClass, RibbonTab
    {
        private readonly RibbonControlIdClass m_controlId = new RibbonControlIdClass();
        public RibbonTabClass() { Groups = new ChildList<RibbonGroup>(this); }
        public RibbonControlId ControlId => m_controlId;
        public IList<RibbonGroup> Groups { get; }
        public string KeyTip { get; set; }
        public string Label { get; set; }
        public bool Visible { get; set; } = true;
        internal void SetCustomId(string id) { if (m_controlId.CustomId == null) { m_controlId.CustomId = id; } }
    }

    /// <summary>Creates the ribbon controls and remembers the ribbons built with it.</summary>
    public class RibbonFactoryClass : RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();
        public RibbonButton CreateRibbonButton() => new RibbonButtonClass();
        public RibbonDialogLauncher CreateRibbonDialogLauncher() => new RibbonDialogLauncherClass();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroupClass();
        public RibbonMenu CreateRibbonMenu() => new RibbonMenuClass();
        public RibbonTab CreateRibbonTab() => new RibbonTabClass();
        public RibbonToggleButton CreateRibbonToggleButton() => new RibbonButtonClass { IsToggle = true };
    }

    /// <summary>Base of a designer ribbon. A host program shows <see cref="Tabs"/> and calls RaiseLoad once shown.</summary>
    public abstract class RibbonBase : Component, IRibbonExtension
    {
        private readonly List<RibbonTab> m_tabs = new List<RibbonTab>();

        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            (factory as RibbonFactoryClass)?.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public IList<RibbonTab> Tabs => m_tabs;
        public string RibbonType { get; set; }
        public IRibbonUI RibbonUI { get; private set; }
        public event RibbonUIEventHandler Load;
        public event EventHandler Close;

        /// <summary>Gives the ribbon its UI and raises Load, as Office does when it first shows the ribbon.</summary>
        public void RaiseLoad(IRibbonUI ribbonUI = null)
        {
            RibbonUI = ribbonUI ?? new RibbonUIClass();
            foreach (var tab in m_tabs)
            {
                if (tab is RibbonTabClass t)
                {
                    t.SetCustomId(t.Name);
                }
                Attach(tab);
            }
            Load?.Invoke(this, new RibbonUIEventArgsClass(RibbonUI));
        }

        /// <summary>Raises Close, as Office does when the ribbon goes away.</summary>
        public void RaiseClose()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        private void Attach(object component)
        {
            if (component is RibbonComponentClass c)
            {
                c.Ribbon = this;
            }
            IEnumerable children = (component as RibbonTab)?.Groups ?? (IEnumerable)(component as RibbonGroup)?.Items ?? (component as RibbonMenu)?.Items;
            if (children != null)
            {
                foreach (var child in children)
                {
                    Attach(child);
                }
            }
            if (component is RibbonGroup g && g.DialogLauncher != null)
            {
                Attach(g.DialogLauncher);
            }
        }
    }

    /// <summary>The add-in's ribbons: those built with the same factory.</summary>
    public abstract class RibbonCollectionBase : RibbonReadOnlyCollection
    {
        private readonly RibbonFactory m_factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            m_factory = factory;
        }

        private IList<IRibbonExtension> Items =>
            (m_factory as RibbonFactoryClass)?.Ribbons.Cast<IRibbonExtension>().ToList() ?? new List<IRibbonExtension>();

        protected T GetRibbon<T>() where T : IRibbonExtension => (T)GetRibbon(typeof(T));

        public IRibbonExtension GetRibbon(Type ribbonType) => Items.FirstOrDefault(r => ribbonType.IsInstanceOfType(r));

        /// <summary>
        /// The context argument is ignored and every ribbon of the type is returned; the runtime
        /// returns only the ribbons of the given window or inspector.
        /// </summary>
        public IList<IRibbonExtension> GetRibbonContextCollection(object context, Type ribbonType) =>
            Items.Where(r => ribbonType.IsInstanceOfType(r)).ToList();

        public IRibbonExtension this[int index] { get => Items[index]; set => throw new NotSupportedException(); }
        public int Count => Items.Count;
        public bool IsReadOnly => true;
        public int IndexOf(IRibbonExtension item) => Items.IndexOf(item);
        public bool Contains(IRibbonExtension item) => Items.Contains(item);
        public void CopyTo(IRibbonExtension[] array, int arrayIndex) => Items.CopyTo(array, arrayIndex);
        public IEnumerator<IRibbonExtension> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Insert(int index, IRibbonExtension item) => throw new NotSupportedException();
        public void RemoveAt(int index) => throw new NotSupportedException();
        public void Add(IRibbonExtension item) => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();
        public bool Remove(IRibbonExtension item) => throw new NotSupportedException();
    }
}
