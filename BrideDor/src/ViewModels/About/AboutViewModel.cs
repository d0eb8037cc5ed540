/*
 * Backs the About window. On construction it copies license details from the static LicenseService
 * into notifying properties, builds a headline, and exposes a combined version string and a
 * command that imports a license key file. Trial users get no license grid and, while the trial is
 * still active, a count of days left. Importing passes the chosen file's stream to LicenseService,
 * raises its status-changed event and then refreshes the displayed name, seats and serial number.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using BrideDor.License;
using MelmeFen.ViewModels;
using Version = System.Version;

namespace BrideDor.ViewModels.About
{
    public class AboutViewModel : ViewModelBase
    {
        private DelegateCommand _licenseKeyCmd;
        /// <summary>
        /// Created once in the constructor and exposed read-only for binding.
        /// </summary>
        public DelegateCommand LicenseKeyCmd => _licenseKeyCmd;

        /// <summary>
        /// Set only through Version; the constructor never fills it, unlike VersionString, which is
        /// computed on every read.
        /// </summary>
        private string _version;
        private string _licenseName;
        private int _licenseSeats;
        private DateTime _licenseExpirationDate;
        private string _licenseSerialNumber;
        private bool _visibilityGridLicense;
        private int _daysRemaining;
        private string _headLine;
        private string _selectedPath;

        public AboutViewModel()
        {
            _licenseKeyCmd = new DelegateCommand(LicenseKeyHandler);

            // The license grid is shown only for non-trial licenses.
            VisibilityGridLicense = !LicenseService.IsTrial;

            // Expired trials and full licenses leave DaysRemaining at its default of zero.
            if (LicenseService.IsTrial && !LicenseService.IsExpired)
            {
                // Convert.ToInt32 rounds the fractional day count to the nearest integer, with
                // ties going to even: an expiration 2 days and 12 hours after midnight today gives
                // 2.5, which becomes 2, while 3.5 becomes 4.
                DaysRemaining = Convert.ToInt32((LicenseService.LicenseExpirationDate - DateTime.Today).TotalDays);
            }

            LicenseName = LicenseService.LicenseName;
            LicenseSeats = LicenseService.LicenseSeats;
            LicenseSerialNumber = LicenseService.LicenseSerialNumber;
            LicenseExpirationDate = LicenseService.LicenseExpirationDate;
            // Formats the major and minor version numbers from LicenseService into the
            // AboutHeadline resource text.
            HeadLine = string.Format(Resources.AppStrings.AboutHeadline, LicenseService.MajorVersionNumber, LicenseService.MinorVersionNumber);
        }

        public string VersionString 
        {
            
            get
            {
                // Combines the LicenseService version parts with the executing assembly's major,
                // minor and build numbers; nothing raises PropertyChanged for this property, so
                // bindings do not learn of later changes.
                Version addinVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                return string.Format(Resources.AppStrings.VersionString, LicenseService.MajorVersionNumber, LicenseService.MinorVersionNumber,
                    LicenseService.BuildVersionNumber, LicenseService.RevisionVersionNumber, addinVersion.Major, addinVersion.Minor, addinVersion.Build);
            }
        }

        public string Version 
        {  
            get { return _version; }  
            set  
            {  
                // Each setter in this class skips equal values, so PropertyChanged fires only on
                // real changes.
                if (string.Equals(_version, value, StringComparison.Ordinal))
                {
                    return;
                } 

                _version = value;  
                RaisePropertyChanged("Version");  
            }  
        }

        public string LicenseName 
        {  
            get { return _licenseName; }  
            set  
            {
                if (string.Equals(_licenseName, value, StringComparison.Ordinal))
                {
                    return;
                }
 
                _licenseName = value;  
                RaisePropertyChanged("LicenseName");  
            }  
        }

        public int LicenseSeats 
        {  
            get { return _licenseSeats; }  
            set  
            {  
                if (_licenseSeats == value)
                {
                    return;
                }

                _licenseSeats = value;  
                RaisePropertyChanged("LicenseSeats");  
            }  
        }

        public DateTime LicenseExpirationDate
        {
            get { return _licenseExpirationDate; } 
            set
            {
                // The static object.Equals boxes both DateTime values and compares them by value,
                // so an identical date raises nothing.
                if (Equals(_licenseExpirationDate, value))
                {
                    return;
                }

                _licenseExpirationDate = value;
                // The string form is derived from this value, so its notification is raised too,
                // which keeps the bound text in step.
                RaisePropertyChanged("LicenseExpirationDateAsString");
                RaisePropertyChanged("LicenseExpirationDate");  
            }
        }

        public string LicenseExpirationDateAsString
        {  
            get
            {
                // DateTime.MaxValue is shown as a fixed literal instead of a formatted date; any
                // other value uses the current culture's long date format.
                if (LicenseExpirationDate == DateTime.MaxValue)
                    return "Nie";
                else
                    return LicenseExpirationDate.ToLongDateString();
            }  
        }  

        public string LicenseSerialNumber 
        {  
            get { return _licenseSerialNumber; } 
            set  
            {
                if (string.Equals(_licenseSerialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _licenseSerialNumber = value;  
                RaisePropertyChanged("LicenseSerialNumber");  
            }  
        }  

        /// <summary>
        /// Bound visibility flag for the license grid; a key import sets it to true whatever the
        /// trial state.
        /// </summary>
        public bool VisibilityGridLicense 
        {  
            get { return _visibilityGridLicense; }  
            set  
            {
                if (_visibilityGridLicense == value)
                {
                    return;
                }

                _visibilityGridLicense = value;  
                RaisePropertyChanged("VisibilityGridLicense");  
            }  
        }  

        public int DaysRemaining 
        {  
            get { return _daysRemaining; }  
            set
            {  
                if (_daysRemaining == value)
                {
                    return;
                }
                
                _daysRemaining = value;  
                RaisePropertyChanged("DaysRemaining");  
            }  
        }

        public string HeadLine
        {
            get { return _headLine; }
            set
            {
                if (string.Equals(_headLine, value, StringComparison.Ordinal))
                {
                    return;

                }
                _headLine = value;
                RaisePropertyChanged("HeadLine");
            }
        }

        /// <summary>
        /// Repeats the constructor's license loading without the headline; when the trial check
        /// fails, DaysRemaining is not reset, so an earlier count stays.
        /// </summary>
        private void Setup()
        {
            VisibilityGridLicense = !LicenseService.IsTrial;

            if (LicenseService.IsTrial && !LicenseService.IsExpired)
            {
                DaysRemaining = Convert.ToInt32((LicenseService.LicenseExpirationDate - DateTime.Today).TotalDays);
            }

            LicenseName = LicenseService.LicenseName;
            LicenseExpirationDate = LicenseService.LicenseExpirationDate;
            LicenseSeats = LicenseService.LicenseSeats;
            LicenseSerialNumber = LicenseService.LicenseSerialNumber;
        }

        private void LicenseKeyHandler(object obj)
        {
            System.IO.Stream myStream = null;
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            // Set initial dir
            string downloadDir =  System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            // The dialog opens in the Downloads folder under the user profile and lists only .key
            // files.
            openFileDialog1.InitialDirectory = downloadDir;
            openFileDialog1.Filter = "Key files (*.key)|*.key";
            openFileDialog1.FilterIndex = 1;
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // OpenFile opens the chosen file read-only; its stream goes straight to
                    // LicenseService.WriteFile, after which listeners of the license-status event
                    // are notified.
                    if ((myStream = openFileDialog1.OpenFile()) != null)
                    {
                        LicenseService.WriteFile(myStream);
                        
                        LicenseService.OnLicenseStatusChanged(EventArgs.Empty);

                        string notImportedMessage = Resources.AppStrings.LicenseNotImported;
                        const int encryptedMessage = 1;
                        const int readFileMessage = 1;

                        if (readFileMessage == 1)
                        {
                            // Only the name, seats and serial number are refreshed from
                            // LicenseService after the write; the expiration date and days
                            // remaining keep their earlier values.
                            VisibilityGridLicense = true;
                            LicenseName = LicenseService.LicenseName;
                            LicenseSeats = LicenseService.LicenseSeats;
                            LicenseSerialNumber = LicenseService.LicenseSerialNumber;
                        }

                        if (encryptedMessage == 1)
                        {
                            System.Windows.Forms.MessageBox.Show(Resources.AppStrings.LicenseImported, Resources.AppStrings.ProductName);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(notImportedMessage, Resources.AppStrings.ProductName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from opening or writing the file lands here, and its message
                    // is formatted into the CannotReadLicense text.
                    System.Windows.Forms.MessageBox.Show(string.Format(Resources.AppStrings.CannotReadLicense, ex.Message, Resources.AppStrings.ProductName));
                }
            }
        }

        public string SelectedPath 
        {  
            get { return _selectedPath; }  
            set  
            {
                if (string.Equals(_selectedPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedPath = value;  
                RaisePropertyChanged("SelectedPath");  
            }  
        }   
    }
}
