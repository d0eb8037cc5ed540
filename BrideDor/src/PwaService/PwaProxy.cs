/*
 * Builds the web proxy used by the API clients and raw web requests from the stored proxy
 * settings. This happens once, when the single instance is first requested. DefaultProxy tells
 * callers to leave the system proxy alone; otherwise Proxy, which may be null, replaces it. A
 * manual proxy URL is treated as a proxy auto-config script and resolved through WinHTTP for a
 * fixed destination. Settings changed later are not picked up, because setup runs only in the
 * constructor.
 */
using PRITENOUtils.Priteno;
using System;
using System.Net;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Networking.WinHttp;
using static Windows.Win32.Networking.WinHttp.WINHTTP_ACCESS_TYPE;
using static Windows.Win32.Networking.WinHttp.WINHTTP_AUTOPROXY_FLAGS;
using static Windows.Win32.Networking.WinHttp.WINHTTP_AUTO_DETECT_TYPE_FLAGS;
using PRITENOOfficeMonitor;

namespace BrideDor.PwaService
{
    class PwaProxy
    {
        public WebProxy Proxy { get;  private set; }

        static PwaProxy _instance;

        public bool DefaultProxy { get; private set; }

        internal static PwaProxy Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PwaProxy();
                }    
                return _instance;
            }
        }

        private readonly AESEncrypt _sec = new ();

        private PwaProxy()
        {
           SetupProxy(PwaSettings.Instance);
           
        }

        private void SetupProxy(PwaSettings settings)
        {
            try
            {
                // Reset before the switch so that only AutoDetect turns it on.
                DefaultProxy = false;
                switch (settings.ProxyType)
                {
                    case ProxyType.None:
                        Proxy = null;
                        break;
                    case ProxyType.ManualUrl:
                        try
                        {
                            // If WinHTTP finds no proxy the helper returns null, building the Uri throws,
                            // the error is logged and Proxy stays null.
                            string pacProxy = GetProxyForUrlUsingPac("https://destination.example", settings.ManualProxyUrl);
                            Proxy = new WebProxy(new Uri(pacProxy.Contains("://") ? pacProxy : "http://" + pacProxy));
                        }
                        catch(Exception e)
                        {
                            GlobalExceptionHandler.LogError(e, "Trying to set the manual proxy.");
                        }
                        break;
                    case ProxyType.AutoDetect:
                        Proxy = null;
                        DefaultProxy = true;
                        break;
                    case ProxyType.Manual:
                        // Server and port are joined as host:port; for example, a server name and
                        // port 8080 give name:8080.
                        Proxy = new WebProxy($"{settings.ProxyServer}:{settings.Port}");
                        break;
                }

                // Credentials apply only to a proxy this class created, since AutoDetect and None
                // leave nothing to attach them to. The stored password is decrypted here.
                if (settings.ProxyAuthenticate && Proxy != null)
                {
                    Proxy.Credentials = new NetworkCredential(settings.ProxyUserName, _sec.Decrypt(settings.ProxyPassword),
                        settings.ProxyDomain);
                }
            }
            catch (Exception e)
            {
                GlobalExceptionHandler.LogError(e, "Setting up proxy server");
            }
        }

        private unsafe static string GetProxyForUrlUsingPac(string DestinationUrl, string PacUri)
        {
            var handle = PInvoke.WinHttpOpen("User", WINHTTP_ACCESS_TYPE_DEFAULT_PROXY, null, null,0);

            WINHTTP_AUTOPROXY_OPTIONS AutoProxyOptions = new();
            WINHTTP_PROXY_INFO ProxyInfo = new();

            AutoProxyOptions.dwFlags = WINHTTP_AUTOPROXY_CONFIG_URL;
            AutoProxyOptions.dwAutoDetectFlags = WINHTTP_AUTO_DETECT_TYPE_DHCP | WINHTTP_AUTO_DETECT_TYPE_DNS_A;
            bool result;
            // The string is pinned so the pointer kept in the options stays valid for the
            // WinHttpGetProxyForUrl call; it must not be used after the block.
            fixed (char* url = PacUri)
            {
                AutoProxyOptions.lpszAutoConfigUrl = url;
                result = PInvoke.WinHttpGetProxyForUrl(handle,
                    DestinationUrl,ref AutoProxyOptions,ref ProxyInfo);
            }
            
            int lastError = Marshal.GetLastWin32Error();
            PInvoke.WinHttpCloseHandle(handle);

            if (result)
            {
                // On success lpszProxy points to a null-terminated proxy list, which is copied
                // into a managed string.
                return new string((char*)ProxyInfo.lpszProxy.Value);
            }
            else
            {
                Console.WriteLine("Error: {0}", lastError);
            }
            return null;           
        }

    }
}
