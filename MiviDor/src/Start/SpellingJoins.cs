global using PwaSettings = BrideDor.PritenoSettings;
global using LanguageFilter = MelmeFen.WordHighlights.LanguageFilter;
global using MainRibbonMnu = PRITENOUtils.Common.MainRibbonMnu;
global using BrideDor.Views.PritenoReports.Summary;

// namespaces the Word analysis manager imports that hold no type of their own
namespace BrideDor.Views.PwaReports.Summary
{
}

namespace BrideDor.Experimental
{
}
