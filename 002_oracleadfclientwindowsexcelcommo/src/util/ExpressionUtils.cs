/*
 * Builds binding expression strings by putting ids into fixed "#{...}" patterns, plus one "="
 * Excel formula pattern. EvaluateStyle turns a missing or empty style into null. Arguments are
 * inserted verbatim with no escaping or checks, and String.Format writes a null argument as an
 * empty string.
 */
using System;
using System.Xml.Serialization;

using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.common.util
{
  public static class ExpressionUtils
	{
    private const string InputValue = "inputValue";
    /// <summary>
    /// Doubled braces are literal braces, so the id "Dept" gives "#{bindings.Dept}".
    /// </summary>
    private const string BindingFormatPattern1 = "#{{bindings.{0}}}"; // no nested SDO data
    private const string BindingFormatPattern2 = "#{{bindings.{0}.{1}}}"; // nested SDO data
    /// <summary>
    /// Always ends in inputValue, so the id "Name" gives "#{row.bindings.Name.inputValue}".
    /// </summary>
    private const string RowBindingFormatPattern2 = "#{{row.bindings.{0}.{1}}}";

    /// <summary>
    /// For example, tree "T", node "N" and wildcard "W" give "#{bindings.T.[N].hints.W.label}".
    /// </summary>
    private const string TreeBindingWildcardLabelFormatPattern3 = "#{{bindings.{0}.[{1}].hints.{2}.label}}";
    private const string TreeBindingWildcardLabelFormatPattern2 = "#{{bindings.{0}.hints.{1}.label}}";
    private const string TreeBindingWildcardValueFormatPattern3 = "#{{bindings.{0}.[{1}].{2}.inputValue}}";
    private const string TreeBindingWildcardValueFormatPattern2 = "#{{bindings.{0}.{1}.inputValue}}";

    private const string LabelFormatPattern1 = "#{{bindings.{0}.label}}";
    private const string LabelsFormatPattern2 = "#{{bindings.{0}.labels.{1}}}";

    private const string HintsLabelFormatPattern2 = "#{{bindings.{0}.hints.{1}.label}}";	// no nested SDO data
    private const string BindingHintFormatPattern3 =  "#{{bindings.{0}.hints.{1}.{2}}}";			// nested SDO data
    private const string AttributeBindingHintFormatPattern2 = "#{{bindings.{0}.hints.{1}}}";

    /// <summary>
    /// The three braces give one literal brace and then the bundle, so bundle "res" and key "k"
    /// give "#{res['k']}". A quote in the key is not escaped.
    /// </summary>
    private const string ResourceBundleItemPattern2 = "#{{{0}['{1}']}}";
    
    private const string ComponentPropertyPattern2 = "#{{components.{0}.{1}}}";
    private const string ColumnPropertyPattern3 = "#{{components.{0}.{1}.{2}}}";
    
    private const string WorksheetPropertyPattern1 = "#{{worksheet.{0}}}";

    /// <summary>
    /// The function text is only prefixed, so "SUM(A1)" gives "=SUM(A1)".
    /// </summary>
    private const string ExcelFunctionPattern1 = "={0}";

    private const string WorkbookParamPattern1 = "#{{workbook.params.{0}}}";

    public static string ConstructBindingExpression(string bindingId)
		{
      return String.Format(BindingFormatPattern1, bindingId);
		}

    public static string ConstructBindingExpression(string parentId, string bindingId)
    {
      return String.Format(BindingFormatPattern2, parentId, bindingId);
    }

    public static string ConstructRowBindingExpression(string bindingId)
		{
      return String.Format(RowBindingFormatPattern2, bindingId, InputValue);
    }

    public static string ConstructTreeBindingWildcardExpression(string treeId, string nodeDefId, string wildcard, bool isLabel)
    {
      // A null or empty node definition id picks the two-part pattern with no bracketed segment;
      // isLabel picks hints...label over inputValue.
      if (isLabel)
        return
          String.IsNullOrEmpty(nodeDefId)
            ? String.Format(ExpressionUtils.TreeBindingWildcardLabelFormatPattern2, treeId, wildcard)
            : String.Format(ExpressionUtils.TreeBindingWildcardLabelFormatPattern3, treeId, nodeDefId, wildcard);
      else
        return
          String.IsNullOrEmpty(nodeDefId)
            ? String.Format(ExpressionUtils.TreeBindingWildcardValueFormatPattern2, treeId, wildcard)
            : String.Format(ExpressionUtils.TreeBindingWildcardValueFormatPattern3, treeId, nodeDefId, wildcard);
    }

    public static string ConstructBindingLabelExpression(string bindingId)
		{
      return String.Format(LabelFormatPattern1, bindingId);
		}

    public static string ConstructBindingLabelsExpression(string parentId, string bindingId)
		{
      return String.Format(LabelsFormatPattern2, parentId, bindingId);
		}

    public static string ConstructBindingHintsLabelExpression(string parentId, string bindingId)
		{
      return String.Format(HintsLabelFormatPattern2, parentId, bindingId);
		}

    public static string ConstructBindingHintExpression(string parentId, string bindingId, string hintName)
		{
      return String.Format(BindingHintFormatPattern3, parentId, bindingId, hintName);
		}

    public static string ConstructAttributeBindingHintExpression(string attrName, string hintName)
		{
			return String.Format(AttributeBindingHintFormatPattern2, attrName, hintName);
		}

    public static string ConstructResourceBundleItemExpression(string bundle, string key)
    {
      return String.Format(ResourceBundleItemPattern2, bundle, key);
    }

    public static string ConstructComponentPropertyExpression(string component, string property)
    {
      return String.Format(ComponentPropertyPattern2, component, property);
    }

    public static string ConstructColumnPropertyExpression(string component, string column, string property)
    {
      return String.Format(ColumnPropertyPattern3, component, column, property);
    }

    public static string ConstructWorksheetPropertyExpression(string property)
    {
      return String.Format(WorksheetPropertyPattern1, property);
    }

    public static string ConstructExcelFunctionExpression(string function)
    {
      return String.Format(ExcelFunctionPattern1, function);
    }

    public static string EvaluateStyle(StyleExpression styleExpr)
		{
      // A null expression and an empty value both return null, so callers only get a non-empty
      // style or null.
      if (styleExpr == null)
        return null;

			if (String.IsNullOrEmpty(styleExpr.Value))
        return null;

			return styleExpr.Value;
		}

    public static string ConstructWorkbookParamExpression(string paramName)
    {
      return String.Format(WorkbookParamPattern1, paramName);
    }
	}
}
