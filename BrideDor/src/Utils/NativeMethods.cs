/*
 * COM declarations for hosting the IE WebBrowser control: the MSHTML host UI handler interface and
 * the document interface that installs it, with the structures and flags they use.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Interop;

namespace BrideDor.Utils
{
    /// <summary>
    /// MSHTML calls back into a host object that implements IDocHostUIHandler. The host installs
    /// that object by casting the browser's document to ICustomDoc and calling SetUIHandler.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// The enum is based on uint so that E_NOTIMPL (0x80004001) fits without an unchecked cast.
        /// The PreserveSig methods below return these values directly to MSHTML.
        /// </summary>
        public enum HRESULT : uint
        {
            S_OK = 0,
            S_FALSE = 1,
            E_NOTIMPL = 0x80004001
        }

        /// <summary>
        /// Members are single bits that are combined with bitwise OR. They are stored in
        /// DOCHOSTUIINFO.dwFlags, which is an int, so a cast is needed.
        /// </summary>
        [Flags]
        public enum DOCHOSTUIFLAG
        {
            DIALOG = 0x00000001,
            DISABLE_HELP_MENU = 0x00000002,
            NO3DBORDER = 0x00000004,
            SCROLL_NO = 0x00000008,
            DISABLE_SCRIPT_INACTIVE = 0x00000010,
            OPENNEWWIN = 0x00000020,
            DISABLE_OFFSCREEN = 0x00000040,
            FLAT_SCROLLBAR = 0x00000080,
            DIV_BLOCKDEFAULT = 0x00000100,
            ACTIVATE_CLIENTHIT_ONLY = 0x00000200,
            OVERRIDEBEHAVIORFACTORY = 0x00000400,
            CODEPAGELINKEDFONTS = 0x00000800,
            URL_ENCODING_DISABLE_UTF8 = 0x00001000,
            URL_ENCODING_ENABLE_UTF8 = 0x00002000,
            ENABLE_FORMS_AUTOCOMPLETE = 0x00004000,
            ENABLE_INPLACE_NAVIGATION = 0x00010000,
            IME_ENABLE_RECONVERSION = 0x00020000,
            THEME = 0x00040000,
            NOTHEME = 0x00080000,
            NOPICS = 0x00100000,
            NO3DOUTERBORDER = 0x00200000,
            DISABLE_EDIT_NS_FIXUP = 0x00400000,
            LOCAL_MACHINE_ACCESS_CHECK = 0x00800000,
            DISABLE_UNTRUSTEDPROTOCOL = 0x01000000,
            HOST_NAVIGATES = 0x02000000,
            ENABLE_REDIRECT_NOTIFICATION = 0x04000000,
            USE_WINDOWLESS_SELECTCONTROL = 0x08000000,
            USE_WINDOWED_SELECTCONTROL = 0x10000000,
            ENABLE_ACTIVEX_INACTIVATE_MODE = 0x20000000,
            DPI_AWARE = 0x40000000
        }

        /// <summary>
        /// Sequential layout keeps the field order of the native structure, which GetHostInfo
        /// receives by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DOCHOSTUIINFO
        {
            /// <summary>
            /// Holds the byte size of the structure. The reserved IntPtr fields make that size
            /// differ between 32-bit and 64-bit processes.
            /// </summary>
            public int cbSize;
            public int dwFlags;
            public int dwDoubleClick;
            public IntPtr dwReserved1;
            public IntPtr dwReserved2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Declared as a class, so the marshaler passes ResizeBorder a pointer to the four ints
        /// instead of a copy by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class COMRECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Method order must match the native vtable order. InterfaceIsIUnknown means no IDispatch
        /// slots come before these methods.
        /// </summary>
        [ComImport, Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IDocHostUIHandler
        {
            /// <summary>
            /// PreserveSig hands the returned uint back to MSHTML as the HRESULT, so an
            /// implementation reports failure or "not handled" by value and throws no exception.
            /// </summary>
            [PreserveSig] uint ShowContextMenu(int dwID, POINT pt, [MarshalAs(UnmanagedType.Interface)] object pcmdtReserved, [MarshalAs(UnmanagedType.Interface)] object pdispReserved);
            [PreserveSig] uint GetHostInfo(ref DOCHOSTUIINFO info);
            [PreserveSig] uint ShowUI(int dwID, [MarshalAs(UnmanagedType.Interface)] object activeObject, [MarshalAs(UnmanagedType.Interface)] object commandTarget, [MarshalAs(UnmanagedType.Interface)] object frame, [MarshalAs(UnmanagedType.Interface)] object doc);
            [PreserveSig] uint HideUI();
            [PreserveSig] uint UpdateUI();
            [PreserveSig] uint EnableModeless(bool fEnable);
            [PreserveSig] uint OnDocWindowActivate(bool fActivate);
            [PreserveSig] uint OnFrameWindowActivate(bool fActivate);
            [PreserveSig] uint ResizeBorder(COMRECT rect, [MarshalAs(UnmanagedType.Interface)] object doc, bool fFrameWindow);
            /// <summary>
            /// MSG is the System.Windows.Interop structure, passed by reference together with the
            /// command group GUID.
            /// </summary>
            [PreserveSig] uint TranslateAccelerator(ref MSG msg, ref Guid group, int nCmdID);
            [PreserveSig] uint GetOptionKeyPath([Out, MarshalAs(UnmanagedType.LPArray)] string[] pbstrKey, int dw);
            [PreserveSig] uint GetDropTarget([MarshalAs(UnmanagedType.Interface)] object pDropTarget, [MarshalAs(UnmanagedType.Interface)] out object ppDropTarget);
            /// <summary>
            /// The object returned here is the one that page script sees as window.external.
            /// </summary>
            [PreserveSig] uint GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);
            [PreserveSig] uint TranslateUrl(int dwTranslate, [MarshalAs(UnmanagedType.LPWStr)] string strURLIn, [MarshalAs(UnmanagedType.LPWStr)] out string pstrURLOut);
            /// <summary>
            /// IDataObject here is the ComTypes interface, which comes from the using directive.
            /// </summary>
            [PreserveSig] uint FilterDataObject(IDataObject pDO, out IDataObject ppDORet);
        }

        /// <summary>
        /// Has no PreserveSig, so a failing HRESULT from SetUIHandler arrives as a .NET exception.
        /// </summary>
        [ComImport, Guid("3050F3F0-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface ICustomDoc
        {
            void SetUIHandler(IDocHostUIHandler pUIHandler);
        }
    }
}
