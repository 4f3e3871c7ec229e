/*
 * Tests the wrapper layer over the interop object model. This covers A1 address strings, block
 * writing and reading across multi-area ranges, named ranges, and style export and import. It also
 * covers wrapper caching, and events whose handlers run with host events turned off and whose
 * cancel flags return to the host. The rest covers a cell context menu, the workbook shutdown
 * event and sheet buttons. NewSheet gives each test a new application with one new workbook and
 * returns the active sheet's wrapper. Host methods such as UserDoubleClick, UserRightClick and
 * PerformClick act out user actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.om.api.style;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.Part009
{
    /// <summary>
    /// The wrapper over the host stand-in's object model. ExcelApplication is one per process, so
    /// these tests run in one collection, each on a fresh stand-in application.
    /// </summary>
    [Collection("ExcelApplication")]
    public class OmApiTests
    {
        /// <summary>
        /// The application is returned too, so tests can reach the interop objects directly.
        /// Type.Missing adds a workbook from the default template.
        /// </summary>
        private static ExcelWorksheet NewSheet(out Excel.Application app)
        {
            app = new Excel.Application();
            ExcelApplication.SetInteropApplication(app);
            app.Workbooks.Add(Type.Missing);
            return ExcelApplication.Instance.ActiveSheet;
        }

        [Fact]
        public void A1StringsParseAndFormat()
        {
            // Arguments are row, then column. Column 16384 is XFD. Letters count in bijective base
            // 26: 26 is Z, 27 is AA, 28 is AB.
            Assert.Equal("XFD1048576", ExcelRangeStringUtils.GetA1CellString(1048576, 16384));
            Assert.Equal("$AB$3", ExcelRangeStringUtils.GetA1CellString(true, 3, 28));
            // The order is row1, col1, row2, col2, so (1,1) to (3,2) spans A1 to B3.
            Assert.Equal("$A$1:$B$3", ExcelRangeStringUtils.GetRangeString(true, 1, 1, 3, 2));

            int row, col;
            // Lowercase letters and dollar signs are accepted: "$ab$12" gives row 12 and column
            // 28.
            Assert.True(ExcelRangeStringUtils.TryParseA1CellString("$ab$12", out row, out col));
            Assert.Equal(12, row);
            Assert.Equal(28, col);
            // Letters after the row digits, or digits with no column letters, are both rejected.
            Assert.False(ExcelRangeStringUtils.TryParseA1CellString("A1B", out row, out col));
            Assert.False(ExcelRangeStringUtils.TryParseA1CellString("12", out row, out col));

            // A sheet name with a space and an apostrophe survives the round trip through the
            // formula text.
            string formula = ExcelRangeStringUtils.CreateRangeRefFormula("Bob's Data", "$A$1:$B$2");
            string sheetName, address;
            ExcelRangeStringUtils.ParseRangeRefFormula(formula, out sheetName, out address);
            Assert.Equal("Bob's Data", sheetName);
            Assert.Equal("$A$1:$B$2", address);
            // A reference that names a workbook in brackets is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() =>
                ExcelRangeStringUtils.ParseRangeRefFormula("='[Book1.xlsx]S'!$A$1", out sheetName, out address));
        }

        [Fact]
        public void WriterAndReaderMoveBlocksAcrossColumnAreas()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            // Two areas: B2:C4 has two columns and E2:E4 has one. Writer column indices run across
            // both areas, so 0 is B, 1 is C and 2 is E. Column D is skipped.
            ExcelRange range = sheet.GetRange(new List<string> { "B2:C4", "E2:E4" });

            var writer = new ExcelRangeWriter(range);
            for (int r = 0; r < 3; r++)
            {
                // Row indices count from the range's top row, so index 0 is sheet row 2.
                writer.CurrentRowIndex = r;
                for (int c = 0; c < 3; c++)
                {
                    writer.SetColumnValue(c, "r" + r + "c" + c);
                }
            }
            writer.Flush();

            Excel.Worksheet ws = sheet.InteropWorksheet;
            Assert.Equal("r0c0", ws.Range["B2"].Value2);
            Assert.Equal("r2c1", ws.Range["C4"].Value2);
            // Row index 1 and column index 2 land in E3. D3, between the areas, is never written.
            Assert.Equal("r1c2", ws.Range["E3"].Value2);
            Assert.Null(ws.Range["D3"].Value2);

            var reader = new ExcelRangeReader(range, 2);
            reader.CurrentRowIndex = 2;
            Assert.Equal("r2c2", reader.GetColumnValue(2));
            reader.CurrentRowIndex = 0;
            Assert.Equal("r0c1", reader.GetColumnValue(1));
            // The range has only three columns, indices 0 to 2, so index 3 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => reader.GetColumnValue(3));
        }

        [Fact]
        public void ARejectedNewSheetNameLeavesNoExtraSheet()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            Excel.Workbook book = sheet.Workbook.InteropWorkbook;
            int count = book.Worksheets.Count;

            // The name is already taken, so creation throws. The sheet count and the active sheet
            // are both unchanged afterwards.
            Assert.ThrowsAny<Exception>(() => sheet.Workbook.CreateHiddenWorksheet(sheet.Name, true));
            Assert.Equal(count, book.Worksheets.Count);
            Assert.Equal(sheet.Name, ((Excel.Worksheet)book.ActiveSheet).Name);
        }

        [Fact]
        public void NamedRangesAreCreatedUpdatedAndDroppedWhenDangling()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            ExcelWorkbook workbook = sheet.Workbook;

            sheet.GetRange("B2:C4").CreateOrUpdateNamedRange("Data", true);
            Assert.Equal("$B$2:$C$4", workbook.FindNamedRange("Data").GetRange().AbsoluteAddress);

            // Calling it again with the same name moves the name to the new address instead of
            // adding a second one.
            sheet.GetRange("D5").CreateOrUpdateNamedRange("Data", true);
            Assert.Equal("$D$5", workbook.FindNamedRange("Data").GetRange().AbsoluteAddress);

            workbook.DeleteNamedRange("Data");
            Assert.Null(workbook.FindNamedRange("Data"));
        }

        [Fact]
        public void StyleSheetRoundTripsNamedStyles()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            Excel.Style style = sheet.Workbook.InteropWorkbook.Styles.Add("_Test_Header");
            style.Font.Bold = true;
            style.Interior.Color = 0x00FF00;

            // The constructor that reads a workbook's styles is non-public, so reflection is used
            // to reach it.
            var ctor = typeof(StyleSheet).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(Excel.Workbook) }, null);
            var exported = (StyleSheet)ctor.Invoke(new object[] { sheet.Workbook.InteropWorkbook });
            var serializer = new XmlSerializer(typeof(StyleSheet));
            var text = new StringWriter();
            // The styles go through XML text, so the import below works from the serialized form
            // alone.
            serializer.Serialize(text, exported);

            // import into a second workbook
            app.Workbooks.Add(Type.Missing);
            var imported = (StyleSheet)serializer.Deserialize(new StringReader(text.ToString()));
            // GenerateNamedStyles is private. The test then reads the style from the active
            // workbook, which is the one just added.
            typeof(StyleSheet).GetMethod("GenerateNamedStyles", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(imported, null);

            Excel.Style copy = app.ActiveWorkbook.Styles["_Test_Header"];
            Assert.True((bool)copy.Font.Bold);
            // Color comes back as an object, so it is converted before the comparison.
            Assert.Equal(0x00FF00, Convert.ToInt32(copy.Interior.Color));
        }

        [Fact]
        public void WrappersAreCachedPerInteropObjectAndRefreshedAfterAnEvent()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            Excel.Worksheet ws = sheet.InteropWorksheet;

            // Looking up by interop object returns the same wrapper instance, not a new one.
            Assert.Same(sheet, ExcelApplication.Instance.GetWorksheet(null, ws));
            Assert.Same(sheet.Workbook, ExcelApplication.Instance.GetWorkbook(app.ActiveWorkbook));

            string oldName = sheet.Name;
            // The rename goes straight through interop, so the wrapper does not see it.
            ws.Name = "Renamed";
            Assert.Equal(oldName, sheet.Name);        // cached within the event
            SafeExcelEventHandler.Invoke(() => { });  // the outermost EndEvent flushes caches
            Assert.Equal("Renamed", sheet.Name);
        }

        [Fact]
        public void EventsReachHandlersWithEventsOffWhileTheyRun()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            var targets = new List<string>();
            bool eventsOnInHandler = true;
            // The handler records the target, samples EnableEvents, then writes another cell
            // through the wrapper.
            EventHandler<RangeEventArgs> handler = (s, e) =>
            {
                targets.Add(e.Target.Address);
                eventsOnInHandler = app.EnableEvents;
                sheet.GetRange("D1").Value2 = "written by the handler";
            };
            ExcelApplication.Instance.SheetChange += handler;

            // A direct interop write raises the change event that reaches the handler.
            sheet.InteropWorksheet.Range["B2"].Value2 = 5;

            Assert.Equal(new[] { "B2" }, targets);    // the handler's own write raised nothing
            Assert.False(eventsOnInHandler);
            // Events are switched back on once the handler has returned.
            Assert.True(app.EnableEvents);

            ExcelApplication.Instance.SheetChange -= handler;
            sheet.InteropWorksheet.Range["B3"].Value2 = 6;
            // After unsubscribing, the B3 write reaches no handler, so the list still holds only
            // B2.
            Assert.Single(targets);
        }

        [Fact]
        public void CancelSetByHandlersGoesBackToExcel()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            ExcelWorkbook workbook = sheet.Workbook;
            // Cast to the class to reach UserDoubleClick, which returns the cancel flag the host
            // receives.
            var host = (Excel.ApplicationClass)app;
            Excel.Range cell = sheet.InteropWorksheet.Range["C3"];

            Assert.False(host.UserDoubleClick(cell));
            // Cancels only for C3, so the C4 double-click below still returns false.
            EventHandler<CancelRangeEventArgs> onDoubleClick = (s, e) => e.Cancel = e.Target.Address == "C3";
            workbook.SheetBeforeDoubleClick += onDoubleClick;
            Assert.True(host.UserDoubleClick(cell));
            Assert.False(host.UserDoubleClick(sheet.InteropWorksheet.Range["C4"]));
            workbook.SheetBeforeDoubleClick -= onDoubleClick;
            Assert.False(host.UserDoubleClick(cell));

            workbook.BeforeClose += (s, e) => e.Cancel = true;
            // The BeforeClose handler cancels, so the workbook stays open and its wrapper stays
            // the active workbook.
            workbook.InteropWorkbook.Close(false);
            Assert.Same(workbook, ExcelApplication.Instance.ActiveWorkbook);
        }

        /// <summary>
        /// Adds one item tagged _test_cmd, treats only B2 as appropriate, and records each command
        /// it is asked to run.
        /// </summary>
        private sealed class TestContextMenu : CellContextMenu
        {
            internal readonly List<string> Invoked = new List<string>();

            internal TestContextMenu(ExcelWorkbook workbook) : base(workbook) { }

            protected override void AddMenuItems() { AddContextMenuItem("_test_cmd", "Test"); }

            protected override bool IsMenuAppropriate(ExcelRange target) { return target.Address == "B2"; }

            protected override void InvokeCommand(string commandName) { Invoked.Add(commandName); }
        }

        [Fact]
        public void RightClickShowsTheWorkbooksMenuItemsWhereAppropriate()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            var host = (Excel.ApplicationClass)app;
            var menu = new TestContextMenu(sheet.Workbook);
            // The item is already on the Cell command bar right after the menu is built, and it is
            // found by its tag.
            var button = (Microsoft.Office.Core.CommandBarButton)app.CommandBars["Cell"].FindControl(Tag: "_test_cmd");

            host.UserRightClick(sheet.InteropWorksheet.Range["B2"]);
            Assert.True(button.Visible);
            host.UserRightClick(sheet.InteropWorksheet.Range["C:C"]);   // whole columns are ignored
            Assert.True(button.Visible);
            host.UserRightClick(sheet.InteropWorksheet.Range["C3"]);
            Assert.False(button.Visible);

            // After Terminate, right-clicking B2 no longer shows the item.
            menu.Terminate();
            host.UserRightClick(sheet.InteropWorksheet.Range["B2"]);
            Assert.False(button.Visible);
        }

        [Fact]
        public void ClickingTheMenuItemInvokesItsCommandOnceOnTheLiveMenu()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            var first = new TestContextMenu(sheet.Workbook);
            // The button object is fetched once and clicked again after the second menu exists.
            var button = (Microsoft.Office.Core.CommandBarButtonClass)app.CommandBars["Cell"].FindControl(Tag: "_test_cmd");

            button.PerformClick();
            Assert.Equal(new[] { "_test_cmd" }, first.Invoked);

            // A new menu for the same workbook (as after test mode) reuses the button.
            first.Terminate();
            var second = new TestContextMenu(sheet.Workbook);
            button.PerformClick();
            // The terminated menu receives nothing further. Only the live menu records the second
            // click.
            Assert.Single(first.Invoked);
            Assert.Equal(new[] { "_test_cmd" }, second.Invoked);
        }

        [Fact]
        public void RuntimeShutdownOfAWorkbookReachesItsSubscribers()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            ExcelApplication.Instance.SetVstoFactory(new Microsoft.Office.Tools.Excel.ApplicationFactoryClass());
            ExcelWorkbook workbook = sheet.Workbook;
            var closed = new List<ExcelWorkbook>();
            // The event argument carries the same wrapper instance that was subscribed to.
            workbook.VstoShutdownEvent += (s, e) => closed.Add(e.Workbook);

            workbook.InteropWorkbook.Close(false);

            Assert.Equal(new[] { workbook }, closed);
        }

        [Fact]
        public void SheetButtonsAreReplacedByIdAndReportTheirClicks()
        {
            Excel.Application app;
            ExcelWorksheet sheet = NewSheet(out app);
            ExcelApplication.Instance.SetVstoFactory(new Microsoft.Office.Tools.Excel.ApplicationFactoryClass());
            var clicked = new List<ExcelButton>();
            EventHandler<ExcelButtonEventArgs> onClick = (s, e) => clicked.Add((ExcelButton)s);

            sheet.Buttons.AddOrReplaceButton(sheet.GetRange("B2"), "btn1", "First", onClick);
            // The same id replaces the first button. Only one control is left, placed at C3, and
            // it is returned here.
            ExcelButton button = sheet.Buttons.AddOrReplaceButton(sheet.GetRange("C3"), "btn1", "Again", onClick);

            Assert.Same(button, sheet.Buttons.FindButtonById("btn1"));
            Assert.Equal(1, sheet.VstoWorksheet.Controls.Count);
            Assert.Equal("C3", button.TopLeftCell.Address);
            button.VstoButton.PerformClick();
            // The sender passed to the handler is the replacing button instance.
            Assert.Equal(new[] { button }, clicked);

            // Remove takes the button out of the id lookup and out of the sheet's controls.
            button.Remove();
            Assert.Null(sheet.Buttons.FindButtonById("btn1"));
            Assert.Equal(0, sheet.VstoWorksheet.Controls.Count);
        }
    }
}
