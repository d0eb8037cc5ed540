/*
 * A content control for one popup row that carries a label, an icon style, a tooltip text and two
 * commands, all as dependency properties. Its template binds to these to draw the row and to wire
 * its click actions, and the row's Content is shown alongside them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideDor.Views.Real_time
{
    public class SuggestionPopupIconRow: ContentControl
    {
        /// <summary>
        /// Defaults to an empty string rather than null, so bindings on the label always get a
        /// string.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(
                nameof(Label),
                typeof(string),
                typeof(SuggestionPopupIconRow),
                new PropertyMetadata(""));

        /// <summary>
        /// Has no default, so it stays null until a command is bound or set, and a click then has
        /// nothing to run.
        /// </summary>
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.Register(
                nameof(ClickCommand),
                typeof(ICommand),
                typeof(SuggestionPopupIconRow),
                new PropertyMetadata());

        /// <summary>
        /// A second command, kept apart from ClickCommand so the row can offer a separate action
        /// next to its main click.
        /// </summary>
        public static readonly DependencyProperty ClickNextCommandProperty =
            DependencyProperty.Register(
                nameof(ClickNextCommand),
                typeof(ICommand),
                typeof(SuggestionPopupIconRow),
                new PropertyMetadata());

        /// <summary>
        /// Defaults to an empty string, like Label, and is separate from ClickNextCommand, which it
        /// may describe in the template.
        /// </summary>
        public static readonly DependencyProperty MoveNextTooltipProperty =
            DependencyProperty.Register(
                nameof(MoveNextTooltip),
                typeof(string),
                typeof(SuggestionPopupIconRow),
                new PropertyMetadata(""));

        /// <summary>
        /// Lets callers choose the icon's look per row, and stays null unless set.
        /// </summary>
        public static readonly DependencyProperty IconStyleProperty =
            DependencyProperty.Register(
                nameof(IconStyle),
                typeof(Style),
                typeof(SuggestionPopupIconRow),
                new PropertyMetadata());

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public ICommand ClickNextCommand
        {
            get { return (ICommand)GetValue(ClickNextCommandProperty); }
            set { SetValue(ClickNextCommandProperty, value); }
        }

        public string MoveNextTooltip
        {
            get { return (string)GetValue(MoveNextTooltipProperty); }
            set { SetValue(MoveNextTooltipProperty, value); }
        }

        public Style IconStyle
        {
            get { return (Style)GetValue(IconStyleProperty); }
            set { SetValue(IconStyleProperty, value); }
        }

        static SuggestionPopupIconRow()
        {
            // Points the default style key at this type so its own theme template replaces the
            // plain ContentControl look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SuggestionPopupIconRow), new FrameworkPropertyMetadata(typeof(SuggestionPopupIconRow)));
        }
    }
}
