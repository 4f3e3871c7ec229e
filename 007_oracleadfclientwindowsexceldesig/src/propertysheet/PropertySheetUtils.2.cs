/*
 * Sets up the design-time property grid: InitializePropertyGridEditors attaches UITypeEditor
 * classes to several component types through TypeDescriptor and assigns the picker and editor
 * delegates that those editors call.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.design;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.excel.designtime.uicomponent;


namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
	internal static class PropertySheetUtils
    {

		#region static properties

		/// <summary>
		/// Set only after every editor and delegate has been registered; after that, further calls
		/// return at once.
		/// </summary>
		private static bool s_arePropertySheetHandlersInitialized = false;

		#endregion

		#region static methods
		/// <summary>
		/// Shared static holder for the designer used by the editors; this class never assigns it.
		/// </summary>
		internal static WorkbookDesigner DesignerInstanceForEditors { get; set; }

		internal static void InitializePropertyGridEditors()
        {
			if (s_arePropertySheetHandlersInitialized)
				return;

			SetEditor(typeof(DialogPage), typeof(DialogPageEditor));
			SetEditor(typeof(TreeNodeAttributeExpression), typeof(TreeNodeExpressionEditor));
			SetEditor(typeof(TreeNodeAttributeOrListExpression), typeof(TreeNodeExpressionEditor));
			SetEditor(typeof(PageDefFile), typeof(PageDefFileEditor));
			ComponentActionEditor.PickActionDelegate = SelectComponentMethodDialog.PickComponentAction;
			ProjectEditor.GetProjectListDelegate = JdevWorkspace.GetProjectList;
			PageDefParamEditor.PickerDelegate = PageDef.PickPageDefParam;
			BindingEditor.PickerDelegate = PageDef.PickBindingID;
			ExpressionEditor.EditorDelegate = ExpressionBuilderDialog.EditExpression;

			s_arePropertySheetHandlersInitialized = true;
		}

		/// <summary>
		/// Adds the EditorAttribute to the type's descriptor at run time, so property grids open
		/// editorType for targetType values.
		/// </summary>
		private static void SetEditor(Type targetType, Type editorType)
        {
			TypeDescriptor.AddAttributes(targetType,
			                             new EditorAttribute(editorType, typeof(UITypeEditor)));
		}

		#endregion
	}
}
