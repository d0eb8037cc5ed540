using MelmeFen.SmartTemplate;

namespace MelmeFen.Rephrase
{
    /// <summary>
    /// A rephrase popup that hosts a smart template.
    /// </summary>
    public class ExtendedRephraseOptions : RephraseOptionsBase
    {
        public SmartTemplateOptions SmartTemplateOptions { get; set; }
    }
}
