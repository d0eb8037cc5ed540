/*
 * Settings the account, report and popup screens read and write, beside those of PritenoSettings.cs:
 * stored values raise change notifications like the others; the addresses are pages of the website.
 */
#nullable enable

using System;
using System.Linq;
using Newtonsoft.Json;
using MelmeFen;
using PRITENOServiceShared;

namespace BrideDor
{
    public partial class PritenoSettings
    {
        private string? _email;
        private string? _disabledReports;
        private bool _showStructure = true;
        private bool _clearMarkings;

        public string? Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal)) return;
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        /// <summary>Comma-separated names of the reports the user switched off.</summary>
        public string? DisabledReports
        {
            get => _disabledReports;
            set
            {
                if (string.Equals(_disabledReports, value, StringComparison.Ordinal)) return;
                _disabledReports = value;
                OnPropertyChanged(nameof(DisabledReports));
            }
        }

        public bool ShowStructure
        {
            get => _showStructure;
            set
            {
                if (_showStructure == value) return;
                _showStructure = value;
                OnPropertyChanged(nameof(ShowStructure));
            }
        }

        public bool ClearMarkings
        {
            get => _clearMarkings;
            set
            {
                if (_clearMarkings == value) return;
                _clearMarkings = value;
                OnPropertyChanged(nameof(ClearMarkings));
            }
        }

        /// <summary>The popup window is the correction popup.</summary>
        [JsonIgnore]
        public bool ShowPopupWindow
        {
            get => ShowCorrectionPopup;
            set => ShowCorrectionPopup = value;
        }

        [JsonIgnore]
        public PRITENOProduct Product => PritenoConfig.Product;

        [JsonIgnore]
        public string RequestTrialAddress => GetWebsiteUrl("en/Appclick/RequestTrial?app=" + PritenoConfig.Product + "&id=en");

        [JsonIgnore]
        public string RenewalAddress => GetWebsiteUrl("en/pricing");

        [JsonIgnore]
        public string ContactAddress => GetWebsiteUrl("en/contact");

        public bool IsDisabledReport(string reportName)
        {
            return (DisabledReports ?? "").Split(',').Contains(reportName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Takes every stored value of the other settings, as saving and reloading would.</summary>
        public void CopyFrom(PritenoSettings other)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(other, SerializationSettings), this, SerializationSettings);
        }
    }
}
