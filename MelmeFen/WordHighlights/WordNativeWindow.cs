using ManagedOffice;
using MelmeFen.HighlightsOverlay;

namespace MelmeFen.WordHighlights
{
    /// <summary>
    /// A Word document window, whose text area is the "_WwG" window and whose reading view is "FullpageUIHost".
    /// </summary>
    public class WordNativeWindow : BaseNativeWindow
    {
        public WordNativeWindow(ManagedWindow window)
            : base(window)
        {
        }
    }
}
