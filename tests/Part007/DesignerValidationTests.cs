/*
 * Validate sets DesignerValidationRules for a designer as the shared
 * ExcelValidationRules.Instance, runs a ValidationObject over one worksheet's metadata and returns
 * the failure messages. The test enables a new workbook in headless mode and points the designer
 * at the sample application home and the ViewController project. It then sets the sheet's page
 * definition first to an id the project lacks and then to an existing one, expecting only the
 * first to be reported by name.
 */
using System.Linq;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.validation;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.om.api;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.Part007
{
    /// <summary>
    /// The designer's validation pass (what ValidationConsole runs) over a stand-in workbook whose
    /// worksheet names a page definition the project does not have.
    /// </summary>
    [Collection("ExcelApplication")]
    public class DesignerValidationTests
    {
        /// <summary>
        /// Instance is a shared static, so the lock stops concurrent validations from swapping rule
        /// sets mid-run, and finally resets it to null even when a rule throws.
        /// </summary>
        private static string[] Validate(WorkbookDesigner designer, WorksheetMetadata sheet)
        {
            lock (ExcelValidationRules.Lock)
            {
                ExcelValidationRules.Instance = new DesignerValidationRules(designer);
                try
                {
                    ValidationObject validation = new ValidationObject(sheet);
                    validation.ExecuteValidationRules();
                    // ToArray reads the messages inside the try, before finally clears Instance,
                    // so the lazy Select does not run after the rules are gone.
                    return validation.Failures.Select(f => f.Exception.Message).ToArray();
                }
                finally
                {
                    ExcelValidationRules.Instance = null;
                }
            }
        }

        [Fact]
        public void MissingPageDefinitionIsReportedUntilTheWorksheetNamesAnExistingOne()
        {
            ExcelApplication.SetInteropApplication(new Excel.Application());
            ExcelWorkbook workbook = ExcelApplication.Instance.OpenNewWorkbook();
            HeadlessMode headless = ClientInfo.Instance.Headless;
            // The previous headless setting is saved so that finally restores it whether or not
            // the test passes.
            bool wasHeadless = headless.Enabled;
            headless.Enabled = true; // no prompts: the enable question is answered Yes, no app home is asked for
            WorkbookDesigner designer = null;
            try
            {
                WorkbookConverter.EnableWorkbook(workbook);
                designer = new WorkbookDesigner(workbook);
                // As when the author sets them in the workbook properties.
                designer.WorkbookSettings.ApplicationHomeFolder = PageDefinitionTests.SampleAppHome();
                designer.WorkbookSettings.Project = "ViewController";
                // Confirms that the project loads, so a failure reported below cannot come from a
                // missing project.
                Assert.True(designer.JdevProject.IsValid);

                WorksheetMetadata sheet = designer.MetadataMgr.FindOrCreateWorksheetMetadataItem(workbook.ActiveSheet);
                Worksheet def = sheet.Worksheet;
                def.PageDef = new PageDefFile { PageDef = "view_missingPageDef" };
                sheet.Worksheet = def;
                Assert.Contains(Validate(designer, sheet), m => m.Contains("view_missingPageDef"));

                def.PageDef = new PageDefFile { PageDef = "view_EmployeesPageDef" };
                sheet.Worksheet = def;
                // No message may mention any "view_" id, which covers both the earlier missing
                // name and the new one.
                Assert.DoesNotContain(Validate(designer, sheet), m => m.Contains("view_"));
            }
            finally
            {
                // The designer is still null if enabling the workbook or constructing the designer
                // threw.
                if (designer != null)
                {
                    designer.Dispose();
                }
                headless.Enabled = wasHeadless;
            }
        }
    }
}
