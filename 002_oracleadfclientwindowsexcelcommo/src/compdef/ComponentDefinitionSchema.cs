/*
 * Describes, as plain serializable classes, the worksheet-level configuration that the application
 * reads from XML, shows in a property grid and checks with validation rules. A Worksheet is the
 * root shown here: it holds events and menu items that each point at an action set, a
 * server-context group with cached contexts, row-data caching, parameters, protection and a page
 * definition. The table classes form an abstract hierarchy (TableComponent, then EditableTable,
 * then Table, with ReadOnlyTreeTable beside it) that the serializer can only resolve through
 * XmlInclude. Each property's attributes decide how it is used: XmlAttribute or XmlElement sets
 * its XML shape, DefaultValue lets the serializer omit it, Editor and TypeConverter drive the
 * grid, and the validation attributes (NonNull, NoDuplicates, LegalClass and others) or
 * NoValidationRules markers tell the validator what to check. Toolbar menus reject two workbook
 * commands with the same Method as a severe error.
 */
namespace oracle.adf.client.windows.excel.common.compdef
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms.Design;
    using System.Xml.Serialization;

    using oracle.adf.client.windows.common;
    using oracle.adf.client.windows.common_internal.design;
    using oracle.adf.client.windows.common_internal.validation;
    using oracle.adf.client.windows.common_internal.validation.attribute;
    using oracle.adf.client.windows.excel.common.validation.attribute;

	/**
	 * Contains type information for the component definition file
	 */

	#pragma warning disable 0168, 0219, 1591, 1573
	#pragma warning disable 0162, 0183, 0184, 0429
	#pragma warning disable 0465
    //
    // Node, NodeGroup, SheetsReferenceNode, TreeColumnNode, TreeComponent are skipped
    // since we don't need them in ECD
    //
    // Also skipping AttributeBindingReference, SheetsReference, TreeBindingReference 
    // as they refer to Node

    #region ActionSets

	
	[SupportsConfigValidation]
    public class ActionSetActionGroup
    {
        /// <summary>
        /// Setting the flag here matches the DefaultValue(true) below. XmlSerializer omits the
        /// attribute when it equals that default and leaves the property untouched when the
        /// attribute is absent, so without this assignment an omitted attribute would read back as
        /// false.
        /// </summary>
        public ActionSetActionGroup()
        {
            this.AbortOnFailure = true;
        }

        /// <summary>
        /// When true, the group stops at the first failing action; the failure and success action
        /// IDs below name what runs afterwards.
        /// </summary>
        [DefaultValue(true)]
        [NoValidationRules("boolean")]
        [XmlAttribute]
        [LocalizedDescription("ActionSetActionGroup.AbortOnFailure")]
        public bool AbortOnFailure { get; set; }
        
        /// <summary>
        /// May be null; the group is still valid without a failure action.
        /// </summary>
        [NoValidationRules("empty is OK")]
        [LocalizedDescription("ActionSetActionGroup.FailureActionID")]
        public oracle.adf.client.windows.excel.common.compdef.ActionBindingID FailureActionID { get; set; }
        
        [NoValidationRules("empty is OK")]
        [LocalizedDescription("ActionSetActionGroup.SuccessActionID")]
        public oracle.adf.client.windows.excel.common.compdef.ActionBindingID SuccessActionID { get; set; }
    }

    [SupportsConfigValidationIfEnabled]
    public class ActionSetStatusGroup
    {
        /// <summary>
        /// Starts enabled so the value agrees with DefaultValue(true) on Enabled. An XML element
        /// that leaves out the attribute then reads back as enabled.
        /// </summary>
        public ActionSetStatusGroup()
        {
            this.Enabled = true;
        }

        /// <summary>
        /// Title and Message are label expressions whose own rules apply, so nothing extra is
        /// checked here.
        /// </summary>
        [NoValidationRules("see LabelExpression")]
        [LocalizedDescription("ActionSetWindow.Title")]
        public oracle.adf.client.windows.excel.common.compdef.LabelExpression Title { get; set; }
        
        [NoValidationRules("see LabelExpression")]
        [LocalizedDescription("ActionSetWindow.Message")]
        public oracle.adf.client.windows.excel.common.compdef.LabelExpression Message { get; set; }

        [NoValidationRules("boolean")]
        [DefaultValue(true)]
        [XmlAttribute]
        [LocalizedDescription("ActionSetStatusGroup.Enabled")]
        public bool Enabled { get; set; }

        [NoValidationRules("enum")]
        [DefaultValue(ActionSetStatusMode.Automatic)]
        [XmlAttribute]
        [LocalizedDescription("ActionSetStatusGroup.Mode")]
        public ActionSetStatusMode Mode { get; set; }
    }

	#region Dialogs

	/// <summary>
	/// Holds only a page string, which is serialized as a child element because it carries no
	/// XmlAttribute.
	/// </summary>
	[SupportsConfigValidation]
	public class DialogPage
	{
        public string Page { get; set; }

        public DialogPage(){}
	}

    /// <summary>
    /// Base for actions that open a dialog. It carries the page to show and a window title, and is
    /// excluded from validation because it is abstract.
    /// </summary>
    [ValidationComment("validation not supported - abstract class")]
    [SupportsConfigValidation(false)]
	public abstract class ActionSetDialogGroup : Action
	{
        /// <summary>
        /// Wrapped in DialogPage rather than a bare string, so the page appears as its own nested
        /// element.
        /// </summary>
        [LocalizedCategory("Data")]
        [LocalizedDescription("ActionSetDialogGroup.Page")]
        public DialogPage Page { get; set; }

        [LocalizedCategory("Data")]
        [LocalizedDescription("ActionSetWindow.Title")]
        [NoValidationRules("see LabelExpression")]
		public LabelExpression Title { get; set; }
	}

    /// <summary>
    /// Base for actions that ask the user to confirm. It supplies the prompt, title and both button
    /// captions as label expressions, and none of them gets separate rules.
    /// </summary>
    [ValidationComment("validation not supported - abstract class")]
    public abstract class ActionSetConfirmGroup : Action
    {
        [LocalizedCategory("Data")]
        [LocalizedDescription("ActionSetWindow.Message")]
        [NoValidationRules("see LabelExpression")]
        public LabelExpression Prompt { get; set; }
        
        [LocalizedCategory("Data")]
        [LocalizedDescription("ActionSetWindow.Title")]
        [NoValidationRules("see LabelExpression")]
        public LabelExpression Title { get; set; }

        /// <summary>
        /// Caption of the button that accepts the prompt; CancelButtonLabel below is the caption of
        /// the button that declines it.
        /// </summary>
        [LocalizedCategory("Data")]
        [LocalizedDescription("ActionSetWindow.OKButtonLabel")]
        [NoValidationRules("see LabelExpression")]
        public LabelExpression OKButtonLabel { get; set; }

        [LocalizedCategory("Data")]
        [LocalizedDescription("ActionSetWindow.CancelButtonLabel")]
        [NoValidationRules("see LabelExpression")]
        public LabelExpression CancelButtonLabel { get; set; }
    }
	#endregion

	#endregion


	/// <summary>
	/// Represents a document-level Worksheet Menu Item.  Collisions with the MenuItem
	/// class structure created by the adfdi-express C++ toolset required us
	/// to name this class WorkbookMenuItem.  This object is rendered in the .Net
	/// application as a button within the appropriate window context menu.
	/// </summary>
	/// <seealso cref=PreconfiguredMenuItemType/>
    [SupportsConfigValidation]
	public class WorkbookMenuItem : object
	{
		/// <summary>
		/// Gets or sets the name of this Menu Item.  This text
		/// is the literal string that is displayed to the user
		/// in the given name
		/// </summary>
		[LocalizedCategory("Data")]
		[LocalizedDescription("WorkbookCommandLabel")]
		[NoValidationRules("see LabelExpression")]
		public LabelExpression Label{get;set;}

		/// <summary>
		/// Gets or sets the way that this menu item performs its
		/// action.  These typically are method calls on an object
		/// located within the AdfdiContext.
		/// </summary>
		[LocalizedDescription("WorkbookMenuItem.Method")]
		[LocalizedCategory("Behavior")]
		[NoValidationRules("enumeration")]
        [XmlAttribute]
		public WorkbookMethod Method{get;set;}

        /// <summary>
        /// Design-time note written as an XML attribute and skipped by validation; nothing else in
        /// these classes reads it.
        /// </summary>
        [XmlAttribute]
        [LocalizedDescription("Common.Annotation")]
        [LocalizedCategory("Design")]
        [SupportsConfigValidation(false)]
        public string Annotation { get; set; }
    } //end WorkbookMenuItem class

    /// <summary>
    /// One name and value pair of string expressions.
    /// </summary>
    [SupportsConfigValidation]
	public class NameValuePair : object
	{
        /// <summary>
        /// NonNull("Value") requires the Name expression and its Value member to be present, while
        /// the Value property below carries no such rule and may be null.
        /// </summary>
        [NonNull("Value")]
        [LocalizedDescription("NameValuePair.Name")]
		public StringExpression Name{get;set;}
        
        [LocalizedDescription("NameValuePair.Value")]
        public StringExpression Value{get;set;}
	}

	/**
	 * Represents a document-level Worksheet Menu.  There can be multiple
	 * instances of this element, each having a method type that is one
	 * of the constants enumerated in Windows.Common.excel.compdef.EntDef.
	 * If there is no menu of one of these types defined in manifest.xml the
	 * corresponding button in the application win dow will be disabled.
	 */
    [SupportsConfigValidationIfEnabled]
	public class ToolbarMenu : object
	{
        /// <summary>
        /// New menus are enabled, matching DefaultValue(true) on Enabled, which the grid labels
        /// "Visible".
        /// </summary>
        public ToolbarMenu()
        {
            Enabled = true;
        }

		/**
		 * The title of the menu.  
		 * This is the literal string that will be displayed to
		 * the user at the top of the adfdi context menu.
		 */
		[LocalizedCategory("Data")]
        [NoValidationRules("see LabelExpression")]
		[LocalizedDescription("ToolbarMenu.Title")]
        public LabelExpression Title { get; set; }
		/**
		 * Worksheet menu items
		 */
        [TypeConverter(typeof(AdfdiArrayConverter))]
		[DisplayName("Workbook Commands")]

        [NoDuplicates("Method", ValidationSeverity.Error)]
        [Editor(typeof(AdfdiArrayEditor), typeof(UITypeEditor))]
        [XmlElement("WorkbookMenuItems")]
        [LocalizedDescription("ToolbarMenu.WorkbookMenuItems")]
        public WorkbookMenuItem[] WorkbookMenuItems { get; set; }

		/// <summary>
		/// Stored as an XML attribute and excluded from validation, like the other Annotation
		/// properties.
		/// </summary>
		[XmlAttribute]
        [LocalizedDescription("Common.Annotation")]
        [LocalizedCategory("Design")]
        [SupportsConfigValidation(false)]
        public string Annotation { get; set; }

		/// <summary>
        /// Controls whether the control is visible or not.
		/// </summary>
		[DefaultValue(true)]
		[NoValidationRules("boolean")]
        [DisplayName("Visible")]
        [XmlAttribute]
        [LocalizedDescription("ToolbarMenu.Enabled")]
        public bool Enabled { get; set; }
	} //end ToolbarMenu class


	#region Resource bundle
	/**
	 * Describes a resource bundle.
	 */
    [SupportsConfigValidation]
    public class ResourceBundle
    {
        /// <summary>
        /// Must be a legal expression identifier, since the alias is the name expressions use to
        /// reach this bundle.
        /// </summary>
        [LocalizedCategory("Design")]
        [LocalizedDescription("ResourceBundle.Alias")]
        [LegalExpressionIdentifier]
        public string Alias { get; set; }
        
        /// <summary>
        /// Checked twice: the text must form a legal class name, and that class must exist in the
        /// web application.
        /// </summary>
        [LocalizedCategory("Design")]
        [LocalizedDescription("ResourceBundle.Class")]
        [LegalClass]
        [ClassExistsInWebApp]
        public string Class { get; set; }

        [XmlAttribute]
        [LocalizedCategory("Design")]
        [LocalizedDescription("Common.Annotation")]
        [SupportsConfigValidation(false)]
        public string Annotation { get; set; }
    }
	#endregion

	#region CacheDataContext

	/// <summary>
	/// Pairs a list of cached server contexts with the action that restores them. The
	/// ValidationComment states the intended rule, and the attributes below enforce it through
	/// NonNull checks.
	/// </summary>
	[ValidationComment("CacheDataContext must specify an action and at least one attribute")]
    [SupportsConfigValidation]
	public class CacheDataContext : ComponentBase
	{
		/// <summary>
		/// NonNull makes a missing array a validation error. Each entry is written as a repeated
		/// CachedServerContexts element because XmlElement flattens the array.
		/// </summary>
		[LocalizedCategory("Data")]
		[TypeConverter(typeof(AdfdiArrayConverter))]
		[NonNull]
        [XmlElement]
        [Editor(typeof(AdfdiArrayEditor), typeof(UITypeEditor))]
        [LocalizedDescription("CacheDataContext.CachedServerContexts")]
        public CachedServerContext[] CachedServerContexts { get; set; }
        
        /// <summary>
        /// NonNull("ID") requires both the binding reference and its ID to be set, so an empty
        /// reference object still fails.
        /// </summary>
        [LocalizedCategory("Behavior")]
        [NonNull("ID")]
        [LocalizedDescription("CacheDataContext.RestoreDataContextActionID")]
        public ActionBindingID RestoreDataContextActionID { get; set; }
	}	//end CacheDataContext class
	#endregion CacheDataContext

	#region WorksheetMenuItem
	/// <summary>
	/// Represents a menu item within his menu's MenuItems collection
	/// </summary>
    [SupportsConfigValidation]
	public class WorksheetMenuItem : WorkSheetComponent
	{
		/// <summary>
		/// Gets or sets the text that will appear on the menu item context menu 
		/// and menu in the adfdi application when this item is selected.
		/// </summary>
        [LocalizedCategory("Data")]
        [LocalizedDescription("MenuItem.Label")]
        [NoValidationRules("see LabelExpression")]
        public LabelExpression Label { get; set; }

        /// <summary>
        /// Gets or sets a unique identifier for this menu item button.
        /// This is used to call methods registered for events on 
        /// this button
        /// </summary>
        [ReadOnly(true)]
        [XmlAttribute]
        [LocalizedCategory("Design")]
        [LocalizedDescription("MenuItem.ID")]
        [NonNull]
        public string ID { get; set; }

        /// <summary>
        /// Select method to run as the action of this menu item.
        /// <br/>
        /// You can specify default values of parameters of the action listed in the context menu 
        /// via WorksheetMenuItem.SelectActionSet.ActionSetActionGroup. 
        /// </summary>
        [LocalizedCategory("Behavior")]
        [LocalizedDescription("WorksheetMenuItem.SelectActionSet")]
        [NonNull("Actions")]
        public ActionSet SelectActionSet { get; set; }
	}
	#endregion

	#region Table attributes

    #region RowLimitGroup

    /// <summary>
    /// Optional cap on the rows a table loads. It is enabled on construction, in line with
    /// DefaultValue(true) on Enabled.
    /// </summary>
    [SupportsConfigValidationIfEnabled]
    public class RowLimitGroup
    {
        public RowLimitGroup()
        {
            this.Enabled = true;
        }

        /// <summary>
        /// Text shown when the cap is reached; label expression rules apply.
        /// </summary>
        [NoValidationRules("see LabelExpression")]
        [LocalizedDescription("RowLimitGroup.WarningMessage")]
        public LabelExpression WarningMessage { get; set; }

        /// <summary>
        /// The only member without a NoValidationRules marker, so whatever rules apply to
        /// IntegerExpression are left in force.
        /// </summary>
        [LocalizedDescription("RowLimitGroup.MaxRows")]
        public IntegerExpression MaxRows { get; set; }

        /// <summary>
        /// An absent attribute keeps the constructor's true; a serialized false is written
        /// explicitly.
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute]
        [NoValidationRules("boolean")]
        [LocalizedDescription("RowLimitGroup.Enabled")]
        public bool Enabled { get; set; }
    }
    #endregion

    #region TableComponent

    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the concrete table types wherever
    /// a property or array is declared as TableComponent. A new subclass must be added here or
    /// serialization of it fails.
    /// </summary>
    [ValidationComment("validation not supported - abstract class")]
    [XmlInclude(typeof(EditableTable))]
    [XmlInclude(typeof(ReadOnlyTreeTable))]
    [XmlInclude(typeof(Table))]
    [SupportsConfigValidation(false)]
	public abstract class TableComponent : CellComponent
	{
        /// <summary>
        /// Shared by every table kind; a null value means no row-limit group is configured.
        /// </summary>
        [LocalizedCategory("Behavior")]
        [LocalizedDescription("TableComponent.RowLimit")]
        public RowLimitGroup RowLimit { get; set; }
	}
	#endregion

    #region RowDataGroup, TreeRowDataGroup
    
    /// <summary>
    /// Row caching for worksheets: the attributes to cache per row plus an optional
    /// change-indicator attribute.
    /// </summary>
    [SupportsConfigValidation]
    public class RowDataGroup
    {
        /// <summary>
        /// Flattened into repeated CachedAttributes elements. Unlike the tree variant, it carries
        /// no marker waiving rules for an empty list.
        /// </summary>
        [TypeConverter(typeof(AdfdiArrayConverter))]
        [XmlElement("CachedAttributes")]
        [Editor(typeof(AdfdiArrayEditor), typeof(UITypeEditor))]
        [LocalizedCategory("Data")]
        [LocalizedDescription("RowData.CachedAttributes")]
        public CachedAttribute[] CachedAttributes { get; set; }

        /// <summary>
        /// Optional; null or empty passes validation.
        /// </summary>
        [LocalizedCategory("Data")]
        [NoValidationRules("empty is OK")]
        [LocalizedDescription("RowData.ChangeIndicatorAttributeID")]
        public AttributeBindingID ChangeIndicatorAttributeID { get; set; }
    }


    /// <summary>
    /// Tree counterpart of RowDataGroup, used by Table. The change indicator here is a tree-node
    /// attribute expression rather than a plain binding ID.
    /// </summary>
    [SupportsConfigValidation]
    public class TreeRowDataGroup
    {
        /// <summary>
        /// An empty or missing list is allowed.
        /// </summary>
        [TypeConverter(typeof(AdfdiArrayConverter))]
        [XmlElement]
        [Editor(typeof(AdfdiArrayEditor), typeof(UITypeEditor))]
        [LocalizedCategory("Data")]
        [NoValidationRules("empty list is OK")]
        [LocalizedDescription("TreeRowData.CachedAttributes")]
        public CachedTreeAttribute[] CachedAttributes { get; set; }

        /// <summary>
        /// Optional; its Value member may also be left unset.
        /// </summary>
        [LocalizedCategory("Data")]
        [NoValidationRules("empty is OK; ChangeIndicatorAttribute.Value is optional")]
        [LocalizedDescription("TreeRowData.ChangeIndicatorAttribute")]
        public TreeNodeAttributeExpression ChangeIndicatorAttribute { get; set; }
    }

	#endregion

	#region EditableTable and implementaitons

	#region EditableTable 


	/// <summary>
	/// Defines an editable adfdi table component. This table is associated with
	/// a table effectively bound at DT time to a screen composite table.
	/// </summary>
    [ValidationComment("validation not supported - abstract class")]
    [SupportsConfigValidation(false)]
	public abstract class EditableTable : TableComponent
	{
        /// <summary>
        /// Grouping only: its members carry their own rules, so none are applied at this level.
        /// </summary>
        [LocalizedCategory("Behavior")]
        [LocalizedDescription("EditableTable.RowActions")]
        [NoValidationRules("grouping item")]
        public DataEntryRowActionsGroup RowActions { get; set; }
        
        /// <summary>
        /// Batch options for data entry, validated through their own attributes.
        /// </summary>
        [LocalizedCategory("Behavior")]
        [LocalizedDescription("EditableTable.BatchOptions")]
        public DataEntryBatchOptionsGroup BatchOptions { get; set; }
	}//end EditableTable

	#endregion

	#region Table

    /// <summary>
    /// Concrete editable table bound to a tree binding, with optional unique attribute, columns and
    /// tree row data.
    /// </summary>
    [SupportsConfigValidation]
	public class Table : EditableTable
    {
        /// <summary>
        /// NonNull("ID") requires the binding and its ID; this is the table's source of rows.
        /// </summary>
        [LocalizedCategory("Data")]
        [NonNull("ID")]
        [LocalizedDescription("Table.TreeID")]
        public TreeBindingID TreeID { get; set; }
        
        /// <summary>
        /// Optional; when set, its Value member may still be empty.
        /// </summary>
        [LocalizedCategory("Data")]
        [NoValidationRules("empty is OK; UniqueAttribute.Value is optional")]
        [LocalizedDescription("Table.UniqueAttribute")]
        public TreeNodeAttributeExpression UniqueAttribute { get; set; }

        /// <summary>
        /// Edited through ColumnArrayEditor and written as repeated Columns elements.
        /// </summary>
        [Editor(typeof(ColumnArrayEditor), typeof(UITypeEditor))]
		[TypeConverter(typeof(AdfdiArrayConverter))]
		[LocalizedCategory("Data")]
		[XmlElement]
		[ValidationComment("column metadata is validated via TableMetadata.Columns property instead (to enable validation of worksheet column cell ref at RT/DT)")]
        [SupportsConfigValidation(false)]
        [LocalizedDescription("Table.Columns")]
        public TableColumn[] Columns { get; set; }
        
        /// <summary>
        /// Grouping only; the nested cached attributes and change indicator carry their own rules.
        /// </summary>
        [LocalizedDescription("TreeRowData")]
        [LocalizedCategory("Data")]
        [NoValidationRules("grouping item")]
        public TreeRowDataGroup RowData { get; set; }
    }
      //endclass Table
	#endregion

	#region ReadOnlyTreeTable

    [SupportsConfigValidation]
	public class ReadOnlyTreeTable : TableComponent
	{
        /// <summary>
        /// Same requirement as Table.TreeID: the binding object and its ID must both be present.
        /// </summary>
        [LocalizedCategory("Data")]
        [NonNull("ID")]
        [LocalizedDescription("ReadOnlyTreeTable.TreeID")]
        public TreeBindingID TreeID { get; set; }

        /// <summary>
        /// Read-only columns, flattened as repeated elements and shown with the shared array editor
        /// and converter.
        /// </summary>
        [Editor(typeof(ColumnArrayEditor), typeof(UITypeEditor))]
		[TypeConverter(typeof(AdfdiArrayConverter))]
		[LocalizedCategory("Data")]
		[XmlElement]
		[ValidationComment("column metadata is validated via TableMetadata.Columns property instead (to enable validation of worksheet column cell ref at RT/DT)")]
        [SupportsConfigValidation(false)]
        [LocalizedDescription("ReadOnlyTable.Columns")]
		public ReadOnlyColumn[] Columns { get; set; }
	}

	#endregion
	#endregion
	#endregion

	#region WorksheetEvent

    /// <summary>
    /// Binds one worksheet event to an action set.
    /// </summary>
    [SupportsConfigValidation]
	public class WorksheetEvent : WorkSheetComponent
	{
        /// <summary>
        /// Matches DefaultValue(false) on InvokeOnceOnly, so an absent attribute reads back as
        /// false.
        /// </summary>
        public WorksheetEvent()
        {
            this.InvokeOnceOnly = false;
        }

        /// <summary>
        /// Action set to invoke when this event occurs.
        /// </summary>
        [LocalizedCategory("Behavior")]
        [LocalizedDescription("WorksheetEvent.ActionSet")]
        [NonNull("Actions")]
		public ActionSet ActionSet { get; set; }
        
        /// <summary>
        /// When true, the action set is meant to run only on the first occurrence of the event.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        [LocalizedCategory("Behavior")]
        [LocalizedDescription("WorksheetEvent.InvokeOnceOnly")]
        [NoValidationRules("boolean")]
        public bool InvokeOnceOnly { get; set; }
        
        /// <summary>
        /// Which worksheet event triggers this entry, stored as an enum attribute.
        /// </summary>
        [XmlAttribute]
		[LocalizedCategory("Design")]
        [LocalizedDescription("WorksheetEvent.Event")]
        [NoValidationRules("enumeration")]
        public WorksheetEventName Event { get; set; }
	}
	#endregion

	#region PageDefFile

    /// <summary>
    /// PageDefExists on the class checks the PageDef value as a whole, which is why the property
    /// itself waives rules.
    /// </summary>
    [SupportsConfigValidation]
	[PageDefExists]
	public class PageDefFile
    {
        public PageDefFile() { }

        /// <summary>
        /// The page definition name. It is the only field that Equals, GetHashCode and ToString
        /// use.
        /// </summary>
        [NoValidationRules("see PageDefExists")]
        public string PageDef { get; set; }

        /// <summary>
        /// unused
        /// 
        /// Gets or sets the filename used in development mode to retrieve the PageDef. 
        /// This field is ignored in the full failsafe with Disco 9.0.3+ which retrieves 
        /// the PageDef to read from the current ADF run-time.
        /// </summary>
        [ValidationComment("unused property")]
        [SupportsConfigValidation(false)]
        public string Filename { get; set; }
        
        /// <summary>
        /// Equality depends on PageDef alone; Filename is ignored. For example, two instances with
        /// PageDef "p" and different Filename values compare equal. A null or non-PageDefFile
        /// argument fails the type test and returns false.
        /// </summary>
        override public bool Equals(object o)
		{
			if(!(o is PageDefFile))
			{
				  return false;
			}
            // The type test above has already passed, so this cast cannot yield null.
            PageDefFile other = o as PageDefFile;
            // CommonUtils.AreNullOrEqual compares the two PageDef values and is given the case
            // where either or both are null.
            return CommonUtils.AreNullOrEqual(this.PageDef, other.PageDef);
		}
        
        /// <summary>
        /// Hashes only PageDef, the same field Equals compares, so instances that compare equal
        /// also hash alike. A null PageDef hashes to 0.
        /// </summary>
        override public int GetHashCode()
		{
			return (this.PageDef == null) ? 0 : this.PageDef.GetHashCode();
		}
        
        /// <summary>
        /// Returns PageDef unchanged, so the result is null when no page definition is set.
        /// </summary>
        override public string ToString()
		{
			return this.PageDef;
		}
    }
	#endregion

    #region Worksheet and friends

    /// <summary>
    /// Server-context settings for a worksheet: the contexts to cache, the attribute carrying the
    /// context identifier, and whether parameters reach action sets.
    /// </summary>
    [SupportsConfigValidation]
    public class ServerContextGroup
    {
        /// <summary>
        /// Keeps SendParameters at false, in line with its DefaultValue, so an absent attribute
        /// reads back as false.
        /// </summary>
        public ServerContextGroup()
        {
            SendParameters = false;
        }

        /// <summary>
        /// Each entry is written as a repeated CacheDataContexts element; an empty or missing array
        /// is valid.
        /// </summary>
        [XmlElement]
        [Editor(typeof(AdfdiArrayEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(AdfdiArrayConverter))]
        [LocalizedCategory("Data")]
        [LocalizedDescription("Worksheet.ServerContextGroup.CacheDataContexts")]
        [NoValidationRules("empty is OK")]
        public oracle.adf.client.windows.excel.common.compdef.CacheDataContext[] CacheDataContexts { get; set; }

        /// <summary>
        /// Gets or sets the server context data attribute that will 
        /// be used to pass an adfdi context between worksheets and 
        /// the adfdi-express framework.  This attribute holds
        /// a GUID 
        /// </summary>
        [LocalizedCategory("Data")]
        [LocalizedDescription("Worksheet.ServerContextGroup.IDAttributeID")]
        [NoValidationRules("empty is OK")]
        public AttributeBindingID IDAttributeID { get; set; }

        /// <summary>
        /// Set to true for the individual worksheet to support passing parameters to the action sets. 
        /// By default, parameters will not be passed to the action sets.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        [LocalizedCategory("Data")]
        [LocalizedDescription("Worksheet.ServerContextGroup.SendParameters")]
        [NoValidationRules("boolean")]
        public bool SendParameters { get; set; }
    }

	/// <summary>
	/// Defines an Adfdi worksheet.  
	/// </summary>
    [SupportsConfigValidation]
	public class Worksheet : ComponentBase
	{
		/// <summary>
		/// The Title property's name as a constant, for code that looks up or reports that property
		/// by name.
		/// </summary>
		public const string TitlePropertyName = "Title";

		/// <summary>
		/// Gets or sets a LabelExpression that holds the text of the sheet which
		/// is rendered in the Excel worksheet Tab UI.
		/// </summary>
		[LocalizedCategory("Data")]
		[LocalizedDescription("Worksheet.Title")]
        [NoValidationRules("empty is OK; see LabelExpression")]
        public LabelExpression Title { get; set; }

		/// <summary>
		/// Gets or sets worksheet events to be handled by this Worksheet
		/// </summary>
		[LocalizedCategory("Behavior")]
		[TypeConverter(typeof(AdfdiArrayConverter))]
		[XmlElement]
		[Editor(typeof(WorksheetEventArrayEditor), typeof(UITypeEditor))]
        [NoValidationRules("empty is OK")]
        [LocalizedDescription("Worksheet.Events")]
        public WorksheetEvent[] Events { get; set; }

        /// <summary>
        /// Gets or sets the MenuItems that will appear within the worksheet context
        /// menu in the .NET application
        /// </summary>
        [TypeConverter(typeof(AdfdiArrayConverter))]
        [DisplayName("Ribbon Commands")]
        [XmlElement]
        [LocalizedCategory("Behavior")]
		[Editor(typeof(WorksheetMenuItemArrayEditor), typeof(UITypeEditor))]
        [NoDuplicates("ID")]
        [LocalizedDescription("Worksheet.MenuItems")]
        public WorksheetMenuItem[] MenuItems { get; set; }

        /// <summary>
        /// Grouping only; members of ServerContextGroup are validated individually.
        /// </summary>
        [LocalizedCategory("Data")]
        [NoValidationRules("grouping item")]
        [LocalizedDescription("Worksheet.ServerContext")]
        public ServerContextGroup ServerContext { get; set; }
        
        /// <summary>
        /// Row caching settings; the group itself is not checked and its members apply their own
        /// rules.
        /// </summary>
        [LocalizedCategory("Data")]
        [LocalizedDescription("RowData")]
        [NoValidationRules("grouping item")]
        public RowDataGroup RowData { get; set; }

        /// <summary>
        /// Worksheet parameters edited with a dedicated array editor and flattened into repeated
        /// Parameters elements; empty is allowed.
        /// </summary>
        [XmlElement]
        [Editor(typeof(WorksheetParameterArrayEditor), typeof(UITypeEditor))]
        [LocalizedCategory("Data")]
        [TypeConverter(typeof(AdfdiArrayConverter))]
        [LocalizedDescription("Worksheet.Parameters")]
        [NoValidationRules("empty is OK")]
        public WorksheetParameter[] Parameters { get; set; }
        
		/// <summary>
		/// Backing field for Protection; it stays null until the getter first runs or the setter
		/// assigns it.
		/// </summary>
		private ProtectionGroup m_protectionGroup;
        [LocalizedCategory("Behavior")]
        [LocalizedDescription("Worksheet.Protection")]
        [NoValidationRules("grouping item")]
		public ProtectionGroup Protection
		{
			get
			{
				// Lazily creates a default group, so callers never receive null. Because
				// XmlSerializer reads through this getter, a serialized worksheet always contains
				// a Protection element, even when none was set.
				if (m_protectionGroup == null)
				{
					m_protectionGroup = new ProtectionGroup();
				}
				return m_protectionGroup;
			}
			set
			{
				// Accepts null, but the next read replaces it with a new default ProtectionGroup.
				m_protectionGroup = value;
			}
		}

    /// <summary>
    /// Holds the page definition reference; validation happens on PageDefFile through its
    /// PageDefExists attribute.
    /// </summary>
    [DisplayName("Page Definition")]
    [LocalizedCategory("Data")]
    [LocalizedDescription("Worksheet.PageDef")]
    [NoValidationRules("grouping item")]
    public PageDefFile PageDef { get; set; }
    }

    /// <summary>
    /// Sheet protection settings. Mode defaults to Off and is omitted from the XML when it has that
    /// value.
    /// </summary>
    [SupportsConfigValidation]
    public class ProtectionGroup
	{

        /// <summary>
        /// Gets or sets the ProtectionMode for this ADFDI document.
        /// This determines whether users can make changes on unlocked adfdi table cells and adfdi columns.
        /// </summary>
        [LocalizedCategory("Behavior")]
        [LocalizedDescription("ProtectionGroup.Mode")]
        [NoValidationRules("enumeration")]
        [DefaultValue(oracle.adf.client.windows.excel.common.compdef.ProtectionMode.Off)]
        public ProtectionMode Mode { get; set; }

        /// <summary>
        /// Gets or sets the Password 
        /// This feature is consistent with the design of Excel, but serves no
        /// real protection purpose as the password is retained in the 
        /// manifest.xml file on disk in plain text so anyone can view it
        /// with a text editor
        /// </summary>
        [LocalizedCategory("Behavior")]
        [LocalizedDescription("ProtectionGroup.Password")]
        [NoValidationRules("empty is OK")]
        public string Password { get; set; }
    }
	#endregion

    #region ActionSets
    #endregion
}
	#pragma warning restore 0162, 0183, 0184, 0429
	#pragma warning restore 0465
	#pragma warning restore 0168, 0219, 1591, 1573
