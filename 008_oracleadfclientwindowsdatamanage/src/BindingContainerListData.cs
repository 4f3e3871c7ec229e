/*
 * Builds, caches and fills the choice-list data for one binding container, including lists whose
 * contents depend on an item chosen in another list. Each list the UI needs is recorded together
 * with the lists that depend on it. When a request is written, these bindings are arranged into a
 * tree of ListData nodes rooted at top-level lists and written in that order. ReadResponseXml then
 * fills the same tree by position. Each ListDataItem holds its own copy of the dependent subtree,
 * so a dependent list's contents are kept separately for every item of its parent list.
 * GetListItems walks down that tree using one chosen index per level.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.exception;

namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// Keeps the UI list bindings and the cached ListData tree for a single binding container.
    /// Either changing the set of bindings or releasing the data drops the cache.
    /// </summary>
    internal sealed class BindingContainerListData
    {
        /// <summary>
        /// Top-level ListData nodes, in the order their elements appear in the request and the
        /// reply. Null means the data must be fetched again through the ListListData getter.
        /// </summary>
        private List<ListData> m_listListData;

        /**
         * Constructor
         */
        public BindingContainerListData(BindingContainer bc)
        {
            this.BindingContainer = bc;
        }

        /**
         * Gets the binding container that owns this list data
         */
        public BindingContainer BindingContainer { get; private set; }

        /**
         * Sets the list bindings in the UI for which data is currently required
         */
        public void SetUIListBindings(List<CtrlListBinding> lists)
        {
            // The set of lists is about to change, so the cached tree is dropped and will be
            // fetched again on next use.
            ListListData = null;

            if (lists == null || lists.Count == 0)
                UIListBindings = null;
            else
            {
                // Each binding is replaced by its first depends-on list, when it has one, so a
                // whole family is always added from its root. For example, if C depends on B and B
                // depends on A, with GetDependsOnLists giving [A, B], then adding C adds A, then
                // B, then C.
                UIListBindings = new List<CtrlListBinding>();

                foreach (CtrlListBinding list in lists)
                {
                    List<CtrlListBinding> arrayDependOnList = list.GetDependsOnLists();
                    CtrlListBinding listAdd = (arrayDependOnList != null && arrayDependOnList.Count > 0) ? arrayDependOnList[0] : list;
                    
                    // Only the family root is checked for an existing entry, so a root that is
                    // already present is not added twice.
                    if (!UIListBindings.Contains(listAdd))
                        AddUIListBinding(listAdd);
                }
            }
        }

        /**
         * Releases cached list data as no longer required
         */
        public void ReleaseListData()
        {
            // The next read of ListListData will ask the binding context for the data again.
            ListListData = null;
        }

        /**
         * Gets the items in the specified list given the array of dependent indices to use for the dependent lists if any
         */
        public ListItems GetListItems(CtrlListBinding list, List<int> dlovIndices)
        {
            // dlovIndices needs exactly one index per depends-on list. Null counts as zero
            // indices, which is valid only for a top-level list.
            if (list == null) throw new ArgumentNullException("list");

            int sizeIndices = (dlovIndices == null) ? 0 : dlovIndices.Count;
            List<CtrlListBinding> arrayDependOnLists = list.GetDependsOnLists();
            int sizeDependOnLists = (arrayDependOnLists == null) ? 0 : arrayDependOnLists.Count;
            if (sizeDependOnLists != sizeIndices)
                throw new ArgumentException(String.Format("{0} dependent indices specified; {1} dependencies found",
                                            sizeIndices, sizeDependOnLists));

            // A list with no dependencies is looked up directly among the top-level ListData
            // nodes.
            if (sizeDependOnLists == 0)
            {
                EnsureListBindings(list, null);
                return GetListItems(list, ListListData);
            }

            // This may rebuild UIListBindings for this list's family and drop the cache, so
            // ListListData is read only after this call.
            EnsureListBindings(list, arrayDependOnLists);

            // The walk starts among the top-level nodes, so element 0 of the depends-on lists must
            // be a top-level list.
            List<ListData> arrayCurrentListData = ListListData;
            ListDataItem listDataItem = null;

            // Each step finds a depends-on list, picks the item at its index, and moves into that
            // item's own copy of the dependent lists. For example, with depends-on [A, B] and
            // indices [2, 0]: take item 2 of A, then item 0 of B within it, then look up the
            // target list within that item.
            for (int i = 0; i < sizeDependOnLists; i++)
            {
                int index = dlovIndices[i];
                CtrlListBinding dependOnList = arrayDependOnLists[i];
                ListData dependOnListData = FindListData(dependOnList, arrayCurrentListData);
                if (dependOnListData == null)
                    throw new InvalidOperationException(String.Format("list data not found for dependent list {0}",
                                                        dependOnList.Id));
                // An index outside the item list makes the List indexer throw
                // ArgumentOutOfRangeException.
                listDataItem = dependOnListData.ListDataItems[index];
                arrayCurrentListData = listDataItem.DependentListData;
            }

            // arrayCurrentListData now holds the dependent lists belonging to the last chosen
            // item.
            return GetListItems(list, arrayCurrentListData);
        }

        /**
         * Reads List Data passed from application in response Xml
         */
        public void ReadResponseXml(XmlReader xmlreader)
        {
            Logger.CommonLogger.LogVerbose("entry");
            
            // A fresh reader is first moved onto the root node so that the element check below has
            // a node to inspect.
            if (xmlreader.ReadState == ReadState.Initial)
                xmlreader.Read();

            XmlUtils.VerifyElement(xmlreader, "BindingContainer");
            string id = XmlUtils.GetRequiredAttribute(xmlreader, "id");
            // The reply must belong to the same binding container that issued the request.
            if (!id.Equals(this.BindingContainer.Id))
                throw new InvalidOperationException(String.Format("returned binding container ID {0} != requested ID {1}",id, this.BindingContainer.Id));
            
            //pick up metadata for response - see whether the element should be read as an empty element with its 
            //attribute or read its children from the next read
            if (xmlreader.IsEmptyElement)
            { //nothing to be done - forget about this control and move on to the next element in the stream
                // The empty element is consumed so that the reader is left on the node after it.
                xmlreader.Read();
                Logger.CommonLogger.LogVerbose("exit - no lists");
                return;
            }
            else
                XmlUtils.Read(xmlreader);

            // List elements are matched to the cached top-level nodes by position, not by id. The
            // id is only checked against the node at that position. One more List element than
            // there are nodes makes the indexer throw.
            int currList = 0;
            while (true)
            {
                if (xmlreader.NodeType == XmlNodeType.Element)
                {
                    if (xmlreader.LocalName.Equals("List", StringComparison.OrdinalIgnoreCase))
                    {
                        string listId = XmlUtils.GetRequiredAttribute(xmlreader, "id");
                        // If the cache is null here, reading ListListData fetches it through the
                        // binding context first.
                        ListData listData = ListListData[currList++];
                        if (!listData.ListBinding.Id.Equals(listId))
                            throw new InvalidOperationException(
                                String.Format("returned list ID {0} != requested ID {1}",
                                listId, listData.ListBinding.Id));
                        // ListData.ReadResponseXml consumes the whole List element, including its
                        // end tag, so the loop resumes at the next sibling.
                        listData.ReadResponseXml(xmlreader);
                    }
                    else
                        throw new InvalidChildElementException("BindingContainer", xmlreader.LocalName);
                }
                else if (xmlreader.NodeType == XmlNodeType.EndElement)
                {   // Done with this element; return back to base processing.
                    // Consumes the BindingContainer end tag, leaving the reader on the following
                    // node for the caller.
                    xmlreader.Read();
                    break;
                }
                else
                {   // read to next element.
                    // Text and whitespace are skipped. The loop ends quietly if input runs out
                    // before the end tag.
                    if (!xmlreader.Read())
                        break;  // reach the end of the data
                }
            }
            Logger.CommonLogger.LogVerbose("exit");
        }

        /**
         * Writes Xml to capture any changes in model
         */
        public void WriteRequestXml(XmlWriter xmlwriter)
        {
            // Writes a listData element for the container, containing one nested metadata element
            // per top-level list. Dependent lists are nested inside their parent's element.
            Logger.CommonLogger.LogVerbose("entry");

            //write the listData container
            this.BindingContainer.WriteStartElement(xmlwriter, "listData", true);
            // The tree is rebuilt from UIListBindings before every write, which replaces any
            // cached data with empty nodes. UIListBindings must be non-null here, because it is
            // copied into a new list.
            SetListDataFromUIListBindings();
            foreach (ListData listData in ListListData)
                listData.WriteRequestXml(xmlwriter);
            xmlwriter.WriteEndElement();

            Logger.CommonLogger.LogVerbose("exit");
        }

        /**
         * Accesses list data for the list bindings
         */
        private List<ListData> ListListData
        {
            // Reads through this getter are lazy. When the field is null, GetBCListData is handed
            // this object, and whatever the field then holds is returned, which may still be null.
            get
            {
                if (m_listListData == null)
                    this.BindingContainer.BindingContext.GetBCListData(this);
                return m_listListData;
            }

            set
            {
                m_listListData = value;
            }
        }

        /**
         * Gets the list of UI list bindings
         */
        private List<CtrlListBinding> UIListBindings { get; set; }

        /**
         * Uses the given array of list bindings to obtain list items
         */
        private ListItems GetListItems(CtrlListBinding list, List<ListData> arrayListData)
        {
            // Searches only the nodes passed in, not their subtrees, and matches bindings by
            // reference.
            if (arrayListData == null) throw new ArgumentNullException("arrayListData");

            foreach (ListData listData in arrayListData)
            {
                if (listData.ListBinding == list)
                    return listData.GetListItems();
            }
            // Reached when the list is not among the nodes at this level, for example when the
            // wrong dependency path was walked.
            throw new InvalidOperationException(String.Format("items not found for list {0}", list.Id));
        }

        /**
         * Determines whether the given list is a top level list (not dependent on any other lists)
         */
        private bool IsTopLevelList(CtrlListBinding list, List<CtrlListBinding> lists)
        {
            // A list counts as top-level if it depends on nothing, or if the list it depends on is
            // not in the given set. A list only counts as a child when its parent is still waiting
            // in the set.
            if (list.DependsOnList == null)
                return true;

            foreach (CtrlListBinding listCompare in lists)
            {
                // The listCompare != list check keeps a list that names itself as its parent from
                // being treated as its own child.
                if (listCompare != list && listCompare == list.DependsOnList)
                    return false;
            }

            return true;
        }

        /**
         * Gets the dependent lists of the specified list and removes them from the given list of lists
         */
        private List<CtrlListBinding> GetDependentLists(CtrlListBinding list,List<CtrlListBinding> lists)
        {
            // Collects only direct children of the given list, by reference. Each one is removed
            // from the given list in place, so that no later pass handles it again.
            List<CtrlListBinding> arrayDependentLists = new List<CtrlListBinding>();
            int cListsCheck = lists.Count;

            for (int i = 0; i < cListsCheck; )
            {
                CtrlListBinding check = lists[i];
                if (check.DependsOnList != null && check.DependsOnList == list)
                {
                    arrayDependentLists.Add(check);
                    // After a removal the index stays the same and the bound shrinks, because the
                    // next element has moved into slot i.
                    lists.RemoveAt(i);
                    cListsCheck--;
                }
                else
                    i++;
            }
            return arrayDependentLists;
        }

        /**
         * Ensures that UI list bindings contain the specified list and setup with its dependent lists too
         */
        private void EnsureListBindings(CtrlListBinding list, List<CtrlListBinding> dependentLists)
        {
            // The bindings are rebuilt only when the list, or any list it depends on, is missing
            // from them.
            bool setupUIListBindings = false;

            if (UIListBindings == null)
                setupUIListBindings = true;
            else if (!UIListBindings.Contains(list))
                setupUIListBindings = true;
            else if (dependentLists != null)
            {
                foreach (CtrlListBinding clb in dependentLists)
                {
                    if (!UIListBindings.Contains(clb))
                    {
                        setupUIListBindings = true;
                        break;
                    }
                }
            }

            if (setupUIListBindings)
            {
                // The rebuild keeps only this list's family. Lists added earlier by
                // SetUIListBindings are dropped, and the cache is cleared so the data is fetched
                // again.
                ListListData = null;
                UIListBindings = new List<CtrlListBinding>();
                List<CtrlListBinding> aDependsOnList = list.GetDependsOnLists();
                AddUIListBinding((aDependsOnList != null && aDependsOnList.Count > 0) ? aDependsOnList[0] : list);
            }
        }

        /**
         * Adds the given list binding and its dependent lists if any to the array of UI list bindings
         */
        private void AddUIListBinding(CtrlListBinding list)
        {
            // Adds the binding and then, recursively, each of its dependent lists, depth first.
            // Parents therefore always come before their children. No duplicate check is made at
            // this level.
            UIListBindings.Add(list);
            if (list.DependentLists != null && list.DependentLists.Count > 0)
            {
                foreach (CtrlListBinding dependentList in list.DependentLists)
                    AddUIListBinding(dependentList);
            }
        }

        /**
         * Sets the array of list data based on the UI list bindings
         */
        private void SetListDataFromUIListBindings()
        {
            // Replaces the cache with a fresh tree of ListData nodes that has no items yet.
            ListListData = new List<ListData>();

            List<CtrlListBinding> listsRemaining = new List<CtrlListBinding>(UIListBindings);
            int cLists = listsRemaining.Count;
            // A top-level binding is removed at index i, and its whole dependent family is pulled
            // out of the remaining set. The index stays put and the bound is read again. For
            // example, [A, B] with B depending on A: at i=0, A is top-level and removed, B is
            // removed as A's child, and the loop ends with one root.
            for (int i = 0; i < cLists; )
            {
                CtrlListBinding listBinding = listsRemaining[i];
                if (IsTopLevelList(listBinding, listsRemaining))
                {
                    listsRemaining.RemoveAt(i);
                    Logger.CommonLogger.LogVerbose("requesting data for top-level list binding {0}", listBinding.Id);
                    ListData listData = new ListData(listBinding);
                    // Builds the subtree under this root and removes those bindings from
                    // listsRemaining.
                    GetDependentListData(listData, listsRemaining);
                    ListListData.Add(listData);

                    cLists = listsRemaining.Count;
                }
                else
                    i++;
            }
        }

        /**
         * Gets the list data for the dependent list bindings of the specified list data
         */
        private void GetDependentListData(ListData listData, List<CtrlListBinding> lists)
        {
            // Each level removes its direct children from lists before recursing, so a binding is
            // placed in the tree at most once.
            List<CtrlListBinding> arrayDependentLists = GetDependentLists(listData.ListBinding, lists);

            foreach (CtrlListBinding dependentList in arrayDependentLists)
            {
                ListData dependentListData = new ListData(dependentList);
                Logger.CommonLogger.LogVerbose("requesting data for dependent list binding {0} (depends on {1})", dependentList.Id,listData.ListBinding.Id);
                GetDependentListData(dependentListData, lists);
                listData.DependentListData.Add(dependentListData);
            }
        }

        /**
         * Finds the list data for the given list in the given array of list data
         */
        private static ListData FindListData(CtrlListBinding list, List<ListData> listListData)
        {
            // Matches by reference. Null is returned when the list is absent, and GetListItems
            // turns that into an exception.
            foreach (ListData listData in listListData)
            {
                if (listData.ListBinding == list)
                    return listData;
            }
            return null;
        }

        /**
         * List data for a CtrlListBinding
         */
        sealed class ListData
        {
            /// <summary>
            /// Copies the binding and, recursively, the dependent structure, but not items or
            /// RowCount. The result is an empty template that a ListDataItem can fill.
            /// </summary>
            public ListData(ListData listData)
                : this(listData.ListBinding)
            {
                foreach (ListData listDataCopy in listData.DependentListData)
                    DependentListData.Add(new ListData(listDataCopy));
            }

            public ListData(CtrlListBinding list)
            {
                ListBinding = list;
                DependentListData = new List<ListData>();
                ListDataItems = new List<ListDataItem>();
            }

            public CtrlListBinding ListBinding { get; private set; }
            /// <summary>
            /// Taken from the rowCount attribute of the reply. It is not checked against the number
            /// of Item elements read.
            /// </summary>
            public int RowCount { get; private set; }
            public List<ListData> DependentListData { get; private set; }
            public List<ListDataItem> ListDataItems { get; private set; }

            /**
             * Gets the list items data for the list
             */
            public ListItems GetListItems()
            {
                // Item i in the result comes from item i in the reply. A list with no items gives
                // a zero-length array.
                ListItems listItems = new ListItems();
                int cItems = this.ListDataItems.Count;
                listItems.Items = new ListItem[cItems];
                for (int i = 0; i < cItems; i++)
                {
                    ListDataItem listItem = ListDataItems[i];
                    ListItem listItemCur = listItems.Items[i] = new ListItem();
                    listItemCur.RowKey = listItem.RowKey;
                    listItemCur.Value = listItem.DisplayValue;
                }
                return listItems;
            }

            /**
             * Writes request Xml for this list data
             */
            public void WriteRequestXml(XmlWriter xmlwriter)
            {
                this.ListBinding.WriteStartElement(xmlwriter, "metadata", true);
                // A negative RowLimit writes no limit attributes. returnRowsWhenLimitExceeded is
                // written only when a limit is set and its value is false.
                if (this.ListBinding.RowLimit >= 0)
                {
                    xmlwriter.WriteAttributeString("rowLimit", this.ListBinding.RowLimit.ToString());
                    if (!this.ListBinding.ReturnRowsWhenLimitExceeded)
                        xmlwriter.WriteAttributeString("returnRowsWhenLimitExceeded", "false");
                }
                CtrlHierNodeBinding treeNode = this.ListBinding.TreeNode;
                // A list bound to a tree node also describes that node's path, inside its own
                // element.
                if (treeNode != null)
                    WriteTreeNodeElement(xmlwriter, treeNode);
                // Dependent lists are written inside this element, so the request nests the same
                // way as the tree.
                foreach(ListData listData in this.DependentListData)
                        listData.WriteRequestXml(xmlwriter);
                xmlwriter.WriteEndElement();
            }

            /**
             * Reads List Data Response Xml
             */
            public void ReadResponseXml(XmlReader xmlreader)
            {
                string sRowCount = XmlUtils.GetRequiredAttribute(xmlreader,"rowCount");
                // int.Parse throws FormatException for a value that is not an integer.
                this.RowCount = int.Parse(sRowCount);
                if (this.RowCount == 0)
                    Logger.CommonLogger.LogVerbose("Zero rows returned for list {0}", ListBinding.Id);
                if (xmlreader.IsEmptyElement)
                {   // empty <List...>
                    // An empty List element has no items. Reading past it leaves ListDataItems
                    // empty.
                    xmlreader.Read();
                    return;
                }

                //move to next element and see if it is an empty List element 
                xmlreader.Read();

                while (true)
                {
                    if (xmlreader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlreader.LocalName.Equals("Item",StringComparison.OrdinalIgnoreCase))
                        {
                            // Each item starts with its own copy of this list's dependent
                            // template. The tree must therefore already be built, as
                            // WriteRequestXml does, before the reply is read.
                            ListDataItem item = new ListDataItem(this);
                            item.ReadResponseXml(xmlreader);
                            this.ListDataItems.Add(item);
                        }
                        else
                            throw new InvalidChildElementException("List",xmlreader.LocalName);

                    }
                    else if (xmlreader.NodeType == XmlNodeType.EndElement)
                    {   // Done with this element; return back to base processing.
                        // Consumes the List end tag, so the caller resumes at the next sibling.
                        xmlreader.Read();
                        break;
                    }
                    else
                    {   // read to next element.
                        if (!xmlreader.Read())
                            break;  // reach the end of the data
                    }
                }
            }

            /// <summary>
            /// Writes the tree element, then one nested element per node from the root down to
            /// treeNode, then closes them in reverse order. For example, node N with parent P and
            /// grandparent R gives the order [R, P, N], written as tree(R(P(N))).
            /// </summary>
            private void WriteTreeNodeElement(XmlWriter xmlwriter, CtrlHierNodeBinding treeNode)
            {
                List<CtrlHierNodeBinding> arrayNodes = new List<CtrlHierNodeBinding>();
                arrayNodes.Add(treeNode);
                // Each parent is inserted at the front, so the list ends up ordered from the root
                // down.
                for (CtrlHierNodeBinding parentNode = treeNode.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
                    arrayNodes.Insert(0, parentNode);

                CtrlHierBinding ctrlHierBinding = treeNode.Tree;
                ctrlHierBinding.WriteStartElement(xmlwriter, "metadata", true);
                foreach (CtrlHierNodeBinding ctrlHierNodeBinding in arrayNodes)
                    ctrlHierNodeBinding.WriteStartElement(xmlwriter, "metadata", true);
                // One end element is written per node, and then one more for the tree element at
                // 478.
                for (int i = arrayNodes.Count; i > 0; i--)
                    xmlwriter.WriteEndElement();
                xmlwriter.WriteEndElement();

            }
        }

        /**
         * List data item for a list
         */
        sealed class ListDataItem
        {
            /// <summary>
            /// Copies the owner's dependent template, so this item's dependent lists can be filled
            /// without touching other items.
            /// </summary>
            public ListDataItem(ListData owner)
            {
                Owner = owner;
                DependentListData = new List<ListData>();
                foreach (ListData list in Owner.DependentListData)
                        DependentListData.Add(new ListData(list));
            }
            public ListData Owner { get; private set; }
            public string RowKey { get; private set; }
            public string DisplayValue { get; private set; }
            public List<ListData> DependentListData { get; private set; }

            public void ReadResponseXml(XmlReader xmlreader)
            {
                // add the item
                RowKey = xmlreader.GetAttribute("rowKey");

                // RowKey is null if the rowKey attribute is absent. An empty Item keeps a null
                // DisplayValue.
                if (xmlreader.IsEmptyElement)
                {   // an empty Item element.
                    xmlreader.Read();
                    return;
                }

                //move to the next element (Value or List or EndElement ...)
                xmlreader.Read();
                // Nested List elements are matched by position to this item's copied dependent
                // lists, and the id must match at that position.
                int nextList = 0;
                while (true)
                {
                    if (xmlreader.NodeType == XmlNodeType.Element)
                    {
                        string localName = xmlreader.LocalName;
                        if (localName.Equals("Value", StringComparison.OrdinalIgnoreCase))
                        {
                            // A second Value element overwrites the first.
                            DisplayValue = XmlUtils.ReadXmlElementValue(xmlreader, "Value");
                        }
                        else if (localName.Equals("List", StringComparison.OrdinalIgnoreCase))
                        {
                            string listId = XmlUtils.GetRequiredAttribute(xmlreader, "id");
                            ListData listData = DependentListData[nextList++];
                            if (!listData.ListBinding.Id.Equals(listId))
                                throw new InvalidOperationException((String.Format("list id {0} != expected list id {1}", listId, listData.ListBinding.Id)));
                            listData.ReadResponseXml(xmlreader);
                        }
                        else
                            throw new InvalidChildElementException("Item", localName);
                    }
                    else if (xmlreader.NodeType == XmlNodeType.EndElement)
                    {   // Done with this element; return back to base processing.
                        // Consumes the Item end tag, leaving the reader on the next sibling for
                        // ListData.ReadResponseXml.
                        xmlreader.Read();
                        return;
                    }
                    else
                    {   // read to next element.
                        if (!xmlreader.Read())
                            break;  // reach the end of the data
                    }
                }
            }
        }
    }
}
