using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace BrideDor.IgnoreCache
{
    /// <summary>
    /// Save the ignored items (ignored by the user clicking
    /// in the ignore button in the server) so that they can be re-ignored next time
    /// the document is opened.
    ///
    /// The items are saved using a filename derived from the document name.
    /// The items themselves are serialised into JSON.
    /// </summary>
    public class IgnoreCache
    {
        /// <summary>
        /// Get the path of the directory where things are ignored are saved per document
        /// </summary>
        /// <returns>The ignore directory path</returns>
        private static string GetIgnoreDirectoryPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ProWritingAid" + "\\Ignored");
        }

        /// <summary>
        /// Get the filename to save the ignores to, based on a hash of the documentName
        /// </summary>
        /// <param name="documentName">document name</param>
        /// <returns>filename</returns>
        private static string GetIgnorePathFileName(string documentName)
        {
            string hash = GetFileNameHash(documentName);
            return Path.Combine(GetIgnoreDirectoryPath(), hash + ".ignore");
        }

        /// <summary>
        /// Get a filename safe representation of the filename.
        /// Unlike the usual hash-style algorithms which produce base64, this
        /// only produces filename-safe characters.
        /// </summary>
        /// <param name="documentName">The document name / path</param>
        /// <returns>hash that is filename safe</returns>
        private static string GetFileNameHash(string documentName)
        {
            using (MD5CryptoServiceProvider crypto = new MD5CryptoServiceProvider())
            {
                byte[] documentNameBytes = Encoding.UTF8.GetBytes(documentName);
                byte[] hashBytes = crypto.ComputeHash(documentNameBytes);
                var hash = BitConverter.ToString(hashBytes, 0, hashBytes.Length).Replace("-", "");
                return hash;
            }
        }
        /// <summary>
        /// Save the items that are ignored so that they can be retrieved
        /// next time the document is opened.
        /// </summary>
        /// <param name="documentName">document name</param>
        /// <param name="items">ignores</param>
        public static void SaveItems(string documentName, IgnoreItem[] items)
        {
            try
            {
                Directory.CreateDirectory(GetIgnoreDirectoryPath());
                string path = GetIgnorePathFileName(documentName);
                IgnoreData data = new IgnoreData(documentName, items);
                string json = JsonConvert.SerializeObject(data);
                File.WriteAllText(path,  json);
            }
            catch
            {
             
            }
        }

        /// <summary>
        /// load the items that were previously ignored for this document
        /// </summary>
        /// <param name="documentName">document name</param>
        /// <returns>ignores</returns>
        public static IgnoreItem[] LoadItems(string documentName)
        {
            try
            {
                string path = GetIgnorePathFileName(documentName);
                if (File.Exists(path))
                {
                    string json = File.ReadAllText(path);
                    IgnoreData data  = JsonConvert.DeserializeObject<IgnoreData>(json);
                    if (data?.Items != null)
                    {
                        return data.Items;
                    }
                }
            }
            catch
            {
                // may fail but we can't do anything about it
            }
            return new IgnoreItem[0];
        }
    }

    /// <summary>
    /// The file that contains the ignore items
    /// </summary>
    public class IgnoreData
    {
        /// <summary>
        /// Ignore file constructor
        /// </summary>
        /// <param name="filename">filename of document being checked</param>
        /// <param name="items">the ignored items</param>
        public IgnoreData(string filename, IgnoreItem[] items)
        {
            Filename = filename;
            Items = items;
        }
        public string Filename { get; set; }
        public IgnoreItem[] Items { get; set; }
    }

    /// <summary>
    /// An item that is ignored
    /// </summary>
    public class IgnoreItem
    {
        public string Report { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string Text { get; set; }
        public int RangeStart { get; set; }
        public int RangeEnd { get; set; }
    }
}
