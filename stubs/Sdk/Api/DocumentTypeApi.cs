// Stand-in for the vendor SDK: the document-type catalogue and its writing goals.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class DocumentTypeApi : ApiBase, IDocumentTypeApi
    {
        public DocumentTypeApi(Configuration configuration = null) : base(configuration)
        {
        }

        public DocumentTypeApi(string basePath) : base(basePath)
        {
        }

        public Task<List<DocumentTypeModel>> GetDocumentTypeModelAsync() => CallAsync<List<DocumentTypeModel>>(Method.GET, "/v1/documenttypes");

        public Task<List<DocumentTypeGoalModel>> GetDocumentTypeGoalModelAsync(int? version = null) =>
            CallAsync<List<DocumentTypeGoalModel>>(Method.GET, "/v1/documenttypes/goals",
                query: new Dictionary<string, string> { { "version", version?.ToString() } });
    }
}
