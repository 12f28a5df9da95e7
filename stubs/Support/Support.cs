// Stand-in for the maker's Support library: its hidden string and number tables and the
// Security helper. The tables' contents are hidden from this project and stay so: every
// string is "" and every number 0. Security does real AES encryption of a line with a key.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Support
{
    public static class StringTable
    {
        public static string GetString(int id) => "";
    }

    public static class IntConstants
    {
        public static int GetInt(int id) => 0;

        public static int cf5c29c0b4ad2de64b758cc77d7ee1a3f(int id) => GetInt(id);
    }

    public static class Security
    {
        public static string Encrypt(string text, string key)
        {
            using Aes aes = Create(key);
            byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
            return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
        }

        public static string Decrypt(string text, string key)
        {
            using Aes aes = Create(key);
            byte[] cipher = Convert.FromBase64String(text ?? "");
            return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
        }

        private static Aes Create(string key)
        {
            Aes aes = Aes.Create();
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
            aes.Key = hash;
            aes.IV = MD5.HashData(hash);
            return aes;
        }
    }
}
