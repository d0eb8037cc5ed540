// Stand-in for the host: an in-memory Outlook. A mail opened in an inspector (or answered inline in the explorer)
// has a Word document (HostStandIns.Word) as its editor, so the body is real text the add-in reads and changes.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HostStandIns.Word;
using Microsoft.Office.Interop.Outlook;

namespace HostStandIns.Outlook
{
    public class OutlookApplication : Application
    {
        internal readonly List<OutlookInspector> OpenInspectors = new List<OutlookInspector>();
        private readonly OutlookInspectors _inspectors;
        private readonly OutlookExplorers _explorers;

        public OutlookApplication()
        {
            _inspectors = new OutlookInspectors(this);
            Explorer = new OutlookExplorer(this);
            _explorers = new OutlookExplorers(Explorer);
        }

        /// <summary>The Word that edits the mail bodies.</summary>
        public WordApplication Word { get; } = new WordApplication();
        public OutlookExplorer Explorer { get; }
        internal OutlookInspector Active { get; set; }

        /// <summary>Opens a mail in a new inspector, raises NewInspector and activates the inspector.</summary>
        public OutlookInspector OpenMail(string subject, string body)
        {
            var mail = new OutlookMailItem(this, subject, body);
            var inspector = new OutlookInspector(this, mail);
            mail.Inspector = inspector;
            OpenInspectors.Add(inspector);
            _inspectors.RaiseNewInspector(inspector);
            inspector.Activate();
            return inspector;
        }

        public string Name => "Outlook";
        public string Version { get; set; } = "16.0";
        public Inspectors Inspectors => _inspectors;
        public Explorers Explorers => _explorers;
        public Inspector ActiveInspector() => Active;
        public Explorer ActiveExplorer() => Explorer;
    }

    public class OutlookInspectors : Inspectors
    {
        private readonly OutlookApplication _app;

        public OutlookInspectors(OutlookApplication application) => _app = application;

        internal void RaiseNewInspector(Inspector inspector) => NewInspector?.Invoke(inspector);

        public int Count => _app.OpenInspectors.Count;
        public Inspector this[object Index] => _app.OpenInspectors[System.Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => _app.OpenInspectors.ToList().GetEnumerator();
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public class OutlookInspector : Inspector
    {
        private readonly OutlookApplication _app;

        public OutlookInspector(OutlookApplication application, OutlookMailItem mail)
        {
            _app = application;
            Mail = mail;
        }

        public OutlookMailItem Mail { get; }
        public Application Application => _app;
        public string Caption => Mail.Subject;
        public object CurrentItem => Mail;
        public OlEditorType EditorType => OlEditorType.olEditorWord;
        public object WordEditor => Mail.Editor;

        public void Activate()
        {
            if (_app.Active == this) return;
            var old = _app.Active;
            _app.Active = this;
            old?.RaiseDeactivate();
            _app.Word.ActivateWindow(Mail.Editor.OwnWindows.FirstOrDefault());
            ActivateEvent?.Invoke();
        }

        /// <summary>Raises Close, closes the editor document and forgets the inspector.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            CloseEvent?.Invoke();
            _app.OpenInspectors.Remove(this);
            if (_app.Active == this) _app.Active = _app.OpenInspectors.LastOrDefault();
            _app.Word.CloseDocument(Mail.Editor);
        }

        internal void RaiseDeactivate() => DeactivateEvent?.Invoke();

        private event InspectorEvents_10_ActivateEventHandler ActivateEvent;
        private event InspectorEvents_10_DeactivateEventHandler DeactivateEvent;
        private event InspectorEvents_10_CloseEventHandler CloseEvent;
        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate { add => ActivateEvent += value; remove => ActivateEvent -= value; }
        event InspectorEvents_10_DeactivateEventHandler InspectorEvents_10_Event.Deactivate { add => DeactivateEvent += value; remove => DeactivateEvent -= value; }
        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add => CloseEvent += value; remove => CloseEvent -= value; }
    }

