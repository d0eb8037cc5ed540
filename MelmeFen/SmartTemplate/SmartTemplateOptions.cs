using System.Collections.Generic;

namespace MelmeFen.SmartTemplate
{
    /// <summary>
    /// A smart template to run: its name, the values filled into it, the popup's title and the feature it counts as.
    /// </summary>
    public class SmartTemplateOptions
    {
        public SmartTemplateOptions(string templateName, Dictionary<string, string> context, string popupTitle, PRITENOOfficeMonitor.FeatureName featureName)
        {
            TemplateName = templateName;
            Context = context;
            PopupTitle = popupTitle;
            FeatureName = featureName;
        }

        public string TemplateName { get; }

        public Dictionary<string, string> Context { get; }

        public string PopupTitle { get; }

        public PRITENOOfficeMonitor.FeatureName FeatureName { get; }
    }
}
