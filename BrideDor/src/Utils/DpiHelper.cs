/*
 * Maps rectangles given in screen coordinates into the coordinate space of a WPF element. The
 * plain overloads convert both corners through PointFromScreen. RectFromScreenEx instead shows a
 * transparent, click-through, non-activating helper window placed on the rectangle under
 * per-monitor DPI awareness, reads its corners relative to the element and then closes it.
 * UsingSystemDpi reports whether a window's DPI equals the system DPI.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Interop;
using System.Windows.Media;
using Windows.Win32;
using Windows.Win32.UI.WindowsAndMessaging;
using MelmeFen.Dpi;
using MelmeFen.Utils;
using PRITENO.UI;
using PRITENO.UI.Automation;
using Windows.Win32.Foundation;
using DrawingRect = System.Drawing.Rectangle;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace BrideDor.Utils
{
	public static class DpiHelper
	{
		private class HelperWindow : Window
		{
			/// <summary>
			/// Requested bounds, applied in OnSourceInitialized once the native handle exists.
			/// </summary>
			private readonly Rect _bounds;
			public HelperWindow(Rect bounds)
			{
				AllowsTransparency = true;
				Background = Brushes.Transparent;
				ResizeMode = ResizeMode.NoResize;
				ShowActivated = false;
				ShowInTaskbar = false;
				WindowStyle = WindowStyle.None;
				Window window = this;
				SharedHelpers.DisableActivationOnClick(window);
				_bounds = bounds;
			}
			
			protected override void OnSourceInitialized(EventArgs e)
			{
				base.OnSourceInitialized(e);
				var hWnd = new WindowInteropHelper(this).Handle;
				// WS_EX_TRANSPARENT lets mouse input fall through to the windows beneath the
				// probe.
				WindowsApi.AddExtendedWindowStyle(hWnd, WINDOW_EX_STYLE.WS_EX_TRANSPARENT);
				// Under per-monitor awareness SetWindowPos takes the values as physical pixels;
				// the int casts truncate fractional coordinates.
				using (new DpiContextBlock(DpiContext.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE))
				{
					PInvoke.SetWindowPos(
						new(hWnd),
						default,
						(int)_bounds.X,
						(int)_bounds.Y,
						(int)_bounds.Width,
						(int)_bounds.Height,
						SET_WINDOW_POS_FLAGS.SWP_NOACTIVATE
					);
				}
			}

			protected override AutomationPeer OnCreateAutomationPeer() => new WindowAutomationPeerEx(this, "DPI Helper");
		}

		/// <summary>
		/// Both overloads need the visual to be connected to a presentation source, because
		/// PointFromScreen throws otherwise.
		/// </summary>
		public static Rect RectFromScreen( this Visual visual, Rect rect)
		{
			return new Rect(
				visual.PointFromScreen(rect.TopLeft),
				visual.PointFromScreen(rect.BottomRight)
			);
		}

		public static Rect RectFromScreen(this Visual visual, DrawingRect rect)
		{
			return new Rect(
				visual.PointFromScreen(new System.Windows.Point(rect.Left, rect.Top)),
				visual.PointFromScreen(new System.Windows.Point(rect.Right, rect.Bottom))
			);
		}

		public static Rect RectFromScreenEx( this UIElement relativeTo, Rect rect )
		{
			HelperWindow window = new HelperWindow(rect);
			try
			{
				// Show creates the handle, which runs OnSourceInitialized and moves the window
				// onto the requested bounds.
				window.Show();

				Point topLeft = window.TranslatePoint(
					new Point(),
					relativeTo
				);
				Point bottomRight = window.TranslatePoint(
					new Point(window.Width, window.Height),
					relativeTo
				);

				return new Rect(topLeft, bottomRight);
			}
			finally
			{
				// Closed in finally so the probe window is gone when the call returns, even if
				// translation throws.
				window.Close();
			}
		}

        /// <summary>
        /// Answers true for one monitor or when the Redstone check fails; otherwise it compares the
        /// window's DPI with the system DPI, so a window at 144 against a system DPI of 96 gives
        /// false.
        /// </summary>
        public static bool UsingSystemDpi(IntPtr hwnd)
        {
            int monitorCount = PInvoke.GetSystemMetrics(SYSTEM_METRICS_INDEX.SM_CMONITORS);
            var singleMonitor = monitorCount <= 1;
            if (singleMonitor)
            {
                return true; // single monitor, using the system DPI it doesn't matter
            }

            bool result;

            if (OsVersion.IsRedstoneOneOrNewer)
            {
                using (new DpiContextBlock(DpiContext.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE))
                {
                    var systemDpi = PInvoke.GetDpiForSystem();
                    result = PInvoke.GetDpiForWindow(new(hwnd)) == systemDpi;
                }
            }
            else
            {
                return true; // multiple monitors, Windows 8.1, process -aware, no modern Dpi API
            }

            return result;
        }
	}
}
