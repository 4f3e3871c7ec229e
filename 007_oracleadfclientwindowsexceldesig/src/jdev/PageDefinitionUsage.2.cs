/*
 * Builds a page definition usage record from an XML node, keeping its id and path attributes.
 * Create is the only way to get one, and it throws JdevConfigException for any node lacking either
 * value.
 */
using System;
using System.Xml;

namespace oracle.adf.client.windows.excel.designtime.jdev {
    internal sealed class PageDefinitionUsage {

        private PageDefinitionUsage() {            

        }

        internal static PageDefinitionUsage Create(XmlNode pageNode) {
            var pd = new PageDefinitionUsage();

            // A null node or a missing attribute makes a member access throw, which is wrapped so
            // callers see only JdevConfigException.
            try {
                pd.Id = pageNode.Attributes["id"].Value;
                pd.Path = pageNode.Attributes["path"].Value;
            }
            catch (Exception ex) {
                throw new JdevConfigException("Invalid PageDefinitionUsage node: " + (pageNode != null ? pageNode.OuterXml : "null"), ex);
            }

            // Attributes present but empty, such as id="", pass the reads above and are rejected
            // here.
            if (string.IsNullOrEmpty(pd.Id) || string.IsNullOrEmpty(pd.Path)) {
                throw new JdevConfigException("Invalid PageDefinitionUsage node: " + pageNode.OuterXml);
            }

            return pd;
        }

        public const string PropertyName_Id = "Id";

        public string Id { get; set; }

        public string Path { get; set; }


        public override string ToString() {
            return string.Format("id = {0}, path = {1}", this.Id, this.Path);
        }
    }
}
