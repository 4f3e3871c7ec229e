/*
 * Describes the settings model for worksheet components, their parts, actions, bindings and
 * expressions, which XmlSerializer reads and writes and a property grid and validator inspect
 * through attributes. Beyond two constructors' worth of defaults and a few ToString overrides
 * there is no behaviour; everything is public auto-properties. Abstract or base types list their
 * descendants with XmlInclude, so a property declared as a base type (Subcomponent, Action,
 * ExpressionBase, BindingID) can hold a derived object that still round-trips through XML.
 * Constructors set the same values their DefaultValue attributes declare, because XmlSerializer
 * omits a value equal to its DefaultValue when writing and leaves the constructor's value when
 * reading.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Xml;
using System.Drawing.Design;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.common_internal.design;
using oracle.adf.client.windows.excel.common.validation.attribute;
using SD = System.Drawing.Design;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// <summary>
    /// Each XmlInclude registers a concrete descendant with XmlSerializer. Without it, storing that
    /// type in a property declared as WorkSheetComponent fails at serialization time, because the
    /// serializer only knows types it was told about.
    /// </summary>
    [XmlInclude(typeof(WorksheetMenuItem))]
    [XmlInclude(typeof(CellComponent))]
    [XmlInclude(typeof(TableComponent))]
    [XmlInclude(typeof(EditableTable))]
    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - abstract class")]
    [XmlInclude(typeof(Table))]
    [XmlInclude(typeof(ReadOnlyTreeTable))]
    [XmlInclude(typeof(StyledCellComponent))]
    [XmlInclude(typeof(WorksheetEvent))]
    public abstract class WorkSheetComponent : ComponentBase
    {
    }

    /// <summary>
    /// Repeats several XmlInclude entries from WorkSheetComponent, so properties declared directly
    /// as CellComponent also accept these derived types.
    /// </summary>
    [ValidationComment("validation not supported - abstract class")]
    [XmlInclude(typeof(EditableTable))]
    [SupportsConfigValidation(false)]
    [XmlInclude(typeof(ReadOnlyTreeTable))]
    [XmlInclude(typeof(TableComponent))]
    [XmlInclude(typeof(Table))]
    [XmlInclude(typeof(StyledCellComponent))]
    public abstract class CellComponent : WorkSheetComponent
    {
        /// <summary>
        /// only used at DT; actual position exposed as cell ref in md sheet row
        /// </summary>
        [ValidationComment("only used at DT; actual position exposed as cell ref in md sheet row"), LocalizedDescription("CellComponent.Position"), LocalizedCategory("Layout")]
        [SupportsConfigValidation(false)]
        public CellReference Position { get; set; }

        /// <summary>
        /// ReadOnly(true) keeps the property grid from editing the ID. XmlAttribute writes it as an
        /// attribute rather than a child element. NonNull makes validation require a value.
        /// </summary>
        [ReadOnly(true), LocalizedDescription("CellComponent.ComponentID"), LocalizedCategory("Design")]
        [XmlAttribute()]
        [NonNull]
        public string ComponentID
        {
            get;set;
        }
    }

    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - abstract class")]
    public abstract class StyledCellComponent : CellComponent
    {
        /// <summary>
        /// An empty style is allowed here, unlike the NonNull expression properties elsewhere.
        /// </summary>
        [NoValidationRules("empty is OK; see StyleExpression"), LocalizedDescription("StyledCellComponent.StyleName"), LocalizedCategory("Appearance")]
        public StyleExpression StyleName { get; set; }
    }

    /// <summary>
    /// XmlRoot with an empty Namespace and IsNullable false lets this type be the document root
    /// with no namespace, and the serializer will not emit xsi:nil for a null root.
    /// </summary>
    [SupportsConfigValidation]
    [XmlType(AnonymousType=true)]
    [XmlRoot(Namespace="", IsNullable=false)]
    public class CellInputText : StyledCellComponent
    {
        [NoValidationRules("See subcomponent"), LocalizedCategory("Data"), LocalizedDescription("CellInputText.InputText")]
        public InputText InputText { get; set; }
    }

    /// <summary>
    /// Polymorphic slot type used by EditableColumn.UpdateComponent and InsertComponent. Any new
    /// kind of cell editor must be added here with XmlInclude to be storable in those properties.
    /// </summary>
    [XmlInclude(typeof(TreeNodeList))]
    [XmlInclude(typeof(ListOfValues))]
    [XmlInclude(typeof(InputText))]
    [XmlInclude(typeof(OutputText))]
    [XmlInclude(typeof(ModelDrivenColumnComponent))]
    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - abstract class")]
    public abstract class Subcomponent
    {
    }
    
    [SupportsConfigValidation()]
    public class InputText : Subcomponent
    {
        [NoValidationRules("empty actions list is OK"), LocalizedCategory("Behavior"), LocalizedDescription("DoubleClickActionSet")]
        public ActionSet DoubleClickActionSet { get; set; }
        
        /// <summary>
        /// The string argument names the member of the expression that must be set. It matches
        /// ExpressionBase.ValuePropertyName, so renaming Value means updating every
        /// NonNull("Value") as well.
        /// </summary>
        [NonNull("Value"), LocalizedCategory("Data"), LocalizedDescription("InputText.Value")]
        public StringExpression Value { get; set; }
        
        /// <summary>
        /// The description key "ReadOnly" is shared with ListOfValues.ReadOnly and
        /// TreeNodeList.ReadOnly, so one localized text serves all three.
        /// </summary>
        [NonNull("Value"), LocalizedCategory("Behavior"), LocalizedDescription("ReadOnly")]
        public BooleanExpression ReadOnly { get; set; }
    }
        
    [NoValidationRules("no object-specific rules"), ValidationComment("See Expressions and BindingIDs for rules")]
    [SupportsConfigValidation]
    public class ActionSet
    {
        /// <summary>
        /// Holds the same text as the Actions property name, so code can refer to that property
        /// without a bare literal; keep the two in step.
        /// </summary>
        public const string ActionsPropertyName = "Actions";

        /// <summary>
        /// The three group objects are shown as expandable entries in the grid and have no rules of
        /// their own. ActionSetAlertGroup is checked only when enabled, as its class attribute
        /// indicates.
        /// </summary>
        [LocalizedDescription("ActionSet.Alert"), NoValidationRules("grouping item")]
        public ActionSetAlertGroup Alert { get; set; }
        
        [LocalizedDescription("ActionSet.ActionOptions"), NoValidationRules("grouping item")]
        public ActionSetActionGroup ActionOptions { get; set; }
        
        [LocalizedDescription("ActionSet.Status"), NoValidationRules("grouping item")]
        public ActionSetStatusGroup Status { get; set; }

        [SupportsConfigValidation(false)]
        [XmlAttribute()]
        [LocalizedCategory("Design"), LocalizedDescription("Common.Annotation")]
        public string Annotation
        {
            get;
            set;
        }

        /// <summary>
        /// XmlElement() with no name writes each array item as a sibling element named Actions with
        /// no wrapper element. Items of derived Action types carry xsi:type, which works because
        /// Action lists them with XmlInclude. AdfdiArrayConverter controls how the array appears in
        /// the grid, and ActionArrayEditor supplies the editing dialog.
        /// </summary>
        [TypeConverter(typeof(AdfdiArrayConverter))]
        [ValidationComment("some parents will warn on empty [NonNull (\"Actions\")]")]
        [LocalizedDescription("ActionSet.Actions"), XmlElement()]
        [Editor(typeof(ActionArrayEditor), typeof(UITypeEditor))]
        [NoValidationRules("empty is OK")]
        public Action[] Actions
        {
            get;set;
        }
    }

    /// <summary>
    /// This class is not abstract, so a plain Action can be stored. Its XmlInclude list is what
    /// lets the Actions array hold dialogs, confirmations, worksheet methods and the other action
    /// kinds.
    /// </summary>
    [XmlInclude(typeof(Confirmation))]
    [XmlInclude(typeof(Dialog))]
    [XmlInclude(typeof(WorksheetMethod))]
    [XmlInclude(typeof(ADFmAction))]
    [XmlInclude(typeof(ActionSetConfirmGroup))]
    [XmlInclude(typeof(ActionSetDialogGroup))]
    [XmlInclude(typeof(ComponentAction))]
    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - type never exposed in metadata")]
    public class Action
    {
        [SupportsConfigValidation(false), XmlAttribute(), LocalizedCategory("Design"), LocalizedDescription("Common.Annotation")]
        public string Annotation { get; set; }
    }

    [SupportsConfigValidation]
    public class DataEntryBatchOptionsGroup
    {
        /// <summary>
        /// These values must equal the DefaultValue attributes below. For example, BatchSize 100 is
        /// left out of the XML on save and comes back as 100 only because the constructor sets it.
        /// If the constructor said 50 while DefaultValue stayed 100, a saved 100 would reload as
        /// 50.
        /// </summary>
        public DataEntryBatchOptionsGroup()
        {
            BatchSize = 100;
            LimitBatchSize = true;
        }


        /// <summary>
        /// Both action IDs may stay null or carry an empty ID; validation accepts either.
        /// </summary>
        [LocalizedDescription("DataEntryBatchOptionsGroup.CommitBatchActionID")]
        [NoValidationRules("empty is OK; CommitBatchActionID.ID is optional")]
        public ActionBindingID CommitBatchActionID
        {
            get;
            set;
        }

        [NoValidationRules("empty is OK; StartBatchActionID.ID is optional")]
        [LocalizedDescription("DataEntryBatchOptionsGroup.StartBatchActionID")]
        public ActionBindingID StartBatchActionID
        {
            get;
            set;
        }

        /// <summary>
        /// Serialized as an XML attribute and omitted whenever it equals 100.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(100)]
        [LocalizedDescription("DataEntryBatchOptionsGroup.BatchSize")]
        public int BatchSize
        {
            get;
            set;
        }

        [LocalizedDescription("DataEntryBatchOptionsGroup.LimitBatchSize"), XmlAttribute()]
        [DefaultValue(true)]
        [NoValidationRules("boolean")]
        public bool LimitBatchSize
        {
            get;set;    
        }
    }
    
    /// <summary>
    /// Base for typed binding references. The subclasses add no members; the distinct types let
    /// each property declare which kind of binding it accepts and let ValidBinding apply to each
    /// kind.
    /// </summary>
    [XmlInclude(typeof(ListBindingID))]
    [XmlInclude(typeof(ActionBindingID))]
    [XmlInclude(typeof(TableBindingID))]
    [XmlInclude(typeof(TreeBindingID))]
    [XmlInclude(typeof(AttributeBindingID))]
    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - type never exposed in metadata")]
    public class BindingID
    {
        /// <summary>
        /// Holds the same text as the ID property name; NonNull("ID") on ListOfValues.ListID uses
        /// this same string.
        /// </summary>
        public const string IDPropertyName = "ID";

        [LocalizedDescription("BindingID.ID"), XmlAttribute()]
        public string ID {get;set;}

        /// <summary>
        /// Lets the property grid and string formatting show the bare ID. Returns null when ID is
        /// unset.
        /// </summary>
        public override string ToString()
        {
            return ID;
        }

    }
    
    
    /// <summary>
    /// Used by every row and batch action slot in the data entry groups below.
    /// </summary>
    [ValidBinding]
    [SupportsConfigValidation()]
    public class ActionBindingID : BindingID
    {
    }

    [ValidBinding, SupportsConfigValidation()]
    public class TreeBindingID : BindingID
    {
    }

    [ValidBinding, SupportsConfigValidation()]
    public class ListBindingID : BindingID
    {
    }

    [ValidBinding, SupportsConfigValidation()]
    public class AttributeBindingID : BindingID
    {
    }
    

    [SupportsConfigValidation()]
    public class DataEntryRowActionsGroup
    {
        /// <summary>
        /// Only updating is enabled by default; inserting rows, inserting after upload and deleting
        /// start off. These values match each property's DefaultValue, so a default group writes
        /// none of these attributes.
        /// </summary>
        public DataEntryRowActionsGroup()
        {
            UpdateRowEnabled = true;
            InsertRowEnabled = false;
            InsertRowsAfterUploadEnabled = false;
            DeleteRowEnabled = false;
        }

        /// <summary>
        /// Each of these action slots is optional; a null object or an empty ID passes validation.
        /// </summary>
        [LocalizedDescription("DataEntryRowActionsGroup.UpdateRowActionID")]
        [NoValidationRules("empty is OK; UpdateRowActionID.ID is optional")]
        public ActionBindingID UpdateRowActionID
        {
            get;
            set;
        }

        [LocalizedDescription("DataEntryRowActionsGroup.InsertBeforeRowActionID")]
        [NoValidationRules("empty is OK; InsertBeforeRowActionID.ID is optional")]
        public ActionBindingID InsertBeforeRowActionID
        {
            get;
            set;
        }

        [LocalizedDescription("DataEntryRowActionsGroup.InsertAfterRowActionID")]
        [NoValidationRules("empty is OK; InsertAfterRowActionID.ID is optional")]
        public ActionBindingID InsertAfterRowActionID
        {
            get;
            set;
        }

        [LocalizedDescription("DataEntryRowActionsGroup.DeleteRowActionID")]
        [NoValidationRules("empty is OK; DeleteRowActionID.ID is optional")]
        public ActionBindingID DeleteRowActionID
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike its siblings, this property has a Behavior category, so the grid lists it under
        /// that heading.
        /// </summary>
        [NoValidationRules("empty is OK; FailureActionID.ID is optional"), LocalizedCategory("Behavior"), LocalizedDescription("DataEntryRowActionsGroup.FailureActionID")]
        public ActionBindingID FailureActionID
        {
            get;set;
        }

        [XmlAttribute()]
        [LocalizedDescription("DataEntryRowActionsGroup.UpdateRowEnabled")]
        [NoValidationRules("boolean")]
        [System.ComponentModel.DefaultValue(true)]
        public bool UpdateRowEnabled
        {
            get;
            set;
        }


        [LocalizedDescription("DataEntryRowActionsGroup.InsertRowEnabled"), XmlAttribute()]
        [System.ComponentModel.DefaultValue(false)]
        [NoValidationRules("boolean")]
        public bool InsertRowEnabled
        {
            get;set;
        }
        
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(false)]
        [LocalizedDescription("DataEntryRowActionsGroup.InsertRowsAfterUploadEnabled")]
        [NoValidationRules("boolean")]
        public bool InsertRowsAfterUploadEnabled
        {
            get;set;
        }

        [LocalizedDescription("DataEntryRowActionsGroup.DeleteRowEnabled"), XmlAttribute()]
        [System.ComponentModel.DefaultValue(false)]
        [NoValidationRules("boolean")]
        public bool DeleteRowEnabled
        {
            get;set;
        }

    }

    /// <summary>
    /// Drop-down list editor for a cell or column.
    /// </summary>
    [SupportsConfigValidation()]
    public class ListOfValues : Subcomponent
    {
        /// <summary>
        /// Validation requires both the binding object and its ID, the member named by
        /// BindingID.IDPropertyName.
        /// </summary>
        [LocalizedDescription("ListOfValues.ListID")]
        [NonNull("ID")]
        public ListBindingID ListID
        {
            get;
            set;
        }

        /// <summary>
        /// Optional second list binding. Null or an empty ID passes validation.
        /// </summary>
        [LocalizedDescription("ListOfValues.DependsOnListID")]
        [NoValidationRules("empty is OK; DependsOnListID.ID is optional")]
        public ListBindingID DependsOnListID
        {
            get;
            set;
        }
        
        [LocalizedCategory("Behavior"), LocalizedDescription("ReadOnly")]
        [NonNull("Value")]
        public BooleanExpression ReadOnly { get; set; }
    }
    
    [SupportsConfigValidation()]
    public class TreeNodeList : Subcomponent
    {
        /// <summary>
        /// Must hold a non-empty expression. The dependent list below may be left empty.
        /// </summary>
        [NonNull("Value")]
        [LocalizedDescription("TreeNodeList.List")]
        public TreeNodeAttributeExpression List
        {
            get;
            set;
        }

        [NoValidationRules("empty is OK; DependsOnList.Value is optional")]
        [LocalizedDescription("TreeNodeList.DependsOnList")]
        public TreeNodeAttributeOrListExpression DependsOnList
        {
            get;
            set;
        }
        
        [LocalizedCategory("Behavior"), LocalizedDescription("ReadOnly")]
        [NonNull("Value")]
        public BooleanExpression ReadOnly { get; set; }
    }
    
    /// <summary>
    /// Every expression kind must be listed here so a property declared as ExpressionBase can carry
    /// any of them through XML.
    /// </summary>
    [XmlInclude(typeof(AttributeExpression))]
    [XmlInclude(typeof(ListExpression))]
    [XmlInclude(typeof(TreeExpression))]
    [XmlInclude(typeof(BindingExpression))]
    [XmlInclude(typeof(BooleanExpression))]
    [XmlInclude(typeof(IntegerExpression))]
    [XmlInclude(typeof(LabelExpression))]
    [XmlInclude(typeof(ParameterExpression))]
    [XmlInclude(typeof(StringExpression))]
    [XmlInclude(typeof(StyleExpression))]
    [XmlInclude(typeof(TreeNodeAttributeExpression))]
    [XmlInclude(typeof(TreeNodeAttributeOrListExpression))]
    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - type never exposed in metadata")]
    public class ExpressionBase
    {
        /// <summary>
        /// Matches the name of the Value property below; the NonNull("Value") attributes elsewhere
        /// rely on that name.
        /// </summary>
        public const string ValuePropertyName = "Value";

        /// <summary>
        /// The raw expression text. Each concrete subclass's LegalExpression attribute checks its
        /// syntax.
        /// </summary>
        [NoValidationRules("see LegalExpression")]
        public string Value {get;set;}

        /// <summary>
        /// Lets the grid display the expression text directly. Returns null when no text is set.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }

    [LegalExpression]
    [SupportsConfigValidation]
    public class BooleanExpression : ExpressionBase
    {
        /// <summary>
        /// Literal values for Value when the expression is a constant rather than a formula. They
        /// have the same spelling as bool.ToString() output.
        /// </summary>
        public const string TrueValue = "True";
        public const string FalseValue = "False";
    }

    /// <summary>
    /// Repeats the relevant XmlInclude entries so properties declared as StringExpression, such as
    /// InputText.Value, can hold label, style, binding or parameter expressions.
    /// </summary>
    [LegalExpression]
    [XmlInclude(typeof(BindingExpression))]
    [XmlInclude(typeof(LabelExpression))]
    [XmlInclude(typeof(ParameterExpression))]
    [XmlInclude(typeof(StyleExpression))]
    [SupportsConfigValidation]
    public class StringExpression : ExpressionBase
    {
    }

    [LegalExpression]
    [SupportsConfigValidation]
    public class LabelExpression : StringExpression
    {
    }

    [LegalExpression]
    [SupportsConfigValidation]
    public class StyleExpression : StringExpression
    {
    }

    /// <summary>
    /// Has validation off itself; its concrete tree node subclasses turn it back on.
    /// </summary>
    [XmlInclude(typeof(AttributeExpression))]
    [XmlInclude(typeof(ListExpression))]
    [XmlInclude(typeof(TreeExpression))]
    [XmlInclude(typeof(TreeNodeAttributeExpression))]
    [XmlInclude(typeof(TreeNodeAttributeOrListExpression))]
    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - type never exposed in metadata")]
    public class BindingExpression : StringExpression
    {
    }

    [LegalExpression]
    [SupportsConfigValidation]
    public class TreeNodeAttributeExpression : BindingExpression
    {
    }

    [LegalExpression]
    [SupportsConfigValidation]
    public class TreeNodeAttributeOrListExpression : BindingExpression
    {
    }

    /// <summary>
    /// Derives straight from ExpressionBase, so a StringExpression property cannot hold it.
    /// </summary>
    [LegalExpression]
    [SupportsConfigValidation]
    public class IntegerExpression : ExpressionBase
    {
    }
    
    [SupportsConfigValidation()]
    public class OutputText : Subcomponent
    {
        [NoValidationRules("empty actions list is OK"), LocalizedCategory("Behavior"), LocalizedDescription("DoubleClickActionSet")]
        public ActionSet DoubleClickActionSet { get; set; }
        
        /// <summary>
        /// Uses its own attribute instead of NonNull, so an empty value is handled differently from
        /// InputText.Value.
        /// </summary>
        [LocalizedCategory("Data"), LocalizedDescription("OutputText.Value"), WarnOnEmptyOutputTextValue()]
        public StringExpression Value { get; set; }
    }

    /// <summary>
    /// Base for every table column type. Header and cell styles are optional, and HeaderLabel goes
    /// through label-expression rules.
    /// </summary>
    [XmlInclude(typeof(TableColumn))]
    [XmlInclude(typeof(DynamicColumnBase))]
    [XmlInclude(typeof(EditableColumn))]
    [XmlInclude(typeof(ReadOnlyColumn))]
    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - abstract class")]
    public abstract class Column 
    {
        [NoValidationRules("empty is OK; see StyleExpression"), LocalizedCategory("Appearance"), LocalizedDescription("Column.HeaderStyleName")]
        public StyleExpression HeaderStyleName { get; set; }

        [NoValidationRules("see LabelExpression"), LocalizedCategory("Data"), LocalizedDescription("Column.HeaderLabel")]
        public LabelExpression HeaderLabel { get; set; }

        [NoValidationRules("empty is OK; see StyleExpression"), LocalizedCategory("Appearance"), LocalizedDescription("Column.CellStyleName")]
        public StyleExpression CellStyleName { get; set; }

        [SupportsConfigValidation(false), XmlAttribute(), LocalizedCategory("Design"), LocalizedDescription("Common.Annotation")]
        public string Annotation
        {
            get;
            set;
        }
        
        /// <summary>
        /// NonNull requires a value here.
        /// </summary>
        [LocalizedCategory("Design"), LocalizedDescription("Column.ID"), XmlAttribute()]
        [NonNull]
        [ValidationComment("TableMetadataSheetRow enforces NoDuplicates on ID")]
        public string ID { get; set; }

        /// <summary>
        /// Shows the column's ID in the grid and array editors. Returns null when ID is unset.
        /// </summary>
        public override string ToString()
        {
            return ID;
        }
        
    }
    
    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - abstract class")]
    public abstract class DynamicColumnBase : Column
    {
        /// <summary>
        /// Sets DynamicColumn to the value named in its DefaultValue(false) so XML round trips keep
        /// it.
        /// </summary>
        public DynamicColumnBase()
        {
            DynamicColumn = false;
        }

        [LocalizedDescription("DynamicColumnBase.DynamicColumn"), LocalizedCategory("Data"), XmlAttribute()]
        [NoValidationRules("boolean")]
        [System.ComponentModel.DefaultValue(false)]
        public bool DynamicColumn
        {
            get;
            set;
        }

        /// <summary>
        /// Validation requires a Visible expression with non-empty text.
        /// </summary>
        [NonNull("Value"), LocalizedCategory("Layout"), LocalizedDescription("DynamicColumnBase.Visible")]
        public BooleanExpression Visible { get; set; }
    }
    
    [SupportsConfigValidation(false)]
    [ValidationComment("validation not supported - abstract class")]
    public abstract class EditableColumn : DynamicColumnBase
    {
        /// <summary>
        /// InsertUsesUpdate starts true to match its DefaultValue. A saved column that omits the
        /// attribute therefore reloads as true.
        /// </summary>
        public EditableColumn()
        {
            InsertUsesUpdate = true;
        }


        [NoValidationRules("See subcomponent"), LocalizedCategory("Data"), LocalizedDescription("EditableColumnBase.UpdateComponent")]
        public Subcomponent UpdateComponent { get; set; }

        /// <summary>
        /// Declared NonNull, but ShouldValidateInsertComponent decides whether that check runs for
        /// a given column.
        /// </summary>
        [NonNull, LocalizedDescription("EditableColumnBase.InsertComponent")]
        [LocalizedCategory("Data")]
        [ShouldValidateInsertComponent()]
        public Subcomponent InsertComponent
        {
            get;
            set;
        }

        [XmlAttribute()]
        [DefaultValue(true)]
        [LocalizedCategory("Data")]
        [LocalizedDescription("EditableColumnBase.InsertUsesUpdate")]
        [NoValidationRules("boolean")]
        public bool InsertUsesUpdate
        {
            get;
            set;
        }
    }
    
    [SupportsConfigValidation()]
    public class TableColumn : EditableColumn
    {
    }
    
    [SupportsConfigValidation()]
    public class ReadOnlyColumn : Column
    {
        [NoValidationRules("See subcomponent"), LocalizedCategory("Data"), LocalizedDescription("ReadOnlyColumn.OutputText")]
        public OutputText OutputText { get; set; }
    }
        
    /// <summary>
    /// Row and Column are kept as strings and written as XML attributes. This type carries no
    /// validation attributes.
    /// </summary>
    public class CellReference
    {
        [LocalizedDescription("CellReference.Row"), XmlAttribute()]
        public string Row
        {
            get;set;
        }

        [LocalizedDescription("CellReference.Column"), XmlAttribute()]
        public string Column
        {
            get;set;
        }

        /// <summary>
        /// Builds an absolute A1-style reference with the column before the row. For example,
        /// Column "B" and Row "7" give "$B$7"; with both null the result is "$$".
        /// </summary>
        public override string ToString()
        {
            return string.Format("${0}${1}", Column, Row);
        }

    }
    
    
    /// <summary>
    /// The alert group is checked only when Enabled is true, so a disabled group with empty
    /// messages raises nothing.
    /// </summary>
    [SupportsConfigValidationIfEnabled()]
    public class ActionSetAlertGroup
    {
        /// <summary>
        /// Alerts start disabled, which matches DefaultValue(false); a group that was never enabled
        /// writes no Enabled attribute.
        /// </summary>
        public ActionSetAlertGroup()
        {
            Enabled = false;
        }

        /// <summary>
        /// All four texts are label expressions with no rules of their own. Their content is
        /// checked by LabelExpression's LegalExpression attribute.
        /// </summary>
        [LocalizedDescription("ActionSetWindow.Title")]
        [NoValidationRules("see LabelExpression")]
        public LabelExpression Title
        {
            get;
            set;
        }

        [NoValidationRules("see LabelExpression"), LocalizedDescription("ActionSetAlertGroup.SuccessMessage")]
        public LabelExpression SuccessMessage
        {
            get;
            set;
        }

        [LocalizedDescription("ActionSetAlertGroup.FailureMessage"), NoValidationRules("see LabelExpression")]
        public LabelExpression FailureMessage
        {
            get;
            set;
        }

        [NoValidationRules("see LabelExpression"), LocalizedDescription("ActionSetWindow.OKButtonLabel")]
        public LabelExpression OKButtonLabel
        {
            get;
            set;
        }

        [LocalizedDescription("ActionSetAlertGroup.Enabled"), XmlAttribute()]
        [DefaultValue(false)]
        [NoValidationRules("boolean")]
        public bool Enabled
        {
            get;set;
        }
    }
}
