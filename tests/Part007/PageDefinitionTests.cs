using System;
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
    /// file of each usage id (the server stand-in's sample project).
    /// </summary>
    public class PageDefinitionTests
    {
        /// <summary>
        /// The sample project the server stand-in ships (stubs/server/sample): found above the test
        /// output, or above this source file when the output is built elsewhere.
        /// </summary>
        internal static string SampleAppHome([CallerFilePath] string here = null)
        {
            foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(here) })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string sample = Path.Combine(dir.FullName, "stubs", "server", "sample");
                    if (Directory.Exists(sample))
                    {
                        return sample;
                    }
                }
            }
            throw new DirectoryNotFoundException("stubs/server/sample");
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
            Assert.Equal(new[] { "view_DepartmentsPageDef", "view_EmployeesPageDef" }, project.GetUsageList().Select(u => u.Id).OrderBy(id => id));

            PageDef pageDef = project.GetPageDefinition("view_EmployeesPageDef");
            Assert.True(pageDef.IsValid);
            Assert.Equal(new[] { "EmployeesView1", "LastName", "Salary", "HireDate", "DepartmentId", "CreateInsert", "Delete", "Commit" }, pageDef.Bindings.Select(b => b.Id));
            Assert.Equal("0", pageDef.Parameters.Single(p => p.Id == "MinSalary").Value);

            // Ids match ignoring case, types exactly.
            PageDefBindingTree tree = (PageDefBindingTree)pageDef.FindBinding("employeesview1", typeof(PageDefBindingTree));
            Assert.Equal("model.EmployeesView", tree.NodeDefinitions.Single().DefName);
            Assert.Equal(new[] { "EmployeeId", "LastName", "Salary", "HireDate", "DepartmentId" }, tree.NodeDefinitions.Single().Items.Select(i => i.Value));
            // A list fed by an iterator has its attribute but no static values.
            PageDefBindingList departments = (PageDefBindingList)pageDef.FindBinding("DepartmentId", typeof(PageDefBindingList));
            Assert.Equal(new[] { "DepartmentId" }, departments.AttrNames);
            Assert.Null(departments.List);
            Assert.Equal("Salary", ((PageDefBindingAttributeValues)pageDef.FindBinding("Salary", typeof(PageDefBindingAttributeValues))).Value);
            Assert.Null(pageDef.FindBinding("Salary", typeof(PageDefBindingAction)));

            // The departments are a tree as well.
            PageDef departmentsPage = project.GetPageDefinition("view_DepartmentsPageDef");
            Assert.True(departmentsPage.IsValid);
            Assert.Equal(new[] { "DepartmentsView1", "CreateInsert", "Delete", "Commit" }, departmentsPage.Bindings.Select(b => b.Id));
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
