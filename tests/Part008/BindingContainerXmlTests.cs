/*
 * Exercises BindingContainer's XML handling. It covers reading metadata and data documents,
 * writing metadata and reading it back, writing queued changes as a sync request, and turning
 * server errors into exception lists and messages. Load creates one container and feeds it each
 * document in order, so data read after metadata fills the bindings the metadata created. Metadata
 * and Data are internal because ServletTests sends them as server replies. WriteFragment swaps
 * double quotes for single ones so the expected strings can be written without escaping.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using oracle.adf.client.windows.datamanager;
using Xunit;

namespace Tests.Part008
{
    public class BindingContainerXmlTests
    {
        /// <summary>
        /// One binding of each kind: a parameter, an attribute, an action, a table, two lists where
        /// SubJobList depends on JobList, and a tree whose node holds a region with a list named
        /// Loc. JobList declares "none" as its null value.
        /// </summary>
        internal const string Metadata =
            "<BindingContainer id='pd' contentType='metadata'>" +
            "<Parameter id='deptId' expr='#{pageFlowScope.deptId}'/>" +
            "<Attributes id='DeptName'><Attribute id='DeptName' datatype='java.lang.String' label='Department' mandatory='true' updateable='WhileNew'/></Attributes>" +
            "<Action id='Commit'/>" +
            "<Table id='Emp'><Attributes><Attribute id='EmpNo' datatype='oracle.jbo.domain.Number' label='No'/>" +
            "<Attribute id='Ename' datatype='java.lang.String' label='Name' ctrlType='CTRLTYPE_LIST'/></Attributes></Table>" +
            "<List id='JobList' hasNullValue='true'><NullValue>none</NullValue><Attributes><Attribute id='Job' datatype='java.lang.String' label='Job'/></Attributes>" +
            "<SourceAttributes><Attribute id='JobId' datatype='java.lang.String'/></SourceAttributes></List>" +
            "<List id='SubJobList' dependsOnListId='JobList'><Attributes><Attribute id='SubJob' datatype='java.lang.String'/></Attributes></List>" +
            "<Tree id='DeptTree'><TreeNode id='Dept'><Attributes><Attribute id='Dname' datatype='java.lang.String'/>" +
            "<Attribute id='Loc' datatype='java.lang.String' hasLov='true'/></Attributes>" +
            "<Region id='DeptRegion'><List id='Loc'><Attributes><Attribute id='Loc' datatype='java.lang.String'/></Attributes></List></Region></TreeNode></Tree>" +
            "</BindingContainer>";

        /// <summary>
        /// Fills only some of the bindings. Values use form encoding, with '+' for a space and %26
        /// for '&amp;'. JobList's currentRow of -1 means it has no current row.
        /// </summary>
        internal const string Data =
            "<BindingContainer id='pd' contentType='data'>" +
            "<Attributes id='DeptName'><Attribute id='DeptName'>Research+%26+Development</Attribute></Attributes>" +
            "<Action id='Commit' enabled='true'/>" +
            "<Table id='Emp' rowCount='3' currentRow='1'><Row rowKey='k1'><Attribute id='EmpNo'>7369</Attribute><Attribute id='Ename'>SMITH</Attribute></Row></Table>" +
            "<List id='JobList' rowCount='2' currentRow='-1'/>" +
            "</BindingContainer>";

        internal static XmlReader Reader(string xml)
        {
            // Whitespace nodes are skipped, so ReadXml sees only elements and text.
            return XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = true });
        }

        internal static BindingContainer Load(params string[] xmls)
        {
            // The parent is null, and the id "pd" matches the id attribute on every document read
            // into it.
            var bc = new BindingContainer(null, "pd");
            foreach (string xml in xmls)
                bc.ReadXml(Reader(xml));
            return bc;
        }

        private static string WriteFragment(System.Action<XmlWriter> write)
        {
            var sb = new StringBuilder();
            // Fragment conformance allows writing a bare element with no document wrapper, and
            // OmitXmlDeclaration drops the `<?xml ...?>` prefix.
            using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
                write(w);
            // XmlWriter quotes attributes with double quotes. Replacing every one with a single
            // quote makes the output comparable to the literals above. Text containing a double
            // quote would be changed too, but none is written here.
            return sb.ToString().Replace('"', '\'');
        }

        [Fact]
        public void MetadataIsReadWrittenAndReadBack()
        {
            BindingContainer bc = Load(Metadata);
            Assert.True(bc.HasMetadata);

            var deptName = (CtrlAttrsBinding)bc.FindControlBinding("DeptName");
            Assert.Equal("Department", deptName.Label);
            Assert.True(deptName.AttributeDef.Mandatory);
            // The string 'WhileNew' maps to the enum member of the same name, just as ctrlType
            // 'CTRLTYPE_LIST' does below.
            Assert.Equal(AttributeDef.UpdateableType.WhileNew, deptName.AttributeDef.Updateable);

            var emp = (CtrlRangeBinding)bc.FindControlBinding("Emp");
            Assert.Equal(AttributeDef.UIControlType.CTRLTYPE_LIST, emp.GetAttributeDef("Ename").ControlType);
            Assert.Equal("oracle.jbo.domain.Number", emp.GetAttributeDef("EmpNo").DataType);

            var jobs = (CtrlListBinding)bc.FindControlBinding("JobList");
            var subJobs = (CtrlListBinding)bc.FindControlBinding("SubJobList");
            // dependsOnListId is resolved to the same object instance as the JobList binding, not
            // just a matching id.
            Assert.Same(jobs, subJobs.DependsOnList);
            Assert.Equal("JobId", jobs.SourceAttributeDef.Id);

            var tree = (CtrlHierBinding)bc.FindControlBinding("DeptTree");
            // On a tree, the list for Loc is found through the node's region. Dname has no list,
            // so the lookup returns null rather than throwing.
            Assert.Equal("Loc", tree.GetListBinding("Loc").Id);
            Assert.Null(tree.GetListBinding("Dname"));

            // what the metadata cache stores reads back into an equal container
            string written = WriteFragment(bc.WriteMetadataXml);
            // The written metadata carries version 1.3, although the input had no version
            // attribute. It also keeps the list's null value.
            Assert.Contains("version='1.3'", written);
            Assert.Contains("<NullValue>none</NullValue>", written);
            BindingContainer cached = Load(written);
            // Writing the reloaded container gives the same text again, so reading and writing are
            // a fixed point.
            Assert.Equal(written, WriteFragment(cached.WriteMetadataXml));
            Assert.Same(cached.FindControlBinding("JobList"), ((CtrlListBinding)cached.FindControlBinding("SubJobList")).DependsOnList);

            // Only the version attribute changes, from 1.3 to 1.0, and reading now fails with
            // VersionMismatchException.
            var stale = written.Replace("version='1.3'", "version='1.0'");
            Assert.Throws<oracle.adf.client.windows.datamanager.res.DataManagerErrors.VersionMismatchException>(() => Load(stale));
        }

        [Fact]
        public void DataIsReadIntoTheBindings()
        {
            BindingContainer bc = Load(Metadata, Data);
            Assert.True(bc.IsPopulated);
            // Decoded from 'Research+%26+Development': '+' becomes a space and %26 becomes '&'.
            Assert.Equal("Research & Development", ((CtrlAttrsBinding)bc.FindControlBinding("DeptName")).Value);
            Assert.True(((CtrlActionBinding)bc.FindControlBinding("Commit")).Enabled);

            var emp = (CtrlRangeBinding)bc.FindControlBinding("Emp");
            Assert.Equal(3, emp.RowCount);
            Assert.Equal(1, emp.CurrentRow);
            // CurrentRow comes from the table's currentRow attribute, and CurrentRowKey from the
            // rowKey of its one Row element.
            Assert.Equal("k1", emp.CurrentRowKey);
            Assert.Equal("SMITH", emp.GetAttributeValue("Ename"));

            // no current row in the list: its null value stands in
            Assert.Equal("none", ((CtrlListBinding)bc.FindControlBinding("JobList")).CurrentValue);
        }

        [Fact]
        public void QueuedChangesAreWrittenAsRequest()
        {
            BindingContainer bc = Load(Metadata, Data);
            var emp = (CtrlRangeBinding)bc.FindControlBinding("Emp");
            var deptName = (CtrlAttrsBinding)bc.FindControlBinding("DeptName");
            // A freshly read container starts with no pending changes.
            Assert.False(bc.HasPendingChanges);

            bc.SetParameter("deptId", "10");
            emp.RowLimit = 50;
            emp.ReturnRowsWhenLimitExceeded = false;
            // Each call below queues a change and returns true. The expected request shows that
            // output order is not plain call order: the two row-limit settings are merged into one
            // element, and the change indicator is written ahead of the value set before it.
            Assert.True(emp.SetCurrentRow(2, false));
            Assert.True(emp.SetAttributeValue("Ename", "JONES", false));
            Assert.True(deptName.SetValue("Sales", true));
            // Setting the same value again returns false and queues nothing, so only one DeptName
            // value element is written.
            Assert.False(deptName.SetValue("Sales", true));
            deptName.SetChangeIndicator("ci-1");
            ((CtrlActionBinding)bc.FindControlBinding("Commit")).Invoke(false, false);
            Assert.True(bc.HasPendingChanges);

            // The content type passed here becomes the root element's contentType attribute.
            string request = WriteFragment(w => bc.WriteSyncXml(w, "changedData"));
            Assert.Equal(
                "<BindingContainer id='pd' contentType='changedData'>" +
                "<Parameter id='deptId'>10</Parameter>" +
                "<Table id='Emp' rowLimit='50' returnRowsWhenLimitExceeded='false' />" +
                "<Table id='Emp' currentRow='2' />" +
                "<Table id='Emp'><Row><Attribute id='Ename'>JONES</Attribute></Row></Table>" +
                "<Attributes id='DeptName'><ChangeIndicator id='DeptName'>ci-1</ChangeIndicator></Attributes>" +
                "<Attributes id='DeptName'><Attribute id='DeptName'>Sales</Attribute></Attributes>" +
                "<Action id='Commit' />" +
                "</BindingContainer>", request);

            // a metadata request carries the parameters only
            Assert.Equal("<BindingContainer id='pd' contentType='metadata'><Parameter id='deptId'>10</Parameter></BindingContainer>",
                WriteFragment(w => bc.WriteSyncXml(w, "metadata")));

            // Assigning false clears the flag directly.
            bc.HasPendingChanges = false;
            Assert.False(bc.HasPendingChanges);
        }

        [Fact]
        public void ServerErrorsBecomeExceptionsAndMessages()
        {
            const string errors =
                "<BindingContainer id='pd' contentType='data'>" +
                "<JavaJboException type='oracle.jbo.AttrValException' errorCode='27014' prefix='JBO' attributeId='Ename'>" +
                "<Text>Attribute+Ename+is+required</Text>" +
                "<Details><JavaThrowable type='java.lang.IllegalStateException'><Text>first</Text></JavaThrowable>" +
                "<JavaThrowable type='java.lang.IllegalStateException'><Text>second</Text></JavaThrowable></Details>" +
                "</JavaJboException>" +
                "<JavaThrowable type='java.lang.RuntimeException'><Text>later</Text></JavaThrowable>" +
                "</BindingContainer>";

            BindingContainer bc = Load(Metadata, errors);
            Assert.True(bc.HasExceptions);
            List<SyncErrorMessage> messages = bc.GetSyncErrorMessages();
            // Four messages: the exception itself, its two detail throwables, then the separate
            // throwable. Details come between the exception and the later error.
            Assert.Equal(4, messages.Count);
            Assert.Equal("Ename", messages[0].AttributeId);
            // The '+' signs in the server text are decoded to spaces.
            Assert.Contains("Attribute Ename is required", messages[0].Summary);
            Assert.Contains("later", messages[3].Summary);

            // reserved exceptions come back in front of the newer ones
            bc.ReserveExceptions();
            // ReserveExceptions moves the current list aside, so HasExceptions is false until new
            // errors arrive.
            Assert.False(bc.HasExceptions);
            bc.ReadXml(Reader("<BindingContainer id='pd' contentType='data'><JavaThrowable type='x.Y'><Text>newer</Text></JavaThrowable></BindingContainer>"));
            bc.MergeReservedAndCurrentExceptions();
            // Three entries: the two reserved top-level errors, then the newer one at index 2.
            // Details are not separate entries in ExceptionList.
            Assert.Equal(3, bc.ExceptionList.Count);
            Assert.Contains("newer", bc.ExceptionList[2].LocalizedMessage);

            // in first-exception mode the later errors are dropped
            bc.ClearExceptions();
            // With no exceptions, GetSyncErrorMessages returns null, not an empty list.
            Assert.Null(bc.GetSyncErrorMessages());
            bc.ExceptionMode = BindingContainer.ExceptionModeType.FirstException;
            bc.ReadXml(Reader(errors));
            // The same document has two top-level errors, but in this mode only the first is kept.
            Assert.Single(bc.ExceptionList);
        }

        [Fact]
        public void AnErrorWhoseHandlerHidesItsMessageStillShowsItsCause()
        {
            BindingContainer bc = Load(Metadata, "<BindingContainer id='pd' contentType='data'>" +
                "<JavaThrowable type='x.Outer'><DisplayMessage handlerExists='true' nullMessage='true'>hidden</DisplayMessage>" +
                "<Cause><JavaThrowable type='x.Inner'><Text>inner+reason</Text></JavaThrowable></Cause></JavaThrowable></BindingContainer>");
            // The outer error's display message is flagged as handled and null, so the one summary
            // comes from the cause's text, with '+' decoded to a space.
            Assert.Contains("inner reason", Assert.Single(bc.GetSyncErrorMessages()).Summary);
        }
    }
}
