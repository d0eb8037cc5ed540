// Stand-in for the vendor SDK: models of the generated-text ("Sparks") call and its credit bundles.
using System.Collections.Generic;

namespace TelroRia.SDK.Model
{
    public class SmartTemplateRequest
    {
        public string TemplateName { get; set; }
        public IDictionary<string, string> Context { get; set; }
    }

    public class SmartTemplateResponse
    {
        public enum AnalysisStatusEnum { Success, InsufficientCredits }

        public List<string> Results { get; set; }
        public string Error { get; set; }
        public AnalysisStatusEnum? AnalysisStatus { get; set; }
        public List<SparksBundle> Bundles { get; set; }
    }

    public class SparksBundle
    {
        public enum TypeEnum { Free, Daily, Payg }

        public TypeEnum? Type { get; set; }
        public bool? IsActive { get; set; }
        public int? AllowedCredits { get; set; }
        public int? RemainingCredits { get; set; }
    }
}
