/*
 * Asynchronous whole-file text reads and writes (File.ReadAllTextAsync/WriteAllTextAsync are not in .NET Framework).
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BrideDor.Utils
{
    public static class FileEx
    {
        /// <summary>
        /// Opens the file for asynchronous I/O with read sharing. Cancellation is checked only
        /// once, before the read starts, because ReadToEndAsync here takes no token.
        /// </summary>
        public static async Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken = default)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                cancellationToken.ThrowIfCancellationRequested();
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        public static async Task WriteAllTextAsync(string path, string contents, CancellationToken cancellationToken = default)
        {
            // UTF8Encoding(false) writes no byte order mark, and null contents give an empty file.
            var bytes = new UTF8Encoding(false).GetBytes(contents ?? "");
            // FileMode.Create truncates an existing file, and FileShare.None keeps other openers
            // out until the write ends.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
        }
    }
}
