/*
 * Turns a table column whose cell type is decided only at bind time into a concrete cell
 * component. Binding the Value expression gives its base table, tree binding and attribute
 * definition. Those choose what the owning RTColumn builds: a list of values, a list, a date
 * picker or plain input text. Input text is the fallback whenever the table, tree binding,
 * attribute id or attribute definition is missing. The wrapper then binds, terminates and queries
 * that subcomponent for time zone sensitivity. On its own it is read-only: it writes only the raw
 * expression text to its cell, and both sheet-to-model transfers return false.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent;

internal sealed class RTModelDrivenColumnComponent : RTSubcomponent
{
    /// <summary>
    /// Only an RTColumn owner is accepted, because OwnerColumn casts Owner to RTColumn and uses its
    /// factory methods to build the concrete subcomponent; any other owner throws before a field is
    /// set.
    /// </summary>
    public RTModelDrivenColumnComponent(RuntimeWorksheet runtimeWorksheet, ISubcomponentOwner owner, ModelDrivenColumnComponent mdModelDrivenColumn) : base(runtimeWorksheet, owner)
    {
        if (owner is not RTColumn)
        {
            throw new NotSupportedException("ModelDrivenColumnComponent only supported for table");
        }
        m_modelDrivenColumnDef = mdModelDrivenColumn;
        m_valueExpression = new(runtimeWorksheet, this, mdModelDrivenColumn.Value)
        {
            PropertyName = "Value"
        };
        // A missing Value expression becomes an empty string, so ModelData and the log messages
        // below never receive null.
        m_valueExpressionString = mdModelDrivenColumn.Value?.Value ?? string.Empty;
    }

    internal override bool ReadOnly
    {
        get { return true; }
    }

    internal override bool IsBoundToControl(string ctrlId)
    {
        return m_valueExpression.IsBoundToControl(ctrlId);
    }

    internal override bool IsDynamic => m_valueExpression.IsDynamicColumnExpression;
    internal override string DynamicTableId => m_valueExpression.DynamicColumnTableId;
    internal override string DynamicPrefix => m_valueExpression.DynamicColumnPrefix;
    internal override string DynamicTreeNodeId => m_valueExpression.DynamicColumnTreeNodeId;

    /// <summary>
    /// The raw expression text is returned here, not its evaluated result; TransferModelDataToSheet
    /// writes this text into the origin cell.
    /// </summary>
    internal override object ModelData => m_valueExpressionString;

    /// <summary>
    /// The setter discards the flag, so offline evaluation settings have no effect on this wrapper.
    /// </summary>
    internal override bool UseOfflineExpressionEvaluation { set { } }

    internal RTSubcomponent Subcomponent
    {
        get { return m_subcomponent; }
    }

    /// <summary>
    /// Order matters: the expression must be bound before CreateModelDrivenColumnRTComponent reads
    /// its BaseTable, TableAttributeId and DynamicTreeNodeId, and each branch of that method
    /// assigns m_subcomponent before it is bound here.
    /// </summary>
    public override void Bind()
    {
        m_valueExpression.Bind();
        CreateModelDrivenColumnRTComponent();
        m_subcomponent.Bind();
    }

    internal override void Terminate()
    {
        // The null check covers Terminate running when Bind never created a subcomponent.
        m_subcomponent?.Terminate();
        base.Terminate();
    }

    /// <summary>
    /// Both overloads return false, so no cell value ever flows back to the model through this
    /// wrapper.
    /// </summary>
    internal override bool TransferSheetDataToModel(object cellValue, bool changesOnly)
    {
        return false;
    }

    internal override bool TransferSheetDataToModel(bool changesOnly)
    {
        return false;
    }

    internal override void TransferModelDataToSheet()
    {
        // Without an origin cell there is nowhere to write, so the call does nothing.
        ExcelRange or = CellOrigin;
        if (or == null)
        {
            return;
        }
        or.Value2 = ModelData;
    }

    /// <summary>
    /// Answers through the subcomponent built in Bind; before Bind it is null and this throws,
    /// naming the owning column's id.
    /// </summary>
    public override TzSensitivity CheckTzSensitivity()
    {
        RTSubcomponent subComponent = Subcomponent;
        if (subComponent == null)
        {
            throw new NotImplementedException($"unable to check for time zone sensitive data in ModelDrivenColumnComponent: {OwnerColumn.Id}");
        }
        return subComponent.CheckTzSensitivity();
    }

    public override void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
    {
        throw new NotImplementedException();
    }

    private RTColumn OwnerColumn
    {
        get { return Owner as RTColumn; }
    }

    /// <summary>
    /// Each early exit logs the reason and falls back to input text. Only an expression with a base
    /// table that has a tree binding goes on to the attribute-based choice.
    /// </summary>
    private void CreateModelDrivenColumnRTComponent()
    {
        RTBaseTable baseTable = m_valueExpression.BaseTable;
        if (baseTable == null)
        {
            if (Logger.CommonLogger.IsVerbose)
            {
                Logger.CommonLogger.LogVerbose("unsupported EL expression ({0})", m_valueExpressionString);
            }
            CreateModelDrivenColumnRTInputText();
            return;
        }
        CtrlHierBinding tree = baseTable.TreeBinding;
        if (tree == null)
        {
            if (Logger.CommonLogger.IsVerbose)
            {
                Logger.CommonLogger.LogVerbose("not bound to tree ({0})", m_valueExpressionString);
            }
            CreateModelDrivenColumnRTInputText();
            return;
        }
        string attrId = m_valueExpression.TableAttributeId;
        string nodeId = GetTreeNodeId();
        CreateModelDrivenColumnRTComponent(tree, nodeId, attrId);
    }

    /// <summary>
    /// The node id comes from the dynamic column expression and may be null or blank; the attribute
    /// lookup then searches by attribute id alone.
    /// </summary>
    private string GetTreeNodeId()
    {
        return DynamicTreeNodeId;
    }

    private void CreateInputListOfValues(string nodeDefName)
    {
        InputText inputTextDef = CreateInputTextDef();
        m_subcomponent = OwnerColumn.CreateInputListOfValuesColumnComponent(inputTextDef, nodeDefName);
    }

    private void CreateModelDrivenColumnRTInputText()
    {
        InputText inputTextDef = CreateInputTextDef();
        m_subcomponent = OwnerColumn.CreateColumnRTComponent(inputTextDef);
    }

    /// <summary>
    /// Copies Value and ReadOnly and clones the double-click action set. CreateInputDateDef below
    /// copies only Value and ReadOnly, so date cells get no double-click actions.
    /// </summary>
    private InputText CreateInputTextDef()
    {
        InputText inputTextDef = new()
        {
            Value = new(m_modelDrivenColumnDef.Value),
            DoubleClickActionSet = ActionSet.Clone(m_modelDrivenColumnDef.DoubleClickActionSet),
            ReadOnly = new(m_modelDrivenColumnDef.ReadOnly)
        };
        return inputTextDef;
    }

    private void CreateModelDrivenColumnRTInputDate()
    {
        InputDateDef inputDateDef = CreateInputDateDef();
        m_subcomponent = OwnerColumn.CreateColumnRTComponent(inputDateDef);
    }

    private InputDateDef CreateInputDateDef()
    {
        InputDateDef inputDateDef = new()
        {
            Value = new(m_modelDrivenColumnDef.Value),
            ReadOnly = new(m_modelDrivenColumnDef.ReadOnly)
        };
        return inputDateDef;
    }

    /// <summary>
    /// A date picker needs both a data type that RTInputDate supports and DatePickerEnabled in the
    /// table compatibility settings. For example, a supported type with the setting off still
    /// yields input text.
    /// </summary>
    private void CreateModelDrivenColumnRTInputTextOrRTInputDate(string attrDefDataType)
    {
        if (RTInputDate.IsDatePickerSupportedType(attrDefDataType) && RuntimeWorksheet.Controller.Settings.TableCompatibilityDef.ModelDrivenColumns.DatePickerEnabled)
        {
            CreateModelDrivenColumnRTInputDate();
        }
        else
        {
            CreateModelDrivenColumnRTInputText();
        }
    }

    private void CreateModelDrivenColumnRTComponent(CtrlHierBinding tree, string nodeId, string attrId)
    {
        if (string.IsNullOrEmpty(attrId))
        {
            Logger.CommonLogger.LogVerbose("missing attrId in expression: {0}", m_valueExpressionString);
            CreateModelDrivenColumnRTInputText();
            return;
        }
        // With a blank node id, the overload that takes an out parameter fills nodeId, and the
        // filled value is used by the log lines and by CreateInputListOfValues below.
        AttributeDef attrDef = (string.IsNullOrWhiteSpace(nodeId) == true ? tree.GetAttributeDef(attrId, out nodeId) : tree.GetAttributeDef(nodeId, attrId));
        if (attrDef == null)
        {
            Logger.CommonLogger.LogVerbose("unable to find AttributeDef for node: {0}, attr id: {1}, expression: {2}", nodeId, attrId, m_valueExpressionString);
            CreateModelDrivenColumnRTInputText();
            return;
        }
        AttributeDef.UIControlType uiType = attrDef.ControlType;
        switch (uiType)
        {
            // When the list of values picker is disabled in configuration, a picklist attribute is
            // handled like the plain list types through the goto below.
            case AttributeDef.UIControlType.VwPICKLIST:
                if (RuntimeWorksheet.Controller.Configuration.IsInputListOfValuesPickerEnabled)
                {
                    Logger.CommonLogger.LogVerbose("creating Input List Of Values component, tree: {0}, node: {1}, attr: {2}", tree.Id, nodeId, attrId);
                    CreateInputListOfValues(nodeDefName: nodeId);
                    return;
                }
                Logger.CommonLogger.LogVerbose("feature is disabled: not creating Input List Of Values component, tree: {0}, node: {1}, attr: {2}", tree.Id, nodeId, attrId);
                goto case AttributeDef.UIControlType.VwLIST;

            case AttributeDef.UIControlType.VwLIST:
            case AttributeDef.UIControlType.VwCHECKBOXLIST:
            case AttributeDef.UIControlType.VwLISTBOX:
            case AttributeDef.UIControlType.VwFLATLISTBOX:
            case AttributeDef.UIControlType.VwVERTLISTBOX:
            case AttributeDef.UIControlType.VwCOLVERTLISTBOX:
            case AttributeDef.UIControlType.VwNAMEVALPAIR:
                // A list component is built only when the tree has a list binding for the
                // attribute; otherwise the cell becomes text or date according to the attribute's
                // data type.
                ListBinding list = tree.GetListBinding(attrId);
                if (list == null)
                {
                    CreateModelDrivenColumnRTInputTextOrRTInputDate(attrDef.DataType);
                }
                else
                {
                    CreateModelDrivenColumnRTList(tree, attrId);
                }
                break;

            default:
                CreateModelDrivenColumnRTInputTextOrRTInputDate(attrDef.DataType);
                break;
        }
    }

    private void CreateModelDrivenColumnRTList(CtrlHierBinding tree, string attrId)
    {
        // The list is driven by the raw value expression string, and it inherits the read-only
        // setting of the model-driven definition.
        TreeNodeList treeNodeList = new()
        {
            ReadOnly = new(m_modelDrivenColumnDef.ReadOnly),
            List = new(m_valueExpressionString)
        };

        // Display selected item in dependent list if one exists.
        // Otherwise, list may be empty.
        string dependsOnListId = tree.GetDependsOnListId(attrId);
        // When the attribute depends on another list, DependsOnList gets a row binding expression
        // built from that list's id.
        if (dependsOnListId != null)
        {
            treeNodeList.DependsOnList = new();
            treeNodeList.DependsOnList.Value = ExpressionUtils.ConstructRowBindingExpression(dependsOnListId);
        }
        m_subcomponent = OwnerColumn.CreateColumnRTComponent(treeNodeList);
    }

    private readonly RTStringExpression m_valueExpression;
    private string m_valueExpressionString;
    private readonly ModelDrivenColumnComponent m_modelDrivenColumnDef;
    private RTSubcomponent m_subcomponent;
}
