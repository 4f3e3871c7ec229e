// Stand-in for the host (not the real Excel): the Excel object-model interfaces the add-in calls, in the
// shape embedded interop types give them (VARIANT members are dynamic; optional parameters may be left out or
// passed as Type.Missing). The classes in this folder implement them over a workbook held in memory.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);
    public delegate void AppEvents_SheetBeforeDoubleClickEventHandler(object Sh, Range Target, ref bool Cancel);
    public delegate void AppEvents_SheetBeforeRightClickEventHandler(object Sh, Range Target, ref bool Cancel);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);

    public interface AppEvents_Event
    {
        event AppEvents_SheetActivateEventHandler SheetActivate;
        event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
        event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
        event AppEvents_SheetChangeEventHandler SheetChange;
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_NewWorkbookEventHandler NewWorkbook;
    }

    public interface _Application
    {
        Application Application { get; }
        Range ActiveCell { get; }
        dynamic ActiveSheet { get; }
        Window ActiveWindow { get; }
        Workbook ActiveWorkbook { get; }
        MsoAutomationSecurity AutomationSecurity { get; set; }
        COMAddIns COMAddIns { get; }
        CommandBars CommandBars { get; }
        XlMousePointer Cursor { get; set; }
        bool DisplayAlerts { get; set; }
        bool DisplayDocumentActionTaskPane { get; set; }
        bool EnableEvents { get; set; }
        dynamic Evaluate(object Name);
        /// <summary>
        /// In this stub an optional parameter that is left out arrives as null, here and in every
        /// interface below, unlike the Excel interop assembly, where the C# compiler passes
        /// Type.Missing for an omitted optional argument, so the implementing classes here see null
        /// where Excel would see Type.Missing.
        /// </summary>
        void Goto(object Reference = null, object Scroll = null);
        int Hwnd { get; }
        bool Interactive { get; set; }
        Range Intersect(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null);
        LanguageSettings LanguageSettings { get; }
        string Name { get; }
        void Quit();
        dynamic Run(object Macro = null, object Arg1 = null, object Arg2 = null, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null);
        bool ScreenUpdating { get; set; }
        dynamic Selection { get; }
        void Undo();
        Range Union(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null);
        Microsoft.Vbe.Interop.VBE VBE { get; }
        string Version { get; }
        bool Visible { get; set; }
        Windows Windows { get; }
        Workbooks Workbooks { get; }
        WorksheetFunction WorksheetFunction { get; }
        FileDialog get_FileDialog(MsoFileDialogType fileDialogType);
        dynamic get_International(object Index = null);
    }

    /// <summary>The application; <c>new Application()</c> creates the stand-in's <see cref="ApplicationClass"/>.</summary>
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application, AppEvents_Event
    {
    }

    public interface Workbooks : IEnumerable
    {
        Workbook Add(object Template = null);
        int Count { get; }
        Workbook this[object Index] { get; }
        Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null);
    }

    public interface _Workbook
    {
        Application Application { get; }
        void Activate();
        dynamic ActiveSheet { get; }
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
        dynamic CustomDocumentProperties { get; }
        XlFileFormat FileFormat { get; }
        bool Final { get; set; }
        string FullName { get; }
        bool IsAddin { get; set; }
        string Name { get; }
        Names Names { get; }
        void Protect(object Password = null, object Structure = null, object Windows = null);
        bool ProtectStructure { get; }
        bool ReadOnly { get; }
        bool Saved { get; set; }
        void Save();
        void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null, object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null);
        void SaveCopyAs(object Filename = null);
        Sheets Sheets { get; }
        Styles Styles { get; }
        void Unprotect(object Password = null);
        Sheets Worksheets { get; }
    }

    public interface Workbook : _Workbook
    {
    }

    public interface Sheets : IEnumerable
    {
        dynamic Add(object Before = null, object After = null, object Count = null, object Type = null);
        int Count { get; }
        dynamic this[object Index] { get; }
    }

    /// <summary>Stands for an indexed property such as <c>sheet.Range[a1]</c> or <c>range.Offset[r, c]</c>.</summary>
    public interface RangeIndexer
    {
        Range this[object Cell1, object Cell2 = null] { get; }
    }

    public interface _Worksheet
    {
        Application Application { get; }
        dynamic Parent { get; }
        void Activate();
        void Delete();
        string CodeName { get; }
        string Name { get; set; }
        int Index { get; }
        bool ProtectContents { get; }
        void Unprotect(object Password = null);
        XlSheetVisibility Visible { get; set; }
        bool EnableCalculation { get; set; }
        XlEnableSelection EnableSelection { get; set; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range UsedRange { get; }
        RangeIndexer Range { get; }
        Range get_Range(object Cell1, object Cell2 = null);
        dynamic Evaluate(object Name);
        bool FilterMode { get; }
        void ShowAllData();
        void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null, object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null, object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null, object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null, object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null);
        ListObjects ListObjects { get; }
        AutoFilter AutoFilter { get; }
        bool AutoFilterMode { get; set; }
        Shapes Shapes { get; }
        void Select(object Replace = null);
    }

    public interface Worksheet : _Worksheet
    {
    }

    public interface _Chart
    {
        void Activate();
    }

    public interface Chart : _Chart
    {
    }

    public interface Range : IEnumerable
    {
        Application Application { get; }
        Worksheet Worksheet { get; }
        dynamic Activate();
        Comment AddComment(object Text = null);
        Areas Areas { get; }
        dynamic AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null);
        dynamic AutoFit();
        Borders Borders { get; }
        Range Cells { get; }
        dynamic Clear();
        void ClearComments();
        dynamic ClearContents();
        dynamic ClearFormats();
        int Column { get; }
        dynamic ColumnWidth { get; set; }
        Range Columns { get; }
        Comment Comment { get; }
        dynamic Copy(object Destination = null);
        int Count { get; }
        dynamic Cut(object Destination = null);
        dynamic Delete(object Shift = null);
        Range EntireColumn { get; }
        Range EntireRow { get; }
        dynamic Formula { get; set; }
        dynamic HasFormula { get; }
        dynamic Height { get; }
        dynamic Hidden { get; set; }
        dynamic HorizontalAlignment { get; set; }
        dynamic Insert(object Shift = null, object CopyOrigin = null);
        dynamic Left { get; }
        dynamic Locked { get; set; }
        void Merge(object Across = null);
        Range MergeArea { get; }
        dynamic MergeCells { get; set; }
        dynamic NumberFormat { get; set; }
        RangeIndexer Offset { get; }
        dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null);
        RangeIndexer Resize { get; }
        int Row { get; }
        dynamic RowHeight { get; set; }
        Range Rows { get; }
        dynamic Select();
        Range SpecialCells(XlCellType Type, object Value = null);
        dynamic Style { get; set; }
        dynamic Text { get; }
        dynamic Top { get; }
        void UnMerge();
        Validation Validation { get; }
        dynamic Value2 { get; set; }
        dynamic Width { get; }
        dynamic WrapText { get; set; }
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);
        dynamic get_Item(object RowIndex, object ColumnIndex = null);
        Range get_Offset(object RowOffset = null, object ColumnOffset = null);
        Range get_Resize(object RowSize = null, object ColumnSize = null);
        [IndexerName("_Default")]
        dynamic this[object RowIndex, object ColumnIndex = null] { get; }
    }

    public interface Areas : IEnumerable
    {
        int Count { get; }
        Range this[int Index] { get; }
    }

    public interface Name
    {
        string Name { get; set; }
        dynamic RefersTo { get; set; }
        Range RefersToRange { get; }
        bool Visible { get; set; }
        void Delete();
    }

    public interface Names : IEnumerable
    {
        Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null);
        int Count { get; }
        Name Item(object Index = null, object IndexLocal = null, object RefersTo = null);
    }

    public interface Style
    {
        string Name { get; }
        bool BuiltIn { get; }
        Borders Borders { get; }
        Font Font { get; }
        Interior Interior { get; }
        dynamic FormulaHidden { get; set; }
        dynamic HorizontalAlignment { get; set; }
        dynamic VerticalAlignment { get; set; }
        dynamic IncludeAlignment { get; set; }
        dynamic IncludeBorder { get; set; }
        dynamic IncludeFont { get; set; }
        dynamic IncludeNumber { get; set; }
        dynamic IncludePatterns { get; set; }
        dynamic IncludeProtection { get; set; }
        dynamic IndentLevel { get; set; }
        dynamic Locked { get; set; }
        string NumberFormat { get; set; }
        dynamic Orientation { get; set; }
        dynamic ShrinkToFit { get; set; }
        dynamic WrapText { get; set; }
        void Delete();
    }

    public interface Styles : IEnumerable
    {
        Style Add(string Name, object BasedOn = null);
        int Count { get; }
        Style this[object Index] { get; }
    }

    public interface Font
    {
        dynamic Bold { get; set; }
        dynamic Color { get; set; }
        dynamic ColorIndex { get; set; }
        dynamic Italic { get; set; }
        dynamic Name { get; set; }
        dynamic OutlineFont { get; set; }
        dynamic Shadow { get; set; }
        dynamic Size { get; set; }
        dynamic Strikethrough { get; set; }
        dynamic Subscript { get; set; }
        dynamic Superscript { get; set; }
        dynamic Underline { get; set; }
    }

    public interface Interior
    {
        dynamic Color { get; set; }
        dynamic ColorIndex { get; set; }
        dynamic Gradient { get; }
        dynamic Pattern { get; set; }
        dynamic PatternColor { get; set; }
        dynamic PatternColorIndex { get; set; }
    }

    public interface Border
    {
        dynamic Color { get; set; }
        dynamic ColorIndex { get; set; }
        dynamic LineStyle { get; set; }
        dynamic Weight { get; set; }
    }

    public interface Borders : IEnumerable
    {
        dynamic Color { get; set; }
        dynamic LineStyle { get; set; }
        dynamic Weight { get; set; }
        Border this[XlBordersIndex Index] { get; }
    }

    public interface ColorStop
    {
        dynamic Color { get; set; }
        double Position { get; set; }
    }

    public interface ColorStops : IEnumerable
    {
        ColorStop Add(double Position);
        void Clear();
        int Count { get; }
        ColorStop this[object Index] { get; }
    }

    public interface LinearGradient
    {
        ColorStops ColorStops { get; }
        double Degree { get; set; }
    }

    public interface RectangularGradient
    {
        ColorStops ColorStops { get; }
        double RectangleBottom { get; set; }
        double RectangleLeft { get; set; }
        double RectangleRight { get; set; }
        double RectangleTop { get; set; }
    }

    public interface Validation
    {
        void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null);
        void Delete();
        string Formula1 { get; }
        bool IgnoreBlank { get; set; }
        int Type { get; }
    }

    public interface Comment
    {
        Shape Shape { get; }
        string Text(object Text = null, object Start = null, object Overwrite = null);
        void Delete();
    }

    public interface Shapes : IEnumerable
    {
        /// <summary>
        /// Width and Height default to -1 in this stub, so a caller may leave them out, unlike the
        /// Excel interop assembly, whose AddPicture declares both as required parameters that must
        /// be passed; in Excel itself -1 keeps the picture's own width or height.
        /// </summary>
        Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1);
        Shape Item(object Index);
        int Count { get; }
    }

    public interface Shape
    {
        string AlternativeText { get; set; }
        void Delete();
        FillFormat Fill { get; }
        float Height { get; set; }
        LineFormat Line { get; }
        string Name { get; set; }
        ShadowFormat Shadow { get; }
        TextFrame TextFrame { get; }
        float Width { get; set; }
    }

    public interface TextFrame
    {
        bool AutoMargins { get; set; }
        bool AutoSize { get; set; }
        Characters Characters(object Start = null, object Length = null);
        float MarginBottom { get; set; }
        float MarginLeft { get; set; }
        float MarginRight { get; set; }
        float MarginTop { get; set; }
    }

    public interface Characters
    {
        Font Font { get; }
    }

    public interface ColorFormat
    {
        int RGB { get; set; }
        int SchemeColor { get; set; }
    }

    public interface FillFormat
    {
        ColorFormat BackColor { get; }
        ColorFormat ForeColor { get; }
        void TwoColorGradient(MsoGradientStyle Style, int Variant);
        MsoTriState Visible { get; set; }
    }

    public interface LineFormat
    {
        ColorFormat BackColor { get; }
        ColorFormat ForeColor { get; }
    }

    public interface ShadowFormat
    {
        float Transparency { get; set; }
    }

    public interface Window
    {
        Pane ActivePane { get; }
        bool DisplayHeadings { get; set; }
        bool FreezePanes { get; set; }
        Panes Panes { get; }
        int PointsToScreenPixelsX(int Points);
        int PointsToScreenPixelsY(int Points);
        bool Split { get; set; }
        XlWindowView View { get; set; }
        Range VisibleRange { get; }
        dynamic Zoom { get; set; }
    }

    public interface Windows : IEnumerable
    {
        int Count { get; }
        Window this[object Index] { get; }
    }

    public interface Pane
    {
        int Index { get; }
        int PointsToScreenPixelsX(int Points);
        int PointsToScreenPixelsY(int Points);
        Range VisibleRange { get; }
    }

    public interface Panes
    {
        int Count { get; }
        Pane this[int Index] { get; }
    }

    public interface ListObjects : IEnumerable
    {
        int Count { get; }
        ListObject this[object Index] { get; }
    }

    public interface ListObject
    {
        AutoFilter AutoFilter { get; }
        Range Range { get; }
        bool ShowAutoFilter { get; set; }
    }

    public interface AutoFilter
    {
        bool FilterMode { get; }
        Range Range { get; }
        void ShowAllData();
    }

    public interface WorksheetFunction
    {
        double CountA(object Arg1, object Arg2 = null, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null);
    }
}
