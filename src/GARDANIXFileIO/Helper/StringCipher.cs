/*
 * Encrypts text into a file and reads it back with a pass phrase. Encrypt draws a random salt, and
 * CreateAes derives the key from the pass phrase and salt; the Aes object's own random IV is used.
 * Salt, IV and cipher bytes are packed in that order and Base64-encoded. Decrypt splits the same
 * layout and derives the same key, so these constants must stay unchanged for existing files to
 * stay readable.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GARDANIXFileIO.Helper
{
    /// <summary>
    /// AES-256 (CBC) with a key derived from the pass phrase by PBKDF2.
    /// Cipher text: Base64 of salt + IV + encrypted UTF-8 bytes.
    /// </summary>
    public static class StringCipher
    {
        private const int KeySize = 32;
        /// <summary>
        /// The salt occupies bytes 0–15 and the IV bytes 16–31, so cipher bytes start at offset 32
        /// in both directions.
        /// </summary>
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int DerivationIterations = 10000;

        public static string Decrypt(string cipherText, string passPhrase)
        {
            // Text that is not Base64 throws here, and fewer than 32 decoded bytes makes the
            // copies below throw.
            byte[] data = Convert.FromBase64String(cipherText);
            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);

            using (Aes aes = CreateAes(passPhrase, salt))
            using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, iv))
            {
                // A wrong pass phrase derives a different key, which usually surfaces as a padding
                // CryptographicException rather than as wrong text.
                byte[] plainBytes = decryptor.TransformFinalBlock(data, SaltSize + IvSize, data.Length - SaltSize - IvSize);
                return Encoding.UTF8.GetString(plainBytes);
            }
        }

        /// <summary>
        /// Returns "" for an empty file.
        /// </summary>
        public static string ReadTextFromFileAndDecrypt(string path, string passPhrase)
        {
            string cipherText = File.ReadAllText(FileIOPath.Normalize(path)).Trim();
            return cipherText.Length == 0 ? "" : Decrypt(cipherText, passPhrase);
        }

        public static void EncryptAndWriteTextToFile(string plainText, string path, string passPhrase)
        {
            File.WriteAllText(FileIOPath.Normalize(path), Encrypt(plainText, passPhrase));
        }

        private static string Encrypt(string plainText, string passPhrase)
        {
            byte[] salt = new byte[SaltSize];
            // A fresh salt per call means the same text and pass phrase give different output each
            // time.
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            using (Aes aes = CreateAes(passPhrase, salt))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

                // For example, 5 UTF-8 bytes pad to one 16-byte block, giving 16 + 16 + 16 = 48
                // bytes and 64 Base64 characters.
                byte[] data = new byte[SaltSize + IvSize + cipherBytes.Length];
                Buffer.BlockCopy(salt, 0, data, 0, SaltSize);
                Buffer.BlockCopy(aes.IV, 0, data, SaltSize, IvSize);
                Buffer.BlockCopy(cipherBytes, 0, data, SaltSize + IvSize, cipherBytes.Length);
                return Convert.ToBase64String(data);
            }
        }

        private static Aes CreateAes(string passPhrase, byte[] salt)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (Rfc2898DeriveBytes keyDerivation = new Rfc2898DeriveBytes(passPhrase, salt, DerivationIterations))
            {
                aes.Key = keyDerivation.GetBytes(KeySize);
            }
            return aes;
        }
    }
}
