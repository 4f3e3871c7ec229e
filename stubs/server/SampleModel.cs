/*
 * Stand-in for the server web application (stubs/server): the sample model it serves. Reads the
 * application home (the .jws, its project's .jpr, META-INF/adfm.xml, the .cpx registry and the page
 * definitions), the resource bundles (.properties) and the data file with the view objects'
 * attributes and rows, the server information and the tamper check settings. The rows are kept in
 * memory; sessions work on copies and a commit replaces them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ServerStandIn
{
    /// <summary>The attribute definition of a view object attribute.</summary>
    internal sealed class AttrDef
    {
        public string Id, DataType, Label, Updateable;
        public bool Mandatory;
    }

    /// <summary>A row: a key that does not change and the attribute values (null for no value).</summary>
    internal sealed class Row
    {
        public string Key;
        public bool IsNew;
        public Dictionary<string, string> Values = new Dictionary<string, string>();

        public Row Copy()
        {
            return new Row { Key = Key, IsNew = IsNew, Values = new Dictionary<string, string>(Values) };
        }

        public string Get(string attr)
        {
            string v;
            return Values.TryGetValue(attr, out v) ? v : null;
        }
    }

    /// <summary>A view object: its attributes and rows.</summary>
    internal sealed class ViewObject
    {
        public string Name, KeyAttribute;
        public List<AttrDef> Attributes = new List<AttrDef>();
        public List<Row> Rows = new List<Row>();

        public AttrDef GetAttr(string id)
        {
            return Attributes.FirstOrDefault(a => a.Id == id);
        }

        public ViewObject Copy()
        {
            return new ViewObject { Name = Name, KeyAttribute = KeyAttribute, Attributes = Attributes, Rows = Rows.Select(r => r.Copy()).ToList() };
        }
    }

    /// <summary>A binding of a page definition.</summary>
    internal sealed class PageBinding
    {
        public string Kind;          // attributeValues, tree, table, list, action
        public string Id, Iterator, NodeId, ListIterator, ActionName;
        public bool HasNullValue;
        public List<string> AttrNames = new List<string>();
        public List<string> ListAttrNames = new List<string>();
        public List<string> ListDisplayAttrNames = new List<string>();
        public Dictionary<string, string> AttrLists = new Dictionary<string, string>();   // tree attribute -> list binding it Binds
    }

    /// <summary>A page definition: the binding container a client works with.</summary>
    internal sealed class PageDefinition
    {
        public string UsageId;
        public Dictionary<string, string> Iterators = new Dictionary<string, string>();   // iterator id -> view object
        public List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
        public List<PageBinding> Bindings = new List<PageBinding>();
    }

    internal sealed class SampleModel
    {
        public string ContextRoot;
        public Dictionary<string, PageDefinition> PageDefinitions = new Dictionary<string, PageDefinition>();
        public Dictionary<string, ViewObject> ViewObjects = new Dictionary<string, ViewObject>();
        public List<XElement> ServerInfo = new List<XElement>();
        public bool TamperCheckEnabled;
        public Dictionary<string, string> ClientHashes = new Dictionary<string, string>();
        public string WebRoot;
        private readonly List<string> m_sourceDirs = new List<string>();

        /// <summary>Loads the application home and the data file.</summary>
        public static SampleModel Load(string appHome, string dataFile)
        {
            var model = new SampleModel();
            string jws = Directory.GetFiles(appHome, "*.jws").FirstOrDefault();
            if (jws == null)
                throw new FileNotFoundException("no .jws in " + appHome);
            foreach (XElement url in XDocument.Load(jws).Descendants().Where(e => e.Name.LocalName == "url" && (string)e.Attribute("n") == "URL"))
            {
                model.LoadProject(Path.Combine(appHome, (string)url.Attribute("path")));
            }
            model.LoadData(XDocument.Load(dataFile).Root);
            return model;
        }

        private void LoadProject(string jpr)
        {
            string dir = Path.GetDirectoryName(jpr);
            XElement project = XDocument.Load(jpr).Root;
            XElement adfm = Hash(project, "oracle.adfdtinternal.model.ide.settings.ADFMSettings");
            string adfmSrc = Path.Combine(dir, UrlPath(Hash(adfm, "adfmContentSet")) ?? "adfmsrc/");
            m_sourceDirs.Add(adfmSrc);
            XElement javaSets = Hash(Hash(project, "oracle.jdeveloper.model.PathsConfiguration"), "javaContentSet");
            foreach (XElement set in javaSets == null ? Enumerable.Empty<XElement>() : javaSets.Descendants().Where(e => e.Name.LocalName == "hash"))
            {
                string path = UrlPath(set);
                if (path != null)
                    m_sourceDirs.Add(Path.Combine(dir, path));
            }
            XElement root = project.Descendants().FirstOrDefault(e => (string)e.Attribute("n") == "j2eeContextRoot");
            ContextRoot = ContextRoot ?? (root == null ? Path.GetFileNameWithoutExtension(jpr) : (string)root.Attribute("v"));
            WebRoot = WebRoot ?? Path.Combine(dir, "public_html");

            XElement registry = XDocument.Load(Path.Combine(adfmSrc, "META-INF", "adfm.xml")).Root;
            foreach (XElement cpx in registry.Elements().Where(e => e.Name.LocalName == "DataBindingRegistry"))
            {
                XElement app = XDocument.Load(Path.Combine(adfmSrc, (string)cpx.Attribute("path"))).Root;
                foreach (XElement page in app.Descendants().Where(e => e.Name.LocalName == "page" && e.Parent.Name.LocalName == "pageDefinitionUsages"))
                {
                    string file = ((string)page.Attribute("path")).Replace('.', Path.DirectorySeparatorChar) + ".xml";
                    string found = m_sourceDirs.Select(d => Path.Combine(d, file)).FirstOrDefault(File.Exists);
                    if (found != null)
                        PageDefinitions[(string)page.Attribute("id")] = LoadPageDefinition((string)page.Attribute("id"), found);
                }
            }
        }

        private static XElement Hash(XElement parent, string name)
        {
            return parent == null ? null : parent.Elements().FirstOrDefault(e => e.Name.LocalName == "hash" && (string)e.Attribute("n") == name);
        }

        private static string UrlPath(XElement set)
        {
            XElement url = set == null ? null : set.Descendants().FirstOrDefault(e => e.Name.LocalName == "url");
            return url == null ? null : (string)url.Attribute("path");
        }

        private static List<string> Items(XElement binding, string listName)
        {
            XElement list = binding.Descendants().FirstOrDefault(e => e.Name.LocalName == listName);
            return list == null ? new List<string>() : list.Elements().Select(e => (string)e.Attribute("Value")).ToList();
        }

        private static PageDefinition LoadPageDefinition(string usageId, string file)
        {
            var pd = new PageDefinition { UsageId = usageId };
            foreach (XElement section in XDocument.Load(file).Root.Elements())
            {
                foreach (XElement e in section.Elements())
                {
                    string kind = e.Name.LocalName, id = (string)e.Attribute("id");
                    if (section.Name.LocalName == "parameters" && kind == "parameter")
                        pd.Parameters.Add(new KeyValuePair<string, string>(id, (string)e.Attribute("value")));
                    else if (section.Name.LocalName == "executables" && kind == "iterator")
                        pd.Iterators[id] = (string)e.Attribute("Binds");
                    else if (section.Name.LocalName == "bindings")
                    {
                        XElement node = e.Elements().FirstOrDefault(n => n.Name.LocalName == "nodeDefinition");
                        pd.Bindings.Add(new PageBinding
                        {
                            Kind = kind,
                            Id = id,
                            Iterator = (string)e.Attribute("IterBinding"),
                            NodeId = node == null ? null : (string)node.Attribute("Name"),
                            ListIterator = (string)e.Attribute("ListIter"),
                            ActionName = (string)e.Attribute("Action"),
                            HasNullValue = (string)e.Attribute("NullValueFlag") == "1",
                            AttrNames = Items(e, "AttrNames"),
                            ListAttrNames = Items(e, "ListAttrNames"),
                            ListDisplayAttrNames = Items(e, "ListDisplayAttrNames"),
                            AttrLists = node == null ? new Dictionary<string, string>() : node.Descendants().Where(i => i.Name.LocalName == "Item" && i.Attribute("Binds") != null)
                                .ToDictionary(i => (string)i.Attribute("Value"), i => (string)i.Attribute("Binds")),
                        });
                    }
                }
            }
            return pd;
        }

        private void LoadData(XElement data)
        {
            XElement info = data.Element("ServerInfo");
            if (info != null)
                ServerInfo = info.Elements("Info").ToList();
            XElement tamper = data.Element("TamperCheck");
            if (tamper != null)
            {
                TamperCheckEnabled = (bool?)tamper.Attribute("enabled") ?? false;
                foreach (XElement client in tamper.Elements("Client"))
                    ClientHashes[(string)client.Attribute("id")] = (string)client.Attribute("hash") ?? "";
            }
            foreach (XElement vo in data.Elements("ViewObject"))
            {
                var view = new ViewObject { Name = (string)vo.Attribute("name"), KeyAttribute = (string)vo.Attribute("keyAttribute") };
                foreach (XElement a in vo.Elements("Attribute"))
                {
                    view.Attributes.Add(new AttrDef
                    {
                        Id = (string)a.Attribute("id"),
                        DataType = (string)a.Attribute("datatype") ?? "java.lang.String",
                        Label = (string)a.Attribute("label"),
                        Mandatory = (bool?)a.Attribute("mandatory") ?? false,
                        Updateable = (string)a.Attribute("updateable"),
                    });
                }
                foreach (XElement r in vo.Elements("Row"))
                {
                    var row = new Row();
                    foreach (AttrDef a in view.Attributes)
                        row.Values[a.Id] = (string)r.Attribute(a.Id);
                    row.Key = row.Get(view.KeyAttribute);
                    view.Rows.Add(row);
                }
                ViewObjects[view.Name] = view;
            }
        }

        /// <summary>A resource bundle class (a.b.Name) as the key/value pairs of a/b/Name.properties; null if none.</summary>
        public Dictionary<string, string> GetResourceBundle(string className)
        {
            string rel = className.Replace('.', Path.DirectorySeparatorChar) + ".properties";
            string file = m_sourceDirs.Select(d => Path.Combine(d, rel)).FirstOrDefault(File.Exists);
            if (file == null)
                return null;
            var bundle = new Dictionary<string, string>();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#' || line[0] == '!')
                    continue;
                // Each kept line is split at its first = or : and both sides are trimmed, so
                // trailing spaces in a value are lost, and lines with no separator or with one at
                // the start are dropped. java.util.Properties instead keeps trailing value spaces,
                // also splits at whitespace, keeps a line with no separator as a key with an empty
                // value, and handles backslash escapes and line continuations.
                int sep = line.IndexOfAny(new[] { '=', ':' });
                if (sep > 0)
                    bundle[line.Substring(0, sep).Trim()] = line.Substring(sep + 1).Trim();
            }
            return bundle;
        }
    }
}
