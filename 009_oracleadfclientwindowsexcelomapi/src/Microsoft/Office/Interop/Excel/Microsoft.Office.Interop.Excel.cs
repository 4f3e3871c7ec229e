/*
 * Declares only the workbook COM members this add-in calls: the active sheet, its sheets, names
 * and styles, the file name and format, custom document properties, read-only state, and saving or
 * closing. The Guid with TypeIdentifier lets the runtime treat this as the same type as any other
 * declaration of this interface.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace Microsoft.Office.Interop.Excel
{
	[TypeIdentifier]
	[CompilerGenerated]
	[Guid("000208DA-0000-0000-C000-000000000046")]
	[ComImport]
	public interface _Workbook
	{
		object ActiveSheet
		{
			[DispId(307)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		/// <summary>
		/// LCIDConversion(3) passes the caller's locale id as the fourth unmanaged argument, after
		/// RouteWorkbook. Any of the three optional arguments left out are sent as Type.Missing,
		/// which means not supplied.
		/// </summary>
		[DispId(277)]
		[LCIDConversion(3)]
		void Close([Optional][In][MarshalAs(UnmanagedType.Struct)] object SaveChanges, [Optional][In][MarshalAs(UnmanagedType.Struct)] object Filename, [Optional][In][MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);

		object CustomDocumentProperties
		{
			[DispId(1177)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		XlFileFormat FileFormat
		{
			[DispId(288)]
			[LCIDConversion(0)]
			get;
		}

		string FullName
		{
			[DispId(289)]
			[LCIDConversion(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		string Name
		{
			[DispId(110)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		Names Names
		{
			[DispId(442)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		bool ReadOnly
		{
			[LCIDConversion(0)]
			[DispId(296)]
			get;
		}

		[LCIDConversion(0)]
		[DispId(283)]
		void Save();

		[DispId(175)]
		[LCIDConversion(1)]
		void SaveCopyAs([Optional][In][MarshalAs(UnmanagedType.Struct)] object Filename);

		Styles Styles
		{
			[DispId(493)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		Sheets Worksheets
		{
			[DispId(494)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
