using System;
using System.Security.Cryptography;

namespace BestHTTP
{
    /// <summary>
    /// AES-256 (ECB, PKCS7 padding) of the client code that HTTPHelper sends in the User-Agent.
    /// </summary>
    public static class AESEncryption
    {
        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            using (Aes aes = Aes.Create())
            {
                // The key is zero-padded or cut to the 32 bytes of an AES-256 key.
                byte[] fitted = new byte[32];
                Array.Copy(key, fitted, Math.Min(key.Length, fitted.Length));
                aes.Key = fitted;
                return aes.EncryptEcb(data, PaddingMode.PKCS7);
            }
        }
    }
}
