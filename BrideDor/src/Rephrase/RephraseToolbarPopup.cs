/*
 * Shows a rephrase toolbar in a transparent popup placed at the mouse. The popup closes on light
 * dismiss, when the interactions ask to hide popups, or when the cursor moves far enough away.
 * Opening turns on the feature flags, starts a mouse listener and registers light dismiss; closing
 * undoes each of these. OnOpened records the toolbar's screen rectangle, and HandleMouseMove fades
 * the toolbar against it. RequestRephraseAsync raises RequestRephrase, waits for the handler to
 * finish the args' task, then closes the popup or shows an error.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Ioc;
using PRITENO.UI;
using PRITENOOfficeMonitor;
using MelmeFen.UserInteractions;
using MelmeFen.Utils;

namespace BrideDor.Rephrase
{
	public class RephraseToolbarPopup : Popup
	{
		static RephraseToolbarPopup()
		{
			// Overriding IsOpen's metadata sends every open or close change, from code or binding,
			// through OnIsOpenChanged.
			IsOpenProperty.OverrideMetadata(typeof(RephraseToolbarPopup), new FrameworkPropertyMetadata((d, e) => ((RephraseToolbarPopup)d).OnIsOpenChanged(e)));
		}
		
		private readonly RephraseToolbar _toolbar;
		private readonly IUserInteractions _interactions;
		/// <summary>
		/// Resolved in the field initializer, so it exists before the constructor body runs.
		/// </summary>
		private readonly IMouseListenerFactory _mouseListenerFactory = SimpleIoc.Default.GetInstance<IMouseListenerFactory>();
		private IMouseListener _mouseListener;
		private readonly ILightDismissManager _lightDismissManager;
		private Rect _toolbarRect = Rect.Empty;

		public RephraseToolbarPopup(IUserInteractions interactions)
		{
			_interactions = interactions ?? throw new ArgumentNullException(nameof(interactions));

			// MvvmLight's GetInstanceWithoutCaching creates a fresh instance, so each popup
			// subscribes to its own manager.
			_lightDismissManager = SimpleIoc.Default.GetInstanceWithoutCaching<ILightDismissManager>();
			_lightDismissManager.LightDismiss += OnLightDismiss;

			App.EnsureApp();
			
			AllowsTransparency = true;

			_toolbar = new RephraseToolbar(this);
			Child = _toolbar;

			// must do this AFTER creating _toolbar..
			Placement = PlacementMode.Mouse;
		}

		public bool IsActive => PopupHelper.IsActive(this);
		
        public event DependencyPropertyChangedEventHandler IsOpenChanged;

		protected override void OnOpened(EventArgs e)
		{
			base.OnOpened(e);
			// Spans from the toolbar's origin to its RenderSize corner in screen coordinates. It
			// stays empty until the popup opens and is reset on close, so mouse moves outside that
			// window are ignored.
			_toolbarRect = new Rect(_toolbar.PointToScreen(new Point()), _toolbar.PointToScreen((Point)_toolbar.RenderSize));
			AppInsights.TrackEvent(ProductMetricsType.UserAction, "Show Rephrase/Sparks Toolbar", ProductMetricsLocation.SmartTemplates);
		}

		/// <summary>
		/// This event is raised with we request a rephrase
		/// </summary>
		public event EventHandler<RequestRephraseEventArgs> RequestRephrase;
		
		internal async Task RequestRephraseAsync(RequestRephraseEventArgs e)
		{
			try
			{
				RequestRephrase?.Invoke(this, e);
				// Awaiting a faulted task rethrows the handler's exception. On either error path
				// IsOpen stays true, so the error remains visible on the toolbar.
				await e.TaskCompletionSource.Task.WithUIContext();
				// don't change this to IsExpanded = false, otherwise we don't call the animation when closing
				IsOpen = false;
			}
			catch (RequestRephraseException ex)
			{
				_toolbar.SetError(ex.Title, ex.Message);
			}
			catch (Exception ex)
			{
				GlobalExceptionHandler.LogError(ex);
				_toolbar.SetError(BrideDor.Resources.AppStrings.RephrasingErrorTitle, BrideDor.Resources.AppStrings.RephrasingErrorContent);
			}
		}

		private void OnIsOpenChanged(DependencyPropertyChangedEventArgs e)
		{
			IsOpenChanged?.Invoke(this, e);
			if ((bool)e.NewValue)
			{
				_toolbar.IsRephraseEnabled = RephraseManagerBase.IsFeatureEnabled;
				_toolbar.IsSparksEnabled = Spark.SparkContinueManagerBase.IsFeatureEnabled;
				
				// Removes any opacity left over from a fade during an earlier opening.
				_toolbar.ClearValue(OpacityProperty);
				_mouseListener = _mouseListenerFactory.GetListener();
				_mouseListener.MouseMove += HandleMouseMove;
				_mouseListener.Start();
				_lightDismissManager.RegisterElement(Child);
				_interactions.HidingPopup += OnHidingPopup;
			}
			else
			{
				_toolbar.IsExpanded = false;
				_toolbarRect = Rect.Empty;
				if (_mouseListener != null)
				{
					_mouseListener.MouseMove -= HandleMouseMove;
					_mouseListener.Stop();
					_mouseListener = null;
				}
				_lightDismissManager.UnregisterElement();
				ClearValue(PlacementTargetProperty);
				_interactions.HidingPopup -= OnHidingPopup;
			}
		}

		private void HandleMouseMove(object sender, System.Drawing.Point cursorPos)
		{
			// A toolbar that is expanded, showing an error or pinned open never fades or closes on
			// distance.
			if (_toolbar.IsExpanded || _toolbar.HasError || _toolbar.StaysOpen) return;
			var rect = _toolbarRect;
			if (rect.IsEmpty) return;
			// The distance is computed on the listener's thread, and only the UI changes are sent
			// to the dispatcher.
			var distance = GetDistance(rect, new Point(cursorPos.X, cursorPos.Y));
			Dispatcher.BeginInvokeIfRequired(() =>
			{
				if (!IsOpen) return;
				// Example: a distance of 89 gives (95 - 89) / 12 = 0.5 opacity, and a distance of
				// 95 or more closes the popup.
				if (distance <= 83.0)
					_toolbar.Opacity = 1.0;
				else if (distance < 95.0)
					_toolbar.Opacity = (95.0 - distance) / 12.0; // 12 = (95.0 - 83.0)
				else
					IsOpen = false;
			});
		}

		private void OnHidingPopup(object sender, HidePopupEventArgs e)
		{
            IsOpen = false;
		}

		private void OnLightDismiss(object sender, LightDismissEventArgs e)
		{
			// Dismissals that happen while the pointer is over the action list are ignored.
			if (_toolbar.IsMouseOverActionList) return;
			IsOpen = false;
		}

		private static double GetDistance(Rect rect, Point p)
		{
			// This is zero when p.X lies inside the rectangle horizontally; otherwise it is the
			// gap to the nearer edge. Example: with edges at 100 and 200 and p.X at 230, Max(-130,
			// 0, 30) gives 30.
			var dx = Max(rect.TopLeft.X - p.X, 0, p.X - rect.BottomRight.X);
			var dy = Max(rect.TopLeft.Y - p.Y, 0, p.Y - rect.BottomRight.Y);
			return Math.Sqrt(dx * dx + dy * dy);
		}

		private static double Max(double val1, double val2, double val3) => Math.Max(Math.Max(val1, val2), val3);
	}
}
