// Stand-in for the maker's SoltaLin.NetFrameWork.Common.Encrypt library (not available here): AES with a
// text key (its UTF-8 bytes; 32 characters give AES-256), ECB mode, PKCS7 padding, Base64 cipher text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace SoltaLin.NetFrameWork.Common.Encrypt
{
    public static class AES
    {
        /// <summary>The plain text of a Base64 cipher text; "" when it cannot be decrypted with this key.</summary>
        public static string Decrypt(string cipherText, string key)
        {
            try
            {
                using (var aes = Create(key))
                {
                    var bytes = Convert.FromBase64String(cipherText);
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        static Aes Create(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Encoding.UTF8.GetBytes(key);
            return aes;
        }
    }
}
