/*
 * Declares the delegate for a command bar button's click event, marshalling the button as a COM
 * interface and the cancel flag both ways.
 */
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Core
{
    public delegate void _CommandBarButtonEvents_ClickEventHandler([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] CommandBarButton Ctrl, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool CancelDefault);
}
