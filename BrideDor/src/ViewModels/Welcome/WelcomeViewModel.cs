/*
 * Backs the welcome screen's licence entry. The typed or fetched licence code drives
 * HasLicenceCode, and FetchLicence fills the code through a LicenceFetcher that Dispose releases.
 */
using System;
using GalaSoft.MvvmLight;
using BrideDor.Utils;

namespace BrideDor.ViewModels.Welcome
{
	public class WelcomeViewModel : ViewModelBase, IDisposable
	{
		private bool _isTrialRequested;

		private bool _isLicenceCode;

		/// <summary>
		/// Starts empty rather than null, so HasLicenceCode is false until a code arrives.
		/// </summary>
		private string _licenseCode = "";

		private readonly LicenceFetcher _licenceFetcher = new LicenceFetcher();

		public bool IsTrialRequested
		{
			get { return _isTrialRequested; }
			set
			{
				if (_isTrialRequested == value)
				{
					return;
				}

				_isTrialRequested = value;

				RaisePropertyChanged("IsTrialRequested");
			}
		}

		public bool IsLicenceCode
		{
			get { return _isLicenceCode; }
			set
			{
				if (_isLicenceCode == value)
				{
					return;
				}

				_isLicenceCode = value;

				RaisePropertyChanged("IsLicenceCode");
			}
		}

		public string LicenseCode
		{
			get { return _licenseCode; }
			set
			{
				if (string.Equals(_licenseCode, value, StringComparison.Ordinal))
				{
					return;
				}

				_licenseCode = value;

				// HasLicenceCode is derived from this value, so it is announced here, both by name
				// and by expression.
				RaisePropertyChanged("HasLicenceCode");
				RaisePropertyChanged("LicenseCode");
				RaisePropertyChanged(() => HasLicenceCode);
			}
		}

		public bool HasLicenceCode
		{
			get
			{
				// Null, empty and whitespace-only codes all count as no code.
				return !string.IsNullOrWhiteSpace(LicenseCode);
			}
		}

		public void FetchLicence()
		{
			_licenceFetcher.FetchLicence(s =>
			{
				LicenseCode = s;
			});
		}

		public void Dispose()
		{
			_licenceFetcher.Dispose();
		}
	}
}
