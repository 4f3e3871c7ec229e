/*
 * Stand-in for the server web application (stubs/server): one user session and the binding
 * containers it serves. A session works on its own copies of the view objects, keeps the current
 * row of each iterator per binding container, and its savepoints. A binding container is answered
 * from its page definition: metadata, data (the current row of each row binding), list data (of the
 * list bindings, and of tree attributes whose Item Binds a list binding), and
 * the changes a request carries (current row, attribute values, list selections, actions: create
 * and delete a row, commit, rollback, navigation), in the order they come, then checks the rows it
 * changed (mandatory attributes, keys) and answers their errors. Values travel URL-encoded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace ServerStandIn
{
    /// <summary>A failure the client reads as a typed DIServletResponse error.</summary>
    internal sealed class ServletException : Exception
    {
        public readonly string Type;

        public ServletException(string type, string message) : base(message)
        {
            Type = type;
        }
    }

    internal sealed class Session
    {
        private sealed class Snapshot
        {
            public Dictionary<string, ViewObject> Working;
            public Dictionary<string, int> Currency;
            public bool Dirty;
        }

        public readonly string Id;
        public Dictionary<string, ViewObject> Working = new Dictionary<string, ViewObject>();
        public Dictionary<string, int> Currency = new Dictionary<string, int>();
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public bool Dirty;
        private readonly Dictionary<string, Snapshot> m_savepoints = new Dictionary<string, Snapshot>();
        // New rows' keys count over all sessions: a committed row keeps its key, and the view objects are shared.
        private static int s_newRows;

        public Session(string id)
        {
            Id = id;
        }

        public ViewObject View(SampleModel model, string name)
        {
            ViewObject vo;
            if (!Working.TryGetValue(name, out vo))
            {
                if (!model.ViewObjects.TryGetValue(name, out vo))
                    throw new ServletException("oracle.jbo.NoDefException", "view object not found: " + name);
                vo = vo.Copy();
                Working[name] = vo;
            }
            return vo;
        }

        public string NewRowKey()
        {
            return "new" + (++s_newRows).ToString(CultureInfo.InvariantCulture);
        }

        public string CreateSavepoint()
        {
            string id = "sp" + (m_savepoints.Count + 1).ToString(CultureInfo.InvariantCulture);
            m_savepoints[id] = new Snapshot
            {
                Working = Working.ToDictionary(p => p.Key, p => p.Value.Copy()),
                Currency = new Dictionary<string, int>(Currency),
                Dirty = Dirty
            };
            return id;
        }

        public bool RestoreSavepoint(string id)
        {
            Snapshot s;
            if (id == null || !m_savepoints.TryGetValue(id, out s))
                return false;
            Working = s.Working.ToDictionary(p => p.Key, p => p.Value.Copy());
            Currency = new Dictionary<string, int>(s.Currency);
            Dirty = s.Dirty;
            return true;
        }
    }

    /// <summary>One binding container of a session, for the length of one request.</summary>
    internal sealed class BindingContainerHandler
    {
        private const string JboAttrException = "oracle.jbo.AttrSetValException";
        private const string JboValidationException = "oracle.jbo.AttrValException";
        private const string RowLimitExceeded = "oracle.adf.desktopintegration.exception.RowLimitExceeded";

        private readonly SampleModel m_model;
        private readonly Session m_session;
        private readonly PageDefinition m_pageDef;
        private readonly string m_id;
        private readonly List<XElement> m_errors = new List<XElement>();
        private readonly List<KeyValuePair<ViewObject, Row>> m_changedRows = new List<KeyValuePair<ViewObject, Row>>();

        public BindingContainerHandler(SampleModel model, Session session, string bcId)
        {
            m_model = model;
            m_session = session;
            m_id = bcId;
            if (bcId == null || !model.PageDefinitions.TryGetValue(bcId, out m_pageDef))
                throw new ServletException("oracle.adf.model.binding.DCBindingContainerNotFound", "binding container not found: " + bcId);
        }

        public static string Encode(string value)
        {
            return String.IsNullOrEmpty(value) ? null : HttpUtility.UrlEncode(value, Encoding.UTF8);
        }

        public static string Decode(XElement e)
        {
            string v = e == null ? null : e.Nodes().OfType<XText>().Select(t => t.Value).FirstOrDefault();
            v = v == null ? null : HttpUtility.UrlDecode(v, Encoding.UTF8);
            return String.IsNullOrEmpty(v) ? null : v;
        }

        private static XElement Value(XName name, string value, params object[] content)
        {
            var e = new XElement(name, content);
            if (!String.IsNullOrEmpty(value))
                e.Add(new XText(Encode(value)));
            return e;
        }

        #region iterators

        private ViewObject IteratorView(string iterator)
        {
            string voName;
            if (iterator == null || !m_pageDef.Iterators.TryGetValue(iterator, out voName))
                throw new ServletException("oracle.jbo.NoDefException", "iterator not found: " + iterator);
            return m_session.View(m_model, voName);
        }

        private int CurrentIndex(string iterator)
        {
            int count = IteratorView(iterator).Rows.Count, index;
            if (!m_session.Currency.TryGetValue(m_id + "/" + iterator, out index))
                index = 0;
            return Math.Min(index, count - 1);
        }

        private void SetCurrentIndex(string iterator, int index)
        {
            m_session.Currency[m_id + "/" + iterator] = index;
        }

        private Row CurrentRow(string iterator)
        {
            int index = CurrentIndex(iterator);
            return index < 0 ? null : IteratorView(iterator).Rows[index];
        }

        private PageBinding Binding(string id, string element)
        {
            PageBinding b = m_pageDef.Bindings.FirstOrDefault(x => x.Id == id);
            if (b == null)
                throw new ServletException("oracle.jbo.NoDefException", element + " binding not found: " + id);
            return b;
        }

        /// <summary>The list of a tree attribute: the list binding its Item Binds, over the tree's current row.</summary>
        private PageBinding TreeList(PageBinding tree, string attrId)
        {
            string listId;
            if (attrId == null || !tree.AttrLists.TryGetValue(attrId, out listId))
                throw new ServletException("oracle.jbo.NoDefException", "List binding not found: " + tree.Id + "." + attrId);
            PageBinding list = Binding(listId, "List");
            return new PageBinding
            {
                Kind = "list", Id = attrId, Iterator = tree.Iterator, ListIterator = list.ListIterator, HasNullValue = list.HasNullValue,
                AttrNames = new List<string> { attrId }, ListAttrNames = list.ListAttrNames, ListDisplayAttrNames = list.ListDisplayAttrNames,
            };
        }

        #endregion

        #region metadata

        private static XElement AttrMetadata(AttrDef def)
        {
            var e = new XElement("Attribute", new XAttribute("id", def.Id), new XAttribute("datatype", def.DataType));
            if (def.Label != null) e.Add(new XAttribute("label", def.Label));
            if (def.Mandatory) e.Add(new XAttribute("mandatory", "true"));
            if (def.Updateable != null) e.Add(new XAttribute("updateable", def.Updateable));
            return e;
        }

        private IEnumerable<XElement> AttrMetadata(string iterator, IEnumerable<string> attrs)
        {
            ViewObject vo = IteratorView(iterator);
            foreach (string a in attrs)
            {
                AttrDef def = vo.GetAttr(a);
                if (def == null)
                    throw new ServletException("oracle.jbo.NoDefException", "attribute not found: " + vo.Name + "." + a);
                yield return AttrMetadata(def);
            }
        }

        public XElement Metadata()
        {
            var bc = new XElement("BindingContainer", new XAttribute("id", m_id), new XAttribute("contentType", "metadata"), new XAttribute("version", "1.3"));
            foreach (var p in m_pageDef.Parameters)
                bc.Add(new XElement("Parameter", new XAttribute("id", p.Key), new XAttribute("expr", p.Value ?? "")));
            foreach (PageBinding b in m_pageDef.Bindings)
            {
                switch (b.Kind)
                {
                    case "attributeValues":
                        bc.Add(new XElement("Attributes", new XAttribute("id", b.Id), AttrMetadata(b.Iterator, b.AttrNames)));
                        break;
                    case "action":
                        bc.Add(new XElement("Action", new XAttribute("id", b.Id)));
                        break;
                    case "table":
                        bc.Add(new XElement("Table", new XAttribute("id", b.Id), new XElement("Attributes", AttrMetadata(b.Iterator, b.AttrNames))));
                        break;
                    case "tree":
                        var node = new XElement("TreeNode", new XAttribute("id", b.NodeId), new XElement("Attributes", AttrMetadata(b.Iterator, b.AttrNames)));
                        foreach (XElement attr in node.Element("Attributes").Elements().Where(a => b.AttrLists.ContainsKey((string)a.Attribute("id"))))
                            attr.Add(new XAttribute("hasLov", "true"));
                        if (b.AttrLists.Count > 0)
                            node.Add(new XElement("Region", new XAttribute("id", b.NodeId), b.AttrLists.Keys.Select(a => ListMetadata(TreeList(b, a)))));
                        bc.Add(new XElement("Tree", new XAttribute("id", b.Id), node));
                        break;
                    case "list":
                        bc.Add(ListMetadata(b));
                        break;
                }
            }
            return bc;
        }

        /// <summary>The attribute a list shows in its cell: its first display attribute, else its key attribute.</summary>
        private static IEnumerable<string> ShownAttr(PageBinding b)
        {
            return (b.ListDisplayAttrNames.Count > 0 ? b.ListDisplayAttrNames : b.ListAttrNames).Take(1);
        }

        private XElement ListMetadata(PageBinding b)
        {
            var list = new XElement("List", new XAttribute("id", b.Id),
                new XElement("Attributes", AttrMetadata(b.ListIterator, ShownAttr(b))),
                new XElement("SourceAttributes", AttrMetadata(b.Iterator, b.AttrNames.Take(1))));
            if (b.HasNullValue)
                list.Add(new XAttribute("hasNullValue", "true"));
            return list;
        }

        #endregion

        #region data

        private static XElement RowXml(Row row, IEnumerable<string> attrs)
        {
            return new XElement("Row", new XAttribute("rowKey", row.Key),
                attrs.Select(a => Value("Attribute", row.Get(a), new XAttribute("id", a))));
        }

        private XElement RangeXml(XName name, string id, PageBinding b)
        {
            ViewObject vo = IteratorView(b.Iterator);
            int index = CurrentIndex(b.Iterator);
            var e = new XElement(name, new XAttribute("id", id),
                new XAttribute("rowCount", vo.Rows.Count.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("currentRow", index.ToString(CultureInfo.InvariantCulture)));
            if (index >= 0)
                e.Add(RowXml(vo.Rows[index], b.AttrNames));
            return e;
        }

        private int ListIndex(PageBinding b)
        {
            Row source = CurrentRow(b.Iterator);
            string value = source == null ? null : source.Get(b.AttrNames[0]);
            return value == null ? -1 : IteratorView(b.ListIterator).Rows.FindIndex(r => r.Get(b.ListAttrNames[0]) == value);
        }

        private bool ActionEnabled(PageBinding b)
        {
            switch ((b.ActionName ?? b.Id).ToLowerInvariant())
            {
                case "removecurrentrow":
                case "delete":
                    return CurrentRow(b.Iterator) != null;
                case "committransaction":
                case "commit":
                case "rollbacktransaction":
                case "rollback":
                    return m_session.Dirty;
                case "first":
                case "previous":
                    return CurrentIndex(b.Iterator) > 0;
                case "next":
                case "last":
                    return CurrentIndex(b.Iterator) < IteratorView(b.Iterator).Rows.Count - 1;
                default:
                    return true;
            }
        }

        public XElement Data()
        {
            var bc = new XElement("BindingContainer", new XAttribute("id", m_id), new XAttribute("contentType", "data"));
            foreach (PageBinding b in m_pageDef.Bindings)
            {
                switch (b.Kind)
                {
                    case "attributeValues":
                        Row row = CurrentRow(b.Iterator);
                        bc.Add(new XElement("Attributes", new XAttribute("id", b.Id),
                            b.AttrNames.Select(a => Value("Attribute", row == null ? null : row.Get(a), new XAttribute("id", a)))));
                        break;
                    case "action":
                        bc.Add(new XElement("Action", new XAttribute("id", b.Id), new XAttribute("enabled", ActionEnabled(b) ? "true" : "false")));
                        break;
                    case "table":
                        bc.Add(RangeXml("Table", b.Id, b));
                        break;
                    case "tree":
                        XElement node = RangeXml("TreeNode", b.NodeId, b);
                        if (b.AttrLists.Count > 0)
                            node.Add(new XElement("Region", new XAttribute("id", b.NodeId), b.AttrLists.Keys.Select(a => ListXml(TreeList(b, a)))));
                        bc.Add(new XElement("Tree", new XAttribute("id", b.Id), node));
                        break;
                    case "list":
                        bc.Add(ListXml(b));
                        break;
                }
            }
            bc.Add(m_errors);
            return bc;
        }

        private XElement ListXml(PageBinding b)
        {
            ViewObject listVo = IteratorView(b.ListIterator);
            int index = ListIndex(b);
            var list = new XElement("List", new XAttribute("id", b.Id),
                new XAttribute("rowCount", listVo.Rows.Count.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("currentRow", index.ToString(CultureInfo.InvariantCulture)));
            if (index >= 0)
                list.Add(RowXml(listVo.Rows[index], ShownAttr(b)));
            return list;
        }

        #endregion

        #region changes

        private void AddError(string type, string message, Row row, string attrId)
        {
            var e = new XElement("JavaJboException", new XAttribute("type", type), new XAttribute("prefix", "JBO"), new XAttribute("severity", "error"));
            if (row != null) e.Add(new XAttribute("rowKey", row.Key));
            if (attrId != null) e.Add(new XAttribute("attributeId", attrId));
            e.Add(Value("Text", message), Value("DisplayMessage", message));
            m_errors.Add(e);
        }

        /// <summary>The value in its canonical form for the data type; null with an error when it does not fit.</summary>
        private static bool Canonical(AttrDef def, string value, out string canonical, out string error)
        {
            canonical = value;
            error = null;
            if (value == null)
                return true;
            switch (def.DataType)
            {
                case "oracle.jbo.domain.Number":
                case "java.math.BigDecimal":
                case "java.lang.Integer":
                case "java.lang.Long":
                case "java.lang.Short":
                case "java.lang.Double":
                case "java.lang.Float":
                case "int":
                case "long":
                case "short":
                case "double":
                case "float":
                    decimal d;
                    if (!Decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    {
                        error = "Attribute " + def.Id + ": \"" + value + "\" is not a number.";
                        return false;
                    }
                    canonical = d.ToString(CultureInfo.InvariantCulture);
                    return true;
                case "java.sql.Date":
                    DateTime date;
                    if (!DateTime.TryParseExact(value, "yyyy'-'MM'-'dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        error = "Attribute " + def.Id + ": \"" + value + "\" is not a date (yyyy-MM-dd).";
                        return false;
                    }
                    return true;
                case "oracle.jbo.domain.Date":
                case "oracle.jbo.domain.Timestamp":
                case "java.sql.Timestamp":
                case "java.util.Date":
                    DateTime ts;
                    if (!DateTime.TryParseExact(value, "yyyy'-'MM'-'dd HH':'mm':'ss 'GMT'", CultureInfo.InvariantCulture, DateTimeStyles.None, out ts))
                    {
                        error = "Attribute " + def.Id + ": \"" + value + "\" is not a timestamp (yyyy-MM-dd HH:mm:ss GMT).";
                        return false;
                    }
                    return true;
                case "boolean":
                case "java.lang.Boolean":
                    if (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)) canonical = "1";
                    else if (value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase)) canonical = "0";
                    else
                    {
                        error = "Attribute " + def.Id + ": \"" + value + "\" is not a boolean.";
                        return false;
                    }
                    return true;
                default:
                    return true;
            }
        }

        private void SetAttribute(string iterator, string attrId, string value)
        {
            ViewObject vo = IteratorView(iterator);
            Row row = CurrentRow(iterator);
            AttrDef def = vo.GetAttr(attrId);
            if (def == null)
            {
                AddError(JboAttrException, "Attribute " + attrId + " not found in " + vo.Name + ".", row, attrId);
                return;
            }
            if (row == null)
            {
                AddError(JboAttrException, "No current row in " + vo.Name + " to set " + attrId + ".", null, attrId);
                return;
            }
            if ("Never".Equals(def.Updateable) || ("WhileNew".Equals(def.Updateable) && !row.IsNew))
            {
                if (row.Get(attrId) != value)
                    AddError(JboAttrException, "Attribute " + attrId + " cannot be changed.", row, attrId);
                return;
            }
            string canonical, error;
            if (!Canonical(def, value, out canonical, out error))
            {
                AddError(JboAttrException, error, row, attrId);
                return;
            }
            if (row.Get(attrId) != canonical)
            {
                row.Values[attrId] = canonical;
                m_session.Dirty = true;
                m_changedRows.Add(new KeyValuePair<ViewObject, Row>(vo, row));
            }
        }

        /// <summary>Moves the iterator as a Row/List/TreeNode element says: currentRow, rowKey or PositionByAttribute.</summary>
        private void Position(XElement e, string iterator, string attrForValue)
        {
            ViewObject vo = IteratorView(iterator);
            string currentRow = (string)e.Attribute("currentRow"), rowKey = (string)e.Attribute("rowKey");
            XElement byAttr = e.Element("PositionByAttribute");
            int index;
            if (currentRow != null)
                index = Int32.Parse(currentRow, CultureInfo.InvariantCulture);
            else if (rowKey != null)
                index = vo.Rows.FindIndex(r => r.Key == rowKey);
            else if (byAttr != null)
            {
                string attr = (string)byAttr.Attribute("id") ?? attrForValue, value = Decode(byAttr);
                index = vo.Rows.FindIndex(r => r.Get(attr) == value);
            }
            else
                return;
            if (index < -1 || index >= vo.Rows.Count || (index == -1 && rowKey != null))
            {
                AddError("oracle.jbo.RowNotFoundException", "Row not found in " + vo.Name + ".", null, null);
                return;
            }
            SetCurrentIndex(iterator, index);
        }

        private void CheckRowLimit(XElement e, string iterator)
        {
            string limit = (string)e.Attribute("rowLimit");
            if (limit != null && (string)e.Attribute("returnRowsWhenLimitExceeded") == "false"
                && IteratorView(iterator).Rows.Count > Int32.Parse(limit, CultureInfo.InvariantCulture))
            {
                throw new ServletException(RowLimitExceeded, "row limit " + limit + " exceeded in " + (string)e.Attribute("id"));
            }
        }

        private void ApplyRange(XElement node, PageBinding b)
        {
            CheckRowLimit(node, b.Iterator);
            Position(node, b.Iterator, null);
            foreach (XElement row in node.Elements("Row"))
                foreach (XElement attr in row.Elements("Attribute"))
                    SetAttribute(b.Iterator, (string)attr.Attribute("id"), Decode(attr));
        }

        private void ApplyList(XElement e, PageBinding b)
        {
            ViewObject listVo = IteratorView(b.ListIterator);
            string currentRow = (string)e.Attribute("currentRow"), rowKey = (string)e.Attribute("rowKey");
            XElement byAttr = e.Element("PositionByAttribute");
            Row selected;
            if (currentRow != null)
            {
                int index = Int32.Parse(currentRow, CultureInfo.InvariantCulture);
                selected = index >= 0 && index < listVo.Rows.Count ? listVo.Rows[index] : null;
                if (selected == null && !(index == -1 && b.HasNullValue))
                {
                    AddError("oracle.jbo.RowNotFoundException", "List " + b.Id + " has no row " + currentRow + ".", null, b.AttrNames[0]);
                    return;
                }
            }
            else if (rowKey != null || byAttr != null)
            {
                string value = byAttr == null ? null : Decode(byAttr);
                string attr = byAttr == null ? null : ((string)byAttr.Attribute("id") ?? b.ListAttrNames[0]);
                selected = rowKey != null ? listVo.Rows.FirstOrDefault(r => r.Key == rowKey) : listVo.Rows.FirstOrDefault(r => r.Get(attr) == value);
                if (selected == null && !(value == null && b.HasNullValue))
                {
                    AddError(JboAttrException, "\"" + (value ?? rowKey) + "\" is not in list " + b.Id + ".", CurrentRow(b.Iterator), b.AttrNames[0]);
                    return;
                }
            }
            else
                return;
            SetAttribute(b.Iterator, b.AttrNames[0], selected == null ? null : selected.Get(b.ListAttrNames[0]));
        }

        private void Invoke(PageBinding b)
        {
            string action = (b.ActionName ?? b.Id).ToLowerInvariant();
            switch (action)
            {
                case "createinsertrow":
                case "createinsert":
                case "create":
                {
                    ViewObject vo = IteratorView(b.Iterator);
                    var row = new Row { Key = m_session.NewRowKey(), IsNew = true };
                    foreach (AttrDef a in vo.Attributes)
                        row.Values[a.Id] = null;
                    int index = Math.Max(CurrentIndex(b.Iterator), 0);
                    vo.Rows.Insert(index, row);
                    SetCurrentIndex(b.Iterator, index);
                    m_session.Dirty = true;
                    break;
                }
                case "removecurrentrow":
                case "delete":
                {
                    int index = CurrentIndex(b.Iterator);
                    if (index < 0)
                    {
                        AddError("oracle.jbo.RowNotFoundException", "No current row to delete.", null, null);
                        break;
                    }
                    IteratorView(b.Iterator).Rows.RemoveAt(index);
                    SetCurrentIndex(b.Iterator, index);
                    m_session.Dirty = true;
                    break;
                }
                case "committransaction":
                case "commit":
                    Commit();
                    break;
                case "rollbacktransaction":
                case "rollback":
                    m_session.Working.Clear();
                    m_session.Dirty = false;
                    break;
                case "first":
                case "previous":
                case "next":
                case "last":
                {
                    int count = IteratorView(b.Iterator).Rows.Count, index = CurrentIndex(b.Iterator);
                    index = action == "first" ? 0 : action == "last" ? count - 1 : action == "next" ? index + 1 : index - 1;
                    SetCurrentIndex(b.Iterator, Math.Max(Math.Min(index, count - 1), count == 0 ? -1 : 0));
                    break;
                }
                default:
                    AddError("oracle.jbo.InvalidOperException", "Action " + b.Id + " (" + b.ActionName + ") is not supported.", null, null);
                    break;
            }
        }

        /// <summary>
        /// This stub checks only mandatory attributes and duplicate keys, besides the data-type
        /// parsing in Canonical. ADF Business Components also runs the validation rules declared on
        /// its attributes and entity objects.
        /// </summary>
        private void CheckMandatory(ViewObject vo, Row row)
        {
            foreach (AttrDef a in vo.Attributes.Where(a => a.Mandatory && row.Get(a.Id) == null))
                AddError(JboValidationException, "Attribute " + a.Id + " in " + vo.Name + " is required.", row, a.Id);
        }

        /// <summary>Validates the rows a request changed, as the server does before it answers: each row's errors come back with its own reply.</summary>
        private void ValidateChangedRows()
        {
            foreach (var changed in m_changedRows.Distinct())
            {
                ViewObject vo = changed.Key;
                Row row = changed.Value;
                if (!vo.Rows.Contains(row) || m_session.View(m_model, vo.Name) != vo)
                    continue;
                CheckMandatory(vo, row);
                string key = vo.KeyAttribute == null ? null : row.Get(vo.KeyAttribute);
                if (key != null && vo.Rows.Any(r => r != row && r.Get(vo.KeyAttribute) == key))
                    AddError("oracle.jbo.TooManyObjectsException", "Another row of " + vo.Name + " has the key " + key + ".", row, vo.KeyAttribute);
            }
            m_changedRows.Clear();
        }

        private void Commit()
        {
            m_changedRows.Clear();
            int errors = m_errors.Count;
            foreach (ViewObject vo in m_session.Working.Values)
            {
                foreach (Row row in vo.Rows)
                    CheckMandatory(vo, row);
                var keys = new HashSet<string>();
                foreach (Row row in vo.Rows.Where(r => vo.KeyAttribute != null && r.Get(vo.KeyAttribute) != null))
                    if (!keys.Add(row.Get(vo.KeyAttribute)))
                        AddError("oracle.jbo.TooManyObjectsException", "Another row of " + vo.Name + " has the key " + row.Get(vo.KeyAttribute) + ".", row, vo.KeyAttribute);
            }
            if (m_errors.Count > errors)
                return;
            foreach (ViewObject vo in m_session.Working.Values)
            {
                foreach (Row row in vo.Rows)
                    row.IsNew = false;
                // Here a commit only clears each working row's new flag and copies each working
                // view object into the shared model that all sessions read. An ADF Business
                // Components commit posts the pending changes through its entity objects to the
                // database transaction.
                m_model.ViewObjects[vo.Name] = vo.Copy();
            }
            m_session.Dirty = false;
        }

        /// <summary>Applies a BindingContainer element of a request (parameters, row limits and queued changes) in document order.</summary>
        public void Apply(XElement request)
        {
            foreach (XElement e in request.Elements())
            {
                string id = (string)e.Attribute("id");
                switch (e.Name.LocalName)
                {
                    case "Parameter":
                        m_session.Parameters[m_id + "/" + id] = Decode(e);
                        break;
                    case "Attributes":
                        PageBinding attrs = Binding(id, "Attributes");
                        foreach (XElement attr in e.Elements("Attribute"))
                            SetAttribute(attrs.Iterator, (string)attr.Attribute("id"), Decode(attr));
                        break;
                    case "Table":
                        ApplyRange(e, Binding(id, "Table"));
                        break;
                    case "Tree":
                        PageBinding tree = Binding(id, "Tree");
                        foreach (XElement node in e.Elements("TreeNode"))
                        {
                            ApplyRange(node, tree);
                            foreach (XElement treeList in node.Elements("Region").Elements("List"))
                                ApplyList(treeList, TreeList(tree, (string)treeList.Attribute("id")));
                        }
                        break;
                    case "List":
                        PageBinding list = Binding(id, "List");
                        CheckRowLimit(e, list.ListIterator);
                        ApplyList(e, list);
                        break;
                    case "Action":
                        Invoke(Binding(id, "Action"));
                        break;
                }
            }
            ValidateChangedRows();
        }

        /// <summary>The items of the lists a list-data request names: row key and display value.</summary>
        public XElement ListData(XElement request)
        {
            var bc = new XElement("BindingContainer", new XAttribute("id", m_id));
            foreach (XElement e in request.Elements("List"))
            {
                XElement tree = e.Element("Tree");
                PageBinding b = tree == null ? Binding((string)e.Attribute("id"), "List") : TreeList(Binding((string)tree.Attribute("id"), "Tree"), (string)e.Attribute("id"));
                CheckRowLimit(e, b.ListIterator);
                ViewObject vo = IteratorView(b.ListIterator);
                List<string> display = b.ListDisplayAttrNames.Count > 0 ? b.ListDisplayAttrNames : b.ListAttrNames;
                bc.Add(new XElement("List", new XAttribute("id", b.Id), new XAttribute("rowCount", vo.Rows.Count.ToString(CultureInfo.InvariantCulture)),
                    vo.Rows.Select(r => new XElement("Item", new XAttribute("rowKey", r.Key),
                        Value("Value", String.Join(" ", display.Select(a => r.Get(a)).Where(v => v != null)))))));
            }
            return bc;
        }

        public bool HasErrors
        {
            get { return m_errors.Count > 0; }
        }

        #endregion
    }
}
