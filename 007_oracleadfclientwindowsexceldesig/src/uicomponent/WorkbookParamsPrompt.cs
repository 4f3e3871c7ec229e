/*
 * Modal dialog for entering workbook parameter test values. The constructor fills one grid row per
 * dictionary entry, with a read-only name column and an editable value column. It then sizes the
 * form to show up to ten rows within 90% of the primary screen. Clear empties every value cell.
 * OK, whether clicked or triggered by Enter in the grid, rebuilds a dictionary from the rows,
 * which WorkbookParamValues returns. If OK is never clicked, WorkbookParamValues stays null, so
 * callers must check the dialog result first.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.common;

#endregion

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// This dialog prompts for the workbook parameter values and returns the entered key-value pairs when done.
    /// The dialog displays the available parameter keys that were passed in and allows to enter a value for each.
    /// When completed, this form will return the parameter values supplied by the end-user.
    /// </summary>
    /// <since>11.1.2.0.0.3</since>
    internal sealed class WorkbookParamsPrompt : AdfdiForm
    {
        #region Members
        /// <summary>
        /// Data grid view containing the workbook parameters
        /// </summary>
        private AdfdiDataGridView m_dgWorkbookParams;
        /// <summary>
        /// Workbook parameter values
        /// </summary>
        private Dictionary<String, String> m_parameters;
        #endregion

        #region c'tor
        /// <summary>
        /// Constructs the prompt.
        /// </summary>
        /// <param name="parameters">Workbook parameter key-value</param>
        internal WorkbookParamsPrompt(Dictionary<String, String> parameters)
        {
            InitializeComponent();
            // Layout is suspended after the designer setup so that the added rows and the size
            // changes below are laid out once, at ResumeLayout.
            SuspendLayout();

            // Use a standard way to set the UI language for any new form. MBug06509659
            MsgUtils.ConfigureCulture(this);

            //Title - not titled 'Parameters' so as worksheet parameters are not mixed up.
            Text = DTResources.WorkbookParamsPromptTitle;

            //Description
            m_descriptionLabel.Text = DTResources.WorkbookParamsPromptDescription;

            //Buttons
            MsgUtils.SetOkCancelButtonText(m_okButton, m_cancelButton);
            m_clearButton.Text = DTResources.WorkbookParamsPromptClearButton;

            //Parameters
            String[] row = new String[2];
            // Each key goes into the read-only name column and its value into the value column.
            // The key is also put in the row header, which the designer setup keeps hidden.
            foreach (KeyValuePair<String, String> parameter in parameters)
            {
                row[0] = parameter.Key;
                row[1] = parameter.Value;
                int idx = m_dgWorkbookParams.Rows.Add(row);
                m_dgWorkbookParams.Rows[idx].HeaderCell.Value = parameter.Key;
            }

            //Resize
            //Use 90% of the desktop height and width as maximum
            int maxHeight = Screen.PrimaryScreen.Bounds.Height * 9 / 10;
            // The limits use 90% of the primary screen. For example, a 1920 by 1080 screen gives a
            // maximum of 1728 by 972.
            int maxWidth = Screen.PrimaryScreen.Bounds.Width * 9 / 10;
            MaximumSize = new Size(maxWidth, maxHeight);

            //Calculate the heights of the outer frame and one dataGridView row,
            int rowHeight = m_dgWorkbookParams.Rows[0].Height;
            // Reading Rows[0] just above requires at least one parameter, so an empty dictionary
            // makes the constructor throw. outerHeight is everything in the form except the grid,
            // plus one pixel.
            int outerHeight = Height - m_dgWorkbookParams.Height + 1;

            //And determine the minimum height (one row displayed)
            int defaultHeight = rowHeight + outerHeight;

            //Calculate the minimum width
            int minWidth = Math.Min(Math.Min(m_clearButton.Location.X, m_cancelButton.Location.X), m_okButton.Location.X) * 4 + m_clearButton.Width + m_okButton.Width + m_cancelButton.Width;
            //the width-limiting factor may be the description label, in which case we want to honor
            //its larger width
            minWidth = Math.Max(m_descriptionLabel.Width, minWidth);
            // The minimum width is the smallest button X offset times four plus the three button
            // widths, or the description label's width if that is larger. For example, an offset
            // of 12 and buttons 75 wide give 48 + 225 = 273. The minimum height fits one row.
            MinimumSize = new Size(minWidth, defaultHeight);

            //Calculate the height by allowing a maximum of 10 rows (further rows may be viewed using the scroll-bar)
            int rows = Math.Min(parameters.Count, 10);
            int height = rowHeight * rows + outerHeight;
            // At most ten rows are shown, and further rows scroll. For example, 25 parameters with
            // a row height of 22 and an outerHeight of 84 give 22 * 10 + 84 = 304. The form clamps
            // this height to MinimumSize and MaximumSize.
            Height = height;

            Icon = ClientInfo.Instance.GetIcon();

            m_dgWorkbookParams.KeyDown += new KeyEventHandler(HandleKeyDown);

            ResumeLayout();
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                // Enter in the grid clicks the accept button directly. Because m_okButton has
                // DialogResult.OK, this runs HandleOKButtonClick and closes the dialog as
                // accepted, even if no cell was edited.
                if (e.KeyCode == Keys.Enter && AcceptButton != null)
                {
                    // ADFdi Bug # 16541710
                    // if user clicks the dataGridView of the Worksheet Parameters dialog box and hits the Enter key before editing any cell's value, the Worksheet Parameters dialog box closes. 
                    AcceptButton.PerformClick();
                    e.Handled = true;
                }
            });
        }
        #endregion

        #region Public Accesors
        /// <summary>
        /// Returns the prompted for workbook parameter values
        /// </summary>
        internal Dictionary<String, String> WorkbookParamValues
        {
            get { return m_parameters; }
        }
        #endregion

        #region Listener Methods
        /// <summary>
        /// Handles the pressing of the clear button, which empties the value of every parameter row.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Arguments</param>
        private void HandleClearButtonClick(Object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                foreach (DataGridViewRow row in m_dgWorkbookParams.Rows)
                {
                    // Only the value column, index 1, is cleared, and names stay unchanged. Values
                    // become empty strings rather than null, so a following OK returns "" for each
                    // key.
                    row.Cells[1].Value = String.Empty;
                }
            });
        }

        /// <summary>
        /// Handles the pressing of the Ok button. Fetches and returns all parameter values entered in the dialog.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Arguments</param>
        private void HandleOKButtonClick(Object sender, EventArgs e)
        {
	        // A fresh dictionary is built on every OK, replacing any earlier result. It holds
	        // exactly the grid's rows, in grid order.
	        SafeEventHandler.Invoke(() =>
	        {
		        //Fetch the values
		        m_parameters = new Dictionary<String, String>();
		        foreach (DataGridViewRow row in m_dgWorkbookParams.Rows)
		        {
			        // Names come from the original dictionary's keys, so they are non-null and
			        // distinct and Add does not fail on them. A value that started as null stays
			        // null unless it is edited or cleared.
			        m_parameters.Add(row.Cells[0].Value as String, row.Cells[1].Value as String);
		        }
	        });
        }
        #endregion

        #region Generated Code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only when disposing explicitly. The base class
            // then disposes the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            this.m_dgWorkbookParams = new AdfdiDataGridView();
            this.name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_clearButton = new System.Windows.Forms.Button();
            this.m_descriptionLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgWorkbookParams)).BeginInit();
            this.SuspendLayout();
            // 
            // m_dgWorkbookParams
            // 
            this.m_dgWorkbookParams.AllowUserToAddRows = false;
            this.m_dgWorkbookParams.AllowUserToDeleteRows = false;
            this.m_dgWorkbookParams.AllowUserToResizeRows = false;
            this.m_dgWorkbookParams.AllowUserToResizeColumns = true;
            this.m_dgWorkbookParams.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_dgWorkbookParams.BackgroundColor = System.Drawing.SystemColors.Control;
            this.m_dgWorkbookParams.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_dgWorkbookParams.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.m_dgWorkbookParams.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_dgWorkbookParams.ColumnHeadersVisible = false;
            this.m_dgWorkbookParams.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.name,
            this.value});
            this.m_dgWorkbookParams.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
            this.m_dgWorkbookParams.EnableHeadersVisualStyles = false;
            this.m_dgWorkbookParams.Location = new System.Drawing.Point(12, 32);
            this.m_dgWorkbookParams.Name = "m_dgWorkbookParams";
            this.m_dgWorkbookParams.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.m_dgWorkbookParams.RowHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.m_dgWorkbookParams.RowHeadersVisible = false;
            this.m_dgWorkbookParams.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.m_dgWorkbookParams.Size = new System.Drawing.Size(360, 325);
            this.m_dgWorkbookParams.TabIndex = 1;
            this.m_dgWorkbookParams.HasLabelColumn = true;
            this.m_dgWorkbookParams.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // name
            // 
            this.name.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.name.DefaultCellStyle = dataGridViewCellStyle2;
            this.name.HeaderText = "Name";
            this.name.Name = "name";
            this.name.ReadOnly = true;
            this.name.Width = 100;
            // 
            // value
            // 
            this.value.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.value.HeaderText = "Value";
            this.value.Name = "value";
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(216, 373);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.HandleOKButtonClick);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(297, 373);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_clearButton
            // 
            this.m_clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_clearButton.Location = new System.Drawing.Point(12, 373);
            this.m_clearButton.Name = "m_clearButton";
            this.m_clearButton.Size = new System.Drawing.Size(75, 23);
            this.m_clearButton.TabIndex = 4;
            this.m_clearButton.Text = "Clear";
            this.m_clearButton.UseVisualStyleBackColor = true;
            this.m_clearButton.Click += new System.EventHandler(this.HandleClearButtonClick);
            // 
            // m_descriptionLabel
            // 
            this.m_descriptionLabel.AutoSize = true;
            this.m_descriptionLabel.Location = new System.Drawing.Point(10, 9);
            this.m_descriptionLabel.Name = "m_descriptionLabel";
            this.m_descriptionLabel.Size = new System.Drawing.Size(167, 13);
            this.m_descriptionLabel.TabIndex = 0;
            this.m_descriptionLabel.Text = "Workbook Parameter Test Values";
            // 
            // WorkbookParamsPrompt
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(384, 408);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_descriptionLabel);
            this.Controls.Add(this.m_clearButton);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_dgWorkbookParams);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(200, 200);
            this.Name = "WorkbookParamsPrompt";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Workbook Parameters";
            ((System.ComponentModel.ISupportInitialize)(this.m_dgWorkbookParams)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button m_okButton;
        private Button m_cancelButton;
        private Button m_clearButton;
        private Label m_descriptionLabel;
        private DataGridViewTextBoxColumn name;
        private DataGridViewTextBoxColumn value;
        #endregion
    }
}
