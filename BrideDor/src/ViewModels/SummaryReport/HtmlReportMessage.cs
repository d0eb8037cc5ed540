using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrideDor.ViewModels.SummaryReport
{
    /// <summary>
    /// A message sent from the (javascript) report control.
    /// </summary>
    public class HtmlReportMessage
    {
        /// <summary>
        /// Gets or sets the type of message being sent.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the name of the message being sent.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the message's custom data.
        /// </summary>
        public JObject Data { get; set; }
    }
}
