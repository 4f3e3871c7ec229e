/*
 * Serializable configuration classes for a workbook and for the actions, dialogs and window sizes
 * it refers to. They hold data only. The attributes on each member tell the designer's property
 * grid how to group, describe and edit it, tell config validation which rules apply, and tell
 * XmlSerializer whether to write an element or an attribute. Workbook is the root object and
 * reaches login settings, the project, the ribbon tab and its parameters through properties. The
 * action types all carry LegalAction, and Dialog and LoginOptions share WindowSize for their
 * dimensions. Constructor defaults must stay equal to their DefaultValue attributes so that values
 * the serializer omits read back unchanged.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.design;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// <summary>
    /// The runtime configuration element defining the object-wide properties of the desired workbook.
    /// </summary>
    [SupportsConfigValidation][NoValidationRules("no object-specific rules")]
    public class Workbook : ComponentBase
    {
        /// The XML element name for this type.
        public const string WorkbookElementName = "Workbook";

        /// The XML property name for this type.
        public const string PropertyName_RemoteServletPath = "RemoteServletPath";

        /// The XML element name for this property.
        public const string WebAppRootPropertyName = "WebAppRoot";

        /// The XML property name for this type.
        public const string ProjectPropertyName = "Project";

        /// The XML element name for this property.
        public const string ApplicationHomeFolderPropertyName = "ApplicationHomeFolder";

        /// The XML element name for this property.
        public const string WebPagesFolderPropertyName = "WebPagesFolder";

        /// <summary>
        /// Backing store for Project, created on first read by the getter with an empty Value.
        /// Project therefore never returns null, even after a null is assigned: the null is kept
        /// only until the next read replaces it with a fresh empty PickableProperty. Because the
        /// getter always yields an object, XmlSerializer always writes a Project element, and
        /// anything reading Project, including ProjectExists validation, always receives a
        /// PickableProperty.
        /// </summary>
        private PickableProperty projectField;

        /// the resource bundles available to the workbook
        [LocalizedCategory("Data")][LocalizedDescription("Workbook.Resources")][NoDuplicates("Alias")]
        [TypeConverter(typeof(AdfdiArrayConverter))][Editor(typeof(AdfdiArrayEditor), typeof(System.Drawing.Design.UITypeEditor))][XmlElement]
        public ResourceBundle[] Resources { get; set; }

        /// name-value pairs for the branding of the workbook
        [LocalizedCategory("Data")][LocalizedDescription("Workbook.BrandingItems")][NoValidationRules("empty is OK")]
        [TypeConverter(typeof(AdfdiArrayConverter))][Editor(typeof(AdfdiArrayEditor), typeof(System.Drawing.Design.UITypeEditor))][XmlElement]
        public NameValuePair[] BrandingItems { get; set; }

        /// the path of the remote servlet
        [LocalizedCategory("Data")][LocalizedDescription("Workbook.RemoteServletPath")][NonNull][ExpectedValue("/adfdiRemoteServlet", ValidationSeverity.Error)]
        public string RemoteServletPath { get; set; }

        /// the root of the web application for the workbook
        [LocalizedCategory("Data")][LocalizedDescription("Workbook.WebAppRoot")][NonNull]
        public string WebAppRoot { get; set; }

        /// identifies the workbook
        [LocalizedCategory("Design")][LocalizedDescription("Workbook.WorkbookID")][ReadOnly(true)][NonNull]
        public string WorkbookID { get; set; }

        /// login settings of the workbook
        [LocalizedCategory("Security")][LocalizedDescription("Workbook.Login")][NoValidationRules("grouping item")]
        public LoginOptions Login { get; set; }

        /// the project of the workbook; never null
        [LocalizedCategory("Design")][LocalizedDescription("Workbook.Project")][ProjectExists]
        public PickableProperty Project { get { if (this.projectField == null) { this.projectField = new PickableProperty(); this.projectField.Value = string.Empty; }  return this.projectField; } set { this.projectField = value; } }

        /// the application home folder
        [LocalizedCategory("Design")][LocalizedDescription("Workbook.ApplicationHomeFolder")]
        [TypeConverter(typeof(AbsoluteFolderConverter)), Editor(typeof(FolderEditor), typeof(UITypeEditor))]
        public string ApplicationHomeFolder { get; set; }

        /// the web pages folder
        [LocalizedCategory("Design")][LocalizedDescription("Workbook.WebPagesFolder")]
        [TypeConverter(typeof(RelativeFolderConverter)), Editor(typeof(FolderEditor), typeof(UITypeEditor))]
        public string WebPagesFolder { get; set; }

        /// a sequence of menu items
        [LocalizedCategory("Behavior")][DisplayName("Runtime Ribbon Tab")][LocalizedDescription("Workbook.ToolbarMenu")][NoValidationRules("grouping item")]
        public ToolbarMenu ToolbarMenu { get; set; }

        /// the version of the workbook; unused
        [LocalizedCategory("Data")][ValidationComment("unused property")][ReadOnly(true)][Browsable(false)][SupportsConfigValidation(false)]
        public string Version { get; set; }

        /// collection of parameters of this workbook
        [LocalizedCategory("Data")][LocalizedDescription("Workbook.Parameters")][TypeConverter(typeof(AdfdiArrayConverter))][Editor(typeof(AdfdiArrayEditor), typeof(System.Drawing.Design.UITypeEditor))][XmlElement][NoValidationRules("empty is OK")]
        public WorkbookParameter[] Parameters { get; set; }
    }

    /// Declarative definition of login behavior.
    [SupportsConfigValidation]
    public class LoginOptions
    {
        /// a protected web page used for login
        [Browsable(false)][SupportsConfigValidation(false)][LocalizedCategory("Security")][LocalizedDescription("LoginOptions.ProtectedWebPage")]
        public string ProtectedWebPage { get; set; }

        /// shape and size of login dialog
        [LocalizedCategory("Security")][LocalizedDescription("WindowSize")]
        public WindowSize WindowSize { get; set; }
    }

    /// Defines an action on a component.
    [SupportsConfigValidation][LegalAction]
    public class ComponentAction : oracle.adf.client.windows.excel.common.compdef.Action
    {
        /// The XML property name for this property.
        public const string ComponentIDPropertyName = "ComponentID";

        /// The XML property name for this property.
        public const string MethodPropertyName = "Method";

        /// The ID of an existing component in the worksheet
        [LocalizedCategory("Action")][LocalizedDescription("ComponentAction.ComponentID")][NonNull("ComponentID", ValidationSeverity.Error)][XmlAttribute]
        public string ComponentID { get; set; }

        /// Specifies the action of the component to be executed
        [LocalizedCategory("Action")][LocalizedDescription("ComponentAction.Method")]
        [DisplayName("Action")]
        [NonNull("Method", ValidationSeverity.Error)][XmlAttribute]
        public string Method { get; set; }

        /// the detail status message shown for the action
        [LocalizedCategory("Data")][NoValidationRules("see LabelExpression")][LocalizedDescription("ActionSetStatusGroup.DetailStatusMessage")]
        public LabelExpression DetailStatusMessage { get; set; }

        /// Provide a basic string representation of this instance.
        public override string ToString()
        {
            // Uses the property-name constants as labels, so ComponentID "Grid1" and Method
            // "Upload" give "ComponentID: Grid1, Method: Upload". string.Format writes a null
            // argument as an empty string, so an unset action gives "ComponentID: , Method: "
            // rather than throwing.
            return string.Format(@"{0}: {1}, {2}: {3}", ComponentIDPropertyName, ComponentID, MethodPropertyName,Method);
        }
    }

    /// Defines an action to be driven by the ADFm infrastructure.
    [LegalAction][SupportsConfigValidation]
    public class ADFmAction : oracle.adf.client.windows.excel.common.compdef.Action
    {
        /// identifies an action available in an ADFm; for example, from a Method or Iterator binding
        [LocalizedCategory("Action")][LocalizedDescription("ADFmAction.ActionID")][NonNull("ID", ValidationSeverity.Error)]
        public ActionBindingID ActionID { get; set; }

        /// the detail status message shown for the action
        [LocalizedCategory("Data")][NoValidationRules("see LabelExpression")][LocalizedDescription("ActionSetStatusGroup.DetailStatusMessage")]
        public LabelExpression DetailStatusMessage { get; set; }
    }

    /// Defines a worksheet method to be executed by the runtime.
    [LegalAction][SupportsConfigValidation]
    public class WorksheetMethod : oracle.adf.client.windows.excel.common.compdef.Action
    {
        /// Specifies the worksheet method
        [LocalizedCategory("Action")][LocalizedDescription("WorksheetMethod.Method")][XmlAttribute][NoValidationRules("enumeration")]
        public WorksheetMethodType Method { get; set; }

        /// the detail status message shown for the action
        [LocalizedCategory("Data")][NoValidationRules("see LabelExpression")][LocalizedDescription("ActionSetStatusGroup.DetailStatusMessage")]
        public LabelExpression DetailStatusMessage { get; set; }
    }

    /// a confirmation action
    [LegalAction][SupportsConfigValidation]
    public class Confirmation : ActionSetConfirmGroup
    {
    }

    /// a dialog action
    [LegalAction][SupportsConfigValidation]
    public class Dialog : ActionSetDialogGroup
    {
        /// Default constructor.
        public Dialog()
        {
            // Must match the DefaultValue(DialogTarget.Popup) on Target. XmlSerializer skips
            // writing an attribute whose value equals its DefaultValue, and on reading, a missing
            // attribute keeps whatever the constructor set. A saved Popup dialog therefore comes
            // back as Popup only because of this line; without it the property would read back as
            // default(DialogTarget).
            Target = DialogTarget.Popup; //default value
            // Same pairing with DefaultValue(true): a true ShareFrame is not written to XML, so
            // without this assignment every dialog read back from a file would have ShareFrame
            // false.
            ShareFrame = true;
        }

        /// See enumeration.
        [LocalizedCategory("Behavior")][LocalizedDescription("Dialog.Target")][NoValidationRules("enumeration")][XmlAttribute][DefaultValue(DialogTarget.Popup)]
        public DialogTarget Target { get; set; }

        /// <summary>
        /// No constructor sets this, so a new or deserialized Dialog has a null WindowSize until
        /// one is assigned or read from XML; a WindowSize created on its own starts at 625 by 600.
        /// </summary>
        [LocalizedCategory("Layout")][LocalizedDescription("WindowSize")]
        /// shape and size of window
        public WindowSize WindowSize { get; set; }

        /// whether the dialog shares a frame
        [XmlAttribute][LocalizedCategory("Behavior")][DefaultValue(true)][NoValidationRules("boolean")][LocalizedDescription("Dialog.ShareFrame")]
        public bool ShareFrame { get; set; }
    }

    /// Encapsulation of requested size of a window that will be created
    [SupportsConfigValidation]
    public class WindowSize
    {
        /// The XML property name for this property.
        public const string HeightPropertyName = "Height";

        /// The XML property name for this property.
        public const string WidthPropertyName = "Width";

        /// Default constructor.
        public WindowSize()
        {
            // Kept equal to DefaultValue(625) and DefaultValue(600) below, because XmlSerializer
            // omits Height and Width when they hold those values. For example, a 625 by 600 window
            // is saved with neither attribute and reads back as 625 by 600 only through these
            // assignments, while a 625 by 800 window saves just Width="800".
            Height = 625;
            // The setters do no range check; the MinimumValue(0) attributes leave negative values
            // to config validation, and zero is allowed for both dimensions.
            Width = 600;
        }
        
        /// the height of the window in pixels
        [XmlAttribute][TypeConverter(typeof(PositiveInt32Converter))][LocalizedCategory("Layout")][DefaultValue(625)][MinimumValue(0)][LocalizedDescription("WindowSize.Height")]
        [ValidationComment("0 is OK; editor does not allow negative numbers, but validate anyway")]
        public int Height { get; set; }

        /// the width of the window in pixels
        [XmlAttribute][TypeConverter(typeof(PositiveInt32Converter))][LocalizedCategory("Layout")][DefaultValue(600)][MinimumValue(0)][LocalizedDescription("WindowSize.Width")]
        [ValidationComment("0 is OK; editor does not allow negative numbers, but validate anyway")]
        public int Width { get; set; }
    }

}
