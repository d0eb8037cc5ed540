/*
 * Recognises a trigger character, then takes keys and characters between Begin and End, and
 * reports which keys may pass while a popup is open.
 */
using System;
using MelmeFen.HighlightsOverlay;

namespace BrideDor.InlineAssistant;

public interface IKeyboardShortcutHandler : IDisposable
{
    event EventHandler OnEnd;

    Func<IOverlaidWindow> GetActiveWindowFunc { get; set; }

    bool IsMyShortcut(string @char);

    void Begin(char shortcutKey);

    void End();

    bool HandleKey(int key);

    void HandleCharacter(char c);

    bool IsKeyAllowedWhenPopupOpen(int key);

    string FeatureName { get; }
}
