using System;
using System.Security.Cryptography;
using System.Text;

namespace GraphicsHandler
{
    /// <summary>
    /// Reads the stored licence text: Base64 of AES-CBC ciphertext with PKCS7 padding. Text that
    /// is not Base64 or does not decrypt throws.
    /// </summary>
    public static class StringCrypto
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("SOFTWARE\\Selrinor\\connection"));

        public static string DecryptString(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, new byte[16]))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
