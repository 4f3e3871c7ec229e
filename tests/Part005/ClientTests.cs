using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using oracle.adf.client.windows.excel.client;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.Part005
{
    /// <summary>
    /// The add-in loaded on the host stand-in as the add-in runtime loads it: once per process, as
    /// Globals and WorkbookManager are.
    /// </summary>
    public sealed class AddInFixture
    {
        public readonly Excel.ApplicationClass App = new Excel.ApplicationClass();
        public readonly ApplicationFactoryClass Factory = new ApplicationFactoryClass();
        public readonly Microsoft.Office.Tools.AddInBase AddIn;
        public readonly RibbonBase Ribbon;

        /// <summary>The add-in loaded first: every test class that asks for the fixture shares it, as Globals hold one ribbon.</summary>
        private static AddInFixture s_loaded;

        /// <summary>
        /// A second instance copies the first one's objects and returns, so the add-in is created,
        /// registered and started only once per process.
        /// </summary>
        public AddInFixture()
        {
            if (s_loaded != null)
            {
                App = s_loaded.App;
                Factory = s_loaded.Factory;
                AddIn = s_loaded.AddIn;
                Ribbon = s_loaded.Ribbon;
                return;
            }
            // Recorded before startup so that any later instance reuses this one.
            s_loaded = this;
            // Excel's Hwnd is its main window, the owner of the add-in's dialogs.
            App.Hwnd = new Form().Handle.ToInt32();
            AddIn = new ThisAddIn(Factory, App);
            // Single throws unless the add-in supplies exactly one ribbon.
            Ribbon = (RibbonBase)AddIn.GetRibbons().Single();
            // Registering under the runtime add-in id is what lets COMAddIns.Item with that id
            // return the automation object that AutomationCallsReachTheCurrentWorkbook uses.
            App.AddIns.Register(AddinConfiguration.AdfdiExcelAddinIdRuntime, "the add-in", AddIn.GetAutomationObject());
            AddIn.StartAddIn();
            Ribbon.RaiseLoad();
        }

        /// <summary>
        /// Other parts' tests put their own application into ExcelApplication; the add-in is then
        /// started again on its own, as Excel reloads it.
        /// </summary>
        public void Bind()
        {
            // Nothing is done when ExcelApplication already wraps this fixture's application, so
            // the Bind in every test constructor is cheap.
            if (ExcelApplication.Instance != null && ExcelApplication.Instance.InteropApplication == App)
            {
                return;
            }
            // The ribbon is closed and the add-in shut down before the application is swapped,
            // then started and loaded again in the same order as in the constructor.
            Ribbon.RaiseClose();
            AddIn.ShutdownAddIn();
            ExcelApplication.SetInteropApplication(App);
            ExcelApplication.Instance.SetVstoFactory(Factory);
            AddIn.StartAddIn();
            Ribbon.RaiseLoad();
        }

        /// <summary>
        /// Searches tabs, their groups and the groups' direct items only, so a control inside a
        /// menu is not reached; Single throws if no component of type T, or more than one, has the
        /// name.
        /// </summary>
        public T Control<T>(string name) where T : class, RibbonComponent =>
            Ribbon.Tabs.SelectMany(t => new RibbonComponent[] { t }.Concat(t.Groups).Concat(t.Groups.SelectMany(g => g.Items)))
                .OfType<T>().Single(c => c.Name == name);
    }

    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which keeps these tests off the
    /// shared ExcelApplication while other classes use it.
    /// </summary>
    [Collection("ExcelApplication")]
    public class ClientTests : IClassFixture<AddInFixture>
    {
        private readonly AddInFixture m_addIn;

        public ClientTests(AddInFixture addIn)
        {
            m_addIn = addIn;
            m_addIn.Bind();
        }

        /// <summary>Answers every dialog the action shows: Yes to a question, Cancel to any other dialog.</summary>
        private static void AnswerWhile(Action action)
        {
            // A Windows Forms timer ticks through the message loop, which keeps running while a
            // modal dialog is shown, so every 200 ms the tick can answer whatever is open.
            var answer = new Timer { Interval = 200 };
            answer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    // Setting DialogResult on a modal form closes it: a message box gets Yes and
                    // any other dialog gets Cancel.
                    f.DialogResult = f.GetType().Name == "MessageBoxForm" ? DialogResult.Yes : DialogResult.Cancel;
                }
            };
            answer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped in finally so that a failing action does not leave the timer answering
                // dialogs in later tests.
                answer.Stop();
            }
        }

        private void ClickWorkbookProperties() =>
            AnswerWhile(((RibbonButtonClass)m_addIn.Control<RibbonButton>("m_workbookPropsButton")).PerformClick);

        [Fact]
        public void StartupOnAPlainWorkbookShowsTheNonIntegratedDesignerTab()
        {
            // A fresh, unintegrated workbook leaves only the design-tab buttons that need no
            // integrated workbook enabled.
            m_addIn.App.Workbooks.Add();

            Assert.Equal(RibbonState.NonIntegratedWorkbook, WorkbookManager.Instance.GetRibbonState());
            Assert.Null(WorkbookManager.Instance.CurrentAdfdiWorkbook);
            Assert.True(m_addIn.Control<RibbonTab>("m_adfdiDesignerTab").Visible);
            Assert.False(m_addIn.Control<RibbonTab>("m_adfdiRuntimeTab").Visible);
            Assert.True(m_addIn.Control<RibbonButton>("m_workbookPropsButton").Enabled);
            Assert.True(m_addIn.Control<RibbonButton>("m_dtAboutButton").Enabled);
            Assert.True(m_addIn.Control<RibbonButton>("m_setLogLevelButton").Enabled);
            Assert.False(m_addIn.Control<RibbonButton>("m_runButton").Enabled);
            Assert.False(m_addIn.Control<RibbonButton>("m_publishButton").Enabled);
            Assert.False(m_addIn.Control<RibbonMenu>("m_insertCompMenu").Enabled);
        }

        [Fact]
        public void WorkbookPropertiesIntegratesAPlainWorkbookForDesign()
        {
            m_addIn.App.Workbooks.Add();

            // The properties dialog itself gets Cancel, yet the workbook is expected to be
            // integrated and to carry a designer afterwards.
            ClickWorkbookProperties();

            AdfdiWorkbook current = WorkbookManager.Instance.CurrentAdfdiWorkbook;
            Assert.NotNull(current);
            Assert.NotNull(current.Designer);
            Assert.Equal(RibbonState.DesignTimeWorkbook, WorkbookManager.Instance.GetRibbonState());
            Assert.True(m_addIn.Control<RibbonButton>("m_runButton").Enabled);
            Assert.True(m_addIn.Control<RibbonButton>("m_validateButton").Enabled);
        }

        [Fact]
        public void TheRuntimeEditionRefusesADesignTimeWorkbookOpenedFromAFile()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "part005-design.xlsx");
            var book = m_addIn.App.Workbooks.Add();
            ClickWorkbookProperties();
            book.SaveAs(path);
            // Close(false) closes the workbook without saving it again.
            book.Close(false);

            AnswerWhile(() => m_addIn.App.Workbooks.Open(path));

            // The runtime edition is expected to leave the design-time workbook unintegrated and
            // marked as ignored, with Workbook Properties disabled.
            Assert.Null(WorkbookManager.Instance.CurrentAdfdiWorkbook);
            Assert.Equal(RibbonState.IgnoredWorkbook, WorkbookManager.Instance.GetRibbonState());
            Assert.False(m_addIn.Control<RibbonButton>("m_workbookPropsButton").Enabled);
            // The reopened workbook is closed so it does not stay active for later tests.
            m_addIn.App.ActiveWorkbook.Close(false);
        }

        [Fact]
        public void AutomationCallsReachTheCurrentWorkbook()
        {
            object id = AddinConfiguration.AdfdiExcelAddinIdRuntime;
            // COMAddIns.Item takes the id by reference, which is why it sits in an object local.
            var automation = (IAdfdiAutomationProxy)m_addIn.App.COMAddIns.Item(ref id).Object;
            m_addIn.App.Workbooks.Add();
            // With only a plain workbook open, starting test mode is expected to fail with the
            // common automation error.
            Assert.Throws<ExcelCommonErrors.UnexpectedAutomationErrorException>(() => automation.StartTestMode());

            ClickWorkbookProperties();
            // The design-time workbook now answers: test mode starts through its designer, while
            // runtime calls are refused for its mode.
            AnswerWhile(automation.StartTestMode);
            // The runtime-side error type is expected here, unlike the common one above.
            Assert.Throws<RTErrors.UnexpectedAutomationErrorException>(() => automation.Login());
        }
    }
}
