using System.IO;
using System.Reflection;

namespace PRITENOUtils
{
    public static class ManifestResourceHelper
    {
        /// <summary>The text of an embedded resource of the assembly; null if it has none of that name.</summary>
        public static string GetManifestResourceString(Assembly assembly, string name)
        {
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
