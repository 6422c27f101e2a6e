/*
 * Decrypts a Base64 ciphertext back into text, using a key derived from a password.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Daten.Helpers
{
    public static class TripleDES
    {
        // Base64 von TripleDES (Schlüssel: MD5 des Passworts, ECB, PKCS7) über den UTF-8-Text
        public static string Decrypt(string encrypted, string password)
        {
            using (var md5 = MD5.Create())
            using (var des = new TripleDESCryptoServiceProvider())
            {
                // MD5 yields 16 bytes, which TripleDES uses as a two-key key.
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                // Throws FormatException if the input is not Base64.
                var bytes = Convert.FromBase64String(encrypted);
                // With a wrong password the padding check usually fails and throws a
                // CryptographicException.
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
