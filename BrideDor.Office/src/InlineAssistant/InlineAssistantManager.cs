/*
 * Inserts snippets and terms into the document, creates snippets from the selection and strips
 * "Create Snippet" buttons from Word's context menus, all through one singleton manager. Inserted
 * content is written as typed text when it converts to plain text; otherwise it is wrapped in an
 * HTML template, saved to a temporary file and inserted as a file. Word and Outlook differ only in
 * where GetApplication finds the host application. KeyboardHookManager feeds the popup handler
 * from two hooks: key presses come through KeyboardMonitor and typed characters come from a
 * message hook on the current thread, both only while the document's text editor has focus.
 */
using GalaSoft.MvvmLight.Messaging;

using BrideDor.InlineAssistant.TermAutoComplete;
using BrideDor.MainWindow.Messages;
using BrideDor.Dialogs;
using BrideDor.PwaService;
using BrideDor.Views.Controls;

using MelmeFen.HighlightsOverlay;
using MelmeFen.HighlightsOverlay.Events;
using MelmeFen.HighlightsOverlay.Interfaces;
using MelmeFen.TexteditorInterfaces;

using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

using Windows.Win32.Foundation;

using Windows.Win32.UI.WindowsAndMessaging;

using Keys = System.Windows.Forms.Keys;
using Timer = System.Windows.Forms.Timer;
using IDataObject = System.Windows.Forms.IDataObject;

using Word = Microsoft.Office.Interop.Word;
using System.IO;
using System.Windows;
using ManagedOffice;
using MelmeFen.Utils;

namespace BrideDor.InlineAssistant
{
    public class InlineAssistantManager : InlineAssistantManagerBase
    {
        // Instance fields
        private readonly bool _isWordAddin;

        // Construction
        private InlineAssistantManager()
        {
            // True for every host except Outlook; this decides how GetApplication finds the
            // application and whether disabling snippets removes menu buttons.
            _isWordAddin = !ManagedOffice.OfficeVersion.IsOutlook;
        }

        /// <summary>
        /// The constructor is private, so this instance is the only one.
        /// </summary>
        public static InlineAssistantManager Instance { get; } = new InlineAssistantManager();

        protected override bool SupportsTermBase => true;

        /// <summary>
        /// Read from the embedded resource only on the first HTML insertion, then cached for the
        /// rest of the process.
        /// </summary>
        private static readonly Lazy<string> InsertHtmlTemplate = new Lazy<string>(() =>
            PRITENOUtils.ManifestResourceHelper.GetManifestResourceString(Assembly.GetExecutingAssembly(),
                                                                      typeof(InlineAssistantManager).Namespace + "." +
                                                                      "InsertHtmlTemplate.html"));

        protected override KeyboardHookManagerBase CreateKeyboardHookManager()
        {
            // The hook manager gets the lookup rather than a window, so its focus checks always
            // follow whichever window is active at that moment.
            return new KeyboardHookManager(GetActiveWindow);
        }

        protected override Func<IKeyboardShortcutHandler> GetHandlerFactoryForTermBase()
        {
            // Each call builds a fresh popup; InsertContent is the callback that writes the chosen
            // term into the document.
            return () => TermBasePopup.Create(InsertContent);
        }

        protected override void OnSnippetDisabled()
        {
            // Only Word has these context-menu buttons to remove.
            if (_isWordAddin)
            {
                RemoveSnippetContextMenuItems();
            }
        }

        /// <summary>
        /// searchText is what was already typed before the cursor. A negative count deletes
        /// backwards, so for "abc" Delete(wdCharacter, -3) removes those three characters and the
        /// content takes their place. With empty content the typed text is still removed and
        /// nothing is inserted.
        /// </summary>
        protected override void InsertContent(string searchText, string? content)
        {
            using var app = GetApplication();
            using var selection = app.Selection;
            if (!string.IsNullOrEmpty(searchText))
            {
                selection.Delete(Word.WdUnits.wdCharacter, -searchText.Length);
            }

            if (!string.IsNullOrEmpty(content))
            {
                if (TryConvertToPlainText(content, out var text))
                {
                    selection.TypeText(text);
                }
                else
                {
                    InsertHtml(app, selection, content);
                }
            }
        }