    public class OutlookExplorers : Explorers
    {
        private readonly OutlookExplorer[] _items;

        public OutlookExplorers(params OutlookExplorer[] items) => _items = items;

        public int Count => _items.Length;
        public Explorer this[object Index] => _items[System.Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
        /// <summary>
        /// Never raised in this stub, since the single explorer is made once in the application's
        /// constructor; Outlook raises it whenever a new explorer window opens.
        /// </summary>
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public class OutlookExplorer : Explorer
    {
        private readonly OutlookApplication _app;
        private OutlookMailItem _inline;

        public OutlookExplorer(OutlookApplication application) => _app = application;

        public Application Application => _app;
        public string Caption => "Inbox";
        public object ActiveInlineResponse => _inline;
        public object ActiveInlineResponseWordEditor => _inline?.Editor;

        /// <summary>Starts an answer in the reading pane and raises InlineResponse.</summary>
        public OutlookMailItem StartInlineResponse(string subject, string body)
        {
            _inline = new OutlookMailItem(_app, subject, body);
            InlineResponseEvent?.Invoke(_inline);
            return _inline;
        }

        /// <summary>Ends the inline answer and raises InlineResponseClose.</summary>
        public void EndInlineResponse()
        {
            if (_inline == null) return;
            var mail = _inline;
            _inline = null;
            InlineResponseCloseEvent?.Invoke();
            _app.Word.CloseDocument(mail.Editor);
        }

        public void Activate() => ActivateEvent?.Invoke();
        public void Close() => CloseEvent?.Invoke();

        private event ExplorerEvents_10_ActivateEventHandler ActivateEvent;
        /// <summary>
        /// Nothing in this class raises Deactivate, while Outlook raises it when the explorer loses
        /// focus to another window.
        /// </summary>
        private event ExplorerEvents_10_DeactivateEventHandler DeactivateEvent;
        private event ExplorerEvents_10_CloseEventHandler CloseEvent;
        private event ExplorerEvents_10_InlineResponseEventHandler InlineResponseEvent;
        private event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseCloseEvent;
        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate { add => ActivateEvent += value; remove => ActivateEvent -= value; }
        event ExplorerEvents_10_DeactivateEventHandler ExplorerEvents_10_Event.Deactivate { add => DeactivateEvent += value; remove => DeactivateEvent -= value; }
        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close { add => CloseEvent += value; remove => CloseEvent -= value; }
        event ExplorerEvents_10_InlineResponseEventHandler ExplorerEvents_10_Event.InlineResponse { add => InlineResponseEvent += value; remove => InlineResponseEvent -= value; }
        event ExplorerEvents_10_InlineResponseCloseEventHandler ExplorerEvents_10_Event.InlineResponseClose { add => InlineResponseCloseEvent += value; remove => InlineResponseCloseEvent -= value; }
    }

    public class OutlookMailItem : MailItem
    {
        private readonly OutlookApplication _app;

        public OutlookMailItem(OutlookApplication application, string subject, string body)
        {
            _app = application;
            Subject = subject;
            Editor = application.Word.OpenDocument(body ?? "", subject ?? "Untitled - Message");
        }

        /// <summary>The Word document holding the body.</summary>
        public WordDocument Editor { get; }
        internal OutlookInspector Inspector { get; set; }

        public Application Application => _app;
        public string Subject { get; set; }
        public bool Sent { get; set; }
        /// <summary>
        /// Gives null for a mail that no inspector opened, such as an inline answer, whereas
        /// Outlook returns an inspector for the item even when it is not shown.
        /// </summary>
        public Inspector GetInspector => Inspector;
        /// <summary>
        /// Modal is ignored, and a mail without an inspector is not shown at all, whereas Outlook
        /// opens a new inspector for the item.
        /// </summary>
        public void Display(object Modal) => Inspector?.Activate();

        public string Body
        {
            get => Editor.Text.Replace("\r", "\r\n");
            set => Editor.Content.Text = value ?? "";
        }
    }
}
