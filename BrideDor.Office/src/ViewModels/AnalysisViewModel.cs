/*
 * View model for the task pane of a Word document or an Outlook mail body. FollowSelection
 * compares the caret start, the current paragraph end and the document end with the stored values.
 * When any of them changes while tracking is on, it stores the new values and resolves the
 * suggestion at a collapsed caret in the main text story. Document-type data is loaded and saved
 * per saved document, except in Outlook. The sidebar and feedback-history flags are derived from a
 * few fields, so setters raise change events for each dependent property.
 */
using System.Runtime.CompilerServices;
using System;
using ManagedOffice;
using BrideDor.Goals;
using BrideDor.PritenoService;
using BrideDor.StoryEdit;
using BrideDor.UserInteractions;
using BrideDor.ViewModels.SummaryReport;
using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Realtime;
using MelmeFen.UserInteractions;
using MelmeFen.WordHighlights;
using PRITENOTextObjectModel;
using PRITENOOfficeMonitor;
using PRITENOUtils.Common.MainRibbonMnu;
using Word = Microsoft.Office.Interop.Word;

namespace BrideDor.ViewModels
{
    public partial class AnalysisViewModel : AnalysisViewModelBase
    {
        private readonly bool _isOutlook;
        /// <summary>
        /// Word's predefined \Para bookmark is fetched once and reused; its End follows the
        /// paragraph holding the selection, and Dispose releases it.
        /// </summary>
        private ManagedBookmark _currentParagraphBookmark;
        private bool _showReportsArchives;
        private StoredReportViewModel _dockedReport;

        public AnalysisViewModel(PritenoSettings settings, IPritenoService pritenoService, Action forceRedraw, IOverlaidWindow window, bool canScrollIntoView, bool isOutlook, string documentName, string appName)
            : base(settings, pritenoService, forceRedraw, window, canScrollIntoView, documentName, appName, false)
        {
            _isOutlook = isOutlook;
        }

        public ManagedDocument GetDocument()
        {
            return (ManagedDocument)base.GetDocument();
        }

        public event EventHandler<ReportHistoryItemInfo> OpenReportHistoryItemRequested;

        public event EventHandler RunCritiqueRequested;

        public int GetCurrentParagraphEnd(ManagedDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

            if (_currentParagraphBookmark == null)
            {
                using (var bookmarks = doc.Bookmarks)
                {
                    _currentParagraphBookmark = bookmarks[@"\Para"];
                }
            }

            return _currentParagraphBookmark.End;
        }

        /// <summary>
        /// Follows the caret in the document's window (Word's, or a mail body's): once the selection moves, the
        /// suggestion under the caret is selected.
        /// </summary>
        public void FollowSelection(ManagedDocument doc, ManagedSelection sel)
        {
            if (!SelectionChangeTracking)
            {
                return;
            }

            var newSelStart = sel.Start;

            var newParaEnd = -1;
            try
            {
                // If the bookmark cannot be read, the end of the selection's first paragraph is
                // used instead; with no paragraph it stays -1.
                newParaEnd = GetCurrentParagraphEnd(doc);
            }
            catch
            {
                using (var paragraphs = sel.Paragraphs)
                using (var paragraph = paragraphs.First)
                {
                    if (paragraph != null)
                    {
                        using (var paragraphRange = paragraph.Range)
                        {
                            newParaEnd = paragraphRange.End;
                        }
                    }
                }
            }

            int newDocEnd;
            using (var content = doc.Content)
            {
                newDocEnd = content.End;
            }

            int prevSelStart = SelectionStart;
            int prevParaEnd = CurrentParagraphEnd;
            int prevDocEnd = DocumentEnd;

            // A change in any of the three values counts as a selection change.
            if (newSelStart != prevSelStart ||
                newParaEnd != prevParaEnd ||
                newDocEnd != prevDocEnd)
            {
                SelectionStart = newSelStart;
                CurrentParagraphEnd = newParaEnd;
                DocumentEnd = newDocEnd;

                // When the stored start was -1, the new values are only recorded and nothing is
                // resolved.
                if (prevSelStart != -1)
                {
                    HandleSelectionChange(sel);
                }
            }
        }

        private void HandleSelectionChange(ManagedSelection selection)
        {
            // Headers, footnotes, comments and other stories are ignored.
            if (selection.StoryType != Word.WdStoryType.wdMainTextStory)
            {
                return;
            }

            var end = selection.End;
            // Only a collapsed caret is resolved.
            if (selection.Start == end)
            {
                try
                {
                    // Avoid re-resolving the same tag
                    if (SidebarVM != null)
                    {
                        // If the current tag ends exactly at the caret, the work is skipped;
                        // errors reading the tag fall through to resolving again.
                        var currTagRange = CurrentTag?.Range?.GetRange();
                        if (currTagRange?.End == end)
                        {
                            return;
                        }
                    }
                }
                catch
                {
                }

                using (var range = selection.Range)
                {
                    // The range wrapper is disposed once the position has been set.
                    SetCurrentPosition(new WordRange(range, true, ""), false);
                }
            }
        }

