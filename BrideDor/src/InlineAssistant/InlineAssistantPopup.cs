using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using Windows.Win32;
using Windows.Win32.UI.WindowsAndMessaging;
using PRITENO.UI;
using PRITENO.UI.Automation;
using MelmeFen;
using MelmeFen.Dpi;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Utils;
using Keys = System.Windows.Forms.Keys;

namespace BrideDor.InlineAssistant
{
    /// <summary>
    /// Represents a popup that helps users quickly input a set of preselected words or sentences while they types.
    /// </summary>
    /// <typeparam name="TItem">The model type that represents the item this popup shows.</typeparam>
    public abstract class InlineAssistantPopup<TItem> : Popup, IKeyboardShortcutHandler, IDisposable where TItem : class
    {
        public event EventHandler OnEnd;

        static InlineAssistantPopup()
        {
            IsOpenProperty.OverrideMetadata(typeof(InlineAssistantPopup<TItem>), new FrameworkPropertyMetadata(OnIsOpenChanged));
        }

        protected char _shortcutKey;
        private readonly PopupState _state;
        private PlacementTargetWindow _placementTarget;
        private IOverlaidWindow _docWindow;
        private CancellationTokenSource _showCts;

        public InlineAssistantPopup()
        {
            AllowsTransparency = true;
            Placement = PlacementMode.Absolute;
            StaysOpen = false;

            _state = new PopupState();
        }

        /// <summary>
        /// Gets the view model that holds the presentation logic of this popup.
        /// </summary>
        public abstract InlineAssistantPopupViewModel<TItem> ViewModel { get; }

        /// <summary>
        /// Gets whether the space key is allowed while the popup is open.
        /// </summary>
        public abstract bool AllowSpace { get; }

        /// <summary>
        /// Gets the name of the feature this popup represents.
        /// </summary>
        public abstract string FeatureName { get; }

        /// <summary>
        /// Gets or sets the callback to call when an item is selected.
        /// </summary>
        /// <value>
        /// The callback to call when an item is selected.
        /// </value>
        public Action<string, string> Callback { get; set; }

        /// <summary>
        /// Gets or sets the function to get active window.
        /// </summary>
        /// <value>
        /// The function to get active window.
        /// </value>
        public Func<IOverlaidWindow> GetActiveWindowFunc { get; set; }

        /// <summary>
        /// Gets or sets the shortcut key which triggers this inline assistant.
        /// </summary>
        /// <value>
        /// The shortcut key which triggers this inline assistant.
        /// </value>
        public String ShortcutKey { get; set; }

        /// <summary>
        /// Gets the offset that this popup will be shows from the left of the caret.
        /// </summary>
        /// <value>
        /// The offset from left the popup will be shows from the left of the caret.
        /// </value>
        public virtual int LeftOffset => 20;

        /// <summary>
        /// Gets the offset that this popup will be shows from the top of the caret.
        /// </summary>
        /// <value>
        /// The offset from top the popup will be shows from the right of the caret.
        /// </value>
        public virtual int TopOffset => 16;
        private IOverlaidWindow DocWindow
        {
            get { return _docWindow; }
            set
            {
                if (_docWindow == value)
                {
                    return;
                }

                if (_docWindow != null)
                {
                    _docWindow.Deactivated -= OnDocWindowDeactivatedOrDisposed;
                    _docWindow.Disposed -= OnDocWindowDeactivatedOrDisposed;
                }

                _docWindow = value;

                if (_docWindow != null)
                {
                    _docWindow.Deactivated += OnDocWindowDeactivatedOrDisposed;
                    _docWindow.Disposed += OnDocWindowDeactivatedOrDisposed;
                }
            }
        }

        /// <summary>
        /// Returns whether the selected item could be inserted when the user presses the space key.
        /// 
        /// Sub classes should override this method if neeeded.
        /// </summary>
        public virtual bool CanInsertWithSpacebar()
        {
            VerifyAccess();
            return false;
        }

