using TelroRia.SDK.Model;
using System;

namespace BrideDor.PwaService;

public interface IPwaService
{
    Action<string> OnError { set; get; }

    LicenceValidateResponse ValidLicence(PwaSettings settings, out bool unknown);

    string HelpUrl { get; }

    string DictionaryUrl { get; }

    string StyleGuidesUrl { get; }

    string AnalysisSettingsUrl { get; }

    string SubscriptionInfoUrl { get; }

    /// <summary>
    /// The link url for the term explanation in the dictionary search page
    /// </summary>
    string TermPageUrl { get; }

    void SendLogs(string text);

    string GetUserName();

    AuthResponse AuthenticateEnterprise();

    string GetHelpPage(string url);
}
