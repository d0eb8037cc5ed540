// Stand-in for the host: the few interfaces of Internet Explorer's document model (mshtml) and browser control
// (SHDocVw) that the sign-in dialogs and the browser helpers call. Declarations only: the browser is a Windows host.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("E6F7A8B9-C0D1-42E3-94F5-A6B7C8D9E0F1"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
        string cookie { get; set; }
    }

    [ComImport, Guid("F7A8B9C0-D1E2-43F4-A506-B7C8D9E0F1A2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        IHTMLStyle style { get; }
    }

    [ComImport, Guid("A8B9C0D1-E2F3-4405-B617-C8D9E0F1A2B3"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLStyle
    {
        string overflow { get; set; }
    }
}

namespace SHDocVw
{
    [ComImport, Guid("B9C0D1E2-F3A4-4516-A728-D9E0F1A2B3C4"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface WebBrowser
    {
        bool Silent { get; set; }
    }
}
