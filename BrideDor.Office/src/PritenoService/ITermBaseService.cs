using System.Threading.Tasks;
using StrongGrammar.Modules.CheckApi.Api;
using TelroRia.SDK.Api.Terms;

namespace BrideDor.PritenoService
{
    public interface ITermBaseService
    {
        /// <summary>
        /// Get all term items from the cloud for the currently logged-in user.
        /// </summary>
        /// <param name="eTag">The term base ETag from the last GetTermBaseItems call.</param>
        Task<GetTermBaseResult> GetTermBaseItems(string eTag = null);
    }
}
