/*
 * Code-behind for the goals panel; the scroll shadow shows only while the goals list is scrolled
 * down from its top.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Goals
{
    public partial class GoalsPanel : UserControl
    {
        public GoalsPanel()
        {
            InitializeComponent();
        }

        private void GoalsList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollShadow.Visibility = e.VerticalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
