/*
 * Backs a settings screen: it keeps a working copy of PwaSettings, exposes its fields and status
 * flags as bindable properties, and drives login, logout, licence checks and saving against a
 * remote API. Changing the licence code or logging in starts CheckLicence, which moves onto a
 * background task, validates through IPwaService and then calls LoadRestOfSettings.
 * LoadRestOfSettings fetches patterns, overused words and analysis settings only while
 * UserPatterns is null or not yet loaded. SaveSettigns saves local settings first, then pushes
 * patterns, overused words and analysis settings to the server. A second namespace adds a small
 * bindable wrapper around a pattern category.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TelroRia.SDK.Api;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using BrideDor.PwaService;
using BrideDor.Resources;
using BrideDor.Utils;
using BrideDor.ViewModels.SettingsPwa.UserPatternsVM;
using PRITENOServiceShared;
using MelmeFen.Utils;
using System.Windows.Controls;
using PRITENOUtils.Priteno;
using static MelmeFen.Utils.ExceptionUtils;
using MelmeFen.Models.Settings;

namespace BrideDor.ViewModels.SettingsPwa
{
    public class SettingsPwaViewModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// Working copy that the properties read and write; SaveAndCloneSettings saves it and then
		/// replaces it with a new object filled from PwaSettings.Instance.
		/// </summary>
		private PwaSettings _settings;
		private readonly string _version;
		private readonly IPwaService _service;
		/// <summary>
		/// Chooses which of the two auto-start flags StartRealtime reads and writes.
		/// </summary>
		private readonly bool _isOutlook;
		private readonly LicenceFetcher _licenceFetcher;

		/// <summary>
		/// Report rows whose Enabled flags SaveDisabledEvents folds into the comma-separated
		/// DisabledReports setting.
		/// </summary>
		private List<ReportViewModel> _reports;

		private string _overusedWords;
		/// <summary>
		/// Snapshot of the overused-words text as it stood right after LoadRestOfSettings filled
		/// it.
		/// </summary>
		private string _originalOverusedWords;

		private bool _isCheckingConnection;
		private string _licenceValidation;
		private bool _isValidLicence;
		private UserPatternsViewModel _userPatterns;
		private List<UserOverusedWordModel> _userOverusedWords;
		private AnalysisSettingsViewModel _analysisSettings;
		private Updates.UpdatesVM _updatesVm;
		private bool _checkConnectionResult;
		private IEnumerable<ReportViewModel> _comboReports;
		private string _connectionStatus;
		private ObservableCollection<string> _writingStyles;
		private WritingStyleShared _currentWritingStyle;
		private bool _isLoggedIn;
		private bool _overusedWordsChanged;
		private bool _isCheckingLicence;
		private string _userName;
		private string _authError;
		/// <summary>
		/// Static, so every instance shares it: the categories are fetched from the server once, on
		/// the first Value access, and reused by later view models.
		/// </summary>
		private static Lazy<List<PatternCategoryModel>> _patternCategories;

		public bool IsCheckingConnection
		{
			get => _isCheckingConnection;
			set
			{
				// HasConnection and NoConnection derive from this flag, so they are raised as
				// well.
				if (_isCheckingConnection == value) { return; }

				_isCheckingConnection = value;
				RaisePropertyChanged(nameof(HasConnection));
				RaisePropertyChanged(nameof(NoConnection));
				RaisePropertyChanged(nameof(IsCheckingConnection));
			}
		}

		private PwaReport[] _pwaReports;

		private void SaveDisabledEvents()
		{
			// Example: rows A enabled, B and C disabled give "B,C"; if none are disabled the
			// result is an empty string.
			_settings.DisabledReports = string.Join(",", _reports.Where(x => !x.Enabled).Select(x => x.ReportName));
		}

		public string LicenceCode
		{
			get => _settings.LicenceCode;
			set
			{
				if (string.Equals(LicenceCode, value, StringComparison.Ordinal)) { return; }

				// A value that differs from the stored code only by surrounding whitespace (stored
				// "ABC", typed "ABC ") just re-raises the change so the bound box shows the
				// trimmed text again, without starting a new check.
				if (string.Equals(value.Trim(), _settings.LicenceCode))
				{
					RaisePropertyChanged(nameof(LicenceCode));
					return;
				}

				_settings.LicenceCode = value.Trim();
				// Clearing UserPatterns makes the next LoadRestOfSettings fetch patterns and the
				// other remote settings again for the new code.
				UserPatterns = null;
				CheckLicence();

				RaisePropertyChanged(nameof(LicenceCode));
			}
		}

		public string Version => _version;

		public string Copyright => "© Lornelin Technology Ltd, 2012-" + DateTime.UtcNow.Year;

		public bool? StartRealtime
		{
			get => _isOutlook ? _settings.AutoStartRealtimeOutlook : _settings.AutoStartRealtimeWord;
			set
			{
				if (StartRealtime == value) { return; }
				// The nullable type serves the binding; a null write is ignored and the stored
				// flag is kept.
				if (value == null) { return; }

				if (_isOutlook)
				{
					_settings.AutoStartRealtimeOutlook = value.Value;
				}
				else
				{
					_settings.AutoStartRealtimeWord = value.Value;
				}
				RaisePropertyChanged(nameof(StartRealtime));
			}
		}

		public string Server => _settings.ApiBasePath;

		public string LicenceValidation
		{
			get => _licenceValidation;
			set
			{
				if (string.Equals(_licenceValidation, value, StringComparison.Ordinal)) { return; }

				_licenceValidation = value;
				RaisePropertyChanged(nameof(LicenceValidation));
			}
		}

		public bool IsValidLicence
		{
			get => _isValidLicence;
			set
			{
				if (_isValidLicence == value) { return; }

				_isValidLicence = value;
				RaisePropertyChanged(nameof(IsValidLicence));
			}
		}

		public UserPatternsViewModel UserPatterns
		{
			get => _userPatterns;
			set
			{
				if (Equals(_userPatterns, value)) { return; }

				_userPatterns = value;
				RaisePropertyChanged(nameof(UserPatterns));
			}
		}

		public bool IsEnterprise => PwaSettings.Instance.IsEnterprise;

		public string OverusedWords
		{
			get => _overusedWords;
			set
			{
				if (_overusedWords != value)
				{
					_overusedWords = value;
					RaisePropertyChanged(nameof(OverusedWords));
					// SaveSettigns rewrites the remote overused-word list only while this flag is
					// set.
					OverusedWordsChanged = true;
				}
			}
		}

		public List<UserOverusedWordModel> UserOverusedWords
		{
			get => _userOverusedWords;
			set
			{
				if (Equals(_userOverusedWords, value)) { return; }

				_userOverusedWords = value;
				RaisePropertyChanged(nameof(UserOverusedWords));
			}
		}

		public AnalysisSettingsViewModel AnalysisSettings
		{
			get => _analysisSettings;
			set
			{
				if (Equals(_analysisSettings, value)) { return; }

				_analysisSettings = value;
				RaisePropertyChanged(nameof(AnalysisSettings));
			}
		}

		public Updates.UpdatesVM UpdatesVm
		{
			get => _updatesVm;
			set
			{
				if (Equals(_updatesVm, value)) { return; }

				_updatesVm = value;
				RaisePropertyChanged(nameof(UpdatesVm));
			}
		}

		private bool CheckConnectionResult
		{
			get => _checkConnectionResult;
			set
			{
				if (_checkConnectionResult == value) { return; }

				_checkConnectionResult = value;
				RaisePropertyChanged(nameof(HasConnection));
				RaisePropertyChanged(nameof(NoConnection));
				RaisePropertyChanged(nameof(CheckConnectionResult));
			}
		}

		/// <summary>
		/// True only when the last connection check succeeded and no check is running.
		/// </summary>
		public bool HasConnection => CheckConnectionResult && !IsCheckingConnection;

		public bool NoConnection => !HasConnection;

		public IEnumerable<ReportViewModel> ComboReports
		{
			get => _comboReports;
			set
			{
				if (Equals(_comboReports, value)) { return; }

				_comboReports = value;
				RaisePropertyChanged(nameof(ComboReports));
			}
		}

		public string ConnectionStatus
		{
			get => _connectionStatus;
			set
			{
				if (string.Equals(_connectionStatus, value, StringComparison.Ordinal)) { return; }

				_connectionStatus = value;
				RaisePropertyChanged(nameof(ConnectionStatus));
			}
		}

		public ObservableCollection<string> WritingStyles
		{
			get => _writingStyles;
			set
			{
				if (Equals(_writingStyles, value)) { return; }

				_writingStyles = value;
				RaisePropertyChanged(nameof(WritingStyles));
			}
		}

		public string CurrentWritingStyle
		{
			// The enum is shown by its description text; the setter maps a description back to the
			// enum value through EnumUtils.
			get => _currentWritingStyle.GetDescription();
			set
			{
				if (value != _currentWritingStyle.GetDescription())
				{
					_currentWritingStyle = EnumUtils<WritingStyleShared>.GetValueFromDescription(value);
					RaisePropertyChanged(nameof(CurrentWritingStyle));
				}
			}
		}

		public IPwaService Service => _service;

		public bool OverusedWordsChanged
		{
			get => _overusedWordsChanged;
			set
			{
				if (_overusedWordsChanged == value) { return; }

				_overusedWordsChanged = value;
				RaisePropertyChanged(nameof(OverusedWordsChanged));
			}
		}

		public bool IsCheckingLicence
		{
			get => _isCheckingLicence;
			set
			{
				if (_isCheckingLicence == value) { return; }

				_isCheckingLicence = value;
				RaisePropertyChanged(nameof(IsCheckingLicence));
			}
		}

		public string Email
		{
			get => _settings.Email;
			set
			{
				if (string.Equals(Email, value, StringComparison.Ordinal)) { return; }

				// The value is stored trimmed, while the early return compares the untrimmed
				// input.
				_settings.Email = value.Trim();
				RaisePropertyChanged(nameof(Email));
			}
		}

		public bool ShowPopupWindow
		{
			get => _settings.ShowPopupWindow;
			set
			{
				if (ShowPopupWindow == value) { return; }

				_settings.ShowPopupWindow = value;
				RaisePropertyChanged(nameof(ShowPopupWindow));
			}
		}

		public bool IsLoggedIn
		{
			get => _isLoggedIn;
			set
			{
				if (_isLoggedIn == value) return;

				_isLoggedIn = value;
				RaisePropertyChanged(nameof(IsLoggedIn));
			}
		}

		public string UserName
		{
			get => _userName;
			set
			{
				if (string.Equals(_userName, value, StringComparison.Ordinal)) { return; }

				_userName = value;
				RaisePropertyChanged(nameof(UserName));
			}
		}

		public string AuthError
		{
			get => _authError;
			set
			{
				if (string.Equals(_authError, value, StringComparison.Ordinal)) { return; }

				_authError = value;
				RaisePropertyChanged(nameof(AuthError));
			}
		}

		public void Login(PasswordBox passwordBox = null)
		{
			var authApi = PwaApiFactory.AuthApi();

			AuthError = "";
			try
			{
				// Enterprise mode authenticates through the service without a password; otherwise
				// Email and the box's password are sent with the client tag "Office".
				var response = PwaSettings.Instance.IsEnterprise ? _service.AuthenticateEnterprise() : authApi.Authenticate(new AuthRequest(Email, passwordBox.Password, "Office"));
				passwordBox?.Clear();
				IsLoggedIn = true;
				// The session is written before SaveAndCloneSettings so that it is saved, and
				// before the licence check, which reads it through IsSessionOrLicenseSet.
				_settings.SessionId = response.SessionId;
				_settings.SessionName = response.SessionName;
				CheckLicence();
				SaveAndCloneSettings();
				UserPatterns = null;
			}
			catch (ApiException ex)
			{
				IsLoggedIn = false;
				AuthError = ex.ErrorContent;
				// Double quotes are stripped from the server's error text, so "\"Bad password\""
				// is shown as Bad password; blank text falls back to a generic message.
				AuthError = (AuthError ?? "").Replace("\"", "");
				if (string.IsNullOrWhiteSpace(AuthError))
				{
					AuthError = "Error logging in.";
				}
				LogException(ex);
			}
			catch (Exception ex)
			{
				IsLoggedIn = false;
				AuthError = "Error logging in.";
				LogException(ex);
			}
		}

		public string GetDictionaryUrlWithOneTimeAccessCode()
		{
			var authApi = PwaApiFactory.AuthApi();

			// With a session, a one-time access code is requested and appended as the oac query
			// parameter; without one the plain URL, or "" when it is null, is returned.
			if (!string.IsNullOrEmpty(_settings.SessionName))
			{
				var oacResponse = authApi.CreateOneTimeAccessCode(new SessionInfo(_settings.SessionId, _settings.SessionName));
				return _service.DictionaryUrl + "?oac=" + oacResponse;
			}
			
			return _service.DictionaryUrl ?? "";
		}

		private void SaveAndCloneSettings()
		{
			_settings.Save();
			// Later edits on the screen go to this new object rather than to the one that was just
			// saved.
			_settings = new PwaSettings();
			_settings.CopyFrom(PwaSettings.Instance);
		}

		public void Logout()
		{
			try
			{
				IsLoggedIn = false;
				_settings.SessionId = null;
				_settings.SessionName = null;
				// Going through the setter also clears UserPatterns and starts a background
				// licence check.
				LicenceCode = ""; // Necessary to show licence screen for a different user
				SaveAndCloneSettings();
			}
			catch (Exception ex)
			{
				IsLoggedIn = false;
				AuthError = "Error logging out.";
				LogException(ex);
			}
		}

		public ICommand LoginCommand { get; }
		public ICommand LogoutCommand { get; }

		/// <summary>
		/// A call with inTask false only schedules itself on a task and returns at once; the
		/// scheduled call does the work. The outer catch swallows any exception so a failed check
		/// never reaches the caller.
		/// </summary>
		private void CheckLicence(bool inTask = false)
		{
			try
			{
				if (inTask == false)
				{
					Task.Factory.StartNew(() => CheckLicence(true));
					return;
				}

				// Skips the work while a check is marked as running; the flag is set and cleared
				// through the Word main thread.
				if (IsCheckingLicence) { return; }

				TaskRunner.Instance.RunInWordMainThreadAsync(() => IsCheckingLicence = true, false);

				try
				{
					// Without a session or licence code, a no-licence message is shown and no
					// server call is made.
					if (_settings.IsSessionOrLicenseSet() == false)
					{
						LicenceValidation = AppStrings.No_license_code;
						IsValidLicence = false;
						IsLoggedIn = false; //call this just for disabling of startRT
						return;
					}

					// ValidLicence returns the licence result and reports the logged-in state
					// through the out parameter.
					var response = _service.ValidLicence(_settings, out bool isLoggedIn);
					IsLoggedIn = isLoggedIn;

					// Assigning through the setter means a returned code that differs from the
					// stored one clears UserPatterns and starts another check; an equal code
					// changes nothing. A null IsValid counts as invalid.
					LicenceCode = response.LicenceCode ?? "";
					IsValidLicence = response.IsValid == true;
					LicenceValidation = response.Error ?? "";

					LoadRestOfSettings();
				}
				catch (Exception ex)
				{
					LogException(ex, "Checking license");
				}
				finally
				{
					// Cleared in finally so a failed check does not leave the screen marked as
					// checking.
					TaskRunner.Instance.RunInWordMainThreadAsync(() => IsCheckingLicence = false, false);
				}
			}
			catch
			{
				//ignore
			}
		}

		private void LoadRestOfSettings()
		{
			var settingsApi = PwaApiFactory.SettingsApi();

			if (UserPatterns == null || !UserPatterns.AreLoaded)
			{
				if (_patternCategories == null)
				{
					_patternCategories = new Lazy<List<PatternCategoryModel>>(() => PwaApiFactory.SettingsApi().GetPatternCategories());
				}

				// A null pattern list from the server becomes an empty array.
				var patterns = settingsApi.GetPatterns()?.ToArray() ?? new UserPatternModel[] { };
	
				UserPatterns = new UserPatternsViewModel(patterns, _patternCategories.Value.ToArray());

				UserOverusedWords = settingsApi.GetOverusedWords();
				// Each entry becomes one line: "very" with override 2.5 gives "very=2.5", while an
				// override of 0 or less gives just "very"; lines are joined with "\n".
				OverusedWords = string.Join("\n", UserOverusedWords.Select(x => x.Words + (x.OccurrencesPer1000Override > 0 ? "=" + x.OccurrencesPer1000Override : "")));

				var settings = settingsApi.GetSettings();
				SetAnalysisSettings(settings);

				_originalOverusedWords = _overusedWords;
			}
		}

		/// <summary>
		/// Each nullable field read with .Value must be present in the response, or an
		/// InvalidOperationException leaves the load unfinished.
		/// </summary>
		private void SetAnalysisSettings(AnalysisSettingsResponse settings)
		{			
			AnalysisSettings.ShowCliches = settings.ShowCliches.Value;
			AnalysisSettings.ShowDiction = settings.ShowDiction.Value;
			AnalysisSettings.ShowRedundancies = settings.ShowRedundant.Value;
			AnalysisSettings.ShowVague = settings.ShowVague.Value;
			AnalysisSettings.MaxCharacters = settings.MaximumRepeatCharacterDistance.Value;

			AnalysisSettings.ComboReports = settings.ComboReports;

			var comboXsplit = (AnalysisSettings.ComboReports ?? "");

			// Empty pieces are dropped, so "a,,b" gives ["a","b"] and a null list gives no enabled
			// reports.
			var comboReports = comboXsplit.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			// The report named "combo" is left out; each other report is enabled when its name is
			// in the list, and toggling it rewrites AnalysisSettings.ComboReports.
			ComboReports = _pwaReports
				.Where(x => x.Name != "combo")
				.Select(x => new ReportViewModel
				{
					DisplayName = x.DisplayName,
					Enabled = comboReports.Contains(x.Name),
					ReportName = x.Name,
					EnabledChanged = SaveDisabledComboEvents
				})
				.ToList();
			// Set only after a full load, so SaveSettigns pushes analysis settings only when they
			// were first read from the server.
			AnalysisSettings.CanSaveRemote = true;
		}

		private void SaveDisabledComboEvents()
		{
			// Inverse of the split above: the enabled report names joined with commas.
			AnalysisSettings.ComboReports = string.Join(",", ComboReports.Where(x => x.Enabled == true).Select(x => x.ReportName));
		}

		public void SaveSettigns()
		{
			try
			{
				// The style is mapped back from its description and stored in settings before they
				// are saved.
				_settings.WritingStyle = EnumUtils<WritingStyleShared>.GetValueFromDescription(CurrentWritingStyle);

				_settings.IsJumpToNextInCategory = AnalysisSettings.JumpNextInCategory;

				_settings.Save();
				UpdatesVm.Save();

				var settingsApi = PwaApiFactory.SettingsApi();

				if (UserPatterns != null)
				{
					var allNew = UserPatterns.GetPatterns().ToList();
					// Old patterns are deleted and all current ones added, so the remote list is
					// replaced as a whole.
					settingsApi.DeletePatterns(UserPatterns.OldPatterns);
					settingsApi.AddPatterns(allNew);
				}

				if (OverusedWordsChanged)
				{
					settingsApi.DeleteOverusedWords(UserOverusedWords);

					// Each text line becomes one entry: "very=2.5" gives Words "very" with
					// override 2.5, and "basically" gives override -1.
					var newOverusedWords = OverusedWords.Split('\n').Select(x =>
					{
						var uwm = new UserOverusedWordModel();
						uwm.Words = x.Split('=')[0];
						uwm.OccurrencesPer1000Override = x.Split('=').Length > 1 ? double.Parse(x.Split('=')[1]) : -1;
						return uwm;
					}).ToList();
					settingsApi.AddOverusedWords(newOverusedWords);
				}

				// Remote analysis settings are pushed only after SetAnalysisSettings has enabled
				// this.
				if (AnalysisSettings.CanSaveRemote)
				{
					var model = new SaveAnalysisSettingsRequest
					{
						ShowCliches = AnalysisSettings.ShowCliches,
						ShowDiction = AnalysisSettings.ShowDiction,
						ShowVague = AnalysisSettings.ShowVague,
						ShowRedundant = AnalysisSettings.ShowRedundancies,
						MaximumRepeatCharacterDistance = AnalysisSettings.MaxCharacters,
						ComboReports = AnalysisSettings.ComboReports
					};

					settingsApi.SaveSettings(model);
				}
			} 
			catch (Exception)
			{
				// Any failure, including in the local save, is rethrown as an AnalysisException
				// carrying the connection message instead of the original exception.
				throw new AnalysisException(AppStrings.Unable_to_connect_to_the_server__If_you_are_on_a_network_you_may_need_to_specify_a_proxy_server_in_the_settings_screen__If_your_connection_has_previously_worked_it_may_be_that_the_server_software_is_being_upgraded__Please_try_again_in_a_few_minutes_);
			}
		}

		public void FetchLicence()
		{
			// The fetched code goes through the LicenceCode setter, so a new code starts a licence
			// check.
			_licenceFetcher.FetchLicence(s =>
			{
				LicenceCode = s;
			});
		}

		public void Dispose()
		{
			// Releases the licence fetcher, which this view model owns.
			_licenceFetcher.Dispose();
		}

		/// <summary>
		/// A row is enabled unless its name is in the disabled-report setting, and toggling it
		/// rewrites that setting through SaveDisabledEvents.
		/// </summary>
		private ReportViewModel BuildVm(PwaReport x)
		{
			return new ReportViewModel
			{
				DisplayName = x.DisplayName,
				Enabled = !_settings.IsDisabledReport(x.Name),
				ReportName = x.Name,
				EnabledChanged = SaveDisabledEvents
			};
		}

        /// <summary>
        /// Command adapter: a parameter that is not a PasswordBox is passed on as null.
        /// </summary>
        private void Login(object o)
		{
            Login(o as PasswordBox);
        }

        private void Logout(object o)
		{
            Logout();
        }
	}
}
namespace BrideDor.ViewModels.SettingsPwa.UserPatternsVM
{
	using TelroRia.SDK.Model;
	using GalaSoft.MvvmLight;

	/// <summary>
	/// Wraps a PatternCategoryModel so its id and name can be bound.
	/// </summary>
	public class PatternCategoryViewModel : ViewModelBase
	{
		private readonly PatternCategoryModel _category;

		public PatternCategoryViewModel(PatternCategoryModel category)
		{
			_category = category;
		}

		/// <summary>
		/// Unwraps the nullable id, so the category model must carry one.
		/// </summary>
		public long Id => _category.Id.Value;

		public string Name => _category.Name;
	}
}
