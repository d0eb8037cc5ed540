// Stand-in for the vendor SDK: interfaces of the Api classes that callers hold by interface.
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public interface IDocumentTypeApi
    {
        Task<List<DocumentTypeModel>> GetDocumentTypeModelAsync();
        Task<List<DocumentTypeGoalModel>> GetDocumentTypeGoalModelAsync(int? version = null);
    }

    public interface ISmartTemplateApi
    {
        Task<SmartTemplateResponse> PostAsync(SmartTemplateRequest request);
    }
}
