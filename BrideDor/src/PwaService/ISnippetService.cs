/*
 * Fetches snippets, optionally with an entity tag, and creates new ones.
 */
using System.Threading.Tasks;

namespace BrideDor.PwaService;

public interface ISnippetService
{
    Task<GetSnippetsResult> GetSnippets(string eTag = null);

    Task<bool> CreateNewSnippet(string content);
}
