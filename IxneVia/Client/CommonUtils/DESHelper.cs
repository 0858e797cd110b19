/*
 * Turns a base64 DES ciphertext back into UTF-8 text using a fixed key and IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// Reads the DES-encrypted (base64) values the product keeps in its settings files.
    /// </summary>
    public static class DESHelper
    {
        /// <summary>
        /// Both arrays are 8 bytes long, the key and block size DES requires.
        /// </summary>
        private static readonly byte[] s_Key = { 0x7E, 0x6E, 0x25, 0x5F, 0x37, 0x10, 0x76, 0x3B };
        private static readonly byte[] s_IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

        public static string Decrypt(string encryptedText)
        {
            byte[] data = Convert.FromBase64String(encryptedText);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform decryptor = des.CreateDecryptor(s_Key, s_IV))
            {
                // The provider's default CBC mode and PKCS7 padding apply; bad base64 throws
                // FormatException and wrong padding CryptographicException, and nothing here
                // catches either.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
