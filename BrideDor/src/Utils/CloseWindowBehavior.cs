/*
 * Closes the window it is attached to when the window receives an Escape key press.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BrideDor.Utils
{
  public class CloseWindowBehavior : Behavior<Window>
  {
    protected override void OnAttached()
    {
      AssociatedObject.KeyDown += OnKeyDown;
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        AssociatedObject.Close();
      }
    }
  }
}
