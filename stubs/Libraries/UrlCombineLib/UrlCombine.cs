// Stand-in for the UrlCombineLib package: joins a base URL and a relative path with exactly one '/'.
namespace UrlCombineLib
{
    public static class UrlCombine
    {
        public static string Combine(string baseUrl, string relativeUrl)
        {
            if (string.IsNullOrEmpty(baseUrl))
                return relativeUrl ?? string.Empty;
            if (string.IsNullOrEmpty(relativeUrl))
                return baseUrl;
            return baseUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
        }
    }
}
