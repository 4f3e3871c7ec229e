/*
 * Declares only the worksheet COM members this add-in calls: reaching the owning application and
 * parent, activating, deleting, renaming and hiding the sheet, protecting and unprotecting it,
 * reading cells, rows, the used range, ranges by address and tables, evaluating expressions,
 * clearing filters and switching recalculation. Optional object parameters travel as VARIANTs, and
 * any left out are sent as Type.Missing, which the application reads as not supplied.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace Microsoft.Office.Interop.Excel
{
	[CompilerGenerated]
	[TypeIdentifier]
	[Guid("000208D8-0000-0000-C000-000000000046")]
	[ComImport]
	public interface _Worksheet
	{
		Application Application
		{
			[DispId(148)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Returned as a plain IDispatch object, so callers must cast it to the owning type they
		/// expect.
		/// </summary>
		object Parent
		{
			[DispId(150)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(304)]
		[LCIDConversion(0)]
		void Activate();

		[DispId(117)]
		[LCIDConversion(0)]
		void Delete();

		string CodeName
		{
			[DispId(1373)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Unlike most members here, Name can also be set, which renames the sheet.
		/// </summary>
		string Name
		{
			[DispId(110)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(110)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		bool ProtectContents
		{
			[LCIDConversion(0)]
			[DispId(292)]
			get;
		}

		/// <summary>
		/// LCIDConversion(1) puts the caller's locale id as the second unmanaged argument, right
		/// after Password.
		/// </summary>
		[DispId(285)]
		[LCIDConversion(1)]
		void Unprotect([Optional][In][MarshalAs(UnmanagedType.Struct)] object Password);

		XlSheetVisibility Visible
		{
			[DispId(558)]
			[LCIDConversion(0)]
			get;
			[LCIDConversion(0)]
			[DispId(558)]
			[param: In]
			set;
		}

		bool EnableCalculation
		{
			[DispId(1424)]
			get;
			[DispId(1424)]
			[param: In]
			set;
		}

		Range Cells
		{
			[DispId(238)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Both the expression and the result pass as VARIANTs, and the locale id again follows the
		/// single argument.
		/// </summary>
		[DispId(1)]
		[LCIDConversion(1)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object Evaluate([In][MarshalAs(UnmanagedType.Struct)] object Name);

		bool FilterMode
		{
			[DispId(800)]
			[LCIDConversion(0)]
			get;
		}

		/// <summary>
		/// Called from C# as sheet[cell1] or sheet[cell1, cell2]. IndexerName gives the indexer the
		/// member name Range instead of Item.
		/// </summary>
		[IndexerName("Range")]
		Range this[[In][MarshalAs(UnmanagedType.Struct)] object Cell1, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Cell2]
		{
			[DispId(197)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		Range Rows
		{
			[DispId(258)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(794)]
		[LCIDConversion(0)]
		void ShowAllData();

		Range UsedRange
		{
			[LCIDConversion(0)]
			[DispId(412)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Takes sixteen optional arguments bound by position. This member carries no
		/// LCIDConversion, so no locale id is added.
		/// </summary>
		[DispId(2029)]
		void Protect([In][Optional][MarshalAs(UnmanagedType.Struct)] object Password, [In][Optional][MarshalAs(UnmanagedType.Struct)] object DrawingObjects, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Contents, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Scenarios, [In][Optional][MarshalAs(UnmanagedType.Struct)] object UserInterfaceOnly, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowFormattingCells, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowFormattingColumns, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowFormattingRows, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowInsertingColumns, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowInsertingRows, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowInsertingHyperlinks, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowDeletingColumns, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowDeletingRows, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowSorting, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowFiltering, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AllowUsingPivotTables);

		ListObjects ListObjects
		{
			[DispId(2259)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
