using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Spark
{
    /// <summary>
    /// Picks a container style for action items show in the selector.
    /// </summary>
    public class ActionListItemContainerStyleSelector : StyleSelector
    {
        /// <summary>
        /// Gets or sets the style to use for the group header.
        /// </summary>
        public Style GroupHeader { get; set; }

        /// <summary>
        /// Gets or sets the style to use for the group header.
        /// </summary>
        public Style GroupHeader2 { get; set; }

        /// <summary>
        /// Gets or sets the style to use for the action.
        /// </summary>
        public Style Action { get; set; }

        /// <inheritdoc />
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is ActionListGroupHeaderItem)
                return GroupHeader;
            if (item is ActionListGroupHeaderItem2)
                return GroupHeader2;
            if (item is ActionListActionItem)
                return Action;
            return null;
        }
    }
}
