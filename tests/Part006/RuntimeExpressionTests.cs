/*
 * RTLabelExpression takes a label's text, replaces each #{...} token it can resolve and returns
 * the result through Value. The controller is built over a new workbook with nulls for two of its
 * arguments, so no worksheet is available. Resource tokens of the form _ADFDIres['KEY'] resolve
 * from RTExpressionResources, while an unknown key or a binding with nothing to bind against stays
 * as written. Empty text yields the optional fourth constructor argument as the value.
 */
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using Xunit;

namespace Tests.Part006
{
    /// <summary>
    /// Runtime label expressions of a workbook: parsed into parts and evaluated against the
    /// workbook's controller.
    /// </summary>
    [Collection("ExcelApplication")]
    public class RuntimeExpressionTests
    {
        private static ExcelController NewController()
        {
            var app = new ApplicationClass();
            ExcelApplication.SetInteropApplication(app);
            ExcelWorkbook book = ExcelApplication.Instance.GetWorkbook(app.Workbooks.Add());
            return new ExcelController(book, null, null, new WorkbookStartupInfo(book));
        }

        private static string Evaluate(ExcelController controller, string text)
        {
            // Each call wraps the text in a new LabelExpression and a new RTLabelExpression, so
            // every evaluation parses the text afresh.
            return new RTLabelExpression(controller, null, new LabelExpression { Value = text }).Value;
        }

        [Fact]
        public void ResourceTokenIsReplacedAndTextAroundItKept()
        {
            string ok = RTExpressionResources.ResourceManager.GetString("DIALOGS_OK_BUTTON_LABEL");
            // Guards that the key exists, so the equality below cannot pass through an empty
            // replacement.
            Assert.False(string.IsNullOrEmpty(ok));

            // The brackets and " done" around the token show that only the token itself is
            // replaced and the surrounding text is kept.
            Assert.Equal("[" + ok + "] done", Evaluate(NewController(), "[#{_ADFDIres['DIALOGS_OK_BUTTON_LABEL']}] done"));
        }

        [Fact]
        public void TokensThatCannotBeResolvedStayAsWritten()
        {
            ExcelController controller = NewController();
            // An unknown resource key, and a binding with no worksheet to bind against.
            Assert.Equal("a #{_ADFDIres['NO_SUCH_KEY']}", Evaluate(controller, "a #{_ADFDIres['NO_SUCH_KEY']}"));
            Assert.Equal("#{bindings.Name.inputValue}", Evaluate(controller, "#{bindings.Name.inputValue}"));
        }

        [Fact]
        public void PlainTextIsItsOwnValueAndEmptyTextGivesTheDefault()
        {
            ExcelController controller = NewController();
            Assert.Equal("Title", Evaluate(controller, "Title"));
            // The fallback is used because the text is empty; "Title" above shows that non-empty
            // plain text comes back unchanged.
            Assert.Equal("fallback", new RTLabelExpression(controller, null, new LabelExpression { Value = "" }, "fallback").Value);
        }
    }
}
