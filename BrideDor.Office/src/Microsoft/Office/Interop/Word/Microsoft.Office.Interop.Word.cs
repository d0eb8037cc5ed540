/*
 * Declares a subset of Word's COM object model for interop: Selection and Range with their text, a
 * range's words, its information indexer and Previous method, a style's local name, and two enums
 * for movement and collapse direction. Each member is bound to Word through its DispId.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[Guid("4EDBFF52-62D3-38CC-99D1-0FFEF9BCAD4A")]
	public enum WdMovementType
	{
		/// <summary>
		/// Without explicit values, wdMove is 0 and wdExtend is 1.
		/// </summary>
		wdMove,
		wdExtend
	}

	[Guid("00020975-0000-0000-C000-000000000046")]
	[DefaultMember("Text")]
	[ComImport]
	public partial interface Selection
	{
		/// <summary>
		/// Dispatch id 0 marks Text as the default member, which matches the DefaultMember
		/// attribute on the interface.
		/// </summary>
		[DispId(0)]
		string Text
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		[DispId(400)]
		Range Range
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(400)][MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}

	[Guid("0002095E-0000-0000-C000-000000000046")]
	[ComImport]
	public partial interface Range
	{
		[DispId(0)]
		string Text
		{
			[DispId(0)][return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(0)][param: In][param: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		[DispId(51)]
		Words Words
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(51)][MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// Returns a variant whose type depends on the WdInformation requested, so callers must
		/// cast it.
		/// </summary>
		[DispId(313)]
		object this[[In] WdInformation Type]
		{
			[DispId(313)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// Unit and Count are passed by ref as variants, and both are marked optional.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(106)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		Range Previous([In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Unit, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Count);
	}

	[Guid("0002092C-0000-0000-C000-000000000046")]
	[DefaultMember("NameLocal")]
	[ComImport]
	public partial interface Style
	{
		[DispId(0)]
		string NameLocal
		{
			[DispId(0)][return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(0)][param: In][param: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}
	}

	[Guid("0002095C-0000-0000-C000-000000000046")]
	[ComImport]
	public partial interface Words : IEnumerable
	{
		[DispId(0)]
		Range this[[In] int Index]
		{
			[DispId(0)][return: MarshalAs(UnmanagedType.Interface)][MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}

	[Guid("2DEF3465-D4C4-369B-B91E-68C9711F3A6C")]
	public enum WdCollapseDirection
	{
		/// <summary>
		/// The values are explicit: start is 1 and end is 0, the reverse of the declaration order.
		/// </summary>
		wdCollapseStart = 1,
		wdCollapseEnd = 0
	}
}
