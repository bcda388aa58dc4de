using System.Security.Cryptography;
using System.Text;

namespace DorbeLio
{
    /// <summary>
    /// AES-GCM with a random nonce kept beside the ciphertext, as Base64 text. The key is derived from
    /// the machine name, so a secret saved on one machine can only be read on that machine.
    /// </summary>
    internal static class SecretEncryptionHandler
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        private static byte[] Key => SHA256.HashData(Encoding.UTF8.GetBytes("Elravik API Connect/" + Environment.MachineName));

        public static string Encrypt(string plainText)
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            byte[] data = new byte[NonceSize + TagSize + plain.Length];
            RandomNumberGenerator.Fill(data.AsSpan(0, NonceSize));

            using var aes = new AesGcm(Key, TagSize);
            aes.Encrypt(data.AsSpan(0, NonceSize), plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Throws for text that was not encrypted by Encrypt on this machine.
        /// </summary>
        public static string Decrypt(string encryptedText)
        {
            byte[] data = Convert.FromBase64String(encryptedText);
            if (data.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("The encrypted secret is too short.");
            }

            byte[] plain = new byte[data.Length - NonceSize - TagSize];
            using var aes = new AesGcm(Key, TagSize);
            aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
