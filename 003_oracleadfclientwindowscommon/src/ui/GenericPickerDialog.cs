/*
 * A dialog that lists the given choices under a prompt and lets the user pick one with OK. The
 * starting item is preselected; SelectedItem is the pick once the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using oracle.adf.client.windows.common.res;

namespace oracle.adf.client.windows.common.ui
{
    /// <summary>
    /// Lets the user pick one item of a list.
    /// </summary>
    /// <typeparam name="T">Type of the items.</typeparam>
    public class GenericPickerDialog<T> : Form
    {
        private readonly List<T> m_choices;
        private readonly T m_initialItem;
        private readonly Label m_lblPrompt = new Label();
        private readonly ListBox m_listBox = new ListBox();
        private readonly Button m_btnOk = new Button();
        private readonly Button m_btnCancel = new Button();

        /// <summary>
        /// Creates the dialog over the choices, with initialItem preselected.
        /// </summary>
        public GenericPickerDialog(List<T> choices, T initialItem)
        {
            m_choices = choices;
            m_initialItem = initialItem;

            Text = CommonResources.PickerTitle;
            m_lblPrompt.Text = CommonResources.PickerDefaultPrompt;
            m_lblPrompt.Dock = DockStyle.Top;
            m_listBox.Dock = DockStyle.Fill;
            m_listBox.DoubleClick += (s, e) => SafeEventHandler.Invoke(() => { if (m_listBox.SelectedIndex >= 0) DialogResult = DialogResult.OK; });
            m_listBox.SelectedIndexChanged += (s, e) => m_btnOk.Enabled = m_listBox.SelectedIndex >= 0;

            MsgUtils.SetOkCancelButtonText(m_btnOk, m_btnCancel);
            m_btnOk.DialogResult = DialogResult.OK;
            m_btnCancel.DialogResult = DialogResult.Cancel;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(m_btnCancel);
            buttons.Controls.Add(m_btnOk);

            Controls.Add(m_listBox);
            Controls.Add(m_lblPrompt);
            Controls.Add(buttons);
            AcceptButton = m_btnOk;
            CancelButton = m_btnCancel;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MsgUtils.ConfigureCulture(this);
        }

        /// <summary>
        /// Dialog caption.
        /// </summary>
        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Instructional text above the list.
        /// </summary>
        public string Prompt
        {
            get { return m_lblPrompt.Text; }
            set { m_lblPrompt.Text = value; }
        }

        /// <summary>
        /// When true, the choices are listed in the order of their display text.
        /// </summary>
        public bool AutoSortChoices { get; set; }

        /// <summary>
        /// The item the user picked.
        /// </summary>
        public T SelectedItem
        {
            get { return m_listBox.SelectedIndex >= 0 ? (T)m_listBox.SelectedItem : default(T); }
        }

        /// <summary>
        /// Names the property of the items that is displayed.
        /// </summary>
        public void SetDisplayMember(string displayMember)
        {
            m_listBox.DisplayMember = displayMember;
        }

        /// <summary>
        /// Fills the list when the dialog is shown.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            IEnumerable<T> items = m_choices;
            if (AutoSortChoices)
            {
                items = m_choices.OrderBy(item => m_listBox.GetItemText(item), StringComparer.CurrentCultureIgnoreCase);
            }
            foreach (T item in items)
            {
                m_listBox.Items.Add(item);
            }
            m_listBox.SelectedIndex = m_initialItem == null ? -1 : m_listBox.Items.IndexOf(m_initialItem);
            m_btnOk.Enabled = m_listBox.SelectedIndex >= 0;
            base.OnLoad(e);
        }
    }
}
