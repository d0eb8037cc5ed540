/*
 * A user control with three string dependency properties, Title, Description and Score, available
 * to bindings from a host or its own XAML. Each CLR property only wraps GetValue and SetValue, so
 * values supplied by bindings or styles are read and written through the same path.
 */
using System.Windows;
using System.Windows.Controls;
using BrideDor.ViewModels;
using BrideDor.ViewModels.Consistency;

namespace BrideDor.Views.Real_time
{
    /// <summary>
    /// Interaction logic for RealtimePanelHeader.xaml
    /// </summary>
    public partial class RealtimePanelHeader : UserControl
    {
        /// <summary>
        /// Each property defaults to an empty string rather than null, so an unset value reads as
        /// empty. Score is a string too, so any number must be formatted before it is set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
      DependencyProperty.Register("Title", typeof(string), typeof(RealtimePanelHeader),
        new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DescriptionProperty =
          DependencyProperty.Register("Description", typeof(string), typeof(RealtimePanelHeader),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ScoreProperty =
          DependencyProperty.Register("Score", typeof(string), typeof(RealtimePanelHeader),
            new PropertyMetadata(string.Empty));

        public RealtimePanelHeader()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string Score
        {
            get { return (string)GetValue(ScoreProperty); }
            set { SetValue(ScoreProperty, value); }
        }
    }
}
