/*
 * Wraps one worksheet menu item's metadata in a runtime object that pairs a label expression with
 * the action set to run when the item is chosen. Bind binds the actions and then the label; Invoke
 * runs the actions only while the item is enabled, and Terminate disables it.
 */
using System;

using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTMenuItem : RTComponent
    {
        public RTMenuItem(DIWorksheet diSheet, WorksheetMetadata mdWorksheet, WorksheetMenuItem mdMenuItem)
            : base(diSheet, mdWorksheet)
        {
            m_worksheetMenuItem = mdMenuItem;

            m_actions = new RTActionCollection(diSheet, mdMenuItem.SelectActionSet, this);

            m_labelExpression = new RTLabelExpression(diSheet, this, mdMenuItem.Label);
            // The label expression is tagged with this item's ID and the property name "Label" so
            // it is tied to this component and property.
            m_labelExpression.ComponentId = this.Id;
            m_labelExpression.PropertyName = "Label";

            // By default, they are enabled
            m_isEnabled = true;
        }

        public override void Bind()
        {
            m_actions.Bind();
            m_labelExpression.Bind();
            m_isEnabled = true;
        }

        public void Invoke()
        {
            if (m_isEnabled)
                m_actions.Invoke(m_labelExpression.Value);
        }

        public override String Id
        {
            get { return m_worksheetMenuItem.ID; }
        }

        public String Caption
        {
            get { return m_labelExpression.Value; }
        }

        public override void Terminate()
        {
            m_isEnabled = false;
        }

        private RTActionCollection m_actions;
        private RTLabelExpression m_labelExpression;
        private WorksheetMenuItem m_worksheetMenuItem;
        /// <summary>
        /// The constructor and Bind set this to true and only Terminate clears it, so a terminated
        /// item ignores every Invoke until it is bound again.
        /// </summary>
        private bool m_isEnabled;
    }
}
