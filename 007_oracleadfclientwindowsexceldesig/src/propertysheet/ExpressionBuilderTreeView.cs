/*
 * Builds the tree that an expression builder offers for picking items: bindings, component
 * properties, resource bundles, styles, workbook parameters, worksheet errors and a fixed set of
 * Excel function templates. Initialize must run before populating, because binding icons are
 * resolved through m_imgType2IndexMap, which InitializeImages fills. PopulateWithAllTypes rebuilds
 * the whole tree from a WorkbookDesigner, while PopulateWithBindings shows only a given binding
 * list. Every node is made by CreateTreeNode, which stores an EBTreeNode in Tag holding the node
 * type and, for binding nodes, the PageDefBinding; the static helpers read that Tag back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.designtime.propertysheet
{

	internal sealed class ExpressionBuilderTreeView : TreeView
	{
		/// <summary>
		/// Used as both the text and the Name of every hints group node, for tree bindings and for
		/// attribute or list bindings alike.
		/// </summary>
		internal const string HintsNodeName = "hints";
		private const string WorkbookParametersNodeName = "Parameters";
        /// <summary>
        /// Each hints node gets one child per entry, in this order, via AddHintNames.
        /// </summary>
        private static readonly string[] HintNames = new string[]{
                                                               "dataType",
                                                               "label",
                                                               "mandatory",
                                                               "readOnly",
                                                               "updateable",
                                                               "tooltip",
                                                               "displayWidth"
                                                           };

        /// <summary>
        /// Each entry becomes a Function node under the Excel functions group, with the entry
        /// unchanged as both its text and its Name.
        /// </summary>
        private static readonly string[] ExcelFunctionTexts = new string[]{
            "CLEAN(text)",
            "CONCATENATE(\"text1\", \"text2\", \"text3\")",
            "DAYS360(start_date, end_date, method)",
            "T(\"=HYPERLINK(\"\"link_location\"\",\"\"friendly_name\"\")\")",
            "IF(logical_test, value_if_true, value_if_false)",
            "NOT(logical)",
            "OR(logical1, logical2, ...)",
            "PROPER(text)",
            "ROUNDUP(number, num_digits)"
        };

        /// <summary>
        /// Built by InitializeImages from the base images followed by the binding-type images; it
        /// is assigned to the tree's ImageList.
        /// </summary>
        private ImageList m_images = null;
		/// <summary>
		/// Maps a lowercased binding-type key to that image's index in m_images; keys are added
		/// with Dictionary.Add, so InitializeImages should run only once per instance.
		/// </summary>
		private readonly Dictionary<string, int> m_imgType2IndexMap = null;

		public ExpressionBuilderTreeView() : base()
		{
			m_imgType2IndexMap = new Dictionary<string, int>();
		}

		internal void Initialize(ImageList baseImages, int defaultImageIndex)
		{
			InitializeImages(baseImages, defaultImageIndex);
		}

        /// <summary>
        /// Uses the dialog's shared image list, with index 3 as the default image.
        /// </summary>
        internal void Initialize()
        {
			InitializeImages(ExpressionBuilderDialog.Images, 3);
		}

		/// <summary>
		/// Top-level group order follows the call order below: Bindings, Components, Resources,
		/// Styles, Workbook, Worksheet, Excel functions; Styles is left out when no style name list
		/// is returned. BeginUpdate and EndUpdate hold off repainting during the rebuild.
		/// </summary>
		internal void PopulateWithAllTypes(WorkbookDesigner designer)
        {
			BeginUpdate();
			Nodes.Clear();

			AddBindingNodes(designer);
			AddComponentPropertyNodes(designer);
			AddResourceNodes(designer);
			AddStyleNodes();
			AddWorkbookNodes(designer);
			AddWorksheetPropertyNodes();
			AddExcelFunctionNodes();

			EndUpdate();
		}
		/// <summary>
		/// Unlike PopulateWithAllTypes, the binding nodes go directly at the top level with no
		/// Bindings group node above them.
		/// </summary>
		internal void PopulateWithBindings(List<PageDefBinding> bindings, bool includeHints)
        {
			BeginUpdate();
			Nodes.Clear();

			AddBindingsNodes(bindings, Nodes, includeHints);

			EndUpdate();
        }

        #region node helpers

        /// <summary>
        /// True only when the Tag says Binding and also carries a non-null binding.
        /// </summary>
        internal static bool IsBindingNode(TreeNode node)
        {
            return (GetNodeType(node) == EBTreeNodeType.Binding && GetNodeBinding(node) != null);
        }
        /// <summary>
        /// Nodes whose Tag is not an EBTreeNode report Unknown rather than failing.
        /// </summary>
        internal static EBTreeNodeType GetNodeType(TreeNode node)
        {
            EBTreeNode tn = node.Tag as EBTreeNode;
            return null != tn ? tn.Type : EBTreeNodeType.Unknown;
        }
        internal static PageDefBinding GetNodeBinding(TreeNode node)
        {
            EBTreeNode tn = node.Tag as EBTreeNode;
            return null != tn ? tn.Binding : null;
        }
        #endregion node helpers

        #region private methods
        /// <summary>
        /// Base images are copied first so their indices stay the same; binding images are appended
        /// after them. For example, with 10 base images and 3 binding keys, the binding images land
        /// at indices 10, 11 and 12.
        /// </summary>
        private void InitializeImages(ImageList baseImages, int defaultImageIndex)
        {
			Hashtable ht = DesignerImages.BindingsImagesMap;

			m_images = new ImageList();
			foreach (String key in baseImages.Images.Keys)
            {
				m_images.Images.Add(key, baseImages.Images[key]);
			}
			int imgLength = m_images.Images.Count;
			foreach (Object keyObj in ht.Keys)
            {
				// Lowercased so that it matches the lowercase lookups made in AddBindingsNodes and
				// AddTreeBindingChildNodes.
				string key = ((string)keyObj).ToLowerInvariant();
				Image img = ht[key] as Image;
				m_images.Images.Add(key, img);
				m_imgType2IndexMap.Add(key, imgLength);
				++imgLength;
			}

			ImageList = m_images;
			// A default index of zero or below falls back to 0; nodes created without an image
			// show this default.
			ImageIndex = (defaultImageIndex > 0) ? defaultImageIndex : 0;
			SelectedImageIndex = ImageIndex;
		}

        private void AddComponentPropertyNodes(WorkbookDesigner designer)
        {
            TreeNodeCollection componentNodes =
				AddTreeChildNode(Nodes,
				                 EBTreeNodeType.Components,
				                 DTResources.DialogsExpressionbuilderComponents,
								 0).Nodes;

            // Add the valid components for the worksheet
			List<CellComponentDefCache> validComponents = designer.WorksheetManager.CurrentWorksheet.DefCache.ValidComponents;
            // The read-only table test is a separate if, so it does not keep the TableDefCache,
            // input text and input date tests below from also being checked.
            foreach (CellComponentDefCache cellComponentDefCache in validComponents)
            {
                if (cellComponentDefCache is ReadOnlyTableDefCache)
                    AddTableNodes(componentNodes, ((ReadOnlyTableDefCache)cellComponentDefCache).ReadOnlyTableDef);
                if (cellComponentDefCache is TableDefCache)
                    AddTableNodes(componentNodes, ((TableDefCache)cellComponentDefCache).TableDef);
                else if (cellComponentDefCache is CellInputTextDefCache)
                    AddCellInputTextNode(componentNodes, cellComponentDefCache.ComponentId);
                else if (cellComponentDefCache is CellInputDateDefCache)
                    AddCellInputDateNode(componentNodes, cellComponentDefCache.ComponentId);
            }

            // Also add the component mid-creation
			CellComponent compBeingInserted = designer.WorksheetManager.ComponentBeingInserted;
            // The component currently being inserted is added after the worksheet's valid
            // components, matched against the definition types rather than the cache types.
            if (compBeingInserted != null)
            {
                if (compBeingInserted is BaseTableDef)
                    AddTableNodes(componentNodes, (BaseTableDef)compBeingInserted);
                else if (compBeingInserted is CellInputText)
                    AddCellInputTextNode(componentNodes, compBeingInserted.ComponentID);
                else if (compBeingInserted is CellInputDateDef)
                    AddCellInputDateNode(componentNodes, compBeingInserted.ComponentID);
            }
        }

        /// <summary>
        /// Adds a table node using image 6 with its property children. currentRowMode and the
        /// column nodes appear only when the definition is a Table, and only columns with a
        /// non-empty ID that are not reserved are listed, each under image 7 with a single readOnly
        /// child.
        /// </summary>
        private static void AddTableNodes(TreeNodeCollection componentsNodes, BaseTableDef baseTableDef)
        {
            TreeNodeCollection tableChildren =
				AddTreeChildNode(componentsNodes,
				                 EBTreeNodeType.Component,
				                 baseTableDef.ComponentID,
								 6).Nodes;

            // add table expressions
            AddTreeChildNode(tableChildren, EBTreeNodeType.ComponentProperty, "currentRowIndex");
			if (baseTableDef is Table)
            {
				AddTreeChildNode(tableChildren, EBTreeNodeType.ComponentProperty, "currentRowMode");
			}
			AddTreeChildNode(tableChildren, EBTreeNodeType.ComponentProperty, "errors");
			AddTreeChildNode(tableChildren, EBTreeNodeType.ComponentProperty, "rowCount");

			// add columns
			if (baseTableDef is Table)
            {
                TableColumn[] columns = ((Table)baseTableDef).Columns;
                foreach (TableColumn column in columns)
                {
                    String id = column.ID;
                    if (!String.IsNullOrEmpty(id) && !(column.IsReserved()))
                    {
                        TreeNodeCollection columProps =
                            AddTreeChildNode(tableChildren,
                                             EBTreeNodeType.Column,
                                             id,
											 7).Nodes;
                        AddTreeChildNode(columProps, EBTreeNodeType.ColumnProperty, "readOnly");
                    }
                }
            }
		}

		/// <summary>
		/// Input text component node uses image 8 and exposes only readOnly.
		/// </summary>
		private static void AddCellInputTextNode(TreeNodeCollection componentsNodes, String componentId)
        {
			TreeNodeCollection cellInputTextChildren =
				AddTreeChildNode(componentsNodes,
				                 EBTreeNodeType.Component,
				                 componentId,
								 8).Nodes;
			AddTreeChildNode(cellInputTextChildren,
			                 EBTreeNodeType.ComponentProperty,
			                 "readOnly");
		}

		/// <summary>
		/// Input date component node uses image 9 and exposes only readOnly.
		/// </summary>
		private static void AddCellInputDateNode(TreeNodeCollection componentsNodes, String componentId)
        {
			TreeNodeCollection cellInputDateChildren =
				AddTreeChildNode(componentsNodes,
				                 EBTreeNodeType.Component,
				                 componentId,
								 9).Nodes;
			AddTreeChildNode(cellInputDateChildren,
			                 EBTreeNodeType.ComponentProperty,
			                 "readOnly");
		}

		/// <summary>
		/// The Workbook group holds a Parameters group whose text is a fixed string rather than a
		/// resource, with one child per defined workbook parameter, labelled with its Parameter
		/// value.
		/// </summary>
		private void AddWorkbookNodes(WorkbookDesigner designer)
        {
			string sWorkbook = DTResources.DialogsExpressionbuilderWorkbook;
			TreeNode parentNode = AddTreeChildNode(Nodes,
			                                       EBTreeNodeType.Workbook,
			                                       sWorkbook,
												   0);

      // Add group node for the workbook parameters
      TreeNode wbParamNode = AddTreeChildNode(parentNode.Nodes,
					                                    EBTreeNodeType.WorkbookParams,
					                                    WorkbookParametersNodeName,
														0);
            
      // Now add the workbook parameters that have been defined
      foreach (WorkbookParameter wbParam in designer.WorkbookSettings.WorkbookParameters)
      {
        AddTreeChildNode(wbParamNode.Nodes,
					           EBTreeNodeType.WorkbookParamItem,
					           wbParam.Parameter);
      }
    }

		/// <summary>
		/// The Worksheet group holds a single errors property node.
		/// </summary>
		private void AddWorksheetPropertyNodes()
        {
			string sWorksheet = DTResources.DialogsExpressionbuilderWorksheet;
			TreeNode parentNode = AddTreeChildNode(Nodes,
			                                       EBTreeNodeType.Worksheet,
			                                       sWorksheet,
												   0);

			// add page errors
			AddTreeChildNode(parentNode.Nodes,
			                 EBTreeNodeType.WorksheetProperty,
			                 "errors");
		}

		/// <summary>
		/// The Bindings group, using image 2, is added before the page definition is checked, so
		/// without a page definition it stays empty.
		/// </summary>
		private void AddBindingNodes(WorkbookDesigner designer)
        {
			TreeNode bindingsParent =
				AddTreeChildNode(Nodes,
				                 EBTreeNodeType.Bindings,
				                 DTResources.DialogsExpressionbuilderBindings,
								 2);

			PageDef pageDef = designer.WorksheetManager.CurrentWorksheet.PageDef;

			// null check - can happen if user does not have a pagedef file
			if (null == pageDef)
				return;

			AddBindingsNodes(pageDef.Bindings, bindingsParent.Nodes, true);
		}

		/// <summary>
		/// Bindings that are null or have a null Id are skipped. Node text is "Id (Type)" and Name
		/// is the Id; for instance, Id EmpIter of type iterator shows "EmpIter (iterator)" and is
		/// named EmpIter.
		/// </summary>
		private void AddBindingsNodes(List<PageDefBinding> bindings, TreeNodeCollection bindingNodes, bool includeHints)
        {
            foreach (PageDefBinding pdBinding in bindings)
            {
                if (pdBinding == null || pdBinding.Id == null)
                    continue;

                string nodeID = pdBinding.Type, text = String.Format("{0} ({1})",
                    pdBinding.Id == null ? String.Empty : pdBinding.Id,
                    nodeID == null ? String.Empty : nodeID);
                // The type is lowercased to match the image map keys; a null or unknown type
                // yields -1, so the node keeps the tree's default image.
                int imageIndex = nodeID == null ? -1 : GetImageIndex(nodeID.ToLowerInvariant());
                TreeNode bindingNode = AddTreeChildNode(bindingNodes,
                                                        EBTreeNodeType.Binding,
                                                        text,
                                                        pdBinding.Id,
                                                        pdBinding,
                                                        imageIndex);
                AddBindingChildNodes(pdBinding, bindingNode, includeHints);
            }
        }
        /// <summary>
        /// Tree bindings get their node definitions as children. Attribute-values and list bindings
        /// get a hints group only when includeHints is set, and every other binding type gets no
        /// children.
        /// </summary>
        private void AddBindingChildNodes(PageDefBinding binding, TreeNode node, bool includeHints)
        {
            if (binding is PageDefBindingTree)
                AddTreeBindingChildNodes(binding as PageDefBindingTree, node, includeHints);
            else if (binding is PageDefBindingAttributeValues || binding is PageDefBindingList)
            {
                if (includeHints)
                    AddBindingHintsNodes(node);
            }
        }
        /// <summary>
        /// Returns -1 for an unknown key, which CreateTreeNode treats as no image.
        /// </summary>
        private int GetImageIndex(string key)
        {
            if (!m_imgType2IndexMap.ContainsKey(key))
                return -1;
            return m_imgType2IndexMap[key];

        }
        /// <summary>
        /// Each node definition gets a node with the iterator image. Its text is the part of
        /// DefName after the last dot and its Name is the full DefName; for example, "model.EmpVO"
        /// shows as EmpVO. Attribute items go beneath it, and when hints are wanted a hints group
        /// is appended after the items.
        /// </summary>
        private void AddTreeBindingChildNodes(PageDefBindingTree tree, TreeNode treeNode, bool includeHints)
        {
            // With no node definitions the binding node gets no children.
            if (tree.NodeDefinitions == null)
                return;
            int imgIndex = GetImageIndex("iterator");
            foreach (PageDefBindingTree.TreeNodeDefinition definition in tree.NodeDefinitions)
            {
                string   nodeDefText = definition.DefName, nodeDefName;

                int ndx = nodeDefText.LastIndexOf('.');
                nodeDefName = (ndx != -1) ? nodeDefText.Substring(ndx + 1) : nodeDefText;
                TreeNodeCollection nodes =
                AddTreeChildNode(treeNode.Nodes,
                                 EBTreeNodeType.TreeNodeDef,
                                 nodeDefName,
                                 nodeDefText,
                                 null,
                                 imgIndex).Nodes;
               
                // Definitions with no items get no children, not even a hints group.
                if (definition.Items != null && definition.Items.Count > 0)
                {
                    TreeNode hints = null; TreeNodeCollection hintChildren = null;
                    if (includeHints)
                    {
                        // Built detached and only attached after the item loop, so it ends up as
                        // the last child, below all attribute items.
                        hints = CreateTreeNode(EBTreeNodeType.TreeHints, HintsNodeName, HintsNodeName, null , -1);
                        hintChildren = hints.Nodes;
                    }
                    foreach (PageDefBindingTree.TreeNodeAttrNamesItem item in definition.Items)
                    {
                        nodeDefText = item.Value;
                        // ContainsKey matches on Name, which equals the item text, so an attribute
                        // name that repeats within one definition is added only once, both as an
                        // item and under hints.
                        if (!nodes.ContainsKey(nodeDefText))
                        {
                        AddTreeChildNode(nodes, EBTreeNodeType.TreeChildItem, nodeDefText);
                        if (includeHints)
                            AddHintNames(AddTreeChildNode(hintChildren, EBTreeNodeType.TreeHintItem, nodeDefText),
                                         EBTreeNodeType.TreeHintItem);
                    }
                    }
                    // Attached here so the hints group follows every attribute item.
                    if (includeHints)
                        nodes.Add(hints);
                }
            }
        }
        /// <summary>
        /// Adds one child per HintNames entry under node, each tagged with the given type.
        /// </summary>
        private static void AddHintNames(TreeNode node, EBTreeNodeType type)
        {
            TreeNodeCollection nodes = node.Nodes;
            foreach (string item in HintNames)
            {
                AddTreeChildNode(nodes, type, item);
            }
        }
        /// <summary>
        /// Builds a detached AttributeHints group, fills it with the hint names, then attaches it
        /// to the binding node.
        /// </summary>
        private static void AddBindingHintsNodes(TreeNode node)
        {
            TreeNode hints = CreateTreeNode(EBTreeNodeType.AttributeHints, HintsNodeName, HintsNodeName, null, -1);
            AddHintNames(hints, EBTreeNodeType.AttributeHintItem);
            node.Nodes.Add(hints);
        }
		/// <summary>
		/// When the active workbook returns no style list, the Styles group is not created at all;
		/// an empty list still yields an empty group.
		/// </summary>
		private void AddStyleNodes()
        {
            List<string> styleNames = ExcelApplication.Instance.ActiveWorkbook.GetAllStyleNames();
            if (styleNames == null)
                return;

            TreeNode parentNode =
				AddTreeChildNode(Nodes,
				                 EBTreeNodeType.Styles,
				                 DTResources.DialogsExpressionbuilderStyles,
								 0);

            // add each style node
            if (styleNames != null && styleNames.Count > 0)
            {
                foreach (string style in styleNames)
                {
                    AddTreeChildNode(parentNode.Nodes, EBTreeNodeType.Style, style);
                }
            }
        }

		/// <summary>
		/// The Resources group is always added. If the workbook settings or their definition are
		/// missing, it stays empty with no default alias. Otherwise each bundle alias is listed and
		/// "_ADFDIres" is appended unless one alias equals it exactly, using case-sensitive Equals.
		/// </summary>
		private void AddResourceNodes(WorkbookDesigner designer)
        {
			const string defaultAlias = "_ADFDIres";

			// add node before resource to make translatable
			TreeNode parentNode =
				AddTreeChildNode(Nodes,
				                 EBTreeNodeType.Resources,
				                 DTResources.DialogsExpressionbuilderResources,
								 0);

			WorkbookSettings workbookSettings = designer.WorkbookSettings;
			if (workbookSettings == null || workbookSettings.WorkbookDef == null)
			{
				return;
			}
			bool alreadyHasDefault = false;

			ResourceBundle[] resources = workbookSettings.WorkbookDef.Resources;
			if (resources != null)
			{
				for (int i = 0; i < resources.Length; i++)
				{
					AddTreeChildNode(parentNode.Nodes,
					                 EBTreeNodeType.ResourceBundle,
					                 resources[i].Alias);

					if (defaultAlias.Equals(resources[i].Alias))
					{
						alreadyHasDefault = true;
					}
				}
			}

			if (!alreadyHasDefault)
			{
				AddTreeChildNode(parentNode.Nodes,
				                 EBTreeNodeType.ResourceBundle,
				                 defaultAlias);
			}
		}

		/// <summary>
		/// Adds the Excel functions group, with each template from ExcelFunctionTexts as a child
		/// using image 4.
		/// </summary>
		private void AddExcelFunctionNodes()
        {
			TreeNode parentNode =
				AddTreeChildNode(Nodes,
				                 EBTreeNodeType.ExcelFunctions,
				                 DTResources.DialogsExpressionbuilderExcelFunctions,
								 0);
			foreach (var excelFunctionText in ExcelFunctionTexts)
			{
				AddTreeChildNode(parentNode.Nodes, EBTreeNodeType.Function, excelFunctionText, 4);
			}
		}

		/// <summary>
		/// Shorthand where the text also serves as Name, with no binding and no image.
		/// </summary>
		private static TreeNode AddTreeChildNode(TreeNodeCollection siblings,
			EBTreeNodeType type,
			String text)
			=> AddTreeChildNode(siblings,
			                    type,
			                    text,
			                    text,
			                    null,
			                    -1);
		/// <summary>
		/// Same as the three-argument form but with an explicit image index.
		/// </summary>
		private static TreeNode AddTreeChildNode(TreeNodeCollection siblings,
			EBTreeNodeType type,
			String text,
			int imageIndex)
			=> AddTreeChildNode(siblings,
			                    type,
			                    text,
			                    text,
			                    null,
			                    imageIndex);

		/// <summary>
		/// Creates the node, appends it to siblings and returns it so that callers can add children
		/// under it.
		/// </summary>
		private static TreeNode AddTreeChildNode(TreeNodeCollection siblings,
			EBTreeNodeType type,
			String text,
			String name,
			PageDefBinding binding,
			int imageIndex)
        {
			TreeNode childNode = CreateTreeNode(type, text, name, binding, imageIndex);

			siblings.Add(childNode);
			return childNode;
		}

        /// <summary>
        /// Name is set only when given, because TreeNodeCollection.ContainsKey looks nodes up by
        /// it. The image is set only when not -1, so otherwise the tree's default ImageIndex
        /// applies.
        /// </summary>
        private static TreeNode CreateTreeNode(EBTreeNodeType type,
            String text, String name, PageDefBinding binding, int imageIndex)
        {
			TreeNode childNode = new TreeNode(text);
			if (name != null)
				childNode.Name = name;
			childNode.Tag = new EBTreeNode(type, binding);
			if (imageIndex != -1)
			{
				childNode.ImageIndex = imageIndex;
				childNode.SelectedImageIndex = imageIndex;
			}
            return childNode;
		}
		#endregion private methods
	}

}
