/*
 * Resolves one binding expression part against the worksheet's binding container. Bind looks up
 * the control binding named by the first particle, except for list-select parts, which take the
 * enclosing table's binding. It then dispatches on the syntax to a specialization that sets
 * whether the part addresses a table attribute, which attribute id, and whether writes are
 * allowed. EvaluateValue dispatches on the same syntax to produce a value, row count or hint. On a
 * mismatch it returns false with a formatted warning text. SetValue and DataType reuse that state,
 * so Bind must run before them.
 */
using System;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using DataManagerDataType = oracle.adf.client.windows.datamanager.DataType;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    // Sub-kind of expression part.
    internal sealed class RTExpressionPartADFmBinding : RTExpressionPart, IBindable
    {
        public RTExpressionPartADFmBinding(ExpressionPart copy)
            : base(copy)
        {
        }

        /// <summary>
        /// Fixed strings returned by GetDataTypeValue for the dataType hint; several data manager
        /// types collapse onto one string.
        /// </summary>
        const String DataTypeHintOther = "other";
        const String DataTypeHintString = "string";
        const String DataTypeHintNumber = "number";
        const String DataTypeHintDate = "date";
        const String DataTypeHintBoolean = "boolean";

        /// <summary>
        /// Null until Bind succeeds; list-select parts replace the looked-up binding with the
        /// enclosing table's binding.
        /// </summary>
        private ControlBinding m_control;

        /// <summary>
        /// When true, m_control is used as a CtrlRangeBinding and m_tableAttrId names the attribute
        /// read or written on it.
        /// </summary>
        private bool m_isTableAttributeExpr;

        private String m_tableAttrId;

        /// <summary>
        /// Starts true and Bind resets it to true; only the Bind specializations clear it, so an
        /// unbound part refuses SetValue.
        /// </summary>
        private bool m_readOnly = true;

        /// <summary>
        /// Lazily filled by DataType and cleared by Bind.
        /// </summary>
        private String m_dataType;

        /// <summary>
        /// Built once from the particles by GetDynamicColumnProperties and kept across rebinds,
        /// since Bind does not reset it.
        /// </summary>
        private DynamicColumnProperties m_dynamicColumnProperties;

        /// <summary>
        ///  Set the value bound to the expression part. Fails if the expression part is read-only.
        ///  For a table attribute expression, the attribute of the current table row is updated;
        ///  otherwise the value of the attribute binding is updated.
        /// </summary>
        /// <param name="value">The new value.</param>
        /// <param name="onlyIfChanged">Only set the value if it differs from the current one.</param>
        /// <returns>The result of the binding's update.</returns>
        internal bool SetValue(String value, bool onlyIfChanged)
        {
            // Checked before any cast, so a part that was never bound, or was bound read-only,
            // throws instead of touching m_control.
            if (m_readOnly)
            {
                throw new RTErrors.CannotSetReadOnlyExpressionException();
            }
            if (m_isTableAttributeExpr)
            {
                // Writes go to the attribute id on the range binding rather than to the binding
                // itself; the result is whatever the binding reports.
                CtrlRangeBinding tableBinding = (CtrlRangeBinding)m_control;
                return tableBinding.SetAttributeValue(m_tableAttrId, value, onlyIfChanged);
            }
            // The only writable non-table parts come from BindControlValue's attribute-binding
            // branch, so this cast matches how the part was bound.
            CtrlAttrsBinding ctrlAttrsBinding = (CtrlAttrsBinding)m_control;
            return ctrlAttrsBinding.SetValue(value, onlyIfChanged);
        }

        /// <summary>
        /// Bind expression part to associated control binding.
        /// </summary>
        public void Bind()
        {
            // reset state
            m_control = null;
            // Clearing every field first keeps a rebind from inheriting an earlier table attribute
            // id, data type cache or write permission.
            m_isTableAttributeExpr = false;
            m_tableAttrId = null;
            m_readOnly = true;
            m_dataType = null;

            // List-select parts skip the lookup because BindControlRowValue takes the binding from
            // the enclosing table instead of from particle 0.
            if (this.Syntax != ExpressionPart.SyntaxType.BindingsRowValue)
            {
                // The first particle names the control; a missing control raises an exception
                // carrying the part's text.
                m_control = ((RTExpression)Parent).DIWorksheet.BindingContainer.FindControlBinding(Particles[0]);
                if (m_control == null)
                {
                    throw new RTErrors.ExpressionControlNotFoundException(Value);
                }
            }

            switch (Syntax)
            {
                case ExpressionPart.SyntaxType.BindingsValue:
                    BindControlValue();
                    break;

                case ExpressionPart.SyntaxType.BindingsRowValue:
                    BindControlRowValue();
                    break;

                case ExpressionPart.SyntaxType.BindingsLabel:
                case ExpressionPart.SyntaxType.BindingsHint:
                    BindControlHintValue();
                    break;

                case ExpressionPart.SyntaxType.BindingsListItemCount:
                case ExpressionPart.SyntaxType.BindingsTableRowCount:
                    // Count parts need nothing beyond the lookup; the binding's kind is checked
                    // only when the count is evaluated.
                    BindControlElemCount();
                    break;

                case ExpressionPart.SyntaxType.BindingsDynamicColumnHint:
                case ExpressionPart.SyntaxType.BindingsDynamicColumn:
                    // Dynamic-column and row-popup parts share one binder, which later makes only
                    // the row-popup kind writable.
                    BindDynamicColumn();
                    break;

                default:
                    // should never happen
                    throw new RTErrors.BindExpressionPartException(Value);
            }
        }

        /**
         * Is expression for read-only binding?
         */
        public bool ReadOnly
        {
            get { return m_readOnly; }
        }

        /** The datatype value - may be null */
        public string DataType
        {
            get
            {
                // Only value-like syntaxes have a data type; hint, count and dynamic-column parts
                // always report null.
                if (this.Syntax != ExpressionPart.SyntaxType.BindingsValue && this.Syntax != ExpressionPart.SyntaxType.BindingsRowValue && this.Syntax != ExpressionPart.SyntaxType.BindingsDynamicColumn)
                {
                    return null;
                }
                // A null result is not cached, so a part whose attribute cannot be resolved
                // repeats the lookup on every read.
                if (m_dataType != null)
                {
                    return m_dataType;
                }
                if (m_isTableAttributeExpr)
                {
                    CtrlRangeBinding ctrlTableBinding = (CtrlRangeBinding)m_control;
                    // A table attribute id unknown to the range binding leaves the data type null.
                    AttributeDef attrDef = ctrlTableBinding.GetAttributeDef(m_tableAttrId);
                    if (attrDef != null)
                    {
                        m_dataType = attrDef.DataType;
                    }
                }
                else if (m_control is CtrlAttrsBinding)
                {
                    m_dataType = (((CtrlAttrsBinding)m_control).DataType);
                }
                return m_dataType;
            }
        }



        /** The table attribute ID associated with an expression part */
        public String TableAttributeId
        {
            get { return m_tableAttrId; }
        }

        /// <summary>
        /// The control binding for the expression part
        /// </summary>
        public ControlBinding ControlBinding
        {
            get { return m_control; }
        }

        /// <summary>
        /// Is the iBindable bound to a particular control
        /// </summary>
        /// <param name="ctrlId">Id of control.</param>
        public bool IsBoundToControl(string ctrlId)
        {
            // An unbound part matches no id.
            if (m_control == null)
            {
                return false;
            }
            if (!m_isTableAttributeExpr)
            {
                // Table attribute parts compare the attribute id, not the binding's id: for
                // ${treeBind.attrs[COL_ID]} this matches "COL_ID" and not "treeBind".
                return m_control.Id.Equals(ctrlId);
            }
            return m_tableAttrId.Equals(ctrlId);
        }

        // Evaluate the expression using the supplied source to resolve expression values.
        // Returns false if association not found.
        private bool EvaluateControlValue(out object retVal)
        {
            // Defaults to online evaluation when the parent is not an RTExpression; offline mode
            // returns empty strings instead of reading bound data.
            bool useOfflineEvaluation = false;
            RTExpression parent = Parent as RTExpression;
            if (parent != null)
            {
                useOfflineEvaluation = parent.UseOfflineEvaluation;
            }

            if (m_control is CtrlAttrsBinding)
            {
                if (useOfflineEvaluation)
                {
                    // do not evaluate controls that are bound to data
                    retVal = string.Empty;
                }
                else
                {
                    CtrlAttrsBinding ctrlAttrsBinding = (CtrlAttrsBinding)m_control;
                    // The attribute value is first rendered as a US-format string for its data
                    // type, then turned into a cell value.
                    string attrValueToEvaluate = CellValueHelper.GetUSString(ctrlAttrsBinding.Value, ctrlAttrsBinding.DataType);
                    retVal = CellValueHelper.GetCellValueFromBinding(attrValueToEvaluate);
                }

                return true;
            }

            // List bindings yield the current row's value as a US-format string, without the
            // cell-value conversion the attribute branch applies.
            if (m_control is CtrlListBinding)
            {
                if (useOfflineEvaluation)
                {
                    // do not evaluate controls that are bound to data
                    retVal = string.Empty;
                    return true;
                }

                CtrlListBinding ctrlListBinding = m_control as CtrlListBinding;
                // A current row outside [0, RowCount), such as -1 or any row when RowCount is 0,
                // yields an empty string.
                if (ctrlListBinding.CurrentRow < 0 || ctrlListBinding.CurrentRow >= ctrlListBinding.RowCount)
                {
                    retVal = string.Empty;
                }
                else
                {
                    retVal = CellValueHelper.GetUSString(ctrlListBinding.CurrentValue, ctrlListBinding.DataType);
                }

                return true;
            }

            // Reached for range-binding parts that were bound as table attributes.
            if (m_isTableAttributeExpr)
            {
                if (useOfflineEvaluation)
                {
                    // do not evaluate controls that are bound to data
                    retVal = string.Empty;
                    return true;
                }

                CtrlRangeBinding tableAssoc = m_control as CtrlRangeBinding;
                return EvaluateTableColumnValue(tableAssoc, m_tableAttrId, out retVal);
            }

            // Any other binding shape fails, returning a warning that names the part.
            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, new object[] { Value });
            return false;
        }

        /// <summary>
        /// Resolves the attribute definition for the bound control, then picks the hint named by
        /// the particles; names compare case-insensitively and a missing name means the label.
        /// </summary>
        private bool EvaluateControlHintValue(out object retVal)
        {
            String hintName = GetHintName();
            AttributeDef attrDef = GetAttributeDef();

            // Without an attribute definition no hint can be answered, so the part fails with a
            // warning.
            if (attrDef == null)
            {
                retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, new object[] { Value });
                return false;
            }
            if (hintName == null)
            {
                retVal = attrDef.Label;
                return true;
            }
            if (hintName.Equals("label", System.StringComparison.OrdinalIgnoreCase))
            {
                retVal = attrDef.Label;
                return true;
            }
            if (hintName.Equals("mandatory", System.StringComparison.OrdinalIgnoreCase))
            {
                retVal = attrDef.Mandatory;
                return true;
            }
            if (hintName.Equals("updateable", System.StringComparison.OrdinalIgnoreCase))
            {
                // Updateable and readOnly depend on the current table and column context, not only
                // on the attribute definition.
                retVal = GetCurrentUpdateableValue(attrDef);
                return true;
            }
            if (hintName.Equals("readOnly", System.StringComparison.OrdinalIgnoreCase))
            {
                retVal = !GetCurrentUpdateableValue(attrDef);
                return true;
            }
            if (hintName.Equals("dataType", System.StringComparison.OrdinalIgnoreCase))
            {
                retVal = GetDataTypeValue(attrDef);
                return true;
            }

            // An unrecognized hint name fails with the same warning as a missing attribute
            // definition.
            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, new object[] { Value });
            return false;
        }

        /// <summary>
        /// Maps the attribute's Java class name to one of five hint strings; for example Decimal
        /// gives "number" and DateTime gives "date". Any other enum value throws.
        /// </summary>
        private static string GetDataTypeValue(AttributeDef attrDef)
        {
            DataManagerDataType type = DataUtils.GetTypeFromJavaClass(attrDef.DataType);
            switch (type)
            {
                case DataManagerDataType.Unknown: return DataTypeHintOther;
                case DataManagerDataType.String: return DataTypeHintString;
                case DataManagerDataType.DateNoTime:
                case DataManagerDataType.DateTime: return DataTypeHintDate;
                case DataManagerDataType.Double:
                case DataManagerDataType.Decimal:
                case DataManagerDataType.Long: return DataTypeHintNumber;
                case DataManagerDataType.Boolean: return DataTypeHintBoolean;
                default: throw new System.ArgumentOutOfRangeException("attrDef");
            }
        }

        /// <summary>
        /// Turns the attribute's updateable rule into a yes or no for this part's context. WhileNew
        /// answers the same as Never. CreateOnly is true only for a table attribute part inside a
        /// column whose row mode is InsertOnly.
        /// </summary>
        private bool GetCurrentUpdateableValue(AttributeDef attrDef)
        {
            switch (attrDef.Updateable)
            {
                case AttributeDef.UpdateableType.Never:
                    // Never updatable
                    return false;
                case AttributeDef.UpdateableType.Always:
                    // Always updatable
                    return true;
                case AttributeDef.UpdateableType.WhileNew:
                    // Never updatable
                    return false;
                case AttributeDef.UpdateableType.CreateOnly:
                    // Not updatable unless it's a table column rendered in a new row
                    if (!m_isTableAttributeExpr)
                    {
                        return false;
                    }
                    // A part outside a column has no column component and therefore reports not
                    // updatable.
                    RTColumn columnAssoc = ((RTExpression)Parent).ColumnComponent;
                    if (columnAssoc != null)
                    {
                        RTTableComponent.RowMode rowMode = columnAssoc.RowMode;
                        if (rowMode == RTTableComponent.RowMode.InsertOnly)
                        {
                            // new row
                            return true;
                        }
                        return false;
                    }
                    return false;
                default:
                    throw new System.ArgumentOutOfRangeException("attrDef");
            }

        }

        /// <summary>
        /// Picks the attribute definition by binding kind: an attribute binding's own, a list
        /// binding's source attribute, or the range binding's definition for m_tableAttrId. Any
        /// other shape gives null.
        /// </summary>
        private AttributeDef GetAttributeDef()
        {
            if (m_control is CtrlAttrsBinding)
            {
                return ((CtrlAttrsBinding)m_control).AttributeDef;
            }
            if (m_control is CtrlListBinding)
            {
                return ((CtrlListBinding)m_control).SourceAttributeDef;
            }

            if (m_isTableAttributeExpr)
            {
                CtrlRangeBinding tableAssoc = m_control as CtrlRangeBinding;
                return tableAssoc.GetAttributeDef(m_tableAttrId);
            }
            return null;
        }

        /// <summary>
        /// Derives the hint name from the particle layout. Plain hint syntax always means "label".
        /// A popup hint with three particles uses the third. Otherwise "hints" as the second of
        /// four particles selects the fourth, and "hints" as the third of five selects the fifth;
        /// any other layout gives null.
        /// </summary>
        private string GetHintName()
        {
            if (this.Syntax == ExpressionPart.SyntaxType.BindingsLabel)
            {
                return "label";
            }
            if (this.Syntax == ExpressionPart.SyntaxType.BindingsHint && Particles.Length == 3)
            {
                return Particles[2];
            }
            if (Particles.Length == 4)
            {
                if (Particles[1].Equals("hints", System.StringComparison.OrdinalIgnoreCase))
                {
                    return Particles[3];
                }
            }

            if (Particles.Length == 5)
            {
                if (Particles[2].Equals("hints", System.StringComparison.OrdinalIgnoreCase))
                {
                    return Particles[4];
                }
            }
            return null;
        }


        /// <summary>
        /// Row values exist only for table attribute parts; anything else fails with a warning.
        /// </summary>
        private bool EvaluateControlRowValue(out object retVal)
        {
            bool useOfflineEvaluation = false;
            RTExpression parent = Parent as RTExpression;
            if (parent != null)
            {
                useOfflineEvaluation = parent.UseOfflineEvaluation;
            }

            if (m_isTableAttributeExpr)
            {
                if (useOfflineEvaluation)
                {
                    // do not evaluate controls that are bound to data
                    retVal = string.Empty;
                    return true;
                }

                CtrlRangeBinding tableAssoc = m_control as CtrlRangeBinding;
                return EvaluateTableColumnValue(tableAssoc, m_tableAttrId, out retVal);
            }
            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, new object[] { Value });
            return false;
        }

        /// <summary>
        /// Reads the named attribute from the range binding and converts it like an attribute
        /// binding's value. A missing attribute definition fails with a warning naming both the
        /// column and the table.
        /// </summary>
        private bool EvaluateTableColumnValue(CtrlRangeBinding table, string colId, out object retVal)
        {
            AttributeDef attrDef = table.GetAttributeDef(colId);
            if (attrDef != null)
            {
                string attrValueToEvaluate = CellValueHelper.GetUSString(table.GetAttributeValue(colId), attrDef.DataType);
                retVal = CellValueHelper.GetCellValueFromBinding(attrValueToEvaluate);
                return true;
            }
            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidTableAttributeExpressionPart, new object[] { colId, table.Id });
            return false;
        }

        /// <summary>
        /// Serves both count syntaxes: a list binding or a range binding reports its RowCount,
        /// offline mode gives an empty string, and any other binding kind fails.
        /// </summary>
        private bool EvaluateControlElemCount(out object retVal)
        {
            bool useOfflineEvaluation = false;
            RTExpression parent = Parent as RTExpression;
            if (parent != null)
            {
                useOfflineEvaluation = parent.UseOfflineEvaluation;
            }

            if (m_control is CtrlListBinding)
            {
                if (useOfflineEvaluation)
                {
                    // do not evaluate controls that are bound to data
                    retVal = string.Empty;
                }
                else
                {
                    // The count is returned boxed as the binding's RowCount, not converted to a
                    // string.
                    retVal = ((CtrlListBinding)m_control).RowCount;
                }

                return true;
            }

            if (m_control is CtrlRangeBinding)
            {
                if (useOfflineEvaluation)
                {
                    // do not evaluate controls that are bound to data
                    retVal = string.Empty;
                }
                else
                {
                    retVal = ((CtrlRangeBinding)m_control).RowCount;
                }

                return true;
            }

            retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidControlBindingExpressionPart, new object[] { Value });
            return false;
        }










        public override bool EvaluateValue(out object retVal)
        {
            // Set first so every early return leaves a null value.
            retVal = null;

            // this expression part type has no static value
            if (Type != PartType.ControlBinding)
            {
                return false;
            }

            // Evaluation before a successful Bind returns false.
            if (m_control == null)
            {
                return false;
            }

            switch (Syntax)
            {
                case ExpressionPart.SyntaxType.BindingsListItemCount:
                    return EvaluateControlElemCount(out retVal);

                case ExpressionPart.SyntaxType.BindingsTableRowCount:
                    return EvaluateControlElemCount(out retVal);

                case ExpressionPart.SyntaxType.BindingsValue:
                    return EvaluateControlValue(out retVal);

                case ExpressionPart.SyntaxType.BindingsDynamicColumn:
                case ExpressionPart.SyntaxType.BindingsRowValue:
                    return EvaluateControlRowValue(out retVal);

                case ExpressionPart.SyntaxType.BindingsLabel:
                // Dynamic-column parts are evaluated as hints; since their syntax is neither hint
                // form, only the four- and five-particle layouts name a hint, and otherwise the
                // label is returned.
                case ExpressionPart.SyntaxType.BindingsDynamicColumnHint:
                case ExpressionPart.SyntaxType.BindingsHint:
                    return EvaluateControlHintValue(out retVal);

                default:
                    // should never happen
                    return false;
            }
        }

        /// <summary>
        /// Parses this part's particles once and caches the result. Particle 0 is the attribute id.
        /// Particle 1 loses its square brackets to become the default id. The first particle ending
        /// in '*' gives the wildcard prefix without the star. For example {"X", "[D]", "P*"} gives
        /// "X", "D", "P". At least two non-empty particles are assumed.
        /// </summary>
        public override DynamicColumnProperties GetDynamicColumnProperties()
        {
            if (m_dynamicColumnProperties != null)
            {
                return m_dynamicColumnProperties;
            }

            String dynamicAttributeIdString = Particles[0];
            string defaultIdWithBrackets = Particles[1];
            string defaultId = null;

            // Without both brackets the default id stays null.
            if (defaultIdWithBrackets[0] == '[' && defaultIdWithBrackets[defaultIdWithBrackets.Length - 1] == ']')
            {
                defaultId = defaultIdWithBrackets.Substring(1, defaultIdWithBrackets.Length - 2);
            }

            string wildcardPrefix = null;

            // The scan includes particles 0 and 1, and the first match wins.
            foreach (string particle in Particles)
            {
                if (particle[particle.Length - 1] == '*')
                {
                    wildcardPrefix = particle.Substring(0, particle.Length - 1);
                    break;
                }
            }

            m_dynamicColumnProperties = new DynamicColumnProperties(dynamicAttributeIdString, defaultId, wildcardPrefix, null);
            return m_dynamicColumnProperties;
        }

        #region Binding specializations


        #region DynamicColumn


        /// <summary>
        /// Checks in order that the part sits in a column, is bound to a range binding, that this
        /// binding is the column's table binding, and that the column has dynamic properties. It
        /// then checks that the attribute id is non-empty and that the properties match. Each
        /// failure logs the reason and throws.
        /// </summary>
        private void BindDynamicColumn()
        {
            RTExpression parentExpression = (RTExpression)this.Parent;
            RTColumn columnAssoc = parentExpression.ColumnComponent;
            if (columnAssoc == null)
            {
                // only valid in columns
                Logger.CommonLogger.LogVerbose("only valid in column: {0}", Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            if (!(m_control is CtrlRangeBinding))
            {
                // tree binding is expected
                Logger.CommonLogger.LogVerbose("tree binding expected: {0}", Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }
            if (!m_control.Id.Equals(columnAssoc.Table.TableBinding.Id))
            {
                // incorrect table
                Logger.CommonLogger.LogVerbose("incorrect dynamic column table: {0}", Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }
            DynamicColumnProperties dynamicProperties = columnAssoc.DynamicProperties;
            if (dynamicProperties == null)
            {
                // only valid in dynamic column
                Logger.CommonLogger.LogVerbose("only valid in dynamic column: {0}", Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            // by default the dynamic column is read-only
            m_isTableAttributeExpr = true;
            // The attribute comes from the column's dynamic properties, not from this part's
            // particles.
            m_tableAttrId = dynamicProperties.attributeId;
            if (string.IsNullOrEmpty(m_tableAttrId))
            {
                // dynamic attribute ID was not specified
                Logger.CommonLogger.LogVerbose("no dynamic attribute ID specified");
                throw new RTErrors.BindExpressionPartException(Value);
            }

            // Compares the column's dynamic properties with those parsed from this part's own
            // particles.
            if (!dynamicProperties.BaseMatches(GetDynamicColumnProperties()))
            {
                // column properties do not match
                Logger.CommonLogger.LogVerbose("dynamic column properties do not match: {0}", Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            // Only row-popup parts in a writable table become writable; dynamic-column parts stay
            // read-only.
            if (this.Syntax == ExpressionPart.SyntaxType.BindingsDynamicColumn && !columnAssoc.Table.ReadOnly)
            {
                m_readOnly = false;
            }
        }
        #endregion

        #region ElemCount


        /// <summary>
        /// For a range binding the attribute id is particle 2. Other bindings stay non-table and
        /// read-only, and GetAttributeDef resolves their definition at evaluation time.
        /// </summary>
        private void BindControlHintValue()
        {
            if (m_control is CtrlRangeBinding)
            {
                m_isTableAttributeExpr = true;

                // ${listBind.attrs[ATTR_ID].label}
                m_tableAttrId = Particles[2];
            }
        }

        private void BindControlElemCount()
        {
        }
        #endregion

        #region ControlValue
        /// <summary>
        /// A range binding becomes a table attribute part using particle 1. It is writable only
        /// inside a table component that is not read-only. An attribute binding is always writable,
        /// and any other binding stays read-only.
        /// </summary>
        private void BindControlValue()
        {
            if (m_control is CtrlRangeBinding)
            {
                m_isTableAttributeExpr = true;

                // particles are treeBind, colId
                // i.e. ${treeBind.attrs[COL_ID]}
                m_tableAttrId = Particles[1];
                RTTableComponent nodeDefAssoc = ((RTExpression)Parent).TableComponent;

                // Outside any table component the part quietly stays read-only; only a read-only
                // table is logged.
                if (nodeDefAssoc != null)
                {
                    if (!nodeDefAssoc.ReadOnly)
                    {
                        m_readOnly = false;
                    }
                    else
                    {
                        // invalid context for this expression part
                        Logger.CommonLogger.LogVerbose("use of expression part in inappropriate context - " + Value);
                    }
                }
            }
            else if (m_control is CtrlAttrsBinding)
            {
                m_readOnly = false;
            }
        }
        #endregion

        #region ListSelect
        private void BindControlRowValue()
        {

            // Requires an enclosing table; the table's binding replaces any control lookup, and
            // particle 1 names the attribute.
            RTTableComponent tableAssoc = ((RTExpression)Parent).TableComponent;
            if (tableAssoc == null)
            {
                // attribute can only be bound within table and table columns
                Logger.CommonLogger.LogVerbose("only valid in table: " + Value);
                throw new RTErrors.BindExpressionPartException(Value);
            }

            m_control = tableAssoc.TableBinding;
            m_isTableAttributeExpr = true;

            // particles are listBind, attrId
            // i.e. ${listBind.attrs[ATTR_ID]}
            m_tableAttrId = Particles[1];
            if (!tableAssoc.ReadOnly)
            {
                // Writability follows the table component's own read-only flag.
                m_readOnly = false;
            }
        }
        #endregion
        #endregion
    }
}
