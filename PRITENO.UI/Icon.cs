/*
 * Maps a Symbol value to a glyph string and exposes it as the read-only Glyph property for the
 * control's default style to show. Setting Symbol runs a change callback that recomputes Glyph
 * through GetGlyph, and that callback is the only place Glyph is written. ToolTipListContent is a
 * styled control that holds an array of strings as its list items.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRITENO.UI;

/// <summary>
/// Several members share a glyph: Sight, eye and RephraseSensory map to the same string, as do
/// Smile and RephraseInformal. None and any value without a case map to an empty string.
/// </summary>
public enum Symbol
{
    None,
    Action,
    Analogy,
    Book,
    Dialogue,
    Dictionary,
    Emphasize,
    Explanation,
    FirstPerson,
    Flex,
    MindMap,
    NextGroup,
    NoteAdd,
    Present,
    QuestionCircle,
    Quote,
    RephraseExpand,
    RephraseFluency,
    RephraseFormal,
    RephraseInformal,
    RephraseSensory,
    RephraseShorten,
    RephraseStandard,
    Revert,
    Sight,
    Smile,
    Summarize,
    Switch,
    Tag,
    ThirdPerson,
    code_chevron_down,
    code_chevron_up,
    eye,
    slash_eye,
}

/// <summary>
/// Shows one <see cref="Symbol"/> as a glyph of the system icon font.
/// </summary>
public class Icon : Control
{
    /// <summary>
    /// The callback fires only when the value changes, so the default None never triggers it.
    /// Glyph's own empty default matches what GetGlyph returns for None.
    /// </summary>
    public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
        nameof(Symbol), typeof(Symbol), typeof(Icon),
        new PropertyMetadata(Symbol.None, (d, e) => d.SetValue(GlyphPropertyKey, GetGlyph((Symbol)e.NewValue))));

    /// <summary>
    /// The private key keeps Glyph read-only outside this class.
    /// </summary>
    private static readonly DependencyPropertyKey GlyphPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(Glyph), typeof(string), typeof(Icon), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty GlyphProperty = GlyphPropertyKey.DependencyProperty;

    static Icon()
    {
        // Points the default style key at this type, so the theme's Icon style applies instead of
        // Control's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Icon), new FrameworkPropertyMetadata(typeof(Icon)));
    }

    public Symbol Symbol
    {
        get => (Symbol)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    public string Glyph => (string)GetValue(GlyphProperty);

    /// <summary>
    /// The code point of the symbol in the Segoe MDL2 Assets font.
    /// </summary>
    public static string GetGlyph(Symbol symbol) => symbol switch
    {
        Symbol.Action => "\uE945",
        Symbol.Analogy => "\uE71B",
        Symbol.Book => "\uE8F1",
        Symbol.Dialogue => "\uE8BD",
        Symbol.Dictionary => "\uE82D",
        Symbol.Emphasize => "\uE8DD",
        Symbol.Explanation => "\uEA80",
        Symbol.FirstPerson => "\uE77B",
        Symbol.Flex => "\uE8CB",
        Symbol.MindMap => "\uE8A9",
        Symbol.NextGroup => "\uE893",
        Symbol.NoteAdd => "\uE710",
        Symbol.Present => "\uE768",
        Symbol.QuestionCircle => "\uE9CE",
        Symbol.Quote => "\uE8C8",
        Symbol.RephraseExpand => "\uE740",
        Symbol.RephraseFluency => "\uE8D4",
        Symbol.RephraseFormal => "\uE8D2",
        Symbol.RephraseInformal => "\uE76E",
        Symbol.RephraseSensory => "\uE890",
        Symbol.RephraseShorten => "\uE73F",
        Symbol.RephraseStandard => "\uE8AC",
        Symbol.Revert => "\uE7A7",
        Symbol.Sight => "\uE890",
        Symbol.Smile => "\uE76E",
        Symbol.Summarize => "\uE8FD",
        Symbol.Switch => "\uE8AB",
        Symbol.Tag => "\uE8EC",
        Symbol.ThirdPerson => "\uE716",
        Symbol.code_chevron_down => "\uE70D",
        Symbol.code_chevron_up => "\uE70E",
        Symbol.eye => "\uE890",
        Symbol.slash_eye => "\uED1A",
        _ => string.Empty,
    };
}

/// <summary>
/// Tool tip content that shows its lines as a bulleted list.
/// </summary>
public class ToolTipListContent : Control
{
    /// <summary>
    /// Null by default, meaning no list items until one is set.
    /// </summary>
    public static readonly DependencyProperty ListItemsProperty = DependencyProperty.Register(
        nameof(ListItems), typeof(string[]), typeof(ToolTipListContent), new PropertyMetadata(null));

    static ToolTipListContent()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolTipListContent), new FrameworkPropertyMetadata(typeof(ToolTipListContent)));
    }

    public string[] ListItems
    {
        get => (string[])GetValue(ListItemsProperty);
        set => SetValue(ListItemsProperty, value);
    }
}
