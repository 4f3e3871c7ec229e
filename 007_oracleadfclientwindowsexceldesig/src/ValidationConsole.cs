/*
 * Validates the workbook definition and each worksheet's metadata, then shows one grid row per
 * failure with a detail pane below. ExecuteValidation reloads metadata into m_validationObjects
 * through ReadMetadata. It runs each object's rules while a DesignerValidationRules instance is
 * installed under ExcelValidationRules.Lock. For every row it records the owning object index and
 * failure index in two parallel lists. A hidden order column maps a selected row back to those
 * lists, and the failure's context chain is walked to build the detail text. The constructor runs
 * one pass, and the Revalidate button repeats it.
 */
namespace oracle.adf.client.windows.excel.designtime
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using oracle.adf.client.windows.common;
	using oracle.adf.client.windows.common.ui;
	using oracle.adf.client.windows.common_internal.validation;
	using oracle.adf.client.windows.excel.common;
	using oracle.adf.client.windows.excel.common.compdef;
    using oracle.adf.client.windows.excel.common.uimetadata;
    using oracle.adf.client.windows.excel.common.validation;
    using oracle.adf.client.windows.excel.om.api;
    using Button = System.Windows.Forms.Button;

	internal sealed class ValidationConsole : Form
	{
		private static readonly Bitmap s_errorBitmap;
		private static readonly Bitmap s_warningBitmap;

	    /// <summary>
	    /// Scales the system error and warning icons to 18 by 18 once per type, so every severity
	    /// cell reuses the same two bitmaps.
	    /// </summary>
	    static ValidationConsole()
	    {
            s_errorBitmap = new Bitmap(SystemIcons.Error.ToBitmap(), 18, 18);
            s_warningBitmap = new Bitmap(SystemIcons.Warning.ToBitmap(), 18, 18);
	    }

	    private WorkbookDesigner m_designer;
        /// <summary>
        /// Rebuilt on each pass: index 0 is the workbook definition and the rest are worksheets in
        /// the order AllWorksheetMetadataRows yields them.
        /// </summary>
        private readonly List<ValidationObject> m_validationObjects = new List<ValidationObject>();

		// For a given failure row, which component it belongs to and its offset within that component's failure list
		private readonly List<int> m_failureObjOffset = new List<int>();
		/// <summary>
		/// Parallel to m_failureObjOffset, with one entry per failure row. For example, 2 workbook
		/// failures and 1 on the first worksheet give pairs (0,0), (0,1), (1,0) for order values 0,
		/// 1, 2.
		/// </summary>
		private readonly List<int> m_failureRuleOffset = new List<int>();

		/// <summary>
		/// InitializeComponent must create the controls before culture and resource texts are
		/// applied, and validation runs last so the grid exists.
		/// </summary>
		internal ValidationConsole(WorkbookDesigner designer)
		{
		    m_designer = designer;
			InitializeComponent();
			MsgUtils.ConfigureCulture(this);
            Localize();
			Icon = ClientInfo.Instance.GetIcon();

			ExecuteValidation();
		}

		/// <summary>
		/// Replaces the designer's default texts with resources. The severity and hidden order
		/// headers are left as they are.
		/// </summary>
		private void Localize()
		{
			Text = res.ValidationConsoleResources.WindowTitle;
			m_closeButton.Text = res.ValidationConsoleResources.CloseButton;
			m_revalidateButton.Text = res.ValidationConsoleResources.RefreshButton;
			
			m_worksheetColumn.HeaderText = res.ValidationConsoleResources.WorksheetColumnHeader;
			m_componentColumn.HeaderText = res.ValidationConsoleResources.ComponentColumnHeader;
			m_propertyNameColumn.HeaderText = res.ValidationConsoleResources.PropertyColumnHeader;
			m_descColumn.HeaderText = res.ValidationConsoleResources.DescColumnHeader;
		}

		/// <summary>
		/// The button is disabled so a pass cannot be started again while one runs. The lock
		/// serializes use of the static ExcelValidationRules.Instance, which is set for this pass
		/// only.
		/// </summary>
		private void ExecuteValidation()
		{
			m_revalidateButton.Enabled = false;

			lock(ExcelValidationRules.Lock)
			{
				try
				{
					DataGridViewRowCollection failureRows = m_dgFailures.Rows;
					// Both offset lists are cleared with the rows so a grid row's order value
					// always indexes matching entries.
					m_failureObjOffset.Clear();
					m_failureRuleOffset.Clear();
					failureRows.Clear();

                    // Metadata must be reloaded before rules run, so the validation objects
                    // describe the current workbook state.
                    this.ReadMetadata();

					ExcelValidationRules.Instance = new DesignerValidationRules(m_designer);

					// run the rules
					int totalFailures = 0;
					for (int iObj = 0; iObj < m_validationObjects.Count; iObj++)
					{
                        var validationObject = this.m_validationObjects[iObj];
                        validationObject.ExecuteValidationRules();

						// add a row for each failure
                        var components = validationObject.Failures;
						for (int iRule = 0; iRule < components.Count; iRule++)
						{
						    var rule = components[iRule];
							m_failureObjOffset.Add(iObj);
							m_failureRuleOffset.Add(iRule);

							DataGridViewRow row = failureRows[failureRows.Add()];
							// totalFailures is the running ordinal across all objects and becomes
							// the row's hidden order value.
							PopulateRow(totalFailures++, rule, row);
						}
					}

					// With no failures the detail pane is emptied. Otherwise row 0, whose order
					// value is 0 right after filling, becomes current.
					if (totalFailures == 0)
					{
						m_dgFailures.CurrentCell = null;
                        UpdateCurrentError(-1);
					}
					else
					{
						// set the current selection to be the first row
						m_dgFailures.CurrentCell = m_dgFailures[0, 0];
                        UpdateCurrentError(0);
					}

					UpdateStatus(totalFailures);
				}
				finally
				{
					// Runs even if a rule throws, so the button comes back and the global rules
					// instance is cleared.
					m_dgFailures.Focus();
					m_revalidateButton.Enabled = true;
					ExcelValidationRules.Instance = null;
				}
			}
		}

		private void CloseConsole(object sender, EventArgs e)
		{
			// Wrapped in SafeEventHandler.Invoke so the close runs through the shared handler
			// wrapper.
			SafeEventHandler.Invoke(Close);
		}

		public void UpdateStatus(int cFailures)
		{
			m_statusLabel.Text = StringHelper.SafeFormat(res.ValidationConsoleResources.Status, cFailures);
		}
		
		private void UpdateDetailTextBox(string detail)
		{
			m_currErrorTextBox.Text = detail;
		}

		/// <summary>
		/// Walks up ParentContext until a component-level context is found. A
		/// WorksheetComponentMetadata gives Id and a CellComponent gives ComponentID, each falling
		/// back to PropertyName when Value is not that type. Worksheet and workbook levels, or
		/// running past the root, yield an empty string.
		/// </summary>
		private string GetComponentIdFromContext(ValidationContext ctx)
		{
			if (ctx == null)
			{
				return string.Empty;
			}

			Type ctxType = ctx.ObjectType;

			if (typeof(WorksheetComponentMetadata).IsAssignableFrom(ctxType))
			{
				WorksheetComponentMetadata row = ctx.Value as WorksheetComponentMetadata;
				return (row != null) ? row.Id : ctx.PropertyName;
			}

			if (typeof(CellComponent).IsAssignableFrom(ctxType))			
			{
				CellComponent c = ctx.Value as CellComponent;
				return (c != null) ? c.ComponentID : ctx.PropertyName;
			}

			if (typeof(WorksheetMetadata) == ctxType || typeof(Worksheet) == ctxType)
			{
				return string.Empty;
			}

			if (typeof(Workbook) == ctxType)
			{
				return string.Empty;
			}

			return GetComponentIdFromContext(ctx.ParentContext);
		}
		
		/// <summary>
		/// Like GetComponentIdFromContext, but only WorksheetComponentMetadata supplies a value
		/// (its Origin.Address). A CellComponent context does not stop the walk.
		/// </summary>
		private string GetComponentAddressFromContext(ValidationContext ctx)
		{
			if (ctx == null)
			{
				return string.Empty;
			}

			Type ctxType = ctx.ObjectType;

			if (typeof(WorksheetComponentMetadata).IsAssignableFrom(ctxType))
			{
				WorksheetComponentMetadata row = ctx.Value as WorksheetComponentMetadata;
				return (row != null) ? row.Origin.Address : string.Empty;
			}

			if (typeof(WorksheetMetadata) == ctxType || typeof(Worksheet) == ctxType)
			{
				return string.Empty;
			}

			if (typeof(Workbook) == ctxType)
			{
				return string.Empty;
			}

			return GetComponentAddressFromContext(ctx.ParentContext);
		}
		
		/// <summary>
		/// Returns a dot-separated property path. Elements of an array are appended
		/// as "[ArrayIndex]" instead of ".PropertyName"; a Column appends nothing.
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		private static string GetPropertyPathFromContext(ValidationContext ctx)
		{
			// The path starts below the component. For example, component > Columns (array) >
			// element with ArrayIndex 2 > Header gives "Columns", then "Columns[2]", then
			// "Columns[2].Header".
			if (ctx == null)
			{
				return string.Empty;
			}

			Type ctxType = ctx.ObjectType;

			if (typeof(WorksheetComponentMetadata).IsAssignableFrom(ctxType) || 
				typeof(CellComponent).IsAssignableFrom(ctxType))
			{
				return string.Empty;
			}

			if (typeof(WorksheetMetadata) == ctxType || typeof(Worksheet) == ctxType)
			{
				return string.Empty;
			}

			if (typeof(Workbook) == ctxType)
			{
				return string.Empty;
			}

            ValidationContext parentContext = ctx.ParentContext;
            string parentPath = GetPropertyPathFromContext(parentContext);

			if (string.IsNullOrEmpty(parentPath))
			{
				return ctx.PropertyName;
			}

			var sb = new System.Text.StringBuilder(parentPath);

			if (parentContext.IsArrayType)
			{
				sb.Append('[');
				sb.Append(ctx.ArrayIndex);
				sb.Append(']');
				return sb.ToString();
			}

			// A Column context whose parent is not an array adds no segment, so it shares its
			// parent's path.
			if (typeof(Column).IsAssignableFrom(ctxType))
			{
				return sb.ToString();
			}

			sb.Append('.');
			sb.Append(ctx.PropertyName);
			return sb.ToString();
		}

		/// <summary>
		/// iOffset is the failure ordinal from the hidden column. The three-argument FailureDetail3
		/// format is used only when an address was found.
		/// </summary>
		private void UpdateDetailTextBox(int iOffset)
		{
			int iObj = m_failureObjOffset[iOffset];
		    var validationObject = m_validationObjects[iObj];

			int iRule = m_failureRuleOffset[iOffset];
            var rule = validationObject.Failures[iRule];
            var ctx = rule.Context;
            string componentAddress = GetComponentAddressFromContext(ctx);
            if (string.IsNullOrEmpty(componentAddress))
            {
                UpdateDetailTextBox(StringHelper.SafeFormat(res.ValidationConsoleResources.FailureDetail, GetPropertyPathFromContext(ctx), ctx.DisplayValue));
            }
            else
            {
                UpdateDetailTextBox(StringHelper.SafeFormat(res.ValidationConsoleResources.FailureDetail3, GetPropertyPathFromContext(ctx), ctx.DisplayValue, componentAddress));
            }
		}

		/// <summary>
		/// Reads the hidden order cell instead of using rowIndex directly, so the right failure is
		/// still found after the user sorts the grid. An unset order cell gives empty text.
		/// </summary>
		private void UpdateCurrentError(int rowIndex)
		{
			if (rowIndex < 0)
			{
				UpdateDetailTextBox(string.Empty);
			}
			else
			{
				DataGridViewRow row = m_dgFailures.Rows[rowIndex];
				DataGridViewCell cell = row.Cells[OrderColumn];
				if (cell.Value == null)
				{
					UpdateDetailTextBox(string.Empty);
				}
				else
				{
					int i = (int)cell.Value;
					UpdateDetailTextBox(i);
				}
			}
		}

		/// <summary>
		/// Details appear only when exactly one row is selected; none or several clears the pane.
		/// </summary>
		private void HandleSelectedFailureChange(object sender, EventArgs e)
		{
			SafeEventHandler.Invoke(() =>
			{
				DataGridViewSelectedRowCollection rows = m_dgFailures.SelectedRows;
				if (rows.Count == 1)
				{
					UpdateCurrentError(rows[0].Index);
				}
				else
				{
					UpdateCurrentError(-1);
				}
			}
			);
		}

		/// <summary>
		/// Any severity other than Warning is shown with the error icon and tooltip.
		/// </summary>
		private void PopulateRow(int rowIndex, ValidationRule rule, DataGridViewRow row)
		{
            DataGridViewCell c = row.Cells[OrderColumn];
			c.ValueType = typeof(int);
			c.Value = rowIndex;

			c = row.Cells[SeverityColumn];
			c.ValueType = typeof(Bitmap);
            switch (rule.Severity)
            {
                case ValidationSeverity.Warning :
                    c.Value = s_warningBitmap;
                    c.ToolTipText = res.ValidationConsoleResources.WarningTooltip;
                    break;

                default :
                    c.Value = s_errorBitmap;
                    c.ToolTipText = res.ValidationConsoleResources.ErrorTooltip;
                    break;
            }

            // Failures under the workbook definition have no WorksheetMetadata ancestor, so both
            // the worksheet and component cells read "Workbook".
            var ancestorContext = rule.Context.LookupAncestorContext(typeof(WorksheetMetadata));
            WorksheetMetadata expansionRow = (ancestorContext != null) ? ancestorContext.Value as WorksheetMetadata : null;

            c = row.Cells[WorksheetColumn];
			string s = (expansionRow == null) ? "Workbook" : expansionRow.WorksheetName;
			c.ValueType = typeof(string);
			c.Value = s;

			// Component name is not available when the object is a worksheet or the workbook --
			// the context objects that provide the failing values are not components.
            c = row.Cells[ComponentColumn];
			c.ValueType = typeof(string);
			if (expansionRow == null)
			{
				c.Value = "Workbook";
			}
			else
			{
                // Inside a worksheet, an empty component id means the failing value belongs to the
                // sheet itself.
                string componentId = GetComponentIdFromContext(rule.Context);
				if (String.IsNullOrEmpty(componentId))
				{
					c.Value = "Worksheet";
                }
                else
				{
					c.Value = componentId;
				}
			}

            c = row.Cells[PropertyColumn];
			c.ValueType = typeof(string);
            // Only the last property name is shown here, and the full path appears in the detail
            // pane.
            c.Value = rule.Context.PropertyName;

            c = row.Cells[DescriptionColumn];
			c.ValueType = typeof(string);
            c.Value = rule.Exception.Message;
		}

		private void HandleRevalidateButtonClick(object sender, EventArgs e)
		{
			// Reruns the whole pass through SafeExcelEventHandler.Invoke.
			SafeExcelEventHandler.Invoke(ExecuteValidation);
		}

        /// <summary>
        /// Metadata items are cleaned before loading. The list order fixed here is what the offset
        /// lists index into.
        /// </summary>
        private void ReadMetadata()
        {
            var metadataMgr = this.m_designer.MetadataMgr;
            metadataMgr.CleanMetadataItems();

            // load all worksheet materialization metadata (WorkbookMetadata & all WorksheetMetadata)
            this.m_validationObjects.Clear();
            metadataMgr.LoadUIMetadata();
            this.m_validationObjects.Add(new ValidationObject(this.m_designer.WorkbookSettings.WorkbookDefComplete));

            var worksheets = metadataMgr.AllWorksheetMetadataRows;
            foreach (var worksheetMetadata in worksheets)
            {
                this.m_validationObjects.Add(new ValidationObject(worksheetMetadata));
            }
	    }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
            base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private IContainer components;
		private SplitContainer m_upperSplitContainer;
		private TextBox m_currErrorTextBox;
		private Label m_statusLabel;
		private Button m_closeButton;
		private DataGridView m_dgFailures;
		private Button m_revalidateButton;
		private DataGridViewImageColumn m_severityColumn;
		private DataGridViewTextBoxColumn m_worksheetColumn;
		private DataGridViewTextBoxColumn m_componentColumn;
		private DataGridViewTextBoxColumn m_propertyNameColumn;
		private DataGridViewTextBoxColumn m_descColumn;
		/// <summary>
		/// Hidden column holding each row's failure ordinal, which keeps row-to-failure mapping
		/// stable under sorting.
		/// </summary>
		private DataGridViewTextBoxColumn m_orderColumn;

		#region Column names
		/// <summary>
		/// The names (as opposed to the header) are language independent.
		/// </summary>
		private const string OrderColumn = "m_orderColumn";
		/// <summary>
		/// Must equal the Name given to each column in InitializeComponent, because cells are
		/// looked up by these names.
		/// </summary>
		private const string SeverityColumn = "m_severityColumn";
		private const string WorksheetColumn = "m_worksheetColumn";
		private const string ComponentColumn = "m_componentColumn";
		private const string PropertyColumn = "m_propertyNameColumn";
		private const string DescriptionColumn = "m_descColumn";

		#endregion

		/// <summary>
		/// The close button is both AcceptButton and CancelButton, so Enter and Esc both close. The
		/// grid's SelectionChanged and both button Click handlers are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_upperSplitContainer = new System.Windows.Forms.SplitContainer();
			this.m_dgFailures = new System.Windows.Forms.DataGridView();
			this.m_severityColumn = new System.Windows.Forms.DataGridViewImageColumn();
			this.m_worksheetColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.m_componentColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.m_propertyNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.m_descColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.m_orderColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.m_currErrorTextBox = new System.Windows.Forms.TextBox();
			this.m_statusLabel = new System.Windows.Forms.Label();
			this.m_revalidateButton = new System.Windows.Forms.Button();
			this.m_closeButton = new System.Windows.Forms.Button();
			this.m_upperSplitContainer.Panel1.SuspendLayout();
			this.m_upperSplitContainer.Panel2.SuspendLayout();
			this.m_upperSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_dgFailures)).BeginInit();
			this.SuspendLayout();
			// 
			// m_upperSplitContainer
			// 
			this.m_upperSplitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.m_upperSplitContainer.Location = new System.Drawing.Point(12, 12);
			this.m_upperSplitContainer.Name = "m_upperSplitContainer";
			this.m_upperSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// m_upperSplitContainer.Panel1
			// 
			this.m_upperSplitContainer.Panel1.Controls.Add(this.m_dgFailures);
			// 
			// m_upperSplitContainer.Panel2
			// 
			this.m_upperSplitContainer.Panel2.Controls.Add(this.m_currErrorTextBox);
			this.m_upperSplitContainer.Size = new System.Drawing.Size(718, 313);
			this.m_upperSplitContainer.SplitterDistance = 224;
			this.m_upperSplitContainer.TabIndex = 0;
			this.m_upperSplitContainer.TabStop = false;
			// 
			// m_dgFailures
			// 
			this.m_dgFailures.AllowUserToAddRows = false;
			this.m_dgFailures.AllowUserToDeleteRows = false;
			this.m_dgFailures.AllowUserToResizeRows = false;
			this.m_dgFailures.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.m_dgFailures.BackgroundColor = System.Drawing.SystemColors.Window;
			this.m_dgFailures.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.m_dgFailures.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.m_severityColumn,
            this.m_worksheetColumn,
            this.m_componentColumn,
            this.m_propertyNameColumn,
            this.m_descColumn,
            this.m_orderColumn});
			this.m_dgFailures.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_dgFailures.Location = new System.Drawing.Point(0, 0);
			this.m_dgFailures.Name = "m_dgFailures";
			this.m_dgFailures.ReadOnly = true;
			this.m_dgFailures.RowHeadersVisible = false;
			this.m_dgFailures.RowTemplate.ReadOnly = true;
			this.m_dgFailures.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.m_dgFailures.Size = new System.Drawing.Size(718, 224);
			this.m_dgFailures.StandardTab = true;
			this.m_dgFailures.TabIndex = 0;
			this.m_dgFailures.SelectionChanged += new System.EventHandler(this.HandleSelectedFailureChange);
			// 
			// m_severityColumn
			// 
			this.m_severityColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.m_severityColumn.HeaderText = "";
			this.m_severityColumn.MinimumWidth = 24;
			this.m_severityColumn.Name = SeverityColumn;
			this.m_severityColumn.ReadOnly = true;
			this.m_severityColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.m_severityColumn.ToolTipText = "Severity";
			this.m_severityColumn.Width = 24;
			// 
			// m_worksheetColumn
			// 
			this.m_worksheetColumn.FillWeight = 50F;
			this.m_worksheetColumn.HeaderText = "Worksheet";
			this.m_worksheetColumn.Name = WorksheetColumn;
			this.m_worksheetColumn.ReadOnly = true;
			// 
			// m_componentColumn
			// 
			this.m_componentColumn.FillWeight = 50F;
			this.m_componentColumn.HeaderText = "Component";
			this.m_componentColumn.Name = ComponentColumn;
			this.m_componentColumn.ReadOnly = true;
			// 
			// m_propertyNameColumn
			// 
			this.m_propertyNameColumn.FillWeight = 50F;
			this.m_propertyNameColumn.HeaderText = "Property";
			this.m_propertyNameColumn.Name = PropertyColumn;
			this.m_propertyNameColumn.ReadOnly = true;
			// 
			// m_descColumn
			// 
			this.m_descColumn.HeaderText = "Description";
			this.m_descColumn.Name = DescriptionColumn;
			this.m_descColumn.ReadOnly = true;
			// 
			// m_orderColumn
			// 
			this.m_orderColumn.HeaderText = "Order";
			this.m_orderColumn.Name = OrderColumn;
			this.m_orderColumn.ReadOnly = true;
			this.m_orderColumn.Visible = false;
			// 
			// m_currErrorTextBox
			// 
			this.m_currErrorTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.m_currErrorTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_currErrorTextBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_currErrorTextBox.Location = new System.Drawing.Point(0, 0);
			this.m_currErrorTextBox.Multiline = true;
			this.m_currErrorTextBox.Name = "m_currErrorTextBox";
			this.m_currErrorTextBox.ReadOnly = true;
			this.m_currErrorTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.m_currErrorTextBox.Size = new System.Drawing.Size(718, 85);
			this.m_currErrorTextBox.TabIndex = 0;
			// 
			// m_statusLabel
			// 
			this.m_statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.m_statusLabel.AutoEllipsis = true;
			this.m_statusLabel.BackColor = System.Drawing.SystemColors.Control;
			this.m_statusLabel.Location = new System.Drawing.Point(9, 341);
			this.m_statusLabel.Name = "m_statusLabel";
			this.m_statusLabel.Size = new System.Drawing.Size(559, 13);
			this.m_statusLabel.TabIndex = 1;
			this.m_statusLabel.Text = "Total validation failures: {0}";
			// 
			// m_revalidateButton
			// 
			this.m_revalidateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_revalidateButton.Location = new System.Drawing.Point(574, 336);
			this.m_revalidateButton.Name = "m_revalidateButton";
			this.m_revalidateButton.Size = new System.Drawing.Size(75, 23);
			this.m_revalidateButton.TabIndex = 2;
			this.m_revalidateButton.Text = "Revalidate";
			this.m_revalidateButton.UseVisualStyleBackColor = true;
			this.m_revalidateButton.Click += new System.EventHandler(this.HandleRevalidateButtonClick);
			// 
			// m_closeButton
			// 
			this.m_closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_closeButton.Location = new System.Drawing.Point(655, 336);
			this.m_closeButton.Name = "m_closeButton";
			this.m_closeButton.Size = new System.Drawing.Size(75, 23);
			this.m_closeButton.TabIndex = 3;
			this.m_closeButton.Text = "Close";
			this.m_closeButton.UseVisualStyleBackColor = true;
			this.m_closeButton.Click += new System.EventHandler(this.CloseConsole);
			// 
			// ValidationConsole
			// 
			this.AcceptButton = this.m_closeButton;
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.CancelButton = this.m_closeButton;
			this.ClientSize = new System.Drawing.Size(742, 366);
			this.Controls.Add(this.m_statusLabel);
			this.Controls.Add(this.m_revalidateButton);
			this.Controls.Add(this.m_closeButton);
			this.Controls.Add(this.m_upperSplitContainer);
			this.MinimumSize = new System.Drawing.Size(350, 300);
			this.Name = "ValidationConsole";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Configuration Validation";
			this.m_upperSplitContainer.Panel1.ResumeLayout(false);
			this.m_upperSplitContainer.Panel2.ResumeLayout(false);
			this.m_upperSplitContainer.Panel2.PerformLayout();
			this.m_upperSplitContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_dgFailures)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
