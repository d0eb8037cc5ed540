/*
 * Embedded browser control plus the hosting pieces around it. PwaWebView2 makes sure the WebView2
 * loader is set up before its first instance runs, and creates its browser environment once per
 * instance on demand. It also trims its native window to a rounded or empty region and can report
 * a fixed desired size. WebView2Helper runs the loader check once per process, copying native
 * runtime files next to the loaded WebView2 SDK when the Office host cannot load them.
 * WebView2Presenter wraps one PwaWebView2 as the hosted window of an HwndHostPresenter and
 * disposes it along with itself.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using HwndExtensions.Host;
using log4net;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using PRITENOOfficeMonitor;
using MelmeFen;
using MelmeFen.Utils;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;

namespace BrideDor.Views.Controls
{
    public class PwaWebView2 : WebView2
    {
        /// <summary>
        /// Size.Empty by default, which leaves measuring to WebView2. Any other value is returned
        /// from MeasureOverride as is, ignoring the constraint.
        /// </summary>
        public static readonly DependencyProperty ContentDesiredSizeProperty = DependencyProperty.Register(
            nameof(ContentDesiredSize), typeof(Size), typeof(PwaWebView2),
            new FrameworkPropertyMetadata(Size.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            nameof(CornerRadius), typeof(double), typeof(PwaWebView2), new PropertyMetadata(OnCornerRadiusChanged));

        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(
            nameof(IsHidden), typeof(bool), typeof(PwaWebView2), new PropertyMetadata(OnIsHiddenChanged));

        /// <summary>
        /// Set by InitializeEnvironmentAsync and left null if creation fails. _envInitialization
        /// caches that task, so the environment is created at most once per instance.
        /// </summary>
        private CoreWebView2Environment _env;
        private Task _envInitialization;

        public PwaWebView2()
        {
            // Runs before the instance touches the WebView2 loader; calls after the first
            // successful one return at once.
            WebView2Helper.EnsureLoader();

            CoreWebView2InitializationCompleted += OnCoreWebView2InitializationCompleted;
        }

        public Size ContentDesiredSize
        {
            get => (Size)GetValue(ContentDesiredSizeProperty);
            set => SetValue(ContentDesiredSizeProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PwaWebView2)d).OnCornerRadiusChanged();
        }

        private void OnCornerRadiusChanged()
        {
            UpdateWindowRegion();
        }

        public bool IsHidden
        {
            get => (bool)GetValue(IsHiddenProperty);
            set => SetValue(IsHiddenProperty, value);
        }

        private static void OnIsHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PwaWebView2)d).OnIsHiddenChanged();
        }

        private void OnIsHiddenChanged()
        {
            UpdateWindowRegion();
        }

        public async Task EnsureInitializedAsync()
        {
            // Every caller awaits the same cached task. Environment failures are logged inside it
            // and not rethrown, so the task still completes, _env stays null and the failed
            // creation is never retried.
            await SynchronizationContextHelper.WithUIContext(_envInitialization ?? (_envInitialization = InitializeEnvironmentAsync()));

            try
            {
                await SynchronizationContextHelper.WithUIContext(EnsureCoreWebView2Async(_env));
            }
            catch (Exception e)
            {
                // Unlike environment errors, core initialization errors are rethrown to the caller
                // after logging.
                GlobalExceptionHandler.LogFatalError(e);
                throw;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var contentDesiredSize = ContentDesiredSize;

            // A non-empty ContentDesiredSize of 400×300 is reported as 400×300 even when only
            // 200×100 is available.
            if (!contentDesiredSize.IsEmpty) return contentDesiredSize;

            return base.MeasureOverride(constraint);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Region sizes are in device pixels, so size changes and DPI changes both rebuild the
            // region.
            UpdateWindowRegion();
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            UpdateWindowRegion();
        }

        private void OnCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // WebView2 will listen for modifier key, including CTRL, ALT, and SHIFT, and
            // some of the key combinations will be delivered to browser process instead of
            // triggering normal keyboard events. This will cause some WPF keyboard shortcuts
            // to malfunction. For example: Word Review suggestion in Dialog is mostly
            // unclickable because of Ctrl+Tab for next tab shortcut. Disable accelerator keys
            // to work around this.
            if (e.IsSuccess)
            {
                // Only reached after a successful initialization, when CoreWebView2 is available.
                // Password autosave is the one setting turned on rather than off.
                var settings = CoreWebView2.Settings;

                settings.AreBrowserAcceleratorKeysEnabled = false;
                settings.AreDefaultContextMenusEnabled = false;
                settings.AreDevToolsEnabled = false;
                settings.IsStatusBarEnabled = false;
                settings.IsSwipeNavigationEnabled = false;
                settings.IsPasswordAutosaveEnabled = true;
            }
            else if (e.InitializationException != null)
            {
                GlobalExceptionHandler.LogFatalError(e.InitializationException);
            }
        }

        private async Task InitializeEnvironmentAsync()
        {
            try
            {
                // The autoplay argument lets media play without a user gesture, and the
                // environment may sign in with the Windows primary account. User data lives in
                // PwaConfig.WebView2UserDataFolder.
                var options = new CoreWebView2EnvironmentOptions(null,
                                                                 null,
                                                                 null)
                              {
                                  AdditionalBrowserArguments = "--autoplay-policy=no-user-gesture-required",
                                  AllowSingleSignOnUsingOSPrimaryAccount = true
                              };

                _env = await CoreWebView2Environment.CreateAsync(null, PwaConfig.WebView2UserDataFolder, options);
            }
            catch (Exception e)
            {
                GlobalExceptionHandler.LogFatalError(e);
            }
        }

        private void UpdateWindowRegion()
        {
            // With no native window yet, nothing is applied. A later size or DPI change, or a
            // change of CornerRadius or IsHidden, applies the region.
            if (Handle == IntPtr.Zero)
                return;

            var region = CalculateWindowRegion();
            // The region handle goes to SetWindowRgn with redraw on and is not deleted here; the
            // result is discarded.
            _ = PInvoke.SetWindowRgn((HWND)Handle, region, new BOOL(true));
        }

        private HRGN CalculateWindowRegion()
        {
            // An empty 0×0 region hides the browser window's contents while the control keeps its
            // layout size.
            if (IsHidden)
                return PInvoke.CreateRectRgn(0, 0, 0, 0);

            if (CornerRadius > 0)
            {
                var dpi = VisualTreeHelper.GetDpi(this);
                var radius = CornerRadius;
                // At 150% scaling, a 200×100 control with CornerRadius 8 becomes a 300×150 region
                // with 12 passed as both corner sizes; fractions are truncated.
                var width = (int)(ActualWidth * dpi.DpiScaleX);
                var height = (int)(ActualHeight * dpi.DpiScaleY);
                var dpiRadiusX = (int)(radius * dpi.DpiScaleX);
                var dpiRadiusY = (int)(radius * dpi.DpiScaleY);

                return PInvoke.CreateRoundRectRgn(0, 0, width, height, dpiRadiusX, dpiRadiusY);
            }

            // Null clears any region, so the whole window shows again.
            return HRGN.Null;
        }
    }

    internal static class WebView2Helper
    {
        private static readonly ILog _Log = LogManager.GetLogger("WebView2Helper");
        /// <summary>
        /// Set only at the end of a call that did not throw, so a failed call is retried by the
        /// next PwaWebView2 constructor.
        /// </summary>
        private static bool _LoaderEnsured;

        public static void EnsureLoader()
        {
            if (_LoaderEnsured)
            {
                return;
            }

            // Only the Office host attempts the copy, and only after a first probe has failed.
            if (PwaConfig.IsOffice && !CanLoadWebView2())
            {
                try
                {
                    CopyLoaderDllToShadowCopyFolder();
                }
                catch (Exception e)
                {
                    GlobalExceptionHandler.LogFatalError(e);

                    // Error in using WebView2, crash
                    if (!CanLoadWebView2())
                    {
                        // The copy error is swallowed when a second probe succeeds anyway.
                        throw;
                    }
                }
            }

            try
            {
                // A missing runtime is only logged here, never thrown.
                _Log.Info($"WebView2 Runtime Version = {CoreWebView2Environment.GetAvailableBrowserVersionString()}");
            }
            catch
            {
                _Log.Fatal("WebView2 Runtime not available");
            }

            _LoaderEnsured = true;
        }

        private static bool CanLoadWebView2()
        {
            try
            {
                _ = CoreWebView2Environment.GetAvailableBrowserVersionString();

                return true;
            }
            catch (Exception e)
            {
                _Log.Warn(e);

                // Each failed probe resets the non-public static flag webView2LoaderLoaded on
                // CoreWebView2Environment to false, before the copy and before any retry probe.
                GetWebView2LoaderLoadedField().SetValue(null, false);

                return false;
            }
        }

        private static void CopyLoaderDllToShadowCopyFolder()
        {
            // The source is the folder of the executing assembly's CodeBase, and the destination
            // is the folder of the loaded WebView2 Core assembly. Both use a runtimes subfolder,
            // and existing files are overwritten.
            var runtimesSourceDir =
                Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath),
                             "runtimes");

            var runtimesDestDir =
                Path.Combine(Path.GetDirectoryName(typeof(CoreWebView2Environment).Assembly.Location),
                             "runtimes");

            // WebView2 Loader requires unmanaged native DLLs to be in a subfolder. When
            // ShadowCopy is used, native DLLs might not be correctly exposed to the
            // application, even if they are present under the original folder. So copy the
            // native DLLs from the original assembly folder to the runtimes folder beside
            // the loaded managed WebView2 SDK DLL.
            FileSystem.CopyDirectory(runtimesSourceDir, runtimesDestDir, true);
        }

        private static FieldInfo GetWebView2LoaderLoadedField()
        {
            // Looked up by name through reflection on each call.
            return typeof(CoreWebView2Environment).GetField("webView2LoaderLoaded", BindingFlags.Static | BindingFlags.NonPublic);
        }
    }

    public class WebView2Presenter : HwndHostPresenter
    {
        private readonly PwaWebView2 _webView;

        public WebView2Presenter(PwaWebView2 webView2 = null)
        {
            // A passed-in browser is owned from here on: it becomes the hosted window and is
            // disposed with the presenter.
            _webView = webView2 ?? new PwaWebView2();
            HwndHost = _webView;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes only on an explicit Dispose, not from a finalizer.
                HwndHost?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
