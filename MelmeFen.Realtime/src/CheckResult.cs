namespace MelmeFen.Realtime
{
    using MelmeFen.Realtime.Scores;

    public class CheckResult
    {
        /// <summary>
        /// Gets or sets the result tags.
        /// </summary>
        public IExtendedDocTag[] Tags { get; set; }

        public ApiTextStats Stats { get; set; }
    }
}
