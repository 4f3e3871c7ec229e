/*
 * Builds default object graphs for the designer's XML model (workbooks, worksheets, columns, menu
 * items, parameters, action sets and cell subcomponents) and converts between them. The public
 * factories call smaller Create* helpers, so every nested group, expression and array starts
 * non-null. Component IDs come from one shared Random guarded by a lock, which is the only state
 * kept here. Subcomponents can be cloned or converted across types, or reduced to display strings
 * for column descriptions. Cell references are held as separate Column and Row strings and
 * translated to and from absolute "$COL$ROW" addresses and worksheet ranges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using oracle.adf.client.windows.common_internal.util;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// <summary>
    /// This class provides various helper methods for creating and manipulating 
    /// regularstructures in the ADFDesigner XML representation model.
    /// </summary> 
    public static class XmlComponentUtils
    {
        /// <summary>
        /// Used both to split absolute addresses such as "$B$7" into column and row parts and to
        /// rebuild them in CreateStringFromCellReference.
        /// </summary>
        const string CellAddrSeparator = "$";

        /// <summary>
        /// Shared by every CreateComponentId call; System.Random is not thread-safe, so all access
        /// to it goes through the lock in that method.
        /// </summary>
        private static readonly Random IdRandom = new Random();

        /// <summary>Create an ActionSet without actions, with its option, alert and
        /// status groups initialized.
        /// </summary>
        /// <returns>
        /// An ActionSet
        /// </returns> 
        public static ActionSet CreateActionSet()
        {
            // The three groups are created here so callers can set their properties directly, as
            // the other overloads do with AbortOnFailure and Status.Enabled; Actions is left
            // unset.
            ActionSet actionSet = new ActionSet();
            actionSet.ActionOptions = new ActionSetActionGroup();            
            actionSet.Alert = new ActionSetAlertGroup();
            actionSet.Status = new ActionSetStatusGroup();
            return actionSet;
        }

        /// <summary>Create an ActionSet with the following actions:
        /// WorksheetMethod = UpSync
        /// ADFmAction      = {user-specified ID}
        /// WorksheetMethod = DownSync
        /// </summary>
        /// <returns>
        /// An ActionSet
        /// </returns> 
        public static ActionSet CreateActionSet(string actionId)
        {
            // Starts from the empty set so the option, alert and status groups already exist
            // before AbortOnFailure is set on them.
            ActionSet actionSet = CreateActionSet();
            actionSet.ActionOptions.AbortOnFailure = true;

            ADFmAction adfmAction = new ADFmAction();
            adfmAction.ActionID = new ActionBindingID();
            adfmAction.ActionID.ID = actionId;

            WorksheetMethod upSync = new WorksheetMethod();
            upSync.Method = WorksheetMethodType.UpSync;

            WorksheetMethod downSync = new WorksheetMethod();
            downSync.Method = WorksheetMethodType.DownSync;

            // The order is kept as given: UpSync first, the named action second, DownSync last.
            actionSet.Actions = new Action[] { upSync, adfmAction, downSync };

            return actionSet;
        }

        /// <summary>Create an ActionSet with the following actions:
        /// ComponentAction = {user-specified ID}
        /// The status property is set to the specified value.
        /// </summary>
        /// <returns>
        /// An ActionSet
        /// </returns> 
        public static ActionSet CreateActionSetWithComponentAction(string compId, string actionId, bool statusEnabled)
        {
            ActionSet actionSet = CreateActionSet();
            // Only Status.Enabled is set; ActionOptions and Alert keep whatever their constructors
            // give them.
            actionSet.Status.Enabled = statusEnabled;

            ComponentAction componentAction = new ComponentAction();
            componentAction.ComponentID = compId;
            componentAction.Method = actionId;

            actionSet.Actions = new Action[] { componentAction };

            return actionSet;
        }

        /// <summary>
        /// Create a new subcomponent of the specified type, copying all properties
        /// (excepted ID) from the specified old subcomponent. 
        /// </summary> 
        /// <param name="subcomponent">The subcomponent whose properties will be cloned.</param> 
        /// <param name="newType">The type of the new subcomponent.</param>
        /// <returns>
        /// A new SubComponent of the specified type. Every property of the new subcomponent
        /// (excluding ID) corresponds exactly to its counterpart in the specified
        /// subcomponent. For example, the Value property of the new Subcomponent is
        /// a deep copy of the Value property of the original Subcomponent.
        /// </returns> 
        /// <exception cref="ArgumentOutOfRangeException">
        /// If the type of the original subcomponent was not recognized.
        /// </exception>
        public static Subcomponent CloneSubcomponent(Subcomponent subcomponent, Type newType)
        {
            // These three locals carry what survives a type change: each source branch fills them,
            // and each target branch takes what its type supports. A null source yields an empty
            // value, a fresh action set and ReadOnly "False".
            StringExpression valueExpr = null;
            ActionSet actionSet = null;
            BooleanExpression readOnlyExpr = null;

            if (subcomponent == null)
            {
                valueExpr = new StringExpression();
                actionSet = CreateActionSet();
                readOnlyExpr = CreateBooleanExpression(false);
            }
            else if (subcomponent is InputText)
            {
                // Expressions are copied through CloneExpression, which builds a new instance of
                // the same runtime type with the same Value string; the action set goes through
                // MiscInternalUtils.CreateDeepClone.
                valueExpr = CloneExpression((subcomponent as InputText).Value, typeof(StringExpression)) as StringExpression;
                actionSet = CloneActionSet((subcomponent as InputText).DoubleClickActionSet);
                readOnlyExpr = CloneExpression((subcomponent as InputText).ReadOnly, typeof(BooleanExpression)) as BooleanExpression;
            }
            else if (subcomponent is OutputText)
            {
                valueExpr = CloneExpression((subcomponent as OutputText).Value, typeof(StringExpression)) as StringExpression;
                actionSet = CloneActionSet((subcomponent as OutputText).DoubleClickActionSet);
                // OutputText has no ReadOnly of its own, so the clone is marked read-only.
                // Converting an OutputText to an InputText therefore yields ReadOnly "True".
                readOnlyExpr = CreateBooleanExpression(true);
            }
            else if (subcomponent is ListOfValues)
            {
                // A list of values has no value expression, so its list binding ID becomes the
                // value text. actionSet stays null, so the target keeps the fresh double-click set
                // from its factory.
                valueExpr = new StringExpression();
                valueExpr.Value = (subcomponent as ListOfValues).ListID.ID;
                readOnlyExpr = CloneExpression((subcomponent as ListOfValues).ReadOnly, typeof(BooleanExpression)) as BooleanExpression;
            } 
            else if (subcomponent is TreeNodeList)
            {
                valueExpr = new StringExpression();
                // In the same way, the text of the tree node list's List expression becomes the
                // value; no action set is carried over.
                valueExpr.Value = (subcomponent as TreeNodeList).List.Value;
                readOnlyExpr = CloneExpression((subcomponent as TreeNodeList).ReadOnly, typeof(BooleanExpression)) as BooleanExpression;
            } 
            else if (subcomponent is ModelDrivenColumnComponent)
            {
                ModelDrivenColumnComponent mdInputText = subcomponent as ModelDrivenColumnComponent;
                valueExpr = CloneExpression(mdInputText.Value, typeof(StringExpression)) as StringExpression;
                actionSet = CloneActionSet(mdInputText.DoubleClickActionSet);
                readOnlyExpr = CloneExpression(mdInputText.ReadOnly, typeof(BooleanExpression)) as BooleanExpression;
            }
            else
            {
                // Reached for any other Subcomponent subtype. The checks above use `is`, so a
                // subclass of a listed type takes the branch of its base.
                throw new ArgumentOutOfRangeException("subcomponent.GetType()", subcomponent.GetType(), string.Empty);
            }

            Subcomponent newSubcomponent;

            // Targets are matched by exact type equality, so a subclass of a listed type ends at
            // the exception below. Each target starts from its default factory and then overwrites
            // the fields it shares with the source.
            if (newType == typeof(InputText))
            {
                newSubcomponent = CreateInputText();
                (newSubcomponent as InputText).Value = valueExpr;
                // A null actionSet (from list sources) leaves the factory's empty double-click set
                // in place instead of clearing it.
                if (actionSet != null) 
                {
                    (newSubcomponent as InputText).DoubleClickActionSet = actionSet;
                }
                (newSubcomponent as InputText).ReadOnly = readOnlyExpr;
            }
            else if (newType == typeof(OutputText))
            {
                // OutputText takes only the value and the action set; readOnlyExpr is not used for
                // this target.
                newSubcomponent = CreateOutputText();
                (newSubcomponent as OutputText).Value = valueExpr;
                if (actionSet != null) 
                {
                    (newSubcomponent as OutputText).DoubleClickActionSet = actionSet;
                }
            }
            else if (newType == typeof(ListOfValues))
            {
                // List targets receive only ReadOnly. The source's value text and action set are
                // dropped, so the new ListBindingID is left unset.
                newSubcomponent = CreateListOfValues();
                (newSubcomponent as ListOfValues).ReadOnly = readOnlyExpr;
            }
            else if (newType == typeof(TreeNodeList))
            {
                newSubcomponent = CreateTreeNodeList();
                (newSubcomponent as TreeNodeList).ReadOnly = readOnlyExpr;
            }
            else if (newType == typeof(ModelDrivenColumnComponent))
            {
                // Model-driven targets take all three pieces, just like InputText.
                newSubcomponent = CreateModelDrivenColumnComponent();
                ModelDrivenColumnComponent mdInputText = newSubcomponent as ModelDrivenColumnComponent;
                mdInputText.Value = valueExpr;
                if (actionSet != null) 
                {
                    mdInputText.DoubleClickActionSet = actionSet;
                }
                mdInputText.ReadOnly = readOnlyExpr;
            }
            else
            {
                throw new ArgumentOutOfRangeException("newType", newType, string.Empty);
            }

            return newSubcomponent;
        }

        /// <summary>
        /// Deep-cloned so the new subcomponent does not share ActionSet objects with its source.
        /// </summary>
        private static ActionSet CloneActionSet(ActionSet actionSet)
        {
            return MiscInternalUtils.CreateDeepClone(actionSet);
        }

        /// <summary>
        /// Returns a new expression whose type is the source's runtime type when expr is non-null,
        /// and the fallback type argument otherwise; only the Value string is copied. The type
        /// needs a public parameterless constructor, because GetConstructor returns null without
        /// one and the Invoke call would then throw NullReferenceException.
        /// </summary>
        private static ExpressionBase CloneExpression(ExpressionBase expr, Type type)
        {
            if (expr != null) 
            {
                // Using the runtime type keeps a subclass of StringExpression or BooleanExpression
                // intact instead of narrowing it to the requested base type.
                type = expr.GetType();
            }
            
            ConstructorInfo ci = type.GetConstructor(new Type[0]);
            ExpressionBase newExpr = ci.Invoke(null) as ExpressionBase;

            if (expr != null) 
            {
                newExpr.Value = expr.Value;
            }

            return newExpr;
        }

        internal static BooleanExpression CreateBooleanExpression(bool defaultValue)
        {
            BooleanExpression booleanExpression = new BooleanExpression();
            // bool.TrueString and bool.FalseString give "True" and "False", the same text
            // CreateSubcomponent writes for read-only OutputText sources.
            booleanExpression.Value = defaultValue ? bool.TrueString : bool.FalseString;
            return booleanExpression;
        }

        /// <summary>
        /// Creates a 'CellReference' based on the upper left corner of the given range.
        /// </summary>
        /// <param name="range">The range whose upper left corner will be used as the basis of the returned CellReference.</param>
        /// <returns>CellReference</returns>
        public static CellReference CreateCellReference(ExcelRange range)
        {
            // Initialize the CellReference to not refer to any cell.
            CellReference cellRef = new CellReference();
            // Empty strings, not null, mark "no cell". IsNullCellReference treats either empty
            // part as no cell, and CompareCellReferences can compare them without null checks.
            cellRef.Column = string.Empty;
            cellRef.Row = string.Empty;
            if (range == null)
            {
                return cellRef;
            }

            // A multi-cell range is reduced to its single upper-left cell before its address is
            // read.
            ExcelRange corner = range.GetUpperLeftCorner();
            if (corner == null)
            {
                return cellRef;
            }

            // Get the absolute address of the corner and use that to build the cell reference.
            // The value of absoluteAddress will be "$COL$ROW". If we find the "$" separator
            // and COL and ROW parts (there should only be 2 parts), then store
            // "COL" as the Column property value and "ROW" as the Row property value.
            string absoluteAddress = corner.AbsoluteAddress;
            // RemoveEmptyEntries drops the empty string in front of the leading "$", so "$B$7"
            // splits into ["B","7"], giving Column "B" and Row "7". Any other part count, such as
            // one part from a relative "B7", throws ArgumentOutOfRangeException.
            string[] parts = absoluteAddress.Split(new string[] { CellAddrSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                throw new ArgumentOutOfRangeException("parts.Length", parts.Length, string.Empty);
            }

            // Upper-casing keeps stored references in one case; the copying overload does the
            // same, and CompareCellReferences ignores case anyway.
            cellRef.Column = parts[0].ToUpper();
            cellRef.Row = parts[1].ToUpper();
            return cellRef;
        }

        /// <summary>
        /// Returns a new upper-cased copy, or null for null input. Column and Row must both be
        /// non-null, since ToUpper is called on each.
        /// </summary>
        public static CellReference CreateCellReference(CellReference cellRefToCopy)
        {
            if (cellRefToCopy == null)
            {
                return null;
            }

            return new CellReference
            {
                Column = cellRefToCopy.Column.ToUpper(),
                Row = cellRefToCopy.Row.ToUpper()
            };
        }

        /// <summary>
        /// A reference counts as no cell when it is null or when either part is null or empty. This
        /// matches the empty strings that CreateCellReference(ExcelRange) uses for a missing range.
        /// </summary>
        private static bool IsNullCellReference(CellReference cellRef)
        {
            return (cellRef == null || 
                    string.IsNullOrEmpty(cellRef.Column) ||
                    string.IsNullOrEmpty(cellRef.Row));
        }

        /// <summary>
        /// Creates an 'ExcelRange' from the specified CellReference.
        /// </summary>
        /// <returns>An 'ExcelRange' corresponding to the cell relerence.</returns>
        public static ExcelRange CreateRangeFromCellReference(ExcelWorksheet worksheet, CellReference cellRef)
        {
            if (IsNullCellReference(cellRef))
            {
                return null;
            }

            // Builds an absolute address, for example "$B$7" from Column "B" and Row "7".
            string address = CreateStringFromCellReference(cellRef);
            // Any exception from GetRange, including the one raised when worksheet is null, is
            // turned into a null result, so callers only have to test for null.
            try
            {
                return worksheet.GetRange(address);
            }
            catch (Exception) // catch the OOM exception and any other
            {
                return null;
            }
        }

        public static string CreateStringFromCellReference(CellReference cellRef)
        {
            if (cellRef == null)
            {
                return string.Empty;
            }

            // "$" is prefixed only when the part does not already start with it, so Column "B" and
            // Column "$B" both become "$B".
            string formattedCol = cellRef.Column == null ? string.Empty
                : string.Format("{0}{1}", (cellRef.Column.StartsWith(CellAddrSeparator) ? string.Empty : CellAddrSeparator), cellRef.Column);


            // A null Row yields only the column part ("$B"), a null Column only the row part
            // ("$7"), and together with the check above, a null reference gives the empty string.
            string formattedRow = cellRef.Row == null ? formattedCol
                : string.Format("{0}{1}{2}", formattedCol, (cellRef.Row.StartsWith(CellAddrSeparator) ? string.Empty : CellAddrSeparator), cellRef.Row);

            return formattedRow;
        }

        /// <summary>
        /// Compares two CellReference objects.
        /// If both are null, this method returns true.
        /// If one is null and the other isn't, this method returns false.
        /// Otherwise, return true if the Column and Row properties of both objects are equal, ignoring case, or false otherwise.
        /// </summary>
        /// <param name="cellRef1">First CellReference to be compared to the second.</param>
        /// <param name="cellRef2">Second CellReference to be compared to the first.</param>
        /// <returns>True if both objects are null, or if neither is null and the Column and Row properties of both objects are equal, ignoring case; false otherwise.</returns>
        public static bool CompareCellReferences(CellReference cellRef1, CellReference cellRef2)
        {
            if ((cellRef1 != null) && (cellRef2 != null))
            {
                // Comparison is ordinal and ignores case, so "b"/"7" equals "B"/"7"; both Column
                // and Row must be non-null on each side.
                return cellRef1.Column.Equals(cellRef2.Column, StringComparison.OrdinalIgnoreCase) &&
                       cellRef1.Row.Equals(cellRef2.Row, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return (cellRef1 == null && cellRef2 == null);
            }
        }

        /// <summary>Create a TableColumn with its properties initialized to reasonable values.</summary> 
        public static TableColumn CreateTableColumn()
        {
            TableColumn tableColumn = new TableColumn();
            // These style names and the "COL" ID prefix mirror InitializeReadOnlyColumn, which
            // uses a different cell style but the same header style.
            tableColumn.CellStyleName = CreateStyleExpression("_ADFDI_TableCellStyle");
            tableColumn.HeaderStyleName = CreateStyleExpression("_ADFDI_HeaderStyle");
            tableColumn.InsertUsesUpdate = true;
            tableColumn.Visible = CreateBooleanExpression(true);
            // Each new column gets a fresh random ID, so columns created in a row do not reuse the
            // same ID object or string.
            tableColumn.ID = CreateComponentId("COL");
            return tableColumn;
        }

        /// <summary>
        /// Create a new unique ID for an Excel client component.
        /// </summary>
        /// <param name="prefix">The ID prefix value</param>
        /// <returns>the specified prefix followed by a random number</returns> 
        public static string CreateComponentId(string prefix)
        {
            lock (IdRandom)
            {
                // Random.Next() returns a non-negative int, so an ID is the prefix followed by up
                // to ten digits, for example "COL1804289383". The lock serialises access to the
                // shared Random.
                return prefix + IdRandom.Next().ToString();
            }
        }

        /// <summary>
        /// Create a new dialog with its values initialized to reasonable values.
        /// </summary>
        internal static Dialog CreateDialog()
        {
            Dialog dialog = new Dialog();
            // The default window size is 600 wide by 625 high; CreateLoginOptions uses the same
            // defaults.
            dialog.WindowSize = CreateWindowSize();
            return dialog;
        }

        public static InputText CreateInputText()
        {
            InputText comp = new InputText();
            // Each factory call creates its own ActionSet and expressions, so components built
            // here never share nested objects.
            comp.DoubleClickActionSet = CreateActionSet();
            comp.ReadOnly = CreateBooleanExpression(false);
            comp.Value = new StringExpression();
            return comp;
        }

        /// <summary>
        /// Creates a <code>LabelExpression</code> that refers to a resource key.
        /// </summary>
        /// <param name="key">The key of a resource file label/value pair.</param>
        /// <returns>A LabelExpression</returns>
        public static LabelExpression CreateLabelExpression(string key)
        {
            LabelExpression test = new LabelExpression();
            // The expression text is built by ExpressionUtils from the fixed bundle name and the
            // given key.
            test.Value = ExpressionUtils.ConstructResourceBundleItemExpression("_ADFDIres", key);
            return test;
        }

        public static ListOfValues CreateListOfValues()
        {
            ListOfValues listOfValues = new ListOfValues();
            // ListID starts as an empty ListBindingID; ConvertSubcomponentToString returns empty
            // text until its ID is set.
            listOfValues.ListID = new ListBindingID();
            listOfValues.ReadOnly = CreateBooleanExpression(false);
            return listOfValues;
        }

        public static TreeNodeList CreateTreeNodeList()
        {
            TreeNodeList treeNodeList = new TreeNodeList();
            treeNodeList.ReadOnly = CreateBooleanExpression(false);
            // Both list expressions start empty rather than null, so List.Value can be read at
            // once, as CloneSubcomponent and CreateSubcomponent do.
            treeNodeList.List = new TreeNodeAttributeExpression();
            treeNodeList.DependsOnList = new TreeNodeAttributeOrListExpression();
            return treeNodeList;
        }

        public static ModelDrivenColumnComponent CreateModelDrivenColumnComponent()
        {
            ModelDrivenColumnComponent comp = new ModelDrivenColumnComponent();
            comp.DoubleClickActionSet = CreateActionSet();
            comp.ReadOnly = CreateBooleanExpression(false);
            comp.Value = new StringExpression();
            return comp;
        }

        private static LoginOptions CreateLoginOptions()
        {
            LoginOptions loginOptions = new LoginOptions();
            loginOptions.WindowSize = CreateWindowSize();
            return loginOptions;
        }

        public static OutputText CreateOutputText()
        {
            OutputText comp = new OutputText();
            comp.DoubleClickActionSet = CreateActionSet();
            // Unlike InputText, no ReadOnly is set, because OutputText carries none in this model.
            comp.Value = new StringExpression();
            return comp;
        }

        /// <summary>
        /// Initializes a ReadOnlyColumn with default values
        /// </summary>
        /// <returns>A read only column</returns>
        public static ReadOnlyColumn CreateReadOnlyColumn()
        {
            ReadOnlyColumn comp = new ReadOnlyColumn();
            InitializeReadOnlyColumn(comp);
            return comp;
        }

        /// <summary>
        /// Initializes a ReadOnlyColumn with default values
        /// </summary>
        /// <param name="comp">The read only column to initialize</param>
        private static void InitializeReadOnlyColumn(ReadOnlyColumn comp)
        {
            // A read-only column displays through an OutputText subcomponent, which
            // ConvertColumnToString reads for the column's description.
            comp.OutputText = CreateOutputText();
            comp.CellStyleName = CreateStyleExpression("_ADFDI_ReadOnlyTableStyle");
            comp.HeaderStyleName = CreateStyleExpression("_ADFDI_HeaderStyle");
            comp.ID = CreateComponentId("COL");
        }

        public static StyleExpression CreateStyleExpression(string style)
        {
            StyleExpression expr = new StyleExpression();
            expr.Value = style;
            return expr;
        }

        /// <summary>
        /// Create a new runtime ribbon definition with its values initialized 
        /// to reasonable values.
        /// </summary>
        internal static ToolbarMenu CreateRuntimeRibbonDef()
        {
            ToolbarMenu ribbonDef = new ToolbarMenu();

            ribbonDef.Title = new LabelExpression();
            // The title is a literal string containing an ampersand, not a resource-bundle
            // expression as built by CreateLabelExpression.
            ribbonDef.Title.Value = "MyWor&kbook";

            // Five fixed workbook-level items in this order; the array size must match the number
            // of assignments below.
            ribbonDef.WorkbookMenuItems = new WorkbookMenuItem[5];
            ribbonDef.WorkbookMenuItems[0] = CreateWorkbookMenuItem(WorkbookMethod.Login);
            ribbonDef.WorkbookMenuItems[1] = CreateWorkbookMenuItem(WorkbookMethod.Logout);
            ribbonDef.WorkbookMenuItems[2] = CreateWorkbookMenuItem(WorkbookMethod.ClearAllData);
            ribbonDef.WorkbookMenuItems[3] = CreateWorkbookMenuItem(WorkbookMethod.EditOptions);
            ribbonDef.WorkbookMenuItems[4] = CreateWorkbookMenuItem(WorkbookMethod.ViewAboutDialog);

            return ribbonDef;
        }

        private static WorkbookMenuItem CreateWorkbookMenuItem(WorkbookMethod method)
        {
            WorkbookMenuItem item = new WorkbookMenuItem();
            item.Method = method;
            return item;
        }

        private static WindowSize CreateWindowSize()
        {
            // 600 by 625, shared by new dialogs and login options.
            return CreateWindowSize(600, 625);
        }

        public static WindowSize CreateWindowSize(int width, int height)
        {
            WindowSize windowSize = new WindowSize();
            windowSize.Width = width;
            windowSize.Height = height;
            return windowSize;
        }

        public static string CreateStringFromWindowSize(WindowSize ws)
        {
            if (ws == null)
            {
                return string.Empty;
            }

            // Width comes first, then height, separated by a comma with no spaces: 600 by 625
            // gives "600,625".
            return string.Format("{0},{1}", ws.Width.ToString(), ws.Height.ToString());
        }

        /// <summary>
        /// Create a new workbook with its values initialized to reasonable values.
        /// </summary>
        public static Workbook CreateWorkbook()
        {
            Workbook workbook = new Workbook();
            // A new GUID string is generated for each workbook created here.
            workbook.WorkbookID = CreateWorkbookID();
            // Collections start as empty arrays rather than null, so code that walks them needs no
            // null check. Branding, toolbar menu and login options get their defaults from the
            // helpers in this class.
            workbook.Resources = new ResourceBundle[0];
            workbook.BrandingItems = CreateBrandingItems();
            workbook.Parameters = new WorkbookParameter[0];
            workbook.ToolbarMenu = CreateRuntimeRibbonDef();
            workbook.Login = CreateLoginOptions();
            workbook.RemoteServletPath = "/adfdiRemoteServlet";
            return workbook;
        }

        public static string CreateWorkbookID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Create a new worksheet with its values initialized to reasonable values.
        /// </summary>
        public static Worksheet CreateWorksheet()
        {
            Worksheet worksheet = new Worksheet();

            // The nested groups and binding IDs are created empty so that callers can set their
            // fields directly.
            worksheet.ServerContext = new ServerContextGroup();
            worksheet.ServerContext.CacheDataContexts = new CacheDataContext[0];
            worksheet.ServerContext.IDAttributeID = new AttributeBindingID();

            // Event, menu item and parameter lists start as empty arrays.
            worksheet.Events = new WorksheetEvent[0];
            worksheet.MenuItems = new WorksheetMenuItem[0];
            worksheet.PageDef = new PageDefFile();
            worksheet.Parameters = new WorksheetParameter[0];
            worksheet.Title = new LabelExpression();

            worksheet.RowData = new RowDataGroup();
            worksheet.RowData.CachedAttributes = new CachedAttribute[0];
            worksheet.RowData.ChangeIndicatorAttributeID = new AttributeBindingID();

            return worksheet;
        }

        internal static WorksheetEvent CreateWorksheetEvent()
        {
            WorksheetEvent workbookEvent = new WorksheetEvent();
            workbookEvent.ActionSet = CreateActionSet();
            return workbookEvent;
        }

        public static WorksheetMenuItem CreateWorksheetMenuItem()
        {
            WorksheetMenuItem worksheetMenuItem = new WorksheetMenuItem();
            // Each menu item gets its own empty action set, to which callers add actions.
            worksheetMenuItem.SelectActionSet = CreateActionSet();
            worksheetMenuItem.Label = new LabelExpression();
            string idPrefix = "MEN";
            // Menu item IDs use the "MEN" prefix where columns use "COL", so the two kinds can be
            // told apart by prefix.
            worksheetMenuItem.ID = CreateComponentId(idPrefix);
            return worksheetMenuItem;
        }

        internal static WorksheetParameter CreateWorksheetParameter()
        {
            WorksheetParameter parameter = new WorksheetParameter();
            parameter.Parameter = CreatePageDefParameter();
            // The parameter starts with an empty PageDefinitionParameter name and an empty value
            // expression.
            parameter.Value = new ParameterExpression();
            return parameter;
        }

        internal static WorkbookParameter CreateWorkbookParameter()
        {
            WorkbookParameter parameter = new WorkbookParameter();
            parameter.Parameter = string.Empty;
            return parameter;
        }

        public static PageDefinitionParameter CreatePageDefParameter()
        {
            PageDefinitionParameter parameter = new PageDefinitionParameter();
            parameter.Name = string.Empty;
            return parameter;
        }

        /// <summary>
        /// Convert the supplied Column to a string representation, based on the test 
        /// described in the detailed description for this method.
        /// </summary>
        /// <param name="col">The column which needs to be converted</param>
        /// <returns>The string representation of the supplied column or an empty string 
        /// if the supplied column was null</returns>
        public static string ConvertColumnToString(Column col)
        {
            // The first non-empty source wins: the Annotation, then the text of the column's value
            // subcomponent, then the ID, then the simple class name. For example, an
            // EditableColumn with no annotation, an empty update value and an insert value "abc"
            // returns "abc"; if both values are empty and the ID is "COL42", it returns "COL42".
            if (col == null)
            {
                return string.Empty;
            }
            else if (!string.IsNullOrEmpty(col.Annotation))
            {
                return col.Annotation;
            }

            // Logic for deriving the column description:
            // - If the column is a ReadOnlyColumn use the output text component
            //   of the column, else if the column is an EditableColumn
            //   use the update component of the column (if set) or the insert component
            //   of the column (if the update component is not set)
            // - If an output text component or a update/insert component are found then 
            //   for each of the components get the value expression of the components and use 
            //   the resolved value of the component. If the resolved value expression is empty, 
            //   then use an emtpy string
            // - If the ReadOnlyColumn has no output text component or the EditableColumn
            //   has no update and insert components or the values of the identified components 
            //   were empty use the id of the component
            // - if the ID of the component is not set, use the simple name of the Column class
            string columnValue = null;

            if (col is ReadOnlyColumn)
            {
                ReadOnlyColumn readOnlyCol = col as ReadOnlyColumn;
                // A null OutputText yields empty text here, which falls through to the ID.
                columnValue = ConvertSubcomponentToString(readOnlyCol.OutputText);
            }
            else if (col is EditableColumn)
            {
                EditableColumn editableCol = col as EditableColumn;

                if (editableCol.UpdateComponent != null)
                {
                    columnValue = ConvertSubcomponentToString(editableCol.UpdateComponent);
                }

                // The insert component is consulted only when the update component is missing or
                // gives empty text.
                if (string.IsNullOrEmpty(columnValue) &&
                    editableCol.InsertComponent != null)
                {
                    columnValue = ConvertSubcomponentToString(editableCol.InsertComponent);
                }
            }
            
            if (!string.IsNullOrEmpty(columnValue))
            {
                return columnValue;
            }
            else if (!string.IsNullOrEmpty(col.ID))
            {
                return col.ID;
            }
            else
            {
                // Reached when the value text and the ID are both empty, for example returning
                // "EditableColumn"; other Column subclasses skip the subcomponent lookup and come
                // straight to the ID check.
                return col.GetType().Name;
            }
        }

        /// <summary>
        /// Returns a the string value of the supplied subcomponent
        /// </summary>
        /// <param name="comp">The component to convert into a string</param>
        /// <returns>the string value of the supplied subcomponent or an empty string 
        /// if the supplied subcomponent is null or the value expression of the supplied 
        /// subcomponent is empty</returns>
        public static string ConvertSubcomponentToString(Subcomponent comp)
        {
            // Convert the subcomponent to a string, based on the Subcomponent type:
            // - If the subcomponent is an input text use its value expression
            // - if the subcomponent is an output text use its value expression 
            // - if the subcomponent is a list of values use its list value
            // - if the subcomponent is a tree node list use its list value
            // - if the subcomponent is an model driven column component use its value expression 
            // - Otherwise return string.empty
            if (comp == null)
            {
                // Every branch returns either the expression or binding text itself or the empty
                // string, so the result is never null.
                return string.Empty;
            }
            if (comp is InputText)
            {
                InputText inputTextComp = comp as InputText;
                // Null and empty text are both folded into string.Empty; the same check is
                // repeated for each type below.
                if ((inputTextComp.Value == null) || (string.IsNullOrEmpty(inputTextComp.Value.Value)))
                {
                    return string.Empty;
                }
                return inputTextComp.Value.Value;
            }
            else if (comp is OutputText) 
            {
                OutputText outputTextComp = comp as OutputText;
                if ((outputTextComp.Value == null) || (string.IsNullOrEmpty(outputTextComp.Value.Value)))
                {
                    return string.Empty;
                }

                return outputTextComp.Value.Value;
            }
            else if (comp is ListOfValues) 
            {
                ListOfValues lovComp = comp as ListOfValues;
                if ((lovComp.ListID == null) || (string.IsNullOrEmpty(lovComp.ListID.ID)))
                {
                    return string.Empty;
                }

                return lovComp.ListID.ID;
            }
            else if (comp is TreeNodeList) 
            {
                TreeNodeList tnlComp = comp as TreeNodeList;
                if ((tnlComp.List == null) || (string.IsNullOrEmpty(tnlComp.List.Value)))
                {
                    return string.Empty;
                }

                return tnlComp.List.Value;
            }
            else if (comp is ModelDrivenColumnComponent) 
            {
                ModelDrivenColumnComponent ogInText = (ModelDrivenColumnComponent)comp;
                if ((ogInText.Value == null) || (string.IsNullOrEmpty(ogInText.Value.Value)))
                {
                    return string.Empty;
                }

                return ogInText.Value.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        private static NameValuePair[] CreateBrandingItems()
        {
            // Five name/value pairs with placeholder text in a fixed order; the capacity matches
            // the count.
            List<NameValuePair> branding = new List<NameValuePair>(5);
            AddBrandingItem(branding, "Application Name", "MyApplication");
            AddBrandingItem(branding, "Application Version", "1.0");
            AddBrandingItem(branding, "Workbook Name", "MyWorkbook");
            AddBrandingItem(branding, "Workbook Version", "1.0");
            AddBrandingItem(branding, "Copyright", "copyright notice");
            return branding.ToArray();
        }

        private static void AddBrandingItem(List<NameValuePair> nvpList, string name, string value)
        {
            NameValuePair nvp = new NameValuePair();
            // Name and Value are each wrapped in a new StringExpression before the pair is added.
            nvp.Name = new StringExpression();
            nvp.Value = new StringExpression();
            nvp.Name.Value = name;
            nvp.Value.Value = value;
            nvpList.Add(nvp);
        }

        /// <summary>
        /// Removes the actions from the supplied action set that were perfromed against the supplied 
        /// component id
        /// </summary>
        /// <param name="actionSet">The actionSet that contain the actions to remove</param>
        /// <param name="compId">The id of the component to remove the actions for</param>
        /// <returns>True if the supplied ActionSet object was modified, false if the action
        /// set was not modified</returns>
        public static bool RemoveReferenceFromActionSet(ActionSet actionSet, string compId)
        {
            // There is nothing to remove for a missing or empty action list or an empty ID;
            // returning false tells the caller nothing changed.
            if (actionSet == null || actionSet.Actions == null || 
                actionSet.Actions.Length == 0 || string.IsNullOrEmpty(compId))
            {
                return false;
            }

            List<Action> listOfActions = new List<Action>(actionSet.Actions);
            bool actionSetModified = false;

            // Walking backwards lets RemoveAt drop an entry without shifting the indices still to
            // be visited. A forward loop would skip the element after each removal.
            for (int index = listOfActions.Count - 1; index >= 0; index--)
            {
                ComponentAction componentAction = listOfActions[index] as ComponentAction;
                // Only ComponentAction entries are matched, using an ordinal, case-sensitive
                // comparison. For example, actions [ComponentAction "COL1", ADFmAction,
                // ComponentAction "COL1"] with compId "COL1" leave only the ADFmAction.
                if (componentAction != null && 
                    !string.IsNullOrEmpty(componentAction.ComponentID) && 
                    componentAction.ComponentID.Equals(compId))
                {
                    listOfActions.RemoveAt(index);
                    actionSetModified = true;
                    oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogInfo("Removed action from action set. Action: {0}", componentAction);
                }
            }
            // The array is replaced only when something was removed, so an unchanged set keeps its
            // original array instance.
            if (actionSetModified)
            {
                actionSet.Actions = listOfActions.ToArray();
            }

            return actionSetModified;
        }

        /// <summary>
        /// Converts between InputText, OutputText, TreeNodeList and ModelDrivenColumnComponent
        /// using the exact runtime type. ListOfValues, subclasses, same-type requests and any
        /// unlisted pair all end at the NotSupportedException. Unlike CloneSubcomponent, the
        /// source's expression and action set objects are passed on by reference, so the old and
        /// new components share them. source must be non-null.
        /// </summary>
        public static Subcomponent CreateSubcomponent(Type newType, Subcomponent source)
        {
            Type oldType = source.GetType();

            if (oldType == typeof(InputText))
            {
                InputText inText = (InputText)source;
                if (newType == typeof(OutputText))
                {
                    return CreateOutputText(inText.Value, inText.DoubleClickActionSet);
                }
                else if (newType == typeof(TreeNodeList))
                {
                    // Only the text of the value goes to the tree node list; the double-click
                    // action set is dropped. Value must be non-null here.
                    return CreateTreeNodeList(inText.Value.Value, inText.ReadOnly);
                }
                else if (newType == typeof(ModelDrivenColumnComponent))
                {
                    return CreateModelDrivenColumnComponent(inText.Value, inText.DoubleClickActionSet, inText.ReadOnly);
                }
            }
            else if (oldType == typeof(OutputText))
            {
                OutputText outText = (OutputText)source;
                // OutputText has no ReadOnly, so a new "True" expression marks every conversion
                // from it as read-only.
                BooleanExpression readOnlyExpr = new BooleanExpression();
                readOnlyExpr.Value = bool.TrueString;
                if (newType == typeof(InputText))
                {
                    return CreateInputText(outText.Value, outText.DoubleClickActionSet, readOnlyExpr);
                }
                else if (newType == typeof(TreeNodeList))
                {
                    return CreateTreeNodeList(outText.Value.Value, readOnlyExpr);
                }
                else if (newType == typeof(ModelDrivenColumnComponent))
                {
                    return CreateModelDrivenColumnComponent(outText.Value, outText.DoubleClickActionSet, readOnlyExpr);
                }
            }
            else if (oldType == typeof(TreeNodeList))
            {
                TreeNodeList tnl = (TreeNodeList)source;
                // The List text is wrapped in a new StringExpression. Passing a null action set
                // below makes each target keep the empty set from its factory.
                StringExpression valueExpr = new StringExpression();
                valueExpr.Value = tnl.List.Value;
                if (newType == typeof(OutputText))
                {
                    return CreateOutputText(valueExpr, null);
                }
                else if (newType == typeof(InputText))
                {
                    return CreateInputText(valueExpr, null, tnl.ReadOnly);
                }
                else if (newType == typeof(ModelDrivenColumnComponent))
                {
                    return CreateModelDrivenColumnComponent(valueExpr, null, tnl.ReadOnly);
                }
            }
            else if (oldType == typeof(ModelDrivenColumnComponent))
            {
                ModelDrivenColumnComponent mg = (ModelDrivenColumnComponent)source;
                if (newType == typeof(OutputText))
                {
                    return CreateOutputText(mg.Value, mg.DoubleClickActionSet);
                }
                else if (newType == typeof(TreeNodeList))
                {
                    return CreateTreeNodeList(mg.Value.Value, mg.ReadOnly);
                }
                else if (newType == typeof(InputText))
                {
                    return CreateInputText(mg.Value, mg.DoubleClickActionSet, mg.ReadOnly);
                }
            }
            throw new NotSupportedException(string.Format(
                "Unexpected CreateSubcomponent request: old type: {0}, new type: {1}",
                oldType, newType));
        }

        /// <summary>
        /// Starts from the default factory so that untouched fields keep their defaults, then
        /// overwrites the value. A null action set leaves the fresh empty one in place.
        /// </summary>
        private static OutputText CreateOutputText(StringExpression valueExpr, ActionSet actionSet)
        {
            OutputText comp = CreateOutputText();
            comp.Value = valueExpr;
            if (actionSet != null)
            {
                comp.DoubleClickActionSet = actionSet;
            }
            return comp;
        }

        private static TreeNodeList CreateTreeNodeList(string valueExprString, BooleanExpression readOnlyExpr)
        {
            TreeNodeList comp = CreateTreeNodeList();
            // Replaces the TreeNodeAttributeExpression made by the parameterless factory;
            // DependsOnList keeps its default.
            comp.List = new TreeNodeAttributeExpression();
            comp.List.Value = valueExprString;
            comp.ReadOnly = readOnlyExpr;
            return comp;
        }

        private static InputText CreateInputText(StringExpression valueExpr, ActionSet actionSet, BooleanExpression readOnlyExpr)
        {
            // The default double-click set and ReadOnly made by the factory are overwritten here,
            // except that a null actionSet keeps the default set.
            InputText comp = CreateInputText();
            comp.Value = valueExpr;
            if (actionSet != null)
            {
                comp.DoubleClickActionSet = actionSet;
            }
            comp.ReadOnly = readOnlyExpr;
            return comp;
        }
        
        private static ModelDrivenColumnComponent CreateModelDrivenColumnComponent(StringExpression valueExpr, ActionSet actionSet, BooleanExpression readOnlyExpr)
        {
            ModelDrivenColumnComponent comp = CreateModelDrivenColumnComponent();
            comp.Value = valueExpr;
            if (actionSet != null)
            {
                comp.DoubleClickActionSet = actionSet;
            }
            comp.ReadOnly = readOnlyExpr;
            return comp;
        }

        /// <summary>
        /// Returns a default instance for each supported type. ListOfValues is accepted here,
        /// although CreateSubcomponent(Type, Subcomponent) converts neither from nor to it.
        /// </summary>
        public static Subcomponent CreateSubcomponent(Type type)
        {
            if (type == typeof(InputText))
            {
                return XmlComponentUtils.CreateInputText();
            }
            else if (type == typeof(OutputText))
            {
                return XmlComponentUtils.CreateOutputText();
            }
            else if (type == typeof(ListOfValues))
            {
                return XmlComponentUtils.CreateListOfValues();
            }
            else if (type == typeof(TreeNodeList))
            {
                return XmlComponentUtils.CreateTreeNodeList();
            }
            else if (type == typeof(ModelDrivenColumnComponent))
            {
                return XmlComponentUtils.CreateModelDrivenColumnComponent();
            }
            else
            {
                throw new NotSupportedException("Unexpected type: " + type);
            }
        }
    }
}
