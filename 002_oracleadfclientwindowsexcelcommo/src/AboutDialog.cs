/*
 * Shows an About window built by one of two constructors, which differ in which tabs stay visible
 * and whether metadata export can be used. Both constructors call Initialize, which creates the
 * controls, applies the culture settings, and either fills the Versions and Properties tabs or
 * removes them. Each constructor then removes the About tab it does not use. The design-time
 * constructor sets m_canExportMetadata, which the click handler and SaveMetadataToFile both check
 * before writing the bytes from WorkbookMetadataConversionManager.GetStructuredXml to a chosen
 * file. The Properties tab's layout handler sizes the grid around the export button.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal.logo;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.uimetadata.converter;
using oracle.adf.client.windows.excel.om.api;
using System.Drawing;
using oracle.adf.client.windows.excel.common.workbook;

namespace oracle.adf.client.windows.excel.common
{
    /// <summary>
    /// Code behind for AboutDialog.
    /// </summary>
    public sealed class AboutDialog : Form
    {
        #region Fields

        /// <summary>
        /// Workbook whose metadata is exported; only the design-time constructor assigns it, so it
        /// stays null in runtime mode.
        /// </summary>
        private ExcelWorkbook m_workbook;
        /// <summary>
        /// Read by HandlePropertiesTabLayout to hide the export button and let the properties grid
        /// use the whole tab height.
        /// </summary>
        private readonly bool m_runtime;
        /// <summary>
        /// Set once in the design-time constructor and left false by the runtime constructor, so
        /// export is a no-op in runtime mode even if the button is clicked.
        /// </summary>
        private System.Boolean m_canExportMetadata;

        #endregion

        #region Constructor

        /// <summary>
        /// Design-time version constructor.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="banner">The banner.</param>
        /// <param name="version">The version.</param>
        /// <param name="copyright">The copyright.</param>
        /// <param name="versions">A list which must contain one element for each
		///   row of the Versions TAB.</param>
        /// <param name="properties">A list which must contain one element for each
		///   row of the Properties TAB.</param>
        /// <param name="workbook">The workbook.</param>
        public AboutDialog(
            string title, string banner, string version, string copyright,
            List<KeyValuePair<string, string>> versions,
            List<KeyValuePair<string, string>> properties,
            ExcelWorkbook workbook)
        {
            m_runtime = false;
            m_workbook = workbook;
            // Must run before the lines below, because Initialize calls InitializeComponent, and
            // until then every control field is null.
            Initialize(title, versions, properties);
            m_tabAboutDT.Text = ExcelCommonResources.DialogsAboutAboutTab;
            m_tabControl.TabPages.Remove(m_tabAboutRT);   // only DT One (DT is always ADFdi) (RT will be redundant)
            m_lblBanner.Text = banner;
            m_lblVersion.Text = version;
            m_lblCopyright.Text = copyright;

            // The null check short-circuits, so IsAdfdiEnabledWorkbook is never asked about a
            // missing workbook.
            m_canExportMetadata =
                m_workbook != null &&
                WorkbookStartupInfo.IsAdfdiEnabledWorkbook(m_workbook);
            m_btnExportMetadata.Enabled = m_canExportMetadata;

            m_pictureBoxDT.Image = Logo.OracleLogoWhite;
            // Workaround. Setting the ADF-DI logo in the designer explodes the size of the file
            // By 30x or something (it blows up the hex).
            m_adfdiLogo.Image = Logo.AdfdiLogoImage128;
        }

        /// <summary>
        /// Runtime version constructor.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="aboutItems">The about Items.</param>
        /// <param name="versions">A list which must contain one element for each
		///   row of the Versions TAB.</param>
        /// <param name="properties">A list which must contain one element for each
		///   row of the Properties TAB.</param>
        public AboutDialog(
            string title, 
            List<KeyValuePair<string, string>> aboutItems, 
            List<KeyValuePair<string, string>> versions,
            List<KeyValuePair<string, string>> properties)
        {
            m_runtime = true;
            // Same ordering as the design-time constructor: controls exist only after Initialize
            // returns.
            Initialize(title, versions, properties);
            m_tabControl.TabPages.Remove(m_tabAboutDT);
            if (aboutItems != null)
            {
                // A null list removes the tab, but an empty list keeps it with headers and no
                // rows, since PopulateGrid adds nothing for zero items.
                PopulateAbout(aboutItems);
            }
            else
            {
                // If no About, remove the tab.
                m_tabControl.TabPages.Remove(m_tabAboutRT);
            }
        }

        /// <summary>
        /// Shared setup for both constructors: builds the controls, applies culture and
        /// right-to-left layout, sets the title, OK text and icon, then fills or removes the
        /// Versions and Properties tabs.
        /// </summary>
        private void Initialize(
            string title,
            List<KeyValuePair<string, string>> versions,
            List<KeyValuePair<string, string>> properties)
        {
            // Must come first; every later statement here touches a control this call creates.
            InitializeComponent();
            MsgUtils.ConfigureCulture(this);
            m_tabControl.RightToLeftLayout = CultureUtil.IsRightToLeft();
            Text = title;
            MsgUtils.SetOkCancelButtonText(m_btnOK, null);
            Icon = ClientInfo.Instance.GetIcon();

            if (versions != null)
            {
                PopulateVersions(versions);
            }
            else
            {
                // If no versions, remove the tab.
                m_tabControl.TabPages.Remove(m_tabVersions);
            }

            if (properties != null)
            {
                PopulateProperties(properties);
            }
            else
            {
                // If no properties, remove the tab.
                m_tabControl.TabPages.Remove(m_tabProperties);
            }
        }

        #endregion

        #region Methods

        private void PopulateAbout(List<KeyValuePair<string, string>> aboutItems)
        {
            m_tabAboutRT.Text = ExcelCommonResources.DialogsAboutAboutTab;
            string nameHeader = ExcelCommonResources.DialogsAboutNameColHeader;
            string valueHeader = ExcelCommonResources.DialogsAboutValueColHeader;
            PopulateGrid(m_dgAbout, nameHeader, valueHeader, aboutItems);
        }

        private void PopulateVersions(List<KeyValuePair<string, string>> versions)
        {
            m_tabVersions.Text = ExcelCommonResources.DialogsAboutVersionsTab;
            // The export button lives on the Properties tab but gets its label here, so if
            // versions is null it keeps the designer text.
            m_btnExportMetadata.Text = ExcelCommonResources.DialogsAboutSavemetadataButtonLabel;
            string nameHeader = ExcelCommonResources.DialogsAboutComponentColHeader;
            string valueHeader = ExcelCommonResources.DialogsAboutVersionColHeader;
            PopulateGrid(m_dgVersions, nameHeader, valueHeader, versions);
        }

        private void PopulateProperties(List<KeyValuePair<string, string>> properties)
        {
            m_tabProperties.Text = ExcelCommonResources.DialogsAboutPropertiesTab;
            string propNameHeader = ExcelCommonResources.DialogsAboutNameColHeader;
            string propValueHeader = ExcelCommonResources.DialogsAboutValueColHeader;
            PopulateGrid(m_dgProperties, propNameHeader, propValueHeader, properties);
        }

        /// <summary>
        /// Sets the header texts of the first two columns, which ConfigureGrid always adds, then
        /// appends one row per pair with Key in column 0 and Value in column 1. For example,
        /// ("A","1") and ("B","2") give two rows in list order. Duplicate keys become separate
        /// rows, and a null or empty list leaves only the headers.
        /// </summary>
        private void PopulateGrid(
            DataGridView dgv, string header0, string header1,
            List<KeyValuePair<string, string>> items)
        {
            dgv.Columns[0].HeaderText = header0;
            dgv.Columns[1].HeaderText = header1;
            if (items != null && items.Count > 0)
            {
                string[] strs = new string[2];
                foreach (KeyValuePair<string, string> kvp in items)
                {
                    strs[0] = kvp.Key;
                    strs[1] = kvp.Value;
                    dgv.Rows.Add(strs);
                }
            }
        }

        /// <summary>
        /// Repeats the handler's check so a direct call in runtime mode, where m_workbook is null,
        /// returns before using it.
        /// </summary>
        private void SaveMetadataToFile()
        {
            if (!m_canExportMetadata)
            {
                return;
            }

            using (SaveFileDialog saveFile = new SaveFileDialog())
            {
                saveFile.Filter = FileFilter.BuildString(
                    FileFilterType.Xml, FileFilterType.All);
                // FilterIndex is 1-based, so this selects the first filter passed to BuildString,
                // the XML entry.
                saveFile.FilterIndex = 1;
                saveFile.RestoreDirectory = true;

                // The dialog is owned by ParentWindow.GetInstance rather than by this form.
                DialogResult result = saveFile.ShowDialog(ParentWindow.GetInstance);
                if (result == DialogResult.OK)
                {
                    string fileName = saveFile.FileName;
                    // An existing file at the chosen path is deleted before writing. Any IO
                    // exception from the delete or the write leaves this method, and the click
                    // handler runs it through SafeEventHandler.Invoke.
                    if (System.IO.File.Exists(fileName))
                    {
                        System.IO.File.Delete(fileName);
                    }

                    System.IO.File.WriteAllBytes(
                        fileName, WorkbookMetadataConversionManager.GetStructuredXml(m_workbook));
                }
            }
        }

        #endregion

        #region Events handlers

        /// <summary>
        /// Runs the export only when m_canExportMetadata is set, wrapped in
        /// SafeEventHandler.Invoke.
        /// </summary>
        private void HandleExportMetadataButtonClick(object sender, EventArgs e)
        {
            if (m_canExportMetadata)
            {
                SafeEventHandler.Invoke(() => SaveMetadataToFile());
            }
        }

        /// <summary>
        /// Runs on every layout of the Properties tab. The grid width is the tab width minus 6, so
        /// a 560-wide tab gives 554. In runtime mode the height is the tab height minus 6.
        /// Otherwise it also leaves room for the button: a 286-high tab with a 23-high button gives
        /// 286 - 23 - 23 = 240. The button is AutoSize, so its height can differ from 23.
        /// </summary>
        private void HandlePropertiesTabLayout(object sender, LayoutEventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                int height = m_tabProperties.Height;
                m_dgProperties.Width = m_tabProperties.Width - 6;
                if (m_runtime)
                {
                    m_dgProperties.Height = height - 6;
                    // In runtime mode the button is hidden on every layout pass. In design-time
                    // mode it stays visible, and its enabled state comes from the constructor.
                    m_btnExportMetadata.Visible = false;
                }
                else
                {
                    m_dgProperties.Height = height
                        - m_btnExportMetadata.Height - 23;
                }
            }
            );
        }
        #endregion

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private Label m_lblBanner;
        private Button m_btnOK;
        private TabControl m_tabControl;
        private TabPage m_tabVersions;
        private TabPage m_tabProperties;
        private Label m_lblVersion;
        private DataGridView m_dgVersions;
        private DataGridView m_dgProperties;
        private Label m_lblCopyright;
        private DataGridViewTextBoxColumn ComponentCol;
        private DataGridViewTextBoxColumn VersionCol;
        private DataGridViewTextBoxColumn NameCol;
        private DataGridViewTextBoxColumn ValueCol;
        private TabPage m_tabAboutRT;
        private DataGridView m_dgAbout;
        private DataGridViewTextBoxColumn AboutNameCol;
        private DataGridViewTextBoxColumn AboutValueCol;
        private TabPage m_tabAboutDT;
        private PictureBox m_pictureBoxDT;
        private Button m_btnExportMetadata;
        private PictureBox m_adfdiLogo;
        private Panel m_redPanel;

        /// <summary>
        /// Disposes the components container when disposing is true, then lets the base Form
        /// dispose its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each call returns a new style with its own Font, so the grids never share header style
        /// objects. WrapMode True lets long header text wrap.
        /// </summary>
        private static DataGridViewCellStyle CreateHeaderCellStyle()
        {
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            style.BackColor = SystemColors.Control;
            style.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            style.ForeColor = SystemColors.WindowText;
            style.SelectionBackColor = SystemColors.Highlight;
            style.SelectionForeColor = SystemColors.HighlightText;
            style.WrapMode = DataGridViewTriState.True;
            return style;
        }

        /// <summary>
        /// Cells default to no wrapping, but the rows style from CreateRowsCellStyle sets WrapMode
        /// True and takes precedence for row cells.
        /// </summary>
        private static DataGridViewCellStyle CreateDefaultCellStyle()
        {
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            style.BackColor = SystemColors.Window;
            style.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            style.ForeColor = SystemColors.ControlText;
            style.SelectionBackColor = SystemColors.Highlight;
            style.SelectionForeColor = SystemColors.HighlightText;
            style.WrapMode = DataGridViewTriState.False;
            return style;
        }

        /// <summary>
        /// Only WrapMode is set. Combined with AutoSizeRowsMode.AllCells, rows grow to fit long
        /// values.
        /// </summary>
        private static DataGridViewCellStyle CreateRowsCellStyle()
        {
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            style.WrapMode = DataGridViewTriState.True;
            return style;
        }

        /// <summary>
        /// Gives a grid the shared read-only, two-column setup. It adds the two columns
        /// PopulateGrid indexes as Columns[0] and Columns[1], so it must run exactly once per grid.
        /// Users cannot add or delete rows, and the value column fills the remaining width. Header
        /// texts stay blank until PopulateGrid sets them.
        /// </summary>
        private static void ConfigureGrid(
            DataGridView grid, DataGridViewTextBoxColumn nameColumn, DataGridViewTextBoxColumn valueColumn)
        {
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            grid.BackgroundColor = SystemColors.Window;
            grid.ColumnHeadersDefaultCellStyle = CreateHeaderCellStyle();
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grid.Columns.AddRange(new DataGridViewColumn[] { nameColumn, valueColumn });
            grid.DefaultCellStyle = CreateDefaultCellStyle();
            // The offset of 3 matches the tab padding. The About and Versions grids then dock to
            // fill their tabs, while the properties grid is anchored and sized by
            // HandlePropertiesTabLayout.
            grid.Location = new Point(3, 3);
            grid.ReadOnly = true;
            grid.RowHeadersDefaultCellStyle = CreateHeaderCellStyle();
            grid.RowHeadersVisible = false;
            grid.RowsDefaultCellStyle = CreateRowsCellStyle();

            nameColumn.HeaderText = "";
            nameColumn.ReadOnly = true;
            valueColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            valueColumn.HeaderText = "";
            valueColumn.ReadOnly = true;
        }

        /// <summary>
        /// Creates all controls, then suspends layout and begins init on each container before
        /// setting properties, and resumes and ends init afterwards. This way layout runs once
        /// rather than after every property change. All four tabs are added here and the
        /// constructors remove the unused ones. The OK button serves as both accept and cancel
        /// button, so Enter and Esc both close with DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_lblBanner = new Label();
            this.m_btnOK = new Button();
            this.m_tabControl = new TabControl();
            this.m_tabAboutRT = new TabPage();
            this.m_dgAbout = new DataGridView();
            this.AboutNameCol = new DataGridViewTextBoxColumn();
            this.AboutValueCol = new DataGridViewTextBoxColumn();
            this.m_tabAboutDT = new TabPage();
            this.m_redPanel = new Panel();
            this.m_pictureBoxDT = new PictureBox();
            this.m_adfdiLogo = new PictureBox();
            this.m_lblVersion = new Label();
            this.m_lblCopyright = new Label();
            this.m_tabVersions = new TabPage();
            this.m_dgVersions = new DataGridView();
            this.ComponentCol = new DataGridViewTextBoxColumn();
            this.VersionCol = new DataGridViewTextBoxColumn();
            this.m_tabProperties = new TabPage();
            this.m_btnExportMetadata = new Button();
            this.m_dgProperties = new DataGridView();
            this.NameCol = new DataGridViewTextBoxColumn();
            this.ValueCol = new DataGridViewTextBoxColumn();
            this.m_tabControl.SuspendLayout();
            this.m_tabAboutRT.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgAbout)).BeginInit();
            this.m_tabAboutDT.SuspendLayout();
            this.m_redPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxDT)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_adfdiLogo)).BeginInit();
            this.m_tabVersions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgVersions)).BeginInit();
            this.m_tabProperties.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgProperties)).BeginInit();
            this.SuspendLayout();
            // 
            // m_lblBanner
            // 
            this.m_lblBanner.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.m_lblBanner.Font = new Font("Arial", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_lblBanner.Location = new Point(135, 44);
            this.m_lblBanner.Name = "m_lblBanner";
            this.m_lblBanner.Size = new Size(429, 82);
            this.m_lblBanner.TabIndex = 1;
            this.m_lblBanner.Text = "Oracle ADF Desktop Integration";
            this.m_lblBanner.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnOK.DialogResult = DialogResult.OK;
            this.m_btnOK.Location = new Point(505, 331);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new Size(75, 23);
            this.m_btnOK.TabIndex = 2;
            this.m_btnOK.Text = "OK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            // 
            // m_tabControl
            // 
            this.m_tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_tabControl.Controls.Add(this.m_tabAboutRT);
            this.m_tabControl.Controls.Add(this.m_tabAboutDT);
            this.m_tabControl.Controls.Add(this.m_tabVersions);
            this.m_tabControl.Controls.Add(this.m_tabProperties);
            this.m_tabControl.Location = new Point(12, 13);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new Size(568, 312);
            this.m_tabControl.TabIndex = 4;
            // 
            // m_tabAboutRT
            // 
            this.m_tabAboutRT.Controls.Add(this.m_dgAbout);
            this.m_tabAboutRT.Location = new Point(4, 22);
            this.m_tabAboutRT.Name = "m_tabAboutRT";
            this.m_tabAboutRT.Padding = new Padding(3);
            this.m_tabAboutRT.Size = new Size(560, 286);
            this.m_tabAboutRT.TabIndex = 2;
            this.m_tabAboutRT.Text = "About RT";
            this.m_tabAboutRT.UseVisualStyleBackColor = true;
            // 
            // m_dgAbout
            // 
            ConfigureGrid(this.m_dgAbout, this.AboutNameCol, this.AboutValueCol);
            this.m_dgAbout.Dock = DockStyle.Fill;
            this.m_dgAbout.Name = "m_dgAbout";
            this.m_dgAbout.Size = new Size(554, 280);
            this.m_dgAbout.TabIndex = 1;
            this.AboutNameCol.Name = "AboutNameCol";
            this.AboutValueCol.Name = "AboutValueCol";
            // 
            // m_tabAboutDT
            // 
            this.m_tabAboutDT.Controls.Add(this.m_redPanel);
            this.m_tabAboutDT.Controls.Add(this.m_adfdiLogo);
            this.m_tabAboutDT.Controls.Add(this.m_lblBanner);
            this.m_tabAboutDT.Controls.Add(this.m_lblVersion);
            this.m_tabAboutDT.Controls.Add(this.m_lblCopyright);
            this.m_tabAboutDT.Location = new Point(4, 22);
            this.m_tabAboutDT.Name = "m_tabAboutDT";
            this.m_tabAboutDT.Padding = new Padding(3);
            this.m_tabAboutDT.Size = new Size(560, 286);
            this.m_tabAboutDT.TabIndex = 3;
            this.m_tabAboutDT.Text = "About DT";
            this.m_tabAboutDT.UseVisualStyleBackColor = true;
            // 
            // m_redPanel
            // 
            this.m_redPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_redPanel.BackColor = Color.FromArgb(237, 28, 36);
            this.m_redPanel.Controls.Add(this.m_pictureBoxDT);
            this.m_redPanel.Location = new Point(-4, 222);
            this.m_redPanel.Name = "m_redPanel";
            this.m_redPanel.Size = new Size(568, 26);
            this.m_redPanel.TabIndex = 11;
            // 
            // m_pictureBoxDT
            // 
            this.m_pictureBoxDT.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_pictureBoxDT.BackColor = Color.Transparent;
            this.m_pictureBoxDT.Location = new Point(432, 0);
            this.m_pictureBoxDT.Name = "m_pictureBoxDT";
            this.m_pictureBoxDT.Size = new Size(101, 26);
            this.m_pictureBoxDT.SizeMode = PictureBoxSizeMode.CenterImage;
            this.m_pictureBoxDT.TabIndex = 0;
            this.m_pictureBoxDT.TabStop = false;
            // 
            // m_adfdiLogo
            // 
            this.m_adfdiLogo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.m_adfdiLogo.Location = new Point(0, 0);
            this.m_adfdiLogo.Margin = new Padding(0);
            this.m_adfdiLogo.Name = "m_adfdiLogo";
            this.m_adfdiLogo.Size = new Size(136, 219);
            this.m_adfdiLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            this.m_adfdiLogo.TabIndex = 7;
            this.m_adfdiLogo.TabStop = false;
            // 
            // m_lblVersion
            // 
            this.m_lblVersion.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.m_lblVersion.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_lblVersion.Location = new Point(135, 126);
            this.m_lblVersion.Name = "m_lblVersion";
            this.m_lblVersion.Size = new Size(429, 29);
            this.m_lblVersion.TabIndex = 5;
            this.m_lblVersion.Text = "99.9.9.9.0 (9999)";
            this.m_lblVersion.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // m_lblCopyright
            // 
            this.m_lblCopyright.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_lblCopyright.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_lblCopyright.Location = new Point(-4, 253);
            this.m_lblCopyright.Name = "m_lblCopyright";
            this.m_lblCopyright.Size = new Size(568, 30);
            this.m_lblCopyright.TabIndex = 6;
            this.m_lblCopyright.Text = "Copyright (c) 1900, 3000, Oracle and/or its affiliates. All rights reserved.";
            this.m_lblCopyright.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // m_tabVersions
            // 
            this.m_tabVersions.Controls.Add(this.m_dgVersions);
            this.m_tabVersions.Location = new Point(4, 22);
            this.m_tabVersions.Name = "m_tabVersions";
            this.m_tabVersions.Padding = new Padding(3);
            this.m_tabVersions.Size = new Size(560, 286);
            this.m_tabVersions.TabIndex = 0;
            this.m_tabVersions.Text = "Versions";
            this.m_tabVersions.UseVisualStyleBackColor = true;
            // 
            // m_dgVersions
            // 
            ConfigureGrid(this.m_dgVersions, this.ComponentCol, this.VersionCol);
            this.m_dgVersions.Dock = DockStyle.Fill;
            this.m_dgVersions.Name = "m_dgVersions";
            this.m_dgVersions.Size = new Size(554, 280);
            this.m_dgVersions.TabIndex = 0;
            this.ComponentCol.Name = "ComponentCol";
            this.VersionCol.Name = "VersionCol";
            // 
            // m_tabProperties
            // 
            this.m_tabProperties.Controls.Add(this.m_btnExportMetadata);
            this.m_tabProperties.Controls.Add(this.m_dgProperties);
            this.m_tabProperties.Location = new Point(4, 22);
            this.m_tabProperties.Name = "m_tabProperties";
            this.m_tabProperties.Padding = new Padding(3);
            this.m_tabProperties.Size = new Size(560, 286);
            this.m_tabProperties.TabIndex = 1;
            this.m_tabProperties.Text = "Properties";
            this.m_tabProperties.UseVisualStyleBackColor = true;
            this.m_tabProperties.Layout += new LayoutEventHandler(this.HandlePropertiesTabLayout);
            // 
            // m_btnExportMetadata
            // 
            this.m_btnExportMetadata.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.m_btnExportMetadata.AutoSize = true;
            this.m_btnExportMetadata.Location = new Point(3, 257);
            this.m_btnExportMetadata.Name = "m_btnExportMetadata";
            this.m_btnExportMetadata.Size = new Size(135, 23);
            this.m_btnExportMetadata.TabIndex = 1;
            this.m_btnExportMetadata.Text = "Export Metadata...";
            this.m_btnExportMetadata.UseVisualStyleBackColor = true;
            this.m_btnExportMetadata.Click += new EventHandler(this.HandleExportMetadataButtonClick);
            // 
            // m_dgProperties
            // 
            this.m_dgProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ConfigureGrid(this.m_dgProperties, this.NameCol, this.ValueCol);
            this.m_dgProperties.Name = "m_dgProperties";
            this.m_dgProperties.Size = new Size(561, 248);
            this.m_dgProperties.TabIndex = 0;
            this.NameCol.Name = "NameCol";
            this.ValueCol.Name = "ValueCol";
            // 
            // AboutDialog
            // 
            this.AcceptButton = this.m_btnOK;
            this.AccessibleRole = AccessibleRole.Dialog;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.m_btnOK;
            this.ClientSize = new Size(592, 366);
            this.Controls.Add(this.m_tabControl);
            this.Controls.Add(this.m_btnOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(400, 300);
            this.Name = "AboutDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.m_tabControl.ResumeLayout(false);
            this.m_tabAboutRT.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_dgAbout)).EndInit();
            this.m_tabAboutDT.ResumeLayout(false);
            this.m_redPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxDT)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_adfdiLogo)).EndInit();
            this.m_tabVersions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_dgVersions)).EndInit();
            this.m_tabProperties.ResumeLayout(false);
            this.m_tabProperties.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgProperties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
