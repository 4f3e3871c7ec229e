/*
 * Shows a one-line text prompt whose OK button is enabled only while the text passes validation.
 * Every text change, and every assignment to Setting, reruns IsValid through UpdateButtons.
 * IsValid rejects empty text when empty values are disallowed and otherwise defers to the optional
 * Validator predicate.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.common
{
    /// <summary>
    /// A dialog to display a user-specific item that may have a validator.
    /// By default, you may select <c>OK</c> even when the item is set to an empty string.
    /// To prevent this, specify false for the <c>allowEmpty</c> parameter of the constructor.
    /// Furthermore, you may set a <see cref="Predicate{String}">Predicate</see> for additional validation.
    /// </summary>
    public sealed partial class EditTextSettingDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private Button m_btnCancel;
        private Button m_btnOK;
        private TextBox m_tbSetting;
        private Label m_lblPrompt;
        /// <summary>
        /// Defaults to true. The constructor sets it before assigning Setting, so the first
        /// validation already uses the caller's choice.
        /// </summary>
        private bool m_allowEmpty = true;

        public EditTextSettingDialog(string title, string prompt, string setting, bool allowEmpty)
        {
            InitializeComponent();
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
            MsgUtils.ConfigureCulture(this);
            MsgUtils.AdjustMaxWidthToScreen(m_lblPrompt);
            m_allowEmpty = allowEmpty;
            Text = title;
            m_lblPrompt.Text = prompt;
            // Assigned last, after the allow-empty flag, so UpdateButtons sees the final flag; a
            // null setting is shown as empty text.
            Setting = setting;
        }

        /// <summary>
        /// Gets or sets the item being set.
        /// </summary>
        /// <value>The item being set.</value>
        public string Setting
        {
            get
            {
                return Value;
            }
            set
            {
                // Null is stored as the empty string, so the getter never returns null.
                Value = value != null 
                    ? value 
                    : string.Empty;
                UpdateButtons();
            }
        }

        /// <summary>
        /// Gets or sets the validator that may apply additional validation logic to the proposed settings item.
        /// </summary>
        /// <value>The validator.</value>
        public Predicate<string> Validator
        {
            get { return m_validator; }
            set
            {
                m_validator = value;
                UpdateButtons();
            }
        }

        private Predicate<string> m_validator;

        private void HandleSettingTextChanged(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(UpdateButtons);
        }

        private string Value 
        {
            get
            {
                return m_tbSetting.Text;
            }
            set
            {
                m_tbSetting.Text = value;
            }
        }

        private void UpdateButtons()
        {
            m_btnOK.Enabled = IsValid();
        }

        /// <summary>
        /// Returns whether the current setting is valid.
        /// </summary>
        /// <returns><c>false</c> if the user-specified settings item is empty and has not set the AllowEmpty property; else whether the optionally-selected Validator returns true for the proposed item.</returns>
        private bool IsValid()
        {
            // With allowEmpty false and empty text, OK is disabled even if a Validator would
            // accept "". With allowEmpty true and no Validator, any text, including empty text, is
            // valid.
            if (!m_allowEmpty && string.IsNullOrEmpty(Value))
            {
                return false;
            }
            if (Validator == null)
            {
                return true;
            }
            // Assigning Validator calls UpdateButtons, so the new predicate takes effect at once.
            return Validator(Value);
        }

    }
}
