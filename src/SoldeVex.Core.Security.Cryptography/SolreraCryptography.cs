using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SoldeVex.Core.Security.Cryptography
{
    /// <summary>
    /// Deterministic encryption (the same text gives the same cipher, so that stored values can be compared),
    /// AES with the key of the appSettings entry "SolreraCryptoKey".
    /// </summary>
    public class SolreraCryptography
    {
        private const string KeySetting = "SolreraCryptoKey";

        public string Encrypt(string text)
        {
            string secret = ConfigurationManager.AppSettings[KeySetting];
            if (string.IsNullOrEmpty(secret))
                throw new ConfigurationErrorsException("appSettings '" + KeySetting + "' is not configured.");

            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes(secret));
                aes.Key = key;
                aes.IV = sha.ComputeHash(key).Take(16).ToArray();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
        }
    }
}