        public override void LoadDocumentTypeData(IDocument doc)
        {
            LoadDocumentTypeDataImpl((ManagedDocument)doc);
        }

        private void LoadDocumentTypeDataImpl(ManagedDocument doc)
        {
            if (_isOutlook)
            {
                return;
            }

            try
            {
                // Unsaved documents have an empty Path and are skipped; the data is keyed by the
                // full name.
                if (doc != null && !string.IsNullOrEmpty(doc.Path))
                {
                    DocumentTypeData = DocumentTypeStore.LoadDocumentTypeData(doc.FullName);
                    // Document settings are refreshed after new data is loaded.
                    DocSettings.Update();
                }
            }
            catch
            {
                // In certain multi-user Office environment, we don't have write permission
                // and can't create our own document-type data file. That's fine.
            }
        }

        public override void SaveDocumentTypeData(IDocument doc)
        {
            SaveDocumentTypeDataImpl((ManagedDocument)doc);
        }

        private void SaveDocumentTypeDataImpl(ManagedDocument doc)
        {
            if (_isOutlook)
            {
                return;
            }

            try
            {
                // Nothing is written unless data was loaded or set.
                if (doc != null && !string.IsNullOrEmpty(doc.Path) && DocumentTypeData != null)
                {
                    DocumentTypeStore.SaveDocumentTypeData(doc.FullName, DocumentTypeData);
                }
            }
            catch
            {
                // In certain multi-user Office environment, we don't have write permission
                // and can't create our own document-type data file. That's fine.
            }
        }

        public void OpenReportHistoryItem(ReportHistoryItemInfo item)
        {
            OpenReportHistoryItemRequested?.Invoke(this, item);
        }

        public void RunCritique()
        {
            RunCritiqueRequested?.Invoke(this, EventArgs.Empty);
        }

        public void OpenFeedbackHistory()
        {
            // With no docked report and the archive shown, IsFeedbackHistoryOpen becomes true.
            DockedReport = null;
            ShowReportsArchive = true;
        }

        public void CloseFeedbackHistory()
        {
            DockedReport = null;
            ShowReportsArchive = false;
        }

        public override void Dispose()
        {
            // The bookmark is released before the base class cleans up.
            _currentParagraphBookmark?.Dispose(); _currentParagraphBookmark = null;
            base.Dispose();
        }

        public override bool AllowRephraseAndSparks
        {
            // Allowed while there is no sidebar view model or while selection tracking is off.
            get { return SidebarVM == null || !SelectionChangeTracking; }
        }

        public bool ShowRealtimeSidebar
        {
            get { return RealtimeEnabled; }
        }

        public bool ShowReportSidebar
        {
            // Hidden in realtime mode and while the reports archive is shown.
            get { return !RealtimeEnabled && !ShowReportsArchive; }
        }

        public bool ShowReportsArchive
        {
            get
            {
                return _showReportsArchives;
            }

            private set
            {
                if (_showReportsArchives == value)
                {
                    return;
                }

                _showReportsArchives = value;
                // The derived properties read this field, so their bindings are told too.
                RaisePropertyChanged(nameof(ShowReportSidebar));
                RaisePropertyChanged(nameof(IsFeedbackHistoryOpen));
                RaisePropertyChanged(nameof(ShowReportsArchive));
            }
        }

        public StoredReportViewModel DockedReport
        {
            get { return _dockedReport; }

            set
            {
                // Equals returns early when the new value is the same reference or compares equal.
                if (Equals(_dockedReport, value))
                {
                    return;
                }

                _dockedReport = value;
                RaisePropertyChanged(nameof(IsFeedbackHistoryOpen));
                RaisePropertyChanged(nameof(DockedReport));
            }
        }

        public bool IsFeedbackHistoryOpen
        {
            get { return ShowReportsArchive && DockedReport == null; }
        }

        protected override bool IsEmail
        {
            get { return _isOutlook; }
        }

        protected override IUserInteractions CreateInteractions(IOverlaidWindow window)
        {
            // The lambda reads SelectionChangeTracking on each call, so the interactions see its
            // current value.
            return new OfficeUserInteractions(window, () => SelectionChangeTracking, this);
        }

        public override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);
            // RealtimeEnabled feeds both sidebar flags; the nested calls come back through this
            // override, but their names do not match, so there is no loop.
            if (propertyName == nameof(RealtimeEnabled))
            {
                RaisePropertyChanged(nameof(ShowRealtimeSidebar));
                RaisePropertyChanged(nameof(ShowReportSidebar));
            }
        }

        protected override IEditorDirtyChecker CreateEditorDirtyChecker(IOverlaidWindow window)
        {
            return new EditorDirtyChecker(window);
        }
    }
}
