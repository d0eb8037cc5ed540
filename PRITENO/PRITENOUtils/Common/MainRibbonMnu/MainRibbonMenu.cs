using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace PRITENOUtils.Common.MainRibbonMnu
{
    /// <summary>The action a ribbon menu item runs. NoAction (the default) runs the reports named by the item.</summary>
    public enum EnumMainRibbonActions
    {
        NoAction = 0,
        RefreshReport,
        DOWRITE_SUMMARY,
        CRITIQUE,
        WORD_CLOUD,
        REPORT_INSPIRATION,
        [System.Obsolete("Use REPORT_INSPIRATION")]
        INSPIRATION_SKETCH = REPORT_INSPIRATION,
        Summary2N,
        SummationReport2n,
        CreateWordCloud,
    }

    /// <summary>A button of the report menus: id is the tag the action runs, group the ribbon group it goes in.</summary>
    public class MainRibbonMenuDynItem
    {
        public string id { get; set; }
        public string name { get; set; }
        public string title { get; set; }
        public string label { get; set; }
        public string group { get; set; }
    }

    public static class MainRibbonMenuUtil
    {
        private static readonly (string id, string name, string title)[] _popularDocumentTypes =
        {
            ("blog-post", "Blog Post", "Ideas to develop a blog post"),
            ("essay", "Essay", "Ideas to develop an essay"),
            ("short-story", "Short Story", "Ideas to develop a short story"),
            ("novel-chapter", "Novel Chapter", "Ideas to develop a novel chapter"),
            ("cover-letter", "Cover Letter", "Ideas to develop a cover letter"),
        };

        /// <summary>
        /// The report buttons of the menus, in catalogue order: enterprise-only reports only for an
        /// enterprise user, the financial report only where it is switched on, and only the reports of
        /// the host that asks (Word, Outlook).
        /// </summary>
        public static List<MainRibbonMenuDynItem> GetDynMenuItems(bool isEnterprise, bool showFinancialReport, bool isWord, bool isOutlook)
        {
            return ReportCatalog.Entries
                .Where(x => (x.Word && isWord) || (x.Outlook && isOutlook))
                .Where(x => !x.Enterprise || isEnterprise)
                .Where(x => !x.Financial || showFinancialReport)
                .Select(x => new MainRibbonMenuDynItem
                {
                    id = x.Report.Name,
                    name = x.Report.DisplayName,
                    title = x.Report.Description,
                    label = x.Label,
                    group = x.Report.Group,
                })
                .ToList();
        }

        /// <summary>The popular document types offered in the inspiration menus; id is the inspiration mode.</summary>
        public static List<MainRibbonMenuDynItem> GetInspirationMenuItems()
        {
            return _popularDocumentTypes
                .Select(x => new MainRibbonMenuDynItem { id = x.id, name = x.name, title = x.title, group = "Inspiration" })
                .ToList();
        }

        /// <summary>A ribbon image embedded in this assembly (Images/, or Images/White/ for dark themes); null if there is none.</summary>
        public static Image LoadImageFromResource(string imageName, bool isWhite)
        {
            var assembly = typeof(MainRibbonMenuUtil).Assembly;
            var resourceName = "PRITENOUtils.Images." + (isWhite ? "White." : "") + imageName;
            var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null && isWhite)
            {
                stream = assembly.GetManifestResourceStream("PRITENOUtils.Images." + imageName);
            }

            return stream == null ? null : Image.FromStream(stream);
        }
    }
}