        private void InsertHtml(ManagedApplication app, ManagedSelection selection, string content)
        {
            // A random name in the temp folder; the outer finally deletes the file whether or not
            // the insertion succeeded.
            var tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_pwa.html");
            try
            {
                File.WriteAllText(tempFilePath, BuildHtmlForInsertion(content));

                // Screen updating stays off while styles are toggled and the file is inserted and
                // trimmed; the inner finally turns it back on even if a step throws.
                app.ScreenUpdating = false;
                try
                {
                    using var doc = selection.Document;
                    try
                    {
                        // A failure here is only logged, so the snippet is still inserted even if
                        // the heading styles could not be prepared.
                        PrepareDocumentForSnippets(doc, selection);
                    }
                    catch (Exception ex)
                    {
                        PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(ex);
                    }
                    // Kept so the range from here to selection.End covers exactly the inserted
                    // content when styles are fixed below.
                    var startPosition = selection.Start;
                    selection.InsertFile(tempFilePath, false);

                    // Remove trailing paragraph that gets added
                    selection.TypeBackspace();

                    // If the pasted content was placed in the "HTML Normal" style, switch it to the "Normal" style
                    using var stylesCollection = doc.Styles;
                    // The lookup can return null, and in that case style fixing is skipped.
                    using (var htmlNormalStyle = stylesCollection[Word.WdBuiltinStyle.wdStyleHtmlNormal])
                    {
                        if (htmlNormalStyle != null)
                        {
                            // Styles are compared by their localized name, so the match works
                            // whatever language Word uses.
                            var htmlNormalStyleName = htmlNormalStyle.NameLocal;
                            using var pastedRange = doc.Range(startPosition, selection.End);
                            using var paragraphsCollection = pastedRange.Paragraphs;
                            foreach (var paragraph in paragraphsCollection)
                            {
                                // Each paragraph wrapper is disposed at the end of its own
                                // iteration.
                                using var _ = paragraph;
                                using var paragraphStyle = paragraph.Style;
                                if (paragraphStyle.NameLocal == htmlNormalStyleName)
                                {
                                    // Only paragraphs that are in HTML Normal change; other styles
                                    // from the snippet, such as headings, stay as they are.
                                    paragraph.SetStyle(Word.WdBuiltinStyle.wdStyleNormal);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    app.ScreenUpdating = true;
                }
            }
            catch (Exception ex)
            {
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(ex);
            }
            finally
            {
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
        }

        private string BuildHtmlForInsertion(string snippet)
        {
            // Every "%body" in the template is replaced with the snippet's HTML exactly as given.
            return InsertHtmlTemplate.Value.Replace("%body", snippet);
        }

        private void PrepareDocumentForSnippets(ManagedDocument doc, ManagedSelection sel)
        {
            // Snippets heavily rely on document styles, this method ensures they are present in the document
            if (doc.IsInitializedForSnippets)
            {
                return;
            }

            Word.WdBuiltinStyle[] styleIds =
            {
                Word.WdBuiltinStyle.wdStyleHeading1, Word.WdBuiltinStyle.wdStyleHeading2,
                Word.WdBuiltinStyle.wdStyleHeading3, Word.WdBuiltinStyle.wdStyleHeading4,
                Word.WdBuiltinStyle.wdStyleHeading5, Word.WdBuiltinStyle.wdStyleHeading6
            };

            // The selection's style is saved first, and after applying each heading style in turn
            // it is put back, so the user's paragraph keeps its formatting.
            using var currentStyle = sel.Style;
            foreach (var styleId in styleIds)
            {
                sel.SetStyle(styleId);
            }

            sel.SetStyle(currentStyle.ManagedObject);
            // Set only after every style was applied. If one throws, the flag stays false and the
            // next HTML insertion tries again.
            doc.IsInitializedForSnippets = true;
        }

        /// <summary>
        /// An empty selection (Start equals End) returns from the whole method, so no dialog
        /// appears. Any exception from the service leaves snippetCreated false, so the dialog
        /// reports an error.
        /// </summary>
        public async Task CreateSnippetFromSelectionAsync()
        {
            var snippetCreated = false;
            try
            {
                using var app = GetApplication();
                using var selection = app.Selection;
                if (selection.Start == selection.End)
                {
                    return;
                }

                snippetCreated =
                    await SynchronizationContextHelper.WithUIContext(((ISnippetService) new SnippetService()).CreateNewSnippet(selection.Text));
            }
            catch (Exception ex)
            {
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(ex);
            }

            try
            {
                // The result dialog shows for both success and failure; errors while showing it
                // are only logged.
                var dialog = new ContentDialog
                {
                    Title = "Create New Snippet",
                    Content = snippetCreated
                        ? "New snippet has been created."
                        : "Error while creating new snippet. Please try again later.",
                    PrimaryButtonText = "OK"
                };
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(ex);
            }
        }

        public void RemoveSnippetContextMenuItems()
        {
            try
            {
                using var app = GetApplication();
                if (app == null)
                {
                    return;
                }

                // Each bar is processed by its own statement, and the flag records whether any of
                // the eight lost a button.
                var buttonsRemoved = false;
                using var commandBars = app.CommandBars;
                buttonsRemoved |= RemoveSnippetButtons(commandBars["Text"]);
                buttonsRemoved |= RemoveSnippetButtons(commandBars["Lists"]);
                buttonsRemoved |= RemoveSnippetButtons(commandBars["Table Text"]);
                buttonsRemoved |= RemoveSnippetButtons(commandBars["Table Lists"]);
                buttonsRemoved |= RemoveSnippetButtons(commandBars["Fields"]);
                buttonsRemoved |= RemoveSnippetButtons(commandBars["Spelling"]);
                buttonsRemoved |= RemoveSnippetButtons(commandBars["Grammar"]);
                buttonsRemoved |= RemoveSnippetButtons(commandBars["Comment"]);

                if (buttonsRemoved)
                {
                    // Templates are written to disk only when something was actually deleted.
                    SaveTemplates(true);
                    PRITENOOfficeMonitor.AppInsights.TrackEvent("Remove Snippet Context Menu Items");
                }
            }
            catch (Exception ex)
            {
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(ex);
            }
        }

        private bool RemoveSnippetButtons(ManagedCommandBar commandBar)
        {
            try
            {
                // This method disposes the command bar it is given. An error in one bar is logged
                // and returns false, so the remaining bars are still processed.
                using (commandBar)
                {
                    var modified = false;
                    using var commandBarButtons = commandBar.Controls;
                    foreach (var commandBarButton in commandBarButtons)
                    {
                        using var _ = commandBarButton;
                        // Buttons are matched by their exact caption, and every matching button on
                        // the bar is deleted.
                        if (commandBarButton.Caption == "Create Snippet")
                        {
                            commandBarButton.Delete();
                            modified = true;
                        }
                    }

                    return modified;
                }
            }
            catch (Exception ex)
            {
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(ex);
                return false;
            }
        }

        private ManagedApplication? GetApplication()
        {
            // Word uses the current application. Outlook takes the application of the document in
            // the active window, giving null when there is no window or no document.
            return _isWordAddin ? ManagedApplication.Current : (ManagedApplication?) (object?) GetActiveWindow()?.GetDocument()?.Application;
        }

        private void SaveTemplates(bool forceSave)
        {
            using var app = GetApplication();
            if (app == null)
            {
                return;
            }

            using var templatesCollection = app.Templates;
            // The Templates collection is 1-based, so the index runs from 1 through Count
            // inclusive.
            for (var templateIndex = 1; templateIndex <= templatesCollection.Count; templateIndex++)
            {
                using var template = templatesCollection[templateIndex];
                // With forceSave, only templates that have unsaved changes are written. Without
                // it, every template is marked as saved without writing anything.
                if (forceSave)
                {
                    if (!template.Saved)
                    {
                        template.Save();
                    }
                }
                else
                {
                    template.Saved = true;
                }
            }
        }
    }

    internal class KeyboardHookManager : KeyboardHookManagerBase
    {
        /// <summary>
        /// Win32 message number for a translated character.
        /// </summary>
        private const UInt32 WM_CHAR = 0x0102;

        /// <summary>
        /// The delegate is kept in a field so the garbage collector cannot reclaim it while native
        /// code still holds the hook pointer.
        /// </summary>
        private readonly Windows.Win32.UI.WindowsAndMessaging.HOOKPROC _getMessageHookProc;
        private HHOOK _getMessageHookId;

        public KeyboardHookManager(Func<IOverlaidWindow?> getActiveWindow)
            : base(getActiveWindow)
        {
            // Install this instance's keyboard hook
            KeyboardMonitor.Instance.AddHook(KeyboardHookCallback);

            // Install a message hook, we need this in order to receive WM_CHAR events for translating key presses into characters
            _getMessageHookProc = GetMessageHookCallback;
            // A thread-local hook on the calling thread; no module handle is needed because the
            // procedure lives in this process.
            _getMessageHookId = Windows.Win32.PInvoke.SetWindowsHookEx(Windows.Win32.UI.WindowsAndMessaging.WINDOWS_HOOK_ID.WH_GETMESSAGE,
                                                                       _getMessageHookProc,
                                                                       default(HINSTANCE),
                                                                       Windows.Win32.PInvoke.GetCurrentThreadId());
        }

        public override void Dispose()
        {
            // Both hooks are removed before the base class is disposed.
            KeyboardMonitor.Instance.RemoveHook(KeyboardHookCallback);

            UnhookWindowsHookEx(ref _getMessageHookId);

            base.Dispose();
        }

        /// <summary>
        /// Acts only when code is 0, a handler is active, bit 31 of lParam is clear and the
        /// document editor has focus. An allowed key that the handler consumes sets handled and
        /// returns SwallowKeyPtr. Any key the handler does not allow ends the popup and passes
        /// through with a default result.
        /// </summary>
        private LRESULT KeyboardHookCallback(Int32 code, WPARAM wParam, LPARAM lParam, ref bool handled)
        {
            try
            {
                var wparam = (Int32) wParam.Value;
                if (code == 0 && ActiveHandler != null && ((long) lParam.Value & 0x80000000L) == 0 && IsFocusInDocumentTextEditor())
                {
                    if (ActiveHandler.IsKeyAllowedWhenPopupOpen(wparam))
                    {
                        if (ActiveHandler.HandleKey(wparam))
                        {
                            handled = true;
                            return (LRESULT) SwallowKeyPtr;
                        }
                    }
                    else
                    {
                        ActiveHandler.End();
                    }
                }
            }
            catch (Exception ex)
            {
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(ex);
            }

            return new LRESULT();
        }

        private LRESULT GetMessageHookCallback(Int32 code, WPARAM wParam, LPARAM lParam)
        {
            try
            {
                // wParam 1 (PM_REMOVE) means the message is leaving the queue, so each character
                // is handled once even when the same message was peeked before.
                if (code == 0 && (UInt32) wParam.Value == 1) // 1 means message removed from queue
                {
                    // For WM_CHAR, the message's wParam carries the character code.
                    var msg = (MSG) Marshal.PtrToStructure(lParam, typeof(MSG));
                    if (msg.message == WM_CHAR && IsFocusInDocumentTextEditor())
                    {
                        var ch = (char) msg.wParam.Value;
                        HandleCharacter(ch);
                    }
                }
            }
            catch (Exception ex)
            {
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(ex);
            }

            // Always chains to the next hook, even after an exception, so characters still reach
            // the document.
            return Windows.Win32.PInvoke.CallNextHookEx(_getMessageHookId, code, wParam, lParam);
        }

        private bool IsFocusInDocumentTextEditor()
        {
            var window = GetActiveWindow();
            if (window == null)
            {
                return false;
            }

            // With no active window this reports no focus, so neither hook callback acts.
            return window.TextEditor.IsFocused;
        }

        internal static void UnhookWindowsHookEx(ref HHOOK hookId)
        {
            // The handle is reset to default after unhooking, so calling this again does nothing.
            if (!hookId.IsNull)
            {
                Windows.Win32.PInvoke.UnhookWindowsHookEx(hookId);
                hookId = default;
            }
        }
    }
}
