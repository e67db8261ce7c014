using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace JalvaTor.Framework.util
{
    /// <summary>
    /// Шифрование AES: данные хранятся как вектор инициализации (16 байт) и шифротекст.
    /// Ключ хранения фреймворка - для схем xsd и icod-сообщений, ключ АРМа - для файлов из ЦОДа.
    /// </summary>
    public static class AESDecryptor
    {
        private const string StorageKey = "JalvaTor.Framework.storage";

        /// <summary>
        /// Шифрует данные ключом хранения фреймворка
        /// </summary>
        public static byte[] Encrypt(byte[] data)
        {
            using (Aes aes = CreateAes(StorageKey))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(data, 0, data.Length);
                    }
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// Расшифровывает данные ключом хранения фреймворка в строку UTF-8
        /// </summary>
        public static string Decrypt(byte[] data)
        {
            return Encoding.UTF8.GetString(DecryptToBytes(data, StorageKey));
        }

        /// <summary>
        /// Расшифровывает данные ключом АРМа из icod-сообщения
        /// </summary>
        public static byte[] DecryptToBytes(byte[] data, string armKey)
        {
            using (Aes aes = CreateAes(armKey))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var output = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(data, iv.Length, data.Length - iv.Length);
                    }
                    return output.ToArray();
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
