/*
 * Fetches term base items asynchronously, optionally sending an earlier ETag.
 */
using System.Threading.Tasks;

namespace BrideDor.PritenoService
{
    public interface ITermBaseService
    {
        Task<GetTermBaseResult> GetTermBaseItems(string eTag = null);
    }
}
