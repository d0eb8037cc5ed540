using System.Drawing;
using System.Windows;
using MelmeFen.Office;
using MelmeFen.Rephrase;
using MelmeFen.ViewModels.Tags;
using Point = System.Drawing.Point;

namespace MelmeFen.HighlightsOverlay
{
    /// <summary>
    /// The popup of a document window that shows a tag's suggestions or the rephrasings of a range.
    /// </summary>
    public interface IPopupWindow
    {
        event DependencyPropertyChangedEventHandler IsOpenChanged;

        bool IsVisible { get; }

        bool IsMouseOver { get; }

        void ShowPopup(DocTagViewModel docTagViewModel, Point point);

        void ShowPopup(IOfficeRange target, RephraseOptionsBase options);

        void HidePopup();
    }
}
