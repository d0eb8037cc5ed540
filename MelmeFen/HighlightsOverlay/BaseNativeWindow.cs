/*
 * Built from a ManagedWindow, it takes over that window's handle at once, so WndProc sees its
 * messages until Dispose. WatchTextEditor adds a second subclass on the "_WwG" child found by
 * class name. That subclass raises this class's mouse and typing events and calls
 * HidePopupsOnScroll. Dispose runs once, from WM_DESTROY or a direct call. It releases both
 * handles before raising Disposed.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ManagedOffice;
using MelmeFen.TexteditorInterfaces;
using Microsoft.Office.Interop.Word;
using PRITENOTextObjectModel;

namespace MelmeFen.HighlightsOverlay
{
    /// <summary>
    /// A document window of the editor, subclassed (WinForms NativeWindow) to follow its messages: scrolling hides
    /// the popups, deactivation and destruction are passed on as events. Its text area can be subclassed too, for
    /// the clicks, typing and scrolling that the text gets.
    /// </summary>
    public class BaseNativeWindow : NativeWindow, IOverlaidWindow, ITextEditor
    {
        /// <summary>
        /// Win32 message numbers handled here and in the text-area subclass.
        /// </summary>
        private const int WM_ACTIVATE = 0x0006;
        private const int WM_DESTROY = 0x0002;
        private const int WM_VSCROLL = 0x0115;
        private const int WM_HSCROLL = 0x0114;
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int WM_CHAR = 0x0102;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;

        private readonly ManagedWindow _window;
        private EditorWindow _editor;

        public BaseNativeWindow(ManagedWindow window)
        {
            _window = window;
            TextTaskRunner = DispatcherTaskRunner.ForCurrentThread;
            // From here on, messages to the document window pass through WndProc until
            // ReleaseHandle in Dispose.
            AssignHandle(new IntPtr(window.ManagedObject.Hwnd));
        }

        public event EventHandler Deactivated;

        public event EventHandler Disposed;

        /// <summary>The document was scrolled: popups placed over the text are now out of place.</summary>
        public event EventHandler RequestHidePopupsOnScroll;

        public event EventHandler TextTyped;

        /// <summary>The left button went down in the text area, at a point of its client area (pixels).</summary>
        public event EventHandler<Point> EditorMouseDown;

        public event EventHandler<Point> EditorMouseUp;

        public ManagedWindow Window => _window;

        public ITextEditor TextEditor => this;

        public ITaskRunner TextTaskRunner { get; }

        public virtual bool SupportsHighlights => true;

        public bool CanGetRangeEndpoints => true;

        public bool IsDisposed { get; private set; }

        public bool IsFocused
        {
            get
            {
                var focus = GetFocus();
                // True when keyboard focus is on the text area or on this window itself. GetFocus
                // reports zero when the calling thread's queue has no focus window, and that
                // counts as unfocused.
                return focus != IntPtr.Zero && (focus == GetTextEditorHwnd() || focus == Handle);
            }
        }

        public IntPtr GetHwnd() => Handle;

        /// <summary>
        /// The text area is matched by its window class name, giving zero when none exists.
        /// </summary>
        public virtual IntPtr GetTextEditorHwnd() => FindChild(Handle, "_WwG");

        public virtual IntPtr GetFullPageHwnd() => FindChild(Handle, "FullpageUIHost");

        /// <summary>
        /// Each call wraps the editor's document in a new object.
        /// </summary>
        public IDocument GetDocument() => new ManagedDocument(_window.ManagedObject.Document, true);

        public Rectangle GetCaretPosition()
        {
            GetCaretPos(out var point);
            // GetCaretPos gives client coordinates, which are made screen coordinates against the
            // focused window. The height comes from the menu font, not from the caret.
            ClientToScreen(GetFocus(), ref point);
            return new Rectangle(point, new Size(SystemInformation.CaretWidth, SystemInformation.MenuFont.Height));
        }

        public System.Windows.Vector GetScale()
        {
            // Both axes get the same factor, e.g. 120 DPI gives 1.25.
            var dpi = GetDpiForWindow(Handle);
            return new System.Windows.Vector(dpi / 96.0, dpi / 96.0);
        }

        public IntPtr GetDpiAwarenessContext() => GetWindowDpiAwarenessContext(Handle);

        /// <summary>Subclasses the text area (once) to pass on its clicks, typing and scrolling.</summary>
        public void WatchTextEditor()
        {
            // Only the first call that finds a text area subclasses it. Later calls, or a call
            // with no text area found, change nothing.
            var editor = _editor == null ? GetTextEditorHwnd() : IntPtr.Zero;
            if (editor != IntPtr.Zero)
            {
                _editor = new EditorWindow(this, editor);
            }
        }

        public void HidePopupsOnScroll()
        {
            RequestHidePopupsOnScroll?.Invoke(this, EventArgs.Empty);
        }

        public void TypeText(string text, bool selectText, bool replaceSelection)
        {
            using (var selection = _window.Selection)
            {
                // Without replacing, the selection collapses to its end, so typing inserts after
                // it rather than over it.
                if (!replaceSelection)
                {
                    selection.Collapse(WdCollapseDirection.wdCollapseEnd);
                }
                var start = selection.Start;
                selection.TypeText(text);
                if (selectText)
                {
                    // Selects exactly the typed text, from the saved start to where typing left
                    // the selection.
                    selection.ManagedObject.SetRange(start, selection.End);
                }
            }
        }

        /// <summary>The first window of the class below parent (depth first), or zero.</summary>
        protected static IntPtr FindChild(IntPtr parent, string className)
        {
            // Stays zero if no descendant has the class name.
            var found = IntPtr.Zero;
            EnumChildWindows(parent, (hwnd, _) =>
            {
                var name = new StringBuilder(256);
                GetClassName(hwnd, name, name.Capacity);
                if (name.ToString() != className)
                {
                    // Returning true lets EnumChildWindows go on to the next descendant.
                    return true;
                }
                found = hwnd;
                // Returning false stops the enumeration at the first match.
                return false;
            }, IntPtr.Zero);
            return found;
        }

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hwnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr GetFocus();

        [DllImport("user32.dll")]
        private static extern bool GetCaretPos(out Point point);

        [DllImport("user32.dll")]
        private static extern bool ClientToScreen(IntPtr hwnd, ref Point point);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowDpiAwarenessContext(IntPtr hwnd);

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_VSCROLL:
                case WM_HSCROLL:
                case WM_MOUSEWHEEL:
                    // Scroll messages still reach the editor through the base call after the
                    // switch.
                    HidePopupsOnScroll();
                    break;
                case WM_ACTIVATE:
                    // The low word of wParam is 0 (WA_INACTIVE) when the window loses activation.
                    // Activation itself raises nothing.
                    if (((long)m.WParam & 0xFFFF) == 0)
                    {
                        Deactivated?.Invoke(this, EventArgs.Empty);
                    }
                    break;
                case WM_CHAR:
                    // The editor handles the character first, so TextTyped listeners see text that
                    // already includes it.
                    base.WndProc(ref m);
                    TextTyped?.Invoke(this, EventArgs.Empty);
                    return;
                case WM_DESTROY:
                    // Base handling runs while the handle is still assigned; Dispose then releases
                    // it.
                    base.WndProc(ref m);
                    Dispose();
                    return;
            }
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            // A second call, e.g. a direct Dispose after WM_DESTROY, does nothing.
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            // The text-area subclass is released first, then this window's, and only then are
            // listeners told.
            _editor?.ReleaseHandle();
            ReleaseHandle();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        private sealed class EditorWindow : NativeWindow
        {
            private readonly BaseNativeWindow _owner;

            public EditorWindow(BaseNativeWindow owner, IntPtr hwnd)
            {
                _owner = owner;
                AssignHandle(hwnd);
            }

            protected override void WndProc(ref Message m)
            {
                // Mouse messages pack x and y into lParam as signed 16-bit client coordinates. The
                // point is decoded for every message but used only for button messages.
                var point = new Point((short)((long)m.LParam & 0xFFFF), (short)(((long)m.LParam >> 16) & 0xFFFF));
                if (m.Msg == WM_LBUTTONDOWN)
                {
                    // Mouse-down is reported before the editor handles the click, mouse-up after.
                    _owner.EditorMouseDown?.Invoke(_owner, point);
                }
                base.WndProc(ref m);
                switch (m.Msg)
                {
                    case WM_LBUTTONUP:
                        _owner.EditorMouseUp?.Invoke(_owner, point);
                        break;
                    case WM_CHAR:
                        // Typing in the text area is reported after the editor has processed the
                        // character.
                        _owner.TextTyped?.Invoke(_owner, EventArgs.Empty);
                        break;
                    case WM_VSCROLL:
                    case WM_HSCROLL:
                    case WM_MOUSEWHEEL:
                        _owner.HidePopupsOnScroll();
                        break;
                }
            }
        }
    }
}
