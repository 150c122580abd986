/*
 * Hashes a file by streaming its bytes through the algorithm that HashType names.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace GARDANIXFileIO.Helper
{
    public static class Hasher
    {
        /// <summary>
        /// Hash of the file's bytes as lower-case hex.
        /// </summary>
        public static string HashFile(string path, HashType type)
        {
            using (HashAlgorithm algorithm = HashAlgorithm.Create(type.ToString()))
            using (FileStream stream = File.OpenRead(FileIOPath.Normalize(path)))
            {
                // The digest's dashed hex, e.g. "AB-CD-...", loses its dashes and is lower-cased,
                // so MD5 yields 32 characters.
                return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
