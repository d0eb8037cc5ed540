/*
 * Attaches a custom document-host handler to a WPF WebBrowser, so the hosted MSHTML document takes
 * its display flags and its window.external object from this class. The constructor needs a
 * browser with no Source yet. It hooks the navigation events before it sets Source and attaches
 * the handler, so no load is missed. Every navigation makes a new document, so OnNavigated
 * attaches the handler again. Initialization completes at the first LoadCompleted. Most interface
 * members return E_NOTIMPL or S_FALSE, which by the COM convention leaves MSHTML to use its
 * default behaviour.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace BrideDor.Utils
{
    public class WebBrowserHostUIHandler : NativeMethods.IDocHostUIHandler
    {
        /// <summary>
        /// Completed by the first LoadCompleted and exposed as Initialization; later loads call
        /// TrySetResult again, which has no effect.
        /// </summary>
        private readonly TaskCompletionSource<object> _initTcs = new TaskCompletionSource<object>();

        public WebBrowserHostUIHandler(WebBrowser browser)
        {
            Browser = browser ?? throw new ArgumentNullException(nameof(browser));
            // Requiring a null Source means no document has been requested yet, so the handlers
            // hooked below see the first navigation.
            if (Browser.Source != null)
            {
                throw new InvalidOperationException($"{nameof(Browser.Source)} must be null");
            }

            // Hooked before Source is assigned, so events raised by that assignment are not
            // missed.
            Browser.Navigated += OnNavigated;
            Browser.LoadCompleted += OnLoadCompleted;

            Browser.Source = null;
            // Covers a document that already exists; if none exists yet, nothing is attached here
            // and OnNavigated does it later.
            SetUIHandler();
        }

        public WebBrowser Browser { get; }
        public Task Initialization => _initTcs.Task;

        private void SetUIHandler()
        {
            // Document can be null or can lack ICustomDoc before a page loads; the pattern match
            // skips both cases.
            if (Browser.Document is NativeMethods.ICustomDoc doc)
            {
                doc.SetUIHandler(this);
            }
        }

        /// <summary>
        /// Each navigation replaces the document, and the new one has no handler until this runs
        /// again.
        /// </summary>
        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            SetUIHandler();
        }

        private void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            _initTcs.TrySetResult(null);

            // A null Uri gives a null string, which fails the comparison. Only the blank page gets
            // its body overflow hidden, which removes its scrollbars.
            if (e.Uri?.ToString() == "about:blank" && Browser.Document is mshtml.IHTMLDocument2 doc)
            {
                doc.body.style.overflow = "hidden";
            }
        }

        #region Implementation of IDocHostUIHandler

        /// <summary>
        /// S_FALSE tells MSHTML that the host showed no menu of its own, so MSHTML shows its
        /// default context menu.
        /// </summary>
        uint NativeMethods.IDocHostUIHandler.ShowContextMenu(int dwID, NativeMethods.POINT pt, object pcmdtReserved, object pdispReserved)
        {
            return (uint)NativeMethods.HRESULT.S_FALSE;
        }

        /// <summary>
        /// MSHTML calls this to learn how to present the page. The flag set turns off the help menu
        /// and the 3D outer border, turns on themed controls and redirect notification, and marks
        /// the page DPI aware.
        /// </summary>
        uint NativeMethods.IDocHostUIHandler.GetHostInfo(ref NativeMethods.DOCHOSTUIINFO info)
        {
            info.dwDoubleClick = 0;
            var flags =
                NativeMethods.DOCHOSTUIFLAG.DISABLE_HELP_MENU |
                NativeMethods.DOCHOSTUIFLAG.DISABLE_SCRIPT_INACTIVE |
                NativeMethods.DOCHOSTUIFLAG.ENABLE_FORMS_AUTOCOMPLETE |
                NativeMethods.DOCHOSTUIFLAG.ENABLE_INPLACE_NAVIGATION |
                NativeMethods.DOCHOSTUIFLAG.IME_ENABLE_RECONVERSION |
                NativeMethods.DOCHOSTUIFLAG.THEME |
                NativeMethods.DOCHOSTUIFLAG.NO3DOUTERBORDER |
                NativeMethods.DOCHOSTUIFLAG.LOCAL_MACHINE_ACCESS_CHECK |
                NativeMethods.DOCHOSTUIFLAG.DISABLE_UNTRUSTEDPROTOCOL |
                NativeMethods.DOCHOSTUIFLAG.ENABLE_REDIRECT_NOTIFICATION;
            flags |= NativeMethods.DOCHOSTUIFLAG.DPI_AWARE;
            info.dwFlags = (int)flags;
            return (uint)NativeMethods.HRESULT.S_OK;
        }

        /// <summary>
        /// E_NOTIMPL here and in the members below means the host does not override the call, so
        /// MSHTML keeps its default behaviour.
        /// </summary>
        uint NativeMethods.IDocHostUIHandler.ShowUI(int dwID, object activeObject, object commandTarget, object frame, object doc)
        {
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        uint NativeMethods.IDocHostUIHandler.HideUI()
        {
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        uint NativeMethods.IDocHostUIHandler.UpdateUI()
        {
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        uint NativeMethods.IDocHostUIHandler.EnableModeless(bool fEnable)
        {
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        uint NativeMethods.IDocHostUIHandler.OnDocWindowActivate(bool fActivate)
        {
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        uint NativeMethods.IDocHostUIHandler.OnFrameWindowActivate(bool fActivate)
        {
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        uint NativeMethods.IDocHostUIHandler.ResizeBorder(NativeMethods.COMRECT rect, object doc, bool fFrameWindow)
        {
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// S_FALSE reports the key as not handled, so MSHTML processes it normally.
        /// </summary>
        uint NativeMethods.IDocHostUIHandler.TranslateAccelerator(ref MSG msg, ref Guid group, int nCmdID)
        {
            return (uint)NativeMethods.HRESULT.S_FALSE;
        }

        uint NativeMethods.IDocHostUIHandler.GetOptionKeyPath(string[] pbstrKey, int dw)
        {
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// C# requires out parameters to be assigned before any return, even when the call reports
        /// E_NOTIMPL.
        /// </summary>
        uint NativeMethods.IDocHostUIHandler.GetDropTarget(object pDropTarget, out object ppDropTarget)
        {
            ppDropTarget = null;
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Page script reaching window.external gets the browser's ObjectForScripting. This returns
        /// S_OK even when that object is null.
        /// </summary>
        uint NativeMethods.IDocHostUIHandler.GetExternal(out object ppDispatch)
        {
            ppDispatch = Browser.ObjectForScripting;
            return (uint)NativeMethods.HRESULT.S_OK;
        }

        uint NativeMethods.IDocHostUIHandler.TranslateUrl(int dwTranslate, string strURLIn, out string pstrURLOut)
        {
            // With E_NOTIMPL the URL is used unchanged, and the null output is ignored.
            pstrURLOut = null;
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        uint NativeMethods.IDocHostUIHandler.FilterDataObject(IDataObject pDO, out IDataObject ppDORet)
        {
            ppDORet = null;
            return (uint)NativeMethods.HRESULT.E_NOTIMPL;
        }

        #endregion
    }
}
