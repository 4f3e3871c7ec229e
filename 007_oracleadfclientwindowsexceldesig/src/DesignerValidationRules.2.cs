/*
 * Checks workbook metadata against the project's page definitions at design time, replacing the
 * shared rule set's checks. Each rule gets its page definition from the designer's GetPageDef and
 * remembers only the most recently used one, keyed by id. When a definition or the workspace can't
 * be loaded, a rule skips or returns quietly instead of reporting a missing item.
 * ValidateControlBinding finds the page definition binding that matches the metadata's type, fills
 * in an undefined type from that binding, and then runs type-specific checks. The other rules
 * confirm that parameters, page definitions and the project exist, and throw ValidationException
 * with a resource message when they don't.
 */
using System;

using oracle.adf.client.windows;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.common_internal.validation.rules;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.validation;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.designtime
{
  /// <summary>
  /// Workbook level validation, not used at runtime
  /// </summary>
  internal sealed class DesignerValidationRules : ExcelCommonValidationRules
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    internal DesignerValidationRules(WorkbookDesigner designer)
    {
      // The designer provides the page definition lookup, plus the workspace and project whose
      // validity decides whether a rule can run at all.
      m_designer = designer;
    }

    #region ControlBinding

    /// <summary>
    /// Get a designer <c>PageDef</c> instance.
    /// </summary>
    /// <param name="pdf">PageDefFile</param>
    /// <returns>PageDef instance</returns>
    private designtime.jdev.PageDef GetPageDef(PageDefFile pdf)
    {
      // A null reference or an empty name maps to one fixed placeholder id, so all such requests
      // share a single cache key; the designer returns an empty page definition for them.
      String pageDefId = (pdf != null && !String.IsNullOrEmpty(pdf.PageDef)) ? pdf.PageDef : "[no page definition selected]";

      // look in cache
      if (pageDefId.Equals(m_mruPageDefId))
        return m_mruPageDef;

      // save in cache
      m_mruPageDefId = pageDefId;
      // The result is stored even when it is invalid, so a page definition that failed to load
      // keeps failing for this rules instance until a different id is requested.
      m_mruPageDef = m_designer.GetPageDef(pdf);
      return m_mruPageDef;
    }

    /// <summary>
    /// Find a PageDefBinding in the pageDef that matches the controlBindingMD.
    /// </summary>
    /// <param name="pageDef">PageDef to search within</param>
    /// <param name="cbMD">ControlBindingMD</param>
    /// <returns></returns>
    private static PageDefBinding FindBinding(designtime.jdev.PageDef pageDef, ControlBindingMD cbMD)
    {
      // Tree node and tree node attribute metadata have no binding of their own. They resolve to
      // the tree binding of their parent for nodes, or of their grandparent for attributes.
      switch (cbMD.BindingType)
      {
        case ControlBindingType.DataAction:
          return pageDef.FindBinding(cbMD.Id, typeof(PageDefBindingAction));
        case ControlBindingType.DataAttrValue:
          return pageDef.FindBinding(cbMD.Id, typeof(PageDefBindingAttributeValues));
        case ControlBindingType.DataList:
          return pageDef.FindBinding(cbMD.Id, typeof(PageDefBindingList));
        case ControlBindingType.DataTree:
          return pageDef.FindBinding(cbMD.Id, typeof(PageDefBindingTree));
        case ControlBindingType.TreeNodeAttributes:
          return pageDef.FindBinding(cbMD.Parent.Parent.Id, typeof(PageDefBindingTree)); // see model - i am not my own grandpa
        case ControlBindingType.TreeNodes:
          return pageDef.FindBinding(cbMD.Parent.Id, typeof(PageDefBindingTree));
        case ControlBindingType.Undefined:
          // A null type lets any binding with this id match; ValidateControlBinding then infers
          // the type from the binding found.
          return pageDef.FindBinding(cbMD.Id, null);
        default:
          // An unknown type is logged and yields null, which the caller reports as a binding not
          // found.
          Logger.CommonLogger.LogVerbose("Unsupported control binding type: {0}", cbMD.BindingType);
          break;
      }
      return null;
    }

    /// <summary>
    /// Validate controlbinding against associated page definition binding.
    /// </summary>
    /// <param name="pdBinding"></param>
    /// <param name="cbMD"></param>
    private static void ValidatePageDefBinding(PageDefBinding pdBinding, ControlBindingMD cbMD)
    {
      // Only tree node and tree node attribute metadata get further checks, handed to the tree
      // binding that FindBinding returned. The other known types pass once their binding exists,
      // and an unknown type throws.
      switch (cbMD.BindingType)
      {
        case ControlBindingType.DataAction:
          break;

        case ControlBindingType.DataAttrValue:
          break;

        case ControlBindingType.DataList:
          break;

        case ControlBindingType.DataTree:
          break;

        case ControlBindingType.TreeNodeAttributes:
          (pdBinding as PageDefBindingTree).ValidateTreeNodeAttributeMD(cbMD as TreeNodeAttributeMD);
          break;

        case ControlBindingType.TreeNodes:
          (pdBinding as PageDefBindingTree).ValidateTreeNode(cbMD as TreeNodeMD);
          break;

        case ControlBindingType.Undefined:
          break;

        default:
          throw new oracle.adf.client.windows.common_internal.validation.ValidationException(ExcelValidationResources.UnsupportedControlBindingTypeError, (cbMD.BindingType).ToString());
      }
    }

    #endregion ControlBinding

    #region validation

    /// <summary>
    /// designtime instance of ValidateControlBinding ValidationRule
    /// </summary>
    /// <param name="pdf">PageDefinitionFile</param>
    /// <param name="cbMD">ControlBindingMD</param>
    public override void ValidateControlBinding(PageDefFile pdf, ControlBindingMD cbMD)
    {
      designtime.jdev.PageDef pageDef = this.GetPageDef(pdf);

      // An invalid page definition makes the rule skip through SkipValidationException, instead of
      // reporting every binding in the sheet as missing.
      if (pageDef.IsValid == false)
        throw new SkipValidationException(); // can't validate

      PageDefBinding pdBinding = FindBinding(pageDef, cbMD);

      if (pdBinding == null)
        throw new oracle.adf.client.windows.common_internal.validation.ValidationException(ExcelValidationResources.ControlBindingNotFoundInPageDefError, cbMD.Id);

      // An undefined type is overwritten on the metadata itself, so this validation also changes
      // cbMD. For example, an undefined binding whose id matches a list binding becomes DataList,
      // and later lookups use that type.
      if (cbMD.BindingType == ControlBindingType.Undefined)
      {
        if (pdBinding is PageDefBindingAction)
        {
          cbMD.BindingType = ControlBindingType.DataAction;
        }
        else if (pdBinding is PageDefBindingAttributeValues)
        {
          cbMD.BindingType = ControlBindingType.DataAttrValue;
        }
        else if (pdBinding is PageDefBindingList)
        {
          cbMD.BindingType = ControlBindingType.DataList;
        }
        else if (pdBinding is PageDefBindingTree)
        {
          cbMD.BindingType = ControlBindingType.DataTree;
        }
        else
        {
          throw new oracle.adf.client.windows.common_internal.validation.ValidationException(ExcelValidationResources.UnsupportedControlBindingTypeError, cbMD.BindingType.ToString());
        }
      }


      // This runs with the inferred type, so a binding inferred as DataTree gets no tree node
      // checks here.
      ValidatePageDefBinding(pdBinding, cbMD);
    }

    /// <summary>
    /// Validate page def parameters
    /// </summary>
    /// <param name="ctx"></param>
    public override void PageDefParamExists(ValidationContext ctx)
    {

      // The rule can be reached for several properties, but only the Name property is checked.
      if (ctx.PropertyName != "Name")
        return;

      // check the validation context to see if we are validating a page definition parameter
      // or a task flow binding parameter , if this is not a page definition parameter get out now
      if (ctx.ParentContext == null || !(ctx.ParentContext.Value is PageDefinitionParameter))
        return;

      GlobalRules.ValidateNonNull(ctx);
      string paramName = ctx.Value as string;
      // The owning worksheet's definition names the page definition that the parameter must belong
      // to.
      WorksheetDefCache wsDef = GetWorksheetDefCacheFromContext(ctx);

      designtime.jdev.PageDef pageDef = this.GetPageDef(wsDef.WorksheetDef.PageDef);

      // When the page definition can't be loaded, the parameter is accepted because there is
      // nothing to compare it with.
      if (pageDef.IsValid == false)
        return;

      foreach (designtime.pagedef.PageDefParameter pdParam in pageDef.Parameters)
      {
        // Ids must match exactly, including case, and the first match ends the rule successfully.
        if (paramName.Equals(pdParam.Id) == true)
          return;
      }
      // not found
      throw new oracle.adf.client.windows.common_internal.validation.ValidationException(ExcelValidationResources.ParameterNotFoundError, paramName);
    }

    /// <summary>
    /// designtime PageDefExists validation rule
    /// </summary>
    /// <param name="ctx"></param>
    public override void PageDefExists(ValidationContext ctx)
    {
      // The order matters. A valid page definition passes first, then an unset or none reference
      // passes, so only a named page definition that can't be loaded can raise an error.
      PageDefFile pdRef = ctx.Value as PageDefFile;

      designtime.jdev.PageDef pageDef = this.GetPageDef(pdRef);
      if (pageDef.IsValid == true)
        return;

      // is null?
      if (pdRef == null || String.IsNullOrEmpty(pdRef.PageDef) || pdRef.IsNone() == true)
        return;

      if (pageDef.IsPathTooLong == true)
        throw new oracle.adf.client.windows.common_internal.validation.ValidationException(DTResources.WarningPathTooLong, "Page Definition");

      // A missing page definition is reported only when the project itself loaded; otherwise this
      // rule reports nothing.
      if (m_designer.JdevProject.IsValid == true)
        throw new oracle.adf.client.windows.common_internal.validation.ValidationException(ExcelValidationResources.PageDefNotFoundError, pdRef.PageDef);
    }

    /// <summary>
    /// Validate a PickableProperty's project name.
    /// </summary>
    /// <param name="ctx"></param>
    public override void ProjectExists(ValidationContext ctx)
    {
      PickableProperty pp = ctx.Value as PickableProperty;

      if (pp == null)
        return;

      // Without a loadable workspace the project can't be looked up, so the rule returns without
      // an error.
      if (m_designer.JdevWorkspace.IsValid == false)
        return; // can't validate, skip checking project

      GlobalRules.ValidateNonNull(ctx, "Value");

      // Reading JdevProject may load the project on first access and show a warning at that point.
      if (m_designer.JdevProject.IsValid == false)
        throw new oracle.adf.client.windows.common_internal.validation.ValidationException(ExcelValidationResources.ProjectNotFoundError, pp.Value);
    }
    #endregion validation

    #region Members

    /// <summary>
    /// Designer instance
    /// </summary>
    private WorkbookDesigner m_designer;

    /// <summary>
    /// used in validation of control bindings with referenced page definitions. PageDef does not implement
    /// an equals that ignores case, so we will cache the id's just like the cache does in the mtls impl.
    /// </summary>
    private designtime.jdev.PageDef m_mruPageDef;
    /// <summary>
    /// This id pairs with m_mruPageDef. It is null until the first lookup, so the first call always
    /// loads.
    /// </summary>
    private string m_mruPageDefId;
    #endregion Members
  }
}
