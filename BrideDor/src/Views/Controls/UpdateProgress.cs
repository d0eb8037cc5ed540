/*
 * Dialog showing the current step and progress of a software update; OK confirms (DialogResult true).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BrideDor.ViewModels.SoftwareUpdate;

namespace BrideDor.Views.Controls
{
    public class UpdateProgress : PwaWindow
    {
        public UpdateProgress(SoftwareUpdateModel model)
        {
            // The bindings below read from this model, so CurrentAction and CurrentProgress must
            // raise change notifications for the dialog to follow the update.
            DataContext = model;
            Title = "Update";
            // The window sizes to its panel; MaxWidth on the text wraps long step descriptions
            // instead of widening the window.
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;

            var text = new TextBlock { Margin = new Thickness(16), MaxWidth = 360, TextWrapping = TextWrapping.Wrap };
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(SoftwareUpdateModel.CurrentAction)));
            // With Maximum at 100, CurrentProgress acts as a percentage; for example, 45 fills the
            // bar to 45%, and values past 100 show it full.
            var bar = new ProgressBar { Height = 12, Margin = new Thickness(16, 0, 16, 16), Maximum = 100 };
            bar.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, new Binding(nameof(SoftwareUpdateModel.CurrentProgress)));
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(16, 0, 16, 16), HorizontalAlignment = HorizontalAlignment.Right };
            // Setting DialogResult closes the window and makes ShowDialog return true; this is
            // only valid when the dialog was opened with ShowDialog.
            ok.Click += (s, e) => DialogResult = true;

            var panel = new StackPanel();
            panel.Children.Add(text);
            panel.Children.Add(bar);
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
