namespace BrideDor.Spark
{
    /// <summary>
    /// An item representing an action.
    /// </summary>
    public class ActionListActionItem : ActionListItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionListActionItem"/> class.
        /// </summary>
        /// <param name="kind">The kind.</param>
        /// <param name="templateName">Template name.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="name">The name.</param>
        /// <param name="tooltip">The tooltip.</param>
        /// <param name="isNew">Whether the action is "NEW!"</param>
        public ActionListActionItem(ActionItemKind kind, string templateName, object icon, string name, string tooltip = null, bool isNew = false)
        {
            Kind = kind;
            TemplateName = templateName;
            Icon = icon;
            Name = name;
            Tooltip = tooltip;
            IsNew = isNew;
        }

        /// <summary>
        /// Gets the kind.
        /// </summary>
        public ActionItemKind Kind { get; }

        /// <summary>
        /// Gets the template name.
        /// </summary>
        public string TemplateName { get; }

        /// <summary>
        /// Gets the icon. Typically XAML.
        /// </summary>
        public object Icon { get; }

        /// <summary>
        /// Gets the name of the action.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the tooltip to show when hovering over the action.
        /// </summary>
        public string Tooltip { get; }

        /// <summary>
        /// Gets a value indicating whether the action is "NEW!".
        /// </summary>
        public bool IsNew { get;  }
    }
}
