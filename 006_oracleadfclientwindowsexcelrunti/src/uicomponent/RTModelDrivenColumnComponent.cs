/*
 * Runtime table-column component that shows a read-only value and picks its display control at
 * bind time from the data model's attribute metadata. Bind first binds the value expression, then
 * checks its table binding and attribute definition to build an inner cell component. That inner
 * component is a tree node list when the attribute has a list-like control type and a list
 * binding; in every other case it is a cloned input text. The inner component is bound right away
 * and terminated with this one. Sheet-to-model transfers always return false, and time zone checks
 * go to the inner component.
 */
using System;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTModelDrivenColumnComponent : RTCellComponent
    {
        public RTModelDrivenColumnComponent(DIWorksheet diSheet, ICellComponent owner, ModelDrivenColumnComponent mdModelDrivenColumn)
            : base(diSheet, owner)
        {
            // Only table columns are accepted because later code reads OwnerColumn.Parent.Parent
            // and calls OwnerColumn.CreateColumnRTComponent; any other owner fails here, at
            // construction time.
            if (!(owner is RTColumn))
                throw new Exception("ModelDrivenColumnComponent only supported for table");

            m_mdModelDrivenColumn = mdModelDrivenColumn;

            m_valueExpression = new RTStringExpression(diSheet, this, mdModelDrivenColumn.Value);
            // The expression is keyed by the column's grandparent ID plus the column ID, the same
            // table-column form that RTOutputText uses.
            m_valueExpression.ComponentId = OwnerColumn.Parent.Parent.Id;
            m_valueExpression.ColumnName = OwnerColumn.Id;
            m_valueExpression.PropertyName = "Value";
        }

        #region Derived

        public override Boolean ReadOnly
        {
            get { return true; }
        }

        public override Boolean IsBoundToControl(String ctrlId)
        {
            return m_valueExpression.IsBoundToControl(ctrlId);
        }

        /// <summary>
        /// Returns if this component contains a dynamic list component.
        /// </summary>
        /// <value>true / false.</value>
        public override Boolean IsDynamic
        {
            get { return m_valueExpression.IsDynamicColumnExpression; }
        }


        public override String DynamicTableId
        {
            get { return m_valueExpression.DynamicColumnTableId; }
        }


        public override String DynamicPrefix
        {
            get { return m_valueExpression.DynamicColumnPrefix; }
        }


        public override String DynamicTreeNodeId
        {
            get { return m_valueExpression.DynamicColumnTreeNodeId; }
        }


        internal override Object ModelData
        {
            get
            {
                // Reads the metadata's Value text directly rather than m_valueExpression.Value;
                // this is the same text that the fallback log messages record and that the list's
                // List property receives.
                return m_mdModelDrivenColumn.Value.Value;
            }
        }


        internal override Boolean UseOfflineExpressionEvaluation
        {
            // The setter is empty, so requests to switch to offline evaluation have no effect
            // here.
            set
            {
            }
        }
        #endregion

        /// <summary>
        /// Gets the owning RT Column.
        /// </summary>
        /// <value>The RT Column.</value>
        private RTColumn OwnerColumn
        {
            get { return m_owner as RTColumn; }
        }

        internal RTCellComponent CellComponent
        {
            // Null until Bind has run CreateModelDrivenColumnRTComponent.
            get { return m_cellComponent; }
        }

        public override void Bind()
        {
            // The value expression is bound before the inner component is chosen, because that
            // choice reads the expression's TableComponent and TableAttributeId.
            m_valueExpression.Bind();
            CreateModelDrivenColumnRTComponent();
            // Every path through the creation methods assigns m_cellComponent before this call.
            m_cellComponent.Bind();
        }

        public override void Terminate()
        {
            // Guarded because Terminate can run on a component that was never bound and so has no
            // inner component.
            if (m_cellComponent != null)
                m_cellComponent.Terminate();

            base.Terminate();
        }

        /// <summary>
        /// ModelDrivenColumnComponent should never update the model, worksheet is read-only
        /// </summary>
        /// <param name="cellValue">Value of cell.</param>
        /// <param name="changesOnly">If true, only set the model if the cell value has been changed.</param>
        /// <returns>false.</returns>
        public override Boolean TransferSheetDataToModel(Object cellValue, Boolean changesOnly)
        {
            // Sheet edits are never pushed back; both overloads report that nothing was
            // transferred.
            return false;
        }

        public override Boolean TransferSheetDataToModel(Boolean changesOnly)
        {
            return false;
        }

        public override void TransferModelDataToSheet()
        {
            ExcelRange cellOrigin = CellOrigin;

            // With no origin cell there is nothing to write, so the call does nothing.
            if (cellOrigin == null)
                return;

            cellOrigin.Value2 = ModelData;
        }

        public override TzSensitivity CheckTzSensitivity()
        {
            RTCellComponent cellComponent = CellComponent;

            if (cellComponent == null)
            {
                // Before Bind there is no inner component to ask, so the check throws with the
                // column ID in the message.
                throw new NotSupportedException(String.Format("unable to check for time zone sensitive data in ModelDrivenColumnComponent: {0}", OwnerColumn.Id));
            }

            return cellComponent.CheckTzSensitivity();
        }

        /// <summary>
        /// Timezone conversion is only supported in top level columns and components.
        /// </summary>
        public override void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            throw new NotSupportedException();
        }

        private void CreateModelDrivenColumnRTComponent()
        {
            //
            // ModelDrivenColumnComponent shows a value from the ModelData
            //
            // For now only metadata/models within a table looks up the list from ModelData.
            // Non-table views only show inputText.
            //

            RTStringExpression valueExpression = m_valueExpression;

            // A null table component falls back to input text, and so does a table binding that is
            // not a CtrlHierBinding; the verbose log only records which case occurred.
            RTTableComponent tableComponent = valueExpression.TableComponent;
            if (tableComponent == null)
            {
                if (Logger.CommonLogger.IsVerbose)
                {
                    String message = "RTModelDrivenColumnComponent.CreateModelDrivenColumnRTComponent: unsupported EL expression ({0})";
                    String messageStr = String.Format(message, m_mdModelDrivenColumn.Value.Value);
                    Logger.CommonLogger.LogVerbose(messageStr);
                }
                CreateModelDrivenColumnRTInputText();
                return;
            }

            CtrlHierBinding treeBinding = tableComponent.TableBinding as CtrlHierBinding;
            if (treeBinding == null)
            {
                if (Logger.CommonLogger.IsVerbose)
                {
                    String message = "RTModelDrivenColumnComponent.CreateModelDrivenColumnRTComponent: not bound to tree ({0})";
                    String messageStr = String.Format(message, m_mdModelDrivenColumn.Value.Value);
                    Logger.CommonLogger.LogVerbose(messageStr);
                }
                CreateModelDrivenColumnRTInputText();
                return;
            }

            // The attribute ID comes from the value expression and may be null or empty, which the
            // overload below checks first.
            String attrId = valueExpression.TableAttributeId;

            CreateModelDrivenColumnRTComponent(treeBinding, attrId);
        }

        private void CreateModelDrivenColumnRTInputText()
        {
            // Clones the model-driven column's metadata as an InputText subcomponent so the owning
            // column can build an ordinary text cell component from it.
            Subcomponent inputText = XmlComponentUtils.CloneSubcomponent(m_mdModelDrivenColumn, typeof(InputText));

            m_cellComponent = OwnerColumn.CreateColumnRTComponent(inputText);
        }

        private void CreateModelDrivenColumnRTComponent(CtrlHierBinding tree, String attrId)
        {
            // A missing attribute ID or an attribute the tree cannot define both end in input
            // text.
            if (String.IsNullOrEmpty(attrId))
            {
                if (Logger.CommonLogger.IsVerbose)
                {
                    String message = "RTModelDrivenColumnComponent.CreateModelDrivenColumnRTComponent: missing attrId ({0})";
                    String messageStr = String.Format(message, m_mdModelDrivenColumn.Value.Value);
                    Logger.CommonLogger.LogVerbose(messageStr);
                }
                CreateModelDrivenColumnRTInputText();
                return;
            }

            AttributeDef attrDef = tree.GetAttributeDef(attrId);
            if (attrDef == null)
            {
                if (Logger.CommonLogger.IsVerbose)
                {
                    String message = "RTModelDrivenColumnComponent.CreateModelDrivenColumnRTComponent: unable to find AttributeDef for {0} ({1})";
                    String messageStr = String.Format(message, attrId, m_mdModelDrivenColumn.Value.Value);
                    Logger.CommonLogger.LogVerbose(messageStr);
                }
                CreateModelDrivenColumnRTInputText();
                return;
            }

            // Only list-like control types (lists, combos, LOVs, multi-selects and radio groups)
            // go on to the list check; any other type, such as a plain text attribute, becomes
            // input text.
            switch (attrDef.ControlType)
            {
                case AttributeDef.UIControlType.CTRLTYPE_LIST:
                case AttributeDef.UIControlType.CTRLTYPE_COMBO:
                case AttributeDef.UIControlType.CTRLTYPE_LOV:
                case AttributeDef.UIControlType.CTRLTYPE_INPUTCOMBOLOV:
                case AttributeDef.UIControlType.CTRLTYPE_MULTISELECTCOLLECTION:
                case AttributeDef.UIControlType.CTRLTYPE_MULTISELECTLIST:
                case AttributeDef.UIControlType.CTRLTYPE_RADIO:
                case AttributeDef.UIControlType.CTRLTYPE_RADIOVERT:
                    break;

                default:
                    CreateModelDrivenColumnRTInputText();
                    return;
            }

            // Is show list of values bound?
            CtrlListBinding lov = tree.GetListBinding(attrId);
            // A list-like attribute still falls back to input text when the tree has no list
            // binding for it.
            if (lov == null)
            {
                CreateModelDrivenColumnRTInputText();
                return;
            }

            CreateModelDrivenColumnRTList(tree, attrId);
        }

        private void CreateModelDrivenColumnRTList(CtrlHierBinding tree, String attrId)
        {
            TreeNodeList treeNodeList = XmlComponentUtils.CreateTreeNodeList();

            // The synthesized list copies the read-only flag and uses the metadata's value text as
            // its list expression.
            treeNodeList.ReadOnly.Value = m_mdModelDrivenColumn.ReadOnly.Value;
            treeNodeList.List.Value = m_mdModelDrivenColumn.Value.Value;

            String dependsOnList = tree.GetDependsOnListId(attrId);
            // When the tree reports a depends-on list for the attribute, that ID becomes a row
            // binding expression set as DependsOnList; a null ID leaves DependsOnList unset.
            if (dependsOnList != null)
            {
                treeNodeList.DependsOnList = new TreeNodeAttributeOrListExpression();
                treeNodeList.DependsOnList.Value = ExpressionUtils.ConstructRowBindingExpression(dependsOnList);
            }

            // The owning column, not this class, builds the runtime component from the synthesized
            // list metadata.
            m_cellComponent = OwnerColumn.CreateColumnRTComponent(treeNodeList);
        }


        private RTStringExpression m_valueExpression;
        private ModelDrivenColumnComponent m_mdModelDrivenColumn;
        /// <summary>
        /// The inner component that does the cell work; it is created during Bind and is null
        /// before that.
        /// </summary>
        private RTCellComponent m_cellComponent;
    }
}
