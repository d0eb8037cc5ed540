/*
 * A templated control whose hyperlinks open their targets in the system's default browser by
 * catching their navigation requests.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace BrideDor.Views.Real_time
{
    public class TagUrlsControl : Control
    {
        static TagUrlsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TagUrlsControl), new FrameworkPropertyMetadata(typeof(TagUrlsControl)));
        }

        public TagUrlsControl()
        {
            // RequestNavigate bubbles up from any Hyperlink inside the template, so one handler
            // here covers every link.
            AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(OnRequestNavigate));
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            // Marking it handled stops the event from bubbling further once the process has been
            // started.
            e.Handled = true;
        }
    }
}
