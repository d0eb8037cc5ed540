/*
 * Opens a browser sign-in page tagged with a random per-instance key, then polls the service every
 * three seconds on a background task for a licence code linked to that key. The first non-empty
 * reply goes to the callback and brings the application's first window forward; Dispose stops the
 * loop at its next check.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace BrideDor.Utils
{
    public class LicenceFetcher : IDisposable
    {
        /// <summary>
        /// Fixed per instance, so the page and the poll share one key.
        /// </summary>
        private readonly Guid _accessKey = Guid.NewGuid();
        private bool _stopFetching;
        private bool _isFetching;

        public void FetchLicence(Action<string> onLicence )
        {
            var page = $"{PritenoSettings.Instance.PritenoServiceBasePath}/Account/login2?returnUrl=/en/Account/ConfirmAppAccess?key={_accessKey}";
            var psi = new ProcessStartInfo(page);
            Process.Start(psi);
            
            // The browser opens on every call, but once a poll loop is running a second one is not
            // started.
            if (_isFetching)
            {
                return;
            }

            try
            {
                Task.Run(async () =>
                {
                    while (!_stopFetching)
                    {
                        _isFetching = true;

                        try
                        {
                            var client = new HttpClient();
                            var response = await client.GetAsync($"{PritenoSettings.Instance.PritenoServiceBasePath}/Account/GetLicenceCodeFromKey?key={_accessKey}");
                            if (response.IsSuccessStatusCode)
                            {
                                var content = await response.Content.ReadAsStringAsync();
                                if (!string.IsNullOrWhiteSpace(content))
                                {
                                    // Runs on a thread-pool thread, not the UI thread; only the
                                    // window activation is marshalled to the dispatcher.
                                    onLicence.Invoke(content);

                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        var window = Application.Current.Windows.Cast<Window>().FirstOrDefault();
                                        window?.Activate();
                                    }));
                                }

                                // Any success status ends polling, even with an empty body;
                                // exceptions and non-success codes retry after the delay.
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }

                        await Task.Delay(3000);
                    }
                });
            }
            catch
            {
                // ignored
            }
        }

        public void Dispose()
        {
            _stopFetching = true;
        }
    }
}
