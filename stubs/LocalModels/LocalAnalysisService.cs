// Stand-in for the offline analysis engine. BrideDor.LocalModels loads the assembly named by the
// PWALocalModelsPath variable into its own AppDomain and calls <assembly>.LocalAnalysisService
// through dynamic; this engine runs the text checks of the local server stand-in in process.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SdkServer;
using TelroRia.SDK.Model;

namespace PRITENOLocalModels
{
    public class LocalAnalysisService : MarshalByRefObject
    {
        private static readonly List<DocumentTypeModel> _documentTypes = new List<DocumentTypeModel>
        {
            new DocumentTypeModel { Id = 1, DisplayName = "General", CategoryDisplayName = "General", StyleString = "General" },
        };

        /// <summary>Analyzes a TextAnalysisRequest (JSON) and answers a TextAnalysisResponse (JSON).</summary>
        public string Analyze(string requestJson, string licenceCode, long sessionId, string sessionName)
        {
            var request = JsonConvert.DeserializeObject<TextAnalysisRequest>(requestJson);
            return JsonConvert.SerializeObject(ApiServer.AnalyzeText(request));
        }

        public string GetDocumentTypes()
        {
            return JsonConvert.SerializeObject(_documentTypes);
        }

        /// <summary>The local engine keeps no goals for any document type.</summary>
        public string GetGoalsForDocumentType(long documentTypeId)
        {
            return JsonConvert.SerializeObject(new List<DocumentTypeGoalModel>());
        }
    }
}
