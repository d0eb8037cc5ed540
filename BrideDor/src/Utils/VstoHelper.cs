/*
 * Builds the manifest path for a VSTO file by turning the local path into a file URL and appending
 * "|vstolocal".
 */
using System.IO;
using System.Text;

namespace BrideDor.Utils
{
    internal static class VstoHelper
    {
        public static string BuildManifestPath(string vstoFilePath)
        {
            return FilePathToFileUrl(vstoFilePath) + "|vstolocal";
        }

        // VSTO will only recognise %20 url encoding as space in file format, and doesn't recognise some other special chars - https://uriparser.github.io/doc/latest/doxygen/uriparser/html/UriBase_8h.html
        private static string FilePathToFileUrl(string filePath)
        {
            StringBuilder uri = new StringBuilder();

            // Only '&' is percent-encoded, as %26, and both directory separators become '/'. Every
            // other character, spaces included, is passed through unchanged.
            foreach (char v in filePath)
            {
                if (v == '&')
                {
                    uri.Append($"%{(int)v:X2}");
                }
                else if (v == Path.DirectorySeparatorChar || v == Path.AltDirectorySeparatorChar)
                    uri.Append('/');
                else
                    uri.Append(v);
            }
            if (uri.Length >= 2 && uri[0] == '/' && uri[1] == '/') // UNC path
                uri.Insert(0, "file:");
            else
                uri.Insert(0, "file:///");

            return uri.ToString();
        }
    }
}
