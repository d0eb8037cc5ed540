/*
 * Holds one lazily created instance whose lookup table is built once and only read afterwards.
 */
using System;
using System.Collections.Generic;
using PRITENOUtils.Common.MainRibbonMnu;

namespace PRITENOUtils.Common
{
    /// <summary>Maps a menu item's id to the action that runs it; any other id is a report run by name.</summary>
    public class MenuActionsManager
    {
        private static readonly Lazy<MenuActionsManager> _instance = new Lazy<MenuActionsManager>(() => new MenuActionsManager());

        /// <summary>
        /// Keys match regardless of case, so "Summary" and "SUMMARY" both give DOWRITE_SUMMARY.
        /// </summary>
        private readonly Dictionary<string, EnumMainRibbonActions> _actions =
            new Dictionary<string, EnumMainRibbonActions>(StringComparer.OrdinalIgnoreCase)
            {
                ["summary"] = EnumMainRibbonActions.DOWRITE_SUMMARY,
                ["critique"] = EnumMainRibbonActions.CRITIQUE,
                ["wordcloud"] = EnumMainRibbonActions.WORD_CLOUD,
                ["inspiration"] = EnumMainRibbonActions.REPORT_INSPIRATION,
            };

        public static MenuActionsManager Instance => _instance.Value;

        public EnumMainRibbonActions GetActionByName(string name)
        {
            // The null check is needed because Dictionary.TryGetValue throws on a null key. Null
            // and unknown ids both give NoAction, so "grammar", for example, runs as a report.
            return name != null && _actions.TryGetValue(name, out var action) ? action : EnumMainRibbonActions.NoAction;
        }
    }
}
