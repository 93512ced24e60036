using System;
using System.Security.Cryptography;
using System.Text;

namespace BelteLin.Core
{
    /// <summary>
    /// Decrypts the connection strings kept encrypted in configuration.
    /// </summary>
    public static class EncryptionHelper
    {
        /// <summary>
        /// Decrypts Base64 DES-CBC text with PKCS7 padding, using the first 8 bytes of the UTF-8 key
        /// as both key and IV.
        /// </summary>
        public static string DESDecrypt(string text, string key)
        {
            var keyBytes = new byte[8];
            Array.Copy(Encoding.UTF8.GetBytes(key), keyBytes, 8);
            using (var des = DES.Create())
            {
                des.Key = keyBytes;
                return Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String(text), keyBytes));
            }
        }
    }
}
