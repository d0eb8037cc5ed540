/*
 * Base class for the Word and Outlook add-ins: it gates ribbon actions behind a license or welcome
 * check, runs document analysis, the summary report and the word cloud against the analysis
 * service, and keeps one analysis view model per document inside task panes keyed by TTaskPaneKey.
 * Subclasses supply the selection, the document text, the Office window and the pane parent, and
 * handle the selection timer that is started in the constructor. Most paths first resolve the
 * active document and its key, then look up or create the pane, view model and highlight overlay
 * through _taskPaneManager. Dialogs and window updates are posted to Word's main thread through
 * TaskRunner, while analysis runs under a SpinnerProgress with a per-run cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ManagedOffice;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using BrideDor.License;
using BrideDor.ViewModels;
using BrideDor.ViewModels.AACommon;
using BrideDor.ViewModels.MessageWithLink;
using BrideDor.ViewModels.SettingsPwa;
using BrideDor.ViewModels.SummaryReport;
using BrideDor.ViewModels.Welcome;
using BrideDor.ViewModels.WordCloud.SettingsWordCloud;
using BrideDor.Views.Dialogs.LicenseProblemsDlg;
using BrideDor.Views.Dialogs.SettingsControl;
using BrideDor.Views.Dialogs.WelcomeDlg;
using BrideDor.Views.PwaReports.Summary;
using BrideDor.Views.TaskPaneControls;
using BrideDor.Views.WordCloud;
using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.TextPositionMaps;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.ViewModels.Tags;
using MelmeFen.WordHighlights;
using PRITENOServiceShared;
using PRITENOUtils;
using PRITENOUtils.Common;
using TelroRia.SDK.Api;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using Task = System.Threading.Tasks.Task;
using BrideDor.ViewModels.WordCloud;
using BrideDor.PwaService;
using BrideDor.Resources;

namespace BrideDor.ApplicationShared
{
    using WordUtils = MelmeFen.TextPositionMaps.WordUtils;
    using SelectionMode = MelmeFen.TextPositionMaps.SelectionMode;
    using Timer = System.Windows.Forms.Timer;
    using MessageBox = System.Windows.Forms.MessageBox;

    public abstract partial class AddInBase<TTaskPaneKey> : IDisposable
    {
        /// <summary>
        /// Created and started in the constructor with _tmrInterval, and each tick calls the
        /// subclass's SelectionChangedTimer_Tick. Dispose stops it before the panes are torn down.
        /// </summary>
        protected Timer _selectionChangedTimer;
        /// <summary>
        /// Milliseconds, as Windows Forms timers use. It is read only once, in the constructor, so
        /// changing it later does not alter a running timer.
        /// </summary>
        private int _tmrInterval = 500;
        protected bool _tmrBusy;
        public static bool ShowRealtime = true;
        /// <summary>
        /// Static and therefore shared by every instance. When false, DoActionCommon and the word
        /// cloud pass a null highlighter, and DocumentBeforeSave records the pre-save pane key.
        /// </summary>
        public static bool UseOverlay = true;
        public bool IsDocumentOpen { get; set; } = true;
        /// <summary>
        /// Lock taken around the IsBusy writes in DoAction and in the analysis continuation.
        /// </summary>
        public object BusyLk = new object();
        /// <summary>
        /// Static, so all instances share one word cloud window. WinWordCloud_Closed resets it to
        /// null, so the next RunWordCloud builds a fresh window.
        /// </summary>
        private static WinWordCloud _winWordCloud = null;
        public PwaService.PwaService PwaService { get; set; }
        #region Init Fields



        /// <summary>
        /// Set only inside GetAvailableReports, together with _availableReports. It holds the
        /// synthetic entry that joins the names of all other reports.
        /// </summary>
        private PwaReport _fullAnalysis;
        /// <summary>
        /// Lazily built cache that lasts for the lifetime of this object. A later change to
        /// RestrictedReports is not reflected in it.
        /// </summary>
        private List<PwaReport> _availableReports;
        #endregion

        #region Protected abstract members

        /// <summary>
        /// Returns the object that hosts a new task pane for the given Office window, and is passed
        /// to AddAnalysisTaskPane.
        /// </summary>
        protected abstract ManagedObject GetTaskPaneParent(IOverlaidWindow window);
        protected abstract Selection GetSelection();
        protected abstract void CreateHighlightOverlay();
        protected abstract void SelectionChangedTimer_Tick(object sender, EventArgs e);
        /// <summary>
        /// isCheckOnly true is used for cheap probes of size, emptiness and language before an
        /// action. The summary path fetches again with false to get the text it sends.
        /// </summary>
        protected abstract string GetAllText(bool isCheckOnly, out string predominantLanguage);


        /// <summary>
        /// Fallback window provider, used where GetOfficeWindowForDocument returns null because no
        /// pane exists yet.
        /// </summary>
        protected abstract IOverlaidWindow GetOfficeWindowForDocumentInternal();

        /// <summary>
        /// Also decides which host's auto-start settings AutoStartQuestion reads. It is passed
        /// negated into the settings view model.
        /// </summary>
        protected abstract bool CanScrollIntoView();

        #endregion

        #region Protected Members

        protected WinSummaryReport _summary2nWin;
        protected TaskPaneManager<TTaskPaneKey> _taskPaneManager;
        #endregion

        #region license members
        /// <summary>
        /// The isCachedValue out flag that the service reports is discarded.
        /// </summary>
        private LicenceValidateResponse CheckLicense()
        {
            bool isCachedValue;
            return PwaService.ValidLicence(PwaSettings.Instance, out isCachedValue);

        }

        /// <summary>
        /// Returns the validation error text when the license is invalid, or null when it is valid.
        /// </summary>
        private string CheckLicenseUi()
        {
            string message = null;
            var response = CheckLicense();
            if (response.IsValid == false)
            {
                message = response.Error;
            }

            return message;
        }

        /// <summary>
        /// Installed as LicenseService.LicenseStatusChanged and re-validates on each status change.
        /// The returned message is not used.
        /// </summary>
        public void RaiseLicenseChange(object sender, EventArgs e)
        {
            CheckLicenseUi();
        }

        #endregion

        /// <summary>
        /// PwaService is created first with the fixed UI culture, and its errors are routed to
        /// ErrorReceived. The selection timer starts before the subclass constructor body runs, so
        /// ticks can reach SelectionChangedTimer_Tick as soon as the message loop pumps.
        /// </summary>
        protected AddInBase(CustomTaskPaneCollection taskPanes)
        {
            PwaService = new PwaService.PwaService(new CultureInfo(GetUiCulture()))
            {
                OnError = ErrorReceived
            };

            #region Selection Changed Timer
            _selectionChangedTimer = new Timer
            {
                Interval = _tmrInterval
            };
            _selectionChangedTimer.Tick += SelectionChangedTimer_Tick;
            _selectionChangedTimer.Start();
            #endregion

            // The manager gets GetIsFullPageOpen as a callback so it can ask whether the Office
            // window currently shows a full-page view.
            _taskPaneManager = new TaskPaneManager<TTaskPaneKey>(taskPanes, GetIsFullPageOpen);
            _taskPaneManager.TaskPaneVisibilityChanged += TaskPaneManagerTaskPaneVisibilityChanged;
            // Plain assignment rather than +=, so any handler installed earlier is replaced and
            // the last constructed instance receives license notifications.
            LicenseService.LicenseStatusChanged = RaiseLicenseChange;
        }

        private bool GetIsFullPageOpen()
        {
            // A non-zero full-page handle on the active document's pane window means full-page
            // mode is open.
            return GetOfficeWindowForDocument().GetFullPageHwnd() != IntPtr.Zero;
        }

        /// <summary>
        /// On hide, realtime is paused only when it is enabled and a document is active, and the
        /// sidebar is paused even with a null document. On show, realtime restarts only if it was
        /// paused, and then the sidebar is restored.
        /// </summary>
        private void TaskPaneManagerTaskPaneVisibilityChanged(object sender, TaskPaneVisibilityChangedEventArgs e)
        {
            if (!e.IsVisible)
            {
                using (var activeDoc = GetActiveDoc())
                { 
                    if (e.Model.RealtimeEnabled && activeDoc != null)
                    {
                        PauseRealtime(e.Model, activeDoc);
                    }

                    PauseSidebar(e.Model, activeDoc);

                }
            }
            else
            {
                using (var activeDoc = GetActiveDoc())
                {

                    if (e.Model.RealtimePaused && activeDoc != null)
                    {
                       
                            StartRealtime(e.Model);
                        
                    }
                    StartSidebar(e.Model, activeDoc);
                }
            }
        }

        /// <summary>
        /// Fixed culture string, used to build the CultureInfo for PwaService.
        /// </summary>
        public static string GetUiCulture()
        {
            return "en-US";
        }

        #region Win Settings


        /// <summary>
        /// The service error path can run off the UI thread, so the message box is posted to Word's
        /// main thread. A failure while scheduling it is logged and not rethrown.
        /// </summary>
        private void ErrorReceived(string message)
        {
            try
            {
                TaskRunner.Instance.RunInWordMainThreadAsync(() =>
                {
                    System.Windows.MessageBox.Show(message);
                }, false);

            }
            catch (Exception ex)
            {
                ExceptionUtils.LogException(ex);
            }
        }

        public SettingsPwaViewModel CreateSettingsViewModel()
        {
            return CreateSettingsViewModel(PwaSettings.Instance, GetFullAnalysisReports(), PwaService);
        }

        public IEnumerable<PwaReport> GetFullAnalysisReports()
        {
            // The full-analysis entry's Name is a comma-joined list of report names. For example,
            // "Grammar,Style" splits into two parts, and the reports whose names match either part
            // are returned. When only one report exists, the full entry's own name equals that
            // part, so it is returned as well.
            var parts = GetFullAnalysis().Name.Split(',');
            return GetAvailableReports().Where(x => parts.Contains(x.Name));
        }

        public PwaReport GetFullAnalysis()
        {
            // _fullAnalysis is assigned only inside GetAvailableReports, so that call is what
            // fills it.
            if (_fullAnalysis == null)
            {
                GetAvailableReports();
            }
            return _fullAnalysis;
        }

        public IEnumerable<PwaReport> GetAvailableReports()
        {
            // Order of steps: load, filter by RestrictedReports, sort by Order, build the
            // full-analysis entry from the filtered and sorted list, then insert it at index 0.
            // This keeps the full entry first regardless of its Order value.
            if (_availableReports == null)
            {
                _availableReports = CommonUtils.GetAvailableReports();
                _availableReports = FilterRestricted(_availableReports);
                _availableReports = _availableReports.OrderBy(x => x.Order).ToList();
                _fullAnalysis = GetFullAnalysis(_availableReports);
                _availableReports.Insert(0, _fullAnalysis);
            }
            return _availableReports;
        }

        

        /// <summary>
        /// RestrictedReports is a comma-separated allow-list, and null or empty keeps everything.
        /// For example, "Grammar,Style" keeps only reports named exactly Grammar or Style. Names
        /// are compared without trimming, so a part written as " Style" would not match.
        /// </summary>
        private List<PwaReport> FilterRestricted(List<PwaReport> availableReports)
        {
            var settings = PwaSettings.Instance;
            if (!string.IsNullOrEmpty(settings.RestrictedReports))
            {
                var parts = settings.RestrictedReports.Split(',');
                return availableReports.Where(x => parts.Contains(x.Name)).ToList();
            }
            return availableReports;
        }

        private PwaReport GetFullAnalysis(IEnumerable<PwaReport> combine)
        {
            return new FullReport(string.Join(",", combine.Select(x => x.Name)), AppStrings.Full_Analysis, AppStrings.Runs_a_full_analysis_of_your_writing_looking_for_overused_word__style_and_grammar_issues_and_more_, true);
        }

        /// <summary>
        /// Returns false only when the license or welcome check fails. Summary2N is handled
        /// synchronously and clears IsBusy here. Every other action shows a spinner on the Office
        /// window, makes sure a pane exists, replaces the run's cancellation state and runs
        /// DoActionCommon under the spinner. For those actions IsBusy is cleared in the analysis
        /// continuation only when the result is not AllDone.
        /// </summary>
        public bool DoAction(MainRibbonMnu.EnumMainRibbonActions action, string actionLabel, string tag)
        {

            lock (BusyLk)
            {
                IsBusy = true;
            }
            // IsBusy is set before the check, so a failed check must clear it again before
            // returning.
            if (!CheckLicenseAndWelcomeUser())
            {
                lock (BusyLk)
                {
                    IsBusy = false;
                }
                return false;
            }
            bool isHandled = false;

            if (action == MainRibbonMnu.EnumMainRibbonActions.Summary2N)
            {
                DoSummary2n(actionLabel);
                lock (BusyLk)
                {
                    IsBusy = false;
                }
                isHandled = true;
      
            }


            if (!isHandled)
            {

                // Before the first analysis no pane exists, so the internal window provider
                // supplies the handle for the spinner.
                var o = GetOfficeWindowForDocument() ?? GetOfficeWindowForDocumentInternal();

                var progress = new SpinnerProgress(o.GetHwnd(), v => { });


                AnalysisViewModel vm = GetAnalysisViewModel();
                using (var activeDoc = GetActiveDoc())
                {
                    if (activeDoc != null)
                    {
                        AddTaskPane(activeDoc, vm);
                    }
                }

                // Cancels any earlier run for this view model before creating a fresh token. Only
                // the newest run keeps writing results, and a cancelled run clears all highlights
                // through the EvCancelled handler.
                vm.CurrentRegenState?.Cts.Cancel(false);
                vm.CurrentRegenState = new RegenState() { Cts = new CancellationTokenSource() };
                vm.CurrentRegenState.EvCancelled += (a, b) => { ClearAllHighlights(); };
                progress.Execute(() =>
                {
                    DoActionCommon(tag, progress);

                }, vm.CurrentRegenState.Cts);

                // Selection tracking is turned on once Execute returns.
                vm.SelectionChangeTracking = true;


            }

            return true;
        }

        /// <summary>
        /// The welcome dialog is shown only when neither a session or license is set nor the
        /// install is enterprise. A dismissed or undecided welcome returns false, which aborts the
        /// caller's action.
        /// </summary>
        private bool CheckLicenseAndWelcomeUser()
        {
            if (!PwaSettings.Instance.IsSessionOrLicenseSet() && !PwaSettings.Instance.IsEnterprise)
            {
                if (!ShowWelcomeMessage(CreateSettingsViewModel()))
                {
                    return false;
                }
            }
            return true;
        }



        /// <summary>
        /// Returns null when there is no active document. Otherwise it delegates to the overload,
        /// which creates the pane and model if needed.
        /// </summary>
        protected AnalysisViewModel GetAnalysisViewModel()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    return GetAnalysisViewModel(activeDoc);
                }
            }
            return null;
        }





        /// <summary>
        /// Tells the user that the document has no text. The dialog's outcome is not used, and
        /// callers return right after it.
        /// </summary>
        private void NoTextCancelMsg()
        {
            var msg = AppStrings.DocumentEmptyMessage;
            var title = AppStrings.EmptyDocument;
            bool? ret = NoTextCancelMsg(msg, title);
            ret = ret ?? !(DialogResult.Yes == MessageBox.Show(msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1));
        }

        #endregion

        public void AddTaskPane(ManagedDocument managedDoc, AnalysisViewModel vm = null)
        {

            // A pane is added only when none exists for this document's key, so repeated ribbon
            // actions do not stack panes.
            if (!_taskPaneManager.HasTaskAnalysisPane(GetTaskPaneKey(managedDoc), managedDoc))
            {
                var window = GetOfficeWindowForDocumentInternal();
                _taskPaneManager.AddAnalysisTaskPane(vm, GetTaskPaneKey(managedDoc), window, GetTaskPaneParent(window));
            }
        }



        /// <summary>
        /// Returns true, meaning cancel, unless the user answers Yes. The box is owned by the
        /// Office window when one is available.
        /// </summary>
        internal bool LargeTextCancelQ(string s1, string s2)
        {
            return !(DialogResult.Yes == MessageBox.Show(GetMessageBoxOwner(), s1, s2,
                      MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1));
        }

        internal bool NoTextCancelMsg(string s1, string s2)
        {
            return !(DialogResult.Yes == MessageBox.Show(GetMessageBoxOwner(), s1, s2,
                      MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1));
        }

        /// <summary>
        /// true means the user declined to analyze the large text and the caller should stop.
        /// </summary>
        private bool LargeTextCancelQ()
        {
            var l1 = AppStrings.You_have_chosen_to_analyze_a_large_amount_of_text;
            var l2 = AppStrings.Continue_with_large_text;
            bool? ret = LargeTextCancelQ(l1, l2);
            return ret ?? !(DialogResult.Yes == MessageBox.Show(GetMessageBoxOwner(), l1, l2,
                MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1));
            
        }

        /// <summary>
        /// Minimal IWin32Window around a raw handle, so Windows Forms message boxes can take the
        /// Office window as owner.
        /// </summary>
        private class SimpleWin32Window : IWin32Window
        {
            public SimpleWin32Window(IntPtr handle)
            {
                this.Handle = handle;
            }

            public IntPtr Handle { get; }
        }

        private IWin32Window GetMessageBoxOwner() {
            var ihwnd = GetOfficeWindowForDocument()?.GetHwnd();
            // Returns a null owner when there is no pane window or its handle is zero. The message
            // box is then shown without an owner.
            return ihwnd == null || ihwnd == IntPtr.Zero ? null :  new SimpleWin32Window(ihwnd.Value);
        }



        /// <summary>
        /// The summary report flow: probe the text, stop on empty text or a declined large-text
        /// prompt, fetch the text again, map the language, then close and rebuild the report window
        /// and post the request. API errors close the window, and a 401 re-checks the license. Any
        /// other exception is logged and swallowed.
        /// </summary>
        private void DoSummary2n(string actionLabel)
        {

            try
            {
                string predominantLanguage;
                var text = GetAllText(true, out predominantLanguage);

                // Whitespace-only text counts as empty, so a document of only blank lines shows
                // the empty message.
                if (string.IsNullOrEmpty(text.Trim()))
                {
                    NoTextCancelMsg();
                    return;
                }

                // For example, with a threshold of 50000, a 60000-character text triggers the
                // prompt. The existing report window is hidden while the prompt is open and shown
                // again afterwards.
                if (text.Length > PwaSettings.AnalysisTextLengthThreshold)
                {
                    if (_summary2nWin != null) _summary2nWin.Hide();
                    var ret = LargeTextCancelQ();
                    if (_summary2nWin != null) _summary2nWin.Show();
                    if (ret) return;
                }

                // Second fetch with isCheckOnly false. The text and language from this call are
                // the ones sent in the request.
                text = GetAllText(false, out predominantLanguage);
                SummaryAnalysisRequest.LanguageEnum language = SummaryAnalysisRequest.LanguageEnum.AUTO;
                // A null language is turned into "", so it falls through to AUTO along with every
                // language that is neither UK nor US English.
                if (LanguageUtils.IsLanguageEnUk(predominantLanguage ?? ""))
                {
                    language = SummaryAnalysisRequest.LanguageEnum.ENGB;
                }
                else if (LanguageUtils.IsLanguageEnUs(predominantLanguage ?? ""))
                {
                    language = SummaryAnalysisRequest.LanguageEnum.ENUS;
                }
                else {
                    language = SummaryAnalysisRequest.LanguageEnum.AUTO;
                }
                var api = PwaApiFactory.SummaryApi();
                // The request carries the whole text, with no formatting runs and default analysis
                // settings.
                var request = new SummaryAnalysisRequest(
                    text,
                    new List<TextFormatting>(),
                    new AnalysisSettings(),
                    null,
                    false,
                    language: language
                );

                SummaryReportViewModel vm = null;

                // if user drags the window to be behind than to something for some reason then they would not see it and it would not redisplay if they clicked the toolbar 

               // Show the window if it is not there (it was closed, first run, has never been opened)

                if (_summary2nWin != null) _summary2nWin.Close();
                if (_summary2nWin == null)
                {
                     // The window and its view model are created on Word's main thread. The
                     // window's Closed handler later resets _summary2nWin to null.
                     TaskRunner.Instance.RunInWordMainThreadAsync(() =>
                    {
                        vm = new SummaryReportViewModel();
                        _summary2nWin = new WinSummaryReport((GetOfficeWindowForDocument() ?? GetOfficeWindowForDocumentInternal()).GetHwnd());
                        _summary2nWin.Topmost = false;
                        _summary2nWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        _summary2nWin.Width = 1100;
                        _summary2nWin.Height = 600;
                        _summary2nWin.Title = actionLabel;
                        _summary2nWin.DataContext = vm;
                        _summary2nWin.Show();
                        _summary2nWin.Closed += Summary2nWin_Closed;
                    }, false);
                }
                else // Show the one thats there
                {
                    // Reuse path: it returns without doing anything when the window has no summary
                    // view model, or when a run is in progress, so the busy window stays the place
                    // to cancel.
                    vm = _summary2nWin.DataContext as SummaryReportViewModel;
                    if (vm == null)
                    {
                        return;
                    }

                    if (vm.IsBusy)
                    {
                        return; // let them use the busy window to cancel
                    }
                }

                // Marks the view model busy before the blocking Post. The finally block clears
                // vm.IsBusy on every exit from the inner try.
                vm.SetBusy();

                try
                {
                    var result = api.Post(request);

                    // A cancelled run returns here without touching the window, so no error or
                    // stale content appears after a cancel.
                    if (vm.CurrentRegenState.IsCancelled)
                    {
                        return; // Suppress errors etc if cancelled
                    }

                    var content = result.Text.PatchIE7DisplayIssues();

                    // The content and the add-in's IsBusy flag are set on the main thread because
                    // the view model is bound to the WPF window.
                    TaskRunner.Instance.RunInWordMainThreadAsync(() =>
                    {
                        vm.Content = content;
                        IsBusy = false;
                    }, true);
                }
                catch (ApiException apiEx)
                {
                    // Closing the window and clearing the field makes the next run start with a
                    // fresh window.
                    _summary2nWin.Close(); // Clear the work done
                    _summary2nWin = null;

                    // A 401 is checked against the license service again, and the problems dialog
                    // appears only if the license is still invalid. Other API errors return
                    // silently.
                    if (apiEx.ErrorCode == 401)
                    {
                        var lic = CheckLicense();
                        TaskRunner.Instance.RunInWordMainThreadAsync(() =>
                        {
                            if (lic.IsValid == false)
                            {
                                ShowLicenseProblemsDialog(lic.IsExpired == true, CreateSettingsViewModel());
                            }
                        }, false);

                    }
                    return;
                }


                finally
                {
                    vm.IsBusy = false;
                }


            }
            catch (Exception ex)
            {
                ExceptionUtils.LogException(ex);
            }
        }

        /// <summary>
        /// lock(this) makes the lookup and creation atomic, so two callers for the same document do
        /// not build two panes. An existing pane with a model returns that model. Otherwise a new
        /// model is created whose redraw callback looks up the overlay by key each time it runs, so
        /// it keeps working after the pane is re-keyed. Exceptions are logged and turn into null.
        /// </summary>
        public AnalysisViewModel GetAnalysisViewModel(ManagedDocument activeDoc)
        {
            try
            {
                lock (this)
                {
                    var key = this.GetTaskPaneKey(activeDoc);
                    var tp = _taskPaneManager.GetTaskAnalysisPane(key, activeDoc);
                    if (tp != null && tp.Model != null)
                    {
                        return tp.Model;
                    }

                    var window = GetOfficeWindowForDocumentInternal();
                    var vm = new AnalysisViewModel(
                        PwaSettings.Instance,
                        PwaService,
                        () => _taskPaneManager.HighlightsOverlayByDocument(this.GetTaskPaneKey(activeDoc), activeDoc).ForceRedrawDebounced(),
                        window,
                        this.CanScrollIntoView(),
                        activeDoc.FullName,
                        realtimeTracker: null);

                    // A pane that exists without a model gets the new model and has the
                    // DataContext of its hosted TaskPaneControl rebound. That control is the first
                    // control of the pane and is reached through its ElementHost.
                    if (tp == null)
                    {
                        _taskPaneManager.AddAnalysisTaskPane(vm, key, window, GetTaskPaneParent(window));
                    }
                    else
                    {
                        tp.Model = vm;
                        ((tp.Pane.Control.Controls[0] as ElementHost)?.Child as TaskPaneControl).DataContext = vm;
                    }
                    return vm;
                }

            }
            catch (Exception ex)
            {
                ExceptionUtils.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null when the subclass has no selection. Otherwise it returns a wrapper that
        /// callers dispose through using.
        /// </summary>
        private ManagedSelection GetSelectionReleasable()
        {
            var selection = GetSelection();
            return selection != null ? new ManagedSelection(selection, true) : null;
        }

        /// <summary>
        /// Runs one analysis on the spinner's worker. It aborts outside the main text story, stops
        /// realtime, sizes the text, prompts on empty or large text, focuses the window, hides the
        /// pane during the run, maps the language, builds the overlay and waits for the analysis
        /// and its continuation. The pane and overlay are shown only on AllDone.
        /// </summary>
        private void DoActionCommon(string tag, IProgress progress)
        {
            using (ManagedSelection selection = GetSelectionReleasable())
            {
                // Selections in stories other than the main text, such as headers, footnotes or
                // comments, end the action without any message.
                if (selection != null && selection.StoryType != WdStoryType.wdMainTextStory)
                {
                    return;
                }
            }


            using (var activeDoc = GetActiveDoc())
            {
                // This stays "en" unless the body-text probe below runs GetAllText, which
                // overwrites it.
                string predominantLanguage = "en";

                var vm = GetAnalysisViewModel();
                // Realtime checking is stopped before a full analysis so both do not write
                // highlights into the same overlay.
                StopRealtime(vm, activeDoc);

                var selectionMode = WordUtils.GetSelectionMode(activeDoc);

                var highlighter = UseOverlay ? _taskPaneManager.HighlightsOverlayByDocument(this.GetTaskPaneKey(activeDoc), activeDoc) : null;
                using (var selectionWrapper = GetSelectionWrapper(
                        activeDoc,
                        progress,
                        highlighter,
                        selectionMode, vm.CurrentRegenState.Cts.Token))
                {
                    var isLargeText = false;
                    var isEmptyText = false;

                    if (selectionMode == SelectionMode.BodyText)
                    {
                        using (var paragraphs = activeDoc.Paragraphs)
                        {
                            // A paragraph count is cheaper than reading the text. For example, 150
                            // paragraphs mark the text as large without fetching it, and the
                            // emptiness check is then skipped.
                            if (paragraphs.Count > 100)
                            {
                                isLargeText = true;
                            }
                        }

                        if (!isLargeText)
                        {
                          var text=   GetAllText(true, out predominantLanguage);
                            
                            isLargeText = text.Length > PwaSettings.AnalysisTextLengthThreshold;
                            isEmptyText = String.IsNullOrEmpty(text.Trim());
                        }
                    }

                    // isEmptyText can only become true in BodyText mode when the paragraph count
                    // stays at 100 or below.
                    if (isEmptyText)
                    {
                        NoTextCancelMsg();
                        return;
                    }

                    if (isLargeText)
                    {
                        if (LargeTextCancelQ())
                            return;
                    }


                   
                    using (var win = GetWindowFromDoc(activeDoc))
                        win?.SetFocus();
                   

                    // Fetched again because the pane and model may have been created or replaced
                    // since the first lookup.
                    vm = GetAnalysisViewModel();

                    if (vm != null)
                    {
                        var taskPane = _taskPaneManager.GetTaskAnalysisPane(this.GetTaskPaneKey(activeDoc), activeDoc);
                        if (taskPane != null)
                        {
                            // The pane is hidden while the analysis runs. The taskPane reference
                            // captured above is reused to show it again on AllDone.
                            _taskPaneManager.HideTaskPane(this.GetTaskPaneKey(activeDoc), activeDoc);
                        }

                        TextAnalysisRequest.LanguageEnum language = TextAnalysisRequest.LanguageEnum.AUTO;

                       
                        if (LanguageUtils.IsLanguageEnUk(predominantLanguage ?? ""))
                        {
                            language = TextAnalysisRequest.LanguageEnum.ENGB;
                        }
                        else if (LanguageUtils.IsLanguageEnUs(predominantLanguage ?? ""))
                        {
                            language = TextAnalysisRequest.LanguageEnum.ENUS;
                        }
                        else
                        {
                            language = TextAnalysisRequest.LanguageEnum.AUTO;
                        }
                        vm.AnalysisLanguage = language;

                        CreateHighlightOverlay();


                        // Wait blocks the spinner's worker until the analysis and this
                        // continuation finish, so the cancellation token and the spinner stay in
                        // use for the whole run. AllDone turns tracking on and shows the pane and
                        // overlay on the main thread. Every other result clears IsBusy, and
                        // AuthorizationFailure also re-checks the license.
                        vm.Analyze(progress, selectionWrapper, vm.CurrentRegenState.Cts.Token, new List<string>() { tag })
                         .ContinueWith(analysisResult =>
                    {
                        if (analysisResult.Result != AnalysisResult.AllDone)
                        {
                            lock (BusyLk)
                            {
                                IsBusy = false;
                            }
                        }

                        if (analysisResult.Result == AnalysisResult.AllDone)
                        {
                            if (vm != null)
                            {
                                vm.SelectionChangeTracking = true;
                            }

                            TaskRunner.Instance.RunInWordMainThreadAsync(() =>
                            {
                                _taskPaneManager.ShowAnalysisTaskPane(taskPane.Pane, vm, true);
                                highlighter?.ForceRedrawAndShow();
                            }, false);
                        }

                        if (analysisResult.Result == AnalysisResult.AuthorizationFailure)
                        {
                            HandleAuthFailure();
                        }
                    }).Wait();


                    }



                }
            }
        }

        /// <summary>
        /// The license is validated on the calling thread. The problems dialog is posted to the
        /// main thread only when the license is invalid, and IsExpired is read as nullable, so only
        /// an explicit true counts as expired.
        /// </summary>
        private void HandleAuthFailure()
        {
            var lic = CheckLicense();

            TaskRunner.Instance.RunInWordMainThreadAsync(() =>
            {
                if (lic.IsValid == false)
                {
                    ShowLicenseProblemsDialog(lic.IsExpired == true, CreateSettingsViewModel());
                }
            }, false);
        }

        /// <summary>
        /// Set at the start of DoAction. It is cleared on a failed license check, after the summary
        /// action, when an analysis ends with any result other than AllDone, and when summary
        /// content arrives.
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Run when an analysis run is cancelled. It clears the model's results, stops realtime,
        /// turns off selection tracking and removes the active document's pane entirely.
        /// </summary>
        public void ClearAllHighlights()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    var vm = GetAnalysisViewModel();
                    vm?.ClearAll();
                    if (vm != null)
                    {
                        StopRealtime(vm, activeDoc);
                        vm.SelectionChangeTracking = false;
                    }

                    _taskPaneManager.RemoveTaskPane(this.GetTaskPaneKey(activeDoc));
                }
            }
        }

        /// <summary>
        /// Uses Word's Find as a format-only search: an empty Text with Format true matches runs
        /// whose shading has the given colour. Each match's shading is set back to automatic, and
        /// Move advances the range. The Find state is reset at the end so later Find use does not
        /// inherit the format criteria.
        /// </summary>
        private void ClearRangeHighlights(Range paraRange, WdColor color)
        {
            var txt = paraRange.Text;
            paraRange.Find.ClearFormatting();
            paraRange.Find.Format = true;
            paraRange.Find.Text = "";
            paraRange.Find.Replacement.Text = "";
            paraRange.Find.Forward = true;
            paraRange.Find.Wrap = WdFindWrap.wdFindContinue;
            paraRange.Find.Font.Shading.BackgroundPatternColor = color;

            // We need to set background colour manually because the shading  for track changes
            // Is special and overrides any highlighting that we do programmatically
            while (paraRange.Find.Execute())
            {
                ((dynamic)paraRange.Find.Parent).Font.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                // Move with no arguments collapses the range and steps past the match, so the next
                // Execute continues from there.
                paraRange.Move();
            }

            paraRange.Find.Format = false;
            paraRange.Find.ClearFormatting();
        }


        /// <summary>
        /// Clearing the field lets the next summary run create a new window instead of reusing a
        /// closed one.
        /// </summary>
        private void Summary2nWin_Closed(object sender, EventArgs e)
        {
            _summary2nWin = null;
        }

        /// <summary>
        /// Returns true only when a license code was entered, and that code is then saved in the
        /// background. A dismissed dialog without a code returns false. Choosing the license-code
        /// option opens settings and requesting a trial opens the trial address, and both return
        /// false, so the caller's action does not proceed.
        /// </summary>
        protected bool ShowWelcomeMessage(SettingsPwaViewModel svm)
        {
            var win = new WinWelcomeDialog();
            var welcomeViewModel = new WelcomeViewModel();
            win.DataContext = welcomeViewModel;
            win.ShowDialog();

            // A code typed into the dialog counts even when the dialog result is not true, because
            // this test needs both conditions to fail.
            if (true != win.DialogResult && string.IsNullOrWhiteSpace(welcomeViewModel.LicenseCode))
            {
                // closed the window
                return false;
            }
            if (!string.IsNullOrWhiteSpace(welcomeViewModel.LicenseCode))
            {
                svm.LicenceCode = welcomeViewModel.LicenseCode;
                CommitSettings(svm);
                return true;
            }
            if (welcomeViewModel.IsLicenceCode)
            {

                ShowSettingsDialog(svm);
                return false;
            }
            if (welcomeViewModel.IsTrialRequested)
            {
                Process.Start(new ProcessStartInfo(PwaSettings.Instance.RequestTrialAddress));
                return false;
            }

            return false;
        }

        /// <summary>
        /// Always returns false. After OK, at most one follow-up runs, checked in the order
        /// settings, contact, renew.
        /// </summary>
        protected bool ShowLicenseProblemsDialog(bool isExpired, SettingsPwaViewModel svm)
        {
            var win = new WinLicenseProblemsDialog(GetOfficeWindowForDocument().GetHwnd());
            var problemsViewModel = new LicenseProblemsViewModel();
            problemsViewModel.NeedsRenewing = isExpired;
            problemsViewModel.Message = isExpired ? AppStrings.License_has_expired : AppStrings.Your_license_is_invalid;
            win.DataContext = problemsViewModel;
            win.ShowDialog();
            if (true != win.DialogResult)
            {
                // closed the window
                return false;
            }
            if (problemsViewModel.SettingsRequested)
            {

                ShowSettingsDialog(svm);
            }
            else if (problemsViewModel.ContactRequested)
            {
                Process.Start(new ProcessStartInfo(PwaSettings.Instance.ContactAddress));
            }
            else if (problemsViewModel.RenewRequested)
            {
                Process.Start(new ProcessStartInfo(PwaSettings.Instance.RenewalAddress));
            }

            return false;
        }

        private void CommitSettings(SettingsPwaViewModel vm)
        {
            // The save runs on a background task that keeps the current culture. Callers do not
            // wait for it, and failures are only logged.
            Task.Factory.StartNewWithPersistedCulture(() =>
            {
                try
                {
                    vm.SaveSettigns();
                }
                catch (Exception ex)
                {
                    ExceptionUtils.LogException(ex);
                }
            });
        }

        protected SettingsPwaViewModel CreateSettingsViewModel(PwaSettings iSettings, IEnumerable<PwaReport> reports, IPwaService pwaSvc)
        {
            var currentVersion = CommonUtils.GetCurrentAssemblyVersion();
            // The final argument is the negation of CanScrollIntoView.
            return new SettingsPwaViewModel(
                iSettings,
                currentVersion,
                reports,
                pwaSvc,
                !CanScrollIntoView());
        }

        public void ShowSettingsDialog(SettingsPwaViewModel vm)
        {
            var win = new WinSettings
            {
                DataContext = vm,
                Width = 820,
                Height = 560,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            win.ShowDialog();
            // Settings are committed only when the dialog closes with OK. Cancel leaves the view
            // model's edits unsaved.
            if (true == win.DialogResult)
            {
                CommitSettings(vm);
            }
        }
        #region Realtime


        /// <summary>
        /// Forwards a timer tick to the subclass's handler.
        /// </summary>
        private void SelectionChangedTimer_TickChecker(object sender, EventArgs e)
        {
         
            SelectionChangedTimer_Tick(sender, e);
        }

        /// <summary>
        /// A no-op when there is no model or realtime is off. Otherwise checking is paused rather
        /// than stopped, RealtimeStopped is raised with null arguments and the overlay is hidden.
        /// </summary>
        public void PauseRealtime(AnalysisViewModel vm, ManagedDocument activeDoc)
        {
            if (vm == null)
            {
                return;
            }
            if (vm.RealtimeEnabled)
            {
                vm.PauseRealtimeChecking();
                RealtimeStopped?.Invoke(this, null);
                _taskPaneManager.HighlightsOverlayByDocument(this.GetTaskPaneKey(activeDoc), activeDoc)?.Hide();
            }
        }


        /// <summary>
        /// Selection tracking always stops. The overlay is hidden here only when realtime is off,
        /// because the realtime pause hides it on its own path.
        /// </summary>
        public void PauseSidebar(AnalysisViewModel vm, ManagedDocument activeDoc)
        {
            if (vm == null)
            {
                return;
            }

            vm.SelectionChangeTracking = false;

            if (!vm.RealtimeEnabled)
            {
                // hide overlay if its not being used in realtime

                _taskPaneManager.HighlightsOverlayByDocument(this.GetTaskPaneKey(activeDoc), activeDoc)?.Hide();
            }
        }

        /// <summary>
        /// The sidebar is restored only when realtime is off and a previous analysis left tags.
        /// Otherwise there is nothing to redraw.
        /// </summary>
        public void StartSidebar(AnalysisViewModel vm, ManagedDocument activeDoc)
        {
            if (vm == null)
            {
                return;
            }

            if (!vm.RealtimeEnabled)
            {
                if (vm.SdkTags != null && vm.SdkTags.Any())
                {
                    vm.SelectionChangeTracking = true;
                    _taskPaneManager.HighlightsOverlayByDocument(this.GetTaskPaneKey(activeDoc), activeDoc)?.ForceRedrawAndShow();
                }

            }

        }
        /// <summary>
        /// Unlike PauseRealtime, this stops checking outright and also hides the pane.
        /// </summary>
        public void StopRealtime(AnalysisViewModel vm, ManagedDocument activeDoc)
        {
            if (vm == null)
            {
                return;
            }
            if (vm.RealtimeEnabled)
            {
                vm.SelectionChangeTracking = false;
                vm.StopRealtimeChecking();
                _taskPaneManager.HideTaskPane(this.GetTaskPaneKey(activeDoc), activeDoc);
                RealtimeStopped?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Returns false when the license or welcome check fails, when the document is read-only,
        /// or when checking fails to start. The writing style is read through a lambda, so later
        /// settings changes apply. RealtimeStarted is raised even when no document is active.
        /// </summary>
        public bool StartRealtime(AnalysisViewModel vm)
        {
            if (!CheckLicenseAndWelcomeUser())
            {
                return false;
            }

            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    if (activeDoc.ReadOnly)
                    {
                        return false;
                    }

                    _taskPaneManager.HighlightsOverlayByDocument(this.GetTaskPaneKey(activeDoc), activeDoc)?.UnHide();
                    var doc = GetActiveDoc();
                    if (!vm.StartRealtimeChecking(
                        new WordDocumentWrapper(
                            doc,
                            GetOfficeWindowForDocument(),
                            () => PwaSettings.Instance.WritingStyle
                            )))
                    {
                        return false;
                    }
                    var scrollable = this.CanScrollIntoView();
                    if (!_taskPaneManager.HasTaskAnalysisPane(this.GetTaskPaneKey(activeDoc), activeDoc))
                    {
                        var window = GetOfficeWindowForDocumentInternal();
                        _taskPaneManager.AddAnalysisTaskPane(vm, this.GetTaskPaneKey(activeDoc), window, GetTaskPaneParent(window));
                    }
                    _taskPaneManager.ShowAnalysisTaskPane(vm, this.GetTaskPaneKey(activeDoc), activeDoc);
                    _taskPaneManager.HighlightsOverlayByDocument(this.GetTaskPaneKey(activeDoc), activeDoc)?.ForceRedrawAndShow();
                    vm.SelectionChangeTracking = true;
                }

            }
            RealtimeStarted?.Invoke(this, null);
            return true;
        }

        private bool _shouldTrackSelection = false;
        public event EventHandler RealtimeStopped;
        public event EventHandler RealtimeStarted;

        /// <summary>
        /// The key taken before a save. After the save it is compared with the current key, because
        /// the key derived from a document can differ once it is saved.
        /// </summary>
        private TTaskPaneKey _preSaveTaskPaneKey;

        public void DocumentBeforeSave(Document doc)
        {

            // wrap: false is used here as in the other document event handlers.
            var managedDoc = new ManagedDocument(doc, wrap: false);
            if (!_taskPaneManager.HasTaskAnalysisPane(this.GetTaskPaneKey(managedDoc), managedDoc))
            {
                return;
            }

            // The pre-save key is recorded only when the overlay is not used, so with UseOverlay
            // true no re-keying happens after a save.
            if (UseOverlay)
            {
                return;
            }

            _preSaveTaskPaneKey = this.GetTaskPaneKey(managedDoc);
        }

        public void DocumentAfterSave(Document doc)
        {
            var managedDoc = new ManagedDocument(doc, wrap: false);
            if (!_taskPaneManager.HasTaskAnalysisPane(this.GetTaskPaneKey(managedDoc), managedDoc))
            {
                return;
            }

            var currentPosKey = this.GetTaskPaneKey(managedDoc);
            // If the key changed across the save, the pane is moved to the new key so later
            // lookups by the current key still find it.
            if (_preSaveTaskPaneKey != null && !_preSaveTaskPaneKey.Equals(currentPosKey))
            {
                _taskPaneManager.ChangeTaskPaneKey(_preSaveTaskPaneKey, currentPosKey);
            }

            // Ignore data is saved after every save of a document that has a pane.
            SaveIgnoreData(doc);
        }

        public void BeforeDocumentClose(Document doc)
        {
            // Ignore data is saved only when the document has no unsaved changes, so discarded
            // edits do not carry over. Realtime is then stopped and the pane removed either way.
            if (doc.Saved)
            {
                SaveIgnoreData(doc);
             
            }
            var managedDoc = new ManagedDocument(doc, wrap: false);
            using (managedDoc)
            {
                StopRealtime(GetAnalysisViewModel(managedDoc), managedDoc);

                _taskPaneManager.RemoveTaskPane(this.GetTaskPaneKey(managedDoc));
            }
        }

        private void SaveIgnoreData(Document doc)
        {
            var managedDoc = new ManagedDocument(doc, wrap: true);
            using (managedDoc)
            {
                var vm = GetAnalysisViewModel(managedDoc);
                vm?.SaveIgnoreData(managedDoc);
            }
        }


        /// <summary>
        /// The text is probed for size and language only. The word cloud window is created once and
        /// reused, a busy window blocks a new run, and the window reads the document text through
        /// the GetDocText delegate when it regenerates.
        /// </summary>
        public void RunWordCloud()
        {
            string predominantLanguage = "en";
            var text = GetAllText(true, out predominantLanguage);

            WordCloudRequest.LanguageEnum language = WordCloudRequest.LanguageEnum.AUTO;
            if (LanguageUtils.IsLanguageEnUk(predominantLanguage ?? ""))
            {
                language = WordCloudRequest.LanguageEnum.ENGB;
            }
            else if (LanguageUtils.IsLanguageEnUs(predominantLanguage ?? ""))
            {
                language = WordCloudRequest.LanguageEnum.ENUS;
            }
            else
            {
                language = WordCloudRequest.LanguageEnum.AUTO;
            }


            if (text.Length > PwaSettings.AnalysisTextLengthThreshold)
            {
                // For example, over the threshold, any answer other than Yes abandons the word
                // cloud before a window is created or shown.
                var result = MessageBox.Show(
                  GetMessageBoxOwner(),
                       AppStrings.You_have_chosen_to_analyze_a_large_amount_of_text,
                        AppStrings.Continue_with_large_text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1);

                if (result != DialogResult.Yes)
                    return;
            }

            WordCloudSettingsViewModel vm = null;


            if (_winWordCloud == null)
            {

                _winWordCloud = new WinWordCloud();
                // Topmost, unlike the summary window. The startup location is set twice, and the
                // later CenterOwner value is the one that stays.
                _winWordCloud.Topmost = true;
                _winWordCloud.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                _winWordCloud.Width = 800;
                _winWordCloud.Height = 600;
                _winWordCloud.MinWidth = 300;
                _winWordCloud.MinHeight = 300;
                _winWordCloud.WindowStartupLocation = WindowStartupLocation.CenterOwner;
              
                vm = new WordCloudSettingsViewModel();
                _winWordCloud.Closed += WinWordCloud_Closed;
            }
            else // Show the one thats there
            {
                // On the reuse path the view model is taken from the existing window. A running
                // generation makes this call return at once.
                vm = _winWordCloud.DataContext as WordCloudSettingsViewModel;
                if (vm.IsBusy)
                {
                    return; // let them use the busy window to cancel
                }
            }

            vm.Language = language;
            
            // The document is read again each time the delegate runs, so a regeneration uses the
            // current text rather than the probe text. It returns an empty string when no document
            // is active.
            vm.GetDocText = () =>
            {
                using (var activeDoc = GetActiveDoc())
                {
                    if (activeDoc != null)
                    {
                        var highlighter = UseOverlay ? _taskPaneManager.HighlightsOverlayByDocument(this.GetTaskPaneKey(activeDoc), activeDoc) : null;
                        var selectionMode = WordUtils.GetSelectionMode(activeDoc);
                        var selectionWrapper = GetSelectionWrapper(
                                    activeDoc,
                                    null,
                                    highlighter,
                                    selectionMode, default(CancellationToken));

                        using (selectionWrapper)
                        using (var docText = selectionWrapper.GetText(null, default(CancellationToken), false))
                            return docText.Text;
                    }
                }
                return string.Empty;
            };

            // A new window gets its DataContext only here, after the language and the text
            // delegate are set on the view model.
            _winWordCloud.DataContext = vm;
            _winWordCloud.Show();
            _winWordCloud.Focus();
            vm.CmdRegenerate.Execute(null);
            
        }

        
      
        private void WinWordCloud_Closed(object sender, EventArgs e)
        {
            _winWordCloud = null;
        }


        #endregion Realtime

        /// <summary>
        /// Virtual so subclasses can replace the cleanup. The base passes null to the manager.
        /// </summary>
        public virtual void RemoveOrphanedTaskPanes()
        {
            _taskPaneManager.RemoveOrphanedTaskPanes(null);
        }

        public void HideTaskPane(ManagedDocument doc)
        {
            _taskPaneManager.HideTaskPane(this.GetTaskPaneKey(doc), doc);
        }

        /// <summary>
        /// Returns the window of the active document's pane, or null when no document is active or
        /// no pane exists. Many callers fall back to GetOfficeWindowForDocumentInternal.
        /// </summary>
        public IOverlaidWindow GetOfficeWindowForDocument()
        {

            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    return _taskPaneManager.GetTaskAnalysisPane(this.GetTaskPaneKey(activeDoc), activeDoc)?.Window;
                }
            }

            return null;
        }



        public bool IsOverlayVisible(ManagedDocument docValue)
        {
            // true only when the manager, the overlay and its visibility all resolve, so a missing
            // overlay reads as not visible.
            return _taskPaneManager?.HighlightsOverlayByDocument(this.GetTaskPaneKey(docValue), docValue)?.IsVisible == true;
        }

        public void HideOverlay(ManagedDocument docValue)
        {
            _taskPaneManager?.HighlightsOverlayByDocument(this.GetTaskPaneKey(docValue), docValue)?.Hide();
        }

        /// <summary>
        /// A no-op while selection tracking is off, so a paused sidebar does not reappear.
        /// </summary>
        public void UnHideOverlay(ManagedDocument docValue, AnalysisViewModel vm)
        {
            if (!vm.SelectionChangeTracking)
                return;
            _taskPaneManager?.HighlightsOverlayByDocument(this.GetTaskPaneKey(docValue), docValue)?.UnHide();
        }

        /// <summary>
        /// Skipped while tracking is off for the same reason as UnHideOverlay.
        /// </summary>
        public void ForceRedrawDebounced(ManagedDocument docValue, AnalysisViewModel vm)
        {
            if (!vm.SelectionChangeTracking)
                return;
            _taskPaneManager?.HighlightsOverlayByDocument(this.GetTaskPaneKey(docValue), docValue)?.ForceRedrawDebounced();
        }

        /// <summary>
        /// Only a caret in the main text story moves the current tag. For example, Start 10 and End
        /// 10 sets the position and tells the pane's control which tag was selected, while 10 to 15
        /// is ignored. Errors are logged rather than raised into Word's event.
        /// </summary>
        public void Application_WindowSelectionChange(ManagedSelection sel1)
        {
            var sel = sel1;
           
            if (sel.StoryType != WdStoryType.wdMainTextStory)
            {
                return;
            }

            try
            {
               
                using (var doc = sel.Document)
                {
                    var vm = GetAnalysisViewModel(doc);

                    using (var range = sel.Range)
                    {
                        var hasText = range.Start != range.End;
                        // We can only select tags if there is no selection
                        if (vm != null && !hasText)
                        {
                            var newTag = vm.SetCurrentPosition(new WordRange(range));

                            var taskPane = _taskPaneManager.GetTaskAnalysisPane(this.GetTaskPaneKey(doc), doc);
                            if (taskPane != null)
                            {
                                (((ElementHost)taskPane.Pane.Control.Controls[0]).Child as TaskPaneControl)?.
                                    OnTagSelected(newTag);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogException(ex);
            }
        }

        /// <summary>
        /// Toggles realtime for the active document. Before starting, the auto-start question may
        /// be asked once.
        /// </summary>
        public void ToggleRealtime()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    var vm = GetAnalysisViewModel(activeDoc);
                    if (vm.RealtimeEnabled)
                    {
                        StopRealtime(vm, activeDoc);
                    }
                    else
                    {
                        AutoStartQuestion();
                        StartRealtime(vm);
                    }
                }
            }
        }

        /// <summary>
        /// A true CanScrollIntoView selects the Word pair of settings, and false selects the
        /// Outlook pair. The question is asked only when that host has neither been asked nor
        /// enabled. The asked flag is set whatever the answer, and the settings are saved.
        /// </summary>
        private void AutoStartQuestion()
        {
            var word = CanScrollIntoView();
            if ((word && !PwaSettings.Instance.AutoStartRealtimeWordAsked && !PwaSettings.Instance.AutoStartRealtimeWord)
                || (!word && !PwaSettings.Instance.AutoStartRealtimeOutlookAsked && !PwaSettings.Instance.AutoStartRealtimeOutlook))
            {
                var result = System.Windows.MessageBox.Show("Would you like to start realtime checking automatically in the future? You can change this setting at any time.",
                       "Auto Start", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    if (word)
                    {
                        PwaSettings.Instance.AutoStartRealtimeWord = true;
                    }
                    else
                    {
                        PwaSettings.Instance.AutoStartRealtimeOutlook = true;
                    }
                }

                if (word)
                {
                    PwaSettings.Instance.AutoStartRealtimeWordAsked = true;
                }
                else
                {
                    PwaSettings.Instance.AutoStartRealtimeOutlookAsked = true;
                }
                PwaSettings.Instance.Save();
            }
        }

        /// <summary>
        /// Disposes the overlay, then hides and removes the active document's pane.
        /// </summary>
        public void CloseCurrent()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    _taskPaneManager.HighlightsOverlayByDocument(this.GetTaskPaneKey(activeDoc), activeDoc)?.Dispose();
                    _taskPaneManager.HideTaskPane(this.GetTaskPaneKey(activeDoc), activeDoc);
                    _taskPaneManager.RemoveTaskPane(this.GetTaskPaneKey(activeDoc));
                }
            }
        }

        public void Dispose()
        {
            // The timer stops first so no ticks reach the subclass while the panes are being
            // disposed. Each pane then has realtime stopped, and its model, pane and overlay
            // disposed.
            _selectionChangedTimer?.Stop();
            _selectionChangedTimer?.Dispose();
            foreach (var p in _taskPaneManager.GetTaskPanes())
            {
                p.Model?.StopRealtimeChecking();
                p.Model?.Dispose();
                p.Pane?.Dispose();
                p.Overlay?.Dispose();
            }
        }
    }
}
