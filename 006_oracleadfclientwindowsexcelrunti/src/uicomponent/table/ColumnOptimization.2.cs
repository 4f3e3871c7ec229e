/*
 * Caches, for one table column, the facts that can stay the same across rows: whether the value,
 * cell style, read-only state and list constraint depend on the row, plus their constant values
 * when they do not. Callers can then reuse these facts instead of re-evaluating expressions for
 * every row. Each fact is computed on the first read of its property, guarded by a matching
 * checked flag, and later reads return the stored field. Setting Subcomponent clears the value,
 * list and read-only flags so they are recomputed against the new subcomponent, while the style,
 * insert-component and validation results stay cached. Style, Value and ReadOnly first call their
 * row-specific check, which fills the cached constant they return.
 */
using System;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.validation;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    internal sealed class ColumnOptimization
    {
        #region Fields and Constructors

        /// <summary>
        /// Each *Checked flag marks that the fields declared after it hold a computed result; while
        /// a flag is false, the next read of the matching property recomputes those fields.
        /// </summary>
        private bool m_valueChecked;
        private string m_value;
        private bool m_styleChecked;
        private bool m_isStyleRowSpecific;
        private string m_style;
        private bool m_readOnlyChecked;
        private bool m_isReadOnlyRowSpecific;
        private bool m_readOnly;
        private bool m_listChecked;
        private bool m_isList;
        private bool m_isListConstraintRowSpecific;
        private bool m_hasInsertComponentChecked;
        private bool m_hasInsertComponent;
        private bool m_isValidateableChecked;
        private bool m_isValidateable;

        /// <summary>
        /// Starts true, so a column whose subcomponent has no recognized value expression,
        /// including a list, is treated as row specific and Value returns null.
        /// </summary>
        private bool m_isValueRowSpecific = true;
        private RTSubcomponent m_rtSubcomponent;
        private RTColumn m_rtColumn;
        /// <summary>
        /// -1 means the sheet origin column has not been read yet; SheetColumn replaces it on first
        /// use.
        /// </summary>
        private int m_sheetColumn = -1;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="rtColumn">Column to optimize</param>
        public ColumnOptimization(RTColumn rtColumn)
        {
            m_rtColumn = rtColumn;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets/sets column sub component.
        /// with the computed optimization values
        /// </summary>
        public RTSubcomponent Subcomponent
        {
            set
            {
                // Clears only the value, list and read-only caches, which depend on the
                // subcomponent. m_isValueRowSpecific goes back to its true default so that a new
                // subcomponent without a value expression does not keep the old constant.
                m_rtSubcomponent = value; 
                m_valueChecked = false;
                m_isValueRowSpecific = true;
                m_value = null;
                m_listChecked = false;
                m_readOnlyChecked = false;
            }

            get
            {
                // A null field, whether never set or set to null, falls back to the column's own
                // subcomponent and stores it.
                if (m_rtSubcomponent == null)
                {
                    m_rtSubcomponent = m_rtColumn.Subcomponent;
                }
                return m_rtSubcomponent;
            }
        }

        /// <summary>
        /// Checks whether this column has an insert subcomponent.
        /// </summary>
        /// <value><c>true</c> if this instance [has insert component]; otherwise, <c>false</c>.</value>
        public bool HasInsertComponent
        {
            get
            {
                if (!m_hasInsertComponentChecked)
                {
                    m_hasInsertComponentChecked = true;
                    RTSubcomponent insertComponent = m_rtColumn.InsertSubcomponent;
                    if (insertComponent != null)
                    {
                        // Counts as a separate insert component only when it is a different object
                        // from the update subcomponent; a column that uses one subcomponent for
                        // both answers false.
                        m_hasInsertComponent = !ReferenceEquals(insertComponent, m_rtColumn.UpdateSubcomponent);
                    }
                    else
                    {
                        m_hasInsertComponent = false;
                    }
                }
                return m_hasInsertComponent;
            }
        }

        /// <summary>
        /// Gets whether the column uses a list component
        /// </summary>
        public bool IsList
        {
            get
            {
                if (!m_listChecked)
                {
                    // Because the flag is set first, a nested read during the computation returns
                    // the current field value instead of starting the computation again.
                    m_listChecked = true;

                    RTList rtList = Subcomponent as RTList;
                    m_isList = rtList != null;

                    if (m_isList)
                    {
                        // The list constraint varies by row only when the list depends on an LOV
                        // whose owner is a column. A list with no DependsOnLov, or one owned by
                        // something else, gives false.
                        m_isListConstraintRowSpecific =
                            rtList.DependsOnLov != null && rtList.DependsOnLov.Owner is RTColumn;
                    }
                }
                return m_isList;
            }
        }

        /// <summary>
        /// Gets whether the IsList constraint is row specific
        /// </summary>
        public bool IsListConstraintRowSpecific
        {
            get
            {
                if (!IsList) // to avoid consistency issues when a called function is re-entrant
                {
                    return false;
                }

                // Reading IsList first ensures this field has been computed for the current
                // subcomponent.
                return m_isListConstraintRowSpecific;
            }
        }


        /// <summary>
        /// Gets whether the column cell style expression is row specific
        /// </summary>
        public bool IsStyleRowSpecific
        {
            get
            {
                if (!m_styleChecked)
                {
                    m_styleChecked = true;
                    RTStringExpression styleExpr = m_rtColumn.CellStyleExpression;
                    // When the style does not vary per row, its value is read once here and Style
                    // returns it from then on.
                    m_isStyleRowSpecific = styleExpr.IsRowSpecific();
                    if (!m_isStyleRowSpecific)
                    {
                        m_style = styleExpr.Value;
                    }
                }
                return m_isStyleRowSpecific;
            }
        }

        /// <summary>
        /// Gets whether the column value is row specific
        /// </summary>
        public bool IsValueRowSpecific
        {
            get
            {
                if (!m_valueChecked)
                {
                    m_valueChecked = true;

                    // List subcomponents skip this block, which leaves the value marked row
                    // specific.
                    if (!IsList)
                    {
                        RTStringExpression valueExpr = null;
                        // Only output text, input text and input date subcomponents supply a value
                        // expression here; any other type keeps the row-specific default.
                        if (Subcomponent is RTOutputText)
                        {
                            valueExpr = ((RTOutputText)Subcomponent).ValueExpression;
                        }
                        else if (Subcomponent is RTInputText)
                        {
                            valueExpr = ((RTInputText)Subcomponent).ValueExpression;
                        }
						else if (Subcomponent is RTInputDate)
						{
							valueExpr = ((RTInputDate)Subcomponent).ValueExpression;
						}

						if (valueExpr != null)
                        {
                            m_isValueRowSpecific = valueExpr.IsRowSpecific();
                            if (!m_isValueRowSpecific)
                            {
                                m_value = valueExpr.Value;
                            }
                        }
                    }
                }
                return m_isValueRowSpecific;
            }
        }

        /// <summary>
        /// Gets whether the column read only expression is row specific
        /// </summary>
        public bool IsReadOnlyRowSpecific
        {
            get
            {
                if (!m_readOnlyChecked)
                {
                    m_readOnly = false;
                    m_isReadOnlyRowSpecific = false;
                    m_readOnlyChecked = true;
                    // Uses the column's row mode, so a table that disables that mode makes the
                    // column read-only on every row without evaluating the expression.
                    EvaluateRowModeReadOnly(Subcomponent, m_rtColumn.RowMode, out m_readOnly, out m_isReadOnlyRowSpecific);
                }
                return m_isReadOnlyRowSpecific;
            }
        }

        /// <summary>
        /// Returns read-only and not row specific when the table exists and does not enable the
        /// given row mode. Otherwise, including when the column has no table, it defers to
        /// EvaluateReadOnly.
        /// </summary>
        private void EvaluateRowModeReadOnly(RTSubcomponent rtSubcomponent, RTBaseTable.RowMode rowMode,
            out bool readOnly, out bool rowSpecific)
        {
            RTTable table = m_rtColumn.Table;
            if (table != null)
            {
                if (!table.RowModeEnabled(rowMode))
                {
                    rowSpecific = false;
                    readOnly = true;
                    return;
                }
            }
            EvaluateReadOnly(rtSubcomponent, out readOnly, out rowSpecific);
        }

        internal static void EvaluateReadOnly(RTSubcomponent rtSubcomponent, 
            out bool readOnly, out bool rowSpecific)
        {
            // These defaults report a missing subcomponent, or one without a read-only expression,
            // as read-only and constant.
            rowSpecific = false;
            readOnly = true;

            if (rtSubcomponent == null)
            {
                return;
            }
           
            RTBooleanExpression readOnlyExpr = rtSubcomponent.ReadOnlyExpression;
            if (readOnlyExpr != null)
            {
                // For example, a constant expression that yields false gives readOnly false and
                // rowSpecific false, so the column is editable on every row.
                rowSpecific = readOnlyExpr.IsRowSpecific();
                readOnly = readOnlyExpr.Value;
            }
        }

        /// <summary>
        /// Gets whether the column is read only.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                // A row-specific state is evaluated again on each read so it reflects the current
                // row. The row-mode check is not repeated, because a row-specific result is only
                // cached after that check has passed.
                if (IsReadOnlyRowSpecific)
                {
                    bool readOnly, rowSpecific;
                    EvaluateReadOnly(this.Subcomponent, out readOnly, out rowSpecific);
                    return readOnly;
                }
                return m_readOnly;
            }
        }

        /// <summary>
        /// Gets the column being optimized
        /// </summary>
        public RTColumn Column
        {
            get
            {
                return m_rtColumn;
            }
        }

        /// <summary>
        /// Gets the column being optimized origin cell sheet
        /// </summary>
        public int SheetColumn
        {
            get
            {
                if (m_sheetColumn == -1)
                {
                    m_sheetColumn = m_rtColumn.SheetOriginColumn;
                }
                return m_sheetColumn;
            }
        }

        /// <summary>
        /// Gets the column style.
        /// </summary>
        public string Style
        {
            get
            {
                // A row-specific style is re-evaluated on each call; otherwise the value cached by
                // IsStyleRowSpecific is returned.
                if (IsStyleRowSpecific)
                {
                    return m_rtColumn.CellStyleExpression.Value;
                } 
                else
                {
                    return m_style;
                }
            }
        }

        /// <summary>
        /// Gets the column value.
        /// </summary>
        public string Value
        {
            get
            {
                if (!IsValueRowSpecific)
                {
                    return m_value;
                }
                // Null tells the caller that the value has to be obtained per row.
                return null;
            }
        }

        /// <summary>
        /// Sets whether offline expression evaluation is used.
        /// </summary>
        public bool UseOfflineExpressionEvaluation
        {
            set
            {
                m_rtColumn.CellStyleExpression.UseOfflineEvaluation = value;
                // The insert subcomponent is skipped when it is the same object as the update
                // subcomponent, so each object is set once.
                if (m_rtColumn.UpdateSubcomponent != null)
                {
                    m_rtColumn.UpdateSubcomponent.UseOfflineExpressionEvaluation = value;
                }
                if (m_rtColumn.InsertSubcomponent != null && 
                    !ReferenceEquals(m_rtColumn.InsertSubcomponent, m_rtColumn.UpdateSubcomponent))
                {
                    m_rtColumn.InsertSubcomponent.UseOfflineExpressionEvaluation = value;
                }
            }
        }

        /// <summary>
        /// True if not always unlocked and the read only state is row specific.
        /// </summary>
        public bool IsLockedRowSpecific
        {
            get
            {
                // An always-unlocked column is never locked, whatever its read-only state.
                return !m_rtColumn.AlwaysUnlocked && IsReadOnlyRowSpecific;
            }
        }

        /// <summary>
        /// True if not always unlocked and cell is readonly.
        /// </summary>
        public bool Locked
        {
            get
            {
                return !m_rtColumn.AlwaysUnlocked && ReadOnly;
            }
        }

        /// <summary>
        /// Gets whether the column has any subcomponent
        /// that is validatable.
        /// </summary>
        public bool IsValidateable
        {
            get
            {
                if (m_isValidateableChecked)
                {
                    return m_isValidateable;
                }
                // The flag is set before the early returns, so a disabled or reserved column is
                // also cached as not validateable.
                m_isValidateableChecked = true;
                m_isValidateable = false;
                
                if (!Column.BaseTable.IsDataEntryValidationEnabled)
                {
                    return m_isValidateable;
                }

                // Reserved column ids are never validated.
                if (oracle.adf.client.windows.excel.common.compdef.TableColumn.IsColumnReserved(Column.Id))
                {
                    return m_isValidateable;
                }

                // check if any subcomponent is validateable
                m_isValidateable =
                    IsSubcomponentValidateable(Column.UpdateSubcomponent,
                        RTBaseTable.RowMode.UpdateOnly)
                    || IsSubcomponentValidateable(Column.InsertSubcomponent,
                            RTBaseTable.RowMode.InsertOnly);

                return m_isValidateable;
            }
        }

        /// <summary>
        /// Checks equality based on the column id.
        /// </summary>
        /// <param name="obj">other ColumnOptimization</param>
        /// <returns>true if column ids are the same</returns>
        public override bool Equals(object obj)
        {
            // Equality and GetHashCode both use the column Id, so two instances for the same
            // column id act as one key in hash-based collections.
            return (obj is ColumnOptimization &&
                    ((ColumnOptimization)obj).Column.Id.Equals(Column.Id));
        }

        /// <summary>
        /// Returns this column hashcode.
        /// </summary>
        /// <returns>hashcode</returns>
        public override int GetHashCode()
        {
            return Column.Id.GetHashCode();
        }

        #endregion

        #region Nonpublic methods

        private bool IsSubcomponentValidateable(RTSubcomponent subcomponent,
            RTBaseTable.RowMode rowMode)
        {
            // Only subcomponents implementing IValidateable qualify, and a null subcomponent fails
            // this test.
            if (!(subcomponent is IValidateable))
            {
                return false;
            }
            bool readOnly;
            bool rowSpecific;
            EvaluateRowModeReadOnly(subcomponent, rowMode, out readOnly, out rowSpecific);

            if (!rowSpecific && readOnly)
            {
                // no need to check for a non-editable column 
                // if it's not row specific            
                return false;
            }

            // A row-specific read-only state, or an editable one, means some row may be edited, so
            // the subcomponent needs validation.
            return true;
        }

        #endregion
    }
}
