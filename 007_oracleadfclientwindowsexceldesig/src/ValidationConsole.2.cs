/*
 * Runs the configuration validation rules over the workbook definition and each valid worksheet
 * definition cache, and lists every failure as a row in a read-only grid. ExecuteValidation
 * rebuilds the ValidationObject wrappers through ReadMetadata and sets a designer-bound rule set
 * for the duration of the run. It then executes each object's rules and records, for every grid
 * row, the object index and rule index in two parallel lists. Each row's hidden order cell holds
 * its position in those lists, so a selection change can find the failing ValidationContext and
 * show its property path, display value and cell address in the detail box. The constructor
 * validates once, and the Revalidate button repeats the whole run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.validation;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using Worksheet = oracle.adf.client.windows.excel.common.compdef.Worksheet;
using Workbook = oracle.adf.client.windows.excel.common.compdef.Workbook;

namespace oracle.adf.client.windows.excel.designtime
{
    internal sealed class ValidationConsole : Form
    {
        /// <summary>
        /// These names must match the Name values given to the columns in InitializeComponent,
        /// because PopulateRow and UpdateCurrentError look up cells by these strings.
        /// </summary>
        private const string OrderColumn = "m_orderColumn";
        private const string SeverityColumn = "m_severityColumn";
        private const string WorksheetColumn = "m_worksheetColumn";
        private const string ComponentColumn = "m_componentColumn";
        private const string PropertyColumn = "m_propertyNameColumn";
        private const string DescriptionColumn = "m_descColumn";

        /// <summary>
        /// System icons scaled to 18x18 pixels; they are static, so every row of every console
        /// instance shares the same two bitmaps.
        /// </summary>
        static private readonly Bitmap s_errorBitmap = new Bitmap(SystemIcons.Error.ToBitmap(), 18, 18);
        static private readonly Bitmap s_warningBitmap = new Bitmap(SystemIcons.Warning.ToBitmap(), 18, 18);

        private WorkbookDesigner m_designer;

        private IContainer components;
        private SplitContainer m_upperSplitContainer;
        private TextBox m_currErrorTextBox;
        private Label m_statusLabel;
        private Button m_closeButton;
        private DataGridView m_dgFailures;
        private Button m_revalidateButton;
        private AdfdiDataGridViewImageColumn m_severityColumn;
        private DataGridViewTextBoxColumn m_worksheetColumn;
        private DataGridViewTextBoxColumn m_componentColumn;
        private DataGridViewTextBoxColumn m_propertyNameColumn;
        private DataGridViewTextBoxColumn m_descColumn;
        private DataGridViewTextBoxColumn m_orderColumn;

        /// <summary>
        /// Rebuilt by ReadMetadata on each run: index 0 is the workbook wrapper, followed by one
        /// entry per valid worksheet.
        /// </summary>
        private List<ValidationObject> m_validationObjects = new List<ValidationObject>();
        /// <summary>
        /// Parallel to m_failureRuleOffset: entry i of each list gives the validation object index
        /// and the index within that object's Failures for the failure with order value i. Both
        /// lists grow by one for every row added, so their length always equals the row count after
        /// a run.
        /// </summary>
        private List<int /*ValidationObject Index*/> m_failureObjOffset = new List<int>();
        private List<int /*ValidationRule Index*/> m_failureRuleOffset = new List<int>();

        /// <summary>
        /// InitializeComponent must run before Localize and ExecuteValidation because both touch
        /// the controls; validation runs here, so the grid is already filled when the form is first
        /// shown.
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

        private void Localize()
        {
            Text = ValidationConsoleResources.WindowTitle;
            m_closeButton.Text = ValidationConsoleResources.CloseButton;
            m_revalidateButton.Text = ValidationConsoleResources.RefreshButton;
            m_worksheetColumn.HeaderText = ValidationConsoleResources.WorksheetColumnHeader;
            m_componentColumn.HeaderText = ValidationConsoleResources.ComponentColumnHeader;
            m_propertyNameColumn.HeaderText = ValidationConsoleResources.PropertyColumnHeader;
            m_descColumn.HeaderText = ValidationConsoleResources.DescColumnHeader;
            m_currErrorTextBox.AccessibleName = ValidationConsoleResources.CurrentErrorDetailsLabel;
        }

        private void ExecuteValidation()
        {
            Logger.CommonLogger.LogVerbose("entry");

            // Disabled while a run is in progress; the finally block enables it again even if
            // validation throws.
            m_revalidateButton.Enabled = false;
            
            // ExcelValidationRules.Instance is a shared static slot that is set for this run and
            // cleared in the finally block, so the run holds ExcelValidationRules.Lock for its
            // whole length.
            lock(ExcelValidationRules.Lock)
            {
                try
                {
                    DataGridViewRowCollection rows = m_dgFailures.Rows;

                    // Offsets and rows are cleared together so that order values from a previous
                    // run can never index into the new lists.
                    m_failureObjOffset.Clear();
                    m_failureRuleOffset.Clear();
                    rows.Clear();

                    ReadMetadata();

                    // Pickup latest version of validation rules registered in WDMT context
                    ExcelValidationRules.Instance = new DesignerValidationRules(m_designer);

                    // Counts failures across all objects and becomes each row's order value.
                    // Example: two workbook failures and one on the first worksheet give order 0
                    // (object 0, rule 0), order 1 (object 0, rule 1) and order 2 (object 1, rule
                    // 0).
                    int rowPosition = 0;
                    for (int vobjIndex = 0; vobjIndex < m_validationObjects.Count; vobjIndex++)
                    {
                        ValidationObject vobj = m_validationObjects[vobjIndex];
                        vobj.ExecuteValidationRules();

                        // Seems redundant to call Failures property, but the call above has the
                        // side-effect of resetting and refilling the cached failures list.
                        List<ValidationRule> vobjRules = vobj.Failures;
                        for (int vRuleIndex = 0; vRuleIndex < vobjRules.Count; vRuleIndex++)
                        {
                            ValidationRule ruleFailure = vobjRules[vRuleIndex];

                            m_failureObjOffset.Add(vobjIndex);
                            m_failureRuleOffset.Add(vRuleIndex);

                            // Rows.Add() returns the index of the new row, which is then used to
                            // fetch the row for filling.
                            DataGridViewRow newRow = rows[rows.Add()];
                            PopulateRow(rowPosition++, ruleFailure, newRow);
                        }
                    }

                    // With no failures the current cell is cleared and the detail box is emptied;
                    // otherwise the first cell is selected and its failure details are shown.
                    if (rowPosition == 0)
                    {
                        m_dgFailures.CurrentCell = null;
                        UpdateCurrentError(-1);
                    }
                    else
                    {
                        m_dgFailures.CurrentCell = m_dgFailures[0, 0];
                        UpdateCurrentError(0);
                    }

                    UpdateStatus(rowPosition);
                }
                finally
                {
                    m_dgFailures.Focus();
                    m_revalidateButton.Enabled = true;

                    // Cleared so that the designer-bound rules are only in effect during this run.
                    ExcelValidationRules.Instance = null;

                    Logger.CommonLogger.LogVerbose("exit");
                }
            }
        }

        private void CloseConsole(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(() => Close());
        }

        /// <summary>
        /// Writes the failure count into the localized status text and logs the same string.
        /// </summary>
        public void UpdateStatus(int cFailures)
        {
            m_statusLabel.Text = StringHelper.SafeFormat(ValidationConsoleResources.Status, cFailures);
            Logger.CommonLogger.LogVerbose(m_statusLabel.Text);
        }

        private void UpdateDetailTextBox(string detail)
        {
            m_currErrorTextBox.Text = detail;
        }

        /// <summary>
        /// Walks up the context chain until it reaches a cell component, whose id it returns, or a
        /// worksheet or workbook, which gives an empty string. If the type matches but Value is not
        /// that object, the context's PropertyName is returned instead; a null context at any level
        /// also gives an empty string.
        /// </summary>
        private string GetComponentIdFromContext(ValidationContext ctx)
        {
            if (ctx == null)
                return string.Empty;

            Type type = ctx.ObjectType;
            
            if (typeof(CellComponentDefCache).IsAssignableFrom(type))
            {
                CellComponentDefCache defCache = ctx.Value as CellComponentDefCache;
                return (defCache != null) ? 
                    defCache.ComponentId : ctx.PropertyName;
            }
            if (typeof(CellComponent).IsAssignableFrom(type))
            {
                CellComponent comp = ctx.Value as CellComponent;
                return (comp != null) ?
                    comp.ComponentID : ctx.PropertyName;
            }
            if (typeof(WorksheetDefCache) == type || typeof(Worksheet) == type)
                return string.Empty;
            if (typeof(Workbook) == type)
                return string.Empty;

            return GetComponentIdFromContext(ctx.ParentContext);
        }

        /// <summary>
        /// Only a CellComponentDefCache ancestor supplies an address, taken from its Origin; a
        /// CellComponent context is not treated specially, so the search simply continues past it
        /// to its parent.
        /// </summary>
        private string GetComponentAddressFromContext(ValidationContext ctx)
        {
            if (ctx == null)
                return string.Empty;
            
            Type type = ctx.ObjectType;

            if (typeof(CellComponentDefCache).IsAssignableFrom(type))
            {
                CellComponentDefCache defCache = ctx.Value as CellComponentDefCache;
                return (defCache != null) ?
                    defCache.Origin.Address : string.Empty;
            }
            if (typeof(WorksheetDefCache) == type || typeof(Worksheet) == type)
                return string.Empty;
            if (typeof(Workbook) == type)
                return string.Empty;

            return GetComponentAddressFromContext(ctx.ParentContext);
        }

        /// <summary>
        /// Builds the property path from just below the owning component down to the failing
        /// context. Example: component, then a list property "Rows", then item 2, then "Label"
        /// traces to "Rows", then "Rows[2]", then "Rows[2].Label".
        /// </summary>
        private static string GetPropertyPathFromContext(ValidationContext ctx)
        {
            if (ctx == null)
                return string.Empty;

            Type type = ctx.ObjectType;

            // Its parent, the component name is already in a column, no point repeating it
            if (typeof(CellComponentDefCache).IsAssignableFrom(type)
                || typeof(CellComponent).IsAssignableFrom(type))
                return string.Empty;

            // Recursive termination here for both Designer and UUT cases
            if (typeof(WorksheetDefCache) == type || typeof(Worksheet) == type)
                return string.Empty;
            if (typeof(Workbook) == type)
                return string.Empty;

            // Time to recurse
            ValidationContext parentCtx = ctx.ParentContext;
            string parentPath = GetPropertyPathFromContext(parentCtx);

            if (string.IsNullOrEmpty(parentPath))
                return ctx.PropertyName;

            // Format the simple and list/array indexed elements
            StringBuilder pathBuilder = new StringBuilder(parentPath);
            // A child of a list or array is shown as an indexed element, with the bracket text
            // chosen by GetArrayItemId.
            if (parentCtx.IsArrayOrListType)
            {
                pathBuilder.Append('[');
                pathBuilder.Append(GetArrayItemId(ctx));
                pathBuilder.Append(']');
                return pathBuilder.ToString();
            }

            // Columns are enumerated directly as index into their parent, no need to repeat parent property
            if (typeof(Column).IsAssignableFrom(type))
                return pathBuilder.ToString();

            pathBuilder.Append('.');
            pathBuilder.Append(ctx.PropertyName);
            return pathBuilder.ToString();
        }

        /// <summary>
        /// Maps an order value back through the parallel lists to the failing rule; this holds
        /// because the lists and the rows are rebuilt together on every run.
        /// </summary>
        private void UpdateDetailTextBox(int iOffset)
        {
            int iObjIndex = m_failureObjOffset[iOffset];
            ValidationObject vObj = m_validationObjects[iObjIndex];

            int iRuleIndex = m_failureRuleOffset[iOffset];
            ValidationContext vContext = vObj.Failures[iRuleIndex].Context;

            string componentAddress = GetComponentAddressFromContext(vContext);
            // The three-argument format adds the cell address, which is only available when a
            // CellComponentDefCache lies in the context's ancestry.
            if (string.IsNullOrEmpty(componentAddress))
                UpdateDetailTextBox(StringHelper.SafeFormat(
                    ValidationConsoleResources.FailureDetail, GetPropertyPathFromContext(vContext), vContext.DisplayValue));
            else
                UpdateDetailTextBox(StringHelper.SafeFormat(
                    ValidationConsoleResources.FailureDetail3, GetPropertyPathFromContext(vContext), vContext.DisplayValue, componentAddress));
        }

        private void UpdateCurrentError(int rowIndex)
        {
            // When the grid has no rows, set the Detail textbox to empty explicitly.
            if (rowIndex < 0)
            {
                UpdateDetailTextBox(string.Empty);
                return;
            }

            // A row whose order cell holds no value shows an empty detail box rather than failing
            // on the cast below.
            DataGridViewCell orderCell = m_dgFailures.Rows[rowIndex].Cells[OrderColumn];
            if (orderCell.Value == null)
            {
                UpdateDetailTextBox(string.Empty);
                return;
            }

            // Selected cell unboxing :-) :-)
            int iOffset = (int) orderCell.Value;
            UpdateDetailTextBox(iOffset);
        }

        /// <summary>
        /// Raised by the grid's SelectionChanged event; with full-row selection, any state other
        /// than exactly one selected row clears the detail box.
        /// </summary>
        private void HandleSelectedFailureChange(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                DataGridViewSelectedRowCollection selectedRows = m_dgFailures.SelectedRows;
                if (selectedRows.Count == 1)
                {
                    UpdateCurrentError(selectedRows[0].Index);
                }
                else
                {
                    UpdateCurrentError(-1);
                }
            });
        }

        /// <summary>
        /// rowIndex is the failure's order value, stored in the hidden column; it equals the grid
        /// position only when the row is first added.
        /// </summary>
        private void PopulateRow(int rowIndex, ValidationRule rule, DataGridViewRow row)
        {
            // Populate the order column
            DataGridViewCell orderCell = row.Cells[OrderColumn];
            orderCell.ValueType = typeof(Int32);
            orderCell.Value = rowIndex;

            // Populate the severity column
            AdfdiDataGridViewImageCell imgCell = (AdfdiDataGridViewImageCell)row.Cells[SeverityColumn];
            imgCell.ValueType = typeof(Bitmap);
            // Any severity other than Warning, including an unknown value, is shown with the error
            // icon and texts.
            switch (rule.Severity)
            {
                case ValidationSeverity.Warning:
                    imgCell.Value = s_warningBitmap;
                    imgCell.AccessibleValue = ValidationConsoleResources.WarningIconText;
                    imgCell.ToolTipText = ValidationConsoleResources.WarningTooltip;
                    break;
                case ValidationSeverity.Error:
                default:
                    imgCell.Value = s_errorBitmap;
                    imgCell.AccessibleValue = ValidationConsoleResources.ErrorIconText;
                    imgCell.ToolTipText = ValidationConsoleResources.ErrorTooltip;
                    break;
            }

            // Populate the worksheet column
            DataGridViewCell worksheetCell = row.Cells[WorksheetColumn];
            // With no worksheet ancestor the failure belongs to the workbook, and both the
            // worksheet and component columns show the workbook label.
            ValidationContext context = rule.Context.LookupAncestorContext(typeof(WorksheetDefCache));
            WorksheetDefCache wsDefCache = (context == null) ? null : context.Value as WorksheetDefCache;
            string worksheetName = (wsDefCache == null) ? ValidationConsoleResources.ColumnValueWorkbook : wsDefCache.Worksheet.Name;
            worksheetCell.ValueType = typeof(string);
            worksheetCell.Value = worksheetName;

            // Populate the component column
            #region PopulateComponentColumn
            DataGridViewCell compIdCell = row.Cells[ComponentColumn];
            compIdCell.ValueType = typeof(string);
            if (wsDefCache == null)
            {
                compIdCell.Value = ValidationConsoleResources.ColumnValueWorkbook;
            }
            else
            {
                // A worksheet-level failure that has no component ancestor shows the worksheet
                // label in the component column.
                string compId = GetComponentIdFromContext(rule.Context);
                compIdCell.Value = string.IsNullOrEmpty(compId) ? ValidationConsoleResources.ColumnValueWorksheet : compId;
            }
            #endregion

            // Populate the property column
            DataGridViewCell propNameCell = row.Cells[PropertyColumn];
            propNameCell.ValueType = typeof(string);
            // Only the leaf property name goes in the grid; the full indexed path appears in the
            // detail box.
            propNameCell.Value = rule.Context.PropertyName;

            // Populate the description column
            DataGridViewCell descCell = row.Cells[DescriptionColumn];
            descCell.ValueType = typeof(string);
            descCell.Value = rule.Exception.Message;
        }

        /// <summary>
        /// Reruns the complete validation, which clears and refills the grid and both offset lists.
        /// </summary>
        private void HandleRevalidateButtonClick(object sender, EventArgs e)
        {
            // NOTE: This COM API registeration is important to avoid stack blowouts triggered by SetValue() calls
            // which instigate a cascade of Excel events that blow up the stack in a virtually unending recursion.
            SafeExcelEventHandler.Invoke(() => ExecuteValidation());
        }

        /// <summary>
        /// The order in which objects are added fixes the object indices stored in
        /// m_failureObjOffset: the complete workbook definition comes first, followed by only the
        /// worksheets in ValidWorksheets.
        /// </summary>
        private void ReadMetadata()
        {
            // Create a wrapper around the workbook definition
            m_validationObjects.Clear();
            m_validationObjects.Add(new ValidationObject(m_designer.WorkbookSettings.WorkbookDefComplete));

            // Add the worksheet objects
            foreach (WorksheetDefCache wsDefCache in m_designer.CompDefCacheManager.WorkbookDefCache.ValidWorksheets)
            {
                m_validationObjects.Add(new ValidationObject(wsDefCache));
            }
        }

        /// <summary>
        /// Column definition items are labelled by their column ID when it is not blank; anything
        /// else uses its numeric index. Example: a column at index 3 with ID "EmpId" gives "EmpId",
        /// and with a blank ID gives "3".
        /// </summary>
        private static string GetArrayItemId(ValidationContext ctx)
        {
            // Special case support of columns in component definition mapping
            if (typeof(ColumnDefCache) != ctx.ObjectType)
                return ctx.ArrayIndex.ToString();

            ColumnDefCache defCache = ctx.Value as ColumnDefCache;
            Column colDef = (defCache != null) ? defCache.ColumnDef : null;
            string colId = (colDef != null) ? colDef.ID : null;

            return string.IsNullOrWhiteSpace(colId) ? ctx.ArrayIndex.ToString() : colId;
        }

        /// <summary>
        /// Disposes the designer components container, if one was created, before the base form is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The column Name values come from the constants above. The order column is hidden, and
        /// SelectionChanged drives the detail box. The close button is both AcceptButton and
        /// CancelButton, so Enter and Esc both close the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_upperSplitContainer = new System.Windows.Forms.SplitContainer();
            this.m_dgFailures = new System.Windows.Forms.DataGridView();
            this.m_severityColumn = new oracle.adf.client.windows.common_internal.AdfdiDataGridViewImageColumn();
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
            this.m_upperSplitContainer.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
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
            this.m_dgFailures.SelectionChanged += new System.EventHandler(HandleSelectedFailureChange);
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
            this.m_statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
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
            this.m_revalidateButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_revalidateButton.Location = new System.Drawing.Point(574, 336);
            this.m_revalidateButton.Name = "m_revalidateButton";
            this.m_revalidateButton.Size = new System.Drawing.Size(75, 23);
            this.m_revalidateButton.TabIndex = 2;
            this.m_revalidateButton.Text = "Revalidate";
            this.m_revalidateButton.UseVisualStyleBackColor = true;
            this.m_revalidateButton.Click += new System.EventHandler(HandleRevalidateButtonClick);
            // 
            // m_closeButton
            // 
            this.m_closeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_closeButton.Location = new System.Drawing.Point(655, 336);
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.Size = new System.Drawing.Size(75, 23);
            this.m_closeButton.TabIndex = 3;
            this.m_closeButton.Text = "Close";
            this.m_closeButton.UseVisualStyleBackColor = true;
            this.m_closeButton.Click += new System.EventHandler(CloseConsole);
            // 
            // ValidationConsole
            // 
            this.AcceptButton = this.m_closeButton;
            this.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Dialog;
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
