/*
 * Collects small add-in helpers and the report catalogue that they and the ribbon menus read. Each
 * Entry pairs a PritenoReport with flags for the hosts that list it and for whether it needs
 * enterprise or the financial switch. GetAvailableReports returns every report whatever these
 * flags say, while the menu builder filters by them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PRITENOServiceShared;

namespace PRITENOUtils
{
    public static class CommonUtils
    {
        /// <summary>True when the add-in runs from a build output folder (a developer's "/bin/" path).</summary>
        public static bool IsDevelopment => (Assembly.GetExecutingAssembly().CodeBase ?? "").Contains("/bin/");

        /// <summary>The reports the add-in can run, in menu order.</summary>
        public static List<PritenoReport> GetAvailableReports()
        {
            // Ignores the host, enterprise and financial flags, so the result includes the
            // house-style and financial reports that the menus may hide.
            return ReportCatalog.Entries.Select(x => x.Report).ToList();
        }

        /// <summary>The version of the calling assembly (the add-in).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentAssemblyVersion()
        {
            // GetCallingAssembly names the assembly of this method's caller. NoInlining stops this
            // method from being inlined into that caller, which would make the result the assembly
            // one call further out.
            return Assembly.GetCallingAssembly().GetName().Version.ToString();
        }

        /// <summary>The character that starts the next query parameter of the url.</summary>
        public static string GetUrlSeparator(string url)
        {
            // A null url counts as empty: "page?b=1" gives "&", while a url with no "?" or a null
            // url gives "?".
            return (url ?? "").Contains("?") ? "&" : "?";
        }
    }

    /// <summary>The report catalogue behind both the settings and the ribbon menus.</summary>
    internal static class ReportCatalog
    {
        internal sealed class Entry
        {
            /// <summary>
            /// Every report is listed for both hosts unless one is turned off; dialogue, summary
            /// and critique pass outlook: false.
            /// </summary>
            public Entry(PritenoReport report, bool word = true, bool outlook = true, bool enterprise = false,
                bool financial = false, string label = null)
            {
                Report = report;
                Word = word;
                Outlook = outlook;
                Enterprise = enterprise;
                Financial = financial;
                Label = label;
            }

            public PritenoReport Report { get; }
            public bool Word { get; }
            public bool Outlook { get; }
            /// <summary>Listed only for enterprise users.</summary>
            public bool Enterprise { get; }
            /// <summary>Listed only where the financial report is switched on.</summary>
            public bool Financial { get; }
            /// <summary>
            /// Extra text copied onto the menu item's label, such as "Premium"; it is null for most
            /// entries.
            /// </summary>
            public string Label { get; }
        }

        /// <summary>
        /// Builds a report with no style restriction (null becomes an empty Styles array) that is
        /// non-premium unless premium is passed.
        /// </summary>
        private static PritenoReport R(string name, string display, string description, int order, string group, bool premium = false) =>
            new PritenoReport(name, display, description, premium, null, order, group);

        /// <summary>
        /// Both lists keep this array order. The Order values rise with it from 10 to 130, and
        /// HouseStyleReport fills 80.
        /// </summary>
        internal static readonly Entry[] Entries =
        {
            new Entry(R("grammar", "Grammar", "Checks spelling, grammar and punctuation.", 10, "Core")),
            new Entry(R("style", "Style", "Finds passive voice, hidden verbs, long sentences and other style issues.", 20, "Core")),
            new Entry(R("repeats", "Repeats", "Finds words and phrases repeated close to each other.", 30, "Repeats")),
            new Entry(R("structure", "Sentence Structure", "Shows how varied your sentence lengths and starts are.", 40, "Structure")),
            new Entry(R("readability", "Readability", "Scores how easy the text is to read.", 50, "Readability")),
            new Entry(R("consistency", "Consistency", "Finds inconsistent spelling, hyphenation and capitalization.", 60, "Consistency")),
            new Entry(R("dialogue", "Dialogue", "Checks dialogue tags and how much dialogue there is.", 70, "Fiction"), outlook: false),
            new Entry(new HouseStyleReport(), enterprise: true),
            new Entry(R("financial", "Financial Terms", "Checks financial terms and figures.", 90, "Others"), financial: true, label: "Finance"),
            new Entry(R("plagiarism", "Plagiarism", "Compares the text with published sources.", 100, "Plagiarism", true), label: "Premium"),
            new Entry(R("combo", "Combo", "Runs the reports you chose in the settings together.", 110, "Others")),
            new Entry(R("summary", "Summary", "Summarizes the document's scores and issues.", 120, "Others"), outlook: false),
            new Entry(R("critique", "Critique", "Gives feedback on a chapter or story as a whole.", 130, "Others", true), outlook: false, label: "Premium"),
        };
    }
}
