/*
 * Validation hooks for workbook integration definitions, each run against a ValidationContext
 * whose Value is the object being checked and whose ancestor contexts describe where it sits.
 * Actions are dispatched by their runtime type. Component actions are resolved against the
 * enclosing worksheet's component metadata and, for tables, against a fixed set of method names,
 * some of which are only allowed from inside the same table. Expressions, control binding IDs and
 * output text values are checked in turn. Most failures are rethrown as a ValidationException that
 * wraps the inner one and adds a message naming what failed.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.validation;
using oracle.adf.client.windows.common_internal.validation;
using globals = oracle.adf.client.windows.common_internal.validation.rules.GlobalRules;

namespace oracle.adf.client.windows.excel.common
{
    public abstract class ExcelCommonValidationRules :ExcelValidationRules
    {
        private void  LegalActionSetDialogGroup( ValidationContext ctx,  ActionSetDialogGroup action)
        {
        }

        private void  LegalActionSetConfirmGroup( ValidationContext ctx,  ActionSetConfirmGroup action)
        {
        }

        /// <summary>
        /// Handles ComponentAction values only and requires an enclosing worksheet context,
        /// throwing otherwise. An action with an empty component ID or method passes without
        /// further checks. The method name is matched to the component's declared methods ignoring
        /// case, and the declared spelling, not the action's, is what gets passed on.
        /// </summary>
        private void LegalComponentAction(ValidationContext ctx)
        {
            WorksheetMetadata wsMd = GetWorksheetMetadataFromContext(ctx);
            if (wsMd == null)
            {
                throw new ValidationException(ExcelValidationResources.ComponentActionNotInWorksheetError);
            }
            ComponentAction action = ctx.Value as ComponentAction;
            if (string.IsNullOrEmpty(action.ComponentID) || string.IsNullOrEmpty(action.Method))
            {
                return;
            }
            WorksheetComponentMetadata compMd = wsMd.FindComponent(action.ComponentID);
            if (compMd == null)
            {
                throw new ValidationException(ExcelValidationResources.ComponentNotFoundInWorksheetError, action.ComponentID);
            }
            List<string> methods = compMd.ComponentMethods;
            // A component that declares no methods rejects every method name.
            if (methods == null)
            {
                throw new ValidationException(ExcelValidationResources.InvalidComponentActionError, ctx.ObjectType.Name, action.Method);
            }
            foreach (string meth in methods)
            {
                if (meth.Equals(action.Method, StringComparison.OrdinalIgnoreCase))
                {
                    LegalComponentAction(ctx, compMd, meth);
                    return;
                }
            }
            // Reached only when no declared method matched the action's method.
            throw new ValidationException(ExcelValidationResources.InvalidComponentActionError, ctx.ObjectType.Name, action.Method);
        }

        /// <summary>
        /// Only table components have their methods checked further; any other component type
        /// rejects the method even when it declared it.
        /// </summary>
        private void LegalComponentAction(ValidationContext ctx, WorksheetComponentMetadata compMd, string method)
        {
            if (compMd is TableMetadataSheetRow)
            {
                LegalTableMethod(ctx, (compMd as TableMetadataSheetRow), method);
            }
            else
            {
                throw new ValidationException(ExcelValidationResources.InvalidComponentActionError, ctx.ObjectType.Name, method);
            }
        }

        private void LegalTableMethod(ValidationContext ctx, TableMetadataSheetRow tableMd, string method)
        {
            // The nearest enclosing component definition decides whether row-level methods are
            // allowed: it must be the same table, compared by ID ignoring case. For example,
            // RowUpSync on table T1 passes from an action nested in T1's own metadata, but fails
            // from a worksheet-level action or from inside another table.
            ValidationContext parent = ctx.LookupAncestorContext(typeof(WorksheetComponentMetadata));
            WorksheetComponentMetadata parentMd = (parent == null) ? null : (parent.Value as WorksheetComponentMetadata);
            bool legalInvocation = ((parentMd != null) && parentMd.Id.Equals(tableMd.Id, StringComparison.OrdinalIgnoreCase));
            // Names are compared case-sensitively here, using the spelling declared by the
            // component, so a declared name that differs only in casing falls to the default
            // branch.
            switch (method)
            {
                // Table-wide methods, allowed from anywhere in the worksheet.
                case "DeleteFlaggedRows":
                case "FlagAllRows":
                case "UnflagAllRows":
                case "DownloadFlaggedRows":
                case "MarkAllRowsChanged":
                case "MarkAllRowsUnchanged":
                case "DownloadForInsert":
                case "Upload":
                case "Initialize":
                case "DisplayTableErrors":
                case "Download":
                    break;
                case "ClearCachedRowAttributes":
                case "RowDownSync":
                case "RowUpSync":
                    if (!legalInvocation)
                    {
                        throw new ValidationException(ExcelValidationResources.TableMethodNotInTableError, method, tableMd.Id);
                    }
                    break;
                case "DisplayRowErrors":
                    if (!legalInvocation)
                    {
                        throw new ValidationException(ExcelValidationResources.TableMethodNotInTableError, method, tableMd.Id);
                    }
                    break;
                default:
                    throw new ValidationException(ExcelValidationResources.InvalidComponentActionError, ctx.ObjectType.Name, method);
            }
        }

        private void LegalADFmAction(ValidationContext ctx, ADFmAction action)
        {
        }

        private void LegalWorksheetMethod(ValidationContext ctx, WorksheetMethod method)
        {
        }

        /// <summary>
        /// Null or non-Action values pass silently. Any ValidationException from the type-specific
        /// checks is wrapped with the object type name and the inner message. An unknown action
        /// type throws a plain Exception, which is not caught here and surfaces unwrapped.
        /// </summary>
        public override void LegalAction(ValidationContext ctx)
        {
            compdef.Action action = ctx.Value as compdef.Action;
            if (action == null)
            {
                return;
            }
            try
            {
                if (action is ActionSetDialogGroup)
                {
                    LegalActionSetDialogGroup(ctx, action as ActionSetDialogGroup);
                }
                else if (action is ActionSetConfirmGroup)
                {
                    LegalActionSetConfirmGroup(ctx, action as ActionSetConfirmGroup);
                }
                else if (action is ComponentAction)
                {
                    LegalComponentAction(ctx);
                }
                else if (action is ADFmAction)
                {
                    LegalADFmAction(ctx, action as ADFmAction);
                }
                else if (action is WorksheetMethod)
                {
                    LegalWorksheetMethod(ctx, action as WorksheetMethod);
                }
                else
                {
                    throw new Exception("unsupported action type: " + action.GetType().ToString());
                }
            }
            catch (ValidationException ve)
            {
                throw new ValidationException(ve, ExcelValidationResources.InvalidActionError, ctx.ObjectType.Name, ve.Message);
            }
        }

        /// <summary>
        /// Parsing and checking are delegated to ExpressionValidator, which reads the expression
        /// from the context itself; its failures are wrapped with the inner message.
        /// </summary>
        public override void LegalExpression(ValidationContext ctx)
        {
            try
            {
                ExpressionValidator validator = new ExpressionValidator(ctx);
                validator.ValidateExpression();
            }
            catch (ValidationException ve)
            {
                throw new ValidationException(ve, ExcelValidationResources.InvalidExpressionError, ve.Message);
            }
        }

        /// <summary>
        /// A missing binding ID, or one whose ID is empty, is accepted, so unbound controls are not
        /// reported here; other failures are wrapped with the inner message.
        /// </summary>
        public override void ValidateControlBinding(ValidationContext ctx)
        {
            BindingID bindingID = ctx.Value as BindingID;
            if (bindingID == null || string.IsNullOrEmpty(bindingID.ID))
            {
                return;
            }
            try
            {
                ValidateControlBinding(ctx, bindingID);
            }
            catch (ValidationException ve)
            {
                throw new ValidationException(ve, ExcelValidationResources.InvalidControlBindingIDError, ve.Message);
            }
        }

        /// <summary>
        /// The binding ID's runtime type picks the metadata kind (action, attribute, list or tree),
        /// which is handed with the worksheet's page definition to the two-argument overload. An
        /// unknown kind throws a plain Exception that the public caller does not wrap.
        /// </summary>
        private void ValidateControlBinding(ValidationContext ctx, BindingID bindingID)
        {
            WorksheetMetadata wsMd = GetWorksheetMetadataFromContext(ctx);
            if (wsMd == null)
            {
                throw new ValidationException(ExcelValidationResources.ControlBindingNotInWorksheetError);
            }
            PageDefFile pageDef = wsMd.Worksheet.PageDef;
            if (bindingID is ActionBindingID)
            {
                ValidateControlBinding(pageDef, new ActionMD(bindingID.ID));
            }
            else if (bindingID is AttributeBindingID)
            {
                ValidateControlBinding(pageDef, new AttributeMD(bindingID.ID));
            }
            else if (bindingID is ListBindingID)
            {
                ValidateControlBinding(pageDef, new ListMD(bindingID.ID));
            }
            else if (bindingID is TreeBindingID)
            {
                ValidateControlBinding(pageDef, new TreeMD(bindingID.ID));
            }
            else
            {
                throw new Exception("unsupported control binding type: " + bindingID.GetType().ToString());
            }
        }

        /// <summary>
        /// Returns null when no ancestor context is registered for WorksheetMetadata; callers turn
        /// that into a not-in-worksheet error.
        /// </summary>
        public static WorksheetMetadata GetWorksheetMetadataFromContext(ValidationContext ctx)
        {
            ValidationContext parent = ctx.LookupAncestorContext(typeof(WorksheetMetadata));
            return (parent == null) ? null : (parent.Value as WorksheetMetadata);
        }

        /// <summary>
        /// Applies only to a StringExpression directly under an OutputText; everything else passes,
        /// as does any non-empty Value. An empty value is also allowed inside an editable column
        /// whose ID the table metadata reserves. Otherwise the value is handed to the global
        /// non-null rule for the Value property.
        /// </summary>
        public override void ValidateNonNullOutputTextValue(ValidationContext ctx)
        {
            if (!(ctx.Value is StringExpression) || !(ctx.ParentContext.Value is OutputText))
            {
                return;
            }

            string value = ctx.GetPropertyValue(ctx.GetPropertyInfo("Value")) as string;
            if (!string.IsNullOrEmpty(value))
            {
                return;
            }

            ValidationContext parent = ctx.LookupAncestorContext(typeof(EditableColumn));
            if (parent != null)
            {
                EditableColumn col = parent.Value as EditableColumn;
                if (TableMetadata.IsColumnReserved(col.ID))
                {
                    return;
                }
            }

            globals.ValidateNonNull(ctx, "Value");
        }
    }
}
