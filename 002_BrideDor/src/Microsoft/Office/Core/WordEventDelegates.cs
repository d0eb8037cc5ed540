using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Core
{
    [System.Runtime.InteropServices.TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler")]
    public delegate void _CommandBarButtonEvents_ClickEventHandler([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] CommandBarButton Ctrl, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool CancelDefault);
}
