/*
 * Copy button of a rephrase suggestion: clicking does not toggle it; the owner sets IsChecked once
 * the text has been copied, so the checked look means "copied".
 */
using System.Windows.Controls.Primitives;

namespace BrideDor.Rephrase
{
    public class CopyButton : ToggleButton
    {
        protected override void OnToggle()
        {
        }
    }
}
