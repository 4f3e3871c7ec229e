/*
 * Shows the results of a prerequisite check in a grid and lets the user rerun the checks, fix
 * problems and save a report. The constructor builds the controls, localizes their text, then
 * creates a report. PopulateGrid turns each item in the report's PrimarySettings into one row,
 * with a hidden fourth column that carries help text. Selecting a row copies that help text into
 * the rich text box below, and with no selection the box shows default help. The Run, Fix and Save
 * buttons all act on the single m_report field, and Fix is enabled only while the report says a
 * fixable problem remains.
 */
namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using System.Windows.Forms;
    using oracle.adf.client.windows.excel.tools.healthcheck.Properties;
    using oracle.adf.client.windows.excel.tools.healthcheck.res;

    /// <summary>
    /// WinForm for the HealthCheck tool.
    /// </summary>
    /// <remarks>
    /// This form is meant to be loaded into Excel application in order to
    /// show list of prerequisites, indicate whether the prerequisites are
    /// met in the user environment, and provide HowTo steps to fix those
    /// commonly found issues in the user environment.
    /// </remarks>
    internal class HealthCheckForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Container for all controls.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// HCReport object to track the verification results.
        /// </summary>
        private HealthCheckReport m_report;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal HealthCheckForm()
        {
            // InitializeComponent must run first: the control fields that InitializeUI and
            // CreateNewReport touch are null until it creates them.
            InitializeComponent();
            InitializeUI();

            // The first report is built here, so the grid is already filled when the form is
            // shown.
            CreateNewReport();
        }

        /// <summary>
        /// Initialize UI strings to the default string table.
        /// </summary>
        private void InitializeUI()
        {
            // Mirrors the form when the current UI culture writes right to left; both properties
            // are set because RightToLeft alone does not mirror the form's layout.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
                this.RightToLeftLayout = true;
            }
            else
            {
                this.RightToLeft = System.Windows.Forms.RightToLeft.No;
                this.RightToLeftLayout = false;
            }

            // The window icon is swapped only when IsForRestAddin is true; otherwise the icon set
            // by the designer stays.
            if (HealthCheckReport.IsForRestAddin)
            {
                 Icon = Properties.Resources.appbuilder_32;
            }

            // The same flag picks the add-in display name that is formatted into both the title
            // and the description, replacing the designer's default text.
            this.Text = StringHelper.SafeFormat(FormResources.ApplicationName, HealthCheckReport.IsForRestAddin ? "Oracle Visual Builder Add-in for Excel" : "Oracle ADF Desktop Integration Add-in for Excel"); 
            m_lblDesc.Text = StringHelper.SafeFormat(FormResources.HelpText, HealthCheckReport.IsForRestAddin ? "Oracle Visual Builder Add-in for Excel" : "Oracle ADF Desktop Integration Add-in for Excel");
            m_btnRun.Text = FormResources.RunButtonText;
            m_btnFix.Text = FormResources.FixButtonText;
            m_btnSave.Text = FormResources.SaveButtonText;
            m_tbCopyright.Text = StringHelper.SafeFormat(FormResources.Copyright, 2019);
            ItemNameCol.HeaderText = FormResources.ItemColHeader;
            ItemResultCol.HeaderText = FormResources.ResultColHeader;
            ItemCommentCol.HeaderText = FormResources.CommentColHeader;
            // Accessible names and descriptions are copied from the localized strings, so
            // assistive tools read the same text the user sees.
            this.AccessibleName = this.Text;
            this.AccessibleDescription = m_lblDesc.Text;
            m_btnFix.AccessibleName = FormResources.FixButtonText;
            m_btnRun.AccessibleName = FormResources.RunButtonText;
            m_btnSave.AccessibleName = FormResources.SaveButtonText;
            // Selected rows get a light background with black text instead of the system
            // highlight, which keeps the status icons and text readable.
            m_dgPrimarySettings.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.AliceBlue;
            m_dgPrimarySettings.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;            
        }

        /// <summary>
        /// Populate the result datagrid with the HC report data.
        /// </summary>
        private void PopulateGrid()
        {
            // Layout is suspended while all rows are rebuilt and resumed at the end, so the grid
            // lays out once instead of once per row.
            m_dgPrimarySettings.SuspendLayout();
            // Rows are cleared on every call, so a rerun replaces the old rows rather than
            // appending; an empty PrimarySettings leaves an empty grid.
            m_dgPrimarySettings.Rows.Clear();
            foreach (HealthCheckItem item in m_report.PrimarySettings)
            {
                // Rows.Add() returns the index of the new row, which is then used to fetch that
                // row for filling.
                DataGridViewRow row = m_dgPrimarySettings.Rows[m_dgPrimarySettings.Rows.Add()];
                PopulateRow(item, row);
            }
            // Leaves no row selected, so the selection handler falls back to the default help text
            // until the user picks a row.
            m_dgPrimarySettings.ClearSelection();
            // Widths are recomputed from the visible cells because the new names and comments can
            // differ in length from the previous run.
            m_dgPrimarySettings.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
            m_dgPrimarySettings.ResumeLayout(true); // does nothing if SuspendLayout() isn't issued before this call
        }

        /// <summary>
        /// Populate a row in the grid.
        /// </summary>
        /// <param name="item">Check result.</param>
        /// <param name="row">The datagridview row object.</param>
        private static void PopulateRow(HealthCheckItem item, DataGridViewRow row)
        {
            // These indexes must match the column order given to the grid in InitializeComponent
            // and the index 3 that HandleSelectionChanged reads.
            const int ItemNameColIdx = 0;
            const int ItemResultColIdx = 1;
            const int ItemCommentColIdx = 2;
            const int ItemHelpTextColIdx = 3;

            // Note that make sure HealthCheckItem is never null. All PrimarySettings
            // items are HealthCheckItems with null or empty comments if there is nothing
            // to tell to the user.

            // Populate the name cell
            (row.Cells[ItemNameColIdx] as DataGridViewTextBoxCell).Value = item.Name;
            
            // Populate result cell.
            switch (item.Result)
            {
                // Each result sets the icon, an accessible value that screen readers announce in
                // place of the image, and a tooltip.
                case HealthCheckResult.Succeeded:
                    (row.Cells[ItemResultColIdx] as DataGridViewImageCell).Value = s_succeededBitmap;
                    (row.Cells[ItemResultColIdx] as DataGridViewImageCell).Description = FormResources.ItemResultSucceededIcon;
                    (row.Cells[ItemResultColIdx] as DataGridViewImageCell).ToolTipText = FormResources.ItemResultSucceeded;
                    break;
                case HealthCheckResult.Failed:
                    (row.Cells[ItemResultColIdx] as DataGridViewImageCell).Value = s_failedBitmap;
                    (row.Cells[ItemResultColIdx] as DataGridViewImageCell).Description = FormResources.ItemResultFailedIcon; 
                    (row.Cells[ItemResultColIdx] as DataGridViewImageCell).ToolTipText = FormResources.ItemResultFailed;
                    break;
                case HealthCheckResult.Warning:
                // Any other result falls through to here, including the Info result given by the
                // two-argument HealthCheckItem constructor, so such an item shows the warning
                // icon.
                default:
                    (row.Cells[ItemResultColIdx] as DataGridViewImageCell).Value = s_warningBitmap;
                    (row.Cells[ItemResultColIdx] as DataGridViewImageCell).Description = FormResources.ItemResultWarningIcon;
                    (row.Cells[ItemResultColIdx] as DataGridViewImageCell).ToolTipText = FormResources.ItemResultWarning;
                    break;
            }

            // Populate comment cell.
            (row.Cells[ItemCommentColIdx] as DataGridViewTextBoxCell).Value = item.Comment;

            (row.Cells[ItemHelpTextColIdx] as DataGridViewTextBoxCell).Value = item.HelpText;
        }

        #region event handlers.

        /// <summary>
        /// Create a new report and populate the grid.
        /// </summary>
        private void CreateNewReport()
        {
            // Each call replaces the previous report object, so earlier results are no longer
            // reachable from the form.
            m_report = new HealthCheckReport();
            PopulateGrid();

            // Recomputed after every report, so Fix turns off once no fixable problem is reported.
            if (m_report.IsFixableProblemFound)
            {
                m_btnFix.Enabled = true;
            }
            else
            {
                m_btnFix.Enabled = false;
            }

            // Save starts disabled in the designer and is enabled once any report exists.
            m_btnSave.Enabled = true;
        }

        /// <summary>
        /// Event handler for Run button clicking.
        /// </summary>
        /// <param name="sender">Event source object.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleRunButtonClicked(object sender, EventArgs e)
        {
            // A rerun is simply a fresh report built from scratch.
            CreateNewReport();
        }

        /// <summary>
        /// Event handler for Save button clicking.
        /// </summary>
        /// <param name="sender">Event source object.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleSaveButtonClicked(object sender, EventArgs e)
        {
            // The report handles saving itself; the form passes it no file name.
            m_report.Save();
        }

        /// <summary>
        /// Event handler to populate help text for hyperlink.
        /// </summary>
        /// <param name="sender">Event source object.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleSelectionChanged(object sender, EventArgs e)
        {
            DataGridView grid = m_dgPrimarySettings;

            // When Run button is clicked, the selected row is cleared.
            if (grid.SelectedRows.Count > 0)
            {
                // MultiSelect is off and selection is by full row, so at most one row is selected;
                // column 3 is the hidden help text column.
                DataGridViewRow row = grid.SelectedRows[0];
                m_rtbHelp.Text = row.Cells[3].Value as string;
            }
            else
            {
                // Before the first report is created m_report is null, and the help box is then
                // left as it is.
                if (m_report != null)
                {
                    m_rtbHelp.Text = FormResources.DefaultHelpText;
                }
            }
        }

        /// <summary>
        /// Event fired when user clicks on a link.
        /// </summary>
        /// <param name="sender">Event source object.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleLinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
        {
            // The clicked link text is handed to the shell, which opens it with its default
            // handler, such as a browser for a web address.
            System.Diagnostics.Process.Start(e.LinkText);
        }

        /// <summary>
        /// Event fired when this HealthCheck form is loaded.
        /// </summary>
        /// <param name="sender">Event source object.</param>
        /// <param name="e">Event arguments.</param>
        /// <remarks>
        /// Select no row at the time of loading the tool.
        /// </remarks>
        private void HandleHealthCheckFormLoad(object sender, EventArgs e)
        {
            // Runs when the form first loads: no row is selected, and widths are recomputed now
            // that the grid has its real size.
            m_dgPrimarySettings.ClearSelection();
            m_dgPrimarySettings.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
        }

        /// <summary>
        /// Fixing the issues observed on the user machine
        /// </summary>
        /// <param name="sender">Event source object</param>
        /// <param name="e">Event arguments</param>
        private void HandleFixButtonClicked(object sender, EventArgs e)
        {
            // Fixes are applied and then the checks are rerun on the same report, so the grid
            // shows the state after fixing; Save stays enabled.
            m_report.FixProblems();
            m_report.RunHealthCheck();
            PopulateGrid();

            // Fix stays enabled only if the rerun still reports something fixable, so the user can
            // try again.
            if (m_report.IsFixableProblemFound)
            {
                m_btnFix.Enabled = true;
            }
            else
            {
                m_btnFix.Enabled = false;
            }
        }

        #endregion

        /// <summary>
        /// When user clicks on Save button, write report to file
        /// so that he can inspect it and decide where to save it as he wishes
        /// </summary>
        /// <param name="filename">name of temporary file</param>
        internal void WriteReportToFile(string filename)
        {
            // Delegates to the report, which owns the results that are written.
            m_report.WriteReportToFile(filename);        
        }
            
        #region Windows Form Designer generated code.

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HealthCheckForm));
            this.m_btnRun = new System.Windows.Forms.Button();
            this.m_lblDesc = new System.Windows.Forms.Label();
            this.m_pbCopyright = new System.Windows.Forms.PictureBox();
            this.m_panelCopyright = new System.Windows.Forms.Panel();
            this.m_mainPanel = new System.Windows.Forms.Panel();
            this.m_tbCopyright = new System.Windows.Forms.TextBox();
            this.m_flpButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.m_btnSave = new System.Windows.Forms.Button();
            this.m_btnFix = new System.Windows.Forms.Button();
            this.m_rtbHelp = new System.Windows.Forms.RichTextBox();
            this.m_dgPrimarySettings = new System.Windows.Forms.DataGridView();
            this.ItemNameCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ItemResultCol = new System.Windows.Forms.DataGridViewImageColumn();
            this.ItemCommentCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ItemHelpTextCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.m_pbCopyright)).BeginInit();
            this.m_panelCopyright.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_flpButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgPrimarySettings)).BeginInit();
            this.SuspendLayout();
            // 
            // m_btnRun
            // 
            this.m_btnRun.AutoSize = true;
            this.m_btnRun.Location = new System.Drawing.Point(231, 3);
            this.m_btnRun.Name = "m_btnRun";
            this.m_btnRun.Size = new System.Drawing.Size(160, 23);
            this.m_btnRun.TabIndex = 6;
            this.m_btnRun.Text = "Refresh";
            this.m_btnRun.UseVisualStyleBackColor = true;
            this.m_btnRun.Click += new System.EventHandler(this.HandleRunButtonClicked);
            // 
            // m_lblDesc
            // 
            this.m_lblDesc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_lblDesc.AutoEllipsis = true;
            this.m_lblDesc.BackColor = System.Drawing.SystemColors.Window;
            this.m_lblDesc.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_lblDesc.Location = new System.Drawing.Point(0, 10);
            this.m_lblDesc.Margin = new System.Windows.Forms.Padding(3, 10, 3, 10);
            this.m_lblDesc.Name = "m_lblDesc";
            this.m_lblDesc.Size = new System.Drawing.Size(560, 34);
            this.m_lblDesc.TabIndex = 1;
            this.m_lblDesc.Text = "This tool will examine your machine to determine whether ADF Desktop Integration " +
                "is installed and property configured.";
            // 
            // m_pbCopyright
            // 
            this.m_pbCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_pbCopyright.BackColor = System.Drawing.Color.Transparent;
            this.m_pbCopyright.Image = global::oracle.adf.client.windows.excel.tools.healthcheck.Properties.Resources.oracle_logo_white;
            this.m_pbCopyright.Location = new System.Drawing.Point(438, 6);
            this.m_pbCopyright.Margin = new System.Windows.Forms.Padding(6);
            this.m_pbCopyright.Name = "m_pbCopyright";
            this.m_pbCopyright.Size = new System.Drawing.Size(116, 23);
            this.m_pbCopyright.TabIndex = 9;
            this.m_pbCopyright.TabStop = false;
            // 
            // m_panelCopyright
            // 
            this.m_panelCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelCopyright.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(28)))), ((int)(((byte)(36)))));
            this.m_panelCopyright.Controls.Add(this.m_pbCopyright);
            this.m_panelCopyright.Location = new System.Drawing.Point(0, 423);
            this.m_panelCopyright.Margin = new System.Windows.Forms.Padding(0);
            this.m_panelCopyright.Name = "m_panelCopyright";
            this.m_panelCopyright.Size = new System.Drawing.Size(560, 35);
            this.m_panelCopyright.TabIndex = 8;
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_mainPanel.BackColor = System.Drawing.SystemColors.Window;
            this.m_mainPanel.Controls.Add(this.m_tbCopyright);
            this.m_mainPanel.Controls.Add(this.m_flpButtons);
            this.m_mainPanel.Controls.Add(this.m_rtbHelp);
            this.m_mainPanel.Controls.Add(this.m_dgPrimarySettings);
            this.m_mainPanel.Controls.Add(this.m_lblDesc);
            this.m_mainPanel.Controls.Add(this.m_panelCopyright);
            this.m_mainPanel.Location = new System.Drawing.Point(12, 12);
            this.m_mainPanel.Name = "m_mainPanel";
            this.m_mainPanel.Size = new System.Drawing.Size(560, 488);
            this.m_mainPanel.TabIndex = 0;
            // 
            // m_tbCopyright
            // 
            this.m_tbCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tbCopyright.BackColor = System.Drawing.SystemColors.Window;
            this.m_tbCopyright.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_tbCopyright.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_tbCopyright.Location = new System.Drawing.Point(0, 461);
            this.m_tbCopyright.Multiline = true;
            this.m_tbCopyright.Name = "m_tbCopyright";
            this.m_tbCopyright.ReadOnly = true;
            this.m_tbCopyright.Size = new System.Drawing.Size(560, 24);
            this.m_tbCopyright.TabIndex = 10;
            this.m_tbCopyright.Text = "Copyright © 1997, 2016, Oracle and/or its affiliates. All rights reserved.";
            this.m_tbCopyright.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // m_flpButtons
            // 
            this.m_flpButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_flpButtons.AutoSize = true;
            this.m_flpButtons.Controls.Add(this.m_btnSave);
            this.m_flpButtons.Controls.Add(this.m_btnRun);
            this.m_flpButtons.Controls.Add(this.m_btnFix);
            this.m_flpButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.m_flpButtons.Location = new System.Drawing.Point(0, 385);
            this.m_flpButtons.Name = "m_flpButtons";
            this.m_flpButtons.Size = new System.Drawing.Size(560, 35);
            this.m_flpButtons.TabIndex = 5;
            this.m_flpButtons.WrapContents = false;
            // 
            // m_btnSave
            // 
            this.m_btnSave.AutoSize = true;
            this.m_btnSave.Enabled = false;
            this.m_btnSave.Location = new System.Drawing.Point(397, 3);
            this.m_btnSave.Name = "m_btnSave";
            this.m_btnSave.Size = new System.Drawing.Size(160, 23);
            this.m_btnSave.TabIndex = 7;
            this.m_btnSave.Text = "Save Report As...";
            this.m_btnSave.UseVisualStyleBackColor = true;
            this.m_btnSave.Click += new System.EventHandler(this.HandleSaveButtonClicked);
            // 
            // m_btnFix
            // 
            this.m_btnFix.AutoSize = true;
            this.m_btnFix.Enabled = false;
            this.m_btnFix.Location = new System.Drawing.Point(65, 3);
            this.m_btnFix.Name = "m_btnFix";
            this.m_btnFix.Size = new System.Drawing.Size(160, 23);
            this.m_btnFix.TabIndex = 4;
            this.m_btnFix.Text = "Fix Problems";
            this.m_btnFix.UseVisualStyleBackColor = true;
            this.m_btnFix.Click += new System.EventHandler(this.HandleFixButtonClicked);
            // 
            // m_rtbHelp
            // 
            this.m_rtbHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))));
            this.m_rtbHelp.BackColor = System.Drawing.SystemColors.Window;
            this.m_rtbHelp.Location = new System.Drawing.Point(0, 279);
            this.m_rtbHelp.Name = "m_rtbHelp";
            this.m_rtbHelp.ReadOnly = true;
            this.m_rtbHelp.Size = new System.Drawing.Size(560, 100);
            this.m_rtbHelp.TabIndex = 3;
            this.m_rtbHelp.Text = "";
            this.m_rtbHelp.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.HandleLinkClicked);
            // 
            // m_dgPrimarySettings
            // 
            this.m_dgPrimarySettings.AllowUserToAddRows = false;
            this.m_dgPrimarySettings.AllowUserToDeleteRows = false;
            this.m_dgPrimarySettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_dgPrimarySettings.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.m_dgPrimarySettings.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.m_dgPrimarySettings.BackgroundColor = System.Drawing.SystemColors.Window;
            this.m_dgPrimarySettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_dgPrimarySettings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ItemNameCol,
            this.ItemResultCol,
            this.ItemCommentCol,
            this.ItemHelpTextCol});
            this.m_dgPrimarySettings.Location = new System.Drawing.Point(0, 57);
            this.m_dgPrimarySettings.MultiSelect = false;
            this.m_dgPrimarySettings.Name = "m_dgPrimarySettings";
            this.m_dgPrimarySettings.ReadOnly = true;
            this.m_dgPrimarySettings.RowHeadersVisible = false;
            this.m_dgPrimarySettings.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.m_dgPrimarySettings.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_dgPrimarySettings.Size = new System.Drawing.Size(560, 216);
            this.m_dgPrimarySettings.TabIndex = 2;
            this.m_dgPrimarySettings.SelectionChanged += new System.EventHandler(this.HandleSelectionChanged);
            // 
            // ItemNameCol
            // 
            this.ItemNameCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ItemNameCol.FillWeight = 218.4978F;
            this.ItemNameCol.HeaderText = "Item";
            this.ItemNameCol.MinimumWidth = 20;
            this.ItemNameCol.Name = "ItemNameCol";
            this.ItemNameCol.ReadOnly = true;
            this.ItemNameCol.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ItemNameCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ItemResultCol
            // 
            this.ItemResultCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ItemResultCol.FillWeight = 5.360065F;
            this.ItemResultCol.HeaderText = "Result";
            this.ItemResultCol.MinimumWidth = 50;
            this.ItemResultCol.Name = "ItemResultCol";
            this.ItemResultCol.ReadOnly = true;
            // 
            // ItemCommentCol
            // 
            this.ItemCommentCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ItemCommentCol.FillWeight = 76.14214F;
            this.ItemCommentCol.HeaderText = "Comment";
            this.ItemCommentCol.MinimumWidth = 50;
            this.ItemCommentCol.Name = "ItemCommentCol";
            this.ItemCommentCol.ReadOnly = true;
            this.ItemCommentCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ItemHelpTextCol
            // 
            this.ItemHelpTextCol.HeaderText = "HelpText";
            this.ItemHelpTextCol.Name = "ItemHelpTextCol";
            this.ItemHelpTextCol.ReadOnly = true;
            this.ItemHelpTextCol.Visible = false;
            // 
            // HealthCheckForm
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Application;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(584, 512);
            this.Controls.Add(this.m_mainPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 500);
            this.Name = "HealthCheckForm";
            this.Text = "Client Health Check - Oracle ADF Desktop Integration Add-in for Excel";
            this.Load += new System.EventHandler(this.HandleHealthCheckFormLoad);
            ((System.ComponentModel.ISupportInitialize)(this.m_pbCopyright)).EndInit();
            this.m_panelCopyright.ResumeLayout(false);
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_flpButtons.ResumeLayout(false);
            this.m_flpButtons.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgPrimarySettings)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only on an explicit dispose is the components container released; the base call then
            // disposes the form and its child controls.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls created and wired up in InitializeComponent.
        /// </summary>
        private System.Windows.Forms.Button m_btnRun;
        private System.Windows.Forms.Label m_lblDesc;
        private System.Windows.Forms.PictureBox m_pbCopyright;
        private System.Windows.Forms.Panel m_panelCopyright;
        private System.Windows.Forms.Panel m_mainPanel;
        private System.Windows.Forms.DataGridView m_dgPrimarySettings;
        private System.Windows.Forms.Button m_btnSave;
        private System.Windows.Forms.RichTextBox m_rtbHelp;
        private System.Windows.Forms.Button m_btnFix;
        /// <summary>
        /// The status icons are created once per process and shared by every row and every form
        /// instance.
        /// </summary>
        private static readonly Bitmap s_failedBitmap = new Bitmap(Properties.Resources.stat_error_16);
        private static readonly Bitmap s_succeededBitmap = new Bitmap(Properties.Resources.stat_confirm1_16);
        private static readonly Bitmap s_warningBitmap = new Bitmap(Properties.Resources.stat_warn_16);
        /// <summary>
        /// Grid columns in display order; ItemHelpTextCol is hidden and only stores help text for
        /// the selection handler.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn ItemNameCol;
        private System.Windows.Forms.DataGridViewImageColumn ItemResultCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn ItemCommentCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn ItemHelpTextCol;
        private System.Windows.Forms.FlowLayoutPanel m_flpButtons;
        private System.Windows.Forms.TextBox m_tbCopyright;

        #endregion
    }
}
