using System;
using System.Collections.Generic;
using System.Linq;
using MelmeFen.HighlightsOverlay;

namespace BrideDor.InlineAssistant
{
    /// <summary>
    /// Represents a keyboard hook manager to manager and handle keyboard shortcut handlers.
    /// </summary>
    public abstract class KeyboardHookManagerBase : IDisposable
    {
        protected static readonly IntPtr SwallowKeyPtr = new IntPtr(1);

        private readonly Func<IOverlaidWindow> _getActiveWindow;
        private readonly Dictionary<string, IKeyboardShortcutHandler> _handlers = new Dictionary<string, IKeyboardShortcutHandler>();

        protected IKeyboardShortcutHandler ActiveHandler { get; set; }

        protected KeyboardHookManagerBase(Func<IOverlaidWindow> getActiveWindow)
        {
            _getActiveWindow = getActiveWindow ?? throw new ArgumentNullException(nameof(getActiveWindow));
        }

        /// <summary>
        /// Adds a keyboard shortcut handler.
        /// </summary>
        /// <param name="featureName">The name of the feature the given shortcut handler represents.</param>
        /// <param name="handlerFactory">The factory to create the shortcut handler.</param>
        public void AddHandler(string featureName, Func<IKeyboardShortcutHandler> handlerFactory)
        {
            if (_handlers.ContainsKey(featureName))
            {
                return;
            }

            var handler = handlerFactory();
            handler.GetActiveWindowFunc = _getActiveWindow;
            _handlers.Add(featureName, handler);
        }

        /// <summary>
        /// Removes the keyboard shortcut handler.
        /// </summary>
        /// <param name="featureName">The name of the feature the given shortcut handler represents.</param>
        public void RemoveHandler(string featureName)
        {
            if (_handlers.TryGetValue(featureName, out var handler))
            {
                _handlers.Remove(featureName);
                handler.Dispose();
            }
        }

        public virtual void Dispose()
        {
            var allHanlders = _handlers.Values.ToList();
            _handlers.Clear();

            allHanlders.ForEach(x => x.Dispose());
        }


        protected virtual void HandleCharacter(char character)
        {
            if (ActiveHandler != null)
            {
                ActiveHandler.HandleCharacter(character);
            }
            else
            {
                // start a new handler
                ActiveHandler = _handlers.Values.FirstOrDefault(x => x.IsMyShortcut(character.ToString()));

                if (ActiveHandler != null)
                {
                    // begin
                    ActiveHandler.OnEnd -= OnHandlerEnd;
                    ActiveHandler.OnEnd += OnHandlerEnd;
                    ActiveHandler.Begin(character);
                    OnActiveHandlerBegin();
                }
            }
        }

        protected virtual void OnActiveHandlerBegin()
        {
        }

        protected virtual void OnActiveHandlerEnd()
        {
        }

        protected IOverlaidWindow GetActiveWindow()
        {
            return _getActiveWindow?.Invoke();
        }

        // When a keyboard shortcut handler ends, reset the active handler.
        private void OnHandlerEnd(object sender, EventArgs e)
        {
            if (ActiveHandler != null)
            {
                ActiveHandler.OnEnd -= OnHandlerEnd;
                ActiveHandler = null;
                OnActiveHandlerEnd();
            }
        }
    }
}
