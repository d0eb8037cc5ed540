/*
 * Produces, as a string, the Office customUI XML that Outlook asks for per ribbon ID, or null for
 * a ribbon ID it does not handle. Build picks the tabs for the ribbon, and MainTab assembles the
 * add-in tab from fixed groups plus report groups read from MainRibbonMenuUtil. Group and Button
 * supply the shared attributes, so every button gets the same image callback and large size and,
 * unless told otherwise, the HasDocument enable check. The attribute values are callback names
 * that Office resolves against the ribbon class when it loads.
 */
using System.Linq;
using System.Xml.Linq;
using PRITENOUtils.Common.MainRibbonMnu;

namespace PRITENOAddInHelpers
{
    /// <summary>
    /// Builds the Outlook ribbon XML: the add-in tab of the compose window (realtime, report groups,
    /// word cloud, settings, feedback), a realtime button on the message tab, and the explorer's buttons
    /// for inline replies. The callbacks are the public methods of the Outlook ribbon class.
    /// </summary>
    public class CustomUIBuilder
    {
        /// <summary>
        /// Every element is created in this namespace, the 2009 customUI schema, so the written
        /// root element declares it.
        /// </summary>
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/office/2009/07/customui";

        public string Build(string ribbonID)
        {
            XElement[] tabs;
            switch (ribbonID)
            {
                // The compose window adds a group to the built-in message tab, addressed through
                // idMso rather than id, and also gets the add-in's own tab.
                case "Microsoft.Outlook.Mail.Compose":
                    tabs = new[]
                    {
                        new XElement(Ns + "tab", new XAttribute("idMso", "TabNewMailMessage"),
                            Group("RealtimeGroupTabHome", null,
                                Button("ToggleRealTimeButtonTabHome", null, "ToggleRealTime", dynamicLabel: "GetToggleRealTimeLabel"))
                                .WithAttribute("getLabel", "GetRibbonLabel")),
                        MainTab(),
                    };
                    break;
                case "Microsoft.Outlook.Explorer":
                    tabs = new[]
                    {
                        new XElement(Ns + "tab", new XAttribute("idMso", "TabMail"),
                            Group("AddInGroupL", null,
                                Button("ToggleRealTimeButtonL", null, "ToggleRealTime", dynamicLabel: "GetToggleRealTimeLabel"),
                                Button("SettingsButtonL", "Settings", "ShowSettingsWindow", needsDocument: false),
                                Button("SendFeedbackButtonL", "Send Feedback", "SendFeedback", needsDocument: false)
                                    .WithAttribute("getVisible", "GetSendFeedbackButtonVisible"))
                                .WithAttribute("getLabel", "GetRibbonLabel")),
                    };
                    break;
                // Null tells the caller there is no custom UI for this ribbon.
                default:
                    return null;
            }

            var customUI = new XElement(Ns + "customUI", new XAttribute("onLoad", "Ribbon_Load"),
                new XElement(Ns + "ribbon", new XElement(Ns + "tabs", tabs)));
            return customUI.ToString();
        }

        private static XElement MainTab()
        {
            var tab = new XElement(Ns + "tab", new XAttribute("id", "AddInTab"), new XAttribute("getLabel", "GetRibbonLabel"),
                Group("Realtime", "Realtime",
                    Button("ToggleRealTimeButton", null, "ToggleRealTime", dynamicLabel: "GetToggleRealTimeLabel"),
                    Button("ClearReportButton", "Clear Highlights", "ClearHighlights")));

            // LINQ GroupBy keeps the order in which groups and items first appear, so the tab
            // shows groups in the order the menu utility returns them.
            var items = MainRibbonMenuUtil.GetDynMenuItems(false, false, false, true);
            foreach (var group in items.GroupBy(x => x.group))
            {
                // The group key serves as both id and label, so it has to be unique and usable as
                // a ribbon id.
                var groupElement = Group(group.Key, group.Key).WithAttribute("getImage", "GetGroupImage");
                if (group.Key == "Plagiarism")
                {
                    groupElement.SetAttributeValue("getVisible", "Plagiarism_GetVisible");
                }

                foreach (var item in group)
                {
                    // A null title makes SetAttributeValue leave out the supertip attribute rather
                    // than write an empty one. The tag joins id and name with a semicolon: id r1
                    // and name Tone give "r1;Tone", the same shape as the word cloud's
                    // "wordcloud;Word Cloud".
                    groupElement.Add(Button(item.id, item.name, "RunReport")
                        .WithAttribute("supertip", item.title)
                        .WithAttribute("tag", item.id + ";" + item.name));
                }

                tab.Add(groupElement);
            }

            tab.Add(Group("WordCloud", "Word Cloud",
                Button("WordCloudReportButton", "Word Cloud", "RunReport")
                    .WithAttribute("tag", "wordcloud;Word Cloud")
                    .WithAttribute("getVisible", "GetWordCloudButtonVisible")));
            tab.Add(Group("Help", "Help",
                Button("SettingsButton", "Settings", "ShowSettingsWindow", needsDocument: false),
                Button("SendFeedbackButton", "Send Feedback", "SendFeedback", needsDocument: false)
                    .WithAttribute("getVisible", "GetSendFeedbackButtonVisible")));
            return tab;
        }

        /// <summary>
        /// Without a label the group gets no label attribute, which lets callers add getLabel
        /// instead, as the compose and explorer groups do.
        /// </summary>
        private static XElement Group(string id, string label, params XElement[] buttons)
        {
            var group = new XElement(Ns + "group", new XAttribute("id", id), buttons);
            if (label != null)
            {
                group.SetAttributeValue("label", label);
            }

            return group;
        }

        /// <summary>A button whose image comes from GetButtonImage and that is enabled only with a document (unless needsDocument is false).</summary>
        private static XElement Button(string id, string label, string onAction, string dynamicLabel = null, bool needsDocument = true)
        {
            // Exactly one of getLabel and label is written; when dynamicLabel is set, the label
            // argument is ignored.
            var button = new XElement(Ns + "button", new XAttribute("id", id),
                dynamicLabel != null ? new XAttribute("getLabel", dynamicLabel) : new XAttribute("label", label),
                new XAttribute("getImage", "GetButtonImage"),
                new XAttribute("onAction", onAction),
                new XAttribute("size", "large"));
            // Settings and feedback pass false, so they stay usable without an open document.
            if (needsDocument)
            {
                button.SetAttributeValue("getEnabled", "HasDocument");
            }

            return button;
        }
    }

    internal static class XElementExtensions
    {
        /// <summary>
        /// SetAttributeValue adds or replaces the attribute, and removes it when value is null;
        /// returning the element lets calls chain on Group and Button results.
        /// </summary>
        public static XElement WithAttribute(this XElement element, string name, string value)
        {
            element.SetAttributeValue(name, value);
            return element;
        }
    }
}
