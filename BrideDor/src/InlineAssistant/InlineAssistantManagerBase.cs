/*
 * Base for per-host managers that switch keyboard-triggered snippet and term-base helpers on and
 * off. The TextExpansionOn setting drives IsEnabled. Turning it on runs Start, which creates the
 * keyboard hook manager, listens for feature messages and enables each supported helper from the
 * user's features. Turning it off runs Stop, which undoes this in reverse. Each helper flag adds
 * or removes its handler on the hook manager when it changes. Initialize must be called after
 * construction, and Dispose unhooks the setting and stops everything.
 */
using GalaSoft.MvvmLight.Messaging;
using HtmlAgilityPack;
using BrideDor.InlineAssistant.Snippet;
using BrideDor.Messages;
using BrideDor.PwaService;
using PRITENOOfficeMonitor;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Utils;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrideDor.InlineAssistant
{
    public abstract class InlineAssistantManagerBase : IDisposable
    {
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            private set
            {
                // Start or Stop runs only on an actual change, so repeated settings events never
                // create a second hook manager or register twice.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnIsEnabledChanged();
                }
            }
        }

        protected Func<IOverlaidWindow> GetActiveWindow { get; private set; }
        protected KeyboardHookManagerBase KeyboardHookManager { get; private set; }
        /// <summary>
        /// Subclasses override these to declare which helpers they offer. The matching flag setters
        /// throw when a helper is unsupported, so every caller checks these first.
        /// </summary>
        protected virtual bool SupportsSnippet => true;
        protected virtual bool SupportsTermBase => false;

        protected abstract KeyboardHookManagerBase CreateKeyboardHookManager();
        protected abstract void InsertContent(string searchText, string content);

        protected InlineAssistantManagerBase()
        {
            // The user is read once at construction, and Start checks features against this
            // captured object.
            _settings = PwaSettings.Instance;
            _user = AuthenticationService.Current.User;
        }

        private bool IsSnippetEnabled
        {
            get
            {
                return _isSnippetEnabled;
            }
            set
            {
                if (!SupportsSnippet)
                {
                    throw new NotSupportedException();
                }

                if (_isSnippetEnabled != value)
                {
                    _isSnippetEnabled = value;
                    OnIsSnippetEnabledChanged();
                }
            }
        }

        private bool IsTermBaseEnabled
        {
            get
            {
                return _isTermBaseEnabled;
            }
            set
            {
                if (!SupportsTermBase)
                {
                    throw new NotSupportedException();
                }

                if (_isTermBaseEnabled != value)
                {
                    _isTermBaseEnabled = value;
                    OnIsTermBaseEnabledChanged();
                }
            }
        }

        public void Initialize(Func<IOverlaidWindow> getActiveWindow)
        {
            // Calls after Dispose are ignored, so a disposed manager is never subscribed to
            // settings again.
            if (_disposed)
            {
                return;
            }

            GetActiveWindow = getActiveWindow ?? throw new ArgumentNullException(nameof(getActiveWindow));

            _settings.PropertyChanged += OnSettingsChanged;

            UpdateIsEnabled();
        }

        [LogAndIgnoreException]
        public void Dispose()
        {
            DisposeCore();
        }

        protected void Start()
        {
            // The hook manager must exist before the flags below are set, because enabling a flag
            // calls AddHandler on it without a null check.
            KeyboardHookManager = CreateKeyboardHookManager();

            Messenger.Default.Register<FeatureStateChangedMessage>(this, OnFeatureStateChanged);

            if (SupportsSnippet)
            {
                IsSnippetEnabled = _user.HasFeature("SnippetInlineAssistant");
            }

            if (SupportsTermBase)
            {
                IsTermBaseEnabled = _user.HasFeature("TermBaseInlineAssistant");
            }
        }

        protected void Stop()
        {
            // Unregistering first stops feature messages from re-enabling a helper during
            // teardown. The flags are then cleared while the hook manager still exists, so their
            // handlers are removed before it is disposed.
            Messenger.Default.Unregister(this);

            if (SupportsSnippet)
            {
                IsSnippetEnabled = false;
            }

            if (SupportsTermBase)
            {
                IsTermBaseEnabled = false;
            }

            KeyboardHookManager?.Dispose();
            KeyboardHookManager = null;
        }

        protected void OnFeatureStateChanged(FeatureStateChangedMessage message)
        {
            switch (message.FeatureName)
            {
                // The when guards drop messages for helpers this subclass does not support, so the
                // throwing setters are never reached from here.
                case "SnippetInlineAssistant" when SupportsSnippet:
                    IsSnippetEnabled = message.IsOn;
                    break;
                case "TermBaseInlineAssistant" when SupportsTermBase:
                    IsTermBaseEnabled = message.IsOn;
                    break;
            }
        }

        /// <summary>
        /// Subclasses that return true from SupportsTermBase must override this, otherwise enabling
        /// the term base throws.
        /// </summary>
        protected virtual Func<IKeyboardShortcutHandler> GetHandlerFactoryForTermBase() => throw new NotSupportedException();

        protected virtual void OnSnippetDisabled()
        {
        }

        protected bool TryConvertToPlainText(string content, out string plainText)
        {
            // Null, empty or whitespace input, or text with no angle bracket, is returned
            // unchanged as plain text.
            if (string.IsNullOrWhiteSpace(content) || !content.Contains("<"))
            {
                plainText = content;
                return true;
            }

            try
            {
                var document = new HtmlDocument();
                document.LoadHtml(content);
                // Only a single bare p tag with no nested markup counts as plain. A p tag holding
                // Hi gives Hi, while one wrapping a b tag, or two paragraphs, gives false with a
                // null result.
                if (document.DocumentNode.ChildNodes.Count == 1)
                {
                    var node = document.DocumentNode.ChildNodes[0];
                    if (node.Name == "p" && !node.HasAttributes && node.InnerText == node.InnerHtml)
                    {
                        plainText = node.InnerText;
                        return true;
                    }
                }
            }
            catch
            {
                // Best effort only.
            }
            plainText = null;
            return false;
        }

        private void UpdateIsEnabled()
        {
            if (_disposed)
            {
                return;
            }

            IsEnabled = _settings.TextExpansionOn;
        }

        private void OnIsEnabledChanged()
        {
            if (IsEnabled)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }

        private void OnIsSnippetEnabledChanged()
        {
            if (IsSnippetEnabled)
            {
                KeyboardHookManager.AddHandler(
                    "SnippetInlineAssistant",
                    () => { return SnippetPopup.Create(InsertContent); });
            }
            else
            {
                KeyboardHookManager?.RemoveHandler("SnippetInlineAssistant");
                // Subclasses get this hook after the snippet handler has been removed.
                OnSnippetDisabled();
            }
        }

        private void OnIsTermBaseEnabledChanged()
        {
            if (IsTermBaseEnabled)
            {
                KeyboardHookManager.AddHandler(
                    "TermBaseInlineAssistant",
                    GetHandlerFactoryForTermBase());
            }
            else
            {
                KeyboardHookManager?.RemoveHandler("TermBaseInlineAssistant");
            }
        }

        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PwaSettings.TextExpansionOn))
            {
                // The update is handed to TaskRunner.Instance.BeginInvoke instead of running
                // inside the settings event handler. Changes to other properties are ignored.
                TaskRunner.Instance.BeginInvoke(UpdateIsEnabled);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DisposeCore()
        {
            // Repeat calls do nothing. Clearing IsEnabled runs Stop if the manager was enabled,
            // and _disposed is set last, after the teardown.
            if (_disposed)
            {
                return;
            }

            _settings.PropertyChanged -= OnSettingsChanged;
            IsEnabled = false;

            _disposed = true;
        }

        private bool _disposed;
        private bool _isEnabled;
        private bool _isSnippetEnabled;
        private bool _isTermBaseEnabled;
        private readonly PwaSettings _settings;
        private readonly User _user;
    }
}
