/*
 * Holds one table row that is read from and written to XML under the element name Row, with its
 * row key and a set of attributes. Attributes are created on demand from the shared attribute
 * definitions and stored twice: in a dictionary for lookup by id, and in the inherited Children
 * list, which the XML handling works through. Reading a row start clears all earlier data, and a
 * completed read marks the row as holding server data until the next Clear.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;

// ---------------------------------------------------------------------
// ---    File: RangeRow.cs
// ---    Description: public class for searching an collection
// ---                 of attributes in strong type data
// ---------------------------------------------------------------------

namespace oracle.adf.client.windows.datamanager
{
    internal sealed class RangeRow : StreamAsXml
    {
        /// <summary>
        /// Children is created here because both GetAttribute and reading add attributes to it
        /// through AddChildElement.
        /// </summary>
        internal RangeRow(StreamAsXml parent, AttributeDefs attributeDefs)
            : base(parent)
        {
            this.m_attributeDefs = attributeDefs;
            this.m_attributes = new Dictionary<string, Attribute>();
            this.Children = new List<StreamAsXml>();
        }

        /// <summary>
        /// Gets the RowKey for this row
        /// </summary>
        public string RowKey
        {
            get { return this.m_rowKey; }
        }

        /// <summary>
        /// True only after a full XML read of this row has finished, or after copying from a row
        /// that had it; Clear resets it.
        /// </summary>
        public bool HasServerData
        {
            get
            {
                return this.m_hasServerData;
            }
        }

        internal override string ElementName
        {
            get { return "Row"; }
        }

        public void Clear()
        {
            this.m_attributes.Clear();
            this.Children.Clear();
            this.m_hasServerData = false;
            this.m_rowKey = null;
        }

        /// <summary>
        /// Copy content of another row into this row.
        /// Used by the parent BindingContainer row to notify it's children rows
        /// once the correspondig one is commited.
        /// </summary>
        /// <param name="row"></param>
        public void Copy(RangeRow row)
        {
            // The Attribute objects are not duplicated, so the same instances end up in both rows.
            // Every child of the source row must be an Attribute or the foreach cast throws, and a
            // duplicate id throws from the dictionary.
            Clear();
            m_rowKey = row.m_rowKey;
            m_hasServerData = row.m_hasServerData;
            foreach(Attribute attr in row.Children)
            {
                this.m_attributes.Add(attr.IdAttribute, attr);
                this.Children.Add(attr);
            }
        }

        /// <summary>
        /// Gets an attribute by ID
        /// </summary>
        /// <param name="id">The The ID of the attribute</param>
        /// <returns>An instance of the attribute</returns>
        public Attribute GetAttribute(string id)
        {
            // A known id with no attribute yet gets a new Attribute that is cached and added to
            // Children, so later calls return the same object. An id with no definition returns
            // null and adds nothing.
            if (m_attributes.ContainsKey(id))
                return m_attributes[id];

            AttributeDef def = m_attributeDefs.GetAttributeDef(id);
            if (def != null)
            {
                Attribute attr = new Attribute(this, def);
                m_attributes.Add(id, attr);
                this.AddChildElement(attr);
                return attr;
            }

            // does not exist
            return null;
        }

        internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
        {
            // do not add this row
            if (contentType.Equals("metadata"))
                return false;
            return base.WriteStartElement(xmlwriter, contentType, isRequest);
        }

        /// <summary>
        /// The flag is set only after the base has finished reading, so a read that throws partway
        /// leaves it false after the Clear done at the row start.
        /// </summary>
        internal override void DoneReadXml(XmlReader xmlreader, string contentType)
        {
            base.DoneReadXml(xmlreader, contentType);
            this.m_hasServerData = true;
        }

        protected override void ReadChildElement(XmlReader xmlreader, string contentType)
        {
            if (xmlreader.LocalName.Equals("Attribute",
                                            System.StringComparison.OrdinalIgnoreCase))
            {
                // The id comes from VerifyIdAttribute, and a repeated Attribute element with the
                // same id reads into the existing object.
                string id = VerifyIdAttribute(xmlreader);

                Attribute attr;
                if (m_attributes.ContainsKey(id))
                {
                    // get existing
                    attr = m_attributes[id];
                }
                else
                {
                    AttributeDef def = m_attributeDefs.GetAttributeDef(id);
                    bool valid = (def != null);

                    // we could not find a def, create a fake one
                    if (!valid)
                    {
                        Logger.CommonLogger.LogVerbose(
                            "RangeRow.ReadChildElement: server sent data for undefined attribute " + id);
                        // An attribute the definitions do not know is still read through a
                        // placeholder so the reader moves past its content, but it is neither
                        // stored nor added to Children.
                        def = new AttributeDef(null);
                    }

                    attr = new Attribute(this, def);

                    if (valid)
                    {
                        m_attributes.Add(id, attr);
                        this.AddChildElement(attr);
                    }
                }
                attr.ReadXml(xmlreader, contentType);
                return;
            }

            base.ReadChildElement(xmlreader, contentType);
        }

        protected override void ReadStartElement(XmlReader xmlreader, string contentType)
        {
            // Reading metadata into a row is not supported and throws at once.
            if (contentType.Equals("metadata"))
                throw new Exception("ADFmRow.ReadXml called with unsupported contentType: " + contentType);
            base.ReadStartElement(xmlreader, contentType);

            // Clear runs after the base start handling, so attributes, children and the key from
            // an earlier read are dropped before new ones arrive; a missing or empty rowKey leaves
            // RowKey null.
            Clear();
            string rowkey = xmlreader.GetAttribute("rowKey");
            if (!string.IsNullOrEmpty(rowkey))
                this.m_rowKey = rowkey;
        }

        private bool m_hasServerData;
        private Dictionary<string, Attribute> m_attributes;
        private AttributeDefs m_attributeDefs;
        private string m_rowKey;
    }
}
