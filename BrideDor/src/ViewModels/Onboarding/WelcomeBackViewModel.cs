using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using BrideDor;
using BrideDor.PwaService;
using BrideDor.Resources;
using BrideDor.Views.Dialogs;
using PRITENOOfficeMonitor;
using MelmeFen.Utils;
using MelmeFen.ViewModels;
using TelroRia.SDK.Model;

namespace BrideDor.ViewModels.Onboarding
{
    public class WelcomeBackViewModel : ViewModelBase
    {
        private readonly PwaSettings _settings;
        private readonly IPwaService _pwaService;
        private readonly IWin32Window _owner;
        private bool _isOverlayVisible;
        private ICommand _checkLicenceCommand;
        private ICommand _startTrialCommand;
        private ICommand _purchaseCommand;

        public WelcomeBackViewModel(IPwaService pwaService, IWin32Window owner)
        {
            InitCommands();

            _settings = PwaSettings.Instance;
            _pwaService = pwaService;
            _owner = owner;
        }

        public bool IsOverlayVisible
        {
            get { return _isOverlayVisible; }
            set
            {
                if (_isOverlayVisible == value) return;
                _isOverlayVisible = value;
                RaisePropertyChanged("IsOverlayVisible");
            }
        }

        public ICommand CheckLicenceCommand
        {
            get { return _checkLicenceCommand; }
            set
            {
                if (Equals(_checkLicenceCommand, value)) return;
                _checkLicenceCommand = value;
                RaisePropertyChanged("CheckLicenceCommand");
            }
        }

        public ICommand StartTrialCommand
        {
            get { return _startTrialCommand; }
            set
            {
                if (Equals(_startTrialCommand, value)) return;
                _startTrialCommand = value;
                RaisePropertyChanged("StartTrialCommand");
            }
        }

        public ICommand PurchaseCommand
        {
            get { return _purchaseCommand; }
            set
            {
                if (Equals(_purchaseCommand, value)) return;
                _purchaseCommand = value;
                RaisePropertyChanged("PurchaseCommand");
            }
        }

        /// <summary>
        /// Command used for checking the PWA web service for the users licence.
        /// Will either authenticate the user (if the license is set up) or display further options that
        /// can be performed from the welcome dialog
        /// </summary>
        /// <param name="param"></param>
        private async void CheckLicence(object param)
        {
            try
            {
                IsOverlayVisible = true;

                var errorMessage = await CheckLicenceAsync().WithUIContext();

                if (string.IsNullOrEmpty(errorMessage))
                {
                    if (param is ICloseable)
                        ((ICloseable)param).Close();
                }
                else
                {
                    MessageBox.Show(_owner, errorMessage, AppStringsHelper.ProductNameShort);
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
                MessageBox.Show(_owner, "An error occurred while checking your license. Please try again later.");
            }
            finally
            {
                IsOverlayVisible = false;
            }
        }

        /// <summary>
        /// Task for checking the PWA web service for the users license. 
        /// Returns a string of an error message if for any reason the authentication fails (no license like company users, no license set up).
        /// The command handler will then show previously created options that can be performed from the welcome dialog
        /// </summary>
        /// <returns></returns>
        private Task<string> CheckLicenceAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                bool isApiAvailable;
                var response = _pwaService.ValidLicence(_settings, out isApiAvailable);
                if (response.IsValid == true)
                {
                    _settings.LicenceCode = response.LicenceCode;
                    _settings.Save();

                    return null;
                }

                return response.Error;
            });
        }

        /// <summary>
        /// Command handler for starting the users trial.
        /// Requests a license from the PWA web service and sets the given license for the users settings.
        /// Closes the welcome dialog afterwards
        /// </summary>
        /// <param name="param"></param>
        private async void StartTrial(object param)
        {
            try
            {
                IsOverlayVisible = true;

                string licenceCode = await StartTrialAsync().WithUIContext();

                if (!string.IsNullOrEmpty(licenceCode))
                {
                    _settings.LicenceCode = licenceCode;
                    _settings.Save();
                }

                IsOverlayVisible = false;

                ((ICloseable)param).Close();
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
                MessageBox.Show(_owner, "An error occurred while starting your trial. Please try again later.");
            }
            finally
            {
                IsOverlayVisible = false;
            }
        }

        private async Task<string> StartTrialAsync()
        {
            var queryString = HttpUtility.ParseQueryString(_settings.RequestTrialAddress);
            var jsonContent = new StringContent(JsonConvert.SerializeObject(new
            {
                emailaddress= _settings.Email,
                program = queryString["app"],
                language = queryString["id"],
                redirectONLogin = true
            }), Encoding.UTF8, "application/json");

            var requestUri = string.Concat(_settings.PwaServiceBasePath, "/App/RequestTrial");

            var client = new HttpClient { DefaultRequestHeaders = { ConnectionClose = true } };

            var response = await client.PostAsync(requestUri, jsonContent);
            return await response.Content.ReadAsStringAsync();
        }

        private void Purchase(object param)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_settings.RenewalAddress));
        }

        private void InitCommands()
        {
            CheckLicenceCommand = new DelegateCommand(CheckLicence);
            StartTrialCommand = new DelegateCommand(StartTrial);
            PurchaseCommand = new DelegateCommand(Purchase);
        }
    }
}
