namespace BrideDor.Spark
{
    /// <summary>
    /// An item representing a group header.
    /// </summary>
    public class ActionListGroupHeaderItem : ActionListItem
    {
        private readonly bool _showSeparator;

        /// <summary>
        /// Initializes a new instance of the ActionListGroupHeaderItem class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="hotKey">The hot key.</param>
        public ActionListGroupHeaderItem(string text, string hotKey = null)
        {
            Text = text;
            HotKey = hotKey;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Gets the hot key.
        /// </summary>
        public string HotKey { get; }

        /// <summary>
        /// Gets a value indicating whether to show a separator line.
        /// </summary>
        public bool ShowSeparator
        {
            get => _showSeparator;
            init
            {
                if (_showSeparator == value)
                    return;
                _showSeparator = value;
                RaisePropertyChanged(nameof(ShowSeparator));
            }
        }
    }
}
