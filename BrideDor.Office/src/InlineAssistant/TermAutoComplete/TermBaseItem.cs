/*
 * Holds a term's text, description and search string as a bindable view model that raises change
 * notifications only when a value really changes.
 */
using GalaSoft.MvvmLight;

using MelmeFen.TexteditorInterfaces;

using System;
using System.Windows;

namespace BrideDor.InlineAssistant.TermAutoComplete;

public class TermBaseItem : ViewModelBase
{
    private string? _text;

    public string? Text
    {
        get => _text;
        set
        {
            // Ordinal comparison means a change only in letter case still counts as new and raises
            // the event.
            if (string.Equals(_text, value, StringComparison.Ordinal))
            {
                return;
            }
            _text = value;
            RaisePropertyChanged(nameof(Text));
        }
    }

    private string? _description;

    public string? Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value, StringComparison.Ordinal))
            {
                return;
            }
            _description = value;
            RaisePropertyChanged(nameof(Description));
        }
    }

    private string? _searchString;

    public string? SearchString
    {
        get => _searchString;
        set
        {
            if (string.Equals(_searchString, value, StringComparison.Ordinal))
            {
                return;
            }
            _searchString = value;
            // KeyWord has no setter of its own, so its notification must come from here for
            // bindings to see the new trimmed value.
            RaisePropertyChanged(nameof(KeyWord));
            RaisePropertyChanged(nameof(SearchString));
        }
    }

    /// <summary>
    /// For example, "  tax " yields "tax"; null stays null.
    /// </summary>
    public string? KeyWord => SearchString?.Trim();

    public TermBaseItem()
    {
    }
}
