namespace BrideDor.Spark
{
    /// <summary>
    /// An item representing a group header.
    /// </summary>
    public class ActionListGroupHeaderItem2 : ActionListItem
    {
        /// <summary>
        /// Initializes a new instance of the ActionListGroupHeaderItem2 class.
        /// </summary>
        /// <param name="text">The text.</param>
        public ActionListGroupHeaderItem2(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text { get; }
    }
}
