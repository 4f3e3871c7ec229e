/*
 * Checks that the client registry manager keeps its entries in an XML file under the WEB-INF
 * folder of a given directory. An update fails before that folder exists. After three updates, the
 * file is parsed with a namespace manager. The checks confirm the version attribute, that an id
 * seen again replaces its earlier entry in the same position, and that a new id is appended after
 * it.
 */
using System;
using System.IO;
using System.Xml;
using oracle.adf.client.windows.common.clientregistry;
using Xunit;

namespace Tests.Part003
{
    public class ClientRegistryTests
    {
        /// <summary>
        /// An empty subclass supplies a concrete entry type for the tests.
        /// </summary>
        private sealed class Entry : ClientRegistryEntry { }

        [Fact]
        public void UpdateEntryCreatesTheFileThenReplacesByIdAndAppendsNewIds()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part003-reg-" + Guid.NewGuid().ToString("N"));
            var manager = new ClientRegistryManager(dir, "1.2.3");
            // With no WEB-INF folder under dir, the update throws.
            Assert.ThrowsAny<Exception>(() => manager.UpdateEntry(new Entry { ClientId = "a" }));
            Directory.CreateDirectory(Path.Combine(dir, "WEB-INF"));

            manager.UpdateEntry(new Entry { ClientType = "excel", ClientId = "O'Brien", ClientName = "first", MetadataHashCode = "h1" });
            manager.UpdateEntry(new Entry { ClientId = "b" });
            // Same id as the first update, so this entry replaces it instead of adding a third
            // client.
            manager.UpdateEntry(new Entry { ClientType = "excel", ClientId = "O'Brien", ClientName = "second" });

            var doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "WEB-INF", "adfdi-client-registry.xml"));
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("r", "http://xmlns.oracle.com/adf/desktopintegration");
            Assert.Equal("1.2.3", doc.SelectSingleNode("/r:clientRegistry/@version", ns).Value);
            XmlNodeList clients = doc.SelectNodes("/r:clientRegistry/r:client", ns);
            Assert.Equal(2, clients.Count);
            // The replaced entry keeps first place, ahead of b, which was added between the two
            // updates.
            Assert.Equal("O'Brien", clients[0].SelectSingleNode("r:id", ns).InnerText);
            Assert.Equal("second", clients[0].SelectSingleNode("r:name", ns).InnerText);
            // The second update set no MetadataHashCode, and the replacement drops the metadata
            // element rather than keeping h1.
            Assert.Null(clients[0].SelectSingleNode("r:metadata", ns));
            Assert.Equal("b", clients[1].SelectSingleNode("r:id", ns).InnerText);
        }
    }
}
