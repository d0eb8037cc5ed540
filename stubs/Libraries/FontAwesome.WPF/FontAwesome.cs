// Stand-in for the FontAwesome.WPF package: a TextBlock that shows the icon it is given as a
// character of the standard fonts (the icon font itself is not served).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None,
        CircleOutlineNotch,
        Edit,
        Pencil,
    }

    public class FontAwesome : TextBlock
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(FontAwesomeIcon), typeof(FontAwesome),
            new PropertyMetadata(FontAwesomeIcon.None, (d, e) => ((FontAwesome)d).Text = ToGlyph((FontAwesomeIcon)e.NewValue)));

        public FontAwesomeIcon Icon
        {
            get => (FontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public static string ToGlyph(FontAwesomeIcon icon) => icon switch
        {
            FontAwesomeIcon.CircleOutlineNotch => "\u25DC",
            FontAwesomeIcon.Edit => "\u270E",
            FontAwesomeIcon.Pencil => "\u270F",
            _ => string.Empty,
        };
    }
}
