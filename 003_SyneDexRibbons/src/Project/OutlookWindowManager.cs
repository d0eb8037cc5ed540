using System;
using System.Collections.Generic;
using System.Linq;
using BrideDor.ApplicationShared;
using ManagedOffice;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace SyneDex.Project
{
    public interface IOutlookWindow
    {
        bool IsRealtimeOn { get; }

        OutlookAnalysisManager AnalysisManager { get; }
    }

    /// <summary>
    /// The Outlook windows the ribbon serves: each inspector, and the explorer while it holds an inline answer.
    /// A window whose mail body is a Word document has an analysis manager.
    /// </summary>
    public class OutlookWindowManager
    {
        public delegate OutlookAnalysisManager AnalysisManagerFactory(ManagedDocument body, ManagedWindow window, object owner);

        private readonly List<OutlookWindow> _windows = new List<OutlookWindow>();
        private readonly AnalysisManagerFactory _createAnalysisManager;

        public OutlookWindowManager(Outlook.Application application, AnalysisManagerFactory createAnalysisManager)
        {
            _createAnalysisManager = createAnalysisManager;
            application.Inspectors.NewInspector += OnNewInspector;
            foreach (Outlook.Inspector inspector in application.Inspectors)
            {
                OnNewInspector(inspector);
            }

            foreach (Outlook.Explorer explorer in application.Explorers)
            {
                var window = new OutlookWindow(explorer);
                _windows.Add(window);
                explorer.InlineResponse += item => SetBody(window, explorer.ActiveInlineResponseWordEditor);
                explorer.InlineResponseClose += () => SetBody(window, null);
                SetBody(window, explorer.ActiveInlineResponseWordEditor);
            }
        }

        public static OutlookWindowManager Current { get; set; }

        public event EventHandler WindowHasDocumentChanged;

        public event EventHandler WindowIsRealtimeOnChanged;

        public IOutlookWindow GetWindow(object context)
        {
            return _windows.FirstOrDefault(x => ReferenceEquals(x.Owner, context));
        }

        internal void Shutdown()
        {
            foreach (var window in _windows.ToList())
            {
                SetBody(window, null);
            }

            _windows.Clear();
        }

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

        private void SetBody(OutlookWindow window, object wordEditor)
        {
            if (window.AnalysisManager != null)
            {
                window.AnalysisManager.RealtimeChanged -= OnRealtimeChanged;
                window.AnalysisManager.Dispose();
                window.AnalysisManager = null;
            }

            if (wordEditor is Word.Document body)
            {
                var doc = new ManagedDocument(body, false);
                window.AnalysisManager = _createAnalysisManager(doc, doc.ActiveWindow, window.Owner);
                window.AnalysisManager.RealtimeChanged += OnRealtimeChanged;
            }

            WindowHasDocumentChanged?.Invoke(this, EventArgs.Empty);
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

            public bool IsRealtimeOn => AnalysisManager?.IsRealtimeOn == true;
        }
    }
}
