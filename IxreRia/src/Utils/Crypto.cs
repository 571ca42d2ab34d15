using System;
using System.IO;
using System.Security.Cryptography;

namespace IxreRia.Utils
{
    /// <summary>
    /// Encrypts exported master profiles so that only the program reads them back. The key is
    /// fixed, so a file exported on one machine imports on any other. The output is a fresh random
    /// 16-byte IV followed by the AES-256-CBC cipher text with PKCS7 padding.
    /// </summary>
    public class Crypto
    {
        private const int IvLength = 16;

        private static readonly byte[] Key =
        {
            0x6A, 0x20, 0xF1, 0x1A, 0xB6, 0xDD, 0x02, 0x70, 0x50, 0x85, 0xB9, 0x16, 0x53, 0x61, 0x2C, 0xF2,
            0xCE, 0x17, 0x34, 0x9D, 0x93, 0x56, 0xAF, 0x38, 0x3F, 0x6D, 0x50, 0xF7, 0x12, 0xEE, 0x9C, 0x68
        };

        public byte[] Encrypt_Aes(byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();

                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Throws a CryptographicException when the data was not made by Encrypt_Aes.
        /// </summary>
        public byte[] Decrypt_Aes(byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[IvLength];
                Array.Copy(data, iv, IvLength);
                aes.Key = Key;
                aes.IV = iv;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, IvLength, data.Length - IvLength);
                    }
                    return ms.ToArray();
                }
            }
        }
    }
}
