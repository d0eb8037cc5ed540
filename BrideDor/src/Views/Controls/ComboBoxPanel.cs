/*
 * Virtualizing stack panel that swallows bring-into-view requests unless the up or down arrow key
 * is held, so a list using it does not jump to an item except during arrow-key navigation.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideDor.Views.Controls
{
    /// <summary>
    /// StackPanel that allows to intercept WPF's automatic scroll to the selected item
    /// </summary>
    public class ComboBoxPanel : VirtualizingStackPanel
    {
        public ComboBoxPanel()
        {
            RequestBringIntoView += OnRequestBringIntoView;
        }

        void OnRequestBringIntoView( object sender, System.Windows.RequestBringIntoViewEventArgs e )
        {
            if (Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up))
            {
                return;
            }

            // Suppress the requested bring into view.
            e.Handled = true;
        }
    }
}
