using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BrideDor
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [GeneratedCode("PropertyChanged.Fody", "3.4.0.0")]
    [DebuggerNonUserCode]
    internal static class PropertyChangedEventArgsCache
    {
        internal static readonly PropertyChangedEventArgs ActualNoAutoUpdate = new PropertyChangedEventArgs("ActualNoAutoUpdate");
        
        internal static readonly PropertyChangedEventArgs AllowAutoUpdate = new PropertyChangedEventArgs("AllowAutoUpdate");
        
        internal static readonly PropertyChangedEventArgs ApiBasePath = new PropertyChangedEventArgs("ApiBasePath");
        
        internal static readonly PropertyChangedEventArgs ApiBasePathOverride = new PropertyChangedEventArgs("ApiBasePathOverride");
        
        internal static readonly PropertyChangedEventArgs AutoStartRealtimeOutlook = new PropertyChangedEventArgs("AutoStartRealtimeOutlook");
        
        internal static readonly PropertyChangedEventArgs AutoStartRealtimeWord = new PropertyChangedEventArgs("AutoStartRealtimeWord");
        
        internal static readonly PropertyChangedEventArgs ExcludedRealtimeCategories = new PropertyChangedEventArgs("ExcludedRealtimeCategories");
        
        internal static readonly PropertyChangedEventArgs ExperimentOverrides = new PropertyChangedEventArgs("ExperimentOverrides");
        
        internal static readonly PropertyChangedEventArgs FeatureOverrides = new PropertyChangedEventArgs("FeatureOverrides");
        
        internal static readonly PropertyChangedEventArgs HasAccount = new PropertyChangedEventArgs("HasAccount");
        
        internal static readonly PropertyChangedEventArgs IsEnterprise = new PropertyChangedEventArgs("IsEnterprise");
        
        internal static readonly PropertyChangedEventArgs IsFirstLoad = new PropertyChangedEventArgs("IsFirstLoad");
        
        internal static readonly PropertyChangedEventArgs IsJumpToNextInCategory = new PropertyChangedEventArgs("IsJumpToNextInCategory");
        
        internal static readonly PropertyChangedEventArgs LastUsedRephraseModel = new PropertyChangedEventArgs("LastUsedRephraseModel");
        
        internal static readonly PropertyChangedEventArgs LicenceCode = new PropertyChangedEventArgs("LicenceCode");
        
        internal static readonly PropertyChangedEventArgs ManualProxyUrl = new PropertyChangedEventArgs("ManualProxyUrl");
        
        internal static readonly PropertyChangedEventArgs NoAutoUpdate = new PropertyChangedEventArgs("NoAutoUpdate");
        
        internal static readonly PropertyChangedEventArgs Port = new PropertyChangedEventArgs("Port");
        
        internal static readonly PropertyChangedEventArgs ProxyAuthenticate = new PropertyChangedEventArgs("ProxyAuthenticate");
        
        internal static readonly PropertyChangedEventArgs ProxyDomain = new PropertyChangedEventArgs("ProxyDomain");
        
        internal static readonly PropertyChangedEventArgs ProxyPassword = new PropertyChangedEventArgs("ProxyPassword");
        
        internal static readonly PropertyChangedEventArgs ProxyServer = new PropertyChangedEventArgs("ProxyServer");
        
        internal static readonly PropertyChangedEventArgs ProxyType = new PropertyChangedEventArgs("ProxyType");
        
        internal static readonly PropertyChangedEventArgs ProxyUserName = new PropertyChangedEventArgs("ProxyUserName");
        
        internal static readonly PropertyChangedEventArgs PwaServiceBasePath = new PropertyChangedEventArgs("PwaServiceBasePath");
        
        internal static readonly PropertyChangedEventArgs PwaServiceBasePathOverride = new PropertyChangedEventArgs("PwaServiceBasePathOverride");
        
        internal static readonly PropertyChangedEventArgs PwaWebsitePath = new PropertyChangedEventArgs("PwaWebsitePath");
        
        internal static readonly PropertyChangedEventArgs PwaWebsitePathOverride = new PropertyChangedEventArgs("PwaWebsitePathOverride");
        
        internal static readonly PropertyChangedEventArgs RephraseOn = new PropertyChangedEventArgs("RephraseOn");
        
        internal static readonly PropertyChangedEventArgs RestrictedReports = new PropertyChangedEventArgs("RestrictedReports");
        
        internal static readonly PropertyChangedEventArgs SessionId = new PropertyChangedEventArgs("SessionId");
        
        internal static readonly PropertyChangedEventArgs SessionName = new PropertyChangedEventArgs("SessionName");
        
        internal static readonly PropertyChangedEventArgs ShowCorrectionPopup = new PropertyChangedEventArgs("ShowCorrectionPopup");
        
        internal static readonly PropertyChangedEventArgs ShowFinancialReport = new PropertyChangedEventArgs("ShowFinancialReport");
        
        internal static readonly PropertyChangedEventArgs ShowReportsPanelMessage = new PropertyChangedEventArgs("ShowReportsPanelMessage");
        
        internal static readonly PropertyChangedEventArgs ShowStoryEditPanelMessage = new PropertyChangedEventArgs("ShowStoryEditPanelMessage");
        
        internal static readonly PropertyChangedEventArgs SparksOn = new PropertyChangedEventArgs("SparksOn");
        
        internal static readonly PropertyChangedEventArgs SuppressPromotionsUntil = new PropertyChangedEventArgs("SuppressPromotionsUntil");
        
        internal static readonly PropertyChangedEventArgs TextExpansionOn = new PropertyChangedEventArgs("TextExpansionOn");
        
        internal static readonly PropertyChangedEventArgs WritingStyle = new PropertyChangedEventArgs("WritingStyle");
    }
}
