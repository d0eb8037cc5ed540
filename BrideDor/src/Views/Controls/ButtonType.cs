/*
 * Emphasis of a dialog button.
 */
namespace BrideDor.Views.Controls
{
    public enum ButtonType
    {
        Primary,
        Secondary,
        Tertiary
    }
}
