/*
 * Base view model for a placeholder feature dialog that offers to join a waiting list and reports
 * each user action as a product metrics event. Subclasses set FeatureName, Subtitle and Contents
 * in their constructors and supply MetricsState, which tags every event. The first press of the
 * primary command sets Succeeded, which changes both button texts. A second press, the secondary
 * command or the close command raises CloseRequested so the host can close the view.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using BrideDor.Resources;
using PRITENOOfficeMonitor;
using MelmeFen.Utils.Extensions;

namespace BrideDor.ViewModels
{
	public abstract class FakeDoorViewModel : ViewModelBase
	{
		private readonly string _featureName;
		private readonly string _subtitle;
		private bool _succeeded;

		protected FakeDoorViewModel()
		{
			PrimaryCommand = new RelayCommand(PrimaryCommand_Execute);
			SecondaryCommand = new RelayCommand(SecondaryCommand_Execute);
			CloseCommand = new RelayCommand(CloseCommand_Execute);

			// This runs before the subclass constructor body, so MetricsState overrides must not
			// depend on state set there.
			TrackUIAction("Shown");
		}

		public string FeatureName
		{
			get => _featureName;
			init
			{
				if (string.Equals(_featureName, value, StringComparison.Ordinal))
				{
					return;
				}

				_featureName = value;
				// Title and SuccessMessage are computed from FeatureName, so their bindings are
				// refreshed too.
				RaisePropertyChanged(nameof(Title));
				RaisePropertyChanged(nameof(SuccessMessage));
				RaisePropertyChanged(nameof(FeatureName));
			}
		}

		public string Title => $"{FeatureName} (Coming soon)";

		public string Subtitle
		{
			get => _subtitle;
			init
			{
				if (string.Equals(_subtitle, value, StringComparison.Ordinal))
				{
					return;
				}

				_subtitle = value;
				RaisePropertyChanged(nameof(Subtitle));
			}
		}

		public ObservableCollection<string> Contents { get; } = new ObservableCollection<string>();

		public bool Succeeded
		{
			get => _succeeded;
			private set
			{
				if (_succeeded == value)
				{
					return;
				}

				_succeeded = value;
				// Both button labels derive from Succeeded, so bindings must re-read them.
				RaisePropertyChanged(nameof(PrimaryCommandText));
				RaisePropertyChanged(nameof(SecondaryCommandText));
				RaisePropertyChanged(nameof(Succeeded));
			}
		}
			
		public string SuccessMessage =>
			$"You've been added to the waiting list for {FeatureName}.\nWe'll let you know when it's ready.";

		public string PrimaryCommandText => Succeeded
			? "Got it"
			: "Join the waiting list";

		public string SecondaryCommandText => Succeeded
			? string.Empty
			: "Not interested";

		public RelayCommand PrimaryCommand { get; }

		public RelayCommand SecondaryCommand { get; }

		public RelayCommand CloseCommand { get; }

		public event EventHandler CloseRequested;

		/// <summary>
		/// The first press records the sign-up and switches to the success state; any later press
		/// closes instead.
		/// </summary>
		private void PrimaryCommand_Execute()
		{
			if (!Succeeded)
			{
				TrackUIAction("Notify Me");
				Succeeded = true;
			}
			else
			{
				TrackUIAction("Got it");
				CloseRequested?.Invoke(this, EventArgs.Empty);
			}
		}

		private void SecondaryCommand_Execute()
		{
			TrackUIAction("Close Fake Door");
			CloseRequested?.Invoke(this, EventArgs.Empty);
		}

		private void CloseCommand_Execute()
		{
			TrackUIAction("Close Fake Door");
			CloseRequested?.Invoke(this, EventArgs.Empty);
		}

		private void TrackUIAction(string eventName)
		{
			// Each event carries MetricsState under the "state" key so events from different
			// subclasses can be told apart.
			AppInsights.TrackEvent(ProductMetricsType.Product, eventName, ProductMetricsLocation.FakeDoor, null, new()
			{
				["state"] = MetricsState
			}, false);
		}

		protected abstract string MetricsState { get; }
	}
}