        /// <summary>
        /// Shows the popup so that users could beghin using it.
        /// </summary>
        public async void Begin(char key)
        {
            VerifyAccess();

            _shortcutKey = key;
            _showCts?.Cancel();

            var cts = new CancellationTokenSource();
            _showCts = cts;

            try
            {
                await SynchronizationContextHelper.WithUIContext(ShowPopup(cts.Token));
            }
            finally
            {
                if (_showCts == cts)
                {
                    _showCts = null;
                }
            }
        }

        /// <summary>
        /// Closes the popup and resets all state data.
        /// </summary>
        public void End()
        {
            VerifyAccess();

            try
            {
                // closes the popup
                if (IsOpen)
                {
                    IsOpen = false;
                }
            }
            finally
            {
                // raise the end event so that the keyboard hook could stop handling key stroke.
                OnEnd?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles a key stroke.
        /// </summary>
        /// <param name="key">Keystroke code.</param>
        /// <returns><c>true</c> if this popup handles the key stroke; otherwise <c>false</c>.</returns>
        public virtual bool HandleKey(int key)
        {
            Keys keyData = (Keys)key;

            // if this popup is busy with loading data, swallow all keys so that
            // the document will not get the odd chars.
            if (ViewModel.IsBusy)
            {
                return true;
            }

            Action action = null;
            bool result = false;

            if (keyData == Keys.Down)
            {
                action = SelectNextItem;
                result = true;
            }
            else if (keyData == Keys.Up)
            {
                action = SelectePreviousItem;
                result = true;
            }
            else if (keyData == Keys.Tab || keyData == Keys.Return || (keyData == Keys.Space && CanInsertWithSpacebar()))
            {
                action = () =>
                {
                    var searchString = GetSearchString();
                    var selectedSnippet = GetSelectedContent();
                    if (!string.IsNullOrEmpty(selectedSnippet) && Callback != null)
                    {
                        Callback(searchString, selectedSnippet);
                    }

                    End();
                };

                result = true;
            }
            else if (keyData == Keys.Home)
            {
                action = SelectFirstItem;
                result = true;
            }
            else if (keyData == Keys.End)
            {
                action = SelectLastItem;
                result = true;
            }
            else if (keyData == Keys.Back)
            {
                action = DeleteCharAtEnd;
            }

            if (action != null)
            {
                Dispatcher.BeginInvokeIfRequired(action, DispatcherPriority.Send);
            }

            return result;
        }

        /// <summary>
        /// Handles a character.
        /// </summary>
        /// <param name="character">The character typed by users.</param>
        public virtual void HandleCharacter(char character)
        {
            VerifyAccess();

            // if this popup is busy with loading data, swallow all keys so that
            // the document will not get the odd chars.
            if (ViewModel.IsBusy)
            {
                return;
            }

            switch (character)
            {
                case '\b': case '\t': case '\n': case '\r': case '\x1b':
                    return;
            }

            var @char = character.ToString();
            if (IsMyShortcut(@char))
            {
                if (string.IsNullOrEmpty(ViewModel.SearchString))
                {
                    return;
                }
            }

            AppendSearchString(@char);
        }

        public virtual bool IsKeyAllowedWhenPopupOpen(int key)
        {
            if (key >= 'a' && key <= 'z' ||
                key >= 'A' && key <= 'Z' ||
                key >= '0' && key <= '9' ||
                key == (int)Keys.ShiftKey ||
                key == (int)Keys.Space && AllowSpace ||
                key == (int)Keys.Down ||
                key == (int)Keys.Up ||
                key == (int)Keys.Home ||
                key == (int)Keys.End ||
                key == (int)Keys.Tab ||
                key == (int)Keys.Enter ||
                key == (int)Keys.Back ||
                key == (int)Keys.OemMinus)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns whether the current popup is for the given shortcut.
        /// </summary>
        /// <param name="char"></param>
        /// <returns>Returns true if popup is for the given shortcut; otherwise false.</returns>
        public virtual bool IsMyShortcut(string @char)
        {
            VerifyAccess();
            return @char == ShortcutKey;
        }

        public virtual void AppendSearchString(string searchString)
        {
            VerifyAccess();
            ViewModel.AppendSearchString(searchString);
        }

        public virtual void SelectNextItem()
        {
            VerifyAccess();
            ViewModel.SelectNextItem();
            ScrollIntoCurrentItem();
        }

        public virtual void SelectePreviousItem()
        {
            VerifyAccess();
            ViewModel.SelectPreviousItem();
            ScrollIntoCurrentItem();
        }

        public virtual void SelectFirstItem()
        {
            VerifyAccess();
            ViewModel.SelectFirstItem();
            ScrollIntoCurrentItem();
        }

        public virtual void SelectLastItem()
        {
            VerifyAccess();
            ViewModel.SelectLastItem();
            ScrollIntoCurrentItem();
        }

        public virtual void DeleteCharAtEnd()
        {
            VerifyAccess();

            if (string.IsNullOrEmpty(ViewModel.SearchString))
            {
                End();
            }

            ViewModel.DeleteLastChar();
        }

        public virtual string GetSearchString()
        {
            VerifyAccess();
            return ViewModel.SearchString;
        }

        public abstract string GetSelectedContent();

        public abstract void ScrollIntoCurrentItem();

        /// <summary>
        /// Asynchronously reloads all data of this popup.
        /// </summary>
        public virtual Task ReloadItems()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called before this popup is shown.
        /// </summary>
        public virtual void BeforeShow()
        {
        }

        /// <summary>
        /// Updates the size of the popup from its child element.
        /// </summary>
        public void UpdatePosition(double newHeight)
        {
            VerifyAccess();
            if (_state.Placement != PlacementMode.Bottom)
            {
                var window = GetActiveWindowFunc();
                if (window != null)
                {
                    // update size and position to stick with caret
                    var scale = window.GetScale().X;
                    newHeight *= scale;

                    if (PresentationSource.FromVisual(Child) is HwndSource hwnd)
                    {
                        using (new DpiContextBlock(window.GetDpiAwarenessContext()))
                        {
                            var top = _state.Bottom - newHeight;
                            PInvoke.SetWindowPos((Windows.Win32.Foundation.HWND)hwnd.Handle, Windows.Win32.Foundation.HWND.Null, (int)_state.Left, (int)top, 0, 0, 
                                SET_WINDOW_POS_FLAGS.SWP_NOACTIVATE | 
                                SET_WINDOW_POS_FLAGS.SWP_NOZORDER | 
                                SET_WINDOW_POS_FLAGS.SWP_NOSIZE
                            );
                        }
                    }
                }
            }
        }

        public virtual void Dispose()
        {
            End();
        }

        private async Task ShowPopup(CancellationToken cancellationToken)
        {
            ViewModel.Reset();

            var docWindow = GetActiveWindowFunc();
            if (docWindow == null)
            {
                End();
                return;
            }

            var caretRect = await docWindow.TextTaskRunner.InvokeAsync(docWindow.GetCaretPosition, cancellationToken);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var left = caretRect.Left - LeftOffset;
            var top = caretRect.Top - TopOffset + caretRect.Height;

            if (PritenoConfig.IsWindowsApp)
            {
                SetPlacementTarget(new PlacementTargetWindow(left, top));
            }

            // now we should show it as soon as possible to cover the window beneath
            IsOpen = true;
            DocWindow = docWindow;

            BeforeShow();

            // The popup's position has to be handled before the SizeChanged event
            // to determine the boundaries available to the child content
            SetPopupPosition(docWindow, left, top);

            ViewModel.IsBusy = true;
            try
            {
                await SynchronizationContextHelper.WithUIContext(ReloadItems());
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                SelectFirstItem();
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }

        private void SetPopupPosition(IOverlaidWindow docWindow, int left, int top)
        {
            // update size and position to stick with caret
            var screen = System.Windows.Forms.Screen.FromHandle(docWindow.GetHwnd());

            // the popup might be hidden (i.e. its size is (0, 0), so we'll use its child's size instead.
            var size = Child.DesiredSize;

            // make sure it doesn't fall outside of the screen
            var scale = docWindow.GetScale().X;
            const double Margin = 20;

            var scaledMargin = Margin * scale;
            size.Width *= scale;
            size.Height *= scale;

            var hwnd = (HwndSource)PresentationSource.FromVisual(Child);
            using (new DpiContextBlock(docWindow.GetDpiAwarenessContext()))
            {
                if (left + size.Width > screen.WorkingArea.Right)
                {
                    left = (int)(screen.WorkingArea.Right - size.Width);
                }

                if (top + size.Height > screen.WorkingArea.Bottom)
                {
                    top = top - (int)size.Height - (int)scaledMargin;
                    _state.Placement = PlacementMode.Top;
                    _state.Left = left;
                    _state.Bottom = top + size.Height;
                }
                else
                {
                    _state.Placement = PlacementMode.Bottom;
                }

                PInvoke.SetWindowPos((Windows.Win32.Foundation.HWND)hwnd.Handle, Windows.Win32.Foundation.HWND.Null, left, top, 0, 0,
                    SET_WINDOW_POS_FLAGS.SWP_NOACTIVATE | 
                    SET_WINDOW_POS_FLAGS.SWP_NOZORDER | 
                    SET_WINDOW_POS_FLAGS.SWP_NOSIZE
                );
            }
        }

        private void SetPlacementTarget(PlacementTargetWindow value)
        {
            if (_placementTarget == value)
            {
                return;
            }

            if (_placementTarget != null)
            {
                ClearValue(PlacementTargetProperty);
                _placementTarget.Close();
                _placementTarget = null;
            }

            _placementTarget = value;

            if (_placementTarget != null)
            {
                _placementTarget.Show();
                PlacementTarget = _placementTarget;
            }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InlineAssistantPopup<TItem>)d).OnIsOpenChanged(e);
        }

        private void OnIsOpenChanged(DependencyPropertyChangedEventArgs e)
        {
            var opened = (bool)e.NewValue;

            // when the popup closes, make sure we've cleared up all sutff and raise the OnEnd event
            if (!opened)
            {
                try
                {
                    DocWindow = null;
                    SetPlacementTarget(null);
                    ViewModel.Reset();
                }
                finally
                {
                    End();
                }
            }
        }

        // The popup might be closed (while being loaded as an example) when the users switch another window
        // such as the applicaiton got reloaded after the user click 'close without saving', and we need to
        // unhook the event until the popup is closed.
        private void OnDocWindowDeactivatedOrDisposed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvokeIfRequired(() =>
            {
                if (DocWindow == (IOverlaidWindow)sender)
                {
                    DocWindow = null;
                    End();
                }
            });
        }


        private class PlacementTargetWindow : Window
        {
            private readonly int _left;
            private readonly int _top;

            private IntPtr _handle;

            public PlacementTargetWindow(int left, int top)
            {
                _left = left;
                _top = top;

                AllowsTransparency = true;
                Background = System.Windows.Media.Brushes.Transparent;
                ResizeMode = ResizeMode.NoResize;
                ShowActivated = false;
                ShowInTaskbar = false;
                WindowStyle = WindowStyle.None;
                Width = 0;
                Height = 0;

                SharedHelpers.DisableActivationOnClick(this);

            }

            protected override void OnSourceInitialized(EventArgs e)
            {
                base.OnSourceInitialized(e);

                _handle = new WindowInteropHelper(this).Handle;
                WindowsApi.AddExtendedWindowStyle(_handle, WINDOW_EX_STYLE.WS_EX_TRANSPARENT);

                WindowsApi.MoveWindow(_handle, _left, _top);
            }

            protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer() =>
                new WindowAutomationPeerEx(this, "Popup Placement Target");
        }
    }
}
