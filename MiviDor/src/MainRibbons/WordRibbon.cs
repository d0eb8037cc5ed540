/*
 * Builds the Word ribbon XML and answers the callbacks that Office makes to it. GetCustomUI loads
 * an embedded ribbon definition and adds report groups and buttons, Run Report menu entries,
 * inspiration menu entries and, on Word 2010 or newer, a Create Snippet item in eight built-in
 * context menus. Every callback named in that XML (getImage, getEnabled, getVisible, getLabel,
 * onAction) resolves the clicked control's Word window to a DocumentWindow and its
 * WordAnalysisManager, and does nothing or reports disabled when there is none. Generated buttons
 * carry an "id;name" tag that the image and action callbacks split apart. OnRibbonLoad stores the
 * IRibbonUI and subscribes to window and feature-change notifications that invalidate controls,
 * and Dispose removes those subscriptions.
 */
using ManagedOffice;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using log4net;
using MethodBoundaryAspect.Fody.Attributes;
using Microsoft.Office.Core;
using Office = Microsoft.Office.Core;
using BrideDor;
using BrideDor.Messages;
using BrideDor.Ribbons;
using PRITENOOfficeMonitor;
using PRITENOUtils;
using PRITENOUtils.Common;
using PRITENOUtils.Common.MainRibbonMnu;
using Microsoft.Office.Interop.Word;
using GalaSoft.MvvmLight.Messaging;
using BrideDor.PwaService;
using BrideDor.InlineAssistant;

namespace MiviDor.MainRibbons
{
    /// <summary>
    /// ComVisible lets Office reach the public callbacks through COM. The aspect attribute is
    /// multicast onto every public member, so it covers each callback the XML names.
    /// </summary>
    [ComVisible(true)]
    [LogAndIgnoreException(AttributeTargetMemberAttributes = MulticastAttributes.Public)]
    public class WordRibbon : RibbonBase, IRibbonExtensibility, IDisposable
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger("MainRibbon");

        /// <summary>
        /// Set only in OnRibbonLoad. The event handlers that call Invalidate and InvalidateControl
        /// are subscribed in that same method, so they never see it unset.
        /// </summary>
        private IRibbonUI _ribbon;
        /// <summary>
        /// Computed on the first GetRibbonLabel call and never reset, so later changes to
        /// enterprise, development or local-model state do not change the label.
        /// </summary>
        private string _ribbonLabel;
        
        #endregion
        
        #region Constructors

        public WordRibbon()
        {
        }
        
        #endregion
        
        #region Public Methods

        /// <summary>
        /// ribbonID is not used; the same markup is returned on every call. If any step inside the
        /// try throws, the catch returns the raw resource text without the generated items. If the
        /// resource is missing, customUI is null and the catch returns null.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            var customUI = GetResourceText("MiviDor.MainRibbons.WordRibbon.xml");

