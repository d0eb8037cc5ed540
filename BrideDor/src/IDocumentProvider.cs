/*
 * Supplies document information through one asynchronous call returning a DocumentInfo.
 */
using System.Threading.Tasks;

namespace BrideDor;

public interface IDocumentProvider
{
    Task<DocumentInfo> GetDocumentAsync();
}
