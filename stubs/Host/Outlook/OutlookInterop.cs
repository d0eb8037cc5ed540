// Stand-in for the host: the Outlook object model (Microsoft.Office.Interop.Outlook) as far as an Outlook add-in
// reaches it — inspectors and explorers with their mail items, whose editor is a Word document.
// The in-memory implementation is HostStandIns.Outlook.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlEditorType { olEditorText = 1, olEditorHTML = 2, olEditorRTF = 3, olEditorWord = 4 }

    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_DeactivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_ActivateEventHandler();
    public delegate void ExplorerEvents_10_DeactivateEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    /// <summary>
    /// Holds only six of the members of Outlook's Application, which also offers items, sessions
    /// and namespaces.
    /// </summary>
    [ComImport, Guid("C0D1E2F3-A4B5-4627-B839-E0F1A2B3C4D5")]
    public interface Application
    {
        string Name { get; }
        string Version { get; }
        Inspectors Inspectors { get; }
        Explorers Explorers { get; }
        Inspector ActiveInspector();
        Explorer ActiveExplorer();
    }

    [ComImport, Guid("D1E2F3A4-B5C6-4738-894A-F1A2B3C4D5E6")]
    public interface Inspectors : IEnumerable
    {
        int Count { get; }
        Inspector this[object Index] { get; }
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    /// <summary>
    /// Only a handful of Outlook's inspector members are declared here, so code reaching for others
    /// will not compile against these types.
    /// </summary>
    [ComImport, Guid("E2F3A4B5-C6D7-4849-9A5B-A2B3C4D5E6F7")]
    public interface _Inspector
    {
        Application Application { get; }
        string Caption { get; }
        object CurrentItem { get; }
        OlEditorType EditorType { get; }
        /// <summary>The Word document that edits the item's body.</summary>
        object WordEditor { get; }
        void Activate();
        void Close(OlInspectorClose SaveMode);
    }

    [ComImport, Guid("F3A4B5C6-D7E8-495A-AB6C-B3C4D5E6F7A8")]
    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_DeactivateEventHandler Deactivate;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    [ComImport, Guid("A4B5C6D7-E8F9-4A6B-BC7D-C4D5E6F7A8B9")]
    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }

    [ComImport, Guid("B5C6D7E8-F9A0-4B7C-8D8E-D5E6F7A8B9C0")]
    public interface Explorers : IEnumerable
    {
        int Count { get; }
        Explorer this[object Index] { get; }
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    [ComImport, Guid("C6D7E8F9-A0B1-4C8D-9E9F-E6F7A8B9C0D1")]
    public interface _Explorer
    {
        Application Application { get; }
        string Caption { get; }
        /// <summary>The item being answered in the reading pane, or null.</summary>
        object ActiveInlineResponse { get; }
        /// <summary>The Word document that edits the inline answer, or null.</summary>
        object ActiveInlineResponseWordEditor { get; }
        void Activate();
        void Close();
    }

    [ComImport, Guid("D7E8F9A0-B1C2-4D9E-AFA0-F7A8B9C0D1E2")]
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_DeactivateEventHandler Deactivate;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }

    [ComImport, Guid("E8F9A0B1-C2D3-4EAF-B0B1-A8B9C0D1E2F3")]
    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    [ComImport, Guid("F9A0B1C2-D3E4-4FB0-81C2-B9C0D1E2F3A4")]
    public interface MailItem
    {
        Application Application { get; }
        string Subject { get; set; }
        /// <summary>The plain text of the body (paragraphs end with "\r\n").</summary>
        string Body { get; set; }
        bool Sent { get; }
        Inspector GetInspector { get; }
        void Display([Optional] object Modal);
    }
}
