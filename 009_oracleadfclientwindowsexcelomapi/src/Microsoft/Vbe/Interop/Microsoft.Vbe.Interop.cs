/*
 * Declares the macro editor's COM interface, exposing only its project collection. The Application
 * it extends resolves to the one in this namespace.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Vbe.Interop;
namespace Microsoft.Vbe.Interop
{
	[Guid("0002E166-0000-0000-C000-000000000046")]
	[CompilerGenerated]
	[ComImport]
	[TypeIdentifier]
	public interface VBE : Application
	{
		VBProjects VBProjects
		{
			[DispId(107)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
