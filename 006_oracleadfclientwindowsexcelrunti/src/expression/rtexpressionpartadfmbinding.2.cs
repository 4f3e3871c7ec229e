/*
 * Evaluates and writes back expression parts that refer to ADF model bindings: label, value, row
 * count and attribute hint references. Bind resolves the control binding named by the first
 * particle, or for TableColumnRow syntax the enclosing table's tree binding. Depending on Syntax,
 * it records whether the part targets a tree attribute, which attribute, and whether the part is
 * writable. EvaluateValue dispatches on the same Syntax to read a value, a row count or a hint,
 * and SetValue writes through the attribute or tree binding. Bind must run first, since an unbound
 * part evaluates to false and refuses writes; parsed dynamic column properties and node-id
 * decisions are cached per instance.
 */
using System;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.worksheet;
using DataManagerDataType = oracle.adf.client.windows.datamanager.DataType;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    internal sealed class RTExpressionPartADFmBinding : RTExpressionPart, IBindable
    {
        /// <summary>
        /// Strings returned for the "dataType" reserved hint; GetDataTypeValue picks one from the
        /// attribute's Java class type.
        /// </summary>
        private const string DataTypeHintOther = "other";
        private const string DataTypeHintString = "string";
        private const string DataTypeHintNumber = "number";
        private const string DataTypeHintDate = "date";
        private const string DataTypeHintBoolean = "boolean";

        #region Copy constructor

        public RTExpressionPartADFmBinding(ExpressionPart copy)
            : base(copy)
        {
        }

        #endregion

        #region Member data

        /// <summary>
        /// Control resolved by Bind; it stays null if the lookup throws, and EvaluateValue then
        /// returns false.
        /// </summary>
        private ControlBinding m_control;
        /// <summary>
        /// True when the part reads an attribute of a hierarchical binding; values then go through
        /// TreeBinding with m_treeAttrId instead of a CtrlAttrsBinding.
        /// </summary>
        private bool m_isTreeAttributeExpr;
        private string m_treeAttrId;
        /// <summary>
        /// Starts true and is reset to true by each Bind; only the bind helpers clear it, and
        /// SetValue throws while it is set.
        /// </summary>
        private bool m_readOnly = true;
        /// <summary>
        /// Lazily filled by the DataType getter and cleared by Bind.
        /// </summary>
        private string m_dataType;
        /// <summary>
        /// Cache for GetDynamicColumnProperties; Bind does not clear it, so the particles are
        /// parsed at most once per instance.
        /// </summary>
        private DynamicColumnProperties m_dynamicColumnProperties;

        /// <summary>
        /// Two flag pairs: each "Cached" flag records whether its companion value has been
        /// computed. Bind does not reset them, since they depend only on Syntax and the particles.
        /// </summary>
        private bool m_isShouldUseNodeIdForAttributeCached = false;
        private bool m_shouldUseNodeIdForAttribute = false;
        private bool m_isShouldUseNodeIdForAttributeDefCached = false;
        private bool m_shouldUseNodeIdForAttributeDef = false;
        #endregion

        #region Internal methods

        /// <summary>
        /// Sets the value back to the control.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="onlyIfChanged"></param>
        /// <returns>True if the value was saved successfully, false if there was
        /// a validation error.</returns>
        internal bool SetValue(string value, bool onlyIfChanged, bool isErrorValue)
        {
            // A read-only part throws rather than returning false. A tree attribute passes the
            // node id only when ShouldUseNodeIdForAttribute holds. Any other writable part reaches
            // the cast, which holds because the bind helpers clear m_readOnly only for tree
            // attributes or a CtrlAttrsBinding.
            if (m_readOnly)
            {
                throw new RTErrors.CannotSetReadOnlyExpressionException();
            }
            if (m_isTreeAttributeExpr)
            {
                if (ShouldUseNodeIdForAttribute)
                    return TreeBinding.SetAttributeValue(TreeNodeId, TreeAttributeId, value, onlyIfChanged, isErrorValue);
                else
                    return TreeBinding.SetAttributeValue(TreeAttributeId, value, onlyIfChanged, isErrorValue);
            }
            return ((CtrlAttrsBinding) m_control).SetValue(value, onlyIfChanged, isErrorValue);
        }
        #endregion

        #region IBindable Members

        /// <summary>
        /// Every bound field is reset before resolving, so a part can be bound again and will not
        /// keep state from an earlier binding.
        /// </summary>
        public void Bind()
        {
            m_control = null;
            m_isTreeAttributeExpr = false;
            m_treeAttrId = null;
            m_readOnly = true;
            m_dataType = null;

            // TableColumnRow parts take the enclosing table's tree binding in BindControlRowValue.
            // Only the other syntaxes look up the first particle in the worksheet's binding
            // container, and an unknown id throws.
            if (Syntax != SyntaxType.TableColumnRow)
            {
                string controlId = Particles[0];

                m_control = ((RTExpression)Parent).RuntimeWorksheet.BindingContainer.FindControlBinding(controlId);
                if (m_control == null)
                {
                    throw new RTErrors.ExpressionControlNotFoundException(Value);
                }
            }

            // Any syntax not listed throws, so a part that binds without error has one of these
            // seven forms.
            switch (Syntax)
            {
                case SyntaxType.RowDataRowset:
                case SyntaxType.RowAttrRowset:
                    BindDynamicColumn();
                    break;
                case SyntaxType.HintValueRowset:
                case SyntaxType.HintValueRow:
                    BindControlHintValue();
                    break;
                case SyntaxType.RowCountRowset:
                    BindControlRowCount();
                    break;
                case SyntaxType.TableColumnRow:
                    BindControlRowValue();
                    break;
                case SyntaxType.ValueRowset:
                    BindControlValue();
                    break;
                default:
                    throw new RTErrors.BindExpressionPartException(Value);
            }
        }

        #endregion

        #region Properties

        public bool ReadOnly
        {
            get { return m_readOnly; }
        }

        public string DataType
        {
            get
            {
                // Only value-reading syntaxes have a type; hint and row count parts always give
                // null. A null attribute definition leaves m_dataType null, so the lookup is
                // retried on the next call.
                if ((Syntax == SyntaxType.ValueRowset)
                    || (Syntax == SyntaxType.TableColumnRow)
                    || (Syntax == SyntaxType.RowDataRowset))
                {
                    if (m_dataType != null)
                    {
                        return m_dataType;
                    }

                    if (m_isTreeAttributeExpr)
                    {
                        AttributeDef attrDef = GetTableAttributeDef();
                        if (attrDef != null)
                        {
                            m_dataType = attrDef.DataType;
                        }
                    }
                    else if (m_control is CtrlAttrsBinding)
                    {
                        m_dataType = ((CtrlAttrsBinding) m_control).DataType;
                    }
                }
                return m_dataType;
            }
        }

        public string TreeAttributeId
        {
            get { return m_treeAttrId; }
        }

        public ControlBinding ControlBinding
        {
            get { return m_control; }
        }

        /// <summary>
        /// For tree attributes the given id is compared, case-sensitively, with the attribute id
        /// rather than with the tree binding's id.
        /// </summary>
        public bool IsBoundToControl(string ctrlId)
        {
            if (m_control == null)
            {
                return false;
            }

            if (!m_isTreeAttributeExpr)
            {
                return m_control.Id.Equals(ctrlId);
            }
            else
            {
                // NOTE: does not allow for multiple bindings to the same
                //       tree attribute (could be in different node definitions)
                return TreeAttributeId.Equals(ctrlId);
            }
        }

        #endregion

        #region Evaluation

        /// <summary>
        /// Handles ValueRowset. The binding type decides which optional second particle is allowed:
        /// inputValue for attribute bindings, selectedValue for list bindings, either
        /// case-insensitive. Any other second particle gives the warning text and false. Offline
        /// evaluation returns empty strings, but only after that syntax check.
        /// </summary>
        private bool EvaluateControlValue(out object retVal)
        {
            bool useOfflineEvaluation = false;
            RTExpression parent = Parent as RTExpression;
            if (parent != null)
            {
                useOfflineEvaluation = parent.UseOfflineEvaluation;
            }

            if (m_control is CtrlAttrsBinding)
            {
                if ((Particles.Length == 2)
                    && (! Particles[1].Equals("inputValue", StringComparison.OrdinalIgnoreCase)))
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart,
                                                            Value);
                    return false;
                }

                if (useOfflineEvaluation)
                {
                    retVal = string.Empty;
                    return true;
                }

                CtrlAttrsBinding cb = (CtrlAttrsBinding)m_control;
                // The raw value is normalized through CellValueHelper using the binding's data
                // type and id, then turned into a cell value.
                string cellValue = CellValueHelper.GetUSString(cb.Value, cb.DataType, cb.Id);
                retVal = CellValueHelper.GetCellValueFromBinding(cellValue);
                return true;
            }

            if (m_control is CtrlListBinding)
            {
                if ((Particles.Length == 2)
                    && (!Particles[1].Equals("selectedValue", StringComparison.OrdinalIgnoreCase)))
                {
                    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart,
                                                            Value);
                    return false;
                }

                if (useOfflineEvaluation)
                {
                    retVal = string.Empty;
                    return true;
                }

                CtrlListBinding cb = (m_control as CtrlListBinding);
                // A current row outside 0 to RowCount-1 gives an empty string without reading
                // CurrentValue. For example, CurrentRow -1, or CurrentRow 3 with RowCount 3.
                if ((cb.CurrentRow >= 0)
                    && (cb.CurrentRow < cb.RowCount))
                {
                    // Unlike the attribute path, the list value is returned as the normalized
                    // string itself, without GetCellValueFromBinding.
                    retVal = CellValueHelper.GetUSString(cb.CurrentValue, cb.DataType, cb.Id);
                }
                else
                {
                    retVal = string.Empty;
                }
                return true;
            }

            // A ValueRowset part bound to a hierarchical binding reads its attribute through the
            // tree binding.
            if (m_isTreeAttributeExpr)
            {
                if (useOfflineEvaluation)
                {
                    retVal = string.Empty;
                    return true;
                }

                return EvaluateTableAttributeValue(out retVal);
            }

            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, Value);
            return false;
        }

        /// <summary>
        /// The attribute definition comes from the bound control's type. An empty hint name returns
        /// the label, reserved names go to EvaluateReservedHintValue, and any other name is looked
        /// up as a custom attribute property.
        /// </summary>
        private bool EvaluateControlHintValue(out object retVal)
        {
            string hintName = GetHintName();

            AttributeDef attrDef = GetAttributeDef();
            if (attrDef == null)
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart,
                                                        Value);
                return false;
            }

            if (string.IsNullOrEmpty(hintName))
            {
                retVal = attrDef.Label;
                return true;
            }
            else if (ExpressionPart.IsReservedHint(hintName))
            {
                return EvaluateReservedHintValue(attrDef, hintName, out retVal);
            }
            else
            {
                return EvaluateCustomHintValue(attrDef, hintName, out retVal);
            }
        }

        /// <summary>
        /// DATE and TIMESTAMP both map to "date", and DECIMAL, INTEGER and NUMBER to "number". Any
        /// type without a case here throws NotImplementedException.
        /// </summary>
        private static string GetDataTypeValue(AttributeDef attrDef)
        {
            switch (DataUtils.GetTypeFromJavaClass(attrDef.DataType))
            {
                case DataManagerDataType.ANY:
                    return DataTypeHintOther;
                case DataManagerDataType.STRING:
                    return DataTypeHintString;
                case DataManagerDataType.DATE:
                case DataManagerDataType.TIMESTAMP:
                    return DataTypeHintDate;
                case DataManagerDataType.DECIMAL:
                case DataManagerDataType.INTEGER:
                case DataManagerDataType.NUMBER:
                    return DataTypeHintNumber;
                case DataManagerDataType.BOOLEAN:
                    return DataTypeHintBoolean;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// UNDEFINED counts as not updateable. WHILE_NEW is updateable only for a tree attribute
        /// shown in a column whose table is in InsertOnly row mode. Outside a column, or in any
        /// other mode, it reads false.
        /// </summary>
        private bool GetCurrentUpdateableValue(AttributeDef attrDef)
        {
            switch (attrDef.Updateable)
            {
                case AttributeDef.UpdateableType.READ_ONLY:
                    return false;

                case AttributeDef.UpdateableType.READ_WRITE:
                    return true;

                case AttributeDef.UpdateableType.UNDEFINED:
                    return false;

                case AttributeDef.UpdateableType.WHILE_NEW:
                    if (m_isTreeAttributeExpr)
                    {
                        RTColumn column = ((RTExpression)Parent).ColumnComponent;
                        if (column != null)
                        {
                            if (column.RowMode == RTBaseTable.RowMode.InsertOnly)
                            {
                                return true;
                            }
                        }
                    }
                    return false;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns null when there is no runtime worksheet or the binding container lists no custom
        /// attribute property names; callers then treat the hint as missing.
        /// </summary>
        private string GetCustomHint(AttributeDef attrDef, string hintName)
        {
            RuntimeWorksheet worksheet = ((RTExpression)Parent).RuntimeWorksheet;
            if ((worksheet == null)
                || (worksheet.BindingContainer.CustomAttributePropertyNames == null))
            {
                return null;
            }

            return attrDef.GetCustomProperty(hintName);
        }

        /// <summary>
        /// Names match case-insensitively, so "ReadOnly" and "readonly" both work, and readOnly is
        /// the negation of updateable. Results keep the attribute definition's own value types,
        /// such as a bool for mandatory. A reserved name with no branch here gives the warning text
        /// and false.
        /// </summary>
        private bool EvaluateReservedHintValue(AttributeDef attrDef, string hintName, out object retVal)
        {
            if (hintName.Equals("label", StringComparison.OrdinalIgnoreCase))
            {
                retVal = attrDef.Label;
                return true;
            }

            if (hintName.Equals("mandatory", StringComparison.OrdinalIgnoreCase))
            {
                retVal = attrDef.Mandatory;
                return true;
            }

            if (hintName.Equals("updateable", StringComparison.OrdinalIgnoreCase))
            {
                retVal = GetCurrentUpdateableValue(attrDef);
                return true;
            }

            if (hintName.Equals("readOnly", StringComparison.OrdinalIgnoreCase))
            {
                retVal = !GetCurrentUpdateableValue(attrDef);
                return true;
            }

            if (hintName.Equals("dataType", StringComparison.OrdinalIgnoreCase))
            {
                retVal = GetDataTypeValue(attrDef);
                return true;
            }

            if (hintName.Equals("tooltip", StringComparison.OrdinalIgnoreCase))
            {
                retVal = attrDef.Tooltip;
                return true;
            }

            if (hintName.Equals("displayWidth", StringComparison.OrdinalIgnoreCase))
            {
                retVal = attrDef.DisplayWidth;
                return true;
            }

            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, Value);
            return false;
        }

        /// <summary>
        /// A custom property value is parsed as a string expression. A literal is returned
        /// unchanged; anything else is evaluated as a nested expression.
        /// </summary>
        private bool EvaluateCustomHintValue(AttributeDef attrDef, string hintName, out object retVal)
        {
            string hintValue = GetCustomHint(attrDef, hintName);
            if (hintValue == null)
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, Value);
                return false;
            }

            RTExpression parent = Parent as RTExpression;
            RTStringExpression hintExpression = new RTStringExpression(parent.RuntimeWorksheet, parent.Owner,
                                                                       new StringExpression(hintValue));
            if (hintExpression.IsLiteralExpression)
            {
                retVal = hintValue;
                return true;
            }

            // a custom property may not refer to another custom property
            RTStringExpression parentStringExpression = parent as RTStringExpression;
            // If this part already sits inside a nested custom property, evaluating a non-literal
            // one would add a second level, which throws instead of returning false.
            if ((parentStringExpression != null)
                && parentStringExpression.IsNested)
            {
                throw new RTErrors.NestedCustomPropertyException();
            }

            // IsNested is set before Bind, and the parent's offline flag is copied before Value is
            // read, so the nested parts evaluate with both settings. Resource parts, for one, use
            // IsNested to choose their lookup.
            hintExpression.IsNested = true;
            hintExpression.Bind();
            hintExpression.UseOfflineEvaluation = parent.UseOfflineEvaluation;
            retVal = hintExpression.Value;
            return hintExpression.EvaluationSuccess;
        }

        /// <summary>
        /// Helper method to return the AttributeDef for this
        /// expression/binding part based on the ControlBinding type.
        /// </summary>
        /// <returns>
        /// <code>null</code> if this class instance is not bound to a
        /// control binding that provides an AttributeDef.
        /// </returns>
        internal AttributeDef GetAttributeDef()
        {
            // Checked in order: attribute binding, list binding through its source attribute, then
            // tree attribute. A row count part on a hierarchical binding never sets the tree
            // attribute flag, so it yields null.
            if (m_control is CtrlAttrsBinding)
            {
                return ((CtrlAttrsBinding) m_control).AttributeDef;
            }

            if (m_control is CtrlListBinding)
            {
                return ((CtrlListBinding) m_control).SourceAttributeDef;
            }

            if (m_isTreeAttributeExpr)
            {
                return GetTableAttributeDef();
            }

            return null;
        }

        /// <summary>
        /// Serves RowDataRowset and TableColumnRow. A successful Bind sets the tree attribute flag
        /// for both, so the final warning branch is only reached otherwise.
        /// </summary>
        private bool EvaluateControlRowValue(out object retVal)
        {
            bool useOfflineEvaluation = false;
            RTExpression parent = Parent as RTExpression;
            if (parent != null)
            {
                useOfflineEvaluation = parent.UseOfflineEvaluation;
            }

            if (m_isTreeAttributeExpr)
            {
                if (useOfflineEvaluation)
                {
                    retVal = string.Empty;
                    return true;
                }

                return EvaluateTableAttributeValue(out retVal);
            }

            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, Value);
            return false;
        }

        /// <summary>
        /// When ShouldUseNodeIdForAttribute holds, the value is read with the dynamic column's node
        /// id. It is then normalized with the definition's data type. Without a definition, the
        /// warning names both the attribute id and the tree binding id.
        /// </summary>
        private bool EvaluateTableAttributeValue(out object retVal)
        {
            string attributeId = TreeAttributeId;

            AttributeDef attrDef = GetTableAttributeDef();
            if (attrDef != null)
            {
                string cellValue;
                if (ShouldUseNodeIdForAttribute)
                    cellValue = TreeBinding.GetAttributeValue(TreeNodeId, attributeId);
                else
                    cellValue = TreeBinding.GetAttributeValue(attributeId);
                cellValue = CellValueHelper.GetUSString(cellValue, attrDef.DataType, attributeId);

                retVal = CellValueHelper.GetCellValueFromBinding(cellValue);
                return true;
            }

            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableAttributeExpressionPart,
                                                    attributeId, TreeBinding.Id);
            return false;
        }

        /// <summary>
        /// Only hierarchical bindings yield a count. In offline evaluation the result is an empty
        /// string rather than the boxed RowCount.
        /// </summary>
        private bool EvaluateControlRowCount(out object retVal)
        {
            bool useOfflineEvaluation = false;
            RTExpression parent = Parent as RTExpression;
            if (parent != null)
            {
                useOfflineEvaluation = parent.UseOfflineEvaluation;
            }

            if (m_control is CtrlHierBinding)
            {
                if (useOfflineEvaluation)
                {
                    retVal = string.Empty;
                }
                else
                {
                    retVal = TreeBinding.RowCount;
                }
                return true;
            }

            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, Value);
            return false;
        }

        public override bool EvaluateValue(out object retVal)
        {
            // retVal stays null for non-binding parts and unbound controls, which return false
            // early.
            retVal = null;

            if (Type != PartType.Binding)
            {
                return false;
            }

            if (m_control == null)
            {
                return false;
            }

            // These cases mirror those in Bind. RowAttrRowset is bound as a dynamic column but
            // evaluated as a hint, and HintValueRow likewise goes to the hint path.
            switch (Syntax)
            {
                case SyntaxType.RowCountRowset:
                    return EvaluateControlRowCount(out retVal);
                case SyntaxType.ValueRowset:
                    return EvaluateControlValue(out retVal);
                case SyntaxType.RowDataRowset:
                case SyntaxType.TableColumnRow:
                    return EvaluateControlRowValue(out retVal);
                case SyntaxType.HintValueRowset:
                case SyntaxType.RowAttrRowset:
                case SyntaxType.HintValueRow:
                    return EvaluateControlHintValue(out retVal);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Assumes at least two non-empty particles. The first particle is the table id. The second
        /// is the attribute id only when wrapped in brackets, otherwise null. The first particle
        /// ending in '*' gives the node definition without its star. For example, particles "emp",
        /// "[Name]", "Dept*" give table emp, attribute Name and node Dept.
        /// </summary>
        public override DynamicColumnProperties GetDynamicColumnProperties()
        {
            if (m_dynamicColumnProperties != null)
            {
                return m_dynamicColumnProperties;
            }

            string tableId = Particles[0];
            string attrId = Particles[1];
            // trim off surrounding [] (since they are added by expression parser)
            if (attrId[0] == '[' && attrId[attrId.Length - 1] == ']')
            {
                attrId = attrId.Substring(1, attrId.Length - 2);
            }
            else
            {
                attrId = null;
            }

            string nodeDef = null;
            foreach (string item in this.Particles)
            {
                if (item[item.Length - 1] == '*')
                {
                    nodeDef = item.Substring(0, item.Length - 1);
                    break;
                }
            }

            m_dynamicColumnProperties = new DynamicColumnProperties(tableId, attrId, nodeDef, null);
            return m_dynamicColumnProperties;
        }

        #endregion

        #region Binding

        /// <summary>
        /// Requires, in order: the part sits in a column, the control is hierarchical, it is that
        /// column's table tree binding, and the column is dynamic. Each failure is logged verbosely
        /// and throws the same bind exception.
        /// </summary>
        private void BindDynamicColumn()
        {
            RTColumn column = ((RTExpression) Parent).ColumnComponent;
            if (column == null)
            {
                Logger.CommonLogger.LogVerbose(
                    "only valid in column: {0}",
                    Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            if (!(m_control is CtrlHierBinding))
            {
                // m_control might be a CtrlAttrsBinding
                // (if unbound tree, for example)
                Logger.CommonLogger.LogVerbose(
                    "tree binding expected: {0}",
                    Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            if (!m_control.Id.Equals(column.BaseTable.TreeBinding.Id))
            {
                Logger.CommonLogger.LogVerbose(
                    "incorrect dynamic column table: {0}",
                    Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            DynamicColumnProperties props = column.DynamicProperties;
            if (props == null)
            {
                Logger.CommonLogger.LogVerbose(
                    "only valid in dynamic column: {0}",
                    Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            // The attribute id comes from the column's dynamic properties, not from the particles;
            // the particles take part only through the BaseMatches check below.
            m_isTreeAttributeExpr = true;
            m_treeAttrId = props.AttributeId;

            if (string.IsNullOrEmpty(m_treeAttrId))
            {
                Logger.CommonLogger.LogVerbose(
                    "no dynamic attribute ID specified");
                throw new RTErrors.BindExpressionPartException(Value);
            }

            // For tree attributes, make sure the expression
            // for this query row matches the DynamicColumnProperties
            // of the column we are currently being displayed in!
            if (!props.BaseMatches(this.GetDynamicColumnProperties()))
            {
                Logger.CommonLogger.LogVerbose(
                    "dynamic column properties do not match: {0}",
                    Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            // Only RowDataRowset parts in a writable table become writable; RowAttrRowset parts
            // always stay read-only.
            if ((Syntax == SyntaxType.RowDataRowset)
                && (!column.BaseTable.ReadOnly))
            {
                m_readOnly = false;
            }
        }

        /// <summary>
        /// For a hierarchical binding, the third particle names the tree attribute whose definition
        /// supplies the hints; other bindings use their own definition through GetAttributeDef.
        /// Hint parts stay read-only.
        /// </summary>
        private void BindControlHintValue()
        {
            if (m_control is CtrlHierBinding)
            {
                m_isTreeAttributeExpr = true;
                m_treeAttrId = Particles[2];
            }
        }

        /// <summary>
        /// Nothing to configure: the count is read from the control found in Bind, and the part
        /// stays read-only.
        /// </summary>
        private static void BindControlRowCount()
        {
            // no-op
        }

        /// <summary>
        /// On a hierarchical binding, the second particle is the attribute id and writability
        /// follows the enclosing table, if there is one. An attribute binding is always writable.
        /// Any other binding, such as a list binding, stays read-only.
        /// </summary>
        private void BindControlValue()
        {
            if (m_control is CtrlHierBinding)
            {
                m_isTreeAttributeExpr = true;
                m_treeAttrId = Particles[1];

                RTBaseTable tableComponent = ((RTExpression)Parent).BaseTable;
                if ((tableComponent != null)
                    && (!tableComponent.ReadOnly))
                {
                        m_readOnly = false;
                }
            }
            else if (m_control is CtrlAttrsBinding)
            {
                m_readOnly = false;
            }
        }

        /// <summary>
        /// Any control id in the expression is ignored; the enclosing table's tree binding is used
        /// with the second particle as attribute id. Outside a table the part throws.
        /// </summary>
        private void BindControlRowValue()
        {
            RTBaseTable table = ((RTExpression)Parent).BaseTable;
            if (table == null)
            {
                Logger.CommonLogger.LogVerbose(
                    "only valid in table: {0}",
                    Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            m_control = table.TreeBinding;
            m_isTreeAttributeExpr = true;
            m_treeAttrId = Particles[1];

            if (!table.ReadOnly)
            {
                m_readOnly = false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// With a node id the definition is looked up in that node; otherwise it is found by
        /// attribute id alone, and the returned node name is discarded.
        /// </summary>
        private AttributeDef GetTableAttributeDef()
        {
            if (ShouldUseNodeIdForAttributeDef)
                return TreeBinding.GetAttributeDef(TreeNodeId, TreeAttributeId);
            else
            {
                string outNodeName;
                return TreeBinding.GetAttributeDef(TreeAttributeId, out outNodeName);
            }
        }

        /// <summary>
        /// Null when the bound control is not a CtrlHierBinding.
        /// </summary>
        private CtrlHierBinding TreeBinding
        {
            get
            {
                return (m_control as CtrlHierBinding);
            }
        }

        /// <summary>
        /// Reads the cached dynamic column properties, so the first use parses the particles.
        /// </summary>
        private string TreeNodeId
        {
            get
            {
                return this.GetDynamicColumnProperties().NodeId;
            }
        }

        private bool ShouldUseNodeIdForAttribute
        {
            get
            {
                if (!m_isShouldUseNodeIdForAttributeCached)
                {
                    // only use TreeNodeId If it is specified in the expression, and the syntax is attribute based
                    m_shouldUseNodeIdForAttribute = ((Syntax == SyntaxType.RowDataRowset) && !string.IsNullOrWhiteSpace(TreeNodeId));
                    m_isShouldUseNodeIdForAttributeCached = true;
                }
                return m_shouldUseNodeIdForAttribute;
            }
        }

        private bool ShouldUseNodeIdForAttributeDef
        {
            get
            {
                if (!m_isShouldUseNodeIdForAttributeDefCached)
                {
                    // RowAttrRowset hint parts also look up definitions by node id, although they
                    // never read or write values through it.
                    m_shouldUseNodeIdForAttributeDef = ((Syntax == SyntaxType.RowDataRowset)
                                || (Syntax == SyntaxType.RowAttrRowset))
                                && !string.IsNullOrWhiteSpace(TreeNodeId);
                    m_isShouldUseNodeIdForAttributeDefCached = true;
                }
                return m_shouldUseNodeIdForAttributeDef;
            }
        }

        /// <summary>
        /// A hint needs a row only when it is a custom property whose value is a non-literal
        /// expression. Labels, reserved hints, unknown attributes, and missing or literal custom
        /// values do not.
        /// </summary>
        private bool IsHintRowSpecific()
        {
            string hintName = GetHintName();
            if (string.IsNullOrEmpty(hintName))
            {
                return false;
            }

            if (ExpressionPart.IsReservedHint(hintName))
            {
                return false;
            }

            AttributeDef attrDef = GetAttributeDef();
            if (attrDef == null)
            {
                return false;
            }

            string hintValue = GetCustomHint(attrDef, hintName);
            if (hintValue == null)
            {
                return false;
            }

            // literal expressions do not require row info
            RTExpression parent = Parent as RTExpression;
            return !new RTStringExpression(parent.RuntimeWorksheet, parent.Owner,
                                           new StringExpression(hintValue)).IsLiteralExpression;
        }

        #endregion

        /// <summary>
        /// Used only to determine if this expression part requires a
        /// row-specific evaluation during cache layering.
        /// </summary>
        /// <returns><code>true</code> if this expression part requires
        /// evaluation in the context of a specific row in the ADFm
        /// tree binding.</returns>
        internal bool IsRowSpecific()
        {
            // Value-reading syntaxes always count as row-specific, including ValueRowset on a
            // plain attribute binding. Hint syntaxes defer to IsHintRowSpecific, and
            // HintValueRowset and RowCountRowset fall through to false.
            switch (Syntax)
            {
                case SyntaxType.TableColumnRow :
                    return true;

                case SyntaxType.RowDataRowset :
                    return true;

                case SyntaxType.ValueRowset :
                    return true;

                case SyntaxType.RowAttrRowset :
                case SyntaxType.HintValueRow :
                    return IsHintRowSpecific();

                default:
                    return false;
            }
        }
    }
}
