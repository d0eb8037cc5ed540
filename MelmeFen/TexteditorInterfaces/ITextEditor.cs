using System;

namespace MelmeFen.TexteditorInterfaces
{
    /// <summary>
    /// The text area of a document window.
    /// </summary>
    public interface ITextEditor
    {
        /// <summary>Text was typed into the editor by the user.</summary>
        event EventHandler TextTyped;

        /// <summary>The keyboard focus is in the text area.</summary>
        bool IsFocused { get; }

        /// <summary>Types text at the caret: over the selection when replaceSelection, else after it; selectText leaves the typed text selected.</summary>
        void TypeText(string text, bool selectText, bool replaceSelection);
    }
}
