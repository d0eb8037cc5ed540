/*
 * Builds the sidebar view model from an analysis response. Each summary item across every summary
 * becomes a top-level item with an optional graph and with sub-items that take over the matching
 * document tags. The first summary supplies the report title and description. A separate entry
 * point builds a sidebar holding one fixed error message for a failed request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BrideDor.Logging;
using BrideDor.PritenoService;
using BrideDor.ViewModels;
using BrideDor.ViewModels.Sidebar;
using MelmeFen.HighlightsOverlay;
using MelmeFen.ViewModels.Tags;
using TelroRia.SDK.Model;

namespace BrideDor.Utils
{
    public class SidebarViewModelBuilder
    {
        public static SidebarViewModel SidebarRebuildViewModel(
            AnalysisViewModelBase analysisViewModel,
            TextAnalysisResponse response, ICommand cmdCancelCurrentOperation, bool canScrollIntoView, List<DocTagViewModel> docTags,
            IOverlaidWindow window, bool initiatedFromRealtime )
        {
            SidebarViewModel result = new SidebarViewModel(analysisViewModel, initiatedFromRealtime)
            {
                IsMultipleSubItemsAllowed = false
            };
           
            // The purchase banner shows for non-premium users unless the first summary's report is
            // plagiarism; with no summaries the name is null and the banner shows.
            result.ShowPurchaseNotification = AuthenticationService.Current.User.IsPremium == false && response.Summaries?.FirstOrDefault()?.ReportName != "plagiarism";
            
            // Summaries are read in order, so top-level items appear summary by summary, each in
            // its own item order.
            var summaryList = response?.Summaries;
            if (summaryList != null)
            {
                foreach(var summary in summaryList)
                    RebuildSummary(result, summary, response, canScrollIntoView, docTags, window);

                // Title and description come from the first summary only, even when several are
                // present.
                RebuildReportDescription(result, summaryList.FirstOrDefault(), response);
            }

            result.CmdCancelCurrentOperation = cmdCancelCurrentOperation;
            return result;
        }

        private static void RebuildSummary(SidebarViewModel sidebarVM, ExternalAnalysisSummary summary,
            TextAnalysisResponse response, bool canScrollIntoView, List<DocTagViewModel> docTags, IOverlaidWindow window)
        {
            // A null summary or item list contributes nothing.
            foreach (var summaryItem in summary?.SummaryItems ?? new List<ExternalAnalysisSummaryItem>())
            {
                RebuildSummaryItem( summaryItem, sidebarVM, summary, response, canScrollIntoView, docTags, window);
            }
        }

        private static void RebuildSummaryItem(ExternalAnalysisSummaryItem summaryItem, SidebarViewModel sidebarVM, ExternalAnalysisSummary summary,
            TextAnalysisResponse response, bool canScrollIntoView, List<DocTagViewModel> docTags, IOverlaidWindow window)
        {
            // IsPositive maps Positive to true, Negative to false and any other value to null.
            SidebarItemViewModel topLevelItem = new SidebarItemViewModel()
            {
                ParentViewModel = sidebarVM,
                Text = summaryItem.Text,
                IsPositive = summaryItem.IsPositive switch
                {
                    ExternalAnalysisSummaryItem.IsPositiveEnum.Positive => true,
                    ExternalAnalysisSummaryItem.IsPositiveEnum.Negative => false,
                    _ => null
                },
               
                Category = summaryItem.CategoryName
                
            };

            RebuildSummaryItemGraph(topLevelItem, summaryItem, sidebarVM, summary, response, canScrollIntoView);

            foreach (var subItem in summaryItem?.SubItems ?? new List<ExternalAnalysisSummarySubItem>())
            {
                if (IsEmpty(subItem))
                    continue;

                RebuildSubItem( subItem, topLevelItem, sidebarVM, docTags, window);
            }

            // Added to the sidebar only after its graph and sub-items are complete.
            sidebarVM.Items.Add(topLevelItem);
        }

        /// <summary>
        /// The end index is inclusive: text "hello world" with start 6 and end 10 gives length 5,
        /// "world". Null text gives an empty string.
        /// </summary>
        private static string GetErroneusWord( string text, int start, int end )
        {
            return text?.Substring(start, 1 + (end - start)) ?? "";
        }

        private static void RebuildSubItem(ExternalAnalysisSummarySubItem summarySubItem, SidebarItemViewModel topLevelItem,
            SidebarViewModel sidebarVM, List<DocTagViewModel> docTags, IOverlaidWindow window)
        {
            // TagIds is copied into a new collection, so later edits do not touch the response
            // model.
            SidebarSubItemViewModel result = new SidebarSubItemViewModel(summarySubItem, window)
            {
                ParentGlobal = sidebarVM,
                Text = GetTextWithoutCount(summarySubItem),
                TagIds = new System.Collections.ObjectModel.ObservableCollection<string>(summarySubItem.TagIds ?? new List<string>())
            };

            // Matching tags keep the order of docTags, not of TagIds; the hint comes from the
            // first match, or is null when none match.
            var cTags = docTags.Where(x => summarySubItem?.TagIds?.Contains(x.Id) == true).ToList();
            result.Hint = cTags?.FirstOrDefault()?.Hint;

            foreach (var cTag in cTags)
            {
                var systag = RebuildSubItemTag( result, cTag );
                result.Tags.Add(systag);
            }

            // Counted once here; InitialNumberOfTags keeps the starting count, and CurrentTag
            // starts at the first tag or null.
            result.IsSuggestion = result.Tags.Any(x => x.CurrentSuggestion != null);
            result.CurrentTag = result.Tags?.FirstOrDefault();
            result.InitialNumberOfTags = result.Tags.Count;
            topLevelItem.AddSubItem(result);
        }

        /// <summary>
        /// Mutates the shared document tag: it is re-parented to this sub-item and registered
        /// there, so a tag listed under several sub-items ends up owned by the last one built.
        /// </summary>
        private static DocTagViewModel RebuildSubItemTag(SidebarSubItemViewModel sub, DocTagViewModel cTag)
        {
            cTag.ParentViewModel = sub;
            cTag.ParentViewModel?.RegisterTag(cTag);
            return cTag;
        }

        private static void RebuildSummaryItemGraph(SidebarItemViewModel topLevelItem, ExternalAnalysisSummaryItem summaryItem,
            SidebarViewModel sidebarVM, ExternalAnalysisSummary summary, TextAnalysisResponse response, bool canScrollIntoView)
        {
            // Items without a graph keep a null Graph.
            if (null != summaryItem.Graph && topLevelItem != null)
            {
                topLevelItem.Graph = new SidebarItemGraphViewModel(topLevelItem);
                topLevelItem.Graph.Name = summaryItem.Graph.Name;
                topLevelItem.Graph.Values = new System.Collections.ObjectModel.ObservableCollection<SidebarItemGraphSlotViewModel>();

                foreach (var graphSlot in (summaryItem.Graph?.Items ?? new List<ExternalAnalysisSummaryGraphItem>()))
                {
                    // A slot with a missing Length gets the value 0.
                    var item = new SidebarItemGraphSlotViewModel(canScrollIntoView, topLevelItem.Graph)
                    {
                        Label = graphSlot.Label,
                        Value = graphSlot.Length.GetValueOrDefault(),
                        ColorCode = graphSlot.Color,
                        TagId = graphSlot.Id,
                        SubCategory = graphSlot.SubCategory
                    };
                    topLevelItem.Graph.Values.Add(item);
                }
            }
        }

        private static void RebuildReportDescription(SidebarViewModel sidebarVM, ExternalAnalysisSummary summary, TextAnalysisResponse response)
        {
            if (summary == null)
                return;

            sidebarVM.ReportTitle = summary.ReportDisplayName;
            sidebarVM.ReportDescription = EnsureEndWithFullStop(summary.ReportDescription);
        }

        /// <summary>
        /// Null, empty or whitespace input is returned unchanged; "Checks tone" becomes "Checks
        /// tone." and "Done." stays as is.
        /// </summary>
        private static string EnsureEndWithFullStop(string s)
        {
            if (string.IsNullOrWhiteSpace(s) || s.EndsWith("."))
                return s;

            return s + ".";
        }

        /// <summary>
        /// For tagged sub-items the text is cut at its last '(', so "Passive voice (3)" gives
        /// "Passive voice " with the trailing space kept. Untagged text is returned whole, and null
        /// becomes an empty string.
        /// </summary>
        private static string GetTextWithoutCount(ExternalAnalysisSummarySubItem subItem)
        {
            if (subItem.TagIds?.Count > 0)
            {
                string s = subItem.Text;
                if (!string.IsNullOrEmpty(s))
                {
                    int first = s.LastIndexOf('(');
                    if (first >= 0)
                    {
                        return s.Substring(0, first);
                    }
                    return s;
                }
            }
            return subItem.Text ?? "";
        }

        /// <summary>
        /// Used when the analysis failed: the sidebar gets the fixed title and one collapsed,
        /// neutral item with a connectivity and licence message, plus the cancel command.
        /// </summary>
        internal static SidebarViewModel SidebarRebuildViewModelFromException(AnalysisViewModelBase analysisViewModel, ICommand cmdCancelCurrentOperation, bool initiatedFromRealtime)
        {
            SidebarViewModel result = new SidebarViewModel(analysisViewModel, initiatedFromRealtime)
            {
                ReportTitle = "Writing Analysis",
                IsMultipleSubItemsAllowed = false
            };

            var sidebarItem = new SidebarItemViewModel
            {
                ParentViewModel = result,
                IsPositive = null,
                Text =
                    "There was a problem validating the request. Please check that you have Internet access and a valid license for this report.",
                IsExpanded = false
            };

            result.Items.Add( sidebarItem );

            result.CmdCancelCurrentOperation = cmdCancelCurrentOperation;

            return result;
        }
        
        /// <summary>
        /// Empty means no tag ids and no text, suggestion category, sub-category or search term;
        /// any one of them keeps the sub-item.
        /// </summary>
        private static bool IsEmpty(ExternalAnalysisSummarySubItem subItem)
        {
            return (subItem.TagIds==null || subItem.TagIds.Count==0) && 
                   string.IsNullOrEmpty(subItem.Text) && string.IsNullOrEmpty(subItem.SuggestionCategory) &&
                   string.IsNullOrEmpty(subItem.SubCategory) &&
                   string.IsNullOrEmpty(subItem.SearchTerm);
        }
    }
}
