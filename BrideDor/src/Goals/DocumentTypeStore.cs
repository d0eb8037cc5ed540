/*
 * Caches document type data per document as JSON files under the app data folder, one file per
 * document, named by the MD5 hex of the document name. Reads and writes share one lock, and I/O
 * and JSON exceptions in load and save are swallowed: a failed load returns null and a failed save
 * is simply lost.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using log4net;
using TelroRia.SDK.Model;
using MelmeFen;

namespace BrideDor.Goals
{
    internal static class DocumentTypeStore
    {
        public static DocumentTypeData LoadDocumentTypeData(string documentName)
        {
            try
            {
                var fileName = GetFileName(documentName);
                lock (_ioLock)
               {
                    // A missing file also yields null, the same as a read or parse failure.
                    if (File.Exists(fileName))
                    {
                        var json = File.ReadAllText(fileName);
                        return JsonConvert.DeserializeObject<DocumentTypeData>(json);
                    }
                }
            }
            catch
            {
                // Ignore
            }

            return null;
        }

        public static void SaveDocumentTypeData(string documentName, DocumentTypeData data)
        {
            try
            {
                lock (_ioLock)
                {
                    // Creates the DocumentType folder first; this is a no-op when it already
                    // exists.
                    Directory.CreateDirectory(GetDirectoryPath());
                    File.WriteAllText(GetFileName(documentName), JsonConvert.SerializeObject(data));
                }
            }
            catch
            {
                // Ignore
            }
        }

        public static string GetDirectoryPath()
        {
            return Path.Combine(PritenoConfig.AppDataFolderPath, "DocumentType");
        }

        private static string GetFileName(string documentName)
        {
            var fileName = GetFileNameHash(documentName);
            return Path.Combine(GetDirectoryPath(), $"{fileName}.json");
        }

        /// <summary>
        /// Hashing gives a file name of 32 uppercase hex characters for any document name,
        /// including names with characters that paths do not allow.
        /// </summary>
        private static string GetFileNameHash(string documentName)
        {
            using var md5 = new MD5CryptoServiceProvider();
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(documentName));
            return BitConverter.ToString(hash, 0, hash.Length).Replace("-", "");
        }

        private static readonly object _ioLock = new();
    }

    public class DocumentTypeData
    {
        public DocumentTypeModel DocumentType { get; set; }
    }
}
