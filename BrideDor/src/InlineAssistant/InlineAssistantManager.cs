/*
 * Process-wide singleton that connects inline-assistant features to the host application. Start
 * stores how to reach the application, begins the keyboard hook and listens for feature-state
 * messages. Turning the snippet feature on adds a popup handler and, in Word, a "Create Snippet"
 * entry on eight context menus; turning it off removes both. Popups call InsertHtml, which
 * replaces the typed search text with HTML content. Start must run before anything that reaches
 * GetApplication, because the non-Word path calls the stored window callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Messaging;
using ManagedOffice;
using Microsoft.Office.Interop.Word;
using BrideDor.InlineAssistant.Snippet;
using BrideDor.InlineAssistant.TermAutoComplete;
using BrideDor.Messages;
using BrideDor.PwaService;
using PRITENOOfficeMonitor;
using MelmeFen.HighlightsOverlay;
using WinFormsButton = System.Windows.Forms.Button;

namespace BrideDor.InlineAssistant
{
    public partial class InlineAssistantManager
    {
        /// <summary>
        /// Guards the lazy creation of _instance, so concurrent first calls still share one
        /// instance.
        /// </summary>
        private static readonly object _lock = new object();
        private static InlineAssistantManager _instance;
        /// <summary>
        /// Set by Start. When not running as a Word add-in, GetApplication reaches the document's
        /// application through this callback.
        /// </summary>
        private Func<IOverlaidWindow> _getActiveWindow;
        private bool _isWordAddin;

        private InlineAssistantManager()
        {
            _buttons = new List<ManagedCommandBarControl>();
        }

        public static InlineAssistantManager Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new InlineAssistantManager();
                    }

                    return _instance;
                }
            }
        }

        public void Start(Func<IOverlaidWindow> getActiveWindow, bool isWordAddin = true)
        {
            _getActiveWindow = getActiveWindow;
            _isWordAddin = isWordAddin;
            KeyboardHooker.BeginHook(_getActiveWindow);
            // Registered with this instance as recipient, so state changes for every feature
            // arrive in OnFeatureStateChanged.
            Messenger.Default.Register<FeatureStateChangedMessage>(this, OnFeatureStateChanged);
        }

        public void Stop()
        {
            KeyboardHooker.EndHook();
            ReleaseComObjects();
        }

        private void OnFeatureStateChanged(FeatureStateChangedMessage message)
        {
            if (message.FeatureName != Constants.SnippetFeatureName &&
                message.FeatureName != Constants.TermBaseFeatureName)
            {
                return;
            }

            // Turning the feature on adds the popup handler to the keyboard hook, and adds the
            // context-menu entries only in Word mode.
            if (message.IsOn)
            {
                if (message.FeatureName == Constants.SnippetFeatureName)
                {
                    KeyboardHooker.AddHandler(SnippetPopup.Create(InsertHtml));
                    if (_isWordAddin)
                        AddSnippetContextMenuItems();
                }
                else if (message.FeatureName == Constants.TermBaseFeatureName)
                {
                    KeyboardHooker.AddHandler(TermBasePopup.Create(InsertHtml));
                }
            }
            else
            {
                // Handlers are removed by feature name, so the name passed here must match the one
                // the handler was registered under.
                KeyboardHooker.RemoveHandler(message.FeatureName);
                if (_isWordAddin && message.FeatureName == Constants.SnippetFeatureName)
                    RemoveSnippetContextMenuItems();
            }
        }

        /// <summary>
        /// Wraps the content in a page with a utf-8 meta tag so Word decodes non-ASCII text, then
        /// inserts it through a temporary file with a random name. If searchText is "sig", Delete
        /// with -3 removes the three characters before the cursor, and the file goes in their
        /// place. TypeBackspace then removes one character before the cursor. Errors are logged,
        /// not rethrown.
        /// </summary>
        private void InsertHtml(string searchText, string content)
        {
            string path =
                Path.Combine(Path.GetTempPath(), $"{Path.GetRandomFileName()}_pwa.html");
            try
            {
                File.WriteAllText(path, $"<html><head><meta charset='utf-8'></head>{content}</html>");

                using (var app = GetApplication())
                using (var selection = app.Selection)
                {
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        selection.Delete(WdUnits.wdCharacter, -(searchText.Length));
                    }

                    selection.InsertFile(path, false);
                    selection.TypeBackspace();
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
            }
            finally
            {
                // Runs on success and on failure, so the temporary file never outlives the call.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Does nothing while _buttons is non-empty, so repeated on-messages add no duplicate
        /// entries until ReleaseComObjects clears the list. After the entries are added, every
        /// template is marked as saved, so the menu change does not leave them flagged as modified.
        /// </summary>
        private void AddSnippetContextMenuItems()
        {
            try
            {
                if (_buttons.Count > 0)
                {
                    return;
                }

                using (var app = GetApplication())
                using (var commandBars = app.CommandBars)
                {
                    AddSnippetButton(commandBars["Text"]);
                    AddSnippetButton(commandBars["Lists"]);
                    AddSnippetButton(commandBars["Table Text"]);
                    AddSnippetButton(commandBars["Table Lists"]);
                    AddSnippetButton(commandBars["Fields"]);
                    AddSnippetButton(commandBars["Spelling"]);
                    AddSnippetButton(commandBars["Grammar"]);
                    AddSnippetButton(commandBars["Comment"]);
                    SaveTemplates(false);
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Click handler for the context-menu entry. An empty selection (Start equals End) does
        /// nothing. The async service call is blocked on with GetAwaiter().GetResult(), which
        /// rethrows the original exception, not an AggregateException. A false result and an
        /// exception both show the same error box.
        /// </summary>
        private void CreateNewSnippet(Microsoft.Office.Core.CommandBarButton button, ref bool cancel)
        {
            try
            {
                using (var app = GetApplication())
                using (var selection = app.Selection)
                {
                    if (selection.Start == selection.End)
                    {
                        return;
                    }

                    ISnippetService snippetService = new SnippetService();
                    var success = snippetService.CreateNewSnippet(selection.Text).GetAwaiter().GetResult();

                    if (success)
                    {
                        MessageBox.Show("New snippet has been created.", "Create New Snippet",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show("Error while creating new snippet. Please try again later.", "Create New Snippet",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
                MessageBox.Show("Error while creating new snippet. Please try again later.", "Create New Snippet",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The application can be null outside Word when no window or document is active. The
        /// non-short-circuit |= makes all eight menus get processed. For example, if only "Text"
        /// held the entry, the result is true and modified templates are saved. ReleaseComObjects
        /// then empties _buttons so the entries can be added again.
        /// </summary>
        public void RemoveSnippetContextMenuItems()
        {
            try
            {
                using (var app = GetApplication())
                {
                    if (app == null)
                    {
                        return;
                    }

                    bool saveTemplates = false;

                    using (var commandBars = app.CommandBars)
                    {
                        saveTemplates |= RemoveSnippetButtons(commandBars["Text"]);
                        saveTemplates |= RemoveSnippetButtons(commandBars["Lists"]);
                        saveTemplates |= RemoveSnippetButtons(commandBars["Table Text"]);
                        saveTemplates |= RemoveSnippetButtons(commandBars["Table Lists"]);
                        saveTemplates |= RemoveSnippetButtons(commandBars["Fields"]);
                        saveTemplates |= RemoveSnippetButtons(commandBars["Spelling"]);
                        saveTemplates |= RemoveSnippetButtons(commandBars["Grammar"]);
                        saveTemplates |= RemoveSnippetButtons(commandBars["Comment"]);

                        if (saveTemplates)
                        {
                            SaveTemplates(true);
                        }

                        ReleaseComObjects();
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Takes ownership of the command bar and disposes it. Every control captioned "Create
        /// Snippet" is deleted, matched by caption and not by the objects stored in _buttons. Any
        /// error is logged and counts as unmodified.
        /// </summary>
        private bool RemoveSnippetButtons(ManagedCommandBar commandBar)
        {
            try
            {
                using (commandBar)
                {
                    var modified = false;
                    using (var controls = commandBar.Controls)
                    {
                        foreach (var control in controls)
                        {
                            using (control)
                            {
                                if (control.Caption == "Create Snippet")
                                {
                                    control.Delete();
                                    modified = true;
                                }
                            }
                        }

                        return modified;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// In Word mode this returns ManagedApplication.Current. Otherwise it follows the active
        /// window to its document's application, giving null when either one is missing. Callers
        /// wrap the result in using.
        /// </summary>
        private ManagedApplication GetApplication()
        {
            if (_isWordAddin)
                return ManagedApplication.Current;
            var app = _getActiveWindow.Invoke()?.GetDocument()?.Application;
            return app;
        }

        /// <summary>
        /// Disposes the stored button wrappers. An exception stops the loop and is logged, and the
        /// list is cleared in every case.
        /// </summary>
        private void ReleaseComObjects()
        {
            if (_buttons.Count == 0)
            {
                return;
            }

            try
            {
                foreach (var button in _buttons)
                {
                    button.Dispose();
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
            }
            finally
            {
                _buttons.Clear();
            }
        }

        /// <summary>
        /// Templates is a COM collection indexed from 1. With forceSave, only templates that have
        /// unsaved changes are written to disk. Without it, every template is only flagged as saved
        /// and nothing is written.
        /// </summary>
        private void SaveTemplates(bool forceSave)
        {
            using (var app = GetApplication())
            {
                if (app == null) return;
                using (var templates = app.Templates)
                {
                    for (int i = 1; i <= templates.Count; i++)
                    {
                        using (var template = templates[i])
                        {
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
            }
        }
    }
}
