/*
 * Input-text subcomponent that registers the definition's double-click action set and listens to
 * cell selection changes only when the worksheet has data-entry validation enabled.
 */
using System.Windows.Forms;

using xs = oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.ui;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.common.ui;
using RuntimeConfiguration = oracle.adf.client.windows.excel.runtime.ui.RuntimeConfiguration;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// RTInputText runtime class.
    /// </summary>
    internal class RTInputText : RTInputSubcomponent
    {
        #region Construction
        public RTInputText(worksheet.RuntimeWorksheet runtimeWorksheet, 
                           ISubcomponentOwner owner,
                           xs.InputText mdInputText) : base(runtimeWorksheet, owner, mdInputText.Value, mdInputText.ReadOnly)
        {
            // This is a virtual call made from the constructor, so a derived override such as
            // RTInputListOfValues runs here, before the derived constructor body.
            InitializeActions(mdInputText.DoubleClickActionSet);
        }

        /// <see cref="RTComponent.ShouldHookCellSelectionChange"/>
        protected override bool ShouldHookCellSelectionChange {
            // When data-entry validation is disabled, selection changes are not hooked.
            get { return RuntimeWorksheet.IsDataEntryValidationEnabled; }
        }
        #endregion
    }
}
