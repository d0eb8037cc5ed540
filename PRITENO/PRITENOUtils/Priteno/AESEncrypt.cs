using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PRITENOUtils.Priteno
{
    /// <summary>
    /// Decrypts a stored secret (the proxy password), encrypted with AES under a key derived from this
    /// machine's fingerprint; the text is base64 of the IV followed by the cipher text.
    /// </summary>
    public class AESEncrypt
    {
        private static byte[] Key()
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(FingerPrint.Value()));
            }
        }

        public string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            var data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = Key();
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var input = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
