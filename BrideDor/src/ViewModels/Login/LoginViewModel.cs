using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using BrideDor.PwaService;
using TelroRia.SDK.Model;
using MelmeFen.Utils;

namespace BrideDor.ViewModels.Login
{
    public class LoginViewModel : ViewModelBase
    {
        private const string SessionIdCookie = "sessionId";
        private const string SessionNameCookie = "sessionName";
        private const string UserDetailsCookie = "userdetails";
		private readonly PwaSettings _settings;
		private readonly IPwaService _pwaService;


		private Dictionary<string, string> _cookies = new Dictionary<string, string>();

		public string LoginUrl
		{
			get { return PwaSettings.Instance.PwaWebsitePath + @"en/applogin/login"; }
		}

		public LoginViewModel(IPwaService pwaService)
		{
			_settings = PwaSettings.Instance;
			_pwaService = pwaService;
		}

        /// <summary>
        /// Checks the present cookies for a logged in session ID and a serialized user object
        /// </summary>
        /// <param name="docCookies"></param>
        /// <returns></returns>
        public AppUserDetails CheckLogin(string docCookies)
        {
            ParseCookie(docCookies);
            var user = GetUserDetails();

            if (user == null) return null;

            var sessionId = GetLongValue(GetCookieValueIfContainsKey(SessionIdCookie));
            var sessionName = GetCookieValueIfContainsKey(SessionNameCookie);

            _settings.SessionId = sessionId;
            _settings.SessionName = sessionName;
            _settings.Email = user.Email;
            _settings.HasAccount = true;
            _settings.IsFirstLoad = false;
            _settings.Save();

            return user;
        }

		/// <summary>
		/// Checks if the user has an active license
		/// </summary>
		/// <returns></returns>
		public async Task<string> CheckLicence()
		{
			try
			{
			    return await Task.Run(() =>
			    {
			        bool isApiAvailable;
			        var response = _pwaService.ValidLicence(_settings, out isApiAvailable);
			        if (response.IsValid == true)
			        {
			            _settings.LicenceCode = response.LicenceCode;
			            _settings.Save();
			        }
					return response.LicenceCode;

			    });
			}
			catch (Exception e)
			{
				e.LogException("Checking licence");
				return null;
			}
			
		}

        /// <summary>
        /// Parses the given cookies and stores them to later retrieval in a dictionary
        /// </summary>
        /// <param name="cookies"></param>
        private void ParseCookie(string cookies)
        {
            _cookies.Clear();

            if (string.IsNullOrEmpty(cookies)) return;

            _cookies = cookies.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split(new[] { '=' }, 2))
                .Where(split => split.Length == 2)
                .GroupBy(split => split[0].Trim())
                .ToDictionary(group => group.Key, group => group.First()[1].Trim());
        }

        /// <summary>
        /// Gets the value for the user details cookie and tries to deserialize the object into an AppUserDetails object
        /// </summary>
        /// <returns>Returns a deserialized AppUserDetails object if the user details were present and parsing was successfull</returns>
        private AppUserDetails GetUserDetails()
        {
            var json = GetCookieValue(UserDetailsCookie);

            if (string.IsNullOrEmpty(json)) return null;

            try
            {
                return JsonConvert.DeserializeObject<AppUserDetails>(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Checks the dictionary for the given key and returns the stored value.
        /// </summary>
        /// <param name="cookieName">Name of the cookie</param>
        /// <returns>The cookie value if it was found</returns>
        private string GetCookieValue(string cookieName)
        {
            if (_cookies.ContainsKey(cookieName))
                return _cookies[cookieName];

            return null;
        }

        /// <summary>
        /// Checks if a key exists in the dictionary.
        /// Partial key matches are supported
        /// </summary>
        /// <param name="cookieName"></param>
        /// <returns></returns>
        private string GetCookieValueIfContainsKey(string cookieName)
        {
            var pair = _cookies.FirstOrDefault(kvp => kvp.Key.IndexOf(cookieName) > -1);
            if (pair.Equals(default(KeyValuePair<string, string>))) return null;

            return pair.Value;
        }

        private long GetLongValue(string value)
        {
            long parsed;
            return long.TryParse(value, out parsed) ? parsed : 0;
        }
    }
}
