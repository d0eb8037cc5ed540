/*
 * Keeps one DocumentWindow entry per Word window handle and routes Word application events to each
 * entry's analysis manager. Initialize subscribes to activation, selection, save and close events
 * and registers the windows already open. Later windows are added when they are first activated.
 * An entry is removed, and its analysis manager disposed, when its document is about to close or
 * at Shutdown. Each add and remove raises DocumentWindowsChanged, and a realtime start or stop in
 * any entry is relayed as WindowIsRealtimeOnChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideDor.ApplicationShared;
using BrideDor;
using BrideDor.StoryEdit;
using ManagedOffice;
using MelmeFen.Utils;
using PRITENOOfficeMonitor;
using Word = Microsoft.Office.Interop.Word;

namespace MiviDor
{
    /// <summary>
    /// One <see cref="DocumentWindow"/> per Word window, made as Word shows the window and dropped when its
    /// document closes; forwards Word's selection, save and activation events to the window's analysis manager.
    /// </summary>
    public class DocumentWindowManager
    {
        /// <summary>
        /// Entries are looked up by Hwnd, so GetOrAdd never adds a second entry for a handle
        /// already present.
        /// </summary>
        private readonly List<DocumentWindow> _windows = new List<DocumentWindow>();
        private Word.Application _application;
        private TaskPaneManager _taskPaneManager;

        public static DocumentWindowManager Current { get; } = new DocumentWindowManager();

        /// <summary>
        /// Set by Initialize and cleared by Shutdown, which makes a repeated Shutdown return early.
        /// </summary>
        public bool IsInitialized => _application != null;

        /// <summary>
        /// Asks each wrapped Word window whether it is active, and returns null when none of the
        /// tracked windows is.
        /// </summary>
        public DocumentWindow ActiveWindow => _windows.FirstOrDefault(x => x.Window.Active);

        public event EventHandler DocumentWindowsChanged;

        public event EventHandler WindowIsRealtimeOnChanged;

        internal void Initialize(Word.Application application, TaskPaneManager taskPaneManager)
        {
            _application = application;
            _taskPaneManager = taskPaneManager;
            application.WindowActivate += OnWindowActivate;
            application.WindowSelectionChange += OnWindowSelectionChange;
            application.DocumentBeforeSave += OnDocumentBeforeSave;
            application.DocumentBeforeClose += OnDocumentBeforeClose;
            // Without this, windows opened before the add-in loaded would get no entry until Word
            // activated them.
            foreach (Word.Window window in application.Windows)
            {
                GetOrAdd(window);
            }
        }

        internal void Shutdown()
        {
            if (_application == null)
            {
                return;
            }

            _application.WindowActivate -= OnWindowActivate;
            _application.WindowSelectionChange -= OnWindowSelectionChange;
            _application.DocumentBeforeSave -= OnDocumentBeforeSave;
            _application.DocumentBeforeClose -= OnDocumentBeforeClose;
            // Iterates a copy because Remove deletes from _windows during the loop.
            foreach (var window in _windows.ToList())
            {
                Remove(window);
            }

            _application = null;
        }

        public DocumentWindow GetByWindow(Word.Window window)
        {
            // Matches by the window handle, read once here, rather than by object identity.
            var hwnd = window.Hwnd;
            return _windows.FirstOrDefault(x => x.Hwnd == hwnd);
        }

        private DocumentWindow GetOrAdd(Word.Window window)
        {
            var docWin = GetByWindow(window);
            if (docWin != null)
            {
                return docWin;
            }

            docWin = new DocumentWindow(window, _taskPaneManager);
            _windows.Add(docWin);
            // Both events go to one handler, so listeners learn only that some window's realtime
            // state changed, not which window or which way.
            docWin.AnalysisManager.RealtimeStarted += OnRealtimeChanged;
            docWin.AnalysisManager.RealtimeStopped += OnRealtimeChanged;
            DocumentWindowsChanged?.Invoke(this, EventArgs.Empty);
            return docWin;
        }

        private void Remove(DocumentWindow docWin)
        {
            _windows.Remove(docWin);
            // Detaches before disposing, so a disposed manager's events no longer reach this
            // class.
            docWin.AnalysisManager.RealtimeStarted -= OnRealtimeChanged;
            docWin.AnalysisManager.RealtimeStopped -= OnRealtimeChanged;
            docWin.AnalysisManager.Dispose();
            DocumentWindowsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnRealtimeChanged(object sender, EventArgs e)
        {
            WindowIsRealtimeOnChanged?.Invoke(this, EventArgs.Empty);
        }

        [LogAndIgnoreException]
        private void OnWindowActivate(Word.Document doc, Word.Window window)
        {
            var docWin = GetOrAdd(window);
            docWin.AnalysisManager.UnHideOverlay();
            docWin.AnalysisManager.ForceRedrawDebounced();
            ReportNotificationService.Instance.AutoCheck = true;
            UserDataHelper.BeginRefresh();
        }

        [LogAndIgnoreException]
        private void OnWindowSelectionChange(Word.Selection selection)
        {
            // Word passes only the selection, so the target is the active entry. A change in an
            // untracked window is ignored.
            var docWin = _windows.FirstOrDefault(x => x.Window.Active);
            if (docWin == null)
            {
                return;
            }

            // The wrapper is disposed right after both calls, so neither call can rely on it
            // afterwards.
            using (var sel = new ManagedSelection(selection, false))
            {
                docWin.AnalysisManager.CheckSelectionChange(sel);
                docWin.AnalysisManager.NotifySelectionChange(sel);
            }
        }

        [LogAndIgnoreException]
        private void OnDocumentBeforeSave(Word.Document doc, ref bool saveAsUI, ref bool cancel)
        {
            // The list is taken now, inside the event. The queued callback then runs
            // DocumentAfterSave on those same entries.
            var windows = WindowsOf(doc);
            // Word saves after this event returns
            TaskRunner.Instance.BeginInvoke(() =>
            {
                foreach (var docWin in windows)
                {
                    docWin.AnalysisManager.DocumentAfterSave();
                }
            }, false);
        }

        [LogAndIgnoreException]
        private void OnDocumentBeforeClose(Word.Document doc, ref bool cancel)
        {
            foreach (var docWin in WindowsOf(doc))
            {
                Remove(docWin);
            }

            // Automatic report checks turn off once the last tracked window is gone.
            // OnWindowActivate turns them back on.
            if (_windows.Count == 0)
            {
                ReportNotificationService.Instance.AutoCheck = false;
            }
        }

        private List<DocumentWindow> WindowsOf(Word.Document doc)
        {
            // An entry matches by the same COM object or by the same full path. For example, two
            // windows on one document both match and are both removed when it closes.
            return _windows.Where(x => ReferenceEquals(x.Document.InnerObject, doc) || x.Document.FullName == doc.FullName).ToList();
        }
    }

    /// <summary>A Word window with its document and the analysis manager that serves it.</summary>
    public class DocumentWindow
    {
        internal DocumentWindow(Word.Window window, TaskPaneManager taskPaneManager)
        {
            Hwnd = window.Hwnd;
            Window = new ManagedWindow(window, false);
            Document = new ManagedDocument(window.Document, false);
            // The analysis manager is created after Hwnd, Window and Document are set, because it
            // receives this entry.
            AnalysisManager = new WordAnalysisManager(this, taskPaneManager);
            AnalysisManager.JoinSidebarRequests();
            // Comparing with true treats an unset (null) setting as off.
            if (BrideDor.PritenoSettings.Instance.AutoStartRealtimeWord == true)
            {
                AnalysisManager.StartRealtime();
            }
        }

        public int Hwnd { get; }

        public ManagedWindow Window { get; }

        public ManagedDocument Document { get; }

        internal WordAnalysisManager AnalysisManager { get; }
    }
}
