/*
 * Tracks the Outlook windows that can hold a mail body and keeps at most one analysis manager per
 * body. Initialize hooks new inspectors and wraps those already open. It also wraps every
 * explorer, whose body comes and goes with its inline answers. SetBody is the one place that
 * disposes a window's old manager and builds the new one through the factory. The first body seen
 * supplies the Word application, whose selection events are routed by document to the matching
 * window's manager. Body and realtime changes are passed on as two events, and Shutdown releases
 * every body before dropping the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideDor;
using ManagedOffice;
using PRITENOOfficeMonitor;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace SyneDex.Project
{
    /// <summary>
    /// The outside view of a tracked window; the concrete class stays private, so only this manager
    /// sets a window's body and manager.
    /// </summary>
    public interface IOutlookWindow
    {
        bool IsRealtimeOn { get; }

        OutlookAnalysisManager AnalysisManager { get; }
    }

    /// <summary>
    /// The Outlook windows the ribbon serves: each inspector, and the explorer while it holds an inline answer.
    /// A window whose mail body is a Word document has an analysis manager; the selection changes of the bodies'
    /// Word go to the manager of the body they are in.
    /// </summary>
    public class OutlookWindowManager
    {
        /// <summary>
        /// owner is the inspector or explorer; the add-in's factory passes it on as the task pane's
        /// parent.
        /// </summary>
        public delegate OutlookAnalysisManager AnalysisManagerFactory(ManagedDocument body, ManagedWindow window, object owner);

        /// <summary>
        /// Every inspector and explorer gets an entry; inspectors leave when closed, explorers stay
        /// until Shutdown.
        /// </summary>
        private readonly List<OutlookWindow> _windows = new List<OutlookWindow>();
        private AnalysisManagerFactory _createAnalysisManager;
        private Outlook.Application _application;
        /// <summary>
        /// Taken from the first body's Word application and subscribed once; later bodies don't
        /// replace it.
        /// </summary>
        private Word.Application _word;

        public static OutlookWindowManager Current { get; } = new OutlookWindowManager();

        /// <summary>
        /// The window whose body's Word window is active; windows without a body are skipped, and
        /// the result is null if none matches.
        /// </summary>
        public IOutlookWindow ActiveWindow => _windows.FirstOrDefault(x => x.Body?.ActiveWindow.Active == true);

        public void Initialize(Outlook.Application application, AnalysisManagerFactory createAnalysisManager)
        {
            _application = application;
            _createAnalysisManager = createAnalysisManager;
            // Inspectors already open raise no NewInspector, so they go through the same handler
            // by hand.
            application.Inspectors.NewInspector += OnNewInspector;
            foreach (Outlook.Inspector inspector in application.Inspectors)
            {
                OnNewInspector(inspector);
            }

            foreach (Outlook.Explorer explorer in application.Explorers)
            {
                var window = new OutlookWindow(explorer);
                _windows.Add(window);
                // Opening an inline answer makes the explorer's current Word editor the body;
                // closing it clears the body.
                explorer.InlineResponse += item => SetBody(window, explorer.ActiveInlineResponseWordEditor);
                explorer.InlineResponseClose += () => SetBody(window, null);
                // Covers an inline answer already open at start.
                SetBody(window, explorer.ActiveInlineResponseWordEditor);
            }
        }

        public event EventHandler WindowHasDocumentChanged;

        public event EventHandler WindowIsRealtimeOnChanged;

        public IOutlookWindow GetWindow(object context)
        {
            // Matched by reference against the inspector or explorer object the caller passes as
            // context.
            return _windows.FirstOrDefault(x => ReferenceEquals(x.Owner, context));
        }

        public void Shutdown()
        {
            if (_application == null)
            {
                return;
            }

            _application.Inspectors.NewInspector -= OnNewInspector;
            // Releasing each body disposes its manager and raises WindowHasDocumentChanged once
            // per window.
            foreach (var window in _windows.ToList())
            {
                SetBody(window, null);
            }

            _windows.Clear();
            if (_word != null)
            {
                _word.WindowSelectionChange -= OnWindowSelectionChange;
            }

            _application = null;
            _word = null;
        }

        /// <summary>
        /// Inspector close is exposed on InspectorEvents_10_Event, hence the cast below; the close
        /// handler releases the body before the window leaves the list.
        /// </summary>
        private void OnNewInspector(Outlook.Inspector inspector)
        {
            var window = new OutlookWindow(inspector);
            _windows.Add(window);
            ((Outlook.InspectorEvents_10_Event)inspector).Close += () =>
            {
                SetBody(window, null);
                _windows.Remove(window);
            };
            SetBody(window, inspector.WordEditor);
        }

        /// <summary>
        /// The old manager is always unhooked and disposed first, so a window never holds two. An
        /// editor that isn't a Word document leaves the window without a body. The event fires even
        /// when nothing changed, such as an inline close on an explorer that had no body.
        /// </summary>
        private void SetBody(OutlookWindow window, object wordEditor)
        {
            if (window.AnalysisManager != null)
            {
                window.AnalysisManager.RealtimeChanged -= OnRealtimeChanged;
                window.AnalysisManager.Dispose();
                window.AnalysisManager = null;
            }

            window.Body = wordEditor as Word.Document;
            if (window.Body != null)
            {
                var doc = new ManagedDocument(window.Body, false);
                // The body's active Word window at this moment is the one the manager keeps.
                window.AnalysisManager = _createAnalysisManager(doc, doc.ActiveWindow, window.Owner);
                window.AnalysisManager.RealtimeChanged += OnRealtimeChanged;
                if (_word == null)
                {
                    _word = window.Body.Application;
                    _word.WindowSelectionChange += OnWindowSelectionChange;
                }

                // Only an explicit true setting starts realtime; null counts as off.
                if (PritenoSettings.Instance.AutoStartRealtimeOutlook == true)
                {
                    window.AnalysisManager.StartRealtime();
                }
            }

            WindowHasDocumentChanged?.Invoke(this, EventArgs.Empty);
        }

        [LogAndIgnoreException]
        private void OnWindowSelectionChange(Word.Selection selection)
        {
            // Selections in documents that no window holds as its body are ignored.
            var window = _windows.FirstOrDefault(x => x.Body != null && ReferenceEquals(x.Body, selection.Document));
            if (window == null)
            {
                return;
            }

            using (var sel = new ManagedSelection(selection, false))
            {
                // SetBody sets Body and AnalysisManager together, so a window found by its body
                // has a manager.
                window.AnalysisManager.CheckSelectionChange(sel);
            }
        }

        private void OnRealtimeChanged(object sender, EventArgs e)
        {
            WindowIsRealtimeOnChanged?.Invoke(this, EventArgs.Empty);
        }

        private class OutlookWindow : IOutlookWindow
        {
            public OutlookWindow(object owner)
            {
                Owner = owner;
            }

            public object Owner { get; }

            public OutlookAnalysisManager AnalysisManager { get; set; }

            public Word.Document Body { get; set; }

            public bool IsRealtimeOn => AnalysisManager?.IsRealtimeOn == true;
        }
    }
}
