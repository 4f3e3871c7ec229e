using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.excel.designtime.pagedef;
using Xunit;

namespace Tests.Part007
{
    /// <summary>
    /// The designer reads a development project from disk: the .jws names the .jpr, the .jpr the
    /// binding source folder, adfm.xml the .cpx registry, and the registry the page definition
    /// file of each usage id (data/SampleApp).
    /// </summary>
    public class PageDefinitionTests
    {
        internal static string SampleAppHome([CallerFilePath] string here = null)
        {
            return Path.Combine(Path.GetDirectoryName(here), "data", "SampleApp");
        }

        private static JdevProject OpenProject()
        {
            JdevWorkspace workspace = new JdevWorkspace(SampleAppHome());
            Assert.True(workspace.IsValid);
            Assert.Equal(new[] { "ViewController" }, workspace.GetProjectList());
            return workspace.GetProject("ViewController");
        }

        [Fact]
        public void ReadsPageDefinitionAndItsBindings()
        {
            JdevProject project = OpenProject();
            Assert.True(project.IsValid);
            Assert.Equal("view_empPageDef", project.GetUsageList().Single().Id);

            PageDef pageDef = project.GetPageDefinition("view_empPageDef");
            Assert.True(pageDef.IsValid);
            Assert.Equal(new[] { "Ename", "Commit", "Job", "EmpView1" }, pageDef.Bindings.Select(b => b.Id));
            Assert.Equal("10", pageDef.Parameters.Single(p => p.Id == "deptId").Value);

            // Ids match ignoring case, types exactly.
            PageDefBindingTree tree = (PageDefBindingTree)pageDef.FindBinding("empview1", typeof(PageDefBindingTree));
            Assert.Equal("model.EmpView", tree.NodeDefinitions.Single().DefName);
            Assert.Equal(new[] { "Empno", "Ename" }, tree.NodeDefinitions.Single().Items.Select(i => i.Value));
            Assert.Equal(new[] { "CLERK", "MANAGER" }, ((PageDefBindingList)pageDef.FindBinding("Job", typeof(PageDefBindingList))).List);
            Assert.Equal("Ename", ((PageDefBindingAttributeValues)pageDef.FindBinding("Ename", typeof(PageDefBindingAttributeValues))).Value);
            Assert.Null(pageDef.FindBinding("Job", typeof(PageDefBindingAction)));
        }

        [Fact]
        public void UnknownUsageOrProjectGivesInvalidPageDefinition()
        {
            Assert.False(OpenProject().GetPageDefinition("view_otherPageDef").IsValid);
            Assert.False(new JdevWorkspace(SampleAppHome()).GetProject("Model").IsValid);
            Assert.False(new JdevWorkspace(Path.Combine(SampleAppHome(), "ViewController")).IsValid);
        }
    }
}
