/*
 * Declares the dock positions a custom task pane can take, plus a COM ribbon control interface
 * that exposes its Id.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
	public enum MsoCTPDockPosition
	{
		msoCTPDockPositionLeft,
		msoCTPDockPositionTop,
		msoCTPDockPositionRight,
		msoCTPDockPositionBottom,
		msoCTPDockPositionFloating
	}

	[Guid("000C0395-0000-0000-C000-000000000046")]
	[ComImport]
	public partial interface IRibbonControl
	{
		[DispId(1)]
		string Id { [DispId(1)][return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)] get; }
	}
}
