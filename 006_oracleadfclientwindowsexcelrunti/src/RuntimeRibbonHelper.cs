/*
 * Supplies the ribbon with labels and per-sheet commands for an integrated workbook, built from a
 * toolbar menu definition. The constructor evaluates every workbook menu item label once into an
 * ordered list, using a configured label expression when present and a resource string otherwise.
 * Worksheet commands are built lazily for the active sheet and cached per sheet, and each built
 * item is also recorded by id so InvokeWorksheetCommand can run it later. A command can therefore
 * only be invoked after the list for its sheet has been requested at least once.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime
{
    public sealed class RuntimeRibbonHelper
    {
        #region Data members

        ExcelController m_controller;
        ToolbarMenu m_ribbonDef;
        // affected/listening components cache
        Dictionary<DIWorksheet, List<WorksheetCommand>> m_worksheetCommandCache
            = new Dictionary<DIWorksheet, List<WorksheetCommand>>();

        /// <summary>
        /// Maps menu item id to item across every sheet whose command list has been built; a later
        /// sheet with an item of the same id replaces the earlier entry.
        /// </summary>
        Dictionary<string, RTMenuItem> m_menuItems = new Dictionary<string, RTMenuItem>();
        string m_title;
        /// <summary>
        /// A list rather than a dictionary, so order follows the definition and duplicate methods
        /// are kept; lookups return the first match.
        /// </summary>
        List<KeyValuePair<WorkbookMethod, string>> m_workbookMethodLabels;

        #endregion Data members

        #region Constructors

        internal RuntimeRibbonHelper(ExcelController controller, ToolbarMenu ribbonDef)
        {
            m_controller = controller;
            m_ribbonDef = ribbonDef;
            Initialize();
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Returns null when the method has no item in the definition, and an empty string when it
        /// has one whose evaluated label is null, so callers can tell an absent item from a blank
        /// label.
        /// </summary>
        public string GetWorkbookMethodLabel(WorkbookMethod method)
        {
            foreach (KeyValuePair<WorkbookMethod, string> kv in m_workbookMethodLabels)
            {
                if (kv.Key == method)
                {
                    return kv.Value != null ? kv.Value : string.Empty;
                }
            }
            return null;
        }
        #endregion Public methods

        #region Private methods

        void Initialize()
        {
            m_workbookMethodLabels = new List<KeyValuePair<WorkbookMethod, string>>();
            if (m_ribbonDef.WorkbookMenuItems == null)
            {
                // no more work to do
                return;
            }

            // Labels are evaluated once here and stored as strings, so later reads of
            // GetWorkbookMethodLabel never re-evaluate the expressions.
            foreach (WorkbookMenuItem menuItem in m_ribbonDef.WorkbookMenuItems)
            {
                string label;
                LabelExpression le = menuItem.Label;
                // An expression whose value is null or empty counts as unconfigured and falls back
                // to the resource label.
                if (le != null && !string.IsNullOrEmpty(le.Value))
                {
                    // there is a configured label, evaluate it
                    RTLabelExpression lbl = new RTLabelExpression(m_controller, this, le);
                    lbl.PropertyName = "WorkbookMenuItem.Label";
                    label = lbl.Value;
                }
                else
                {
                    // pull the label from resources
                    label = GetDefaultWorkbookMethodLabel(menuItem.Method);
                }
                m_workbookMethodLabels.Add(
                    new KeyValuePair<WorkbookMethod, string>(menuItem.Method, label));
            }
        }

        static string GetDefaultWorkbookMethodLabel(WorkbookMethod workbookMethod)
        {
            WorkbookMethod wm = workbookMethod;
            switch (wm)
            {
                case WorkbookMethod.Login:
                    return RuntimeRibbonResources.LoginCommandLabel;
                case WorkbookMethod.Logout:
                    return RuntimeRibbonResources.LogoutCommandLabel;
                case WorkbookMethod.ClearAllData:
                    return RuntimeRibbonResources.ClearAllDataCommandLabel;
                case WorkbookMethod.EditOptions:
                    return RuntimeRibbonResources.EditOptionsCommandLabel;
                case WorkbookMethod.ViewAboutDialog:
                    return RuntimeRibbonResources.AboutCommandLabel;
            }
            // Any method other than the five above has no default label, so an item of that kind
            // without a configured label makes construction fail with NotSupportedException.
            throw new System.NotSupportedException("Unexpected workbook method: " + workbookMethod);
        }

        #endregion Private methods

        #region Public properties

        public bool Visible
        {
            get
            {
                // Visibility follows the definition's Enabled flag directly.
                return m_ribbonDef.Enabled;
            }
        }

        public string Title
        {
            get
            {
                // Evaluated on first read and cached; if the expression yields null, it is
                // evaluated again on each read.
                if (m_title == null)
                {
                    RTLabelExpression le
                        = new RTLabelExpression(m_controller, this, m_ribbonDef.Title);
                    le.PropertyName = "Workbook.ToolbarMenu.Title";
                    m_title = le.Value;
                }
                return m_title;
            }
        }

        public List<WorksheetCommand> GetCurrentWorksheetCommands()
        {
            DIWorksheet activeSheet = m_controller.GetActiveDIWorksheet();
            if (activeSheet == null)
            {
                return null;
            }

            List<WorksheetCommand> commands;
            // Entries are keyed by the sheet object and nothing in this class removes them, so
            // each sheet's command list is built only once.
            if (m_worksheetCommandCache.TryGetValue(activeSheet, out commands))
            {
                // Several sheets may share an id, so this sheet's items are recorded again.
                foreach (RTMenuItem item in activeSheet.MenuItems.Items)
                    m_menuItems[item.Id] = item;
                return commands;
            }

            // cache miss
            commands = BuildWorksheetCommandList(activeSheet);
            m_worksheetCommandCache[activeSheet] = commands;
            return commands;
        }

        private List<WorksheetCommand> BuildWorksheetCommandList(DIWorksheet sheet)
        {
            List<WorksheetCommand> commands = new List<WorksheetCommand>();

            // query the sheet for a list of listening components
            foreach (RTMenuItem item in sheet.MenuItems.Items)
            {
                commands.Add(new WorksheetCommand(item.Id, item.Caption));
                // Recorded so InvokeWorksheetCommand can find the item by id without rebuilding
                // any list.
                m_menuItems[item.Id] = item;
            }

            return commands;
        }

        public void InvokeWorksheetCommand(string id)
        {
            RTMenuItem menuItem;
            // An id not seen in any built list is ignored silently rather than raising an error.
            if (!m_menuItems.TryGetValue(id, out menuItem))
            {
                return;
            }
            menuItem.Invoke();
        }
        #endregion Public properties
    }

    /// <summary>
    /// Simple outer class that describes the executable commands available on the type-specific context menu.
    /// </summary>
    public struct WorksheetCommand : IEquatable<WorksheetCommand>
    {
        /// <summary>
        /// Create a new worksheet command instance.
        /// </summary>
        internal WorksheetCommand(string id, string label)
            : this()
        {
            this.Id = id;
            this.Label = label;
        }

        /// <summary>
        /// Gets the ID passed into the constructor.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the label for this command
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// Two commands are equal when their ids match ordinally; the label is ignored.
        /// </summary>
        public bool Equals(WorksheetCommand other)
        {
            return string.Equals(Id, other.Id, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return (obj is WorksheetCommand && Equals((WorksheetCommand)obj));
        }

        public override int GetHashCode()
        {
            return (null == Id) ? 0 : Id.GetHashCode();
        }
    }
}
