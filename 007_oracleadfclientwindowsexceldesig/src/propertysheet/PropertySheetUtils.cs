/*
 * Registers converters and UI editors against component types through TypeDescriptor, at most
 * once, so the property grid picks them up for any property of those types without touching the
 * types' own declarations. InitializePropertySheetHandlers walks the table built by
 * GetTypeProperties, and a static flag stops it from running again. The other helpers serve the
 * editors. They read the property type and names out of a descriptor context, with fallbacks for
 * null. They also expose the designer's current page definition, its workbook settings and the
 * workbook parameter names that the expression builder offers.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;


using System.Drawing.Design;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.propertysheet.converter;
using oracle.adf.client.windows.excel.designtime.res;
using Action = oracle.adf.client.windows.excel.common.compdef.Action;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// Utilities methods for the PropertyGrid/PropertySheet.
    /// </summary>
    internal static class PropertySheetUtils
    {
        #region Declarations
        /// <summary>
        /// One row of the registration table: the target type plus the converter and editor to
        /// attach to it. A null converter or editor means no attribute of that kind is added for
        /// the row, so the type keeps whatever it already resolves to.
        /// </summary>
        private class TypeProperty
        {
            #region Member variables

            /// <summary>
            /// Type that receives the attributes. Registration is by type and not by property, so
            /// every property declared with this type sees the converter and editor, wherever that
            /// property appears.
            /// </summary>
            internal Type BaseType;
            /// <summary>
            /// Converter class, later wrapped in a TypeConverterAttribute; null skips that
            /// attribute for the row.
            /// </summary>
            internal Type ConverterType;
            /// <summary>
            /// Editor class, later registered with UITypeEditor as its editor base type; null skips
            /// that attribute for the row.
            /// </summary>
            internal Type EditorType;

            #endregion
            /// <summary>
            /// Stores the three types as given, with no checks; a row is only interpreted when
            /// InitializePropertySheetHandlers reads it.
            /// </summary>
            internal TypeProperty(Type baseType, Type converterType, Type editorType)
            {
                this.BaseType = baseType;
                this.ConverterType = converterType;
                this.EditorType = editorType;
            }
        }
        #endregion

        #region Member variables

        /// <summary>
        /// Guard for InitializePropertySheetHandlers. It becomes true only after every row has been
        /// registered, and nothing here resets it, so later calls do nothing.
        /// </summary>
        private static bool s_arePropertySheetHandlersInitialized = false;

        #endregion

        #region Private methods

        /// <summary>
        /// A method for building all the TypeProperty objects with information
        /// about specialized converters and editors.
        /// </summary>
        private static TypeProperty[] GetTypeProperties()
        {

            // Each row is registered on its own, in this order, so supporting a new type means
            // appending a row. The string row attaches SpecializedStringEditor to System.String
            // itself, so every string property shown in any grid in the application domain gets
            // that editor. The InputText, OutputText and ListOfValues rows register the base
            // UITypeEditor. Its GetEditStyle returns None, so the grid shows no editor button for
            // those types even if they would otherwise resolve to an editor.
            TypeProperty[] properties = 
                new TypeProperty[] {
                    new TypeProperty(typeof(WorksheetEvent), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(CellInputText), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(CellOutputText), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(CellLabel), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(CellListOfValues), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(Button), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(ReadOnlyTreeTable), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(DataEntryRowActionsGroup), 
                                     typeof(ExpandableBlankConverter), 
                                     null),
                    new TypeProperty(typeof(DataEntryBatchOptionsGroup), 
                                     typeof(ExpandableBlankConverter), 
                                     null),
                    new TypeProperty(typeof(Subcomponent), 
                                     typeof(ExpandableSubcomponentConverter), 
                                     typeof(SubcomponentEditor)),
                    new TypeProperty(typeof(InputText), 
                                     typeof(ExpandableSubcomponentConverter), 
                                     typeof(UITypeEditor)),
                    new TypeProperty(typeof(OutputText), 
                                     typeof(ExpandableSubcomponentConverter), 
                                     typeof(UITypeEditor)),
                    new TypeProperty(typeof(ListOfValues), 
                                     typeof(ExpandableSubcomponentConverter), 
                                     typeof(UITypeEditor)),
                    new TypeProperty(typeof(TreeNodeList), 
                                     typeof(ExpandableSubcomponentConverter), 
                                     null),
                    new TypeProperty(typeof(ModelDrivenColumnComponent), 
                                     typeof(ExpandableSubcomponentConverter), 
                                     null),
                    new TypeProperty(typeof(Column), 
                                     typeof(ExpandableSubcomponentConverter), 
                                     null),
                    new TypeProperty(typeof(Action), 
                                     typeof(ActionConverter), 
                                     null),
                    new TypeProperty(typeof(ActionSet), 
                                     typeof(ActionSetConverter), 
                                     null),
                    new TypeProperty(typeof(ActionSetActionGroup), 
                                     typeof(ExpandableBlankConverter),
                                     null),
                    new TypeProperty(typeof(ActionSetAlertGroup), 
                                     typeof(ExpandableBlankConverter),
                                     null),
                    new TypeProperty(typeof(ActionSetConfirmGroup), 
                                     typeof(ExpandableBlankConverter),
                                     null),
                    new TypeProperty(typeof(ActionSetDialogGroup), 
                                     typeof(ExpandableBlankConverter), 
                                     null),
                    new TypeProperty(typeof(ActionSetStatusGroup), 
                                     typeof(ExpandableBlankConverter), 
                                     null),
                    new TypeProperty(typeof(DialogPage), 
                                     typeof(DialogPageConverter), 
                                     typeof(DialogPageEditor)),
                    new TypeProperty(typeof(BooleanExpression), 
                                     typeof(BooleanExpressionConverter), 
                                     typeof(BooleanExpressionEditor)),
                    new TypeProperty(typeof(IntegerExpression), 
                                     typeof(IntegerExpressionConverter), 
                                     typeof(IntegerExpressionEditor)),
                    new TypeProperty(typeof(StringExpression), 
                                     typeof(StringExpressionConverter), 
                                     typeof(StringExpressionEditor)),
                    new TypeProperty(typeof(LabelExpression), 
                                     typeof(LabelExpressionConverter), 
                                     typeof(LabelExpressionEditor)),
                    new TypeProperty(typeof(ParameterExpression), 
                                     typeof(ParameterExpressionConverter), 
                                     typeof(ParameterExpressionEditor)),
                    new TypeProperty(typeof(StyleExpression), 
                                     typeof(StyleExpressionConverter), 
                                     typeof(StyleExpressionEditor)),
                    new TypeProperty(typeof(TreeNodeAttributeExpression), 
                                     typeof(TreeNodeAttributeExpressionConverter), 
                                     typeof(BindingExpressionEditor)),
                    new TypeProperty(typeof(TreeNodeAttributeOrListExpression), 
                                     typeof(TreeNodeAttributeOrListExpressionConverter), 
                                     typeof(BindingExpressionEditor)),
                    new TypeProperty(typeof(WorksheetMenuItem), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(WorksheetParameter), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(WorkbookParameter), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(WorkbookMenuItem), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(ToolbarMenu), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(ServerContextGroup), 
                                     typeof(ExpandableBlankConverter), 
                                     null),
                    new TypeProperty(typeof(ActionBindingID), 
                                     typeof(ActionBindingIDConverter), 
                                     typeof(ADFmBindingEditor)),
                    new TypeProperty(typeof(AttributeBindingID), 
                                     typeof(AttributeBindingIDConverter), 
                                     typeof(ADFmBindingEditor)),
                    new TypeProperty(typeof(ListBindingID), 
                                     typeof(ListBindingIDConverter), 
                                     typeof(ADFmBindingEditor)),
                    new TypeProperty(typeof(TreeBindingID), 
                                     typeof(TreeBindingIDConverter), 
                                     typeof(ADFmBindingEditor)),
                    new TypeProperty(typeof(PageDefinitionParameter), 
                                     typeof(PageDefinitionParameterConverter), 
                                     typeof(PageDefinitionParameterEditor)),
                    new TypeProperty(typeof(CellReference), 
                                     typeof(PositionConverter), 
                                     null),
                    new TypeProperty(typeof(ResourceBundle), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(PageDefFile), 
                                     typeof(PageDefFileConverter), 
                                     typeof(PageDefFileEditor)),
                    new TypeProperty(typeof(CacheDataContext), 
                                     typeof(ExpandableAnnotatedConverter), 
                                     null),
                    new TypeProperty(typeof(RowLimitGroup), 
                                     typeof(ExpandableBlankConverter), 
                                     null),
                    new TypeProperty(typeof(string), 
                                     null, 
                                     typeof(SpecializedStringEditor)),
                    new TypeProperty(typeof(NameValuePair), 
                                     typeof(ExpandableNameValueConverter), 
                                     null),
                    new TypeProperty(typeof(WorksheetMethod), 
                                     typeof(ActionConverter), 
                                     null),
                    new TypeProperty(typeof(Confirmation), 
                                     typeof(ActionConverter), 
                                     null),
                    new TypeProperty(typeof(Dialog), 
                                     typeof(ActionConverter), 
                                     null),
                    new TypeProperty(typeof(LoginOptions), 
                                     typeof(ExpandableBlankConverter), 
                                     null),
                    new TypeProperty(typeof(WindowSize), 
                                     typeof(WindowSizeConverter), 
                                     null),
                    new TypeProperty(typeof(CachedAttribute),
                                     typeof(CachedAttributeConverter),
                                     null),
                    new TypeProperty(typeof(CachedServerContext),
                                     typeof(CachedServerContextConverter),
                                     null),
                    new TypeProperty(typeof(CachedTreeAttribute),
                                     typeof(CachedTreeAttributeConverter),
                                     null),
                    new TypeProperty(typeof(RowDataGroup),
                                     typeof(ExpandableBlankConverter),
                                     null),
                    new TypeProperty(typeof(ProtectionGroup),
                                     typeof(ExpandableBlankConverter),
                                     null),
                    new TypeProperty(typeof(TreeRowDataGroup),
                                     typeof(ExpandableBlankConverter),
                                     null),
                    new TypeProperty(typeof(PickableProperty), 
                                     typeof(PickablePropertyConverter), 
                                     typeof(PickablePropertyEditor))
                };

            // A new array is built on every call; only InitializePropertySheetHandlers reads it,
            // and that happens once.
            return properties;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// A method for associating component converters and editors with the 
        /// component model without modifying the generated classes.
        /// 
        /// We are associating these special-case converters and editors with
        /// the class type, rather than the property, because in the event
        /// of derived types, the property attribute in the compdef.cs file
        /// won't be there.
        /// 
        /// Note that these GUI converters and editors are applied here on
        /// top of the runtime engine's ones defined via XmlAttributeExtensions.
        /// </summary>
        internal static void InitializePropertySheetHandlers()
        {          
            // Repeat calls stop here. Without this guard, every call would register another layer
            // of the same attributes through TypeDescriptor.AddAttributes.
            if (s_arePropertySheetHandlersInitialized)
            {
                return;
            }

            TypeProperty[] typeProperties = GetTypeProperties();

            // A single list is reused for all rows to hold the zero, one or two attributes of the
            // current row.
            List<Attribute> attributes = new List<Attribute>();
            foreach (TypeProperty typeProperty in typeProperties)
            {
                // Clearing first keeps one row's attributes from leaking into the next. Without
                // it, the Subcomponent row, for example, would also carry the converter of the row
                // before it.
                attributes.Clear();
                if (typeProperty.ConverterType != null)
                {
                    attributes.Add(new TypeConverterAttribute(
                        typeProperty.ConverterType));
                }

                if (typeProperty.EditorType != null)
                {
                    // The second argument names the editor base type. The property grid asks for
                    // editors keyed by UITypeEditor, so this is the key under which it finds
                    // EditorType.
                    attributes.Add(new EditorAttribute(typeProperty.EditorType,
                        typeof(UITypeEditor)));
                }

                // A row with neither a converter nor an editor adds nothing and is skipped; every
                // row in the current table has at least one.
                if (attributes.Count > 0)
                {
                    // TypeDescriptor.AddAttributes layers these attributes over the ones declared
                    // on the type by way of a description provider. The change applies to the
                    // whole application domain and is never removed here.
                    TypeDescriptor.AddAttributes(typeProperty.BaseType,
                                                 attributes.ToArray());
                }
            }            

            // Set only after the loop completes. If a row throws, the flag stays false and the
            // next call starts over from the first row, registering the earlier rows a second
            // time.
            s_arePropertySheetHandlersInitialized = true;
        }

        #endregion
        
        /// <summary>
        /// Provided with a type descriptor context, this method tries to pull
        /// out the [bindable] type of the property.
        /// </summary>
        internal static Type GetPropertyType(ITypeDescriptorContext context)
        {
            // A missing link anywhere in the chain gives null rather than an exception, for
            // example when an editor is invoked with a null context. Callers have to treat null as
            // an unknown type.
            if (context == null ||
                context.PropertyDescriptor == null || 
                context.PropertyDescriptor.PropertyType == null)
            {
                return null;                
            }
            return context.PropertyDescriptor.PropertyType;
        }

        
        /// <summary>
        /// Provided with a type descriptor context, this method tries to pull
        /// out the name for the property.
        /// </summary>
        internal static String GetPropertyDisplayName(ITypeDescriptorContext context)
        {            
            // Returns the empty string, never null, when no display name can be reached, so the
            // result can go straight into formatting.
            if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.DisplayName != null)
            {
                return context.PropertyDescriptor.DisplayName;
            }
            return String.Empty;
        }

        /// <summary>
        /// Provided with a type descriptor context, this method tries to pull
        /// out the programatic [typically camel cased single word] name for 
        /// the property.
        /// </summary>
        internal static String GetPropertyName(ITypeDescriptorContext context)
        {
            // Same fallback as GetPropertyDisplayName, but reads the descriptor's Name rather than
            // its DisplayName.
            if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.Name != null)
            {
                return context.PropertyDescriptor.Name;
            }
            return String.Empty;
        }

        /// <summary>
        /// The page definition for the current, topmost selection in the
        /// designer view.
        /// </summary>
        internal static PageDef CurrentPageDef
        {
            get
            {
                // Read through on every access, with nothing cached here, so the value follows
                // whatever the designer currently has selected.
                return DTWorkbookContext.Designer.CurrentPageDef;
            }
        }

        /// <summary>
        /// Workbook settings for the currently viewed workbook
        /// </summary>
        internal static WorkbookSettings WorkbookSettings
        {
            get
            {
                // Also read through on every access; GetWorkbookParamNames relies on it being
                // non-null.
                return DTWorkbookContext.Designer.WorkbookSettings;
            }
        }

        /// <summary>
        /// Projects the workbook parameters onto their Parameter strings into a new list the caller
        /// may change freely, keeping order and duplicates. There is no null check, so
        /// WorkbookSettings and its WorkbookParameters list must both exist. With two parameters
        /// the result has two names in the same order; with none it is an empty list.
        /// </summary>
        internal static List<string> GetWorkbookParamNames()
        {
            List<WorkbookParameter> workbookParameters = WorkbookSettings.WorkbookParameters;
            // Capacity is preset to the parameter count, so the list never has to grow while it
            // fills.
            List<string> paramNames = new List<string>(workbookParameters.Count);
            foreach (WorkbookParameter wbParam in workbookParameters)
            {
                // A parameter whose Parameter is null adds a null entry; nothing filters it out.
                paramNames.Add(wbParam.Parameter);
            }
            return paramNames;
        }
    }
}