            try
            {
                // This is a plain text replacement over the whole resource. It must run before
                // parsing so that ns below picks up the 2006 namespace.
                if (!ManagedOffice.OfficeVersion.Is2010OrNewer)
                {
                    // Older version of Word uses 2006 schema
                    customUI = customUI.Replace("http://schemas.microsoft.com/office/2009/07/customui", "http://schemas.microsoft.com/office/2006/01/customui");
                }

                var document = XDocument.Parse(customUI);
                // Every new element is created in this default namespace. Without it, the added
                // elements would sit in the empty namespace instead of the customUI one.
                var ns = document.Root.GetDefaultNamespace();
                
                // Add other menu buttons
                var otherRoot = GetElementById(GetElementById(document, "ProWritingAidTab"), "Others");
                
                // GroupBy keeps the order in which each group key first appears, and keeps item
                // order within a group. ToArray lets the same grouping be walked twice, once for
                // the tab and once for RunReportMenu, without querying the menu items again.
                var groups = MainRibbonMenuUtil.GetDynMenuItems(PwaSettings.Instance.IsEnterprise, PwaSettings.Instance.ShowFinancialReport, true, false).GroupBy(x => x.group).ToArray();
                foreach (var group in groups)
                {
                    // The search covers the whole document, so a group already declared in the XML
                    // with this key is reused and only gets the buttons. Otherwise a new group is
                    // inserted just before the Others element. Several new groups keep their order
                    // this way, and all of them land ahead of Others.
                    var groupElement = GetElementById(document, group.Key);
                    if (groupElement == null)
                    {
                        // The group's label is its key. Its visibility comes from
                        // GetGroupVisibility, except the Plagiarism group, which is tied to the
                        // plagiarism feature toggle. OnFeatureStateChanged invalidates it under
                        // the id "Plagiarism".
                        groupElement = new XElement(ns + "group",
                            new XAttribute("id", group.Key),
                            new XAttribute("label", group.Key),
                            new XAttribute("getVisible", "GetGroupVisibility"),
                            new XAttribute("getImage", "GetGroupImage"));
                        if (group.Key == "Plagiarism")
                        {
                            groupElement.SetAttributeValue("getVisible", "Plagiarism_GetVisible");
                        }

                        otherRoot.AddBeforeSelf(groupElement);
                    }

                    foreach (var menuItem in group)
                    {
                        // The tag "id;name" is read back later. GetButtonImage uses the id part as
                        // the image name, and RunReport uses both parts. For example, id "grammar"
                        // with name "Grammar" gives tag "grammar;Grammar" and image "grammar.png".
                        // A name containing ';' would be cut at that point when split.
                        var buttonElement = new XElement(ns + "button", 
                            new XAttribute("id", menuItem.id), 
                            new XAttribute("label", menuItem.name), 
                            new XAttribute("size", "large"),
                            new XAttribute("supertip", menuItem.title), 
                            new XAttribute("getEnabled", "GetButtonEnabled"),
                            new XAttribute("getImage", "GetButtonImage"),
                            new XAttribute("tag", menuItem.id + ";" + menuItem.name),
                            new XAttribute("onAction", "RunReportFromPwaTab"));
                        // Only the critique button gets a visibility callback, so other generated
                        // buttons are always shown. Its id "critique" is the one invalidated when
                        // the CritiqueAI feature changes.
                        if (menuItem.id == "critique")
                        {
                            buttonElement.SetAttributeValue("getVisible", "Critique_GetVisible");
                        }

                        groupElement.Add(buttonElement);
                    }
                }

                // Add other more items into RunReportMenu
                var runReportButton = GetElementById(document, "RunReportMenu");
                // This is the second pass over the same groups. The "RunReportMenu_" prefix keeps
                // these ids apart from the tab buttons created above, because each id must be
                // unique within the ribbon.
                foreach (var group in groups)
                {
                    runReportButton.Add(new XElement(ns + "menuSeparator",
                        new XAttribute("id", "RunReportMenu_Separator_" + @group.Key),
                        new XAttribute("title", @group.Key)));
                    foreach (var menuItem in @group)
                    {
                        // Unlike the tab buttons, these have no getEnabled and no size, and the
                        // label includes the item's label suffix. Clicking one records HomeTab as
                        // the location.
                        var buttonElement = new XElement(ns + "button", 
                            new XAttribute("id", "RunReportMenu_" + menuItem.id), 
                            new XAttribute("label", GetFullNameWithLabel(menuItem)), 
                            new XAttribute("supertip", menuItem.title), 
                            new XAttribute("getImage", "GetButtonImage"),
                            new XAttribute("tag", menuItem.id + ";" + menuItem.name),
                            new XAttribute("onAction", "RunReportFromHomeTab"));
                        if (menuItem.id == "critique")
                        {
                            buttonElement.SetAttributeValue("getVisible", "Critique_GetVisible");
                        }
                        runReportButton.Add(buttonElement);
                    }
                }
                
                // Add inspiration button inside the menu of pwa tab
                var inspirationMenu = GetElementById(document, "RunInspirationMenu");
                // Both inspiration menus must exist in the resource. A missing one makes the
                // Attribute call below throw, and the whole method then falls back to the raw XML.
                var inspirationMenu2 = GetElementById(document, "RunInspirationMenu2");

                var popularDocTypes = MainRibbonMenuUtil.GetInspirationMenuItems();

                foreach (var inspirationMenu1 in new[] { inspirationMenu, inspirationMenu2 })
                {
                    var id = inspirationMenu1.Attribute("id").Value;
                    foreach (var popularDocType in popularDocTypes)
                    {
                        // The menu with id RunInspirationMenu routes to the HomeTab handler. The
                        // other menu routes to the PwaTab handler, which records HomeRibbon.
                        var action = id == "RunInspirationMenu" ? "RunInspirationFromHomeTab" : "RunInspirationFromPwaTab";

                        // Prefixing the menu's own id keeps the same document type unique across
                        // the two menus. These buttons have no getImage.
                        var buttonElement = new XElement(ns + "button",
                            new XAttribute("id", id + "_" + popularDocType.id),
                            new XAttribute("label", popularDocType.name),
                            new XAttribute("supertip", popularDocType.title),
                            new XAttribute("tag", popularDocType.id + ";" + popularDocType.name),
                            new XAttribute("onAction", action));
                        inspirationMenu1.Add(buttonElement);
                    }
                }

                // The contextMenus element exists only in the 2009 customUI schema. That is why it
                // is gated on the same version check that kept that namespace.
                if (OfficeVersion.Is2010OrNewer)
                {
                    var contextMenuIds = new[] { "ContextMenuText", "ContextMenuList", "ContextMenuTable", "ContextMenuListTable", "ContextMenuField", "ContextMenuSpell", "ContextMenuGrammar", "ContextMenuComment" };
                    var contextMenus = new XElement(ns + "contextMenus");
                    foreach (var contextMenuId in contextMenuIds)
                    {
                        // Each of the eight menus gets its own separator and button. Their ids are
                        // random because no code refers to them by id; behaviour comes only from
                        // the onAction and getVisible callback names.
                        contextMenus.Add(
                            new XElement(ns + "contextMenu",
                                new XAttribute("idMso", contextMenuId),
                                new XElement(ns + "menuSeparator", new XAttribute("id", GetRandomId())),
                                new XElement(ns + "button",
                                    new XAttribute("id", GetRandomId()),
                                    new XAttribute("label", "Create Snippet"),
                                    new XAttribute("onAction", "CreateSnippet"),
                                    new XAttribute("getVisible", "CreateSnippet_GetVisible"))));
                    }
                    
                    document.Root.Add(contextMenus);
                }

                return document.ToString();
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
                return customUI;
            }
        }
        
        /// <summary>
        /// Resource names are matched case-insensitively in a linear scan. The first match is read
        /// fully and returned, and null is returned when nothing matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            var asm = Assembly.GetExecutingAssembly();
            var resourceNames = asm.GetManifestResourceNames();
            for (var i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (var resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Returns the first descendant in document order whose id attribute equals the given id,
        /// or null. The string cast gives null for an element with no id attribute, so such
        /// elements never match a non-null id.
        /// </summary>
        private static XElement GetElementById(XContainer container, string id)
        {
            return container.Descendants().FirstOrDefault(x => (string) x.Attribute("id") == id);
        }

        /// <summary>
        /// For example, name "Grammar" with label "Pro" gives "Grammar (Pro)". A null or empty
        /// label leaves the name unchanged.
        /// </summary>
        internal static string GetFullNameWithLabel(MainRibbonMenuDynItem menuItem)
        {
            var fullName = menuItem.name;
            if (!string.IsNullOrEmpty(menuItem.label))
            {
                fullName = fullName + " (" + menuItem.label + ")";
            }

            return fullName;
        }

        /// <summary>
        /// Produces "_" followed by 32 hex digits. The leading underscore keeps the id from
        /// starting with a digit, which a bare GUID can do.
        /// </summary>
        private static string GetRandomId()
        {
            return "_" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Office calls this once the ribbon loads. From then on, window-list changes invalidate
        /// the whole ribbon and realtime changes refresh the toggle buttons. Dispose undoes all
        /// three subscriptions.
        /// </summary>
        public void OnRibbonLoad(IRibbonUI ribbonUI)
        {
            _ribbon = ribbonUI;
            
            DocumentWindowManager.Current.DocumentWindowsChanged += OnDocumentWindowsChanged;
            DocumentWindowManager.Current.WindowIsRealtimeOnChanged += OnWindowIsRealtimeOnChanged;

            Messenger.Default.Register<FeatureStateChangedMessage>(this, OnFeatureStateChanged);
        }

        public string GetRibbonLabel(IRibbonControl control)
        {
            return _ribbonLabel ?? (_ribbonLabel = GetRibbonLabelCore());
        }

        #region GetImage

        /// <summary>
        /// The realtime buttons reflect the state of the control's own window. Any id not listed
        /// falls to the default case, which treats the first tag segment as an image name, so that
        /// case expects the control to carry a tag.
        /// </summary>
        public Image GetButtonImage(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "ToggleRealTimeButton":
                case "ToggleRealTimeButtonTabHome":
                case "ToggleRealTimeButtonL":
                    return LoadImage(GetIsRealTimeOn(control) ? @"realtime.png" : @"realtime_off.png");
                case "SettingsButton":
                case "SettingsButtonL":
                    return LoadImage(@"cog.png");
                case "SendFeedbackButton":
                case "SendFeedbackButtonL":
                    return LoadImage(@"feedback.png");
                case "WordCloudReportButton":
                    return LoadImage(@"wordcloud.png");
                case "ClearReportButton":
                    return LoadImage(@"clearhighlights.png");
                case "ProWritingAidHomeGroup":
                    return LoadImage(@"pwalogo.png");
                case "RunReportMenu":
                    return LoadImage(@"pwalogo.png");
                case "RunInspirationMenu":
                case "RunInspirationMenu2":
                    return LoadImage(@"inspiration.png");
                default:
                    var tags = control.Tag.Split(';');
                    var action = tags.First();
                    return LoadImage(action + ".png");
            }
        }

        #endregion
        
        #endregion
        
        #region Private Methods

        #region Text

        /// <summary>
        /// Nothing happens when the control's window has no analysis manager. After toggling, the
        /// three toggle buttons are invalidated so Office asks again for their image and label.
        /// </summary>
        public void ToggleRealTime(IRibbonControl control)
        {
            var mgr = GetAnalysisManager(control);
            if (mgr != null)
            {
                mgr.ToggleRealtime();
                // Update the state of ribbon buttons
                UpdateRealTimeButtons();
            }
        }

        public void ShowSettingsWindow(IRibbonControl control)
        {
            var wordAddIn = WordAddIn.Current;
            wordAddIn.ShowSettingsDialog();
        }

        public void SendFeedback(IRibbonControl control)
        {
            Process.Start(PwaSettings.Instance.FeedbackUrl);
        }

        /// <summary>
        /// The wording depends on the experiment flag, and the start or stop choice depends on the
        /// control's window. A window with no manager reads as off.
        /// </summary>
        public string GetToggleRealTimeLabel(IRibbonControl control)
        {
            if (Experiments.UseNewUI)
            {
                return GetIsRealTimeOn(control) ? "Stop ProWritingAid" : "Start ProWritingAid";
            }
            else
            {
                return GetIsRealTimeOn(control) ? "Stop Realtime" : "Start Realtime";
            }
        }

        /// <summary>
        /// These ids match the toggle cases in GetButtonImage. Invalidating each one makes Office
        /// call its getImage and getLabel again.
        /// </summary>
        private void UpdateRealTimeButtons()
        {
            InvalidateControl("ToggleRealTimeButton");
            InvalidateControl("ToggleRealTimeButtonL");
            InvalidateControl("ToggleRealTimeButtonTabHome");
        }
        #endregion

        #region VISIBLE
        
        public bool GetWordCloudButtonVisible(IRibbonControl control)
        {
            return !PwaSettings.Instance.IsEnterprise;
        }

        public bool GetSendFeedbackButtonVisible(IRibbonControl control)
        {
            return !PwaSettings.Instance.IsEnterprise;
        }

        public bool Plagiarism_GetVisible(IRibbonControl control)
        {
            return FeatureToggleManager.Instance.IsFeatureEnabled("PlagiarismReportEnabled");
        }

        public bool Critique_GetVisible(IRibbonControl control)
        {
            return FeatureToggleManager.Instance.IsFeatureEnabled("CritiqueAI");
        }

        /// <summary>
        /// The feature toggle and the experiment flag each enable the inspiration menus on their
        /// own.
        /// </summary>
        public bool Inspiration_GetVisible(IRibbonControl control)
        {
            return FeatureToggleManager.Instance.IsFeatureEnabled("InspirationAI") || Experiments.InspirationAI;
        }

        #endregion

        #region ENABLED

        /// <summary>
        /// The control is disabled when the window manager is not initialized yet, when the context
        /// is not a Word window, or when that window has no manager.
        /// </summary>
        public bool GetButtonEnabled(IRibbonControl control)
        {
            return GetAnalysisManager(control) != null;
        }

        #endregion
        
        #region EnabledAndVisible

        /// <summary>
        /// CommonGroup is shown exactly when the other groups using this callback are hidden, so
        /// flipping UseNewUI swaps between the two layouts.
        /// </summary>
        public bool GetGroupVisibility(IRibbonControl control)
        {
            var useNewUI = Experiments.UseNewUI;
            if (control.Id == "CommonGroup")
            {
                return useNewUI;
            }
            else
            {
                return !useNewUI;
            }
        }

        #endregion
        
        #region Actions

        #region Run Analysis Actions
        /// <summary>
        /// Home-tab menu items record HomeTab; tab buttons use the handler below, which records
        /// HomeRibbon.
        /// </summary>
        public void RunReportFromHomeTab(IRibbonControl control)
        {
            RunReport(control, ProductMetricsLocation.HomeTab);
        }

        public void RunReportFromPwaTab(IRibbonControl control)
        {
            RunReport(control, ProductMetricsLocation.HomeRibbon);
        }

        public void RunInspirationFromHomeTab(IRibbonControl control)
        {
            RunInspirationReport(control, ProductMetricsLocation.HomeTab);
        }

        public void RunInspirationFromPwaTab(IRibbonControl control)
        {
            RunInspirationReport(control, ProductMetricsLocation.HomeRibbon);
        }
        
        #endregion
        
        public void ClearHighlights(IRibbonControl control)
        {
            var mgr = GetAnalysisManager(control);
            mgr?.ClearAllHighlights();
        }
        
        /// <summary>
        /// Starts the asynchronous snippet creation and returns without waiting for it.
        /// </summary>
        public void CreateSnippet(IRibbonControl control)
        {
            InlineAssistantManager.Instance.CreateSnippetFromSelectionAsync();
        }
        
        /// <summary>
        /// The item appears only when the user has the snippet feature and the current selection
        /// spans at least one character. In a collapsed selection, Start equals End.
        /// </summary>
        public bool CreateSnippet_GetVisible(IRibbonControl control)
        {
            if (AuthenticationService.Current.User.HasFeature("SnippetInlineAssistant"))
            {
                var document = ManagedApplication.Current;
                if (document != null)
                {
                    using (var selection = document.Selection)
                    {
                        return selection.End != selection.Start;
                    }
                }
            }
            
            return false;
        }
        
        #endregion

        private void RunReport(IRibbonControl control, ProductMetricsLocation location)
        {
            // Generated buttons always carry "id;name". tags[0] names both the action to look up
            // and the report id, and tags[1] is its display name. The action is looked up before
            // the manager check.
            var tags = (control.Tag ?? "").Split(';');
            var action = MenuActionsManager.Instance.GetActionByName(tags[0]);
            var mgr = GetAnalysisManager(control);
            if (mgr == null)
            {
                return;
            }

            mgr.DoAction(action, tags[1], tags[0], location);
        }

        private void RunInspirationReport(IRibbonControl control, ProductMetricsLocation location)
        {
            var tags = (control.Tag ?? "").Split(';');
            // The action is always the inspiration report. The tag's first part is the document
            // type id and the second part is its name.
            var action = EnumMainRibbonActions.REPORT_INSPIRATION;
            var mgr = GetAnalysisManager(control);
            if (mgr == null)
            {
                return;
            }

            mgr.DoAction(action, tags[1], tags[0], location);
        }

        /// <summary>
        /// Removes exactly the handlers added in OnRibbonLoad. Unregister(this) drops every
        /// Messenger registration held for this instance.
        /// </summary>
        public void Dispose()
        {
            DocumentWindowManager.Current.DocumentWindowsChanged -= OnDocumentWindowsChanged;
            DocumentWindowManager.Current.WindowIsRealtimeOnChanged -= OnWindowIsRealtimeOnChanged;
            
            Messenger.Default.Unregister(this);
        }

        [LogAndIgnoreException]
        private void OnDocumentWindowsChanged(object sender, EventArgs e)
        {
            // Invalidating the whole ribbon makes Office call every callback again, so enabled
            // states and images follow the windows that are now open.
            Invalidate();
        }

        [LogAndIgnoreException]
        private void OnWindowIsRealtimeOnChanged(object sender, EventArgs e)
        {
            UpdateRealTimeButtons();
        }

        private bool GetIsRealTimeOn(IRibbonControl control)
        {
            // The "== true" comparison turns a missing window into false instead of null.
            return GetWindow(control)?.AnalysisManager.IsRealtimeOn == true;
        }

        private WordAnalysisManager GetAnalysisManager(IRibbonControl control)
        {
            var window = GetWindow(control);
            return window?.AnalysisManager;
        }

        /// <summary>
        /// control.Context is the window hosting the ribbon instance. The method returns null
        /// before the window manager is initialized or when the context is not a Word Window, and
        /// every caller treats null as "no analysis manager".
        /// </summary>
        private DocumentWindow GetWindow(IRibbonControl control)
        {
            if (!DocumentWindowManager.Current.IsInitialized)
            {
                return null;
            }

            DocumentWindow docWindow = null;
            var windowInstance = control.Context as Microsoft.Office.Interop.Word.Window;
            if (windowInstance != null)
            {
                docWindow = DocumentWindowManager.Current.GetByWindow(windowInstance);
            }

            return docWindow;
        }

        /// <summary>
        /// Invalidation is skipped once add-in shutdown has begun.
        /// </summary>
        private void Invalidate()
        {
            if (Globals.ThisAddIn.HasShutdownStarted)
            {
                return;
            }
            _ribbon.Invalidate();
        }

        private void InvalidateControl(string controlId)
        {
            if (Globals.ThisAddIn.HasShutdownStarted)
            {
                return;
            }
            _ribbon.InvalidateControl(controlId);
        }
        
        /// <summary>
        /// For example, with enterprise and development both on and no local model, the label is
        /// "ProWritingAid Enterprise - Dev". A local model then appends " - Local".
        /// </summary>
        internal static string GetRibbonLabelCore()
        {
            var label = "ProWritingAid";
            if (PwaSettings.Instance.IsEnterprise)
            {
                label += " Enterprise";
            }
            if (CommonUtils.IsDevelopment)
            {
                label += " - Dev";
            }
            if (LocalModels.Current != null)
            {
                label += " - Local";
            }
            return label;
        }

        /// <summary>
        /// Each feature name maps to the control ids generated in GetCustomUI: the Plagiarism
        /// group, the critique tab button and its RunReportMenu copy, or both inspiration menus.
        /// Any other feature name causes no invalidation.
        /// </summary>
        [LogAndIgnoreException]
        private void OnFeatureStateChanged(FeatureStateChangedMessage m)
        {
            if (m.FeatureName == "PlagiarismReportEnabled")
            {
                InvalidateControl("Plagiarism");
            }
            else if (m.FeatureName == "CritiqueAI")
            {
                InvalidateControl("critique");
                InvalidateControl("RunReportMenu_critique");
            }
            else if (m.FeatureName == "InspirationAI")
            {
                InvalidateControl("RunInspirationMenu");
                InvalidateControl("RunInspirationMenu2");
            }
        }
        #endregion
    }
}
